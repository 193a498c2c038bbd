/// <summary>
/// Four floor facings, clockwise from NORTH at zero to WEST at three.
/// </summary>
public enum FloorDirection
{
	NORTH,
	EAST,
	SOUTH,
	WEST
}
