/// <summary>
/// Per-type layout settings for how crops are spaced, offset and jittered within each tile.
/// </summary>
public class PlantableFieldPlantableRenderPositionSpec
{
	public bool isContinuous;

	public bool doesCutCorners;

	public FloorIntVector2 numPerTile = new FloorIntVector2(1, 1);

	public FloorVector2 centreOffset;

	public FloorVector2 randomOffsetRange;
}
