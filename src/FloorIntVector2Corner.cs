/// <summary>
/// One corner (0 north-west, 1 north-east, 2 south-west, 3 south-east) of the tile at coord.
/// </summary>
public class FloorIntVector2Corner
{
	public FloorIntVector2 coord;

	public int cornerIndex;

	public FloorIntVector2Corner()
	{
	}

	public FloorIntVector2Corner(FloorIntVector2 coord, int cornerIndex)
	{
		this.coord = coord;
		this.cornerIndex = cornerIndex;
	}
}
