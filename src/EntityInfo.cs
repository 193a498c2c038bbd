/*
 * Base for entity definitions: a list of component data, a uid and a Type category, plus a virtual
 * byteTypeId that subclasses map onto their own id enums. Name and description lookups go to
 * Lexicon keyed by the pair (type, byteTypeId). GetCompInfo finds a component by its type id, and
 * the two GetEntityType overloads map either a System.Type or a live entity to a category.
 * Serialise writes uid, type and then components; subclasses write their own fields first and call
 * base last, so Deserialise must mirror that order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json; 

public class EntityInfo : IExtSerialisable {
	/// <summary>
	/// Empty by default; GetCompInfo searches it front to back, and it is serialised as an ext
	/// list.
	/// </summary>
	public List<EntityDataComponentInfo> componentInfos = new List<EntityDataComponentInfo>(); 
	/// <summary>
	/// uid and type are left out of JSON but are still written by Serialise, so they exist only in
	/// the binary form.
	/// </summary>
	[JsonIgnore]
	public int uid;
	[JsonIgnore]
	public Type type;
	/// <summary>
	/// Values are implicit positions, from ANIMAL 0 and BOAT 1 up to TUNNEL_SEGMENT 23. Inserting a
	/// member shifts every later value, and with it every hash that EntityInfoTypeComparer
	/// computes.
	/// </summary>
	public enum Type {
		ANIMAL,
		BOAT,
		BUILDING,
		FLAG,
		FLORA,
		RESOURCE,
		UNIT,
		LAND_ROUTE,
		STRUCTURE,
		TRAIN, 
		TRAIN_ENGINE, 
		TRAIN_HOPPER, 
		PROJECTILE, 
		NATURAL_RESOURCE, 
		UTILITY, 
		BRIDGE, 
		TRACK, 
		CLIFF,
		WATER_CONTENT,
		ICE, 
		ROAD_BRIDGE, 
		ROAD_BRIDGE_SEGMENT, 
        TUNNEL, 
        TUNNEL_SEGMENT , 

        /// <summary>
        /// 255, returned by both GetEntityType overloads when nothing matches.
        /// </summary>
        _NONE = 0xff,
	};

	/// <summary>
	/// The base returns 0 and ignores sets; each subclass overrides this to cast its own id enum.
	/// </summary>
	public virtual byte byteTypeId { get { return 0; } set {} }

	/// <summary>
	/// Lexicon is keyed by both category and byte id, so type must be set correctly or the lookup
	/// uses the wrong category.
	/// </summary>
	public string GetName() {
		return Lexicon.GetName(type, byteTypeId);
	}
	public string GetPluralName() {
		return Lexicon.GetPluralName(type, byteTypeId);
	}
	public string GetDescription() {
		return Lexicon.GetDescription(type, byteTypeId);
	}

	/// <summary>
	/// Returns the first component whose typeId matches, cast to T. If none matches, Find gives
	/// null and so does the cast; if the match is of another class, the cast throws
	/// InvalidCastException.
	/// </summary>
	public T GetCompInfo<T> (EntityDataComponent.TypeID typeId) where T : EntityDataComponentInfo {
		return (T) componentInfos.Find( delegate(EntityDataComponentInfo _info) { return _info.typeId == typeId; });
	}

    /// <summary>
    /// Uses exact type equality, so a subclass of any listed type falls through to _NONE. Only one
    /// test can succeed, so the order of the checks does not matter here.
    /// </summary>
    public static EntityInfo.Type GetEntityType(System.Type t)
    {
        if (t == typeof(Animal))
            return EntityInfo.Type.ANIMAL;
        if (t == typeof(Boat))
            return EntityInfo.Type.BOAT;
        if (t == typeof(Bridge))
            return EntityInfo.Type.BRIDGE;
        if (t == typeof(Building))
            return EntityInfo.Type.BUILDING;
        if (t == typeof(Cliff))
            return EntityInfo.Type.CLIFF;
        if (t == typeof(WaterContent))
            return EntityInfo.Type.WATER_CONTENT;
        if (t == typeof(Flag))
            return EntityInfo.Type.FLAG;
        if (t == typeof(Flora))
            return EntityInfo.Type.FLORA;
        if (t == typeof(Ice))
            return EntityInfo.Type.ICE;
        if (t == typeof(Item))
            return EntityInfo.Type.RESOURCE;
        if (t == typeof(NaturalResource))
            return EntityInfo.Type.NATURAL_RESOURCE;
        if (t == typeof(Unit))
            return EntityInfo.Type.UNIT;
        if (t == typeof(LandRoute))
            return EntityInfo.Type.LAND_ROUTE;
        if (t == typeof(RoadBridge))
            return EntityInfo.Type.ROAD_BRIDGE;
        if (t == typeof(RoadBridgeSegment))
            return EntityInfo.Type.ROAD_BRIDGE_SEGMENT;
        if (t == typeof(Structure))
            return EntityInfo.Type.STRUCTURE;
        if (t == typeof(Track))
            return EntityInfo.Type.TRACK;
        if (t == typeof(Train))
            return EntityInfo.Type.TRAIN;
        if (t == typeof(TrainEngine))
            return EntityInfo.Type.TRAIN_ENGINE;
        if (t == typeof(TrainHopper))
            return EntityInfo.Type.TRAIN_HOPPER;
        if (t == typeof(Projectile))
            return EntityInfo.Type.PROJECTILE;
        if (t == typeof(Tunnel))
            return EntityInfo.Type.TUNNEL;
        if (t == typeof(TunnelSegment))
            return EntityInfo.Type.TUNNEL_SEGMENT;
        if (t == typeof(Utility))
            return EntityInfo.Type.UTILITY;

        return EntityInfo.Type._NONE;
    }

    /// <summary>
    /// Here `is` also matches subclasses, so the first check that succeeds wins, and a derived
    /// instance gets the category of the earliest listed base it matches. A null entity matches
    /// nothing and gives _NONE.
    /// </summary>
    public static EntityInfo.Type GetEntityType(Entity entity)
    {
        if (entity is Animal)
            return EntityInfo.Type.ANIMAL;
        if (entity is Boat)
            return EntityInfo.Type.BOAT;
        if (entity is Bridge)
            return EntityInfo.Type.BRIDGE;
        if (entity is Building)
            return EntityInfo.Type.BUILDING;
        if (entity is Cliff)
            return EntityInfo.Type.CLIFF;
        if (entity is WaterContent)
            return EntityInfo.Type.WATER_CONTENT;
        if (entity is Flag)
            return EntityInfo.Type.FLAG;
        if (entity is Flora)
            return EntityInfo.Type.FLORA;
        if (entity is Ice)
            return EntityInfo.Type.ICE;
        if (entity is Item)
            return EntityInfo.Type.RESOURCE;
        if (entity is NaturalResource)
            return EntityInfo.Type.NATURAL_RESOURCE;
        if (entity is Unit)
            return EntityInfo.Type.UNIT;
        if (entity is LandRoute)
            return EntityInfo.Type.LAND_ROUTE;
        if (entity is RoadBridge)
            return EntityInfo.Type.ROAD_BRIDGE;
        if (entity is RoadBridgeSegment)
            return EntityInfo.Type.ROAD_BRIDGE_SEGMENT;
        if (entity is Structure)
            return EntityInfo.Type.STRUCTURE;
        if (entity is Track)
            return EntityInfo.Type.TRACK;
        if (entity is Train)
            return EntityInfo.Type.TRAIN;
        if (entity is TrainEngine)
            return EntityInfo.Type.TRAIN_ENGINE;
        if (entity is TrainHopper)
            return EntityInfo.Type.TRAIN_HOPPER;
        if (entity is Projectile)
            return EntityInfo.Type.PROJECTILE;
        if (entity is Tunnel)
            return EntityInfo.Type.TUNNEL;
        if (entity is TunnelSegment)
            return EntityInfo.Type.TUNNEL_SEGMENT;
        if (entity is Utility)
            return EntityInfo.Type.UTILITY;

        return EntityInfo.Type._NONE;
    }
    public virtual int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(uid, buffer, offset);
        offset = DataEncoder.Encode(this.type, buffer, offset);
        offset = DataEncoder.EncodeExtList(this.componentInfos, buffer, offset);


        return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out uid, buffer, offset);
        offset = DataEncoder.Decode(out type, buffer, offset);
        // The out call replaces the whole list, including the empty default one.
        offset = DataEncoder.DecodeExtList(out this.componentInfos, buffer, offset);
        return offset;
    }
}
