/*
 * Base for the data components attached to entities. Each component carries a back reference to
 * its entity and a TypeID tag, and the tag selects the component's matching info entry from the
 * entity's info. Subclasses override the lifecycle hooks; here all are empty except OnCreation,
 * which stores the entity. Subclass Serialise and Deserialise methods handle their own fields
 * first and then call this base, so the type id always comes after the subclass payload in both
 * directions.
 */
using UnityEngine;

public class EntityDataComponent : IExtSerialisable, ISerialisable
{
	public Entity entity;

	public TypeID typeId;

	/// <summary>
	/// Cache for GetInfo, filled on first use.
	/// </summary>
	private EntityDataComponentInfo _info;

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

	public T GetInfo<T>() where T : EntityDataComponentInfo
	{
		if (_info == null)
		{
			// The info is looked up once from the owning entity's info list by matching typeId,
			// and then cached. The entity must already be set through OnCreation. If no entry
			// matches, Find returns null, _info stays null, and the search repeats on every later
			// call.
			_info = entity.GetInfo<EntityInfo>().componentInfos.Find((EntityDataComponentInfo _comp) => _comp.typeId == typeId);
		}
		// The cast throws InvalidCastException if the cached info is not a T. With a null info it
		// returns null.
		return (T)_info;
	}

	public virtual void OnCreation(Entity entity)
	{
		this.entity = entity;
	}

	public virtual void OnPostCreation()
	{
	}

	public virtual void OnCacheAndListeners()
	{
	}

	public virtual void OnPostDeserialise(Entity entity)
	{
	}

	public virtual void OnDestroy()
	{
	}

	public virtual void OnLose()
	{
	}

	public override string ToString()
	{
		// Shows the entity uid, or "null" before OnCreation has set the entity.
		return ReusableData.FormatString("{0} [{1}]", GetType(), (entity != null) ? entity.uid.ToString() : "null");
	}

	public virtual int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(typeId, buffer, offset);
		return offset;
	}

	public virtual int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out typeId, buffer, offset);
		return offset;
	}

	/// <summary>
	/// The numbers have gaps and are set explicitly. byteTypeId casts them to a byte, so any value
	/// above 255 would not survive that round trip.
	/// </summary>
	public enum TypeID
	{
		LOG = 0,
		Owner = 1,
		Custom_Meta = 2,
		Storage = 3,
		Occupier = 4,
		Timestamp = 5,
		Locomotor = 6,
		Energy_Consumption = 7,
		Direct_Locomotor = 8,
		Lifetime_Stats = 9,
		Temp_Occupier = 10,
		Building_Storage_Repair = 14,
		Building_Boatyard_Docks = 15,
		Building_Storage_Transport_Buffer = 16,
		Building_Storage_Harbour_Expedition = 17,
		Building_Storage_Transport_Outgoing = 18,
		Building_Storage_Transport_Incoming = 19,
		Building_Structures = 20,
		Building_Production = 21,
		Building_Active_Needs = 22,
		Building_Lifetime_Stats = 23,
		Building_Storage = 24,
		Building_Storage_Incoming = 25,
		Building_Storage_Outgoing = 26,
		Building_Acreage = 27,
		Building_Tech_Research = 28,
		Building_Construction = 29,
		Building_Fuel_Consumption = 30,
		Building_Military = 31,
		Building_Port_Expedition = 32,
		Building_Pier = 33,
		Building_Storage_Special = 34,
		Building_Trade_Terminal = 35,
		Building_Priority_Layers = 36,
		Building_Storage_Production = 37,
		Building_Storage_Construction = 38,
		Building_Storage_Temporary = 39,
		Building_Storage_Production_Incoming = 40,
		Building_Proximity_Boost = 41,
		Building_Storage_Construction_Incoming = 42,
		Building_Priority_Entities = 43,
		Building_Resource_Collector_Production_Abilities = 44,
		Building_Storage_Trade_Ship_Sale = 45,
		Building_Storage_Trade_Ship_Purchase = 46,
		Building_Bot_Creation = 47,
		Building_Bot_Creation_Special = 48,
		Building_Proximity_Boost_Target = 49,
		Train_Locomotor = 50,
		Boat_Locomotor = 51,
		Building_Deconstruction = 52,
		Building_Port = 53,
		Building_Train_Station = 54,
		Building_Allied_Trade_Terminal = 55,
		Building_Storage_Allied_Resource_Exchange_Incoming = 56,
		Building_Storage_Allied_Resource_Exchange_Outgoing = 57,
		Track_Platform_Neighbours = 60,
		FishingBoat_Catch = 65,
		WaterContent_Fish_Provider = 70,
		Building_Storage_Road_Bridge_Construction_Yard = 71,
		Unit_Lifetime_Stats = 100,
		Flag_Lifetime_Stats = 105,
		Building_Production_Lumberjack = 110,
		Building_Production_Resource_Collector = 111,
		Building_Production_Fishing_Hut = 112,
		Building_Production_Forestry = 113,
		Building_Production_Mountain_Mine = 114,
		Building_Production_Tree_Farm = 115,
		Building_Production_Plantable_Farm = 116,
		Building_Production_Road_Improver = 117,
		Building_Production_Vegetable_Farm = 118,
		Building_Production_Cocoa_Farm = 119,
		Building_Production_Blessing_Bestower = 120,
		Building_Blessing_Receiver = 121,
		Building_Production_Fishing_Boat = 122,
		Building_Production_Road_Bridge_Construction_Depot = 123,
		Building_Proximity_Limits = 124,
		Building_Resource_Exchange = 125,
		Building_Shared_Storage = 126
	}
}
