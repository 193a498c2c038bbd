/// <summary>
/// A layer by reference with the four corner heights it is to be given, in corner index order.
/// </summary>
public class FloorTileLayerHeightRef : ISerialisable
{
	public FloorTileLayerRef layerRef;

	public int[] cornerHeights;

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeObj(layerRef, buffer, offset);
		offset = DataEncoder.Encode(cornerHeights, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeObj(out layerRef, buffer, offset);
		offset = DataEncoder.Decode(out cornerHeights, buffer, offset);
		return offset;
	}
}
