/*
 * Describes where one AI building goes (entrance coordinate, rotation, flip and building type) and
 * reserves its tiles in the shared AI2LogicData. It reserves the entrance plus every rotated
 * base-offset tile, and keeps each reservation entry per coordinate so Unreserve can release the
 * same entries. The concrete Type comes from byteTypeId, which subclasses override. That type
 * selects both the BuildingInfo whose offsets are placed and the reservation entry type.
 * Reservation entries are saved as UIds and only turned back into objects by OnPostDeserialise, so
 * that call must follow Deserialise before Unreserve is used.
 */
using System;
using System.Collections.Generic;

public class AI2BuildingPlacementSpec : IExtSerialisable
{
    public enum LimitedReason
    {
        Border = 0,
        Tree = 1,
        NaturalResource = 2,

        _AnythingElse = 254,
        _Unset = 255
    }

    public enum Type
    {
        Fishing_Hut = 0,
        Mountain_Mine = 1,
        Sheep_Farm = 2,
        Orchard = 3,
        Wheat_Farm = 4,
        Cow_Farm = 5,
        Harbour = 6,
        
        SpacePort = 7,
        CiderPress = 8,
        
		_None = 255
    }

    public FloorIntVector2 entranceCoord;
    public BuildingID buildingTypeId;
    public FloorIntVector2 rotation;
    public bool isFlipped;

    /// <summary>
    /// Every coord passed to AddEntry, in order and with duplicates kept; Unreserve walks this list
    /// to know which tiles to release.
    /// </summary>
    public List<FloorIntVector2> coords = new List<FloorIntVector2>();

    /// <summary>
    /// Latest reservation entry per coord; it is written out as UIds and is not refilled by
    /// Deserialise.
    /// </summary>
    private Dictionary<FloorIntVector2, AI2CoordReservationEntry> reservationEntryDict = new Dictionary<FloorIntVector2, AI2CoordReservationEntry>(FloorIntVector2IDComparer.instance);
    /// <summary>
    /// UIds read by Deserialise, held here until OnPostDeserialise resolves them into
    /// reservationEntryDict.
    /// </summary>
    private Dictionary<FloorIntVector2, int> pdReservationEntryUIdDict = new Dictionary<FloorIntVector2, int>(FloorIntVector2IDComparer.instance);

    /// <summary>
    /// The base class reports _None and drops writes; subclasses override it to fix the type that
    /// drives both switches below.
    /// </summary>
    public virtual byte byteTypeId { get { return (byte)Type._None; } set {} }
    public Type type { get { return (Type)byteTypeId; } }

    public virtual void OnPostDeserialise(AI2LogicData logicData)
    {
        // Resolves each saved UId through logicData; this must run after Deserialise and before
        // Unreserve, which looks up entries by coord.
        foreach (KeyValuePair<FloorIntVector2, int> entry in pdReservationEntryUIdDict)
        {
            reservationEntryDict[entry.Key] = logicData.GetCoordReservationEntryByUId(entry.Value);
        }
    }

    /// <summary>
    /// The entrance tile is reserved with isRoadPathBlocked false so roads can still reach it,
    /// while every base tile blocks road paths; each tile gets its own entry from logicData.
    /// </summary>
    public virtual void Reserve(AI2LogicData logicData, Entity entity = null)
    {
        AI2CoordReservationEntry entry = logicData.GetCoordReservationEntry();
        entry.type = GetReservationEntryType();
        entry.entity = entity;
        entry.isRoadPathBlocked = false;

        logicData.ReserveCoord(entranceCoord, entry);
        AddEntry(entry, entranceCoord);

        BuildingInfo info = GetBuildingInfo();

        // rotation is the step from the building base to its entrance, so stepping back gives the
        // base tile: entrance (10,10) with rotation (0,1) gives base (10,9).
        FloorIntVector2 baseOfBuilding = entranceCoord - rotation;

        foreach (BuildingBaseOffset offset in info.baseOffsets)
        {
            FloorIntVector2 coord = offset.coord;

            // The flip is applied before the rotation, so the footprint is mirrored in the
            // building's own frame and then turned with it.
            if (isFlipped)
            {
                coord.Flip();
            }

            coord.Rotate(rotation.ToRotationInt());

            FloorIntVector2 newCoord = baseOfBuilding + coord;

            entry = logicData.GetCoordReservationEntry();
            entry.type = GetReservationEntryType();
            entry.entity = entity;
            entry.isRoadPathBlocked = true;

            logicData.ReserveCoord(newCoord, entry);
            AddEntry(entry, newCoord);
        }
    }

