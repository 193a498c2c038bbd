/// <summary>
/// How a terrain band's tiles are edged against their neighbours. Stored as an int in
/// TerrainHeightBoundary and TerrainData, so the values are plain int constants: 0 blends with
/// the neighbouring ground, 1 gives a hard, rocky (mountain) border.
/// </summary>
public static class TerrainTileBorderType
{
	public const int Default = 0;

	public const int AVERAGE = 0;

	public const int BORDER_ALL = 0;

	public const int SharedGround = 0;

	public const int Rocky = 1;

	public const int ROCK = 1;

	public const int BORDER_HIGH = 1;

	public const int SharedMountain = 1;
}
