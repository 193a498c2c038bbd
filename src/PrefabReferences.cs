/*
 * Plain serializable records that each pair a render prefab with the id of the entity type it
 * draws, one class per render family. [System.Serializable] lets Unity store them and show them in
 * the inspector when they appear as fields of a serialized object. None of them has any behaviour.
 */
using UnityEngine;

[System.Serializable]
public class AnimalPrefabReference
{
    public AnimalRender prefab;
    public AnimalID id;
}

[System.Serializable]
public class BoatPrefabReference
{
    public BoatRender prefab;
    public BoatID id;
}

[System.Serializable]
public class BridgePrefabReference
{
    public BridgeRender prefab;
    public BridgeID id;
}

[System.Serializable]
public class RoadBridgePrefabReference
{
    public RoadBridgeRender prefab;
    public RoadBridgeID id;
}

[System.Serializable]
public class RoadBridgeSegmentPrefabReference
{
    public RoadBridgeSegmentRender prefab;
    public RoadBridgeSegmentID id;
}

[System.Serializable]
public class BuildingPrefabReference
{
    public BuildingRender prefab;
    public BuildingID id;
}

[System.Serializable]
public class CliffPrefabReference
{
    public CliffRender prefab;
    public CliffID id;
}

[System.Serializable]
public class FishPrefabReference
{
    /// <summary>
    /// The fish reference is typed by water content, so it pairs a WaterContentRender with a
    /// WaterContentID rather than with fish-specific types.
    /// </summary>
    public WaterContentRender prefab;
    public WaterContentID id;
}

[System.Serializable]
public class FlagPrefabReference
{
    public FlagRender prefab;
    public FlagID id;
}

[System.Serializable]
public class FloraPrefabReference
{
    public FloraRender prefab;
    public FloraID id;
}

[System.Serializable]
public class ItemPrefabReference
{
    public ItemRender prefab;
    public ItemID id;
}

[System.Serializable]
public class NaturalResourcePrefabReference
{
    public NaturalResourceRender prefab;
    public NaturalResourceID id;
}

[System.Serializable]
public class NaturalResourceSubPrefabReference
{
    public NaturalResourceSubRender prefab;
    /// <summary>
    /// Uses the same NaturalResourceID id space as NaturalResourcePrefabReference, but pairs it
    /// with a sub-render prefab.
    /// </summary>
    public NaturalResourceID id;

    /// <summary>
    /// Count stored next to the prefab and id. This is the only reference class here with a third
    /// field, so two entries can share an id and differ only by amount.
    /// </summary>
    public int amount;
}

[System.Serializable]
public class ProjectilePrefabReference
{
    public ProjectileRender prefab;
    public ProjectileID id;
}

[System.Serializable]
public class StructurePrefabReference
{
    public StructureRender prefab;
    public StructureID id;
}

[System.Serializable]
public class TrackPrefabReference
{
    public TrackRender prefab;
    public TrackID id;
}

[System.Serializable]
public class TrainEnginePrefabReference
{
    public TrainEngineRender prefab;
    public TrainEngineID id;
}

[System.Serializable]
public class TrainHopperPrefabReference
{
    public TrainHopperRender prefab;
    public TrainHopperID id;
}

[System.Serializable]
public class TunnelPrefabReference
{
    public TunnelRender prefab;
    public TunnelID id;
}

[System.Serializable]
public class TunnelSegmentPrefabReference
{
    public TunnelSegmentRender prefab;
    public TunnelSegmentID id;
}

[System.Serializable]
public class UnitPrefabReference
{
    public UnitRender prefab;
    public UnitID id;
}

[System.Serializable]
public class UtilityPrefabReference
{
    public UtilityRender prefab;
    public UtilityID id;
}

[System.Serializable]
public class IcePrefabReference
{
    public IceRender prefab;
    public IceID id;
}

[System.Serializable]
public class TradeTerminalShipPrefabReference
{
    public TradeTerminalShipRender prefab;
    /// <summary>
    /// Keyed by BuildingID rather than by a ship-specific id type, so ship prefabs are matched
    /// against building type ids.
    /// </summary>
    public BuildingID id;
}
