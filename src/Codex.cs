/*
 * Holds every game definition in per-type lists with byte-keyed dictionaries, together with techs
 * and the tuning info objects, and derives lookup caches from them. The expected order is:
 * construct, call Init, apply any mod adds and removes, then call OnComplete. Most getters return
 * the OnComplete caches, so they do not see later changes, while GetBuildings and
 * GetNaturalResources rebuild their list on each call. AddEntity and AddTech replace an entry that
 * has the same id without moving it. Serialise writes the tuning objects, every entity list in a
 * fixed type order, and then the techs. Deserialise feeds them back through AddEntity and AddTech
 * and does not rebuild the caches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Every definition a game is played with: entity infos by type and byte type id, techs, and the
/// global, terrain, market, player and expedition tuning. Init gathers the built-in registries,
/// mods then add, replace or remove entries, and OnComplete builds the lookup caches. A copy made
/// by Init alone is kept in each save as the creation codex.
/// </summary>
public class Codex : ISerialisable
{
    public GlobalInfo globalInfo;
    public TerrainInfo terrainInfo;
    public MarketInfo marketInfo;
    public PlayerInfo playerInfo;
    public PortExpeditionsInfo portExpeditionsInfo;
    public GenericBuildingInfo genericBuildingInfo;

    /// <summary>
    /// Holds one list and one dictionary for each EntityInfo.Type except _NONE, both created in the
    /// constructor. The list keeps order and the dictionary looks entries up by byte type id;
    /// AddEntity and RemoveEntityRange update both together.
    /// </summary>
    Dictionary<EntityInfo.Type, List<EntityInfo>> infoLists = new Dictionary<EntityInfo.Type, List<EntityInfo>>(EntityInfoTypeComparer.instance);
    Dictionary<EntityInfo.Type, Dictionary<byte, EntityInfo>> infoDicts = new Dictionary<EntityInfo.Type, Dictionary<byte, EntityInfo>>(EntityInfoTypeComparer.instance);

    /// <summary>
    /// Techs use the same list-plus-dictionary scheme, keyed by TechID.
    /// </summary>
    List<TechInfo> techs = new List<TechInfo>();
    Dictionary<TechID, TechInfo> techDict = new Dictionary<TechID, TechInfo>(TechIDComparer.instance);
    /// <summary>
    /// Extra pre-researched ids added by AddPreresearchedTechIds without duplicates, and saved with
    /// the codex.
    /// </summary>
    List<int> preresearchedTechIds = new List<int>();

    // Checksum of the construction rules taken when the codex is completed; Validate compares
    // against it so a definition changed during play is noticed.
    int completedConstructionChecksum;

    #region caches (OnComplete)

    /// <summary>
    /// Everything in this region is rebuilt by OnComplete and stays empty until it runs.
    /// </summary>
    public List<Age> validAges = new List<Age>();
    public List<BuildingAge> defaultValidImportExportBuildingAges = new List<BuildingAge>();

    /// <summary>
    /// These classification lists are searched linearly by the Is...Building helpers, while the
    /// hash sets below give constant-time lookups.
    /// </summary>
    public List<BuildingID> researchBuildings = new List<BuildingID>();
    public List<BuildingID> attackingBuildings = new List<BuildingID>();
    public List<BuildingID> surfaceMinerBuildings = new List<BuildingID>();
    public List<BuildingID> shaftMinerBuildings = new List<BuildingID>();
    public List<BuildingID> roadLayerBuildings = new List<BuildingID>();
    public HashSet<BuildingID> territoryBuildingHash = new HashSet<BuildingID>(BuildingIDComparer.instance);
    public HashSet<BuildingID> tradeBuildingHash = new HashSet<BuildingID>(BuildingIDComparer.instance);
    public HashSet<BuildingID> proximityBoostBuildingHash = new HashSet<BuildingID>(BuildingIDComparer.instance);
    HashSet<BuildingID> treeChopperBuildingHash = new HashSet<BuildingID>(BuildingIDComparer.instance);
    HashSet<BuildingID> treePlanterBuildingHash = new HashSet<BuildingID>(BuildingIDComparer.instance);
    HashSet<BuildingID> fishingStationBuildingHash = new HashSet<BuildingID>(BuildingIDComparer.instance);
    HashSet<BuildingID> churchBuildingHash = new HashSet<BuildingID>(BuildingIDComparer.instance);
    HashSet<BuildingID> storageBuildingHash = new HashSet<BuildingID>(BuildingIDComparer.instance);
    HashSet<BuildingID> harbourBuildingHash = new HashSet<BuildingID>(BuildingIDComparer.instance);
    HashSet<BuildingID> trainStationBuildingHash = new HashSet<BuildingID>(BuildingIDComparer.instance);
    HashSet<BuildingID> roadBridgeConstructionBuildingHash = new HashSet<BuildingID>(BuildingIDComparer.instance);
    HashSet<BuildingID> alliedTradeTerminalBuildingHash = new HashSet<BuildingID>(BuildingIDComparer.instance);

    List<BuildingInfo> buildings = new List<BuildingInfo>();
    /// <summary>
    /// Ordered by ordinal comparison of the enum names, so every uppercase letter sorts before any
    /// lowercase one; this is not a display-text order.
    /// </summary>
    List<BuildingInfo> alphabeticalBuildings = new List<BuildingInfo>();
    List<BuildingID> alphabeticalBuildingTypes = new List<BuildingID>();
    List<ResourceInfo> resourceInfos = new List<ResourceInfo>();
    /// <summary>
    /// Only available resources, whereas resourceInfos and resourceIds include all of them.
    /// </summary>
    List<ResourceInfo> alphabeticalResources = new List<ResourceInfo>();
    List<ItemID> alphabeticalItemTypes = new List<ItemID>();
    List<ItemID> resourceIds = new List<ItemID>();
    /// <summary>
    /// Categories in the order their first resource appears in resourceInfos.
    /// </summary>
    List<Item.Category> resourceCategories = new List<Item.Category>();
    Dictionary<Item.Category, List<ItemID>> categoryItemsDict = new Dictionary<Item.Category, List<ItemID>>(ItemCategoryComparer.instance);
    List<NaturalResourceInfo> naturalResources = new List<NaturalResourceInfo>();
    List<NaturalResourceID> naturalResourceTypeIds = new List<NaturalResourceID>();
    List<FloraInfo> floras = new List<FloraInfo>();
    List<WaterContentInfo> waterContents = new List<WaterContentInfo>();
    List<TrainInfo> trains = new List<TrainInfo>();
    /// <summary>
    /// Each item appears once: research items from tech ITEM costs, expedition items from port
    /// provision lists.
    /// </summary>
    List<ItemID> allResearchItems = new List<ItemID>();
    List<ItemID> allExpeditionItems = new List<ItemID>();

    #endregion

    /// <summary>
    /// Creates an empty list and dictionary for every entity type so indexer lookups never miss.
    /// _NONE gets none, so passing _NONE to AddEntity, RemoveEntityRange or GetInfos throws
    /// KeyNotFoundException.
    /// </summary>
    public Codex()
    {
        foreach (EntityInfo.Type type in Enum.GetValues(typeof(EntityInfo.Type)))
        {
            if (type == EntityInfo.Type._NONE)
            {
                continue;
            }
            infoLists[type] = new List<EntityInfo>();
            infoDicts[type] = new Dictionary<byte, EntityInfo>();
        }
    }

    /// <summary>
    /// Gathers the built-in definitions. Needs no running game, so the base codex can be exported
    /// from the menus.
    /// </summary>
    public void Init()
    {
        // Each call builds fresh tuning objects; terrain and market also run their own Init.
        globalInfo = new GlobalInfo();
        terrainInfo = new TerrainInfo();
        terrainInfo.Init();
        marketInfo = new MarketInfo();
        marketInfo.Init();
        playerInfo = new PlayerInfo();
        portExpeditionsInfo = new PortExpeditionsInfo();
        genericBuildingInfo = new GenericBuildingInfo();

        // Every range goes through AddEntity, so running Init again replaces entries by byte type
        // id instead of duplicating them.
        AddEntityRange(EntityInfo.Type.ANIMAL, Animals.Get());
        AddEntityRange(EntityInfo.Type.BOAT, Boats.Get());
        AddEntityRange(EntityInfo.Type.BUILDING, Buildings.Get());
        AddEntityRange(EntityInfo.Type.FLAG, Flags.Get());
        AddEntityRange(EntityInfo.Type.FLORA, Floras.Get());
        AddEntityRange(EntityInfo.Type.RESOURCE, Items.Get());
        AddEntityRange(EntityInfo.Type.UNIT, Units.Get());
        AddEntityRange(EntityInfo.Type.LAND_ROUTE, GetDefaultLandRoutes());
        AddEntityRange(EntityInfo.Type.STRUCTURE, Structures.Get());
        AddEntityRange(EntityInfo.Type.TRAIN, GetDefaultTrains());
        AddEntityRange(EntityInfo.Type.TRAIN_ENGINE, GetDefaultTrainEngines());
        AddEntityRange(EntityInfo.Type.TRAIN_HOPPER, GetDefaultTrainHoppers());
        AddEntityRange(EntityInfo.Type.PROJECTILE, GetDefaultProjectiles());
        AddEntityRange(EntityInfo.Type.NATURAL_RESOURCE, GetDefaultNaturalResources());
        AddEntityRange(EntityInfo.Type.UTILITY, Utilities.Get());
        AddEntityRange(EntityInfo.Type.BRIDGE, Bridges.Get());
        AddEntityRange(EntityInfo.Type.TRACK, Tracks.Get());
        AddEntityRange(EntityInfo.Type.CLIFF, Cliffs.Get());
        AddEntityRange(EntityInfo.Type.WATER_CONTENT, WaterContents.Get());
        AddEntityRange(EntityInfo.Type.ICE, Ices.Get());
        AddEntityRange(EntityInfo.Type.ROAD_BRIDGE, RoadBridges.Get());
        AddEntityRange(EntityInfo.Type.ROAD_BRIDGE_SEGMENT, RoadBridgeSegments.Get());
        // Tunnels and tunnel segments have no registry, so each gets one default entry here.
        AddEntityRange(EntityInfo.Type.TUNNEL, new List<TunnelInfo> { new TunnelInfo { typeId = TunnelID.Brick } });
        AddEntityRange(EntityInfo.Type.TUNNEL_SEGMENT, new List<TunnelSegmentInfo> { new TunnelSegmentInfo { typeId = TunnelSegmentID.Default } });

        // Techs go through AddTech, which likewise replaces by id.
        AddTechRange(Techs.Get());

    }

    /// <summary>
    /// Builds the lookup caches once every mod has been applied.
    /// </summary>
    public void OnComplete()
    {
        // Copies gameAges into a new list, so validAges is a separate list from the one in
        // globalInfo.
        validAges = new List<Age>(globalInfo.gameAges);

        // Rebuilt from the entity list here, so this cache reflects mod changes made before
        // OnComplete.
        buildings = GetInfos<BuildingInfo>(EntityInfo.Type.BUILDING);
        alphabeticalBuildings = new List<BuildingInfo>(buildings);
        alphabeticalBuildings.Sort((_info1, _info2) => string.CompareOrdinal(_info1.typeId.ToString(), _info2.typeId.ToString()));
        alphabeticalBuildingTypes = alphabeticalBuildings.ConvertAll(_info => _info.typeId);

        resourceInfos = GetInfos<ResourceInfo>(EntityInfo.Type.RESOURCE);
        // Only available resources are sorted; resourceIds below keeps every resource in list
        // order.
        alphabeticalResources = resourceInfos.FindAll(_info => _info.isAvailable);
        alphabeticalResources.Sort((_info1, _info2) => string.CompareOrdinal(_info1.typeId.ToString(), _info2.typeId.ToString()));
        alphabeticalItemTypes = alphabeticalResources.ConvertAll(_info => _info.typeId);
        resourceIds = resourceInfos.ConvertAll(_info => _info.typeId);

        // resourceCategories is cleared and refilled in place, so a list a caller got earlier from
        // GetResourceCategories shows the new contents. The per-category item lists are new
        // objects each time.
        resourceCategories.Clear();
        categoryItemsDict.Clear();
        foreach (ResourceInfo resourceInfo in resourceInfos)
        {
            List<ItemID> categoryItems;
            // The first resource seen in a category creates that category's list and records the
            // category.
            if (!categoryItemsDict.TryGetValue(resourceInfo.category, out categoryItems))
            {
                categoryItems = new List<ItemID>();
                categoryItemsDict.Add(resourceInfo.category, categoryItems);
                resourceCategories.Add(resourceInfo.category);
            }
            categoryItems.Add(resourceInfo.typeId);
        }

        naturalResources = GetInfos<NaturalResourceInfo>(EntityInfo.Type.NATURAL_RESOURCE);
        naturalResourceTypeIds = naturalResources.ConvertAll(_info => _info.typeId);
        floras = GetInfos<FloraInfo>(EntityInfo.Type.FLORA);
        waterContents = GetInfos<WaterContentInfo>(EntityInfo.Type.WATER_CONTENT);
        trains = GetInfos<TrainInfo>(EntityInfo.Type.TRAIN);

        // The classification caches are cleared in place before the pass, so a second OnComplete
        // does not pile up entries.
        researchBuildings.Clear();
        attackingBuildings.Clear();
        surfaceMinerBuildings.Clear();
        shaftMinerBuildings.Clear();
        roadLayerBuildings.Clear();
        territoryBuildingHash.Clear();
        tradeBuildingHash.Clear();
        proximityBoostBuildingHash.Clear();
        treeChopperBuildingHash.Clear();
        treePlanterBuildingHash.Clear();
        fishingStationBuildingHash.Clear();
        churchBuildingHash.Clear();
        storageBuildingHash.Clear();
        harbourBuildingHash.Clear();
        trainStationBuildingHash.Clear();
        roadBridgeConstructionBuildingHash.Clear();
        alliedTradeTerminalBuildingHash.Clear();
        defaultValidImportExportBuildingAges.Clear();
        allExpeditionItems.Clear();

        foreach (BuildingInfo info in buildings)
        {
            BuildingID id = info.typeId;

            // HasComp looks at the building's own components and at every age's components, so a
            // component present in any one age is enough to classify the building.
            if (HasComp<BuildingTechResearchDataInfo>(info)) researchBuildings.Add(id);
            if (HasComp<BuildingMilitaryDataInfo>(info, _military => _military.canAttack && _military.attackItemRequirement != null)) attackingBuildings.Add(id);
            // Any military component with an ownership range above zero marks a territory
            // building; a range of zero does not.
            if (HasComp<BuildingMilitaryDataInfo>(info, _military => _military.ownershipRange > 0)) territoryBuildingHash.Add(id);
            if (HasComp<BuildingProductionResourceCollectorDataInfo>(info)) surfaceMinerBuildings.Add(id);
            if (HasComp<BuildingProductionMountainMineDataInfo>(info)) shaftMinerBuildings.Add(id);
            if (HasComp<BuildingProductionRoadImproverDataInfo>(info)) roadLayerBuildings.Add(id);
            if (HasComp<BuildingTradeTerminalDataInfo>(info)) tradeBuildingHash.Add(id);
            if (HasComp<BuildingProximityBoostDataInfo>(info)) proximityBoostBuildingHash.Add(id);
            if (HasComp<BuildingProductionLumberjackDataInfo>(info)) treeChopperBuildingHash.Add(id);
            if (HasComp<BuildingProductionForestryDataInfo>(info)) treePlanterBuildingHash.Add(id);
            if (HasComp<BuildingProductionFishingHutDataInfo>(info)) fishingStationBuildingHash.Add(id);
            if (HasComp<BuildingProductionBlessingBestowerDataInfo>(info)) churchBuildingHash.Add(id);
            // Storage classification tests the temporary storage component's isStorehouse, while
            // the import/export pass below tests BuildingStorageDataInfo.
            if (HasComp<BuildingStorageTemporaryDataInfo>(info, _storage => _storage.isStorehouse)) storageBuildingHash.Add(id);
            if (HasComp<BuildingPortExpeditionDataInfo>(info)) harbourBuildingHash.Add(id);
            if (HasComp<BuildingTrainStationDataInfo>(info)) trainStationBuildingHash.Add(id);
            if (HasComp<BuildingProductionRoadBridgeConstructionDepotDataInfo>(info)) roadBridgeConstructionBuildingHash.Add(id);
            if (HasComp<BuildingAlliedTradeTerminalDataInfo>(info)) alliedTradeTerminalBuildingHash.Add(id);

            // Storehouses and research workshops can always be import and export targets.
            foreach (KeyValuePair<Age, List<EntityDataComponentInfo>> kvp in info.ageComponentsDict)
            {
                foreach (EntityDataComponentInfo compInfo in kvp.Value)
                {
                    // The check runs per age, so a building contributes one BuildingAge for each
                    // age that has a qualifying component.
                    if ((compInfo is BuildingStorageDataInfo && (compInfo as BuildingStorageDataInfo).isStorehouse) || compInfo is BuildingTechResearchDataInfo)
                    {
                        BuildingAge buildingAge = new BuildingAge(id, kvp.Key);
                        if (!defaultValidImportExportBuildingAges.Contains(buildingAge))
                        {
                            defaultValidImportExportBuildingAges.Add(buildingAge);
                        }
                    }

                    BuildingPortDataInfo portInfo = compInfo as BuildingPortDataInfo;
                    if (portInfo != null)
                    {
                        // Provision items from every port component, in any age, are merged into
                        // the expedition item list, each item once.
                        foreach (ItemStack itemStack in portInfo.colonyShipProvisionItems)
                        {
                            if (!allExpeditionItems.Contains(itemStack.itemTypeId))
                            {
                                allExpeditionItems.Add(itemStack.itemTypeId);
                            }
                        }
                    }
                }
            }
        }

        // Taken after buildings has been rebuilt above, so the checksum covers the final
        // construction data after mods.
        completedConstructionChecksum = GetConstructionChecksum();

        allResearchItems.Clear();
        foreach (TechInfo techInfo in techs)
        {
            foreach (Cost cost in techInfo.costs)
            {
                // Only ITEM costs count; techs with other cost types add nothing here.
                if (cost.type == Cost.Type.ITEM && !allResearchItems.Contains(cost.itemTypeId))
                {
                    allResearchItems.Add(cost.itemTypeId);
                }
            }
        }
    }

    #region adding and removing (Init and mods)

    /// <summary>
    /// Null infos are skipped. The info's type is overwritten with the type it is added under, and
    /// entries are keyed by byteTypeId, so two infos with the same byte id in one type replace each
    /// other.
    /// </summary>
    public void AddEntity(EntityInfo.Type type, EntityInfo info)
    {
        if (info == null)
        {
            return;
        }

        info.type = type;

        List<EntityInfo> list = infoLists[type];
        Dictionary<byte, EntityInfo> dict = infoDicts[type];

        // An entry with the same type id is replaced in place, so list order stays stable.
        EntityInfo existing;
        if (dict.TryGetValue(info.byteTypeId, out existing))
        {
            // For example, replacing the second of three buildings leaves the new one second.
            // IndexOf finds the old object because the list and the dictionary hold the same
            // instance.
            list[list.IndexOf(existing)] = info;
        }
        else
        {
            list.Add(info);
        }
        // Runs on both branches, so lookups by byte id return the new info.
        dict[info.byteTypeId] = info;
    }

    /// <summary>
    /// A null range is ignored, and null items inside it are skipped by AddEntity.
    /// </summary>
    public void AddEntityRange(EntityInfo.Type type, IEnumerable<EntityInfo> infos)
    {
        if (infos == null)
        {
            return;
        }

        foreach (EntityInfo info in infos)
        {
            AddEntity(type, info);
        }
    }

    /// <summary>
    /// Ids are cast to byte, so an id of 256 removes the entry with byte id 0. Ids the type does
    /// not hold are ignored, and a null list does nothing.
    /// </summary>
    public void RemoveEntityRange(EntityInfo.Type type, List<int> typeIds)
    {
        if (typeIds == null)
        {
            return;
        }

        List<EntityInfo> list = infoLists[type];
        Dictionary<byte, EntityInfo> dict = infoDicts[type];

        foreach (int typeId in typeIds)
        {
            EntityInfo existing;
            if (dict.TryGetValue((byte)typeId, out existing))
            {
                // The entry is removed from both the dictionary and the list so the two stay
                // matched.
                dict.Remove((byte)typeId);
                list.Remove(existing);
            }
        }
    }

    /// <summary>
    /// Same replace-in-place rule as AddEntity, keyed by TechID.
    /// </summary>
    public void AddTech(TechInfo techInfo)
    {
        if (techInfo == null)
        {
            return;
        }

        TechInfo existing;
        if (techDict.TryGetValue(techInfo.typeId, out existing))
        {
            techs[techs.IndexOf(existing)] = techInfo;
        }
        else
        {
            techs.Add(techInfo);
        }
        techDict[techInfo.typeId] = techInfo;
    }

    public void AddTechRange(List<TechInfo> techInfos)
    {
        if (techInfos == null)
        {
            return;
        }

        foreach (TechInfo techInfo in techInfos)
        {
            AddTech(techInfo);
        }
    }

    /// <summary>
    /// Ints are cast to TechID; ids with no tech are ignored.
    /// </summary>
    public void RemoveTechRange(List<int> techIds)
    {
        if (techIds == null)
        {
            return;
        }

        foreach (int techId in techIds)
        {
            TechInfo existing;
            if (techDict.TryGetValue((TechID)techId, out existing))
            {
                techDict.Remove((TechID)techId);
                techs.Remove(existing);
            }
        }
    }

    /// <summary>
    /// A null list does nothing and duplicates are skipped. The ids are saved with the codex and
    /// reported by GetPreResearchedTechs.
    /// </summary>
    public void AddPreresearchedTechIds(List<int> techIds)
    {
        if (techIds == null)
        {
            return;
        }

        foreach (int techId in techIds)
        {
            if (!preresearchedTechIds.Contains(techId))
            {
                preresearchedTechIds.Add(techId);
            }
        }
    }

    #endregion

    #region entity lookups

    /// <summary>
    /// Fails when the type or the id is absent, and also when the entry exists but is not a T. In
    /// that second case info is null and the result is false.
    /// </summary>
    public bool TryGetByTypeId<T>(EntityInfo.Type type, byte typeId, out T info) where T : EntityInfo
    {
        Dictionary<byte, EntityInfo> dict;
        EntityInfo entityInfo;
        if (infoDicts.TryGetValue(type, out dict) && dict.TryGetValue(typeId, out entityInfo))
        {
            info = entityInfo as T;
            return info != null;
        }

        info = null;
        return false;
    }

    /// <summary>
    /// Returns null when there is no entry, or the entry is not a T.
    /// </summary>
    public T GetByTypeId<T>(EntityInfo.Type type, byte typeId) where T : EntityInfo
    {
        T info;
        TryGetByTypeId(type, typeId, out info);
        return info;
    }

    /// <summary>
    /// Rebuilds and reassigns the buildings cache on every call, so it sees entries added after
    /// OnComplete. The alphabetical lists and classification caches do not.
    /// </summary>
    public List<BuildingInfo> GetBuildings()
    {
        return buildings = GetInfos<BuildingInfo>(EntityInfo.Type.BUILDING);
    }

    public List<BuildingInfo> GetAlphabeticalBuildings()
    {
        return alphabeticalBuildings;
    }

    public List<BuildingID> GetAlphabeticalBuildingTypes()
    {
        return alphabeticalBuildingTypes;
    }

    /// <summary>
    /// False both for unknown ids and for entries marked unavailable.
    /// </summary>
    public bool IsBuildingAvailable(BuildingID buildingTypeId)
    {
        BuildingInfo info;
        return TryGetByTypeId(EntityInfo.Type.BUILDING, (byte)buildingTypeId, out info) && info.isAvailable;
    }

    /// <summary>
    /// Appends the available buildings the player may place.
    /// </summary>
    public void GetAvailableBuildingsToBuild(Player player, List<BuildingInfo> result)
    {
        // Results follow alphabeticalBuildings' ordinal name order, and the result list is not
        // cleared first.
        foreach (BuildingInfo info in alphabeticalBuildings)
        {
            if (info.isAvailable && player.buildingAvailabilityHash.Contains(info.typeId))
            {
                result.Add(info);
            }
        }
    }

    /// <summary>
    /// Same as the overload above, with an extra category filter.
    /// </summary>
    public void GetAvailableBuildingsToBuild(Player player, Building.Category category, List<BuildingInfo> result)
    {
        foreach (BuildingInfo info in alphabeticalBuildings)
        {
            if (info.category == category && info.isAvailable && player.buildingAvailabilityHash.Contains(info.typeId))
            {
                result.Add(info);
            }
        }
    }

    /// <summary>
    /// Appends the land routes whose requirements the player meets.
    /// </summary>
    public void GetAvailablePathsToBuild(List<LandRouteInfo> result, Player player)
    {
        // Reads the entity list directly rather than a cache, so changes after OnComplete are
        // seen; the result list is not cleared first.
        foreach (LandRouteInfo info in GetInfos<LandRouteInfo>(EntityInfo.Type.LAND_ROUTE))
        {
            if (Requirement.CheckRequirements(player, info.requirements))
            {
                result.Add(info);
            }
        }
    }

    public List<ResourceInfo> GetResourceInfos()
    {
        return resourceInfos;
    }

    public List<ResourceInfo> GetAlphabeticalResources()
    {
        return alphabeticalResources;
    }

    public List<ItemID> GetAlphabeticalItemTypes()
    {
        return alphabeticalItemTypes;
    }

    public List<ItemID> GetResourceIds()
    {
        return resourceIds;
    }

    public List<Item.Category> GetResourceCategories()
    {
        return resourceCategories;
    }

    /// <summary>
    /// Returns an empty list for a category no resource belongs to.
    /// </summary>
    public List<ItemID> GetItemsByCategory(Item.Category itemCategory)
    {
        List<ItemID> items;
        if (!categoryItemsDict.TryGetValue(itemCategory, out items))
        {
            // The empty list is new on each call and never stored, so adding to it changes nothing
            // in the codex.
            items = new List<ItemID>();
        }
        return items;
    }

    /// <summary>
    /// Rebuilds naturalResources on every call, but naturalResourceTypeIds is not rebuilt with it.
    /// </summary>
    public List<NaturalResourceInfo> GetNaturalResources()
    {
        return naturalResources = GetInfos<NaturalResourceInfo>(EntityInfo.Type.NATURAL_RESOURCE);
    }

    public List<NaturalResourceID> GetNaturalResourceTypeIds()
    {
        return naturalResourceTypeIds;
    }

    /// <summary>
    /// A natural resource yields the item of the same name, e.g. IRON_ORE gives IRON_ORE.
    /// </summary>
    public ItemID GetItemByNaturalResourceId(NaturalResourceID naturalResourceTypeId)
    {
        ItemID itemTypeId;
        // Parses the enum name as an ItemID; a natural resource whose name has no ItemID
        // counterpart gives _NONE.
        if (Enum.TryParse(naturalResourceTypeId.ToString(), out itemTypeId))
        {
            return itemTypeId;
        }
        return ItemID._NONE;
    }

    public NaturalResourceID GetNaturalResourceByItemTypeId(ItemID itemTypeId)
    {
        // A linear search that maps each natural resource forward and returns the first match, or
        // _NONE if none yields the item.
        foreach (NaturalResourceID naturalResourceTypeId in naturalResourceTypeIds)
        {
            if (GetItemByNaturalResourceId(naturalResourceTypeId) == itemTypeId)
            {
                return naturalResourceTypeId;
            }
        }
        return NaturalResourceID._NONE;
    }

    /// <summary>
    /// The lowest surface mine age that can mine the resource, or _NONE.
    /// </summary>
    public Age GetResourceCollectorAgeToMine(NaturalResourceID naturalResourceTypeId)
    {
        // Buildings are tried in surfaceMinerBuildings order and ages in validAges order, and the
        // first match found is returned.
        foreach (BuildingID buildingTypeId in surfaceMinerBuildings)
        {
            BuildingInfo info = GetByTypeId<BuildingInfo>(EntityInfo.Type.BUILDING, (byte)buildingTypeId);

            foreach (Age age in validAges)
            {
                // Ages without a collector component give null, which the check skips.
                BuildingProductionResourceCollectorDataInfo collectorInfo = info.GetAgeCompInfo<BuildingProductionResourceCollectorDataInfo>(age);
                if (collectorInfo != null && collectorInfo.CanMineNaturalResourceTypeId(naturalResourceTypeId))
                {
                    return age;
                }
            }
        }
        return Age._NONE;
    }

    public ProjectileID GetProjectileByItemTypeId(ItemID itemTypeId)
    {
        ProjectileID projectileTypeId;
        // Looks the item up in globalInfo's conversion table; items that are not in it give _NONE.
        if (globalInfo.resourceProjectileConversionDict.TryGetValue(itemTypeId, out projectileTypeId))
        {
            return projectileTypeId;
        }
        return ProjectileID._NONE;
    }

    public List<FloraInfo> GetFloras()
    {
        return floras;
    }

    public List<WaterContentInfo> GetWaterContents()
    {
        return waterContents;
    }

    public List<TrainInfo> GetTrains()
    {
        return trains;
    }

    public List<ItemID> GetAllResearchItems()
    {
        return allResearchItems;
    }

    public List<ItemID> GetAllExpeditionItems()
    {
        return allExpeditionItems;
    }

    /// <summary>
    /// Refills the list with every building age whose production outputs the item (mines count
    /// for the item their natural resource yields).
    /// </summary>
    public void GetBuildingTypesByItemProduction(ItemID itemTypeId, List<BuildingAge> result)
    {
        result.Clear();
        AddBuildingTypesByItemProduction(itemTypeId, result);
    }

    /// <summary>
    /// Every item of the category is added in turn, and duplicates across items are dropped.
    /// </summary>
    public void GetBuildingTypesByItemProduction(Item.Category itemCategory, List<BuildingAge> result)
    {
        result.Clear();
        foreach (ItemID itemTypeId in GetItemsByCategory(itemCategory))
        {
            AddBuildingTypesByItemProduction(itemTypeId, result);
        }
    }

    /// <summary>
    /// Appends without clearing; both public overloads clear the list before calling it.
    /// </summary>
    void AddBuildingTypesByItemProduction(ItemID itemTypeId, List<BuildingAge> result)
    {
        foreach (BuildingInfo info in buildings)
        {
            foreach (KeyValuePair<Age, List<EntityDataComponentInfo>> kvp in info.ageComponentsDict)
            {
                foreach (EntityDataComponentInfo compInfo in kvp.Value)
                {
                    if (DoesProduce(compInfo, itemTypeId))
                    {
                        BuildingAge buildingAge = new BuildingAge(info.typeId, kvp.Key);
                        if (!result.Contains(buildingAge))
                        {
                            result.Add(buildingAge);
                        }
                        // Stops at the first producing component of this age and moves on to the
                        // next age, so each building age is counted at most once.
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A component that is not a BuildingProductionDataInfo returns false at once, so the collector
    /// and mountain-mine checks below only see production components. Their mineable natural
    /// resources are mapped to items through GetItemByNaturalResourceId.
    /// </summary>
    bool DoesProduce(EntityDataComponentInfo compInfo, ItemID itemTypeId)
    {
        BuildingProductionDataInfo productionInfo = compInfo as BuildingProductionDataInfo;
        if (productionInfo == null)
        {
            return false;
        }

        foreach (ItemStackGroup itemStackGroup in productionInfo.itemStackGroupsProduced)
        {
            foreach (ItemStack itemStack in itemStackGroup.stacks)
            {
                if (itemStack.itemTypeId == itemTypeId)
                {
                    return true;
                }
            }
        }

        BuildingProductionResourceCollectorDataInfo collectorInfo = compInfo as BuildingProductionResourceCollectorDataInfo;
        if (collectorInfo != null)
        {
            foreach (BuildingProductionResourceCollectorDataMineableNaturalResourceInfo mineable in collectorInfo.mineableNaturalResourceInfos)
            {
                if (GetItemByNaturalResourceId(mineable.naturalResourceTypeId) == itemTypeId)
                {
                    return true;
                }
            }
        }

        BuildingProductionMountainMineDataInfo mountainMineInfo = compInfo as BuildingProductionMountainMineDataInfo;
        if (mountainMineInfo != null)
        {
            foreach (BuildingProductionMountainMineDataMineableNaturalResourceInfo mineable in mountainMineInfo.mineableNaturalResourceInfos)
            {
                if (GetItemByNaturalResourceId(mineable.naturalResourceTypeId) == itemTypeId)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Refills the list with every building age whose production or research takes the item as an
    /// input, directly or through its category.
    /// </summary>
    public void GetBuildingTypesByItemConsumption(ItemID itemTypeId, List<BuildingAge> result)
    {
        result.Clear();

        // Unknown items get category _NONE, which switches off the category match below.
        ResourceInfo resourceInfo = GetByTypeId<ResourceInfo>(EntityInfo.Type.RESOURCE, (byte)itemTypeId);
        Item.Category itemCategory = resourceInfo != null ? resourceInfo.category : Item.Category._NONE;

        foreach (BuildingInfo info in buildings)
        {
            foreach (KeyValuePair<Age, List<EntityDataComponentInfo>> kvp in info.ageComponentsDict)
            {
                foreach (EntityDataComponentInfo compInfo in kvp.Value)
                {
                    List<BuildingProductionRequirement> itemRequirements = null;
                    if (compInfo is BuildingProductionDataInfo)
                    {
                        itemRequirements = (compInfo as BuildingProductionDataInfo).itemRequirements;
                    }
                    else if (compInfo is BuildingTechResearchDataInfo)
                    {
                        itemRequirements = (compInfo as BuildingTechResearchDataInfo).itemRequirements;
                    }

                    if (itemRequirements == null)
                    {
                        continue;
                    }

                    // A requirement matches on the exact item, or, when its item is _NONE, on the
                    // item's category. A category requirement never matches an item whose category
                    // is _NONE.
                    if (itemRequirements.Exists(_requirement => _requirement.itemTypeId == itemTypeId || (_requirement.itemTypeId == ItemID._NONE && itemCategory != Item.Category._NONE && _requirement.itemCategory == itemCategory)))
                    {
                        BuildingAge buildingAge = new BuildingAge(info.typeId, kvp.Key);
                        if (!result.Contains(buildingAge))
                        {
                            result.Add(buildingAge);
                        }
                        // One matching component is enough for this building age.
                        break;
                    }
                }
            }
        }
    }

    #endregion

    #region building classification

    /// <summary>
    /// All of these read the OnComplete caches, so each returns false before OnComplete has run.
    /// </summary>
    public bool IsResearchBuilding(BuildingID buildingTypeId) { return researchBuildings.Contains(buildingTypeId); }
    public bool IsTreeChopperBuilding(BuildingID buildingTypeId) { return treeChopperBuildingHash.Contains(buildingTypeId); }
    public bool IsTreePlanterBuilding(BuildingID buildingTypeId) { return treePlanterBuildingHash.Contains(buildingTypeId); }
    public bool IsFishingStationBuilding(BuildingID buildingTypeId) { return fishingStationBuildingHash.Contains(buildingTypeId); }
    public bool IsChurchBuilding(BuildingID buildingTypeId) { return churchBuildingHash.Contains(buildingTypeId); }
    public bool IsSurfaceMinerBuilding(BuildingID buildingTypeId) { return surfaceMinerBuildings.Contains(buildingTypeId); }
    public bool IsShaftMinerBuilding(BuildingID buildingTypeId) { return shaftMinerBuildings.Contains(buildingTypeId); }
    public bool IsAttackingMilitaryBuilding(BuildingID buildingTypeId) { return attackingBuildings.Contains(buildingTypeId); }
    public bool IsStorageBuilding(BuildingID buildingTypeId) { return storageBuildingHash.Contains(buildingTypeId); }
    public bool IsHarbourBuilding(BuildingID buildingTypeId) { return harbourBuildingHash.Contains(buildingTypeId); }
    public bool IsTrainStationBuilding(BuildingID buildingTypeId) { return trainStationBuildingHash.Contains(buildingTypeId); }
    public bool IsRoadBridgeConstructionBuilding(BuildingID buildingTypeId) { return roadBridgeConstructionBuildingHash.Contains(buildingTypeId); }
    public bool IsAlliedTradeTerminalBuilding(BuildingID buildingTypeId) { return alliedTradeTerminalBuildingHash.Contains(buildingTypeId); }

    /// <summary>
    /// Looks at the building's own components and those of every age.
    /// </summary>
    bool HasComp<T>(BuildingInfo info, Predicate<T> match = null) where T : EntityDataComponentInfo
    {
        // The building's own components are checked before the age lists. A null match accepts any
        // component of type T.
        foreach (EntityDataComponentInfo compInfo in info.componentInfos)
        {
            T typed = compInfo as T;
            if (typed != null && (match == null || match(typed)))
            {
                return true;
            }
        }

        foreach (KeyValuePair<Age, List<EntityDataComponentInfo>> kvp in info.ageComponentsDict)
        {
            foreach (EntityDataComponentInfo compInfo in kvp.Value)
            {
                T typed = compInfo as T;
                if (typed != null && (match == null || match(typed)))
                {
                    return true;
                }
            }
        }

        return false;
    }

    #endregion

    #region techs

    /// <summary>
    /// Returns null for an unknown tech.
    /// </summary>
    public TechInfo GetTech(TechID techId)
    {
        TechInfo techInfo;
        techDict.TryGetValue(techId, out techInfo);
        return techInfo;
    }

    public List<TechInfo> GetTechs()
    {
        return techs;
    }

    /// <summary>
    /// The tech lookups below append to the list rather than refill it.
    /// </summary>
    public void GetAvailableTechs(ref List<TechInfo> result)
    {
        foreach (TechInfo techInfo in techs)
        {
            if (techInfo.isAvailable)
            {
                result.Add(techInfo);
            }
        }
    }

    public void GetAvailableTechs(TechCategory techCategory, BuildingAge buildingAge, ref List<TechInfo> result)
    {
        foreach (TechInfo techInfo in techs)
        {
            // Only this overload skips techs already in the result, and it also requires the
            // research building age to be listed on the tech.
            if (techInfo.isAvailable && techInfo.category == techCategory && techInfo.researchBuildingAges.Contains(buildingAge) && !result.Contains(techInfo))
            {
                result.Add(techInfo);
            }
        }
    }

    public void GetAvailableTechsByCategory(TechCategory techCategory, ref List<TechInfo> result)
    {
        foreach (TechInfo techInfo in techs)
        {
            if (techInfo.isAvailable && techInfo.category == techCategory)
            {
                result.Add(techInfo);
            }
        }
    }

    public void GetAvailableUnresearchedTechs(ref List<TechInfo> result, HashSet<TechID> researchedTechHash)
    {
        foreach (TechInfo techInfo in techs)
        {
            if (techInfo.isAvailable && !researchedTechHash.Contains(techInfo.typeId))
            {
                result.Add(techInfo);
            }
        }
    }

    public int GetAvailableTechCount()
    {
        int count = 0;
        foreach (TechInfo techInfo in techs)
        {
            if (techInfo.isAvailable)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Techs flagged pre-researched in their definition plus those a mod lists.
    /// </summary>
    public void GetPreResearchedTechs(ref List<TechInfo> result)
    {
        foreach (TechInfo techInfo in techs)
        {
            // A tech that is both flagged and listed by a mod is still added once, because the
            // test runs once per tech.
            if (techInfo.isPreResearched || preresearchedTechIds.Contains((int)techInfo.typeId))
            {
                result.Add(techInfo);
            }
        }
    }

    #endregion

    /// <summary>
    /// True while the construction rules are the ones the codex was completed with.
    /// </summary>
    public bool Validate()
    {
        return GetConstructionChecksum() == completedConstructionChecksum;
    }

    /// <summary>
    /// Uses unchecked arithmetic so overflow wraps instead of throwing. It mixes each building id,
    /// and then, for every age with a construction component, the age, the time hash, and each
    /// cost's item and quantity, in list and dictionary order. Reordering the same data therefore
    /// also changes the result. Example: one building with id 3 and no construction components
    /// gives 17 * 31 + 3 = 530.
    /// </summary>
    int GetConstructionChecksum()
    {
        unchecked
        {
            int checksum = 17;
            foreach (BuildingInfo info in buildings)
            {
                checksum = checksum * 31 + (int)info.typeId;
                foreach (KeyValuePair<Age, List<EntityDataComponentInfo>> kvp in info.ageComponentsDict)
                {
                    foreach (EntityDataComponentInfo compInfo in kvp.Value)
                    {
                        BuildingConstructionDataInfo constructionInfo = compInfo as BuildingConstructionDataInfo;
                        if (constructionInfo == null)
                        {
                            continue;
                        }

                        checksum = checksum * 31 + (int)kvp.Key;
                        checksum = checksum * 31 + constructionInfo.time.GetHashCode();
                        foreach (Cost cost in constructionInfo.costs)
                        {
                            checksum = checksum * 31 + (int)cost.itemTypeId;
                            checksum = checksum * 31 + cost.quantity;
                        }
                    }
                }
            }
            return checksum;
        }
    }

    /// <summary>
    /// Writes the built-in definitions as mod files (the same names and shapes ModEntry reads), so
    /// they can serve as a starting point for a mod.
    /// </summary>
    public void ExportDefaultToJson()
    {
        // Files go into a CodexExport folder under Unity's persistent data path; CreateDirectory
        // does nothing if the folder already exists.
        string directory = Path.Combine(Application.persistentDataPath, "CodexExport");
        Directory.CreateDirectory(directory);

        // The same settings the mod files are written with (ModEntry.RefreshMeta): vectors answer
        // themselves through their derived properties, which would otherwise be taken for a loop.
        JsonSerializerSettings jsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

        // Entity lists are wrapped in the override info shapes, while the tuning infos below are
        // written as they are.
        WriteJson(directory, "animals.json", new AnimalsOverrideInfo { animals = GetInfos<AnimalInfo>(EntityInfo.Type.ANIMAL) }, jsonSettings);
        WriteJson(directory, "boats.json", new BoatsOverrideInfo { boats = GetInfos<BoatInfo>(EntityInfo.Type.BOAT) }, jsonSettings);
        WriteJson(directory, "trains.json", new TrainsOverrideInfo { trains = GetInfos<TrainInfo>(EntityInfo.Type.TRAIN) }, jsonSettings);
        WriteJson(directory, "resources.json", new ResourcesOverrideInfo { resources = GetInfos<ResourceInfo>(EntityInfo.Type.RESOURCE) }, jsonSettings);
        WriteJson(directory, "units.json", new UnitsOverrideInfo { units = GetInfos<UnitInfo>(EntityInfo.Type.UNIT) }, jsonSettings);
        WriteJson(directory, "natural_resources.json", new NaturalResourcesOverrideInfo { naturalResources = GetInfos<NaturalResourceInfo>(EntityInfo.Type.NATURAL_RESOURCE) }, jsonSettings);
        WriteJson(directory, "techs.json", new TechsOverrideInfo { techs = new List<TechInfo>(techs) }, jsonSettings);
        WriteJson(directory, "buildings.json", new BuildingsOverrideInfo { buildings = GetInfos<BuildingInfo>(EntityInfo.Type.BUILDING) }, jsonSettings);
        WriteJson(directory, "structures.json", new StructuresOverrideInfo { structures = GetInfos<StructureInfo>(EntityInfo.Type.STRUCTURE) }, jsonSettings);
        WriteJson(directory, "flora.json", new FloraOverrideInfo { flora = GetInfos<FloraInfo>(EntityInfo.Type.FLORA) }, jsonSettings);
        WriteJson(directory, "projectiles.json", new ProjectilesOverrideInfo { projectiles = GetInfos<ProjectileInfo>(EntityInfo.Type.PROJECTILE) }, jsonSettings);
        WriteJson(directory, "land_routes.json", new LandRoutesOverrideInfo { landRoutes = GetInfos<LandRouteInfo>(EntityInfo.Type.LAND_ROUTE) }, jsonSettings);
        WriteJson(directory, "bridges.json", new BridgesOverrideInfo { bridges = GetInfos<BridgeInfo>(EntityInfo.Type.BRIDGE) }, jsonSettings);
        WriteJson(directory, "roadbridges.json", new RoadBridgesOverrideInfo { roadBridges = GetInfos<RoadBridgeInfo>(EntityInfo.Type.ROAD_BRIDGE) }, jsonSettings);
        WriteJson(directory, "market.json", marketInfo, jsonSettings);
        WriteJson(directory, "expeditions.json", portExpeditionsInfo, jsonSettings);
        WriteJson(directory, "global.json", globalInfo, jsonSettings);
        WriteJson(directory, "terrain.json", terrainInfo, jsonSettings);
        WriteJson(directory, "player.json", playerInfo, jsonSettings);

        Debug.LogFormat("Codex exported to: {0}", directory);
    }

    /// <summary>
    /// File.WriteAllText overwrites any existing file with the same name.
    /// </summary>
    void WriteJson(string directory, string filename, object data, JsonSerializerSettings jsonSettings)
    {
        File.WriteAllText(Path.Combine(directory, filename), JsonConvert.SerializeObject(data, Formatting.Indented, jsonSettings));
    }

    /// <summary>
    /// Returns a new list on every call, keeping only entries that are a T, so callers may change
    /// it without affecting the codex.
    /// </summary>
    List<T> GetInfos<T>(EntityInfo.Type type) where T : EntityInfo
    {
        List<T> result = new List<T>();
        foreach (EntityInfo info in infoLists[type])
        {
            T typed = info as T;
            if (typed != null)
            {
                result.Add(typed);
            }
        }
        return result;
    }

    #region definitions without a registry of their own

    static List<LandRouteInfo> GetDefaultLandRoutes()
    {
        List<LandRouteInfo> list = new List<LandRouteInfo>();
        // Paths and roads come in three tiers with speed multipliers 1, 1.25 and 1.5.
        list.Add(new LandRouteInfo { typeId = LandRouteID.DIRT_PATH, routeType = LandRoute.RouteType.Path, speedMultiplier = 1f });
        list.Add(new LandRouteInfo { typeId = LandRouteID.DIRT_ROAD, routeType = LandRoute.RouteType.Road, speedMultiplier = 1f });
        list.Add(new LandRouteInfo { typeId = LandRouteID.STONE_PATH, routeType = LandRoute.RouteType.Path, speedMultiplier = 1.25f });
        list.Add(new LandRouteInfo { typeId = LandRouteID.STONE_ROAD, routeType = LandRoute.RouteType.Road, speedMultiplier = 1.25f });
        list.Add(new LandRouteInfo { typeId = LandRouteID.BRICK_PATH, routeType = LandRoute.RouteType.Path, speedMultiplier = 1.5f });
        list.Add(new LandRouteInfo { typeId = LandRouteID.BRICK_ROAD, routeType = LandRoute.RouteType.Road, speedMultiplier = 1.5f });
        return list;
    }

    static List<NaturalResourceInfo> GetDefaultNaturalResources()
    {
        List<NaturalResourceInfo> list = new List<NaturalResourceInfo>();
        foreach (NaturalResourceID naturalResourceTypeId in Enum.GetValues(typeof(NaturalResourceID)))
        {
            // Only ids below _HIDDEN become infos; _HIDDEN and every value numerically above it
            // are left out.
            if ((int)naturalResourceTypeId >= (int)NaturalResourceID._HIDDEN)
            {
                continue;
            }
            list.Add(new NaturalResourceInfo { typeId = naturalResourceTypeId });
        }
        return list;
    }

    static List<ProjectileInfo> GetDefaultProjectiles()
    {
        return new List<ProjectileInfo>
        {
            new ProjectileInfo { typeId = ProjectileID.ARROW, damage = 10f },
            new ProjectileInfo { typeId = ProjectileID.CANNONBALL, damage = 25f }
        };
    }

    static List<TrainInfo> GetDefaultTrains()
    {
        return new List<TrainInfo>
        {
            new TrainInfo { typeId = TrainID.STANDARD, engineId = TrainEngineID.COAL, hopperId = TrainHopperID.BASIC_WOODEN, amountOfHoppers = 3 }
        };
    }

    static List<TrainEngineInfo> GetDefaultTrainEngines()
    {
        return new List<TrainEngineInfo>
        {
            new CoalTrainEngineInfo
            {
                typeId = TrainEngineID.COAL,
                // Every train entity creates a storage (TrainEntity.OnCreation), which needs at least one block.
                componentInfos = new List<EntityDataComponentInfo>
                {
                    new EntityStorageDataInfo { storageOffsets = new List<StorageOffset> { new StorageOffset { coord = new FloorIntVector2(0, 0), height = 2 } } },
                    new TrainLocomotorDataInfo()
                }
            }
        };
    }

    static List<TrainHopperInfo> GetDefaultTrainHoppers()
    {
        return new List<TrainHopperInfo>
        {
            new TrainHopperInfo
            {
                typeId = TrainHopperID.BASIC_WOODEN,
                // One stack of two, raised to three by STEAM_ENGINE_2 (Train.AddHopper).
                componentInfos = new List<EntityDataComponentInfo>
                {
                    new EntityStorageDataInfo { storageOffsets = new List<StorageOffset> { new StorageOffset { coord = new FloorIntVector2(0, 0), height = 2 } } },
                    new TrainLocomotorDataInfo()
                }
            }
        };
    }

    #endregion

    #region serialisation

    /// <summary>
    /// Tuning blocks first, then each entity type's infos in EntityInfo.Type order, then techs.
    /// Each info list is decoded as its own info class so the factory builds the right subclasses.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeObj(globalInfo, buffer, offset);
        offset = DataEncoder.EncodeObj(terrainInfo, buffer, offset);
        offset = DataEncoder.EncodeObj(marketInfo, buffer, offset);
        // genericBuildingInfo sits between market and player in the stream, and Deserialise reads
        // it from the same slot.
        offset = DataEncoder.EncodeObj(genericBuildingInfo, buffer, offset);
        offset = DataEncoder.EncodeObj(playerInfo, buffer, offset);
        offset = DataEncoder.EncodeObj(portExpeditionsInfo, buffer, offset);

        // GetInfos filters by class, so an entry of a type that is not the listed class is left
        // out of the save.
        offset = DataEncoder.EncodeExtList(GetInfos<AnimalInfo>(EntityInfo.Type.ANIMAL), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<BoatInfo>(EntityInfo.Type.BOAT), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<BuildingInfo>(EntityInfo.Type.BUILDING), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<FlagInfo>(EntityInfo.Type.FLAG), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<FloraInfo>(EntityInfo.Type.FLORA), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<ResourceInfo>(EntityInfo.Type.RESOURCE), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<UnitInfo>(EntityInfo.Type.UNIT), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<LandRouteInfo>(EntityInfo.Type.LAND_ROUTE), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<StructureInfo>(EntityInfo.Type.STRUCTURE), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<TrainInfo>(EntityInfo.Type.TRAIN), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<TrainEngineInfo>(EntityInfo.Type.TRAIN_ENGINE), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<TrainHopperInfo>(EntityInfo.Type.TRAIN_HOPPER), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<ProjectileInfo>(EntityInfo.Type.PROJECTILE), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<NaturalResourceInfo>(EntityInfo.Type.NATURAL_RESOURCE), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<UtilityInfo>(EntityInfo.Type.UTILITY), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<BridgeInfo>(EntityInfo.Type.BRIDGE), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<TrackInfo>(EntityInfo.Type.TRACK), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<CliffInfo>(EntityInfo.Type.CLIFF), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<WaterContentInfo>(EntityInfo.Type.WATER_CONTENT), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<IceInfo>(EntityInfo.Type.ICE), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<RoadBridgeInfo>(EntityInfo.Type.ROAD_BRIDGE), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<RoadBridgeSegmentInfo>(EntityInfo.Type.ROAD_BRIDGE_SEGMENT), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<TunnelInfo>(EntityInfo.Type.TUNNEL), buffer, offset);
        offset = DataEncoder.EncodeExtList(GetInfos<TunnelSegmentInfo>(EntityInfo.Type.TUNNEL_SEGMENT), buffer, offset);

        // Techs are written in list order, followed by the mod pre-researched ids.
        offset = DataEncoder.EncodeExtList(techs, buffer, offset);
        offset = DataEncoder.Encode(preresearchedTechIds, buffer, offset);
        return offset;
    }

    /// <summary>
    /// Decoded infos go through AddEntity and AddTech, so entries already in the codex whose ids
    /// are not in the stream stay. The OnComplete caches are not rebuilt here.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeObj(out globalInfo, buffer, offset);
        offset = DataEncoder.DecodeObj(out terrainInfo, buffer, offset);
        offset = DataEncoder.DecodeObj(out marketInfo, buffer, offset);
        offset = DataEncoder.DecodeObj(out genericBuildingInfo, buffer, offset);
        offset = DataEncoder.DecodeObj(out playerInfo, buffer, offset);
        offset = DataEncoder.DecodeObj(out portExpeditionsInfo, buffer, offset);

        offset = DecodeInfos<AnimalInfo>(EntityInfo.Type.ANIMAL, buffer, offset);
        offset = DecodeInfos<BoatInfo>(EntityInfo.Type.BOAT, buffer, offset);
        offset = DecodeInfos<BuildingInfo>(EntityInfo.Type.BUILDING, buffer, offset);
        offset = DecodeInfos<FlagInfo>(EntityInfo.Type.FLAG, buffer, offset);
        offset = DecodeInfos<FloraInfo>(EntityInfo.Type.FLORA, buffer, offset);
        offset = DecodeInfos<ResourceInfo>(EntityInfo.Type.RESOURCE, buffer, offset);
        offset = DecodeInfos<UnitInfo>(EntityInfo.Type.UNIT, buffer, offset);
        offset = DecodeInfos<LandRouteInfo>(EntityInfo.Type.LAND_ROUTE, buffer, offset);
        offset = DecodeInfos<StructureInfo>(EntityInfo.Type.STRUCTURE, buffer, offset);
        offset = DecodeInfos<TrainInfo>(EntityInfo.Type.TRAIN, buffer, offset);
        offset = DecodeInfos<TrainEngineInfo>(EntityInfo.Type.TRAIN_ENGINE, buffer, offset);
        offset = DecodeInfos<TrainHopperInfo>(EntityInfo.Type.TRAIN_HOPPER, buffer, offset);
        offset = DecodeInfos<ProjectileInfo>(EntityInfo.Type.PROJECTILE, buffer, offset);
        offset = DecodeInfos<NaturalResourceInfo>(EntityInfo.Type.NATURAL_RESOURCE, buffer, offset);
        offset = DecodeInfos<UtilityInfo>(EntityInfo.Type.UTILITY, buffer, offset);
        offset = DecodeInfos<BridgeInfo>(EntityInfo.Type.BRIDGE, buffer, offset);
        offset = DecodeInfos<TrackInfo>(EntityInfo.Type.TRACK, buffer, offset);
        offset = DecodeInfos<CliffInfo>(EntityInfo.Type.CLIFF, buffer, offset);
        offset = DecodeInfos<WaterContentInfo>(EntityInfo.Type.WATER_CONTENT, buffer, offset);
        offset = DecodeInfos<IceInfo>(EntityInfo.Type.ICE, buffer, offset);
        offset = DecodeInfos<RoadBridgeInfo>(EntityInfo.Type.ROAD_BRIDGE, buffer, offset);
        offset = DecodeInfos<RoadBridgeSegmentInfo>(EntityInfo.Type.ROAD_BRIDGE_SEGMENT, buffer, offset);
        offset = DecodeInfos<TunnelInfo>(EntityInfo.Type.TUNNEL, buffer, offset);
        offset = DecodeInfos<TunnelSegmentInfo>(EntityInfo.Type.TUNNEL_SEGMENT, buffer, offset);

        List<TechInfo> decodedTechs;
        offset = DataEncoder.DecodeExtList(out decodedTechs, buffer, offset);
        AddTechRange(decodedTechs);
        // preresearchedTechIds is replaced by the decoded list, whereas techs are merged in.
        offset = DataEncoder.Decode(out preresearchedTechIds, buffer, offset);

        return offset;
    }

    /// <summary>
    /// The generic argument picks the info class that DecodeExtList builds, so it must match the
    /// class Serialise used for that type.
    /// </summary>
    int DecodeInfos<T>(EntityInfo.Type type, byte[] buffer, int offset) where T : EntityInfo, new()
    {
        List<T> infos;
        offset = DataEncoder.DecodeExtList(out infos, buffer, offset);
        foreach (T info in infos)
        {
            AddEntity(type, info);
        }
        return offset;
    }

    #endregion
}
