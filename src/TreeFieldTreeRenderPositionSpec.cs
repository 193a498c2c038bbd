/// <summary>
/// Per-type jitter range and scale bounds for trees on tree fields.
/// </summary>
public class TreeFieldTreeRenderPositionSpec
{
	public FloorVector2 centreOffsetRange;

	public float minScale = 1f;

	public float maxScale = 1f;
}
