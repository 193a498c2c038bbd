/*
 * Extension methods that turn game enum ids into codex info records, display names, classification
 * flags and related values, plus geometry, list and frontier-string helpers. The codex-record
 * lookups cast the id to a byte and ask Game.instance.codex for the entry of the matching
 * EntityInfo.Type, returning null when it is absent. Building predicates either compare against
 * fixed BuildingID values or query codex categories, and the codex-backed ones answer false when
 * Game.instance is null. Frontier helpers read a year and month at a fixed offset after a
 * "frontier_" prefix. The colour helpers read lookup tables held by GlobalAssetManager.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public static class CustomEnumExt
{
    #region _ - Age -_

    #region Helpers

    /// <summary>
    /// Returns the previous Age.
    /// </summary>
    public static Age ToPreviousAge(this Age age)
    {
        // Steps one level down. LEVEL_1, _NONE and any other value fall through to _NONE, so
        // callers must treat _NONE as "no earlier age".
        if (age == Age.LEVEL_5) return Age.LEVEL_4;
        if (age == Age.LEVEL_4) return Age.LEVEL_3;
        if (age == Age.LEVEL_3) return Age.LEVEL_2;
        if (age == Age.LEVEL_2) return Age.LEVEL_1;
        return Age._NONE;

    }

    /// <summary>
    /// Returns the next Age.
    /// </summary>
    public static Age ToNextAge(this Age age)
    {
        // Mirror of ToPreviousAge: LEVEL_5 has no successor, so it and every unlisted value return
        // _NONE; e.g. LEVEL_3 gives LEVEL_4 and LEVEL_5 gives _NONE.
        if (age == Age.LEVEL_1) return Age.LEVEL_2;
        if (age == Age.LEVEL_2) return Age.LEVEL_3;
        if (age == Age.LEVEL_3) return Age.LEVEL_4;
        if (age == Age.LEVEL_4) return Age.LEVEL_5;
        return Age._NONE;

    }
    #endregion

    #endregion - Age -

    #region _ - AnimalInfo -_
    #region Helpers

    /// <summary>
    /// The enum is narrowed to byte because the codex keys its records by entity type plus a byte
    /// type id. A failed lookup yields null, never a default record, so callers must null-check.
    /// </summary>
    public static AnimalInfo ToInfo(this AnimalID typeId)
    {
        AnimalInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.ANIMAL, (byte)typeId, out info)) return null;
        return info;
    }
    #endregion Helpers
    #endregion - AnimalInfo -

    #region _ - AnimalID -_

    #region Helpers
    /// <summary>
    /// The name comes from Lexicon directly; no codex record is consulted, so the name and the
    /// ANIMAL record are resolved independently.
    /// </summary>
    public static string ToName(this AnimalID typeId)
    {
        return Lexicon.GetName(typeId);
    }

    #endregion Helpers

    #endregion _ - AnimalID -_

    #region _ - BoatInfo -_

    #region Helpers
    /// <summary>
    /// Same lookup pattern as the other ToInfo overloads, against the BOAT table.
    /// </summary>
    public static BoatInfo ToInfo(this BoatID typeId)
    {
        BoatInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.BOAT, (byte)typeId, out info)) return null;
        return info;
    }

    #endregion Helpers

    #endregion - BoatInfo -

    #region _ - BoatID -_

    #region Helpers

    public static string ToName(this BoatID typeId)
    {
        return Lexicon.GetName(typeId);
    }

    #endregion Helpers

    #endregion - BoatID -

    #region _ - BridgeInfo -_

    #region Helpers

    /// <summary>
    /// Queries the BRIDGE table; ToBridgeTypeId further down turns a TrackID into the BridgeID this
    /// accepts.
    /// </summary>
    public static BridgeInfo ToInfo(this BridgeID typeId)
    {
        BridgeInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.BRIDGE, (byte)typeId, out info)) return null;
        return info;
    }

    #endregion Helpers

    #endregion - BridgeInfo -

    #region _ - BridgeID -_
    #region Helpers

    public static string ToName(this BridgeID typeId)
    {
        return Lexicon.GetName(typeId);
    }
    #endregion Helpers

    #endregion - BridgeID -

    #region _ - RoadBridgeInfo -_

    #region Helpers
    /// <summary>
    /// ROAD_BRIDGE lookup; GetEntityType maps packed ids in the 19000 block to this same entity
    /// type.
    /// </summary>
    public static RoadBridgeInfo ToInfo(this RoadBridgeID typeId)
    {
        RoadBridgeInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.ROAD_BRIDGE, (byte)typeId, out info)) return null;
        return info;
    }

    #endregion

    #endregion RoadBridgeInfo

    #region _ - RoadBridgeID -_

    #region Helpers
    public static string ToName(this RoadBridgeID typeId)
    {
        return Lexicon.GetName(typeId);
    }

    #endregion
    #endregion RoadBridgeID

    #region _ - TunnelSegmentInfo -_

    #region Helpers

    /// <summary>
    /// TUNNEL_SEGMENT and TUNNEL are separate codex tables, so a segment id and a tunnel id with
    /// equal numeric values resolve to different records.
    /// </summary>
    public static TunnelSegmentInfo ToInfo(this TunnelSegmentID typeSegmentID)
    {
        TunnelSegmentInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.TUNNEL_SEGMENT, (byte)typeSegmentID, out info)) return null;
        return info;
    }
    #endregion Helpers

    #endregion - TunnelSegmentInfo -

    #region _ - TunnelSegmentID -_

    #region Helpers
    public static string ToName(this TunnelSegmentID typeSegmentID)
    {
        return Lexicon.GetName(typeSegmentID);
    }

    #endregion Helpers

    #endregion - TunnelSegmentID -

    #region _ - TunnelInfo -_

    #region Helpers

    public static TunnelInfo ToInfo(this TunnelID tunnelID)
    {
        TunnelInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.TUNNEL, (byte)tunnelID, out info)) return null;
        return info;
    }
    #endregion

    #endregion _ - TunnelInfo -

    #region _ - TunnelID -_

    #region Helpers
    public static string ToName(this TunnelID tunnelID)
    {
        return Lexicon.GetName(tunnelID);
    }

    #endregion Helpers

    #endregion  - TunnelID -

    #region _ - BuildingInfo -_


    #region Helpers

    /// <summary>
    /// BUILDING lookup; the building predicates further down query codex categories directly
    /// instead of reading this record.
    /// </summary>
    public static BuildingInfo ToInfo(this BuildingID typeId)
    {
        BuildingInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.BUILDING, (byte)typeId, out info)) return null;
        return info;
    }

    #endregion Helpers

    #endregion - BuildingInfo -

    #region _ - BuildingID -_

    #region Helpers
    public static string ToName(this BuildingID typeId)
    {
        return Lexicon.GetName(typeId);
    }
    #endregion Helpers

    #endregion - BuildingID -

    #region _ - CliffInfo -_

    public static CliffInfo ToInfo(this CliffID typeId)
    {
        // Uses GetByTypeId rather than TryGetByTypeId, so this overload has no local null
        // fallback; the result for a missing id is whatever that call returns.
        return Game.instance.codex.GetByTypeId<CliffInfo>(EntityInfo.Type.CLIFF, (byte)typeId);
    }

    #endregion _ - CliffInfo - 

    #region _ - CliffID -_

    #region Helpers
    public static string ToName(this CliffID typeId)
    {
        // Returns the enum member's identifier via ToString instead of a Lexicon name, unlike the
        // other ToName overloads.
        return typeId.ToString();
    }

    #endregion Helpers

    #endregion - CliffID - 

    #region _ - WaterContentInfo -_
    #region Helpers
    /// <summary>
    /// WATER_CONTENT lookup; null when the codex has no entry for the id.
    /// </summary>
    public static WaterContentInfo ToInfo(this WaterContentID typeId)
    {
        WaterContentInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.WATER_CONTENT, (byte)typeId, out info)) return null;
        return info;
    }
    #endregion Helpers

    #endregion - WaterContentInfo -

    #region _ - WaterContentID -_

    #region Helpers
    public static string ToName(this WaterContentID typeId)
    {
        return Lexicon.GetName(typeId);
    }
    #endregion Helpers

    #endregion - WaterContentID -

    #region _ - FlagInfo -_
    #region Helpers
    public static FlagInfo ToInfo(this FlagID typeId)
    {
        FlagInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.FLAG, (byte)typeId, out info)) return null;
        return info;
    }

    #endregion Helpers

    #endregion - FlagInfo -

    #region _ - FlagID -_
    #region Helpers
    public static string ToName(this FlagID typeId)
    {
        return Lexicon.GetName(typeId);
    }
    #endregion Helpers
    #endregion - FlagID -

    #region _ - FloraInfo -_

    #region Helpers
    public static FloraInfo ToInfo(this FloraID typeId)
    {
        FloraInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.FLORA, (byte)typeId, out info)) return null;
        return info;
    }

    #endregion Helpers

    #endregion - FloraInfo -

    #region _ - FloraID -_

    #region Helpers
    public static string ToName(this FloraID typeId)
    {
        return Lexicon.GetName(typeId);
    }
    #endregion

    #endregion - FloraID -

    #region _ - Ice -_
    /// <summary>
    /// IceID has only a name helper here; no ToInfo overload is defined for it in this class.
    /// </summary>
    public static string ToName(this IceID typeId)
    {
        return Lexicon.GetName(typeId);
    }

    #endregion - Ice -

    #region _ - ResourceInfo -_

    #region Helpers

    /// <summary>
    /// ItemID resolves against the RESOURCE table, so the record type is ResourceInfo.
    /// </summary>
    public static ResourceInfo ToInfo(this ItemID typeId)
    {
        ResourceInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.RESOURCE, (byte)typeId, out info)) return null;
        return info;
    }

    #endregion - Helpers

    #endregion - ResourceInfo- 

    #region _ - ItemID -_

    #region Helpers
    public static string ToName(this ItemID typeId)
    {
        return Lexicon.GetName(typeId);
    }

    #endregion Helpers

    #endregion _ ItemID - 

    #region _ - Item.Category -_

    #region Helpers
    public static string ToName(this Item.Category typeId)
    {
        return Lexicon.GetName(typeId);
    }
    #endregion Helpers

    #endregion - Item.Category -

    #region _ - NaturalResourceInfo -_

    #region Helpers

    /// <summary>
    /// This codex table is separate from IsNaturalResource on ItemID, which is a fixed list rather
    /// than a codex query.
    /// </summary>
    public static NaturalResourceInfo ToInfo(this NaturalResourceID typeId)
    {
        NaturalResourceInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.NATURAL_RESOURCE, (byte)typeId, out info)) return null;
        return info;
    }

    #endregion Helpers

    #endregion - NaturalResourceInfo -

    #region _ - NaturalResourceID -_

    #region Helpers

    public static string ToName(this NaturalResourceID typeId)
    {
        return Lexicon.GetName(typeId);
    }
    #endregion Helpers

    #endregion - NaturalResourceID -

    #region _ - LandRouteInfo -_

    #region Helpers

    /// <summary>
    /// IsPath and IsRoad call this and read routeType from the returned record.
    /// </summary>
    public static LandRouteInfo ToInfo(this LandRouteID typeId)
    {
        LandRouteInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.LAND_ROUTE, (byte)typeId, out info)) return null;
        return info;
    }


    #endregion Helpers

    #endregion _ - LandRouteInfo -

    #region _ - LandRouteID -_

    #region Helpers
    public static string ToName(this LandRouteID typeId)
    {
        return Lexicon.GetName(typeId);
    }
    #endregion Helpers

    #endregion - LandRouteID -

    #region _ - ProjectileInfo -_

    #region Helpers

    public static ProjectileInfo ToInfo(this ProjectileID typeId)
    {
        ProjectileInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.PROJECTILE, (byte)typeId, out info)) return null;
        return info;
    }
    #endregion Helpers
    #endregion - ProjectileInfo -

    #region _ - ProjectileID -_
    public static string ToName(this ProjectileID typeId)
    {
        return Lexicon.GetName(typeId);
    }

    #endregion - ProjectileID -

    #region _ - StructureInfo -_

    #region Helpers

    public static StructureInfo ToInfo(this StructureID typeId)
    {
        StructureInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.STRUCTURE, (byte)typeId, out info)) return null;
        return info;
    }

    /// <summary>
    /// Returns null both when the id is missing and when the stored record is not a T, because the
    /// result is converted with "as"; asking for a subtype the record does not have yields null,
    /// not an exception.
    /// </summary>
    public static T ToInfo<T>(this StructureID typeId) where T : StructureInfo
    {
        StructureInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.STRUCTURE, (byte)typeId, out info)) return null;
        return info as T;
    }
    #endregion Helpers

    #endregion StructureInfo

    #region _ - StructureID -_
    public static string ToName(this StructureID typeId)
    {
        return Lexicon.GetName(typeId);
    }

    #endregion - StructureID -

    #region _ - TrackInfo -_

    #region Helpers

    public static TrackInfo ToInfo(this TrackID typeId)
    {
        TrackInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.TRACK, (byte)typeId, out info)) return null;
        return info;
    }
    #endregion Helpers

    #endregion - TrackInfo -

    #region _ - TrackID -_
    #region Helpers
    public static string ToName(this TrackID typeId)
    {
        return Lexicon.GetName(typeId);
    }

    #endregion Helpers

    #endregion - TrackID -

    #region _ - TrainInfo -_

    #region Helpers

    /// <summary>
    /// TRAIN, TRAIN_ENGINE and TRAIN_HOPPER are separate entity types, each looked up in its own
    /// table by its own enum.
    /// </summary>
    public static TrainInfo ToInfo(this TrainID typeId)
    {
        TrainInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.TRAIN, (byte)typeId, out info)) return null;
        return info;
    }
    #endregion Helpers

    #endregion - TrainInfo -

    #region _ - TrainID -_

    #region Helpers
    public static string ToName(this TrainID typeId)
    {
        return Lexicon.GetName(typeId);
    }

    #endregion Helpers

    #endregion - TrainID -

    #region _ - TrainEngineInfo -_
    #region Helpers
    public static TrainEngineInfo ToInfo(this TrainEngineID typeId)
    {
        TrainEngineInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.TRAIN_ENGINE, (byte)typeId, out info)) return null;
        return info;
    }

    #endregion Helpers
    #endregion - TrainEngineInfo -

    #region _ - TrainEngineID -_

    #region Helpers
    public static string ToName(this TrainEngineID typeId)
    {
        return Lexicon.GetName(typeId);
    }

    #endregion Helpers

    #endregion - TrainEngineID -

    #region _ - TrainHopperInfo -_

    #region Helpers

    public static TrainHopperInfo ToInfo(this TrainHopperID typeId)
    {
        TrainHopperInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.TRAIN_HOPPER, (byte)typeId, out info)) return null;
        return info;
    }

    #endregion

    #endregion - TrainHopperInfo -

    #region _ - TrainHopperID -_
    #region Helpers
    public static string ToName(this TrainHopperID typeId)
    {
        return Lexicon.GetName(typeId);
    }
    #endregion Helpers
    #endregion - TrainHopperID -

    #region _ - UnitInfo -_

    #region Helpers
    public static UnitInfo ToInfo(this UnitID typeId)
    {
        UnitInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.UNIT, (byte)typeId, out info)) return null;
        return info;
    }
    #endregion

    #endregion - UnitInfo -

    #region _ - UnitID -_
    public static string ToName(this UnitID typeId)
    {
        return Lexicon.GetName(typeId);
    }

    #endregion - UnitID -

    #region _ - UtilityInfo -_
    #region Helpers
    public static UtilityInfo ToInfo(this UtilityID typeId)
    {
        UtilityInfo info;
        if (!Game.instance.codex.TryGetByTypeId(EntityInfo.Type.UTILITY, (byte)typeId, out info)) return null;
        return info;
    }

    #endregion Helpers

    #endregion - UtilityInfo -

    #region _ - UtilityID -_
    public static string ToName(this UtilityID typeId)
    {
        return Lexicon.GetName(typeId);
    }

    #endregion - UtilityID -

    #region _ - PortExpeditionInfo -_

    #region Helpers
    public static PortExpeditionInfo ToInfo(this PortExpeditionId typeId)
    {
        PortExpeditionInfo info;
        // Expeditions come from portExpeditionsInfo.expeditionDict keyed by the enum itself, with
        // no byte narrowing; a missing key yields null.
        if (!Game.instance.codex.portExpeditionsInfo.expeditionDict.TryGetValue(typeId, out info)) return null;
        return info;
    }

    #endregion Helpers

    #endregion - PortExpeditionInfo -

    #region _ - TechInfo -_

    #region Helpers
    public static TechInfo ToInfo(this TechID typeId)
    {
        // Delegates to codex.GetTech with no local fallback, so the result for an unknown id is
        // whatever GetTech returns.
        return Game.instance.codex.GetTech(typeId);
    }

    public static T ToInfo<T>(this TechID typeId) where T : TechInfo
    {
        // Uses a direct cast, so a record of another TechInfo subtype throws InvalidCastException
        // while a null record stays null; contrast the "as" conversion in the StructureID
        // overload.
        return (T)Game.instance.codex.GetTech(typeId);
    }

    #endregion Helpers

    #endregion - TechInfo -

    #region _ - TechID -_

    #region Helpers
    public static string ToName(this TechID typeId)
    {
        return Lexicon.GetName(typeId);
    }

    #endregion Helpers

    #endregion - TechID -

    #region _ - TechCategory -_

    #region Helpers
    public static string ToName(this TechCategory techCategory)
    {
        return Lexicon.GetName(techCategory);
    }
    #endregion

    #endregion - TechCategory -

    #region _ - Age -_

    /// <summary>
    /// ToName gives an age's full Lexicon name and ToShort its short form from GetShortName.
    /// </summary>
    public static string ToName(this Age age) { return Lexicon.GetName(age); }

    /// <summary>
    /// Key names go through Lexicon like the enum ids above.
    /// </summary>
    public static string ToName(this KeyCode keyCode) { return Lexicon.GetName(keyCode); }

    public static string ToShort(this Age age) { return Lexicon.GetShortName(age); }

    #endregion _ - Age - 

    #region _ - PortExpeditionId -_

    #region Helpers

    public static string ToName(this PortExpeditionId expeditionId)
    {
        return Lexicon.GetName(expeditionId);
    }

    #endregion

    #endregion - PortExpedition - 

    #region _ - ScenarioGame.Type -_

    #region Helpers
    public static string ToName(this ScenarioGame.Type scenarioGameType)
    {
        return Lexicon.GetName(scenarioGameType);
    }

    #endregion Helpers

    #endregion - ScenarioGame.Type -

    #region _ - TraderReputation -_

    #region Helpers
    public static string ToName(this TraderReputation typeId)
    {
        return Lexicon.GetName(typeId);
    }
    #endregion Helpers

    #endregion - TraderReputation -

    #region _ - BuildingTypeID -_

    #region Helpers
    /// <summary>
    /// Checks to see if the supplied building is a Research Bench.
    /// </summary>
    public static bool IsResearchBuilding(this BuildingID buildingTypeId)
    {
        // Every codex-backed predicate checks Game.instance first, so it answers false rather than
        // dereferencing a missing game; fixed-id checks such as IsRoadImprover need no game at
        // all.
        return (Game.instance != null && Game.instance.codex.IsResearchBuilding(buildingTypeId));
    }

    /// <summary>
    /// Checks to see if the supplied building is a Road Improver.
    /// </summary>
    public static bool IsRoadImprover(this BuildingID buildingTypeId)
    {
        // Only Road_Layer counts; this is a fixed comparison, not a codex category.
        return buildingTypeId == BuildingID.Road_Layer;
    }

    /// <summary>
    /// Checks to see if the supplied building is a Logging Camp.
    /// </summary>
    public static bool IsTreeChopper(this BuildingID buildingTypeId)
    {
        return (Game.instance != null && Game.instance.codex.IsTreeChopperBuilding(buildingTypeId));
    }

    /// <summary>
    /// Checks to see if the supplied building is a Forestry Camp.
    /// </summary>
    public static bool IsTreePlanter(this BuildingID buildingTypeId)
    {
        return (Game.instance != null && Game.instance.codex.IsTreePlanterBuilding(buildingTypeId));
    }

    /// <summary>
    /// Checks to see if the supplied building is a Fishing Hut.
    /// </summary>
    public static bool IsFishingStation(this BuildingID buildingTypeId)
    {
        return (Game.instance != null && Game.instance.codex.IsFishingStationBuilding(buildingTypeId));
    }

    /// <summary>
    /// Checks to see if the supplied building is a Mission.
    /// </summary>
    public static bool IsChurch(this BuildingID buildingTypeId)
    {
        return (Game.instance != null && Game.instance.codex.IsChurchBuilding(buildingTypeId));
    }

    /// <summary>
    /// Checks to see if the supplied building is a Quarry or Deep Mine.
    /// </summary>
    public static bool IsMine(this BuildingID buildingTypeId)
    {
        // True if either codex category matches, so the result follows whatever the codex assigns
        // to surface and shaft miners.
        return IsSurfaceMine(buildingTypeId) || IsShaftMine(buildingTypeId);
    }

    /// <summary>
    /// Checks to see if the supplied building is a Quarry.
    /// </summary>
    public static bool IsSurfaceMine(this BuildingID buildingTypeId)
    {
        return (Game.instance != null && Game.instance.codex.IsSurfaceMinerBuilding(buildingTypeId));
    }

    /// <summary>
    /// Checks to see if the supplied buildings is a Deep Mine.
    /// </summary>
    public static bool IsShaftMine(this BuildingID buildingTypeId)
    {
        return (Game.instance != null && Game.instance.codex.IsShaftMinerBuilding(buildingTypeId));
    }

    /// <summary>
    /// Checks to see if the supplied building is a Cow Farm.
    /// </summary>
    public static bool IsCowFarm(this BuildingID buildingTypeId)
    {
        // Fixed-id check; no codex state is read.
        return buildingTypeId == BuildingID.Cow_Farm;
    }

    /// <summary>
    /// Checks to see if the supplied building is a Sheep Farm.
    /// </summary>
    public static bool IsSheepFarm(this BuildingID buildingTypeId)
    {
        return buildingTypeId == BuildingID.Sheep_Farm;
    }

    /// <summary>
    /// Checks to see if the supplied building is a Wheat Farm.
    /// </summary>
    public static bool IsWheatFarm(this BuildingID buildingTypeId)
    {
        return buildingTypeId == BuildingID.Wheat_Farm;
    }

    /// <summary>
    /// Checks to see if the supplied building is a Watch Post / Castle / etc.
    /// </summary>
    public static bool IsAttackingMilitaryBuilding(this BuildingID buildingTypeId)
    {
        return (Game.instance != null && Game.instance.codex.IsAttackingMilitaryBuilding(buildingTypeId));
    }

    /// <summary>
    /// Checks to see if the supplied building is a Warehouse.
    /// </summary>
    public static bool IsStorageBuilding(this BuildingID buildingTypeId)
    {
        return (Game.instance != null && Game.instance.codex.IsStorageBuilding(buildingTypeId));
    }

    /// <summary>
    /// Checks to see if the supplied building extends the Player's Territory.
    /// </summary>
    public static bool DoesGiveTerritory(this BuildingID buildingTypeId)
    {
        // Membership in the codex's territoryBuildingHash set decides this, not a per-type method.
        return (Game.instance != null && Game.instance.codex.territoryBuildingHash.Contains(buildingTypeId));
    }

    /// <summary>
    /// Checks to see if the supplied building is a Harbour.
    /// </summary>
    public static bool IsHarbour(this BuildingID buildingTypeId)
    {
        return (Game.instance != null && Game.instance.codex.IsHarbourBuilding(buildingTypeId));
    }

    /// <summary>
    /// Checks to see if the supplied building is a Train Station.
    /// </summary>
    public static bool IsTrainStation(this BuildingID buildingTypeId)
    {
        return (Game.instance != null && Game.instance.codex.IsTrainStationBuilding(buildingTypeId));
    }

    public static bool IsRoadBridgeConstructionBuilding(this BuildingID buildingTypeId)
    {
        return (Game.instance != null && Game.instance.codex.IsRoadBridgeConstructionBuilding(buildingTypeId));
    }

    /// <summary>
    /// Checks to see if the supplied building is a Trading Post/Exchange/etc.
    /// </summary>
    public static bool IsTradeBuilding(this BuildingID buildingTypeId)
    {
        // Membership in tradeBuildingHash decides this; allied trade terminals are checked
        // separately by IsAlliedTradeBuilding.
        return (Game.instance != null && Game.instance.codex.tradeBuildingHash.Contains(buildingTypeId));
    }

    /// <summary>
    /// Checks to see if the supplied building is an allied trade terminal.
    /// </summary>
    public static bool IsAlliedTradeBuilding(this BuildingID buildingTypeId)
    {
        return (Game.instance != null && Game.instance.codex.IsAlliedTradeTerminalBuilding(buildingTypeId));
    }

    /// <summary>
    /// Checks to see if the supplied building is a Residence.
    /// </summary>
    public static bool IsResidence(this BuildingID buildingTypeId)
    {
        // Only the single Residence id counts.
        return (buildingTypeId == BuildingID.Residence);
    }

    /// <summary>
    /// Checks to see if the supplied building gives a proximity boost to another building.
    /// </summary>
    public static bool DoesGiveProximityBoost(this BuildingID buildingTypeId)
    {
        // Membership in proximityBoostBuildingHash decides this.
        return (Game.instance != null && Game.instance.codex.proximityBoostBuildingHash.Contains(buildingTypeId));
    }

    public static bool IsMonument(this BuildingID buildingTypeId)
    {
        // The three monument sizes are the only ids that return true; every other building falls
        // through to false.
        switch (buildingTypeId)
        {
            case BuildingID.Monument_Small:
            case BuildingID.Monument_Medium:
            case BuildingID.Monument_Large: return true;
        }
        return false;
    }

    /// <summary>
    /// Determines whether the supplied building type id can have it's height adjusted.
    /// </summary>
    public static bool CanAdjustHeight(this BuildingID buildingTypeId)
    {
        // Height adjustment is tied to train-station status, so it inherits the Game.instance
        // check and answers false without a game.
        return (IsTrainStation(buildingTypeId));
    }
    #endregion Helpers
    #endregion - BuildingTypeID -

    #region _ - EntityInfo.Type -_

    /// <summary>
    /// Checks to see if the supplied EntityInfo.Type is able to be named by the Player.
    /// </summary>
    public static bool CanSetName(this EntityInfo.Type type)
    {
        // Every type except these four can be named; e.g. BUILDING gives true and FLORA gives
        // false.
        return (type != EntityInfo.Type.RESOURCE &&
                type != EntityInfo.Type.FLORA &&
                type != EntityInfo.Type.NATURAL_RESOURCE &&
                type != EntityInfo.Type.BRIDGE);
    }

    #endregion - EntityInfo.Type -

    #region _ - PlayerColourId -_

    /// <summary>
    /// Returns the RGB colour value for the supplied player colour id enum
    /// </summary>
    /// <param name="playerColourId"></param>
    public static Color ToColour1(this PlayerColourId playerColourId)
    {
        // A populated primary dictionary takes priority: when it has any entries, the default
        // reference list is never consulted, even for ids missing from the dictionary.
        if (ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.Count > 0)
        {
            if (!ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.TryGetValue(playerColourId, out var colour))
            {
                // An id absent from the populated dictionary falls back to white.
                return Color.white;
            }
            return colour;
        }
        else
        {
            // Empty-dictionary path: the first default reference whose playerId matches supplies
            // color1; with no match Find yields null, and the null-conditional plus ?? turn that
            // into white.
            return ResourceSingleton<GlobalAssetManager>.Instance.defaultPlayerColourRefs.Find(_col => _col.playerId == playerColourId)?.color1 ?? Color.white;
        }
    }

    /// <summary>
    /// Secondary-colour counterpart of ToColour1 with the same priority rules, reading
    /// playerColourSecondaryColDict and color2.
    /// </summary>
    public static Color ToColour2(this PlayerColourId playerColourId)
    {
        if (ResourceSingleton<GlobalAssetManager>.Instance.playerColourSecondaryColDict.Count > 0)
        {
            if (!ResourceSingleton<GlobalAssetManager>.Instance.playerColourSecondaryColDict.TryGetValue(playerColourId, out var colour))
            {
                return Color.white;
            }
            return colour;
        }
        else
        {
            return ResourceSingleton<GlobalAssetManager>.Instance.defaultPlayerColourRefs.Find(_col => _col.playerId == playerColourId)?.color2 ?? Color.white;
        }
    }
    #endregion - PlayerColourId -

    #region _ - LandRouteID -_

    public static bool IsPath(this LandRouteID landRouteTypeId)
    {
        // Sentinel ids are rejected before any codex lookup.
        if (landRouteTypeId == LandRouteID._None ||
            landRouteTypeId == LandRouteID._INTERNAL)
            return false;

        var landRouteMovementInfo = landRouteTypeId.ToInfo();
        // An id with no codex record is not treated as a path.
        if (landRouteMovementInfo == null)
            return false;

        return landRouteMovementInfo.routeType == LandRoute.RouteType.Path;
    }

    public static bool IsRoad(this LandRouteID landRouteTypeId)
    {
        // Same sentinel and missing-record handling as IsPath, testing for RouteType.Road instead.
        if (landRouteTypeId == LandRouteID._None ||
            landRouteTypeId == LandRouteID._INTERNAL)
            return false;

        var landRouteMovementInfo = landRouteTypeId.ToInfo();
        if (landRouteMovementInfo == null)
            return false;

        return landRouteMovementInfo.routeType == LandRoute.RouteType.Road;
    }

    public static LandRouteID GetEquivalentPath(this LandRouteID landRouteTypeId)
    {
        // Anything that is not a road, including paths and sentinels, is returned unchanged.
        if (!landRouteTypeId.IsRoad())
            return landRouteTypeId;

        // Relies on LandRouteID ordering in which each road value directly follows its path
        // equivalent; e.g. a road with value 5 maps to 5 - 1 = 4.
        return landRouteTypeId - 1;
    }
    #endregion - LandRouteID -

    #region _ - Land bridge -_
    public static bool IsBridge(this TrackLandMode trackLandMode)
    {
        // Both the bridge span and its support count as bridge.
        return trackLandMode == TrackLandMode.BRIDGE ||
               trackLandMode == TrackLandMode.BRIDGE_SUPPORT;
    }
    #endregion - Land bridge -

    #region _ - ItemID -_

    public static bool IsNaturalResource(this ItemID itemTypeId)
    {
        switch (itemTypeId)
        {
            // A fixed list of seven items; an item not named here returns false.
            case ItemID.STONE:
            case ItemID.COAL:
            case ItemID.IRON_ORE:
            case ItemID.SALT:
            case ItemID.CLAY:
            case ItemID.QUARTZ:
            case ItemID.GOLD:
                return true;
        }
        return false;
    }

    public static BridgeID ToBridgeTypeId(this TrackID typeId)
    {
        switch (typeId)
        {
            // Each listed track shape maps to the bridge id of the same name; any other track
            // value returns _NONE.
            case TrackID.CURVE_LEFT: return BridgeID.CURVE_LEFT;
            case TrackID.CURVE_RIGHT: return BridgeID.CURVE_RIGHT;
            case TrackID.SBEND_LEFT: return BridgeID.SBEND_LEFT;
            case TrackID.SBEND_RIGHT: return BridgeID.SBEND_RIGHT;
            case TrackID.SLOPE: return BridgeID.SLOPE;
            case TrackID.SLOPE_UP_CURVE_LEFT: return BridgeID.SLOPE_UP_CURVE_LEFT;
            case TrackID.SLOPE_UP_CURVE_RIGHT: return BridgeID.SLOPE_UP_CURVE_RIGHT;
            case TrackID.SLOPE_UP_IN: return BridgeID.SLOPE_UP_IN;
            case TrackID.SLOPE_UP_IN_AND_OUT: return BridgeID.SLOPE_UP_IN_AND_OUT;
            case TrackID.SLOPE_UP_IN_AND_OUT_SMALL: return BridgeID.SLOPE_UP_IN_AND_OUT_SMALL;
            case TrackID.SLOPE_UP_OUT: return BridgeID.SLOPE_UP_OUT;
            case TrackID.STANDARD: return BridgeID.STANDARD;
        }
        return BridgeID._NONE;
    }

    #endregion - ItemID -

    #region _ - ClientManager.GameProperties -_

    /// <summary>
    /// Checks to see if the supplied frontier id is in the current month.
    /// </summary>
    public static bool IsActiveFrontier(this string frontierId)
    {
        // Compares against the UTC calendar month, so the active frontier changes at UTC month
        // boundaries. A start of DateTime.MinValue from an unparsable id never matches the current
        // month.
        var currentTime = DateTime.UtcNow;
        var frontierStart = frontierId.ToFrontierStartDateTime();

        return (frontierStart.Year == currentTime.Year &&
                frontierStart.Month == currentTime.Month);
    }

    /// <summary>
    /// Converts the supplied frontier id to a localised month and year title.
    /// </summary>
    public static string ToFrontierTitle(this string frontierId)
    {
        if (frontierId.Length < 6)
        {
            return "-error 0:" + frontierId;
        }
        // The year is the four characters right after the "frontier_" prefix and the month the
        // next two; e.g. month text "07" parses to 7 and selects the "Month7" translation key.
        var frontierYearStartIndex = "frontier_".Length;
        var frontierYear = frontierId.Substring(frontierYearStartIndex, 4);
        // An unparsable month returns an error string instead of a title; the year is passed on as
        // raw text without parsing.
        if (!int.TryParse(frontierId.Substring(frontierYearStartIndex + 4, 2), out var frontierMonth))
        {
            return "-error 1:" + frontierId;
        }
        // The localised "MonthYear" template receives the month name as {0} and the year text as
        // {1}.
        return string.Format(LocalizationManager.GetTranslation("MonthYear"), LocalizationManager.GetTranslation($"Month{frontierMonth}"), frontierYear);
    }

    /// <summary>
    /// Converts the supplied frontier id to its end DateTime.
    /// </summary>
    public static DateTime ToFrontierEndDateTime(this string frontierId)
    {
        // AddMonths rolls the year, so a December start ends on the first of January of the next
        // year; an unparsable id gives DateTime.MinValue plus one month.
        return frontierId.ToFrontierStartDateTime().AddMonths(1);
    }

    /// <summary>
    /// Converts the supplied frontier id to its start DateTime.
    /// </summary>
    public static DateTime ToFrontierStartDateTime(this string frontierId)
    {
        // Uses the same offsets as ToFrontierTitle: four year characters and two month characters
        // after the prefix.
        var frontierYearStartIndex = "frontier_".Length;
        var frontierYear = frontierId.Substring(frontierYearStartIndex, 4);
        var frontierMonth = frontierId.Substring(frontierYearStartIndex + 4, 2);

        // DateTime.MinValue marks an unparsable year or month; IsActiveFrontier never matches it.
        if (!int.TryParse(frontierYear, out var year))
        {
            return DateTime.MinValue;
        }
        if (!int.TryParse(frontierMonth, out var month))
        {
            return DateTime.MinValue;
        }

        // Day is fixed at 1. The DateTime constructor throws rather than returning MinValue when
        // the parsed month lies outside 1 to 12.
        return new DateTime(year, month, 1);
    }

    public static string ToFrontierRankingsId(this string frontierId)
    {
        // Prefixes "frontier_" again; since frontier ids begin with "frontier_", the result starts
        // with "frontier_frontier", which is exactly what IsFrontierRankingsId tests.
        return string.Format("frontier_{0}", frontierId);
    }

    #endregion - ClientManager.GameProperties -

    #region _ - int -_
    public static EntityInfo.Type GetEntityType(this int entityTypeId)
    {
        // Rounds down to the enclosing block of 1000: 19003 / 1000f = 19.003, floored to 19, times
        // 1000 gives 19000. A negative id floors below zero, e.g. -5 gives -1000.
        var flooredType = (int)(Mathf.Floor(entityTypeId / 1000f) * 1000f);

        // Block 0 holds buildings and block 19000 road bridges; every other block, including
        // negative ones, maps to _NONE.
        if (flooredType == 0)
            return EntityInfo.Type.BUILDING;

        if (flooredType == 19000)
            return EntityInfo.Type.ROAD_BRIDGE;

        return EntityInfo.Type._NONE;
    }


    public static int GetTypedEntityTypeId(this int entityTypeId)
    {
        // Keeps the position within the block, e.g. 19003 % 1000 = 3. C# remainder keeps the
        // dividend's sign, so -5 gives -5.
        return (entityTypeId % 1000);
    }
    #endregion - int -

    #region _ - Vector2 -_

    /// <summary>
    /// Returns a copy of the supplied Vector2 rotated by the supplied angle.
    /// </summary>
    public static Vector2 RotateD(this Vector2 v, float delta)
    {
        // Standard 2D rotation with delta in radians, since Mathf.Cos and Mathf.Sin take radians;
        // counter-clockwise for positive delta in a y-up frame, e.g. (1, 0) rotated by π/2 becomes
        // about (0, 1).
        return new Vector2(
            v.x * Mathf.Cos(delta) - v.y * Mathf.Sin(delta),
            v.x * Mathf.Sin(delta) + v.y * Mathf.Cos(delta));
    }

    /// <summary>
    /// Rotates a collection of UVs by the supplied rotation in radians.
    /// </summary>
    public static void RotateUVs(this Vector2[] uvs, float rotationRadians)
    {
        // Sine and cosine are computed once and reused for every UV in the array.
        var cos = Mathf.Cos(rotationRadians);
        var sin = Mathf.Sin(rotationRadians);
        var midPoint = new Vector2(0.5f, 0.5f);

        for (int i = 0; i < uvs.Length; i++)
        {
            // Each UV is shifted so the rotation pivots on the texture centre (0.5, 0.5) instead
            // of the origin, then shifted back at the end.
            uvs[i] -= midPoint;

            // Both results go into locals first because y needs the original x; writing uvs[i].x
            // before computing y would rotate with an already changed value.
            float x = (cos * uvs[i].x) + (-sin * uvs[i].y);
            float y = (sin * uvs[i].x) + (cos * uvs[i].y);

            // Array elements are variables, so assigning the struct's fields changes the caller's
            // array in place; nothing is returned.
            uvs[i].x = x;
            uvs[i].y = y;

            uvs[i] += midPoint;
        }
    }

    /// <summary>
    /// Rotates a UV by the supplied rotation in radians.
    /// </summary>
    public static Vector2 RotateUV(this Vector2 uv, float rotationRadians)
    {
        var cos = Mathf.Cos(rotationRadians);
        var sin = Mathf.Sin(rotationRadians);
        var midPoint = new Vector2(0.5f, 0.5f);

        // Works on the parameter copy and returns it, so the caller's value is untouched; e.g. (1,
        // 0.5) by π/2 becomes (0.5, 0) after centring, (0, 0.5) after rotating and (0.5, 1) once
        // shifted back.
        uv -= midPoint;

        float x = cos * uv.x + -sin * uv.y;
        float y = sin * uv.x + cos * uv.y;

        uv.x = x;
        uv.y = y;

        uv += midPoint;

        return uv;
    }
    #endregion - Vector2 -

    #region - List of ints -
    /// <summary>
    /// In-place Fisher–Yates shuffle: each pass picks k from the unshuffled prefix [0, count) and
    /// swaps it into the last prefix slot, then shrinks the prefix by one.
    /// </summary>
    public static void Shuffle(this List<int> listToShuffle)
    {
        var rng = new System.Random();
        var count = listToShuffle.Count;

        while (count > 1)
        {
            // With 3 items, k is drawn from 0–2 and swapped into index 2, then from 0–1 into index
            // 1; index 0 keeps what remains. Lists of 0 or 1 items skip the loop and are
            // untouched.
            var k = rng.Next(count);
            int value = listToShuffle[k];
            listToShuffle[k] = listToShuffle[--count];
            listToShuffle[count] = value;
        }
    }
    #endregion

    #region string
    public static bool IsFrontierRankingsId(this string id)
    {
        // Matches ids built by ToFrontierRankingsId from a frontier id, whose own "frontier_"
        // prefix follows the added one.
        return id.StartsWith("frontier_frontier");
    }

    #endregion - string -

    #region _ - GameSettingAI -_
    public static ScenarioDifficulty ToDifficulty(this GameSettingAI gameSettingAI)
    {
        // Each AI setting maps to the difficulty of the same name.
        switch (gameSettingAI)
        {
            case GameSettingAI.CASUAL:
                {
                    return ScenarioDifficulty.CASUAL;
                }
            case GameSettingAI.NORMAL:
                {
                    return ScenarioDifficulty.NORMAL;
                }
            case GameSettingAI.HARD:
                {
                    return ScenarioDifficulty.HARD;
                }
        }
        // Any setting not listed above defaults to NORMAL difficulty.
        return ScenarioDifficulty.NORMAL;
    }
    #endregion - GameSettingAI -

    #region _ - ScenarioGame.Type -_
    public static bool IsCore(this ScenarioGame.Type scenarioGameType){
        // Five core types return true; any other type, including Random and Unknown, returns
        // false.
        switch (scenarioGameType)
        {
            case ScenarioGame.Type.Core:
            case ScenarioGame.Type.Core_Multiplayer_Coop1:
            case ScenarioGame.Type.Core_DLC1:
            case ScenarioGame.Type.Core_Multiplayer:
            case ScenarioGame.Type.Core_Multiplayer_DLC1: return true;
        }
        return false;
    }
    #endregion - ScenarioGame.Type -

    #region _ - ScenarioID -_

    public static ScenarioGame.Type GetScenarioGameType(this ScenarioID scenarioID)
    {
        // Sentinel ids are handled first so their numeric values never fall into the ranges below.
        if (scenarioID == ScenarioID._RANDOM)
            return ScenarioGame.Type.Random;
        if(scenarioID == ScenarioID._NO_SCENARIO ||
            scenarioID == ScenarioID._WORK_IN_PROGRESS ||
            scenarioID == ScenarioID._UNASSIGNED)
            return ScenarioGame.Type.Unknown;

        var intId = (int)scenarioID;

        // Ranges are checked in ascending order: below 30 Core, 30–49 Core_DLC1, 50–99
        // Core_Multiplayer_Coop1, 100–119 Core_Multiplayer, 120 and above Core_Multiplayer_DLC1;
        // e.g. 75 gives Core_Multiplayer_Coop1.
        if (intId < 30)
            return ScenarioGame.Type.Core;

        if (intId < 50)
            return ScenarioGame.Type.Core_DLC1;

        if (intId < 100)
            return ScenarioGame.Type.Core_Multiplayer_Coop1;

        if (intId < 120)
            return ScenarioGame.Type.Core_Multiplayer;

        return ScenarioGame.Type.Core_Multiplayer_DLC1;
    }

    #endregion - ScenarioID -

    #region _ - MaterialPropertyBlock - _

    /// <summary>
    /// A simple function that modifies the supplied Material Property Block to have the appropriate player colour offsets.
    /// </summary>
    /// <param name="propertyBlock"></param>
    /// <param name="playerColourId"></param>
    public static void PopulatePropertyBlockWithPlayerColour(this MaterialPropertyBlock propertyBlock, PlayerColourId playerColourId)
    {
        // The offsets lay the colours on a grid in steps of 0.25: X walks across 0, 0.25, 0.5,
        // 0.75 and Y steps down a row from 0.75 every four colours, so Blue sits at (0, 0.75) and
        // Black at (0, 0.25).
        switch (playerColourId)
        {
            case PlayerColourId.Blue:
                {
                    propertyBlock.SetFloat("_BotColourOffsetX", 0f);
                    propertyBlock.SetFloat("_BotColourOffsetY", 0.75f);
                    break;
                }
            case PlayerColourId.Red:
                {
                    propertyBlock.SetFloat("_BotColourOffsetX", 0.25f);
                    propertyBlock.SetFloat("_BotColourOffsetY", 0.75f);
                    break;
                }

            case PlayerColourId.Green:
                {
                    propertyBlock.SetFloat("_BotColourOffsetX", 0.5f);
                    propertyBlock.SetFloat("_BotColourOffsetY", 0.75f);
                    break;
                }
            case PlayerColourId.Purple:
                {
                    propertyBlock.SetFloat("_BotColourOffsetX", 0.75f);
                    propertyBlock.SetFloat("_BotColourOffsetY", 0.75f);
                    break;
                }
            case PlayerColourId.Pink:
                {
                    propertyBlock.SetFloat("_BotColourOffsetX", 0f);
                    propertyBlock.SetFloat("_BotColourOffsetY", 0.5f);
                    break;
                }

            case PlayerColourId.Yellow:
                {
                    propertyBlock.SetFloat("_BotColourOffsetX", 0.25f);
                    propertyBlock.SetFloat("_BotColourOffsetY", 0.5f);
                    break;
                }
            case PlayerColourId.Orange:
                {
                    propertyBlock.SetFloat("_BotColourOffsetX", 0.5f);
                    propertyBlock.SetFloat("_BotColourOffsetY", 0.5f);
                    break;
                }
            case PlayerColourId.Brown:
                {
                    propertyBlock.SetFloat("_BotColourOffsetX", 0.75f);
                    propertyBlock.SetFloat("_BotColourOffsetY", 0.5f);
                    break;
                }

            case PlayerColourId.Black:
                {
                    propertyBlock.SetFloat("_BotColourOffsetX", 0f);
                    propertyBlock.SetFloat("_BotColourOffsetY", 0.25f);
                    break;
                }
            case PlayerColourId.Special1:
                {
                    propertyBlock.SetFloat("_BotColourOffsetX", 0.25f);
                    propertyBlock.SetFloat("_BotColourOffsetY", 0.25f);
                    break;
                }
            case PlayerColourId.Special2:
                {
                    propertyBlock.SetFloat("_BotColourOffsetX", 0.5f);
                    propertyBlock.SetFloat("_BotColourOffsetY", 0.25f);
                    break;
                }
            case PlayerColourId.Special3:
                {
                    propertyBlock.SetFloat("_BotColourOffsetX", 0.75f);
                    propertyBlock.SetFloat("_BotColourOffsetY", 0.25f);
                    break;
                }
            case PlayerColourId.Special4:
                {
                    // Special4 alone occupies the bottom row at (0, 0). A colour not listed here
                    // leaves the property block unchanged.
                    propertyBlock.SetFloat("_BotColourOffsetX", 0f);
                    propertyBlock.SetFloat("_BotColourOffsetY", 0f);
                    break;
                }
        }
    }
    #endregion - MaterialPropertyBlock -

    #region _ - List of IWeightEntries - _

    /// <summary>
    /// Picks a random entry from the list, weighted by each entry's weighting.
    /// Falls back to the first entry.
    /// </summary>
    public static T GetWeightingEntry<T>(this List<T> weightingList) where T : IWeightingEntry
    {
        // sum
        int totalWeight = 0;
        // The total is the plain sum of all weightings and is what the random draw is scaled to.
        foreach (T entry in weightingList)
        {
            totalWeight += entry.GetWeighting();
        }

        // random of sum
        var randomWeight = UnityEngine.Random.Range(0, totalWeight);

        // UnityEngine.Random.Range with int arguments excludes the maximum, so randomWeight lies
        // in [0, totalWeight). The walk returns the first entry whose running total exceeds it;
        // e.g. weights 2, 3, 5 with randomWeight 4 give totals 2 then 5, and 4 < 5 selects the
        // second entry.
        var currentWeight = 0;
        foreach (T entry in weightingList)
        {
            currentWeight += entry.GetWeighting();
            if (randomWeight < currentWeight)
                return entry;
        }

        // Reached when every weight is 0, because randomWeight 0 is never below a running total of
        // 0, so the first entry is returned. An empty list has no index 0, so the indexer throws
        // ArgumentOutOfRangeException.
        return weightingList[0];
    }
    #endregion - List of IWeightEntries - _-
}
