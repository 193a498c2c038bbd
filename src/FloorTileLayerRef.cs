/// <summary>
/// A layer named by its tile coordinate and its layer id within the tile, for saving and for
/// commands; GetLayer finds the live layer again.
/// </summary>
public class FloorTileLayerRef : ISerialisable
{
	public FloorIntVector2 coord;

	public int layerId;

	public FloorTileLayerRef()
	{
	}

	public FloorTileLayerRef(FloorIntVector2 coord, int layerId)
	{
		this.coord = coord;
		this.layerId = layerId;
	}

	public FloorTileLayer GetLayer()
	{
		return Game.instance.floorData.GetFloorTileLayerByRef(this);
	}

	public override bool Equals(object obj)
	{
		FloorTileLayerRef other = obj as FloorTileLayerRef;
		return other != null && other.coord == coord && other.layerId == layerId;
	}

	public override int GetHashCode()
	{
		return coord.uid * 31 + layerId;
	}

	public override string ToString()
	{
		return ReusableData.FormatString("{0}[{1}]", coord, layerId);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(coord, buffer, offset);
		offset = DataEncoder.Encode((byte)layerId, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out coord, buffer, offset);
		offset = DataEncoder.DecodeByte(out layerId, buffer, offset);
		return offset;
	}
}
