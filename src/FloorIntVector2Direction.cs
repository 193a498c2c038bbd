/// <summary>
/// A tile offset paired with a direction from it, for example an entrance tile and the way out
/// of it. Both are authored for rotation 0.
/// </summary>
public class FloorIntVector2Direction
{
	public FloorIntVector2 coord;

	public FloorIntVector2 dir;
}
