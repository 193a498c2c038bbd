/// <summary>
/// One claim of the AI on a coordinate: what it is kept for, the entity that claims it and
/// whether roads and paths must keep off it.
/// </summary>
public class AI2CoordReservationEntry : ISerialisable
{
	public enum Type
	{
		None,
		Wheat_Farm,
		Sheep_Farm,
		Cow_Farm,
		Orchard,
		Fishing_Hut,
		Harbour,
		Mountain_Mine,
		Tree_Planting
	}

	public int uid;

	public Type type;

	public Entity entity;

	public bool isRoadPathBlocked;

	private int ppEntityUId = -1;

	/// <summary>
	/// The building the reservation is kept for; tree planting is for the forestry.
	/// </summary>
	public BuildingID GetBuildingTypeId()
	{
		switch (type)
		{
		case Type.Wheat_Farm:
			return BuildingID.Wheat_Farm;
		case Type.Sheep_Farm:
			return BuildingID.Sheep_Farm;
		case Type.Cow_Farm:
			return BuildingID.Cow_Farm;
		case Type.Orchard:
			return BuildingID.Orchard;
		case Type.Fishing_Hut:
			return BuildingID.Fishing_Hut;
		case Type.Harbour:
			return BuildingID.Harbour;
		case Type.Mountain_Mine:
			return BuildingID.Shaft_Mine;
		case Type.Tree_Planting:
			return BuildingID.Forestry;
		default:
			return BuildingID.None;
		}
	}

	public void OnPostDeserialise()
	{
		if (ppEntityUId > -1)
		{
			entity = Game.instance.GetEntityByUId<Entity>(ppEntityUId);
		}
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(uid, buffer, offset);
		offset = DataEncoder.Encode((int)type, buffer, offset);
		offset = DataEncoder.Encode((entity != null) ? entity.uid : (-1), buffer, offset);
		offset = DataEncoder.Encode(isRoadPathBlocked, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out uid, buffer, offset);
		int typeInt;
		offset = DataEncoder.Decode(out typeInt, buffer, offset);
		type = (Type)typeInt;
		offset = DataEncoder.Decode(out ppEntityUId, buffer, offset);
		offset = DataEncoder.Decode(out isRoadPathBlocked, buffer, offset);
		return offset;
	}
}