    /// <summary>
    /// Each coord is released with the entry stored for it, so a coord added twice is released
    /// twice with its latest entry; neither coords nor the dictionary is cleared here.
    /// </summary>
    public virtual void Unreserve(AI2LogicData logicData)
    {
        foreach (FloorIntVector2 coordToUnreserve in coords)
        {
            logicData.UnreserveCoord(coordToUnreserve, reservationEntryDict[coordToUnreserve]);
        }
    }

    public void AddEntry(AI2CoordReservationEntry entry, FloorIntVector2 coord)
    {
        reservationEntryDict[coord] = entry;
        coords.Add(coord);
    }

    /// <summary>
    /// Mountain_Mine maps to Shaft_Mine; any type without a case here, _None included, returns
    /// null.
    /// </summary>
    private BuildingInfo GetBuildingInfo()
    {
        switch (type)
        {
            case Type.Fishing_Hut: return BuildingID.Fishing_Hut.ToInfo();
            case Type.Mountain_Mine: return BuildingID.Shaft_Mine.ToInfo();
            case Type.Sheep_Farm: return BuildingID.Sheep_Farm.ToInfo();
            case Type.Orchard: return BuildingID.Orchard.ToInfo();
            case Type.Wheat_Farm: return BuildingID.Wheat_Farm.ToInfo();
            case Type.Cow_Farm: return BuildingID.Cow_Farm.ToInfo();
            case Type.Harbour: return BuildingID.Harbour.ToInfo();
        }

        return null;
    }

    private AI2CoordReservationEntry.Type GetReservationEntryType()
    {
        switch (type)
        {
            case Type.Fishing_Hut: return AI2CoordReservationEntry.Type.Fishing_Hut;
            case Type.Mountain_Mine: return AI2CoordReservationEntry.Type.Mountain_Mine;
            case Type.Sheep_Farm: return AI2CoordReservationEntry.Type.Sheep_Farm;
            case Type.Orchard: return AI2CoordReservationEntry.Type.Orchard;
            case Type.Wheat_Farm: return AI2CoordReservationEntry.Type.Wheat_Farm;
            case Type.Cow_Farm: return AI2CoordReservationEntry.Type.Cow_Farm;
            case Type.Harbour: return AI2CoordReservationEntry.Type.Harbour;
        }

        return AI2CoordReservationEntry.Type.None;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("AIBuildingLayoutSpec [{0}],b:{1},r:{2},isF:{3}", entranceCoord.ToString(), buildingTypeId.ToString(), rotation, isFlipped);
    }

    /// <summary>
    /// Field order must match Deserialise; reservation entries are written as UIds, not as objects.
    /// </summary>
    public virtual int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(entranceCoord, buffer, offset);
        offset = DataEncoder.Encode(buildingTypeId, buffer, offset);
        offset = DataEncoder.Encode(rotation, buffer, offset);
        offset = DataEncoder.Encode(isFlipped, buffer, offset);
        offset = DataEncoder.EncodeList<FloorIntVector2>(coords, buffer, offset);
        offset = DataEncoder.EncodeUIdDict(reservationEntryDict, buffer, offset);

        return offset;
    }
    /// <summary>
    /// coords is replaced by the decoded list, and entry UIds land in pdReservationEntryUIdDict
    /// until OnPostDeserialise resolves them.
    /// </summary>
    public virtual int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out entranceCoord, buffer, offset);
        offset = DataEncoder.Decode(out buildingTypeId, buffer, offset);
        offset = DataEncoder.Decode(out rotation, buffer, offset);
        offset = DataEncoder.Decode(out isFlipped, buffer, offset);
        offset = DataEncoder.DecodeList<FloorIntVector2>(out coords, buffer, offset);
        offset = DataEncoder.DecodeUIdDict(out pdReservationEntryUIdDict, buffer, offset);

        return offset;
    }
}

/// <summary>
/// Equality comparer for dictionaries keyed by placement type; both equality and the hash use the
/// enum's integer value.
/// </summary>
public class AI2BuildingPlacementSpecTypeComparer : IEqualityComparer<AI2BuildingPlacementSpec.Type>
{
    public static AI2BuildingPlacementSpecTypeComparer instance = new AI2BuildingPlacementSpecTypeComparer();

    public bool Equals(AI2BuildingPlacementSpec.Type x, AI2BuildingPlacementSpec.Type y)
    {
        return x == y;
    }

    public int GetHashCode(AI2BuildingPlacementSpec.Type x)
    {
        return (int)x;
    }
}
