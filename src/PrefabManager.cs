/*
 * Maps game entities to the render prefab components that display them, with one table keyed by
 * type id per entity kind and a parallel custom table for prefabs added at run time. Awake
 * publishes the component through the static instance and loads the base tables from the inspector
 * lists. AddPrefab and AddTradeTerminalPrefab then add or replace entries, and a flag picks the
 * base or the custom table. Lookups through GetPrefab and GetTradeTerminalShipRender check the
 * custom table first, then the base table, then fall back to a per-kind default or null.
 * UnloadCustomPrefabs destroys the custom prefabs and empties their tables, so later lookups fall
 * back to base entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Awake must run before any lookup or AddPrefab call on this component. It fills the base tables
/// from the lists below, while the custom tables start empty and gain entries only through the Add
/// methods.
/// </summary>
public class PrefabManager : BaseMonoBehaviour
{
    /// <summary>
    /// Assigned in Awake to the component that woke, so it stays null until then. Any later
    /// PrefabManager that wakes replaces it.
    /// </summary>
    public static PrefabManager instance;

    /// <summary>
    /// Each default*Render field is what GetPrefab returns when neither the custom nor the base
    /// table holds the entity's type id. If one is left unassigned in the inspector, that fallback
    /// yields null.
    /// </summary>
    [Header("Animals")]
    public AnimalRender defaultAnimalRender;
    /// <summary>
    /// Pairs of id and prefab that Awake copies into animalsDict. Every other *PrefabReference list
    /// below feeds its own base table in the same way.
    /// </summary>
    public List<AnimalPrefabReference> animals;

    [Header("Boats")]
    public BoatRender defaultBoatRender;
    public List<BoatPrefabReference> boats;

    [Header("Bridges")]
    public BridgeRender defaultBridgeRender;
    public List<BridgePrefabReference> bridges;

    [Header("Buildings")]
    public BuildingRender defaultBuildingRender;
    public List<BuildingPrefabReference> buildings;

    [Header("Flags")]
    public FlagRender defaultFlagRender;
    public List<FlagPrefabReference> flags;

    [Header("Flora")]
    public FloraRender defaultFloraRender;
    public List<FloraPrefabReference> floras;

    [Header("Items")]
    public ItemRender defaultResourceRender;
    /// <summary>
    /// FormerlySerializedAs lets scene or prefab data that stored this list under the name items
    /// still load into resources.
    /// </summary>
    [FormerlySerializedAs("items")]
    public List<ItemPrefabReference> resources;

    // Natural Resources
    [Header("Natural Resources")]
    public NaturalResourceRender defaultNaturalResourceRender;

    [Header("Projectiles")]
    public ProjectileRender defaultProjectileRender;
    public List<ProjectilePrefabReference> projectiles;

    [Header("Road Bridges")]
    public RoadBridgeRender defaultRoadBridgeRender;
    public List<RoadBridgePrefabReference> roadBridges;

    // Road Bridge Segments
    [Header("Road Bridge Segments")]
    public RoadBridgeSegmentRender defaultRoadBridgeSegmentRender;
    public List<RoadBridgeSegmentPrefabReference> roadBridgeSegments;

    [Header("Structures")]
    public StructureRender defaultStructureRender;
    /// <summary>
    /// Used only by the STRUCTURE lookup, when a structure's type id is in neither structure table.
    /// There the entity's runtime class decides between these three before defaultStructureRender
    /// is used.
    /// </summary>
    public AnimalFieldRender animalFieldRender;
    public TreeFieldRender treeFieldRender;
    public PlantableFieldRender plantableFieldRender;
    public List<StructurePrefabReference> structures;

    [Header("Tracks")]
    public TrackRender defaultTrackRender;
    public List<TrackPrefabReference> tracks;

    [Header("Train Engines")]
    public TrainEngineRender defaultTrainEngineRender;
    public List<TrainEnginePrefabReference> trainEngines;

    [Header("Train Hoppers")]
    public TrainHopperRender defaultTrainHopperRender;
    public List<TrainHopperPrefabReference> trainHoppers;

    [Header("Tunnel")]
    public TunnelRender defaultTunnelRender;
    public List<TunnelPrefabReference> tunnels;
    
    [Header("Tunnel Segments")]
    public TunnelSegmentRender defaultTunnelSegmentRender;
    public List<TunnelSegmentPrefabReference> tunnelSegments;

    [Header("Units")]
    public UnitRender defaultUnitRender;
    public List<UnitPrefabReference> units;

    [Header("Utilities")]
    public UtilityRender defaultUtilityRender;
    public List<UtilityPrefabReference> utilities;

    /// <summary>
    /// These FormerlySerializedAs attributes let data saved under the names defaultFishRender and
    /// fishes load into the renamed fields. The list keeps its FishPrefabReference element type and
    /// still fills waterContentsDict.
    /// </summary>
    [FormerlySerializedAs("defaultFishRender")]
    [Header("Water Contents")]
    public WaterContentRender defaultWaterContentRender;
    [FormerlySerializedAs("fishes")]
    public List<FishPrefabReference> waterContents;

    [Header("Ices")]
    public List<GameObject> ice0Neighbours;
    public List<GameObject> ice1Neighbours;
    public List<GameObject> ice2Neighbours;
    public List<GameObject> ice3Neighbours;

    /// <summary>
    /// Returned for every ICE entity whatever its type, since ice has no id tables.
    /// </summary>
    [Header("Layers")]
    public IceRender iceLayerPfb;

    [Header("Bot Generation")]
    public BotGeneratorRender botGeneratorRenderPfb;

    /// <summary>
    /// Awake loads these pairs into tradeTerminalShipDict, keyed by the building type each ship
    /// belongs to.
    /// </summary>
    [Header("Trade Ship")]
    public List<TradeTerminalShipPrefabReference> tradeTerminalShipRenders;

    [Header("UI")]
    public InGameEntityInfoUI inGameEntityInfoPrefab;

    /// <summary>
    /// Base tables are filled from the inspector lists in Awake and can be extended or overwritten
    /// by AddPrefab. Each custom twin is filled only by the Add methods with isCustom set, and
    /// lookups consult it first. Every table hashes and compares its keys with the comparer passed
    /// to its constructor.
    /// </summary>
    Dictionary<AnimalID, AnimalRender> animalsDict = new Dictionary<AnimalID, AnimalRender>(AnimalIDComparer.instance);
    Dictionary<AnimalID, AnimalRender> customAnimalsDict = new Dictionary<AnimalID, AnimalRender>(AnimalIDComparer.instance);

    Dictionary<BoatID, BoatRender> boatsDict = new Dictionary<BoatID, BoatRender>(BoatIDComparer.instance);
    Dictionary<BoatID, BoatRender> customBoatsDict = new Dictionary<BoatID, BoatRender>(BoatIDComparer.instance);

    Dictionary<BridgeID, BridgeRender> bridgesDict = new Dictionary<BridgeID, BridgeRender>(BridgeIDComparer.instance);
    Dictionary<BridgeID, BridgeRender> customBridgesDict = new Dictionary<BridgeID, BridgeRender>(BridgeIDComparer.instance);

    Dictionary<BuildingID, BuildingRender> buildingsDict = new Dictionary<BuildingID, BuildingRender>(BuildingIDComparer.instance);
    Dictionary<BuildingID, BuildingRender> customBuildingsDict = new Dictionary<BuildingID, BuildingRender>(BuildingIDComparer.instance);

    Dictionary<FlagID, FlagRender> flagsDict = new Dictionary<FlagID, FlagRender>(FlagIDComparer.instance);
    Dictionary<FlagID, FlagRender> customFlagsDict = new Dictionary<FlagID, FlagRender>(FlagIDComparer.instance);

    Dictionary<FloraID, FloraRender> florasDict = new Dictionary<FloraID, FloraRender>(FloraIDComparer.instance);
    Dictionary<FloraID, FloraRender> customFlorasDict = new Dictionary<FloraID, FloraRender>(FloraIDComparer.instance);

    Dictionary<ItemID, ItemRender> resourcesDict = new Dictionary<ItemID, ItemRender>(ItemIDComparer.instance);
    Dictionary<ItemID, ItemRender> customResourcesDict = new Dictionary<ItemID, ItemRender>(ItemIDComparer.instance);

    Dictionary<ProjectileID, ProjectileRender> projectilesDict = new Dictionary<ProjectileID, ProjectileRender>(ProjectileIDComparer.instance);
    Dictionary<ProjectileID, ProjectileRender> customProjectilesDict = new Dictionary<ProjectileID, ProjectileRender>(ProjectileIDComparer.instance);

    Dictionary<RoadBridgeID, RoadBridgeRender> roadBridgesDict = new Dictionary<RoadBridgeID, RoadBridgeRender>(RoadBridgeIDComparer.instance);
    Dictionary<RoadBridgeID, RoadBridgeRender> customRoadBridgesDict = new Dictionary<RoadBridgeID, RoadBridgeRender>(RoadBridgeIDComparer.instance);

    Dictionary<RoadBridgeSegmentID, RoadBridgeSegmentRender> roadBridgeSegmentsDict = new Dictionary<RoadBridgeSegmentID, RoadBridgeSegmentRender>(RoadBridgeSegmentIDComparer.instance);
    Dictionary<RoadBridgeSegmentID, RoadBridgeSegmentRender> customRoadBridgeSegmentsDict = new Dictionary<RoadBridgeSegmentID, RoadBridgeSegmentRender>(RoadBridgeSegmentIDComparer.instance);

    Dictionary<StructureID, StructureRender> structuresDict = new Dictionary<StructureID, StructureRender>(StructureIDComparer.instance);
    Dictionary<StructureID, StructureRender> customStructuresDict = new Dictionary<StructureID, StructureRender>(StructureIDComparer.instance);

    Dictionary<TrackID, TrackRender> tracksDict = new Dictionary<TrackID, TrackRender>(TrackIDComparer.instance);
    Dictionary<TrackID, TrackRender> customTracksDict = new Dictionary<TrackID, TrackRender>(TrackIDComparer.instance);

    Dictionary<TrainEngineID, TrainEngineRender> trainEnginesDict = new Dictionary<TrainEngineID, TrainEngineRender>(new TrainEngineIDComparer());
    Dictionary<TrainEngineID, TrainEngineRender> customTrainEnginesDict = new Dictionary<TrainEngineID, TrainEngineRender>(new TrainEngineIDComparer());

    Dictionary<TrainHopperID, TrainHopperRender> trainHoppersDict = new Dictionary<TrainHopperID, TrainHopperRender>(new TrainHopperIDComparer());
    Dictionary<TrainHopperID, TrainHopperRender> customTrainHoppersDict = new Dictionary<TrainHopperID, TrainHopperRender>(new TrainHopperIDComparer());

    Dictionary<TunnelID, TunnelRender> tunnelsDict = new Dictionary<TunnelID, TunnelRender>(TunnelIDComparer.instance);
    Dictionary<TunnelID, TunnelRender> customTunnelsDict = new Dictionary<TunnelID, TunnelRender>(TunnelIDComparer.instance);

    Dictionary<TunnelSegmentID, TunnelSegmentRender> tunnelSegmentsDict = new Dictionary<TunnelSegmentID, TunnelSegmentRender>(TunnelSegmentIDComparer.instance);
    Dictionary<TunnelSegmentID, TunnelSegmentRender> customTunnelSegmentsDict = new Dictionary<TunnelSegmentID, TunnelSegmentRender>(TunnelSegmentIDComparer.instance);

    Dictionary<UnitID, UnitRender> unitsDict = new Dictionary<UnitID, UnitRender>(UnitIDComparer.instance);
    Dictionary<UnitID, UnitRender> customUnitsDict = new Dictionary<UnitID, UnitRender>(UnitIDComparer.instance);

    Dictionary<UtilityID, UtilityRender> utilitiesDict = new Dictionary<UtilityID, UtilityRender>(new UtilityIDComparer());
    Dictionary<UtilityID, UtilityRender> customUtilitiesDict = new Dictionary<UtilityID, UtilityRender>(new UtilityIDComparer());

    Dictionary<WaterContentID, WaterContentRender> waterContentsDict = new Dictionary<WaterContentID, WaterContentRender>(WaterContentIDComparer.instance);
    Dictionary<WaterContentID, WaterContentRender> customWaterContentsDict = new Dictionary<WaterContentID, WaterContentRender>(WaterContentIDComparer.instance);

    /// <summary>
    /// Trade ship tables use BuildingID as their key, so they are looked up by building type but
    /// kept separate from buildingsDict.
    /// </summary>
    Dictionary<BuildingID, TradeTerminalShipRender> tradeTerminalShipDict = new Dictionary<BuildingID, TradeTerminalShipRender>(BuildingIDComparer.instance);
    Dictionary<BuildingID, TradeTerminalShipRender> customTradeTerminalShipDict = new Dictionary<BuildingID, TradeTerminalShipRender>(BuildingIDComparer.instance);

    /// <summary>
    /// Publishes the singleton, then copies each inspector list into its base table. Dictionary.Add
    /// throws ArgumentException on a repeated key, so two entries with the same id stop Awake at
    /// that list and leave every table loaded after it empty. A reference whose prefab is unset is
    /// stored as null, and GetPrefab then returns null for that id rather than the default.
    /// </summary>
    void Awake() {
        instance = this;

        // The loop runs from the last index down to zero because i-- > 0 tests before it
        // decrements. A list of 3 yields i = 2, 1, 0, and an empty list runs no iterations. Since
        // Add never overwrites, the walk order does not change which prefab ends up under an id.
        int i = animals.Count;
        while (i-- > 0) {
            animalsDict.Add(animals[i].id, animals[i].prefab);
        }

        i = boats.Count;
        while (i-- > 0) {
            boatsDict.Add(boats[i].id, boats[i].prefab);
        }

        i = bridges.Count;
        while (i-- > 0) {
            bridgesDict.Add(bridges[i].id, bridges[i].prefab);
        }

        i = buildings.Count;
        while (i-- > 0) {
            buildingsDict.Add(buildings[i].id, buildings[i].prefab);
        }

        i = waterContents.Count;
        while (i-- > 0) {
            waterContentsDict.Add(waterContents[i].id, waterContents[i].prefab);
        }

        i = flags.Count;
        while (i-- > 0) {
            flagsDict.Add(flags[i].id, flags[i].prefab);
        }

        i = floras.Count;
        while (i-- > 0) {
            florasDict.Add(floras[i].id, floras[i].prefab);
        }

        // resourcesDict serves both GetPrefab overloads, the RESOURCE case and the lookup by
        // ItemID.
        i = resources.Count;
        while (i-- > 0) {
            resourcesDict.Add(resources[i].id, resources[i].prefab);
        }

        i = projectiles.Count;
        while (i-- > 0) {
            projectilesDict.Add(projectiles[i].id, projectiles[i].prefab);
        }

        i = structures.Count;
        while (i-- > 0) {
            structuresDict.Add(structures[i].id, structures[i].prefab);
        }

        i = tracks.Count;
        while (i-- > 0) {
            tracksDict.Add(tracks[i].id, tracks[i].prefab);
        }

        i = trainEngines.Count;
        while (i-- > 0) {
            trainEnginesDict.Add(trainEngines[i].id, trainEngines[i].prefab);
        }

        i = trainHoppers.Count;
        while (i-- > 0) {
            trainHoppersDict.Add(trainHoppers[i].id, trainHoppers[i].prefab);
        }

        i = units.Count;
        while (i-- > 0) {
            unitsDict.Add(units[i].id, units[i].prefab);
        }

        i = utilities.Count;
        while (i-- > 0) {
            utilitiesDict.Add(utilities[i].id, utilities[i].prefab);
        }

        i = tunnels.Count;
        while (i-- > 0) {
            tunnelsDict.Add(tunnels[i].id, tunnels[i].prefab);
        }

        i = roadBridges.Count;
        while (i-- > 0) {
            roadBridgesDict.Add(roadBridges[i].id, roadBridges[i].prefab);
        }

        i = roadBridgeSegments.Count;
        while (i-- > 0) {
            roadBridgeSegmentsDict.Add(roadBridgeSegments[i].id, roadBridgeSegments[i].prefab);
        }

        i = tunnelSegments.Count;
        while (i-- > 0) {
            tunnelSegmentsDict.Add(tunnelSegments[i].id, tunnelSegments[i].prefab);
        }

        // Uses the same Add rule as the lists above, so duplicate building ids among the ship
        // references throw here.
        i = tradeTerminalShipRenders.Count;
        while (i-- > 0) {
            tradeTerminalShipDict.Add(tradeTerminalShipRenders[i].id, tradeTerminalShipRenders[i].prefab);
        }
    }

    /// <summary>
    /// Registers a run-time prefab for one entity kind. typeId is cast straight to that kind's id
    /// enum without a range check, so an int that names no enum member still becomes a key.
    /// Assignment through the indexer overwrites any existing entry for that id, unlike Add in
    /// Awake, so with isCustom false it can replace a prefab that came from the inspector. Kinds
    /// without a case, or with an empty case, leave every table unchanged.
    /// </summary>
    public void AddPrefab(EntityInfo.Type entityType, int typeId, GameObject prefab, bool isCustom = false) {
        Debug.LogFormat("PrefabManager.AddPrefab() - entityType:{0}, typeId:{1}, prefab:{2}", entityType, typeId, prefab);

        // Only the cases that store a render set this flag. It gates the collider layer pass at
        // the end, whereas ProcessChildren runs for any prefab that carries an EntityRender.
        bool registered = false;
        EntityRender entityRenderer;

        switch (entityType) {
            case EntityInfo.Type.ANIMAL:
                // Reuses a render component already on the prefab, or else attaches a new one.
                // Either way the table holds a component that lives on this prefab's GameObject.
                AnimalRender animalRender = prefab.GetComponent<AnimalRender>();
                if (animalRender == null) {
                    animalRender = prefab.AddComponent<AnimalRender>();
                }
                // isCustom only picks which table receives the render; the component is found or
                // added the same way in both cases.
                if (isCustom) {
                    customAnimalsDict[(AnimalID)typeId] = animalRender;
                } else {
                    animalsDict[(AnimalID)typeId] = animalRender;
                }
                registered = true;
                break;

            case EntityInfo.Type.BOAT:
                BoatRender boatRender = prefab.GetComponent<BoatRender>();
                if (boatRender == null) {
                    boatRender = prefab.AddComponent<BoatRender>();
                }
                if (isCustom) {
                    customBoatsDict[(BoatID)typeId] = boatRender;
                } else {
                    boatsDict[(BoatID)typeId] = boatRender;
                }
                registered = true;
                break;

            case EntityInfo.Type.BUILDING:
                BuildingRender buildingRender = prefab.GetComponent<BuildingRender>();
                if (buildingRender == null) {
                    buildingRender = prefab.AddComponent<BuildingRender>();
                }
                if (isCustom) {
                    customBuildingsDict[(BuildingID)typeId] = buildingRender;
                } else {
                    buildingsDict[(BuildingID)typeId] = buildingRender;
                }
                registered = true;
                break;

            case EntityInfo.Type.FLORA:
                FloraRender floraRender = prefab.GetComponent<FloraRender>();
                if (floraRender == null) {
                    floraRender = prefab.AddComponent<FloraRender>();
                }
                if (isCustom) {
                    customFlorasDict[(FloraID)typeId] = floraRender;
                } else {
                    florasDict[(FloraID)typeId] = floraRender;
                }
                registered = true;
                break;

            case EntityInfo.Type.RESOURCE:
                ItemRender resourceRender = prefab.GetComponent<ItemRender>();
                if (resourceRender == null) {
                    resourceRender = prefab.AddComponent<ItemRender>();
                }
                if (isCustom) {
                    customResourcesDict[(ItemID)typeId] = resourceRender;
                } else {
                    resourcesDict[(ItemID)typeId] = resourceRender;
                }
                registered = true;
                break;

            case EntityInfo.Type.PROJECTILE:
                ProjectileRender projectileRender = prefab.GetComponent<ProjectileRender>();
                if (projectileRender == null) {
                    projectileRender = prefab.AddComponent<ProjectileRender>();
                }
                if (isCustom) {
                    customProjectilesDict[(ProjectileID)typeId] = projectileRender;
                }
                else {
                    projectilesDict[(ProjectileID)typeId] = projectileRender;
                }
                registered = true;
                break;

            case EntityInfo.Type.STRUCTURE:
                StructureRender structureRender = prefab.GetComponent<StructureRender>();
                if (structureRender == null) {
                    structureRender = prefab.AddComponent<StructureRender>();
                }
                if (isCustom) {
                    customStructuresDict[(StructureID)typeId] = structureRender;
                } else {
                    structuresDict[(StructureID)typeId] = structureRender;
                }
                registered = true;
                break;

            case EntityInfo.Type.TRAIN_ENGINE:
                TrainEngineRender trainEngineRender = prefab.GetComponent<TrainEngineRender>();
                if (trainEngineRender == null) {
                    trainEngineRender = prefab.AddComponent<TrainEngineRender>();
                }
                if (isCustom) {
                    customTrainEnginesDict[(TrainEngineID)typeId] = trainEngineRender;
                } else {
                    trainEnginesDict[(TrainEngineID)typeId] = trainEngineRender;
                }
                registered = true;
                break;

            case EntityInfo.Type.TRAIN_HOPPER:
                TrainHopperRender trainHopperRender = prefab.GetComponent<TrainHopperRender>();
                if (trainHopperRender == null) {
                    trainHopperRender = prefab.AddComponent<TrainHopperRender>();
                }
                if (isCustom) {
                    customTrainHoppersDict[(TrainHopperID)typeId] = trainHopperRender;
                } else {
                    trainHoppersDict[(TrainHopperID)typeId] = trainHopperRender;
                }
                registered = true;
                break;

            case EntityInfo.Type.TUNNEL_SEGMENT:
                TunnelSegmentRender tunnelSegmentRender = prefab.GetComponent<TunnelSegmentRender>();
                if (tunnelSegmentRender == null) {
                    tunnelSegmentRender = prefab.AddComponent<TunnelSegmentRender>();
                }
                if (isCustom) {
                    customTunnelSegmentsDict[(TunnelSegmentID)typeId] = tunnelSegmentRender;
                } else {
                    tunnelSegmentsDict[(TunnelSegmentID)typeId] = tunnelSegmentRender;
                }
                registered = true;
                break;

            // These four kinds are accepted without error but store nothing, and registered stays
            // false for them, so their colliders keep their layers.
            case EntityInfo.Type.FLAG:
                break;
            case EntityInfo.Type.UNIT:
                break;
            case EntityInfo.Type.LAND_ROUTE:
                break;
            case EntityInfo.Type.TRAIN:
                break;
        }

        // Each render type that GetPrefab returns converts to EntityRender. This call therefore
        // finds the component just stored or added, or otherwise the first EntityRender on the
        // prefab. It runs even when nothing was registered.
        entityRenderer = prefab.GetComponent<EntityRender>();
        if (entityRenderer != null) {
            entityRenderer.ProcessChildren();
        }

        if (registered) {
            // Moves colliders anywhere under the prefab from layer 0, Unity's Default layer, onto
            // the Content layer. Colliders already on another layer keep it. Only the GameObject
            // holding each collider changes layer, not its parent or siblings.
            foreach (Collider collider in prefab.GetComponentsInChildren<Collider>()) {
                if (collider.gameObject.layer == 0) {
                    collider.gameObject.layer = LayerMask.NameToLayer("Content");
                }
            }
        }
    }

    /// <summary>
    /// Follows AddPrefab's pattern for trade ships, keyed by building type. An existing entry for
    /// buildingTypeId is overwritten, and ProcessChildren runs on the ship render. Unlike AddPrefab
    /// it leaves collider layers alone, and isCustom has no default here.
    /// </summary>
    public void AddTradeTerminalPrefab(BuildingID buildingTypeId, GameObject prefab, bool isCustom) {
        Debug.LogFormat("AddTradeTerminalPrefab - buildingTypeId: {0}", buildingTypeId);
        TradeTerminalShipRender tradeTerminalShipRender = prefab.GetComponent<TradeTerminalShipRender>();
        if (tradeTerminalShipRender == null) {
            tradeTerminalShipRender = prefab.AddComponent<TradeTerminalShipRender>();
        }

        if (isCustom) {
            customTradeTerminalShipDict[buildingTypeId] = tradeTerminalShipRender;
        } else {
            tradeTerminalShipDict[buildingTypeId] = tradeTerminalShipRender;
        }

        if (tradeTerminalShipRender != null) {
            tradeTerminalShipRender.ProcessChildren();
        }
    }

    /// <summary>
    /// Resolves an entity's render in three steps: its kind's custom table, then the base table,
    /// then that kind's default field. Each cast assumes entity.type matches the runtime class, and
    /// a mismatch throws InvalidCastException. For example, a Boat whose typeId is only in
    /// boatsDict misses customBoatsDict and returns the render from boatsDict, and with neither
    /// holding it, defaultBoatRender is returned. Kinds without a case, such as LAND_ROUTE or
    /// TRAIN, return null.
    /// </summary>
    public EntityRender GetPrefab(Entity entity) {
        switch (entity.type) {
            case EntityInfo.Type.ANIMAL:

                // The out variable declared by the first TryGetValue is reused by the second.
                // Whichever table hits leaves the render in that variable, and it is only returned
                // when one of them hit.
                if (!customAnimalsDict.TryGetValue(((Animal)entity).typeId, out AnimalRender animalRender)) {
                    if (!animalsDict.TryGetValue(((Animal)entity).typeId, out animalRender)) {
                        return defaultAnimalRender;
                    }
                }

                return animalRender;

            case EntityInfo.Type.BOAT:

                if (!customBoatsDict.TryGetValue(((Boat)entity).typeId, out BoatRender boatRender)) {
                    if (!boatsDict.TryGetValue(((Boat)entity).typeId, out boatRender)) {
                        return defaultBoatRender;
                    }
                }

                return boatRender;

            case EntityInfo.Type.BRIDGE:

                if (!customBridgesDict.TryGetValue(((Bridge)entity).typeId, out BridgeRender bridgeRender)) {
                    if (!bridgesDict.TryGetValue(((Bridge)entity).typeId, out bridgeRender)) {
                        return defaultBridgeRender;
                    }
                }

                return bridgeRender;

            case EntityInfo.Type.BUILDING:

                if (!customBuildingsDict.TryGetValue(((Building)entity).typeId, out BuildingRender buildingRender)) {
                    if (!buildingsDict.TryGetValue(((Building)entity).typeId, out buildingRender)) {
                        return defaultBuildingRender;
                    }
                }

                return buildingRender;

            case EntityInfo.Type.WATER_CONTENT:
                if (!customWaterContentsDict.TryGetValue(((WaterContent)entity).typeId, out WaterContentRender waterContentRender)) {
                    if (!waterContentsDict.TryGetValue(((WaterContent)entity).typeId, out waterContentRender)) {
                        return defaultWaterContentRender;
                    }
                }

                return waterContentRender;

            case EntityInfo.Type.FLAG:

                if (!customFlagsDict.TryGetValue(((Flag)entity).typeId, out FlagRender flagRender)) {
                    if (!flagsDict.TryGetValue(((Flag)entity).typeId, out flagRender)) {
                        return defaultFlagRender;
                    }
                }

                return flagRender;

            case EntityInfo.Type.FLORA:

                if (!customFlorasDict.TryGetValue(((Flora)entity).typeId, out FloraRender floraRender)) {
                    if (!florasDict.TryGetValue(((Flora)entity).typeId, out floraRender)) {
                        return defaultFloraRender;
                    }
                }

                return floraRender;

            // There is no per-id lookup for ice; every ice entity shares iceLayerPfb.
            case EntityInfo.Type.ICE:
                return iceLayerPfb;

            case EntityInfo.Type.RESOURCE:

                if (!customResourcesDict.TryGetValue(((Item)entity).typeId, out ItemRender resourceRender)) {
                    if (!resourcesDict.TryGetValue(((Item)entity).typeId, out resourceRender)) {
                        return defaultResourceRender;
                    }
                }

                return resourceRender;

            // Natural resources likewise always get the single default render, whatever their
            // type.
            case EntityInfo.Type.NATURAL_RESOURCE:
                return defaultNaturalResourceRender;

            case EntityInfo.Type.PROJECTILE:

                if (!customProjectilesDict.TryGetValue(((Projectile)entity).typeId, out ProjectileRender projectileRender)) {
                    if (!projectilesDict.TryGetValue(((Projectile)entity).typeId, out projectileRender)) {
                        return defaultProjectileRender;
                    }
                }

                return projectileRender;

            case EntityInfo.Type.ROAD_BRIDGE:

                if (!customRoadBridgesDict.TryGetValue(((RoadBridge)entity).typeId, out RoadBridgeRender roadBridgeRender)) {
                    if (!roadBridgesDict.TryGetValue(((RoadBridge)entity).typeId, out roadBridgeRender)) {
                        return defaultRoadBridgeRender;
                    }
                }

                return roadBridgeRender;

            case EntityInfo.Type.ROAD_BRIDGE_SEGMENT:

                if (!customRoadBridgeSegmentsDict.TryGetValue(((RoadBridgeSegment)entity).typeId, out RoadBridgeSegmentRender roadBridgeSegmentRender)) {
                    if (!roadBridgeSegmentsDict.TryGetValue(((RoadBridgeSegment)entity).typeId, out roadBridgeSegmentRender)) {
                        return defaultRoadBridgeSegmentRender;
                    }
                }

                return roadBridgeSegmentRender;

            case EntityInfo.Type.STRUCTURE:

                // A structure whose id is in neither table falls back by class. An AnimalField
                // gets animalFieldRender, a TreeField gets treeFieldRender, a PlantableField gets
                // plantableFieldRender, and any other structure gets defaultStructureRender. The
                // is checks run in that order, so the first matching class wins. An id registered
                // in either table overrides these renders even for those classes.
                if (!customStructuresDict.TryGetValue(((Structure)entity).typeId, out StructureRender structureRender)) {
                    if (!structuresDict.TryGetValue(((Structure)entity).typeId, out structureRender)) {
                        if (entity is AnimalField) {
                            return animalFieldRender;
                        }

                        if (entity is TreeField) {
                            return treeFieldRender;
                        }

                        if (entity is PlantableField) {
                            return plantableFieldRender;
                        }

                        return defaultStructureRender;
                    }
                }

                return structureRender;

            case EntityInfo.Type.TRACK:

                if (!customTracksDict.TryGetValue(((Track)entity).typeId, out TrackRender trackRender)) {
                    if (!tracksDict.TryGetValue(((Track)entity).typeId, out trackRender)) {
                        return defaultTrackRender;
                    }
                }

                return trackRender;

            case EntityInfo.Type.TRAIN_ENGINE:

                if (!customTrainEnginesDict.TryGetValue(((TrainEngine)entity).typeId, out TrainEngineRender trainEngineRender)) {
                    if (!trainEnginesDict.TryGetValue(((TrainEngine)entity).typeId, out trainEngineRender)) {
                        return defaultTrainEngineRender;
                    }
                }

                return trainEngineRender;

            case EntityInfo.Type.TRAIN_HOPPER:

                if (!customTrainHoppersDict.TryGetValue(((TrainHopper)entity).typeId, out TrainHopperRender trainHopperRender)) {
                    if (!trainHoppersDict.TryGetValue(((TrainHopper)entity).typeId, out trainHopperRender)) {
                        return defaultTrainHopperRender;
                    }
                }

                return trainHopperRender;

            case EntityInfo.Type.TUNNEL:

                if (!customTunnelsDict.TryGetValue(((Tunnel)entity).typeId, out TunnelRender tunnelRender)) {
                    if (!tunnelsDict.TryGetValue(((Tunnel)entity).typeId, out tunnelRender)) {
                        return defaultTunnelRender;
                    }
                }

                return tunnelRender;

            case EntityInfo.Type.TUNNEL_SEGMENT:

                if (!customTunnelSegmentsDict.TryGetValue(((TunnelSegment)entity).typeId, out TunnelSegmentRender tunnelSegmentRender)) {
                    if (!tunnelSegmentsDict.TryGetValue(((TunnelSegment)entity).typeId, out tunnelSegmentRender)) {
                        return defaultTunnelSegmentRender;
                    }
                }

                return tunnelSegmentRender;

            case EntityInfo.Type.UNIT:

                if (!customUnitsDict.TryGetValue(((Unit)entity).typeId, out UnitRender unitRender)) {
                    if (!unitsDict.TryGetValue(((Unit)entity).typeId, out unitRender)) {
                        return defaultUnitRender;
                    }
                }

                return unitRender;

            case EntityInfo.Type.UTILITY:

                if (!customUtilitiesDict.TryGetValue(((Utility)entity).typeId, out UtilityRender utilityRender)) {
                    if (!utilitiesDict.TryGetValue(((Utility)entity).typeId, out utilityRender)) {
                        return defaultUtilityRender;
                    }
                }

                return utilityRender;

            // Entity kinds without a case fall through to null, so callers must handle a missing
            // render.
            default:
                return null;
        }
    }

    /// <summary>
    /// Item lookup by type id alone, for callers that hold no Item entity. It uses the same custom,
    /// base and default order as the RESOURCE case above.
    /// </summary>
    public EntityRender GetPrefab(ItemID itemTypeId) {
        if (!customResourcesDict.TryGetValue(itemTypeId, out ItemRender resourceRender)) {
            if (!resourcesDict.TryGetValue(itemTypeId, out resourceRender)) {
                return defaultResourceRender;
            }
        }

        return resourceRender;
    }

    /// <summary>
    /// Checks the custom table, then the base table. Unlike GetPrefab there is no default ship, so
    /// a building type with no registered ship returns null and callers must check for it.
    /// </summary>
    public TradeTerminalShipRender GetTradeTerminalShipRender(BuildingID buildingTypeId) {
        if (!customTradeTerminalShipDict.TryGetValue(buildingTypeId, out TradeTerminalShipRender tradeTerminalShipRender)) {
            if (!tradeTerminalShipDict.TryGetValue(buildingTypeId, out tradeTerminalShipRender)) {
                return null;
            }
        }

        return tradeTerminalShipRender;
    }

    /// <summary>
    /// Destroys the GameObject behind each render in the custom tables walked below and empties
    /// those tables. Base tables are untouched, so later lookups for those ids fall back to the
    /// base entry or the default. Unity's Destroy takes effect at the end of the frame, and renders
    /// that GetPrefab returned earlier for custom ids then refer to destroyed objects. Destroy
    /// removes the whole GameObject, including any component AddPrefab attached to it.
    /// </summary>
    public void UnloadCustomPrefabs() {
        foreach(AnimalRender animalRender in customAnimalsDict.Values) {
            Destroy(animalRender.gameObject);
        }

        // Clear comes after the loop because a Dictionary cannot be modified while its Values are
        // being enumerated.
        customAnimalsDict.Clear();

        foreach (BoatRender boatRender in customBoatsDict.Values) {
            Destroy(boatRender.gameObject);
        }

        customBoatsDict.Clear();

        foreach (BridgeRender bridgeRender in customBridgesDict.Values) {
            Destroy(bridgeRender.gameObject);
        }

        customBridgesDict.Clear();

        foreach (BuildingRender buildingRender in customBuildingsDict.Values) {
            Destroy(buildingRender.gameObject);
        }

        customBuildingsDict.Clear();

        foreach (WaterContentRender waterContentRender in customWaterContentsDict.Values) {
            Destroy(waterContentRender.gameObject);
        }

        customWaterContentsDict.Clear();

        foreach (FlagRender flagRender in customFlagsDict.Values) {
            Destroy(flagRender.gameObject);
        }

        customFlagsDict.Clear();

        foreach (FloraRender floraRender in customFlorasDict.Values) {
            Destroy(floraRender.gameObject);
        }

        customFlorasDict.Clear();

        foreach (ProjectileRender projectileRender in customProjectilesDict.Values) {
            Destroy(projectileRender.gameObject);
        }

        customProjectilesDict.Clear();

        foreach (ItemRender resourceRender in customResourcesDict.Values) {
            Destroy(resourceRender.gameObject);
        }

        customResourcesDict.Clear();

        foreach (StructureRender structureRender in customStructuresDict.Values) {
            Destroy(structureRender.gameObject);
        }

        customStructuresDict.Clear();

        foreach (TrackRender trackRender in customTracksDict.Values) {
            Destroy(trackRender.gameObject);
        }

        customTracksDict.Clear();

        foreach (UnitRender unitRender in customUnitsDict.Values) {
            Destroy(unitRender.gameObject);
        }

        customUnitsDict.Clear();

        foreach (UtilityRender utilityRender in customUtilitiesDict.Values) {
            Destroy(utilityRender.gameObject);
        }

        customUtilitiesDict.Clear();

        foreach (TrainEngineRender trainEngineRender in customTrainEnginesDict.Values) {
            Destroy(trainEngineRender.gameObject);
        }

        customTrainEnginesDict.Clear();

        foreach (TrainHopperRender trainHopperRender in customTrainHoppersDict.Values) {
            Destroy(trainHopperRender.gameObject);
        }

        customTrainHoppersDict.Clear();

        foreach (TunnelSegmentRender tunnelSegmentRender in customTunnelSegmentsDict.Values) {
            Destroy(tunnelSegmentRender.gameObject);
        }

        customTunnelSegmentsDict.Clear();

        // Custom trade ship renders are destroyed and cleared in the same way. Their base table
        // keeps the ships loaded in Awake or added with isCustom false.
        foreach (TradeTerminalShipRender tradeTerminalShipRender in customTradeTerminalShipDict.Values) {
            Destroy(tradeTerminalShipRender.gameObject);
        }

        customTradeTerminalShipDict.Clear();
    }
}
