/// <summary>
/// One tile of a proposed road bridge: where it is, the deck height there, and whether that tile
/// failed validation.
/// </summary>
public class RoadBridgeSegmentLayerResult
{
	public FloorIntVector2 coord;

	public int height;

	public bool isError;
}
