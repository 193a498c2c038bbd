/// <summary>
/// A layer the AI means to build near, ranked by priority (e.g. the trees counted around it). The
/// layer is saved as a reference and found again in OnPostDeserialise.
/// </summary>
public class AITargetFloorTileLayer : ISerialisable
{
	public FloorTileLayer layer;

	public int priority;

	private FloorTileLayerRef layerRef;

	public void OnPostDeserialise()
	{
		layer = layerRef != null ? layerRef.GetLayer() : null;
		layerRef = null;
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = new FloorTileLayerRef(layer.coord, layer.id).Serialise(buffer, offset);
		offset = DataEncoder.Encode(priority, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		layerRef = new FloorTileLayerRef();
		offset = layerRef.Deserialise(buffer, offset);
		offset = DataEncoder.Decode(out priority, buffer, offset);
		return offset;
	}
}
