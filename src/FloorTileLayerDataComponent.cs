/// <summary>
/// The base class for optional data attached to a layer, keyed by TypeID. Saved in the layer's
/// component list with its byte type id, and rebuilt through SerialiseFactory.
/// </summary>
public class FloorTileLayerDataComponent : IExtSerialisable, ISerialisable
{
	public FloorTileLayer layer;

	public TypeID typeId = TypeID._None;

	public byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (TypeID)value;
		}
	}

	public virtual void OnCreation(FloorTileLayer layer)
	{
		this.layer = layer;
	}

	public virtual void OnPostDeserialise(FloorTileLayer layer)
	{
		this.layer = layer;
	}

	public virtual void OnDestroy()
	{
	}

	public override string ToString()
	{
		return ReusableData.FormatString("{0} [{1}]", GetType(), (layer != null) ? layer.coord.ToString() : "null");
	}

	public virtual int Serialise(byte[] buffer, int offset)
	{
		return offset;
	}

	public virtual int Deserialise(byte[] buffer, int offset)
	{
		return offset;
	}

	/// <summary>
	/// The values are stored in saves as the component's byte type id; keep them.
	/// </summary>
	public enum TypeID
	{
		FISH_STOCK = 0,
		RESERVED_OCCUPIER = 1,
		BIOME = 2,
		ROAD_BRIDGE = 3,
		BRIDGE = 4,
		ACCESSIBILITY = 5,
		SUB_HEIGHT = 6,
		LAND_ROUTE = 7,
		_None = 254
	}
}
