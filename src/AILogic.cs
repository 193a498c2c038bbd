/*
 * Runs one computer-controlled player. Game events push entities, tiles and job types onto work
 * queues. ProcessPriorityHigh, ProcessPriorityDefault and ProcessPriorityLow are each rescheduled
 * through a player timestamp; every call pops at most one job and dispatches it through
 * ProcessJob. Jobs change the game only by recording user commands through
 * Game.instance.RecordUserCommand. Most jobs handle a bounded slice of work per run and re-enqueue
 * themselves, which turns them into recurring loops. RunInitialProcess scripts the opening before
 * those loops start. Serialise and Deserialise share a fixed field order, and entity references
 * come back as uids or refs that OnPostDeserialise resolves once the entities exist.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Saved and restored through ISerialisable. The scratch fields near the end of the field list are
/// shared by many methods and are not written out, so their contents only mean something straight
/// after the call that filled them.
/// </summary>
public class AILogic : ISerialisable
{

    /// <summary>
    /// Jobs sit in the three queues by value and are dispatched in ProcessJob. The sequential
    /// members take the values 0 to 17, while RunInitialProcess and _None are fixed at 254 and 255.
    /// _None is only the starting value the ProcessPriority methods use before they dequeue; it is
    /// never dispatched.
    /// </summary>
    public enum JobType
    {
        CheckFishingHutLocations,
        CheckMilitary,
        CheckResourceBalance,
        CheckNaturalResources,
        CheckFarmFields,
        CheckForestryLayers,
        ProcessNewTerritory,
        CheckFreedFloorTileLayer,
        CheckItemDemands,
        CheckPlayerRelationships,
        CheckConnectedFlags,
        CheckTechResearch,
        CheckMountainMineLocations,
        CheckRedundantPaths,
        CheckBuildingFlags,
        CheckBuildingItemDistances,
        CheckPotentialSheepFarmLocations,
        CheckRoadLayer,
        RunInitialProcess = 254,
        _None = 255,
    }

    const int TEMP_CHECK_GAP = 240;
    const int CONCURRENT_CONSTRUCTION_LIMIT = 3;
    Player player;

    /// <summary>
    /// These are FIFO job queues, one per priority. Each ProcessPriority call pops at most one job,
    /// so a job enqueued twice also runs twice. Because of this, several enqueuers add a job only
    /// when the data queue it drains was empty, or check Contains before enqueuing.
    /// </summary>
    Queue<JobType> priorityHighJobs = new Queue<JobType>();
    Queue<JobType> priorityDefaultJobs = new Queue<JobType>();
    Queue<JobType> priorityLowJobs = new Queue<JobType>();

    /// <summary>
    /// Candidate fishing hut placements found around fish, each with a fixed rotation and flip. The
    /// FOOD_SIMPLE branch of CheckResourceBalance consumes them: a spec that fails for a reason
    /// that may clear later goes back on the end of the queue, and any other failure drops it.
    /// </summary>
    Queue<BuildingPlacementSpec> potentialFishingHutBuildingSpecs = new Queue<BuildingPlacementSpec>();
    /// <summary>
    /// Holds the main coord of every fishing hut spec found so far. CanBuildAt rejects these coords
    /// for every building type during its rotation search, which keeps them free for huts.
    /// CheckFishingHutLocations uses the set to avoid adding the same coord twice.
    /// </summary>
    HashSet<FloorIntVector2> potentialFishingHutCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    List<FloorTileLayerRef> zzz_ppPotentialFishingHutLayerRefs = new List<FloorTileLayerRef>();
    /// <summary>
    /// Fish whose surroundings are still to be scanned for hut sites, drained in batches of up to
    /// 20 by CheckFishingHutLocations.
    /// </summary>
    Queue<WaterContent> dirtyFishes = new Queue<WaterContent>();
    /// <summary>
    /// Filled only by Deserialise. OnPostDeserialise turns these uids back into fish and skips any
    /// uid that no longer resolves. The other uid, ref and coord collections whose names start with
    /// pp work the same way for their own runtime queues.
    /// </summary>
    Queue<int> ppDirtyFishUIds = new Queue<int>();

    /// <summary>
    /// Shaft mine placements derived from mountain mines. CheckNaturalResources works through them
    /// in turn, moving each spec that fails to the back of the queue.
    /// </summary>
    Queue<BuildingPlacementSpec> potentialMountainMineBuildingSpecs = new Queue<BuildingPlacementSpec>();
    /// <summary>
    /// Main and footprint coords of the shaft mine specs. CanBuildAt refuses these coords as flag
    /// layers during its search, so no other building takes them.
    /// </summary>
    HashSet<FloorIntVector2> potentialMountainMineCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    /// <summary>
    /// Mountain mines waiting to be turned into specs, one mine per CheckMountainMineLocations run.
    /// </summary>
    Queue<MountainNaturalResourceMine> dirtyMountainNaturalResourceMines = new Queue<MountainNaturalResourceMine>();
    Queue<int> ppDirtyNaturalResourceMountainMinesUIds = new Queue<int>();

    /// <summary>
    /// The union of every coord the AI holds back: fishing hut and mountain mine sites, sheep farm
    /// reservations and forestry planting layers. It is one shared set with no per-owner counts.
    /// </summary>
    public HashSet<FloorIntVector2> allReservedCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    /// <summary>
    /// Building types exempt from the reservations. GetReservedCoords(BuildingID) returns null for
    /// these four types and the full reserved set for every other type.
    /// </summary>
    HashSet<BuildingID> reservedBuildingTypeIdHash = new HashSet<BuildingID>(BuildingIDComparer.instance){ BuildingID.Shaft_Mine, BuildingID.Fishing_Hut, BuildingID.Sheep_Farm, BuildingID.Watchtower };
    /// <summary>
    /// Types that TryPlaceBuildingClosestToLayer places even while ShouldBuild reports five or more
    /// buildings under construction.
    /// </summary>
    HashSet<BuildingID> excludeConstructionLimitCheckHash = new HashSet<BuildingID>(BuildingIDComparer.instance){ BuildingID.Watchtower, BuildingID.Cider_Press, BuildingID.Orchard, BuildingID.Fletcher };
    /// <summary>
    /// Types that skip the IsValidBuildingPositionInRelationToBorder test inside CanBuildAt.
    /// </summary>
    HashSet<BuildingID> excludeBorderDistanceLimitCheckHash = new HashSet<BuildingID>(BuildingIDComparer.instance){ BuildingID.Watchtower };
    int excludeBorderDistanceLimitCheckDistance = 2;

    /// <summary>
    /// Farms and orchards waiting for an automatic structure draw in CheckFarmFields. A farm that
    /// is still below its structure limit is re-queued, and entityCheckCountDict caps how many
    /// times that happens.
    /// </summary>
    Queue<Building> dirtyFarms = new Queue<Building>();
    Queue<int> ppDirtyFarmUIds = new Queue<int>();

    /// <summary>
    /// Land layers that ProcessTargetPotentialSheepFarmLocations turns into
    /// AIPotentialSheepFarmLocation entries, taken from the front. They are saved as layer refs and
    /// read back into the list below.
    /// </summary>
    List<FloorTileLayer> queuedTargetPotentialSheepFarmFloorTileLayers = new List<FloorTileLayer>();
    List<FloorTileLayerRef> ppTargetSheepFarmFloorTileLayers = new List<FloorTileLayerRef>();
    int nextSheepFarmProductionBalance = 0;

    /// <summary>
    /// Layers that have more than three owned trees in the 7 by 7 block around them. They are found
    /// around new military buildings and sorted by that tree count. The LOGS balance check tries
    /// them for lumberjack huts and removes a target once a hut is placed near it.
    /// </summary>
    List<AITargetFloorTileLayer> targetLumberjackFloorTileLayers = new List<AITargetFloorTileLayer>();
    Queue<Building> dirtyForestries = new Queue<Building>();
    Queue<int> ppDirtyForestryUIds = new Queue<int>();

    /// <summary>
    /// One weighting per tech that was available at creation. CheckTechResearch removes a weighting
    /// when it starts that research, so this code starts each tech at most once.
    /// </summary>
    List<AITechResearchWeighting> techResearchWeightings = new List<AITechResearchWeighting>();

    /// <summary>
    /// Maps a natural resource group id to the uids of surface mines collecting from that group.
    /// Keys are added by NATURAL_RESOURCE_GROUP_AVAILABLE notifications. RegisterResourceCollector
    /// indexes the dictionary directly, so the group key must exist before a collector is
    /// registered.
    /// </summary>
    Dictionary<int, HashSet<int>> naturalResourceGroupBuildingUIdsDict = new Dictionary<int, HashSet<int>>();
    /// <summary>
    /// Maps a surface mine uid to the group it was placed for. CheckNaturalResources writes the
    /// entry at placement, and OnBuildingConstructionComplete reads it to register the finished
    /// mine.
    /// </summary>
    Dictionary<int, int> buildingUIdNaturalResourceGroupIdAssignmentDict = new Dictionary<int, int>();

    /// <summary>
    /// Item types and categories whose supply CheckResourceBalance reviews one at a time, rotating
    /// through the list.
    /// </summary>
    List<AIItemBalanceCheckWeighting> activeItemBalanceCheckWeightings = new List<AIItemBalanceCheckWeighting>();
    /// <summary>
    /// Guard sets for the list above: an item or category gets a weighting only the first time it
    /// is added.
    /// </summary>
    HashSet<ItemID> addedConsumptionBalanceCheckItemTypeIds = new HashSet<ItemID>(new ItemIDComparer());
    HashSet<Item.Category> addedConsumptionBalanceCheckItemCategories = new HashSet<Item.Category>(new ItemCategoryComparer());
    /// <summary>
    /// Items that AddActiveItem never turns into balance checks.
    /// </summary>
    HashSet<ItemID> bannedActiveItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance) { ItemID.MEAT, ItemID.FISH, ItemID.WOOLEN_GARMENTS, ItemID._UNSPECIFIED_NATURAL_RESOURCE };

    Queue<NaturalResourceID> zzz_availableCheckNaturalResourceTypeIds = new Queue<NaturalResourceID>();
    int zzz_naturalResourceAvailabilityIterator = 0;

    /// <summary>
    /// Military buildings whose surroundings CheckMilitary samples for expansion targets, one
    /// building per run.
    /// </summary>
    Queue<Building> dirtyMilitaryBuildings = new Queue<Building>();
    Queue<int> ppDirtyMilitaryBuildingUIds = new Queue<int>();
    /// <summary>
    /// Ranked expansion targets obtained from the ReusableData pool. After a load, each one is
    /// re-bound to the player and handed to ReusableData.SetAITerritoryExpansionWeightingPool.
    /// </summary>
    List<AI2MilitaryExpansionTarget> territoryExpansionWeightings = new List<AI2MilitaryExpansionTarget>();
    List<FloorIntVector2> zzz_ppTargetMilitaryFloorTilesCoords = new List<FloorIntVector2>();
    /// <summary>
    /// Military buildings whose new land ProcessNewTerritory has yet to survey. The front building
    /// waits in place until its ownership growth factor reaches 1.
    /// </summary>
    Queue<Building> newMilitaryBuildings = new Queue<Building>();
    Queue<int> ppNewMilitaryBuildingUIds = new Queue<int>();

    /// <summary>
    /// Freed land layers waiting for CheckFreedFloorTileLayer to match their edge heights to an
    /// owned neighbour.
    /// </summary>
    Queue<FloorTileLayer> dirtyFreedFloorTileLayers = new Queue<FloorTileLayer>();
    Queue<FloorTileLayerRef> ppDirtyFreedFloorTileLayerRefs = new Queue<FloorTileLayerRef>();

    /// <summary>
    /// Flags at the ends of destroyed paths, each checked for a route back to the headquarters
    /// flag.
    /// </summary>
    Queue<Flag> dirtyConnectedCheckFlags = new Queue<Flag>();
    Queue<int> ppDirtyConnectedCheckFlagUIds = new Queue<int>();

    /// <summary>
    /// Other players whose relationship should be reassessed.
    /// </summary>
    Queue<Player> dirtyPlayerRelationships = new Queue<Player>();
    Queue<byte> ppDirtyPlayerRelationshipGameIds = new Queue<byte>();
    /// <summary>
    /// Mirrors the queue above, so each player is queued at most once until
    /// CheckPlayerRelationships dequeues them.
    /// </summary>
    HashSet<Player> dirtyPlayerRelationshipsHash = new HashSet<Player>();
    HashSet<byte> ppDirtyPlayerRelationshipHashGameIds = new HashSet<byte>();

    /// <summary>
    /// Tiles gained since the last ProcessNewTerritory run. That run surveys them for trees and
    /// then clears the list.
    /// </summary>
    List<FloorTile> newlyOwnedFloorTiles = new List<FloorTile>();
    List<FloorIntVector2> zzz_ppNewlyOwnedFloorTileCoords = new List<FloorIntVector2>();
    /// <summary>
    /// Coords of the tiles above as read from a save. OnPostDeserialise resolves them through
    /// floorData.
    /// </summary>
    List<FloorIntVector2> ppNewlyOwnedFloorTileCoords = new List<FloorIntVector2>();

    /// <summary>
    /// Per-entity retry counters keyed by uid. Failed attempts in BuildPathToNearestLandRoute and
    /// redraw passes in CheckFarmFields both use this one dictionary;
    /// DestroyAndBlockLocationForBuilding and ProcessNewTerritory also reset entries in it.
    /// </summary>
    Dictionary<int, int> entityCheckCountDict = new Dictionary<int, int>();
    /// <summary>
    /// Flag coords, per building type, where the AI destroyed a building it could not connect to a
    /// road. CanBuildAt refuses these coords for that type from then on.
    /// </summary>
    Dictionary<BuildingID, HashSet<FloorIntVector2>> blockedBuildingTypeLocationsHashDict = new Dictionary<BuildingID, HashSet<FloorIntVector2>>(BuildingIDComparer.instance);

    /// <summary>
    /// Maps a sheep farm uid to the game tick of its last automatic structure draw. The entry is
    /// started when construction completes.
    /// </summary>
    Dictionary<int, int> farmLastAutoDrawDict = new Dictionary<int, int>();
    /// <summary>
    /// Maps a storehouse uid to the uid of the building it was built for. TryBuildStorehouse writes
    /// it.
    /// </summary>
    Dictionary<int, int> storehouseBuildingUIdDict = new Dictionary<int, int>();

    /// <summary>
    /// Maps a forestry uid to the planting coords it reserved. The same coords are also held in
    /// allReservedCoordsHash.
    /// </summary>
    Dictionary<int, HashSet<FloorIntVector2>> forestryReservedCoordDict = new Dictionary<int, HashSet<FloorIntVector2>>();

    /// <summary>
    /// Candidate sheep farm sites with their field counts. Once the list holds two or more entries,
    /// further queued layers are discarded.
    /// </summary>
    List<AIPotentialSheepFarmLocation> potentialSheepFarmLocations = new List<AIPotentialSheepFarmLocation>();

    /// <summary>
    /// Cursor into player.ccOwnedTileCoords for CheckRedundantPaths. It is saved, so the scan
    /// resumes where it stopped, even after a load.
    /// </summary>
    int currentTileCheckIndex = 0;

    /// <summary>
    /// Set from the scenario config. Only a value of exactly 100 changes behaviour in this class:
    /// it makes CheckPlayerRelationships declare war.
    /// </summary>
    public int belligerence;
    public int intelligence;

    /// <summary>
    /// Copied from the scenario data in OnCreation. CASUAL stretches every job interval fourfold
    /// and tightens the watchtower limits; HARD changes workshop prioritisation for military
    /// research.
    /// </summary>
    ScenarioDifficulty scenarioDifficulty = ScenarioDifficulty.NORMAL;

    /// <summary>
    /// Set by DoPlaceBuilding whenever a create command yields a building. Callers read it straight
    /// after a successful TryBuild call to tag the new building or connect it to a road.
    /// </summary>
    Building lastCreatedBuilding;

    int processJobCounter = 0;

    /// <summary>
    /// Step counter for RunInitialProcess. It counts up from 0 during the scripted opening and is
    /// negative once the opening has finished.
    /// </summary>
    int initialProcessCount;

    /// <summary>
    /// Ticks between runs of each queue. These are multiplied by four on CASUAL, so 30, 120 and 900
    /// become 120, 480 and 3600.
    /// </summary>
    int JOB_PRIORITY_HIGH_INTERVAL = 30;
    int JOB_PRIORITY_DEFAULT_INTERVAL = 120;
    int JOB_PRIORITY_LOW_INTERVAL = 900;

    /// <summary>
    /// When true, the On...Updated hooks push AI planning data to GameRender for on-screen
    /// debugging.
    /// </summary>
    bool isVisualDebug = false;

    // Temp properties. Do not serialise. 
    FloorTileLayer tempLayer = null;
    FloorTileLayer tempLayer2 = null;
    List<FloorTileLayer> tempLayerRoute = new List<FloorTileLayer>();
    HashSet<FloorTileLayer> tempLayersHash = new HashSet<FloorTileLayer>();
    List<Building> tempBuildings = new List<Building>();
    string tempError = "";
    NaturalResource tempNatRes = null;
    HashSet<NaturalResource> tempNatResHash = new HashSet<NaturalResource>();
    MountainNaturalResourceMine tempNatResMine = null;
    List<Age> tempAges = new List<Age>();
    /// <summary>
    /// Holds the most recent placement check result. After a failed TryBuildAt,
    /// CheckResourceBalance reads its type to decide whether to keep a fishing hut spec.
    /// </summary>
    ValidityResult tempValidityResult = new ValidityResult();
    List<BuildingID> tempValidBuildings = new List<BuildingID>();

    /// <summary>
    /// The rotation and flip chosen by the last CanBuildAt search. They are filled through out
    /// parameters and then used by TryBuildAt to place the building.
    /// </summary>
    FloorIntVector2 resultTryBuildRotation = FloorIntVector2.DEFAULT_ROTATION;
    bool resultTryBuildIsFlipped = false;
    int tempTryCount = 0;
    int tempCheckCount = 0;

    /// <summary>
    /// Route buffer shared by ProcessNewTerritory, BuildPathToNearestLandRoute and the pathfinder
    /// calls they make. Its contents are only valid right after the call that filled it.
    /// </summary>
    List<FloorTileLayer> shortestRouteToExistingRoad = new List<FloorTileLayer>();

    /// <summary>
    /// Default out target for the two-argument BuildPathToNearestLandRoute, which does not use the
    /// flag it finds.
    /// </summary>
    Flag foundFlag = null;

    //---
    int maxFlagCheck = 50;
    int currentFlagCheckIndex = 0;

    HashSet<BuildingID> validBuildingsForPathConfirmation = new HashSet<BuildingID> { BuildingID.Colony_Ship, BuildingID.Harbour };

    public AILogic()
    {
        isVisualDebug = false;
        DevTools.onToggled += new System.Action<bool>(DevTools_onToggled);
    }
    ~AILogic()
    {
        DevTools.onToggled -= new System.Action<bool>(DevTools_onToggled);
    }

    private void DevTools_onToggled(bool isOn)
    {
        isVisualDebug = false;
        if (isVisualDebug)
        {
            OnPotentialFishingHutBuildingSpecsUpdated();
            OnUpdateAITerritoryExpansionWeightings();
        }
        else
        {
            GameRender.instance.ClearAllDebugs();
        }
    }

    /// <summary>
    /// Copies the AI personality values from the scenario and logs them.
    /// </summary>
    public void InitFromScenarioData(ScenarioPlayer scenarioPlayer)
    {
        belligerence = scenarioPlayer.aiConfig.belligerence;
        intelligence = scenarioPlayer.aiConfig.intelligence;
        Debug.Log("#AI INIT# - belligerence:" + belligerence + ", intelligence:" + intelligence);
    }

    /// <summary>
    /// Binds the AI to its player. Outside replay it seeds the high queue with RunInitialProcess
    /// and schedules the first run of each queue. The tick offsets of 5, 6 and 7 plus the player's
    /// game id mean that AIs of different players start on different ticks. In other playback modes
    /// the queues start empty and this method schedules nothing.
    /// </summary>
    public void OnCreation(Player player)
    {
        this.player = player;

        scenarioDifficulty = Game.instance.scenarioData.difficulty;

        if (Game.instance.playbackMode == Game.PlaybackMode.DEFAULT)
        {
            priorityHighJobs.Enqueue(JobType.RunInitialProcess);

            // The AI_PRIORITY_UI timestamp drives ProcessPriorityDefault. Every ProcessPriority
            // method reschedules its own timestamp each time it runs.
            Game.instance.MarkNextPlayerTimestamp(player, 5 + player.gameId, PlayerTimestampLookup.Type.AI_PRIORITY_HIGH);
            Game.instance.MarkNextPlayerTimestamp(player, 6 + player.gameId, PlayerTimestampLookup.Type.AI_PRIORITY_UI);
            Game.instance.MarkNextPlayerTimestamp(player, 7 + player.gameId, PlayerTimestampLookup.Type.AI_PRIORITY_LOW);
        }

        // Tech weightings are built in every playback mode, replay included.
        PopulateInitialTechResearchWeightings();
    }

    /// <summary>
    /// Rebuilds runtime references after Deserialise has filled the pp collections. Entity uids and
    /// layer refs that no longer resolve are skipped, so those queues hold only live objects. It
    /// must run after every entity of the save exists, and before any job runs.
    /// </summary>
    public void OnPostDeserialise(Player player)
    {
        this.player = player;

        int a;

        // Each entity queue is rebuilt in its saved order, so work resumes in the same sequence as
        // before the save.
        foreach (var fishUId in ppDirtyFishUIds)
        {
            var fish = Game.instance.GetEntityByUId<WaterContent>(fishUId);
            if (fish != null)
            {
                dirtyFishes.Enqueue(fish);
            }
        }

        foreach (var minesUId in ppDirtyNaturalResourceMountainMinesUIds)
        {
            MountainNaturalResourceMine mine = Game.instance.GetEntityByUId<MountainNaturalResourceMine>(minesUId);
            if (mine != null)
            {
                dirtyMountainNaturalResourceMines.Enqueue(mine);
            }
        }

        foreach (var farmUId in ppDirtyFarmUIds)
        {
            var farm = Game.instance.GetEntityByUId<Building>(farmUId);
            if (farm != null)
            {
                dirtyFarms.Enqueue(farm);
            }
        }

        // Sheep farm layer refs that fail to resolve are logged as errors instead of being dropped
        // silently.
        a = ppTargetSheepFarmFloorTileLayers.Count;
        for (int i = 0; i < a; i++)
        {
            FloorTileLayer floorTileLayer = ppTargetSheepFarmFloorTileLayers[i].GetLayer();
            if (floorTileLayer != null)
            {
                queuedTargetPotentialSheepFarmFloorTileLayers.Add(floorTileLayer);
            }
            else
            {
                Debug.LogError("Invalid queuedTargetPotentialSheepFarmFloorTileLayer:" + ppTargetSheepFarmFloorTileLayers[i]);
            }
        }

        // Each lumberjack target restores its own layer reference.
        a = targetLumberjackFloorTileLayers.Count;
        for (int i = 0; i < a; i++)
        {
            targetLumberjackFloorTileLayers[i].OnPostDeserialise();
        }

        foreach (var bUId in ppDirtyForestryUIds)
        {
            var building = Game.instance.GetEntityByUId<Building>(bUId);
            if (building != null)
            {
                dirtyForestries.Enqueue(building);
            }
        }

        foreach (var bUId in ppDirtyMilitaryBuildingUIds)
        {
            var building = Game.instance.GetEntityByUId<Building>(bUId);
            if (building != null)
            {
                dirtyMilitaryBuildings.Enqueue(building);
            }
        }

        foreach (var bUId in ppNewMilitaryBuildingUIds)
        {
            var building = Game.instance.GetEntityByUId<Building>(bUId);
            if (building != null)
            {
                newMilitaryBuildings.Enqueue(building);
            }
        }

        foreach (var ppLayerRef in ppDirtyFreedFloorTileLayerRefs)
        {
            // Refs that no longer resolve are dropped, as with the other queues.
            FloorTileLayer freedLayer = ppLayerRef.GetLayer();
            if (freedLayer != null)
            {
                dirtyFreedFloorTileLayers.Enqueue(freedLayer);
            }
        }

        foreach (var flagUId in ppDirtyConnectedCheckFlagUIds)
        {
            var flag = Game.instance.GetEntityByUId<Flag>(flagUId);
            if (flag != null)
            {
                dirtyConnectedCheckFlags.Enqueue(flag);
            }
        }

        // Player lookups are added exactly as returned, with no null filter.
        foreach (var playerRelationshipId in ppDirtyPlayerRelationshipGameIds)
        {
            dirtyPlayerRelationships.Enqueue(Game.instance.playerManager.GetPlayerByGameId(playerRelationshipId));
        }

        foreach (var playerRelationshipId in ppDirtyPlayerRelationshipHashGameIds)
        {
            dirtyPlayerRelationshipsHash.Add(Game.instance.playerManager.GetPlayerByGameId(playerRelationshipId));
        }

        foreach (var ownedFloorTileCoord in ppNewlyOwnedFloorTileCoords)
        {
            newlyOwnedFloorTiles.Add(Game.instance.floorData.GetFloorTile(ownedFloorTileCoord));
        }

        // Each loaded expansion target is re-bound to the player and handed to the ReusableData
        // pool, then the debug overlay is refreshed once.
        foreach (var territoryExpansionWeighting in territoryExpansionWeightings)
        {
            territoryExpansionWeighting.OnPostDeserialise(player);
            ReusableData.SetAITerritoryExpansionWeightingPool(territoryExpansionWeighting);
        }
        OnUpdateAITerritoryExpansionWeightings();

        foreach (var techResearchWeighting in techResearchWeightings)
        {
            techResearchWeighting.OnPostDeserialise(player);
        }

        foreach (var potentialSheepFarmLocation in potentialSheepFarmLocations)
        {
            potentialSheepFarmLocation.OnPostDeserialise(player);
        }
    }

    /// <summary>
    /// Orchards, cow farms and sheep farms are queued for structure drawing as soon as they are
    /// placed, together with a high-priority CheckFarmFields run. In replay this handler returns at
    /// once, like the other event handlers here, so no jobs are queued and no commands are
    /// recorded.
    /// </summary>
    public void OnBuildingCreated(Building building)
    {
        if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY)
        {
            return;
        }

        switch (building.typeId)
        {
            case BuildingID.Orchard:
            case BuildingID.Cow_Farm:
            case BuildingID.Sheep_Farm:
                dirtyFarms.Enqueue(building);
                priorityHighJobs.Enqueue(JobType.CheckFarmFields);
                break;
        }
    }

    /// <summary>
    /// Every item the finished building produces becomes an active balance-check item. From then on
    /// the AI watches supply and demand for goods it can now make. Type-specific follow-up work is
    /// queued after that.
    /// </summary>
    public void OnBuildingConstructionComplete(Building building)
    {
        if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY)
        {
            return;
        }

        // Record interested item types
        if (building.productionData != null)
        {
            // Walks every produced item stack group and every stack within it. AddActiveItem
            // ignores items it already knows, so repeats across buildings add nothing.
            BuildingProductionDataInfo info = building.productionData.GetInfo();
            var iterator1 = info.itemStackGroupsProduced;
            int count1 = iterator1.Count;
            for (int i = 0; i < count1; i++)
            {
                var iterator = iterator1[i].stacks;
                int count = iterator.Count;
                for (int j = 0; j < count; j++)
                {
                    AddActiveItem(iterator[j].itemTypeId);
                }
            }
        }

        switch (building.typeId)
        {
            case BuildingID.Forestry:
                dirtyForestries.Enqueue(building);
                priorityHighJobs.Enqueue(JobType.CheckForestryLayers);
                break;
            case BuildingID.Sheep_Farm:
                // Starts the 9000-tick redraw timer that CheckFarmFields uses for sheep farms.
                farmLastAutoDrawDict[building.uid] = Game.instance.gameTick;
                break;
            case BuildingID.Surface_Mine:
                // Only surface mines placed by CheckNaturalResources have a group assignment.
                // Other surface mines are not registered with any group.
                if (buildingUIdNaturalResourceGroupIdAssignmentDict.TryGetValue(building.uid, out int naturalResourceGroupId))
                {
                    this.RegisterResourceCollector(building, naturalResourceGroupId);
                }
                break;
            case BuildingID.Fishing_Hut:
                // A new fishing hut can invalidate nearby candidate sites, so candidates within
                // range are rechecked.
                ReassesPotentialFishingHutLocations(building);
                break;
        }

        // Harbours are surveyed for expansion targets in the same way as other military buildings.
        if (building.IsHarbour())
        {
            dirtyMilitaryBuildings.Enqueue(building);
        }
    }

    /// <summary>
    /// Only surface mines need cleanup here: their uid is removed from every resource group.
    /// </summary>
    public void OnBuildingDestroyed(Building building)
    {
        if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY)
        {
            return;
        }

        switch (building.typeId)
        {
            case BuildingID.Surface_Mine:
                this.UnregisterResourceCollector(building);
                break;
        }
    }

    /// <summary>
    /// When a level-2 workshop starts research, the priority of the Research demand source for
    /// ENERGY_L2 is set to 0.
    /// </summary>
    public void OnTechResearchStarted(Building workshop, TechID techTypeId)
    {
        if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY)
        {
            return;
        }

        if (workshop.age == Age.LEVEL_2)
        {
            Game.instance.RecordUserCommand(new ChangeItemDemandSourceTypePriorityUserCommand(ItemID.ENERGY_L2, ItemDemandBase.SourceType.Research, 0), player);
        }
    }

    /// <summary>
    /// Completing medieval construction sets the construction priority of four building types to 0.
    /// Every completion queues a high-priority research check so the idle workshop gets new work.
    /// </summary>
    public void OnTechResearchComplete(TechID techTypeId)
    {
        if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY)
        {
            return;
        }

        if (techTypeId == TechID.CONSTRUCTION_MEDIEVAL)
        {
            Game.instance.RecordUserCommand(new ChangeBuildingConstructionPriorityUserCommand(BuildingID.Workshop, 0), player);
            Game.instance.RecordUserCommand(new ChangeBuildingConstructionPriorityUserCommand(BuildingID.Residence, 0), player);
            Game.instance.RecordUserCommand(new ChangeBuildingConstructionPriorityUserCommand(BuildingID.Cider_Press, 0), player);
            Game.instance.RecordUserCommand(new ChangeBuildingConstructionPriorityUserCommand(BuildingID.Orchard, 0), player);
        }

        priorityHighJobs.Enqueue(JobType.CheckTechResearch);
    }

    /// <summary>
    /// Buildings with military data queue both an expansion survey and a new-territory pass.
    /// Buildings without military data are ignored.
    /// </summary>
    public void OnUpdateBuildingLandOwnership(Building building)
    {
        if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY)
        {
            return;
        }

        Log("LAND", "OnUpdateBuildingLandOwnership - building:" + building);

        if (building.militaryData != null)
        {
            dirtyMilitaryBuildings.Enqueue(building);
            newMilitaryBuildings.Enqueue(building);
            Log("LAND", "AI - new territory 1");
            priorityHighJobs.Enqueue(JobType.ProcessNewTerritory);
        }
    }

    /// <summary>
    /// Scripted opening, one step per high-priority run. Step 0 seeds the fish and mountain mine
    /// scans and sets the HQ production balance. Steps 1 and 2 lay the starting roads. Step 3
    /// repeats while queued sheep farm layers remain. Step 4 places two lumberjack huts and
    /// possibly a forestry, step 5 places a workshop, and step 6 idles for one run. Step 7 reaches
    /// default, which sets the counter to -10; the increment below turns it into -9, which ends the
    /// opening.
    /// </summary>
    public void RunInitialProcess()
    {
        switch (initialProcessCount)
        {
            case 0:
                {
                    // Fish are queued from the last to the first. CheckFishingHutLocations is then
                    // called directly instead of being queued as a job.
                    int i = player.availableFish.Count;
                    while (i-- > 0)
                    {
                        dirtyFishes.Enqueue(player.availableFish[i]);
                    }
                    if (dirtyFishes.Count > 0)
                    {
                        CheckFishingHutLocations();
                    }

                    foreach (NaturalResourceInfo info in Game.instance.codex.GetNaturalResources())
                    {
                    }

                    foreach (MountainNaturalResourceMine mountainNaturalResourceMine in Game.instance.mountainNaturalResourceMines)
                    {
                        dirtyMountainNaturalResourceMines.Enqueue(mountainNaturalResourceMine);
                    }

                    if (dirtyMountainNaturalResourceMines.Count > 0)
                    {
                        priorityHighJobs.Enqueue(JobType.CheckMountainMineLocations);
                    }

                    // Sets the headquarters production balance to 0.
                    Game.instance.RecordUserCommand(new ChangeBuildingProductionBalanceUserCommand(player.headquarters, 0), player);
                }
                break;
            case 1:
                BuildInitialRoads(player.headquarters.flag.layer);
                break;
            case 2:
                BuildInitialRoads2();
                break;
            case 3:
                ProcessTargetPotentialSheepFarmLocations();
                // While layers remain, the decrement cancels the increment below, so step 3 runs
                // again on the next high-priority tick.
                if (queuedTargetPotentialSheepFarmFloorTileLayers.Count <= 0)
                {
                    break;
                }
                initialProcessCount--;
                break;
            case 4:
                Tree nearestTree = null;
                // The nearest tree is searched within 100 of the HQ entrance. Huts go near that
                // tree, or near the HQ base if no tree is found, and the same call is made twice
                // to try for two huts.
                FloorTileLayerPathfinder.CalculateNearestTree(player, player.headquarters.occupierData.GetMainEntranceLayer(), 100, ref nearestTree);
                TryPlaceBuildingClosestToLayer(BuildingID.Lumberjack_Hut, Age.LEVEL_1, nearestTree != null ? nearestTree.occupierData.mainBaseLayer : player.headquarters.occupierData.mainBaseLayer, 100, ref tempLayer);
                TryPlaceBuildingClosestToLayer(BuildingID.Lumberjack_Hut, Age.LEVEL_1, nearestTree != null ? nearestTree.occupierData.mainBaseLayer : player.headquarters.occupierData.mainBaseLayer, 100, ref tempLayer);
                // A forestry is added only when fewer than 10 grown trees are available, searching
                // within 40.
                if (player.availableGrownTreeCount < 10)
                {
                    TryPlaceBuildingClosestToLayer(BuildingID.Forestry, Age.LEVEL_1, nearestTree != null ? nearestTree.occupierData.mainBaseLayer : player.headquarters.occupierData.mainBaseLayer, 40, ref tempLayer);
                }
                // Makes SAPLING an active item, which guarantees at least one entry before
                // CheckResourceBalance is first queued. That method takes the last element of its
                // list without checking the count.
                AddActiveItem(ItemID.SAPLING);
                break;
            case 5:
                TryPlaceBuildingClosestToLayer(BuildingID.Workshop, Age.LEVEL_1, player.headquarters.occupierData.mainBaseLayer, 100, ref tempLayer);
                break;
            case 6:
                break;
            default:
                initialProcessCount = -10;
                break;
        }

        initialProcessCount++;

        // A positive counter means the opening continues. The -9 from the default case reaches the
        // else branch once, because nothing re-queues RunInitialProcess after that.
        if (initialProcessCount > 0)
        {
            priorityHighJobs.Enqueue(JobType.RunInitialProcess);
        }
        else
        {
            // The HQ is treated as a new military building, so its surroundings are surveyed for
            // expansion and land use. Every job queued below except ProcessNewTerritory
            // re-enqueues itself when it runs; CheckTechResearch does so into the low queue.
            dirtyMilitaryBuildings.Enqueue(player.headquarters);
            newMilitaryBuildings.Enqueue(player.headquarters);

            priorityDefaultJobs.Enqueue(JobType.ProcessNewTerritory);
            priorityDefaultJobs.Enqueue(JobType.CheckResourceBalance);
            priorityDefaultJobs.Enqueue(JobType.CheckMilitary);
            priorityDefaultJobs.Enqueue(JobType.CheckNaturalResources);
            priorityDefaultJobs.Enqueue(JobType.CheckBuildingFlags);
            priorityDefaultJobs.Enqueue(JobType.CheckTechResearch);

            priorityDefaultJobs.Enqueue(JobType.CheckRedundantPaths);
            priorityDefaultJobs.Enqueue(JobType.CheckBuildingItemDistances);
            priorityLowJobs.Enqueue(JobType.CheckRoadLayer);
        }
    }

    /// <summary>
    /// True once the opening has finished and the counter has gone negative.
    /// </summary>
    bool HasFinishedInitialProcesses()
    {
        return initialProcessCount < 0;
    }

    /// <summary>
    /// Empties all three job queues and removes the three scheduled timestamps, so no further jobs
    /// run for this player.
    /// </summary>
    public void OnPlayerDefeated()
    {
        priorityDefaultJobs.Clear();
        priorityHighJobs.Clear();
        priorityLowJobs.Clear();

        Game.instance.RemoveNextPlayerTimestamp(player, PlayerTimestampLookup.Type.AI_PRIORITY_HIGH);
        Game.instance.RemoveNextPlayerTimestamp(player, PlayerTimestampLookup.Type.AI_PRIORITY_UI);
        Game.instance.RemoveNextPlayerTimestamp(player, PlayerTimestampLookup.Type.AI_PRIORITY_LOW);
    }

    /// <summary>
    /// Fills resultAges with the ages at which the player can place this type, highest first. The
    /// list is left empty when no age is possible.
    /// </summary>
    void GetPreferredBuildingAges(BuildingID buildingTypeId, ref List<Age> resultAges)
    {
        resultAges.Clear();
        if (player.CanPlaceBuildingAtAge(buildingTypeId, Age.LEVEL_3))
        {
            resultAges.Add(Age.LEVEL_3);
        }
        if (player.CanPlaceBuildingAtAge(buildingTypeId, Age.LEVEL_2))
        {
            resultAges.Add(Age.LEVEL_2);
        }
        if (player.CanPlaceBuildingAtAge(buildingTypeId, Age.LEVEL_1))
        {
            resultAges.Add(Age.LEVEL_1);
        }
    }

    /// <summary>
    /// Returns the highest placeable age, or Age._NONE when there is none. It fills the shared
    /// tempAges list, so callers must not keep that list across calls.
    /// </summary>
    Age GetPreferredBuildingAge(BuildingID buildingTypeId)
    {
        GetPreferredBuildingAges(buildingTypeId, ref tempAges);
        return tempAges.Count > 0 ? tempAges[0] : Age._NONE;
    }

    /// <summary>
    /// Runs the full rotation and flip search, storing the winning pair in resultTryBuildRotation
    /// and resultTryBuildIsFlipped.
    /// </summary>
    bool CanBuildAt(BuildingID buildingTypeId, Age age, FloorTileLayer flagLayer, bool shouldCheckPath = true)
    {
        return CanBuildAt(buildingTypeId, age, flagLayer, shouldCheckPath, out resultTryBuildRotation, out resultTryBuildIsFlipped);
    }

    /// <summary>
    /// Checks one exact rotation and flip. It does not run the reservation, block, ownership or
    /// border checks that the search overload applies.
    /// </summary>
    bool CanBuildAt(BuildingID buildingTypeId, Age age, FloorTileLayer flagLayer, FloorIntVector2 rotation, bool isFlipped, bool shouldCheckPath = true)
    {
        return Game.instance.IsValidBuildingPosition(player, flagLayer, buildingTypeId, age, rotation, isFlipped, 0, TerritoryOwnershipRequirementType.PlayerOwned, shouldCheckPath, ref tempValidityResult);
    }

    /// <summary>
    /// Full placement search. It first rejects coords reserved for fishing huts or mountain mines,
    /// coords blocked for this type, and flag layers the player does not own. It then tries each
    /// direction from the last entry of GetDirections to the first, unflipped before flipped. The
    /// first pair that passes IsValidBuildingPosition, and the border test unless the type is
    /// Watchtower, wins.
    /// </summary>
    bool CanBuildAt(BuildingID buildingTypeId, Age age, FloorTileLayer flagLayer, bool shouldCheckPath, out FloorIntVector2 resultRotation, out bool resultIsFlipped)
    {
        // The outputs stay ZERO and unflipped when no placement is found.
        resultRotation = FloorIntVector2.ZERO;
        resultIsFlipped = false;

        if (potentialFishingHutCoordsHash.Contains(flagLayer.coord))
        {
            return false;
        }

        if (potentialMountainMineCoordsHash.Contains(flagLayer.coord))
        {
            return false;
        }

        if (blockedBuildingTypeLocationsHashDict.TryGetValue(buildingTypeId, out HashSet<FloorIntVector2> blockedCoords) && blockedCoords.Contains(flagLayer.coord))
        {
            return false;
        }

        if (flagLayer.parentTile.owner != player)
        {
            return false;
        }

        List<FloorIntVector2> directions = FloorIntVector2.GetDirections();
        int a = directions.Count;
        while (a-- > 0)
        {
            FloorIntVector2 rotation = directions[a];
            // The shared result is reset before each check, so its type reflects only this
            // attempt.
            tempValidityResult.Reset();
            if (Game.instance.IsValidBuildingPosition(player, flagLayer, buildingTypeId, age, rotation, false, 0, TerritoryOwnershipRequirementType.PlayerOwned, shouldCheckPath, ref tempValidityResult))
            {
                bool isBuildableAtCurrentAngle = true;
                if (!excludeBorderDistanceLimitCheckHash.Contains(buildingTypeId) && !Game.instance.IsValidBuildingPositionInRelationToBorder(player, flagLayer, buildingTypeId, age, rotation, false))
                {
                    isBuildableAtCurrentAngle = false;
                }

                if (isBuildableAtCurrentAngle)
                {
                    resultRotation = directions[a];
                    resultIsFlipped = false;
                    return true;
                }
            }

            tempValidityResult.Reset();
            if (Game.instance.IsValidBuildingPosition(player, flagLayer, buildingTypeId, age, rotation, true, 0, TerritoryOwnershipRequirementType.PlayerOwned, shouldCheckPath, ref tempValidityResult))
            {
                bool isBuildableAtCurrentAngle = true;
                if (!excludeBorderDistanceLimitCheckHash.Contains(buildingTypeId) && !Game.instance.IsValidBuildingPositionInRelationToBorder(player, flagLayer, buildingTypeId, age, rotation, true))
                {
                    isBuildableAtCurrentAngle = false;
                }

                if (isBuildableAtCurrentAngle)
                {
                    resultRotation = directions[a];
                    resultIsFlipped = true;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the live set itself, not a copy, so anything a caller changes also changes the AI's
    /// own reservations.
    /// </summary>
    public HashSet<FloorIntVector2> GetReservedCoords()
    {
        return allReservedCoordsHash;
    }

    public HashSet<FloorIntVector2> GetReservedCoords(BuildingID buildingTypeId)
    {
        return reservedBuildingTypeIdHash.Contains(buildingTypeId) ? null : allReservedCoordsHash;
    }

    /// <summary>
    /// Passing ZERO as the rotation tells the full TryBuildAt to search all rotations instead of
    /// using a fixed one.
    /// </summary>
    bool TryBuildAt(BuildingID buildingTypeId, FloorIntVector2 flagCoord)
    {
        return TryBuildAt(buildingTypeId, flagCoord, FloorIntVector2.ZERO, false);
    }

    /// <summary>
    /// Uses the highest placeable age. When the type is not available at any age, the shared
    /// validity result is set to Not_Available_In_Any_Age so callers that inspect it see why the
    /// attempt failed.
    /// </summary>
    bool TryBuildAt(BuildingID buildingTypeId, FloorIntVector2 flagCoord, FloorIntVector2 fixedBuildRotation, bool fixedIsFlipped)
    {
        GetPreferredBuildingAges(buildingTypeId, ref tempAges);
        if (tempAges.Count == 0)
        {
            tempValidityResult.Reset();
            tempValidityResult.type = ValidityResultType.Not_Available_In_Any_Age;
            return false;
        }

        return TryBuildAt(buildingTypeId, tempAges[0], flagCoord, fixedBuildRotation, fixedIsFlipped);
    }

    bool TryBuildAt(BuildingID buildingTypeId, Age age, FloorIntVector2 flagCoord, FloorIntVector2 fixedBuildRotation, bool fixedIsFlipped)
    {
        return TryBuildAt(buildingTypeId, age, Game.instance.floorData.GetLandLayer(flagCoord), fixedBuildRotation, fixedIsFlipped);
    }

    public bool TryBuildAt(BuildingID buildingTypeId, Age age, FloorTileLayer flagLayer)
    {
        return TryBuildAt(buildingTypeId, age, flagLayer, FloorIntVector2.ZERO, false);
    }

    public bool TryBuildAt(BuildingID buildingTypeId, Age age, BuildingPlacementSpec buildingPlacementSpec)
    {
        return TryBuildAt(buildingTypeId, age, buildingPlacementSpec.mainCoord, buildingPlacementSpec.rotation, buildingPlacementSpec.isFlipped);
    }

    /// <summary>
    /// Central placement method. A null layer fails at once, and so does a layer whose flag already
    /// serves two buildings. A ZERO rotation runs the CanBuildAt search with its reservation
    /// checks. Any other rotation is validated exactly as given and skips those checks, which is
    /// how the stored fishing hut, shaft mine and sheep farm specs can be built on coords held back
    /// for them.
    /// </summary>
    public bool TryBuildAt(BuildingID buildingTypeId, Age age, FloorTileLayer flagLayer, FloorIntVector2 fixedBuildRotation, bool fixedIsFlipped)
    {
        if (flagLayer == null)
        {
            return false;
        }

        // A flag shared by two buildings has no room for a third.
        if (flagLayer.flag != null && flagLayer.flag.ownerBuildings.Count == 2)
        {
            return false;
        }

        // ZERO doubles as the signal for "no fixed rotation": the search overload picks one.
        if (fixedBuildRotation == FloorIntVector2.ZERO)
        {
            if (CanBuildAt(buildingTypeId, age, flagLayer, true, out resultTryBuildRotation, out resultTryBuildIsFlipped))
            {
                DoPlaceBuilding(buildingTypeId, age, flagLayer, resultTryBuildRotation, resultTryBuildIsFlipped);
                return true;
            }
        }
        else
        {
            if (Game.instance.IsValidBuildingPosition(player, flagLayer, buildingTypeId, age, fixedBuildRotation, fixedIsFlipped, 0, TerritoryOwnershipRequirementType.PlayerOwned, true, ref tempValidityResult))
            {
                DoPlaceBuilding(buildingTypeId, age, flagLayer, fixedBuildRotation, fixedIsFlipped);
                return true;
            }
        }

        return false;
    }

    void DoPlaceBuilding(BuildingID buildingTypeId, Age age, FloorTileLayer flagLayer, FloorIntVector2 rotation, bool isFlipped)
    {
        // The building is requested as under construction and must lie within player-owned
        // territory.
        CreateBuildingUserCommand userCommand = new CreateBuildingUserCommand(buildingTypeId, age, rotation.ToRotationInt(), isFlipped, 0, flagLayer, TerritoryOwnershipRequirementType.PlayerOwned, Building.State.UNDER_CONSTRUCTION, false);
        Game.instance.RecordUserCommand(userCommand, player);

        // A building with no flag after creation gets a footpath to the nearest road.
        // lastCreatedBuilding is only updated when the command produced a building.
        if (userCommand.createdBuilding != null)
        {
            lastCreatedBuilding = userCommand.createdBuilding;
            if (lastCreatedBuilding.flag == null)
            {
                this.BuildPathToNearestLandRoute(lastCreatedBuilding, flagLayer);
            }
        }
        else
        {
            Log("BUILD", "cmd failed to create building");
        }
    }

    /// <summary>
    /// Registers a newly available resource group so surface mines can later be recorded against
    /// it. Mountain mine notifications are ignored here.
    /// </summary>
    public void OnNotification(Notification2 notification)
    {
        switch (notification.type)
        {
            case Notification2.Type.NATURAL_RESOURCE_GROUP_AVAILABLE:
                {
                    Notification2NaturalResourceGroupAvailable notification2 = notification as Notification2NaturalResourceGroupAvailable;
                    if (!naturalResourceGroupBuildingUIdsDict.ContainsKey(notification2.groupId))
                    {
                        naturalResourceGroupBuildingUIdsDict.Add(notification2.groupId, new HashSet<int>());
                    }
                }

                break;
            case Notification2.Type.MOUNTAIN_NATURAL_RESOURCE_MINE_AVAILABLE:
                break;
        }
    }

    /// <summary>
    /// Recording stone production makes PLANKS an active balance item.
    /// </summary>
    public void OnItemProductionRecorded(ItemID itemTypeId)
    {
        switch (itemTypeId)
        {
            case ItemID.STONE:
                AddActiveItem(ItemID.PLANKS);
                break;
        }
    }

    /// <summary>
    /// Adds a balance-check entry the first time an item is seen, and ignores banned items.
    /// ENERGY_L2 and ENERGY_L3 also activate ALCOHOL and FOOD_LUXURY on every call; the category
    /// guard set keeps those entries unique.
    /// </summary>
    void AddActiveItem(ItemID itemTypeId)
    {
        if (bannedActiveItemTypeIds.Contains(itemTypeId))
        {
            return;
        }

        bool willAdd = addedConsumptionBalanceCheckItemTypeIds.Add(itemTypeId);

        if (willAdd)
        {
            Log("ACT_ITEM", itemTypeId + " added");
            AIItemBalanceCheckWeighting itemBalanceCheckWeighting = new AIItemBalanceCheckWeighting();
            itemBalanceCheckWeighting.itemTypeId = itemTypeId;
            activeItemBalanceCheckWeightings.Add(itemBalanceCheckWeighting);
        }

        switch (itemTypeId)
        {
            case ItemID.ENERGY_L2:
                AddActiveItemCategory(Item.Category.ALCOHOL);
                break;
            case ItemID.ENERGY_L3:
                AddActiveItemCategory(Item.Category.FOOD_LUXURY);
                break;
        }
    }

    void AddActiveItemCategory(Item.Category itemCategory)
    {
        bool willAdd = addedConsumptionBalanceCheckItemCategories.Add(itemCategory);

        if (willAdd)
        {
            Log("ACT_ITEM", itemCategory + " added");
            AIItemBalanceCheckWeighting itemBalanceCheckWeighting = new AIItemBalanceCheckWeighting();
            itemBalanceCheckWeighting.itemCategory = itemCategory;
            activeItemBalanceCheckWeightings.Add(itemBalanceCheckWeighting);
        }
    }

    /// <summary>
    /// Handles one item or category per run, round robin: the last entry is removed, judged, and
    /// reinserted at index 0. For example, with [A, B, C] this run handles C and leaves [C, A, B],
    /// so the next run handles B. The list must hold at least one entry. Each branch compares
    /// prospective production with prospective consumption over the last day, then builds, upgrades
    /// or does nothing.
    /// </summary>
    void CheckResourceBalance()
    {
        // Poll the activeItemBalanceCheckWeightings for the surplus assessment of each
        //
        int i;
        AIItemBalanceCheckWeighting itemBalanceCheckWeighting = activeItemBalanceCheckWeightings[activeItemBalanceCheckWeightings.Count - 1];
        activeItemBalanceCheckWeightings.RemoveAt(activeItemBalanceCheckWeightings.Count - 1);

        if (itemBalanceCheckWeighting.itemTypeId != ItemID._NONE)
        {
            float globalConsumptionScore;
            float globalProspectiveConsumptionScore;
            player.CalculateGlobalItemConsumptionScores(itemBalanceCheckWeighting.itemTypeId, out globalConsumptionScore, out globalProspectiveConsumptionScore, ItemStatsMode.LAST_DAY);

            float globalProductionScore;
            float globalProspectiveProductionScore;
            player.CalculateGlobalItemProductionScores(itemBalanceCheckWeighting.itemTypeId, out globalProductionScore, out globalProspectiveProductionScore, ItemStatsMode.LAST_DAY);

            // score is the prospective surplus and sufficiencyFactor the ratio. For example,
            // production 6 against consumption 4 gives a score of 2 and a factor of 1.5. When
            // consumption is zero, float division gives infinity (or NaN when both are zero), and
            // every "factor below threshold" test is then false.
            float score = globalProspectiveProductionScore - globalProspectiveConsumptionScore;
            float sufficiencyFactor = globalProspectiveProductionScore / globalProspectiveConsumptionScore;

            Log("ITEM_SUR", string.Format("{0}-surp,{1},fact:{2},stored:{3}", itemBalanceCheckWeighting.itemTypeId.ToName(), score.ToString("0.00"), sufficiencyFactor.ToString("0.00"), player.itemQuantityDict[itemBalanceCheckWeighting.itemTypeId]));

            {
                float productivityRating;
                int residencesCount;

                switch (itemBalanceCheckWeighting.itemTypeId)
                {
                    case ItemID.ENERGY_L1:
                        // ENERGY_L1 counts as short when the factor is below 1.3 and fewer than 12
                        // are stored.
                        if (sufficiencyFactor < 1.3f && player.itemQuantityDict[itemBalanceCheckWeighting.itemTypeId] < 12)
                        {
                            residencesCount = player.buildingCountDict[BuildingID.Residence];
                            productivityRating = 0;
                            player.CalculateGlobalProductivityRatingForBuildingType(BuildingID.Residence, Age.LEVEL_1, ItemStatsMode.LAST_DAY, out productivityRating);
                            Log("PROD", string.Format("{0}:{1}", itemBalanceCheckWeighting.itemTypeId.ToString(), productivityRating));
                            // A level-1 residence is tried when there are fewer than 3 residences
                            // or the existing ones are more than 0.7 productive, and fewer than 2
                            // are under construction. Success ends this item's handling.
                            if ((residencesCount < 3 || productivityRating > 0.7f) && player.buildingsConstructionDict[BuildingID.Residence].Count < 2 && TryBuildResidence(Age.LEVEL_1, ref tempLayer))
                            {
                                break;
                            }

                            // With more than four level-2 residences, one level-1 lumberjack hut
                            // is upgraded when no hut upgrade is running. If no hut is upgraded,
                            // one level-1 surface mine is upgraded when no mine upgrade is
                            // running.
                            if (player.ageBuildingCountDict[Age.LEVEL_2][BuildingID.Residence] > 4)
                            {
                                if (player.buildingsUpgradeDict[BuildingID.Lumberjack_Hut].Count == 0)
                                {
                                    bool hasUpgradedLumberjackHut = false;
                                    foreach (Building level1Lumberjack in player.ageBuildingsDict[Age.LEVEL_1][BuildingID.Lumberjack_Hut])
                                    {
                                        if (level1Lumberjack.CanUpgrade())
                                        {
                                            Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(level1Lumberjack, true), player);
                                            hasUpgradedLumberjackHut = true;
                                            break;
                                        }
                                    }

                                    if (hasUpgradedLumberjackHut)
                                    {
                                        break;
                                    }
                                }

                                if (player.buildingsUpgradeDict[BuildingID.Surface_Mine].Count == 0)
                                {
                                    foreach (Building level1SurfaceMine in player.ageBuildingsDict[Age.LEVEL_1][BuildingID.Surface_Mine])
                                    {
                                        if (level1SurfaceMine.CanUpgrade())
                                        {
                                            Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(level1SurfaceMine, true), player);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case ItemID.ENERGY_L2:
                        // ENERGY_L2 counts as short when the factor is below 1.2 and fewer than 12
                        // are stored.
                        if (sufficiencyFactor < 1.2f && player.itemQuantityDict[itemBalanceCheckWeighting.itemTypeId] < 12)
                        {
                            productivityRating = 0;
                            player.CalculateGlobalProductivityRatingForBuildingType(BuildingID.Residence, Age.LEVEL_2, ItemStatsMode.LAST_DAY, out productivityRating);

                            List<Building> residences = player.buildingsDict[BuildingID.Residence];
                            int level1ResidencesCount = 0;
                            int level2ResidencesCount = 0;
                            int level2ResidencesUpgradingCount = 0;
                            // Counts level-1 and level-2 residences.
                            // level2ResidencesUpgradingCount counts the level-1 residences that
                            // are currently upgrading.
                            i = residences.Count;
                            while (i-- > 0)
                            {
                                if (residences[i].age == Age.LEVEL_1)
                                {
                                    level1ResidencesCount++;
                                    if (residences[i].IsUpgrading())
                                    {
                                        level2ResidencesUpgradingCount++;
                                    }
                                }
                                else if (residences[i].age == Age.LEVEL_2)
                                {
                                    level2ResidencesCount++;
                                }
                            }

                            Log("PROD", string.Format("{0}:{1}", itemBalanceCheckWeighting.itemTypeId.ToString(), productivityRating));

                            // Stops when there are at least two level-2 residences and they are
                            // below 0.7 productivity, or when two upgrades are already running.
                            if ((level2ResidencesCount >= 2 && productivityRating < 0.7f) || level2ResidencesUpgradingCount >= 2)
                            {
                                break;
                            }

                            // When level-1 residences exist, the one nearest a cider press is
                            // upgraded first, found by a route search of up to 500 from the press
                            // flag. Otherwise the last upgradeable level-1 residence in the list
                            // is upgraded. With no level-1 residences at all, a new level-2
                            // residence is tried.
                            if (level1ResidencesCount > 0)
                            {
                                bool hasUpgradedNearCiderPress = false;
                                List<Building> allBuildingWorkshops = player.buildingsDict[BuildingID.Cider_Press];
                                i = allBuildingWorkshops.Count;
                                while (i-- > 0)
                                {
                                    Building workshop = allBuildingWorkshops[i];
                                    Building potentialUpgradeableBuilding = null;
                                    if (workshop.flag != null && RoutePathfinder.FindUpgradeableBuildingClosestTo(BuildingID.Residence, Age.LEVEL_1, workshop.flag, 500, ref potentialUpgradeableBuilding))
                                    {
                                        Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(potentialUpgradeableBuilding, true), player);
                                        hasUpgradedNearCiderPress = true;
                                        break;
                                    }
                                }

                                if (hasUpgradedNearCiderPress)
                                {
                                    break;
                                }

                                i = residences.Count;
                                while (i-- > 0)
                                {
                                    Building residence = residences[i];
                                    if (residence.age == Age.LEVEL_1 && residence.CanUpgrade())
                                    {
                                        Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(residence, true), player);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                if (TryBuildResidence(Age.LEVEL_2, ref tempLayer))
                                {
                                    break;
                                }
                            }
                        }
                        break;
                    case ItemID.PLANKS:
                        // Planks: a sawmill is built when none exists, or when supply is below
                        // consumption and fewer than 10 are stored. At most 3 sawmills are
                        // allowed, with only one under construction at a time, each within 10 of a
                        // lumberjack hut.
                        if (player.buildingCountDict[BuildingID.Sawmill] == 0 || (sufficiencyFactor < 1 && player.itemQuantityDict[itemBalanceCheckWeighting.itemTypeId] < 10))
                        {
                            int maxSawmills = 3;
                            if (player.buildingCountDict[BuildingID.Sawmill] >= maxSawmills || player.buildingsConstructionDict[BuildingID.Sawmill].Count > 0)
                            {
                                break;
                            }

                            int searchRange = 10;
                            foreach (Building lumberjackHut in player.buildingsDict[BuildingID.Lumberjack_Hut])
                            {
                                if (TryBuildBuildingClosestToLayer(BuildingID.Sawmill, Age.LEVEL_1, lumberjackHut.occupierData.mainBaseLayer, searchRange))
                                {
                                    Log("SAWMILL", "Build Sawmill nearest: " + lumberjackHut);
                                    break;
                                }
                            }
                        }
                        break;
                    case ItemID.APPLES:
                        // Apples: when the factor is below 0.9 and fewer than 12 are stored, one
                        // orchard is built at a time. It goes within 10 of a cider press first,
                        // then within 8 of one of the five most recently listed buildings.
                        if (sufficiencyFactor < 0.9f && player.itemQuantityDict[itemBalanceCheckWeighting.itemTypeId] < 12)
                        {
                            if (player.buildingsConstructionDict[BuildingID.Orchard].Count > 0)
                            {
                                break;
                            }

                            bool hasBuiltNearCiderPress = false;
                            i = player.buildingsDict[BuildingID.Cider_Press].Count;
                            while (i-- > 0)
                            {
                                if (TryBuildBuildingClosestToLayer(BuildingID.Orchard, player.buildingsDict[BuildingID.Cider_Press][i].occupierData.mainBaseLayer, 10))
                                {
                                    hasBuiltNearCiderPress = true;
                                    break;
                                }
                            }

                            if (hasBuiltNearCiderPress)
                            {
                                break;
                            }

                            List<Building> allBuildings = player.buildings;
                            i = allBuildings.Count;
                            // endI limits the scan to the last five entries. With 12 buildings the
                            // scan covers indices 11 down to 7; with 3 buildings it covers all of
                            // them.
                            int endI = i - 5;
                            if (endI < 0)
                            {
                                endI = 0;
                            }

                            while (i-- > endI)
                            {
                                if (TryBuildBuildingClosestToLayer(BuildingID.Orchard, allBuildings[i].occupierData.mainBaseLayer, 8))
                                {
                                    break;
                                }
                            }
                        }
                        break;
                    case ItemID.BRICKS:
                        // Bricks act on a negative surplus, one brickyard at a time. It is built
                        // within 15 of a shaft mine on clay, otherwise near the last building in
                        // player.buildings.
                        if (score < 0 && player.buildingsConstructionDict[BuildingID.Brickyard].Count == 0)
                        {
                            bool hasBuiltNearClayMine = false;
                            i = player.buildingsDict[BuildingID.Shaft_Mine].Count;
                            while (i-- > 0)
                            {
                                // The cast expects every shaft mine to carry
                                // BuildingProductionMountainMineData.
                                if ((player.buildingsDict[BuildingID.Shaft_Mine][i].productionData as BuildingProductionMountainMineData).targetNaturalResourceTypeId == NaturalResourceID.CLAY && TryBuildBuildingClosestToLayer(BuildingID.Brickyard, player.buildingsDict[BuildingID.Shaft_Mine][i].occupierData.mainBaseLayer, 15))
                                {
                                    hasBuiltNearClayMine = true;
                                    break;
                                }
                            }

                            if (hasBuiltNearClayMine)
                            {
                                break;
                            }

                            TryBuildBuildingClosestToLayer(BuildingID.Brickyard, player.buildings[player.buildings.Count - 1].occupierData.mainBaseLayer, 15);
                        }
                        break;
                    case ItemID.GLASS:
                        // Glass follows the same pattern as bricks, with quartz mines and a
                        // glassworks.
                        if (score < 0 && player.buildingsConstructionDict[BuildingID.Glassworks].Count == 0)
                        {
                            bool hasBuiltNearQuartzMine = false;
                            i = player.buildingsDict[BuildingID.Shaft_Mine].Count;
                            while (i-- > 0)
                            {
                                if ((player.buildingsDict[BuildingID.Shaft_Mine][i].productionData as BuildingProductionMountainMineData).targetNaturalResourceTypeId == NaturalResourceID.QUARTZ && TryBuildBuildingClosestToLayer(BuildingID.Glassworks, player.buildingsDict[BuildingID.Shaft_Mine][i].occupierData.mainBaseLayer, 15))
                                {
                                    hasBuiltNearQuartzMine = true;
                                    break;
                                }
                            }

                            if (hasBuiltNearQuartzMine)
                            {
                                break;
                            }

                            TryBuildBuildingClosestToLayer(BuildingID.Glassworks, player.buildings[player.buildings.Count - 1].occupierData.mainBaseLayer, 15);
                        }
                        break;
                    case ItemID.LOGS:
                        // Logs count as short when the surplus is negative and fewer than 12 are
                        // stored.
                        if (score < 0 && player.itemQuantityDict[itemBalanceCheckWeighting.itemTypeId] < 12)
                        {
                            int baseMaximumLumberjackHuts = 7;
                            if (player.buildingCountDict[BuildingID.Fletcher] > 0)
                            {
                                baseMaximumLumberjackHuts = 10;
                            }
                            // The hut cap is 2 plus half the watchtowers, rounded down, then
                            // capped at 7, or at 10 once a fletcher exists. For example, 6 towers
                            // give 5, and 20 towers give 12, which is capped to 7.
                            int maximumLumberjackHuts = 2 + Mathf.FloorToInt(player.buildingCountDict[BuildingID.Watchtower] / 2f);
                            if (maximumLumberjackHuts > baseMaximumLumberjackHuts)
                            {
                                maximumLumberjackHuts = baseMaximumLumberjackHuts;
                            }
                            if (player.buildingCountDict[BuildingID.Lumberjack_Hut] >= maximumLumberjackHuts || player.buildingsConstructionDict[BuildingID.Lumberjack_Hut].Count > 0)
                            {
                                break;
                            }

                            // Targets found by ProcessNewTerritory are tried first, within 8 each;
                            // a target that gets a hut is removed from the list.
                            if (targetLumberjackFloorTileLayers.Count > 0)
                            {
                                bool hasBuiltAtTarget = false;
                                i = targetLumberjackFloorTileLayers.Count;
                                while (i-- > 0)
                                {
                                    if (TryBuildBuildingClosestToLayer(BuildingID.Lumberjack_Hut, targetLumberjackFloorTileLayers[i].layer, 8))
                                    {
                                        targetLumberjackFloorTileLayers.RemoveAt(i);
                                        hasBuiltAtTarget = true;
                                        break;
                                    }
                                }

                                if (hasBuiltAtTarget)
                                {
                                    break;
                                }
                            }

                            int searchRange = 15;

                            bool hasBuiltNearForestry = false;
                            List<Building> allBuildingForestries = player.buildingsDict[BuildingID.Forestry];
                            i = allBuildingForestries.Count;
                            while (i-- > 0)
                            {
                                Building forestry = allBuildingForestries[i];
                                // Huts go within 15 of the forestry's last planted coord. When
                                // that coord is ZERO, the forestry's base coord is used instead.
                                FloorIntVector2 targetCoord = (forestry.productionData as BuildingProductionForestryData).lastPlantedCoord;
                                if (targetCoord == FloorIntVector2.ZERO)
                                {
                                    targetCoord = forestry.occupierData.mainBaseLayer.coord;
                                }
                                if (TryBuildBuildingClosestToLayer(BuildingID.Lumberjack_Hut, targetCoord, searchRange))
                                {
                                    hasBuiltNearForestry = true;
                                    break;
                                }
                            }

                            if (hasBuiltNearForestry)
                            {
                                break;
                            }

                            // The last fallback places a hut within 15 of the HQ.
                            if (TryBuildBuildingClosestToLayer(BuildingID.Lumberjack_Hut, player.headquarters.occupierData.mainBaseLayer.coord, searchRange))
                            {
                                break;
                            }
                        }
                        break;
                    case ItemID.SAPLING:
                        Log("FORESTRY", "player.availableTreeCount:" + player.availableTreeCount + ", maximumSurplusFactor:" + sufficiencyFactor);
                        // Saplings: act when fewer than 30 trees remain, when no forestry exists,
                        // or when supply is under half of consumption.
                        if (player.availableTreeCount < 30 || player.buildingCountDict[BuildingID.Forestry] == 0 || sufficiencyFactor < 0.5f)
                        {
                            // The forestry cap is half the lumberjack huts, at most 3. Five huts
                            // allow 2, while one hut allows 0, so this branch builds no forestry
                            // until two huts exist. Integer division already rounds down before
                            // FloorToInt.
                            int maximumForestries = Mathf.FloorToInt(player.buildingCountDict[BuildingID.Lumberjack_Hut] / 2);
                            if (maximumForestries > 3)
                            {
                                maximumForestries = 3;
                            }

                            if (player.buildingCountDict[BuildingID.Forestry] >= maximumForestries || player.buildingsConstructionDict[BuildingID.Forestry].Count > 0)
                            {
                                break;
                            }

                            int searchRange = 20;

                            List<Building> allBuildingLumberjackHuts = player.buildingsDict[BuildingID.Lumberjack_Hut];
                            i = allBuildingLumberjackHuts.Count;
                            while (i-- > 0)
                            {
                                Building lumberjackHut = allBuildingLumberjackHuts[i];
                                if (TryBuildBuildingClosestToLayer(BuildingID.Forestry, Age.LEVEL_1, lumberjackHut.occupierData.GetMainEntranceLayer(), searchRange))
                                {
                                    break;
                                }
                            }
                        }
                        break;
                    case ItemID.WATER:
                        // Water: a well is built within 10 of a residence, trying residences from
                        // the last one.
                        if (sufficiencyFactor < 1 && player.itemQuantityDict[itemBalanceCheckWeighting.itemTypeId] < 10)
                        {
                            i = player.residences.Count;
                            while (i-- > 0)
                            {
                                Building residence = player.residences[i];
                                if (TryBuildBuildingClosestToLayer(BuildingID.Well, Age.LEVEL_1, residence.occupierData.mainBaseLayer, 10))
                                {
                                    break;
                                }
                            }
                        }
                        break;
                    case ItemID.ARROWS:
                        {
                            Log("ARROWS", "CHECK");
                            // Arrows are only considered once the player meets the fletcher's
                            // building requirements.
                            if (!Requirement.CheckRequirements(player, BuildingID.Fletcher.ToInfo().requirements))
                            {
                                break;
                            }
                            Log("ARROWS", "---YES REQ");

                            // Acts when no fletcher exists or supply is short, and fewer than 10
                            // are stored. The fletcher count is capped at 4, with only one under
                            // construction at a time.
                            if ((player.buildingsDict[BuildingID.Fletcher].Count == 0 || sufficiencyFactor < 1) && player.itemQuantityDict[itemBalanceCheckWeighting.itemTypeId] < 10)
                            {
                                int maxFletcherCount = 0;

                                switch (scenarioDifficulty)
                                {
                                    case ScenarioDifficulty.HARD:
                                        maxFletcherCount = 4;
                                        break;
                                    case ScenarioDifficulty.NORMAL:
                                        maxFletcherCount = 2;
                                        break;
                                    case ScenarioDifficulty.CASUAL:
                                        maxFletcherCount = 1;
                                        break;
                                }

                                maxFletcherCount = 4;

                                Log("ARROWS", "---fletcher limit:" + maxFletcherCount);
                                if (player.buildingsConstructionDict[BuildingID.Fletcher].Count > 0 || player.buildingCountDict[BuildingID.Fletcher] >= maxFletcherCount)
                                {
                                    break;
                                }

                                // Up to five lumberjack huts are tried, newest first. Then up to
                                // five level-2 watchtowers that have buildings in range are tried;
                                // towers with nothing in range are passed over without using an
                                // attempt.
                                int attemptLimit = 5;

                                bool hasBuiltNearLumberjackHut = false;
                                List<Building> lumberjackHuts = player.buildingsDict[BuildingID.Lumberjack_Hut];
                                i = lumberjackHuts.Count;
                                Log("ARROWS", "--lumberjacks count: " + i);
                                while (i-- > 0 && attemptLimit > 0)
                                {
                                    if (TryBuildBuildingClosestToLayer(BuildingID.Fletcher, lumberjackHuts[i].occupierData.GetMainEntranceLayer(), 15))
                                    {
                                        Log("ARROWS", "YES! fletcher at " + lumberjackHuts[i].occupierData.mainBaseLayer);
                                        hasBuiltNearLumberjackHut = true;
                                        break;
                                    }
                                    else
                                    {
                                        Log("ARROWS", "failed fletcher at " + lumberjackHuts[i].occupierData.mainBaseLayer);
                                    }
                                    attemptLimit--;
                                }

                                if (hasBuiltNearLumberjackHut)
                                {
                                    break;
                                }

                                attemptLimit = 5;

                                List<Building> watchTowers = player.ageBuildingsDict[Age.LEVEL_2][BuildingID.Watchtower];
                                i = watchTowers.Count;
                                Log("ARROWS", "--watchtower count: " + i);
                                while (i-- > 0 && attemptLimit > 0)
                                {
                                    if (watchTowers[i].militaryData.allBuildingsInRange.Count > 0)
                                    {
                                        if (TryBuildBuildingClosestToLayer(BuildingID.Fletcher, watchTowers[i].occupierData.GetMainEntranceLayer(), 15))
                                        {
                                            Log("ARROWS", "YES! fletcher at " + watchTowers[i].occupierData.GetMainEntranceLayer());
                                            break;
                                        }
                                        else
                                        {
                                            Log("ARROWS", "failed fletcher at " + watchTowers[i].occupierData.GetMainEntranceLayer());
                                        }
                                        attemptLimit--;
                                    }
                                }
                            }
                        }
                        break;
                    case ItemID.IRON:
                        if (sufficiencyFactor < 1 && player.itemQuantityDict[itemBalanceCheckWeighting.itemTypeId] < 10)
                        {
                            // Iron: a blast furnace is built within 15 of the second-newest
                            // watchtower, which needs at least two towers.
                            if (player.buildingsDict[BuildingID.Watchtower].Count >= 2 && TryBuildBuildingClosestToLayer(BuildingID.Blast_Furnace, player.buildingsDict[BuildingID.Watchtower][player.buildingsDict[BuildingID.Watchtower].Count - 2].occupierData.GetMainEntranceLayer(), 15))
                            {
                            }
                        }
                        break;
                    case ItemID.TOOLS:
                        // Tools: only while no blacksmith exists. It goes near the newest sawmill
                        // if there is one, otherwise near the newest watchtower.
                        if (sufficiencyFactor < 1 && player.itemQuantityDict[itemBalanceCheckWeighting.itemTypeId] < 10 && player.buildingCountDict[BuildingID.Blacksmith] == 0)
                        {
                            if ((player.buildingCountDict[BuildingID.Sawmill] > 0 && TryBuildBuildingClosestToLayer(BuildingID.Blacksmith, player.buildingsDict[BuildingID.Sawmill][player.buildingsDict[BuildingID.Sawmill].Count - 1].occupierData.GetMainEntranceLayer(), 15))
                                || TryBuildBuildingClosestToLayer(BuildingID.Blacksmith, player.buildingsDict[BuildingID.Watchtower][player.buildingsDict[BuildingID.Watchtower].Count - 1].occupierData.GetMainEntranceLayer(), 15))
                            {
                            }
                        }
                        break;
                }
            }
        }
        else if (itemBalanceCheckWeighting.itemCategory != Item.Category._NONE)
        {
            float globalConsumptionScore;
            float globalProspectiveConsumptionScore;
            // Categories use the same score and factor as items, computed from the category-wide
            // production and consumption figures.
            player.CalculateGlobalItemCategoryConsumptionScores(itemBalanceCheckWeighting.itemCategory, out globalConsumptionScore, out globalProspectiveConsumptionScore, ItemStatsMode.LAST_DAY);

            float globalProductionScore;
            float globalProspectiveProductionScore;
            player.CalculateGlobalItemCategoryProductionScores(itemBalanceCheckWeighting.itemCategory, out globalProductionScore, out globalProspectiveProductionScore, ItemStatsMode.LAST_DAY);

            float score = globalProspectiveProductionScore - globalProspectiveConsumptionScore;
            float sufficiencyFactor = globalProspectiveProductionScore / globalProspectiveConsumptionScore;
            Log("ITEM_SUR", string.Format("{0}-surp:{1},factor:{2},stored:{3}", itemBalanceCheckWeighting.itemCategory.ToName(), score.ToString("0.00"), sufficiencyFactor.ToString("0.00"), player.itemCategoryQuantityDict[itemBalanceCheckWeighting.itemCategory]));

            switch (itemBalanceCheckWeighting.itemCategory)
            {
                case Item.Category.CLOTHING:
                    break;
                case Item.Category.FOOD_SIMPLE:
                    // Simple food counts as short below a factor of 0.9 with fewer than 10 stored.
                    // Nothing is built while a fishing hut or sheep farm is under construction.
                    if (sufficiencyFactor < 0.9f && player.itemCategoryQuantityDict[itemBalanceCheckWeighting.itemCategory] < 10)
                    {
                        if (player.buildingsConstructionDict[BuildingID.Fishing_Hut].Count == 0 && player.buildingsConstructionDict[BuildingID.Sheep_Farm].Count == 0)
                        {
                            Log("RES BAL", "WE NEED FOOD!!!! - potentialFishingHutLayers:" + potentialFishingHutBuildingSpecs.Count);

                            bool hasAttemptedToBuildHut = false;
                            bool hasBuiltHut = false;
                            // Up to 20 stored specs are dequeued and tried. A failure because the
                            // tile is occupied or outside territory may clear later, so that spec
                            // is re-queued; any other failure drops it for good. The result type
                            // checked here is whatever the TryBuildAt call just made left behind.
                            i = Mathf.Min(potentialFishingHutBuildingSpecs.Count, 20);
                            while (i-- > 0)
                            {
                                hasAttemptedToBuildHut = true;

                                BuildingPlacementSpec buildingPlacementSpec = potentialFishingHutBuildingSpecs.Dequeue();
                                if (TryBuildAt(BuildingID.Fishing_Hut, buildingPlacementSpec.mainCoord, buildingPlacementSpec.rotation, buildingPlacementSpec.isFlipped))
                                {
                                    OnPotentialFishingHutBuildingSpecsUpdated();
                                    hasBuiltHut = true;
                                    break;
                                }
                                else
                                {
                                    if (tempValidityResult.type == ValidityResultType.Tile_Occupied || tempValidityResult.type == ValidityResultType.Outside_Territory)
                                    {
                                        potentialFishingHutBuildingSpecs.Enqueue(buildingPlacementSpec);
                                    }
                                }
                            }

                            if (hasBuiltHut)
                            {
                                break;
                            }

                            if (hasAttemptedToBuildHut)
                            {
                                OnPotentialFishingHutBuildingSpecsUpdated();
                            }

                            // If no hut was built, a sheep farm is tried while neither a sheep
                            // farm nor a cow farm is under construction. The list holds only
                            // Sheep_Farm, so the loop runs once.
                            tempValidBuildings.Clear();
                            tempValidBuildings.Add(BuildingID.Sheep_Farm);
                            int a = tempValidBuildings.Count;
                            while (a-- > 0)
                            {
                                BuildingID buildingTypeId = tempValidBuildings[a];
                                switch (buildingTypeId)
                                {
                                    case BuildingID.Cow_Farm:
                                        break;
                                    case BuildingID.Sheep_Farm:
                                        if (player.buildingsConstructionDict[BuildingID.Sheep_Farm].Count == 0 && player.buildingsConstructionDict[BuildingID.Cow_Farm].Count == 0 && TryBuildSheepFarm())
                                        {
                                            break;
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    break;
                case Item.Category.ALCOHOL:
                    // Alcohol: one cider press at a time, tried near level-2 residences, then
                    // level-1 residences, then the five most recent buildings.
                    if (sufficiencyFactor < 0.9f && player.itemCategoryQuantityDict[itemBalanceCheckWeighting.itemCategory] < 10)
                    {
                        if (player.buildingsConstructionDict[BuildingID.Cider_Press].Count > 0)
                        {
                            break;
                        }

                        // Build Cider_Press near a Level2 Residence
                        bool hasBuiltNearLevel2Residence = false;
                        i = player.ageBuildingsDict[Age.LEVEL_2][BuildingID.Residence].Count;
                        while (i-- > 0)
                        {
                            if (TryBuildBuildingClosestToLayer(BuildingID.Cider_Press, player.ageBuildingsDict[Age.LEVEL_2][BuildingID.Residence][i].occupierData.GetMainEntranceLayer(), 15))
                            {
                                hasBuiltNearLevel2Residence = true;
                                break;
                            }
                        }

                        if (hasBuiltNearLevel2Residence)
                        {
                            break;
                        }

                        // Build Cider_Press near a Level1 Residence
                        bool hasBuiltNearLevel1Residence = false;
                        i = player.ageBuildingsDict[Age.LEVEL_1][BuildingID.Residence].Count;
                        while (i-- > 0)
                        {
                            if (TryBuildBuildingClosestToLayer(BuildingID.Cider_Press, player.ageBuildingsDict[Age.LEVEL_1][BuildingID.Residence][i].occupierData.GetMainEntranceLayer(), 15))
                            {
                                hasBuiltNearLevel1Residence = true;
                                break;
                            }
                        }

                        if (hasBuiltNearLevel1Residence)
                        {
                            break;
                        }

                        // Build new Cider_Press at some other suitable building
                        List<Building> all = player.buildings;
                        i = all.Count;
                        int endI = i - 5;
                        if (endI < 0)
                        {
                            endI = 0;
                        }

                        while (i-- > endI)
                        {
                            if (TryBuildBuildingClosestToLayer(BuildingID.Cider_Press, all[i].occupierData.GetMainEntranceLayer(), 10))
                            {
                                break;
                            }
                        }
                    }
                    break;
                case Item.Category.FUEL:
                    // Fuel: up to two charcoal burners, one under construction at a time. Each
                    // goes within 10 of a forestry, otherwise of a lumberjack hut. No supply
                    // figures are checked for this category.
                    if (player.buildingsDict[BuildingID.Charcoal_Burner].Count < 2 && player.buildingsConstructionDict[BuildingID.Charcoal_Burner].Count == 0)
                    {
                        bool hasBuiltNearForestry = false;
                        List<Building> forestries = player.buildingsDict[BuildingID.Forestry];
                        i = forestries.Count;
                        while (i-- > 0)
                        {
                            Building forestry = forestries[i];
                            if (TryBuildBuildingClosestToLayer(BuildingID.Charcoal_Burner, forestry.occupierData.mainBaseLayer, 10))
                            {
                                hasBuiltNearForestry = true;
                                break;
                            }
                        }

                        if (hasBuiltNearForestry)
                        {
                            break;
                        }

                        List<Building> lumberjacks = player.buildingsDict[BuildingID.Lumberjack_Hut];
                        i = lumberjacks.Count;
                        while (i-- > 0)
                        {
                            Building lumberjack = lumberjacks[i];
                            if (TryBuildBuildingClosestToLayer(BuildingID.Charcoal_Burner, lumberjack.occupierData.mainBaseLayer, 10))
                            {
                                break;
                            }
                        }
                    }
                    break;
            }
        }

        // Reinserted at the front so the next run takes a different entry; the job then re-queues
        // itself.
        activeItemBalanceCheckWeightings.Insert(0, itemBalanceCheckWeighting);
        this.priorityDefaultJobs.Enqueue(JobType.CheckResourceBalance);
    }

    /// <summary>
    /// Demand notifications feed the same active-item list as production does.
    /// </summary>
    public void OnDemandItem(ItemID itemTypeId)
    {
        AddActiveItem(itemTypeId);
    }

    public void OnDemandItemCategory(Item.Category itemCategory)
    {
        AddActiveItemCategory(itemCategory);
    }

    void CheckItemDemands()
    {

    }

    public void AddVisibleMountainNaturalResourceMine(MountainNaturalResourceMine mountainNaturalResourceMine)
    {
        Log("MOUNTAIN_MINE", "AddVisibleMountainNaturalResourceMine() - mountainNaturalResourceMine:" + mountainNaturalResourceMine);
        Log("MOUNTAIN_MINE", "---- dirtyMountainNaturalResourceMines:" + dirtyMountainNaturalResourceMines.Count);

        // Both entry points queue the check job only when the queue was empty. The job then keeps
        // re-queuing itself while entries remain.
        if (dirtyMountainNaturalResourceMines.Count == 0)
        {
            priorityHighJobs.Enqueue(JobType.CheckMountainMineLocations);
        }
        dirtyMountainNaturalResourceMines.Enqueue(mountainNaturalResourceMine);
    }

    public void AddAvailableMountainNaturalResourceMine(MountainNaturalResourceMine mountainNaturalResourceMine)
    {
        Log("MOUNTAIN_MINE", "AddAvailableMountainNaturalResourceMine() - mountainNaturalResourceMine:" + mountainNaturalResourceMine);
        Log("MOUNTAIN_MINE", "---- dirtyMountainNaturalResourceMines:" + dirtyMountainNaturalResourceMines.Count);

        if (dirtyMountainNaturalResourceMines.Count == 0)
        {
            priorityHighJobs.Enqueue(JobType.CheckMountainMineLocations);
        }
        dirtyMountainNaturalResourceMines.Enqueue(mountainNaturalResourceMine);
    }

    /// <summary>
    /// Turns one mountain mine per run into shaft mine placement specs. For each flip value, the
    /// level-1 shaft mine entrance offset is flipped if needed, rotated by the reverse of the
    /// mine's rotation, and added to the mine's base coord. A land layer there that is not yet
    /// claimed becomes a spec that uses the mine's rotation, and the footprint coords are reserved.
    /// </summary>
    void CheckMountainMineLocations()
    {
        Log("MOUNTAIN_MINE", "CheckMountainMineLocations():" + dirtyMountainNaturalResourceMines.Count);

        if (dirtyMountainNaturalResourceMines.Count == 0)
        {
            return;
        }

        BuildingInfo shaftMineInfo = BuildingID.Shaft_Mine.ToInfo();
        FloorIntVector2 entranceTileOffset = shaftMineInfo.GetAgeCompInfo<BuildingProductionMountainMineDataInfo>(Age.LEVEL_1).entranceTileOffset;

        MountainNaturalResourceMine mine = dirtyMountainNaturalResourceMines.Dequeue();

        FloorIntVector2 rotation = mine.occupierData.rotation;
        bool[] flippedVals = ReusableData.flippedVals;
        int flippedValsLength = flippedVals.Length;
        for (int i = 0; i < flippedValsLength; i++)
        {
            bool isFlipped = flippedVals[i];
            FloorIntVector2 mainBaseCoordOffset = entranceTileOffset;
            if (isFlipped)
            {
                mainBaseCoordOffset = FloorIntVector2.Flip(mainBaseCoordOffset);
            }

            mainBaseCoordOffset = FloorIntVector2.Rotate(mainBaseCoordOffset, FloorIntVector2.Reverse(mine.occupierData.rotation));

            FloorTileLayer landLayer = Game.instance.floorData.GetLandLayer(mine.occupierData.mainBaseLayer.coord + mainBaseCoordOffset);
            if (landLayer != null && !potentialMountainMineCoordsHash.Contains(landLayer.coord))
            {
                BuildingPlacementSpec spec = new BuildingPlacementSpec();
                spec.mainCoord = landLayer.coord;
                spec.rotation = rotation;
                spec.isFlipped = isFlipped;
                potentialMountainMineBuildingSpecs.Enqueue(spec);
                potentialMountainMineCoordsHash.Add(landLayer.coord);
                allReservedCoordsHash.Add(landLayer.coord);

                // Each footprint offset is flipped and rotated the way the building would be, then
                // added to the landing coord.
                List<BuildingBaseOffset> baseOffsets = shaftMineInfo.baseOffsets;
                int baseOffsetsCount = baseOffsets.Count;
                for (int offsetIndex = 0; offsetIndex < baseOffsetsCount; offsetIndex++)
                {
                    FloorIntVector2 offsetCoordAdj = baseOffsets[offsetIndex].coord;
                    if (isFlipped)
                    {
                        offsetCoordAdj = FloorIntVector2.Flip(offsetCoordAdj);
                    }

                    offsetCoordAdj = FloorIntVector2.Rotate(offsetCoordAdj, rotation.ToRotationInt());

                    FloorIntVector2 offsetCoord = landLayer.coord + offsetCoordAdj;
                    potentialMountainMineCoordsHash.Add(offsetCoord);
                    // allReservedCoordsHash receives the coord shifted back by the rotation
                    // vector, while the mine hash keeps the unshifted coord.
                    offsetCoord -= rotation;
                    allReservedCoordsHash.Add(offsetCoord);
                }
            }
        }

        OnPotentialMountainMineBuildingSpecsUpdated();
        OnReservedCoordsUpdated();

        // Re-queues itself until every dirty mine has been handled.
        if (dirtyMountainNaturalResourceMines.Count > 0)
        {
            priorityHighJobs.Enqueue(JobType.CheckMountainMineLocations);
        }
    }

    void OnPotentialMountainMineBuildingSpecsUpdated()
    {
        if (isVisualDebug)
        {
            GameRender.instance.RefreshAIMountainMineBuildingPlacementSpecs(player, potentialMountainMineBuildingSpecs);
        }
    }

    /// <summary>
    /// Both overloads index the dictionary directly, so an unknown group id throws
    /// KeyNotFoundException.
    /// </summary>
    public void RegisterResourceCollector(Building building, NaturalResource naturalResource)
    {
        Log("RES_COL", string.Format("RegisterResourceCollector 1 - naturalResource:{0},{1} building:{2}", naturalResource.uid, naturalResource.typeId, building.uid));
        naturalResourceGroupBuildingUIdsDict[naturalResource.groupId].Add(building.uid);
    }

    public void RegisterResourceCollector(Building building, int naturalResourceGroupId)
    {
        Log("RES_COL", string.Format("RegisterResourceCollector 2 - naturalResourceGroupId:{0}, building:{1}", naturalResourceGroupId, building.uid));
        naturalResourceGroupBuildingUIdsDict[naturalResourceGroupId].Add(building.uid);
    }

    /// <summary>
    /// Removes the uid from every group, because the building's group is not looked up first.
    /// </summary>
    void UnregisterResourceCollector(Building building)
    {
        Log("RES_COL", string.Format("UnregisterResourceCollector - building:{0}", building.uid));
        var enumerator = naturalResourceGroupBuildingUIdsDict.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var groupEntry = enumerator.Current;
            groupEntry.Value.Remove(building.uid);
        }
    }

    /// <summary>
    /// Re-queues itself first, so the loop survives the early return. For each resource type whose
    /// surface mine the player can place, and while no surface mine is under construction, each
    /// known available group may get a mine within 10 of its centre. At most one surface mine is
    /// placed per run. Only when none is placed are the stored shaft mine specs tried.
    /// </summary>
    void CheckNaturalResources()
    {
        this.priorityDefaultJobs.Enqueue(JobType.CheckNaturalResources);

        foreach (NaturalResourceID naturalResourceTypeId in Game.instance.codex.GetNaturalResourceTypeIds())
        {
            Age minAge = Game.instance.codex.GetResourceCollectorAgeToMine(naturalResourceTypeId);

            if (player.CanPlaceBuildingAtAge(BuildingID.Surface_Mine, minAge) && player.buildingsConstructionDict[BuildingID.Surface_Mine].Count <= 0)
            {
                foreach (int naturalResourceGroupId in player.availableNaturalResourceGroupBuildingUIdsDict[naturalResourceTypeId])
                {
                    Log("NAT_RES", string.Format("{0}, group:{1}", naturalResourceTypeId, naturalResourceGroupId));
                    Log("NAT_RES", string.Format("{0},", naturalResourceGroupBuildingUIdsDict.Count));
                    if (naturalResourceGroupBuildingUIdsDict.TryGetValue(naturalResourceGroupId, out var buildings))
                    {
                        Log("NAT_RES", string.Format("---buildings:{0}", buildings.PrintInlineList()));
                        // A group qualifies when it has no collector, or when the matching item
                        // stock is below 16, and in both cases only while it has fewer than two
                        // collectors. For example, one collector with 20 stored is skipped, one
                        // collector with 10 stored gets a second mine, and a group with two
                        // collectors never gets another.
                        if (buildings.Count <= 0 || (player.itemQuantityDict[Game.instance.codex.GetItemByNaturalResourceId(naturalResourceTypeId)] < 16))
                        {
                            if (buildings.Count < 2)
                            {
                                NaturalResourceGroup naturalResourceGroup = Game.instance.naturalResourceGroupDict[naturalResourceGroupId];
                                if (naturalResourceGroup.naturalResources.Count > 0)
                                {
                                    FloorTileLayer centreLayer = Game.instance.floorData.GetLandLayer(naturalResourceGroup.GetCentreCoord());

                                    if (TryBuildBuildingClosestToLayer(BuildingID.Surface_Mine, minAge, naturalResourceGroup.GetCentreCoord(), 10))
                                    {
                                        // lastCreatedBuilding is the mine just placed by the
                                        // successful call. Recording its group lets it be
                                        // registered when construction completes.
                                        buildingUIdNaturalResourceGroupIdAssignmentDict[lastCreatedBuilding.uid] = naturalResourceGroupId;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        if (player.buildingsConstructionDict[BuildingID.Shaft_Mine].Count == 0)
        {
            // Each spec is tried at most once per run. Failures rotate to the back, so successive
            // runs start with different specs, and a spec that succeeds is not put back.
            int potentialMountainMineBuildingSpecsCount = potentialMountainMineBuildingSpecs.Count;
            int index = 0;
            while (index++ < potentialMountainMineBuildingSpecsCount)
            {
                BuildingPlacementSpec spec = potentialMountainMineBuildingSpecs.Dequeue();

                if (TryBuildAt(BuildingID.Shaft_Mine, spec.mainCoord, spec.rotation, spec.isFlipped))
                {
                    break;
                }
                else
                {
                    potentialMountainMineBuildingSpecs.Enqueue(spec);
                }
            }
        }
    }

    /// <summary>
    /// Handles new territory in three passes. New tiles: if the player has more than one building
    /// and more than 10 of those tiles hold trees, a lumberjack hut may go near the trees' average
    /// coord. New military buildings: the front one is handled once its ownership growth factor
    /// reaches 1. Last, orchards below their structure limit are queued for drawing.
    /// </summary>
    void ProcessNewTerritory()
    {
        Log("TERRITORY", "ProcessNewTerritory()");

        if (newlyOwnedFloorTiles.Count > 0)
        {
            if (player.buildings.Count > 1)
            {
                int treeCount = 0;
                FloorIntVector2 totalTreeCoord = new FloorIntVector2(0, 0);

                int i = newlyOwnedFloorTiles.Count;
                while (i-- > 0)
                {
                    FloorTile floorTile = newlyOwnedFloorTiles[i];
                    if (floorTile.GetLandLayer().HasOccupier(out Tree tree))
                    {
                        treeCount++;
                        totalTreeCoord += tree.occupierData.mainBaseLayer.coord;
                    }
                }
                Log("PROC_TERR", "newtiles:" + newlyOwnedFloorTiles.Count + ", treeCount:" + treeCount);

                if (treeCount > 10)
                {
                    // Integer average of the tree coords. For example, 12 trees summing to (240,
                    // 362) give (20, 30).
                    FloorIntVector2 checkCoord = new FloorIntVector2(totalTreeCoord.x / treeCount, totalTreeCoord.y / treeCount);
                    Log("LUMBERJACK", "---checkCoord:" + checkCoord);
                    // tooClose stays true unless some existing hut passes CheapDistanceCheck
                    // against 15. Only when a hut passes is the new hut skipped.
                    bool tooClose = true;
                    int lumberjackHutIndex = player.buildingCountDict[BuildingID.Lumberjack_Hut];
                    while (lumberjackHutIndex-- > 0)
                    {
                        FloorIntVector2 lumberjackHutCoord = player.buildingsDict[BuildingID.Lumberjack_Hut][lumberjackHutIndex].occupierData.mainBaseLayer.coord;
                        Log("LUMBERJACK", "dist[" + lumberjackHutIndex + "], lumberjackHutCoord:" + lumberjackHutCoord + "," + FloorIntVector2.Distance(checkCoord, lumberjackHutCoord));
                        if (FloorIntVector2.CheapDistanceCheck(checkCoord, lumberjackHutCoord, 15))
                        {
                            tooClose = false;
                            break;
                        }
                    }

                    if (tooClose)
                    {
                        Log("LUMBERJACK", "YES, try near checkCoord:" + checkCoord);
                        TryBuildBuildingClosestToLayer(BuildingID.Lumberjack_Hut, checkCoord, 20);
                    }
                }
            }
            newlyOwnedFloorTiles.Clear();
        }

        if (newMilitaryBuildings.Count > 0)
        {
            Building newMilitaryBuilding = newMilitaryBuildings.Peek();

            Log("MILIT", "_____newMilitaryBuilding:" + newMilitaryBuilding);
            Log("MILIT", "_____newMilitaryBuilding.militaryData.ownershipGrowthFactor:" + newMilitaryBuilding.militaryData.ownershipGrowthFactor);
            // Until growth completes, the building stays at the front, and the check at the end
            // re-queues this job so it is retried.
            if (newMilitaryBuilding.militaryData.ownershipGrowthFactor >= 1)
            {
                newMilitaryBuildings.Dequeue();

                // Four points at range 6 on the diagonals (45, 135, 225 and 315 degrees) become
                // sheep farm candidates when they are land above water. At 45 degrees, 6 times
                // 0.707 rounds from 4.24 to 4, giving the offset (4, 4).
                int range = 6;
                int angle = 45;
                int inc = 30;
                while (angle < 360)
                {
                    int x = Mathf.RoundToInt(Mathf.Sin((angle * Mathf.Deg2Rad)) * range);
                    int y = Mathf.RoundToInt(Mathf.Cos((angle * Mathf.Deg2Rad)) * range);
                    FloorIntVector2 checkCoord = newMilitaryBuilding.militaryData.coreLayer.coord + new FloorIntVector2(x, y);
                    tempLayer = Game.instance.floorData.GetLandLayer(checkCoord);
                    if (tempLayer != null)
                    {
                        if (tempLayer.type == FloorTileLayer.Type.LAND && !tempLayer.IsBelowWater())
                        {
                            queuedTargetPotentialSheepFarmFloorTileLayers.Add(tempLayer);
                        }
                    }
                    angle += 90;
                }

                // Twelve points every 30 degrees at radius 8. Each existing point is scored by the
                // owned trees in the 7 by 7 block around it, and more than three trees makes it a
                // lumberjack target.
                int hutRange = 8;
                int range2 = newMilitaryBuilding.militaryData.GetInfo().ownershipRange - 1;

                angle = 0;
                inc = 30;
                while (angle < 360)
                {
                    int x = Mathf.RoundToInt(Mathf.Sin((angle * Mathf.Deg2Rad)) * hutRange);
                    int y = Mathf.RoundToInt(Mathf.Cos((angle * Mathf.Deg2Rad)) * hutRange);
                    FloorIntVector2 checkCoord = newMilitaryBuilding.militaryData.coreLayer.coord + new FloorIntVector2(x, y);
                    tempLayer = Game.instance.floorData.GetLandLayer(checkCoord);
                    if (tempLayer != null)
                    {
                        int nearbyTreeCount = 0;
                        int extraRange = 3;
                        for (int a = -extraRange; a <= extraRange; a++)
                        {
                            for (int b = -extraRange; b <= extraRange; b++)
                            {
                                tempLayer2 = Game.instance.floorData.GetLandLayer(tempLayer.coord + new FloorIntVector2(a, b));
                                if (tempLayer2 != null && tempLayer2.parentTile.owner == player && tempLayer2.occupier != null && tempLayer2.occupier is Tree)
                                {
                                    nearbyTreeCount++;
                                }
                            }
                        }

                        if (nearbyTreeCount > 3)
                        {
                            targetLumberjackFloorTileLayers.Add(new AITargetFloorTileLayer() { layer = tempLayer, priority = nearbyTreeCount });
                        }
                        // Sorted by tree count, highest first. The sort runs again for every
                        // sampled point that exists, whether or not a target was added.
                        targetLumberjackFloorTileLayers.Sort((AITargetFloorTileLayer layerObj1, AITargetFloorTileLayer layerObj2) =>
                        {
                            return layerObj2.priority.CompareTo(layerObj1.priority);
                        });
                    }

                    // On the four axis angles, and not for harbours, a point one tile inside the
                    // ownership range is linked toward the road network. The nearest road within
                    // 20 is searched from that point, and from 70% of that radius if nothing is
                    // found or the point is occupied.
                    if (newMilitaryBuilding.typeId != BuildingID.Harbour && angle % 90 == 0)
                    {
                        x = Mathf.RoundToInt(Mathf.Sin((angle * Mathf.Deg2Rad)) * range2);
                        y = Mathf.RoundToInt(Mathf.Cos((angle * Mathf.Deg2Rad)) * range2);
                        checkCoord = newMilitaryBuilding.militaryData.coreLayer.coord + new FloorIntVector2(x, y);
                        tempLayer = Game.instance.floorData.GetLandLayer(checkCoord);
                        if (tempLayer != null)
                        {
                            if (!tempLayer.IsBelowWater())
                            {
                                shortestRouteToExistingRoad.Clear();
                                if (tempLayer.IsUnoccupied())
                                {
                                    ReusableData.tempLayerHash.Clear();
                                    Flag resultFlag = null;
                                    FloorTileLayerPathfinder.CalculateNearestAvailableRoad(shortestRouteToExistingRoad, player, null, tempLayer, 20, 0, ReusableData.tempLayerHash, ref resultFlag);
                                    Log("ROADS", string.Format("[0] angle:{0}, checkCoord:{2}, shortestRouteToExistingRoad:{1}", angle, shortestRouteToExistingRoad.Count, checkCoord));
                                }

                                if (shortestRouteToExistingRoad.Count == 0)
                                {
                                    x = Mathf.RoundToInt(Mathf.Sin((angle * Mathf.Deg2Rad)) * range2 * 0.7f);
                                    y = Mathf.RoundToInt(Mathf.Cos((angle * Mathf.Deg2Rad)) * range2 * 0.7f);
                                    checkCoord = newMilitaryBuilding.militaryData.coreLayer.coord + new FloorIntVector2(x, y);
                                    tempLayer = Game.instance.floorData.GetLandLayer(checkCoord);

                                    if (tempLayer.IsUnoccupied())
                                    {
                                        ReusableData.tempLayerHash.Clear();
                                        Flag resultFlag = null;
                                        FloorTileLayerPathfinder.CalculateNearestAvailableRoad(shortestRouteToExistingRoad, player, null, tempLayer, 20, 0, ReusableData.tempLayerHash, ref resultFlag);
                                    }
                                }

                                Log("ROADS", string.Format("[1] angle:{0}, checkCoord:{2}, shortestRouteToExistingRoad:{1}", angle, shortestRouteToExistingRoad.Count, checkCoord));
                                // Only routes longer than 6 tiles get roads. The route is cut from
                                // its end into 4-tile roads that share endpoints. For example,
                                // with 9 tiles (0 to 8), the roads 8-7-6-5 and 5-4-3-2 are
                                // recorded and the remaining 3 tiles are dropped.
                                if (shortestRouteToExistingRoad.Count > 6)
                                {
                                    int maxLength = 4;
                                    while (shortestRouteToExistingRoad.Count > 0)
                                    {
                                        List<FloorTileLayer> clonedShortestRouteToExistingRoad = new List<FloorTileLayer>();
                                        int a = shortestRouteToExistingRoad.Count;
                                        while (a-- > 0 && clonedShortestRouteToExistingRoad.Count < maxLength)
                                        {
                                            clonedShortestRouteToExistingRoad.Add(shortestRouteToExistingRoad[a]);

                                            // The fourth tile stays in the route so it starts the
                                            // next segment.
                                            if (clonedShortestRouteToExistingRoad.Count < maxLength)
                                            {
                                                shortestRouteToExistingRoad.RemoveAt(a);
                                            }
                                        }

                                        if (clonedShortestRouteToExistingRoad.Count >= maxLength)
                                        {
                                            Game.instance.RecordUserCommand(new CreateRoadUserCommand(LandRouteID.DIRT_ROAD, clonedShortestRouteToExistingRoad), player);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    angle += inc;
                }


                // All available fish are re-queued so the hut scan sees sites inside the new
                // territory.
                int count = player.availableFish.Count;
                while (count-- > 0)
                {
                    dirtyFishes.Enqueue(player.availableFish[count]);
                }

                if (newMilitaryBuilding.typeId != BuildingID.Harbour)
                {
                    this.priorityHighJobs.Enqueue(JobType.CheckFishingHutLocations);
                    this.priorityHighJobs.Enqueue(JobType.CheckPotentialSheepFarmLocations);
                }
            }
        }

        {
            List<Building> orchards = player.buildingsDict[BuildingID.Orchard];
            int i = orchards.Count;
            while (i-- > 0)
            {
                Building orchard = orchards[i];
                // Resetting the entry in entityCheckCountDict gives each re-queued orchard a fresh
                // set of redraw passes in CheckFarmFields. Queue.Contains keeps an orchard from
                // being queued twice.
                if (orchard.structuresData.IsAtStructureLimit() == false)
                {
                    if (dirtyFarms.Contains(orchard) == false)
                    {
                        entityCheckCountDict[orchard.uid] = 0;
                        dirtyFarms.Enqueue(orchard);
                    }
                }
            }
        }

        Log("TERRITORY", "ProcessNewTerritory() [post ----newMilitaryBuildings:" + newMilitaryBuildings.Count);
        // Re-queues while military buildings remain, including one that is still waiting on
        // ownership growth.
        if (newMilitaryBuildings.Count > 0)
        {
            priorityHighJobs.Enqueue(JobType.ProcessNewTerritory);
        }
    }

    /// <summary>
    /// Queues the job only for the first tile since the last pass; later tiles wait in the list for
    /// that run.
    /// </summary>
    public void OnTerritoryGain(FloorTile floorTile)
    {
        if (newlyOwnedFloorTiles.Count == 0)
        {
            priorityHighJobs.Enqueue(JobType.ProcessNewTerritory);
        }
        newlyOwnedFloorTiles.Add(floorTile);
    }

    /// <summary>
    /// Re-queued on every run. With dirty military buildings, one is sampled at twelve points
    /// around it and each point on the map gets a pooled expansion target. Otherwise the job may
    /// upgrade a building that has buildings in range, then applies the construction limits and
    /// waits for idle attacking buildings, and finally tries a watchtower near up to five
    /// top-weighted targets.
    /// </summary>
    void CheckMilitary()
    {
        priorityDefaultJobs.Enqueue(JobType.CheckMilitary);
        if (dirtyMilitaryBuildings.Count > 0)
        {
            Building building = dirtyMilitaryBuildings.Dequeue();

            int range = building.militaryData.GetInfo().ownershipRange - 1;
            int inc = 30;
            int angle = 0;
            while (angle < 360)
            {
                // Sample points lie one tile inside the ownership range. For example, range 8
                // gives radius 7, and at 90 degrees the offset is (7, 0).
                int x = Mathf.RoundToInt(Mathf.Sin((angle * Mathf.Deg2Rad)) * range);
                int y = Mathf.RoundToInt(Mathf.Cos((angle * Mathf.Deg2Rad)) * range);
                FloorIntVector2 checkCoord = building.militaryData.coreLayer.coord + new FloorIntVector2(x, y);
                FloorTile targetFloorTile = Game.instance.floorData.GetFloorTile(checkCoord);

                if (targetFloorTile != null)
                {
                    AI2MilitaryExpansionTarget territoryExpansionWeighting = ReusableData.GetAITerritoryExpansionWeighting();
                    territoryExpansionWeighting.OnCreation(player, targetFloorTile.coord);
                }

                angle += inc;
            }

            OnUpdateAITerritoryExpansionWeightings();
        }
        else
        {
            int i = player.militaryBuildingDatas.Count;
            while (i-- > 0)
            {
                BuildingMilitaryData militaryBuildingData = player.militaryBuildingDatas[i];
                // At most one watchtower upgrade runs at a time. Upgrading a military building
                // that has buildings in range also activates ARROWS.
                if (militaryBuildingData.allBuildingsInRange.Count > 0 && militaryBuildingData.building.CanUpgrade() && player.buildingsUpgradeDict[BuildingID.Watchtower].Count < 1)
                {
                    AddActiveItem(ItemID.ARROWS);
                    Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(militaryBuildingData.building, true), player);
                    return;
                }
            }

            // Construction caps: CASUAL allows one watchtower under construction. Other
            // difficulties allow one, or two once the player has more than one watchtower.
            switch (scenarioDifficulty)
            {
                case ScenarioDifficulty.CASUAL:
                    if (player.buildingsConstructionDict[BuildingID.Watchtower].Count >= 1)
                    {
                        return;
                    }
                    break;
                default:
                    if (player.buildingCountDict[BuildingID.Watchtower] > 1)
                    {
                        if (player.buildingsConstructionDict[BuildingID.Watchtower].Count >= 2)
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (player.buildingsConstructionDict[BuildingID.Watchtower].Count >= 1)
                        {
                            return;
                        }
                    }
                    break;
            }

            // A finished attacking building without soldiers pauses expansion until it is manned.
            i = player.militaryBuildingDatas.Count;
            while (i-- > 0)
            {
                if (player.militaryBuildingDatas[i].building.IsAttackingMilitaryBuilding() && player.militaryBuildingDatas[i].hasSoldierOccupied == false && player.militaryBuildingDatas[i].building.IsUnderConstruction() == false)
                {
                    return;
                }
            }

            // With no targets left, every military building is queued for a fresh survey.
            if (territoryExpansionWeightings.Count == 0)
            {
                int j = player.militaryBuildingDatas.Count;
                while (j-- > 0)
                {
                    dirtyMilitaryBuildings.Enqueue(player.militaryBuildingDatas[j].building);
                }

                return;
            }

            // Sorted by weighting, highest first; ties are broken by coord uid, so the order does
            // not depend on insertion order.
            territoryExpansionWeightings.Sort((AI2MilitaryExpansionTarget w1, AI2MilitaryExpansionTarget w2) =>
            {
                if (w2.weighting == w1.weighting)
                {
                    return w2.coord.uid.CompareTo(w1.coord.uid);
                }
                else
                {
                    return w2.weighting.CompareTo(w1.weighting);
                }
            });

            Age age = GetPreferredBuildingAge(BuildingID.Watchtower);
            int checkCount = 0;
            int maxCheckCount = 5;
            int maxI = Mathf.Min(maxCheckCount, territoryExpansionWeightings.Count);
            while (territoryExpansionWeightings.Count > 0 && checkCount < maxI)
            {
                AI2MilitaryExpansionTarget territoryExpansionWeighting = territoryExpansionWeightings[checkCount];
                territoryExpansionWeightings.RemoveAt(checkCount);

                // Targets that touch enemy land get the best placeable age, others level 1. Each
                // target taken from the list is removed whether or not a tower is placed.
                if (TryBuildBuildingClosestToLayer(BuildingID.Watchtower, territoryExpansionWeighting.enemyLandTilesAmount > 0 ? age : Age.LEVEL_1, territoryExpansionWeighting.coord, 5))
                {
                    break;
                }
                else
                {
                    checkCount++;
                    maxI = Mathf.Min(maxCheckCount, territoryExpansionWeightings.Count);
                }
            }
            OnUpdateAITerritoryExpansionWeightings();
        }
    }

    void OnUpdateAITerritoryExpansionWeightings()
    {
        if (isVisualDebug)
        {
            GameRender.instance.RefreshAITerritoryExpansionWeightings(player, territoryExpansionWeightings);
        }
    }

    /// <summary>
    /// Queues each owner of a building in range at most once. The job itself is queued on every
    /// call.
    /// </summary>
    public void OnMilitaryBuildingEnemiesWithRangeChanged(BuildingMilitaryData buildingMilitaryData)
    {
        int i = buildingMilitaryData.allBuildingsInRange.Count;
        while (i-- > 0)
        {
            Player otherPlayer = buildingMilitaryData.allBuildingsInRange[i].ownerData.owner;
            if (!dirtyPlayerRelationshipsHash.Contains(otherPlayer))
            {
                dirtyPlayerRelationships.Enqueue(otherPlayer);
                dirtyPlayerRelationshipsHash.Add(otherPlayer);
            }
        }

        priorityHighJobs.Enqueue(JobType.CheckPlayerRelationships);
    }

    /// <summary>
    /// Handles one player per run. Only a belligerence of exactly 100 acts, declaring war unless
    /// the two players are already at war. The job re-queues itself while players remain.
    /// </summary>
    void CheckPlayerRelationships()
    {
        if (dirtyPlayerRelationships.Count > 0)
        {
            Player otherPlayer = dirtyPlayerRelationships.Dequeue();
            dirtyPlayerRelationshipsHash.Remove(otherPlayer);

            PlayerRelationship oldRelationship = player.GetRelationship(otherPlayer);
            if (belligerence == 100)
            {
                if (oldRelationship.status != PlayerRelationship.Status.WAR)
                {
                    Game.instance.RecordUserCommand(new ChangePlayerRelationshipUserCommand(player, otherPlayer, PlayerRelationship.Status.WAR), player);
                }
            }

            if (dirtyPlayerRelationships.Count > 0)
            {
                priorityHighJobs.Enqueue(JobType.CheckPlayerRelationships);
            }
        }
    }

    /// <summary>
    /// Places a level-1 building of the given type near the coord, records which building asked for
    /// it, and adds one storage rule per item stack.
    /// </summary>
    bool TryBuildStorehouse(BuildingID buildingTypeId, FloorIntVector2 targetCoord, int maxDistance, Building requestingBuilding, List<ItemStack> prospectiveRuleItemStacks)
    {
        if (TryBuildBuildingClosestToLayer(buildingTypeId, Age.LEVEL_1, targetCoord, maxDistance))
        {
            storehouseBuildingUIdDict[lastCreatedBuilding.uid] = requestingBuilding.uid;
            foreach (ItemStack itemStack in prospectiveRuleItemStacks)
            {
                Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(lastCreatedBuilding, itemStack.itemTypeId, itemStack.quantity), player);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// General construction limit: placement stops while five or more buildings are under
    /// construction, except for the exempt types.
    /// </summary>
    bool ShouldBuild()
    {
        return player.buildingsUnderConstructionCount < 5;
    }

    /// <summary>
    /// Uses the highest placeable age, read from tempAges.
    /// </summary>
    bool TryBuildBuildingClosestToLayer(BuildingID buildingTypeId, FloorIntVector2 targetCoord, int maxDistance)
    {
        GetPreferredBuildingAges(buildingTypeId, ref tempAges);
        return TryBuildBuildingClosestToLayer(buildingTypeId, tempAges[0], targetCoord, maxDistance);
    }

    bool TryBuildBuildingClosestToLayer(BuildingID buildingTypeId, FloorTileLayer targetLayer, int maxDistance)
    {
        GetPreferredBuildingAges(buildingTypeId, ref tempAges);
        if (tempAges.Count == 0)
        {
            return false;
        }
        return TryBuildBuildingClosestToLayer(buildingTypeId, tempAges[0], targetLayer, maxDistance);
    }

    bool TryBuildBuildingClosestToLayer(BuildingID buildingTypeId, Age age, FloorIntVector2 targetCoord, int maxDistance)
    {
        FloorTileLayer targetLayer = Game.instance.floorData.GetLandLayer(targetCoord);
        if (targetLayer == null)
        {
            return false;
        }

        return TryPlaceBuildingClosestToLayer(buildingTypeId, age, targetLayer, maxDistance, ref tempLayer);
    }

    bool TryBuildBuildingClosestToLayer(BuildingID buildingTypeId, Age age, FloorTileLayer targetLayer, int maxDistance)
    {
        return TryPlaceBuildingClosestToLayer(buildingTypeId, age, targetLayer, maxDistance, ref tempLayer);
    }

    /// <summary>
    /// The scan walks square rings of radius 0 up to maxDistance - 1 around the target and tries
    /// each owned tile.
    /// </summary>
    bool TryPlaceBuildingClosestToLayer(BuildingID buildingTypeId, Age age, FloorTileLayer targetLayer, int maxDistance, ref FloorTileLayer resultantFlagLayer)
    {
        // Exempt types skip the construction limit.
        if (!excludeConstructionLimitCheckHash.Contains(buildingTypeId) && !ShouldBuild())
        {
            return false;
        }

        {
            int max = maxDistance;

            // Ring i covers the tiles at Chebyshev distance i. For example, maxDistance 3 scans
            // rings 0, 1 and 2, which is 1 + 8 + 16 = 25 tiles. Within a ring, tiles are visited
            // by j and then k, each from -i upward.
            for (int i = 0; i < max; i++)
            {
                int checkRange = i;
                for (int j = -checkRange; j <= checkRange; j++)
                {
                    for (int k = -checkRange; k <= checkRange; k++)
                    {
                        if (j == -checkRange || j == checkRange || k == -checkRange || k == checkRange)
                        {
                            FloorTile checkTile = Game.instance.floorData.GetFloorTile(targetLayer.coord + new FloorIntVector2(j, k));

                            if (checkTile != null)
                            {
                                if (checkTile.owner == player)
                                {
                                    // resultantFlagLayer is left at the last owned tile tried,
                                    // even when nothing is placed.
                                    resultantFlagLayer = checkTile.GetLandLayer();

                                    if (TryBuildAt(buildingTypeId, age, resultantFlagLayer))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Residence caps: with fewer than two watchtowers, at most 4 residences. With two or more
    /// watchtowers and no medieval construction, 8 or more residences only stop placement when no
    /// fish is available. Sites are then tried around existing residences, within 8 of sheep farms
    /// and fishing huts, and at up to 50 random owned tiles.
    /// </summary>
    bool TryBuildResidence(Age age, ref FloorTileLayer resultantFlagLayer)
    {
        if (player.buildingCountDict[BuildingID.Watchtower] < 2)
        {
            if (player.buildingCountDict[BuildingID.Residence] >= 4)
            {
                return false;
            }
        }
        else
        {
            if (!player.HasResearchedTech(TechID.CONSTRUCTION_MEDIEVAL))
            {
                if (player.buildingCountDict[BuildingID.Residence] >= 8 && player.availableFish.Count == 0)
                {
                    return false;
                }
            }
        }

        List<Building> completedResidences = player.residences;
        int i = completedResidences.Count;
        while (i-- > 0)
        {
            Building residenceBuilding = completedResidences[i];
            List<FloorIntVector2> residenceCoords = new List<FloorIntVector2>();
            // Four candidate sites per completed residence. Each starts from the tile one step
            // along the residence's rotation and moves two tiles in a rotated direction, for
            // rotations 1, -1, 2 and 3.
            FloorIntVector2 topCoord = residenceBuilding.occupierData.mainBaseLayer.coord + residenceBuilding.occupierData.rotation;
            residenceCoords.Add(topCoord + (FloorIntVector2.Rotate(residenceBuilding.occupierData.rotation, 1) * 2));
            residenceCoords.Add(topCoord + (FloorIntVector2.Rotate(residenceBuilding.occupierData.rotation, -1) * 2));
            residenceCoords.Add(topCoord + (FloorIntVector2.Rotate(residenceBuilding.occupierData.rotation, 2) * 2));
            residenceCoords.Add(topCoord + (FloorIntVector2.Rotate(residenceBuilding.occupierData.rotation, 3) * 2));

            int a = residenceCoords.Count;
            while (a-- > 0)
            {
                tempLayer = Game.instance.floorData.GetLandLayer(residenceCoords[a]);
                if (tempLayer != null && TryBuildAt(BuildingID.Residence, age, tempLayer))
                {
                    resultantFlagLayer = tempLayer;
                    return true;
                }
            }
        }

        List<Building> sheepFarms = player.buildingsDict[BuildingID.Sheep_Farm];
        i = sheepFarms.Count;
        while (i-- > 0)
        {
            if (TryPlaceBuildingClosestToLayer(BuildingID.Residence, age, sheepFarms[i].occupierData.mainBaseLayer, 8, ref tempLayer))
            {
                resultantFlagLayer = tempLayer;
                return true;
            }
        }

        List<Building> fishingHuts = player.buildingsDict[BuildingID.Fishing_Hut];
        i = fishingHuts.Count;
        while (i-- > 0)
        {
            if (TryPlaceBuildingClosestToLayer(BuildingID.Residence, age, fishingHuts[i].occupierData.mainBaseLayer, 8, ref tempLayer))
            {
                resultantFlagLayer = tempLayer;
                return true;
            }
        }

        int attempts = 50;
        while (attempts-- > 0)
        {
            // Each random pick is used as a flag layer for TryBuildAt. A null layer is rejected
            // there.
            int a = player.GetRandomRange(0, player.ccOwnedTileCoords.Count, attempts);
            tempLayer = Game.instance.floorData.GetLandLayer(player.ccOwnedTileCoords[a]);
            if (TryBuildAt(BuildingID.Residence, age, tempLayer))
            {
                resultantFlagLayer = tempLayer;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Low-priority loop over forestries, one per run. Active forestries go back in the queue;
    /// others drop out of it. Planting layers that can no longer take a tree are removed, and the
    /// list is topped up to 30 with the nearest empty planting layers within 30. Those new layers
    /// are also reserved.
    /// </summary>
    void CheckForestryLayers()
    {
        priorityLowJobs.Enqueue(JobType.CheckForestryLayers);

        if (dirtyForestries.Count == 0)
        {
            return;
        }

        Log("FORESTRY", string.Format("CheckForestryLayers() - dirtyForestries:{0}", dirtyForestries.Count));

        Building forestryBuilding = dirtyForestries.Dequeue();

        if (forestryBuilding.state == Building.State.ACTIVE)
        {
            HashSet<TerrainCategory> currentValidTerrainCategoryHash = ((BuildingProductionForestryData)forestryBuilding.productionData).currentValidTerrainCategoryHash;

            List<FloorTileLayer> priorityLayers = forestryBuilding.priorityLayersData.GetLayers();
            int i = priorityLayers.Count;
            tempLayerRoute.Clear();
            while (i-- > 0)
            {
                FloorTileLayer priorityLayer = priorityLayers[i];
                if (!priorityLayer.CanSetForTreePlanting(currentValidTerrainCategoryHash, player))
                {
                    tempLayerRoute.Add(priorityLayer);
                }
            }

            Log("FORESTRY", string.Format("forestry remove tiles:{0} for {1}", tempLayerRoute.Count, forestryBuilding.ToString()));
            i = tempLayerRoute.Count;
            while (i-- > 0)
            {
                Game.instance.RecordUserCommand(new RemoveBuildingPriorityLayersUserCommand(forestryBuilding, tempLayerRoute), player);
            }

            int treeHeightLeewayNeeded = ((BuildingProductionForestryData)forestryBuilding.productionData).currentTreeHeightLeewayNeeded;

            // Add more layers? Max means it does not need to add
            int layerCountMax = 30;
            if (priorityLayers.Count < layerCountMax)
            {
                // For example, with 22 layers kept, up to 8 new ones are requested.
                int newLayerCount = layerCountMax - priorityLayers.Count;

                tempLayerRoute.Clear();
                FloorTileLayerPathfinder.CalculateNearestEmptyPlantingLayer(player, null, forestryBuilding, currentValidTerrainCategoryHash, treeHeightLeewayNeeded, forestryBuilding.occupierData.mainBaseLayer, 30, newLayerCount, tempLayerRoute, forestryBuilding.priorityLayersData.priorityLayersHash);
                Log("FORESTRY", string.Format("forestry - {0} new tiles for {1}", tempLayerRoute.Count, forestryBuilding.ToString()));

                if (tempLayerRoute.Count > 0)
                {
                    // The forestry's own reserved set is created on first use and then shared with
                    // allReservedCoordsHash.
                    if (!forestryReservedCoordDict.TryGetValue(forestryBuilding.uid, out HashSet<FloorIntVector2> reservedCoordsHash))
                    {
                        reservedCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
                        forestryReservedCoordDict[forestryBuilding.uid] = reservedCoordsHash;
                    }

                    foreach (FloorTileLayer floorTileLayer in tempLayerRoute)
                    {
                        reservedCoordsHash.Add(floorTileLayer.coord);
                        allReservedCoordsHash.Add(floorTileLayer.coord);
                    }

                    OnReservedCoordsUpdated();

                    Game.instance.RecordUserCommand(new AddBuildingPriorityLayersUserCommand(forestryBuilding, tempLayerRoute), player);
                }
            }

            dirtyForestries.Enqueue(forestryBuilding);
        }
    }

    /// <summary>
    /// Called when a fishing hut completes. Candidate hut coords within 20 of it are rechecked in
    /// each direction, unflipped and flipped, using the fixed-rotation CanBuildAt that skips the
    /// reservation lookups. Coords with no valid placement are removed from the coord hash only;
    /// the spec queue and allReservedCoordsHash are left unchanged.
    /// </summary>
    void ReassesPotentialFishingHutLocations(Building fishingHut)
    {
        FloorIntVector2 entranceTileOffset = BuildingID.Fishing_Hut.ToInfo().GetAgeCompInfo<BuildingProductionFishingHutDataInfo>(Age.LEVEL_1).fishingTileOffset;
        // staleHashes comes from a ReusableData pool and is released at the end. Removal waits
        // until after the loop because a HashSet cannot change while it is being enumerated.
        List<FloorIntVector2> staleHashes = ReusableData.GetFloorIntVector2List();

        foreach (FloorIntVector2 potentialFishingHutCoordHash in potentialFishingHutCoordsHash)
        {
            if (FloorIntVector2.CheapIntDistance(fishingHut.occupierData.mainBaseLayer.coord, potentialFishingHutCoordHash) < 20)
            {
                bool isStillValid = false;
                List<FloorIntVector2> directions = FloorIntVector2.GetDirections();
                foreach (FloorIntVector2 dir in directions)
                {
                    FloorIntVector2 entranceCoordOffset = FloorIntVector2.Reverse(dir);
                    FloorIntVector2 mainBaseCoordOffset = (FloorIntVector2.Rotate(entranceTileOffset, dir) + entranceCoordOffset);
                    tempLayer = Game.instance.floorData.GetLandLayer(potentialFishingHutCoordHash + mainBaseCoordOffset);
                    if (tempLayer == null)
                    {
                        continue;
                    }

                    if (CanBuildAt(BuildingID.Fishing_Hut, Age.LEVEL_1, tempLayer, entranceCoordOffset, false))
                    {
                        isStillValid = true;
                        break;
                    }

                    if (CanBuildAt(BuildingID.Fishing_Hut, Age.LEVEL_1, tempLayer, entranceCoordOffset, true))
                    {
                        isStillValid = true;
                        break;
                    }
                }

                if (!isStillValid)
                {
                    staleHashes.Add(potentialFishingHutCoordHash);
                }
            }
        }

        foreach (var staleHash in staleHashes)
        {
            potentialFishingHutCoordsHash.Remove(staleHash);
        }

        ReusableData.Release(staleHashes);
    }

    /// <summary>
    /// Handles up to 20 fish per run. For each fish and direction, the hut main coord is found by
    /// rotating the level-1 fishing tile offset into that direction and stepping one tile back
    /// against it; the flipped variant uses the flipped offset. Placements that are valid and not
    /// yet claimed become specs with that fixed rotation and flip, and are reserved.
    /// </summary>
    void CheckFishingHutLocations()
    {
        Log("FISH", "CheckFishingHutLocations():" + dirtyFishes.Count);

        int queryLimit = 20;

        int totalDirtyFish = dirtyFishes.Count;
        int checks = Mathf.Min(totalDirtyFish, queryLimit);

        FloorIntVector2 entranceTileOffset = BuildingID.Fishing_Hut.ToInfo().GetAgeCompInfo<BuildingProductionFishingHutDataInfo>(Age.LEVEL_1).fishingTileOffset;

        while (checks-- > 0)
        {
            var fish = dirtyFishes.Dequeue();

            Log("FISH", "fish layer:" + fish.occupierData.mainBaseLayer.coord);

            List<FloorIntVector2> directions = FloorIntVector2.GetDirections();
            foreach (FloorIntVector2 dir in directions)
            {
                FloorIntVector2 entranceCoordOffset = FloorIntVector2.Reverse(dir);
                // The rotation stored in the spec is the reverse of the direction, which points
                // the hut back toward the fish.
                FloorIntVector2 mainBaseCoordOffset = FloorIntVector2.Rotate(entranceTileOffset, dir) + entranceCoordOffset;

                tempLayer = Game.instance.floorData.GetLandLayer(fish.occupierData.mainBaseLayer.coord + mainBaseCoordOffset);
                if (tempLayer != null && !potentialFishingHutCoordsHash.Contains(tempLayer.coord) && CanBuildAt(BuildingID.Fishing_Hut, Age.LEVEL_1, tempLayer, entranceCoordOffset, false))
                {
                    BuildingPlacementSpec spec = new BuildingPlacementSpec();
                    spec.mainCoord = tempLayer.coord;
                    spec.rotation = entranceCoordOffset;
                    spec.isFlipped = false;
                    potentialFishingHutBuildingSpecs.Enqueue(spec);
                    potentialFishingHutCoordsHash.Add(tempLayer.coord);
                    allReservedCoordsHash.Add(tempLayer.coord);
                }

                {
                    mainBaseCoordOffset = FloorIntVector2.Rotate(FloorIntVector2.Flip(entranceTileOffset), dir) + entranceCoordOffset;
                    tempLayer = Game.instance.floorData.GetLandLayer(fish.occupierData.mainBaseLayer.coord + mainBaseCoordOffset);
                    if (tempLayer != null && !potentialFishingHutCoordsHash.Contains(tempLayer.coord) && CanBuildAt(BuildingID.Fishing_Hut, Age.LEVEL_1, tempLayer, entranceCoordOffset, true))
                    {
                        BuildingPlacementSpec spec = new BuildingPlacementSpec();
                        spec.mainCoord = tempLayer.coord;
                        spec.rotation = entranceCoordOffset;
                        spec.isFlipped = true;
                        potentialFishingHutBuildingSpecs.Enqueue(spec);
                        potentialFishingHutCoordsHash.Add(tempLayer.coord);
                        allReservedCoordsHash.Add(tempLayer.coord);
                    }
                }
            }
        }

        OnPotentialFishingHutBuildingSpecsUpdated();
        OnReservedCoordsUpdated();

        // Compares against the count at entry. For example, 45 dirty fish re-queue the job,
        // leaving 25 for the next run.
        if (totalDirtyFish > queryLimit)
        {
            priorityHighJobs.Enqueue(JobType.CheckFishingHutLocations);
        }
    }

    void OnPotentialFishingHutBuildingSpecsUpdated()
    {
        if (isVisualDebug)
        {
            GameRender.instance.RefreshAIFishingHutBuildingPlacementSpecs(player, potentialFishingHutBuildingSpecs);
        }
    }

    /// <summary>
    /// Low-priority loop. A dirty farm that still stands gets an automatic structure draw. While it
    /// is below its structure limit it is re-queued, its counter going 1, 2, 3 and 4, so re-queuing
    /// stops after the fifth draw. With no dirty farms, one sheep farm whose last draw is more than
    /// 9000 ticks (150 * 60) old is redrawn per run.
    /// </summary>
    public void CheckFarmFields()
    {
        priorityLowJobs.Enqueue(JobType.CheckFarmFields);

        if (dirtyFarms.Count > 0)
        {
            var farm = dirtyFarms.Dequeue();

            if (!farm.isDestroyed)
            {
                Game.instance.RecordUserCommand(new AutoDrawStructuresUserCommand(farm), player);

                if (farm.structuresData.IsAtStructureLimit() == false)
                {
                    int checkTries = 0;
                    if (!entityCheckCountDict.TryGetValue(farm.uid, out checkTries) || checkTries <= 3 || farm.structuresData.IsAtStructureLimit())
                    {
                        entityCheckCountDict[farm.uid] = checkTries + 1;
                        dirtyFarms.Enqueue(farm);
                    }
                }
            }
        }
        else
        {
            List<Building> sheepFarms = player.buildingsDict[BuildingID.Sheep_Farm];
            int i = sheepFarms.Count;
            while (i-- > 0)
            {
                Building sheepFarm = sheepFarms[i];

                if (farmLastAutoDrawDict.TryGetValue(sheepFarm.uid, out int lastAutoDrawTick) && Game.instance.gameTick - lastAutoDrawTick > 150 * 60)
                {
                    Game.instance.RecordUserCommand(new AutoDrawStructuresUserCommand(sheepFarm), player);
                    farmLastAutoDrawDict[sheepFarm.uid] = Game.instance.gameTick;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Sets a sheep farm's production balance to 1.
    /// </summary>
    void SetSheepFarmBalance(Building sheepFarm)
    {
        Game.instance.RecordUserCommand(new ChangeBuildingProductionBalanceUserCommand(sheepFarm, 1), player);
    }

    /// <summary>
    /// First refreshes at most one existing location that has fewer than 50 fields and was last
    /// processed more than 9000 ticks ago. Then it turns queued layers into locations from the
    /// front, one per call unless isDoAll is set. A location is kept only when TryAllocateBuilding
    /// succeeds, and its reserved coords join the shared set.
    /// </summary>
    void ProcessTargetPotentialSheepFarmLocations(bool isDoAll = false)
    {
        foreach (AIPotentialSheepFarmLocation potentialSheepFarmLocation in potentialSheepFarmLocations)
        {
            if (potentialSheepFarmLocation.fieldCount < 50 && Game.instance.gameTick - potentialSheepFarmLocation.lastProcessTick > 9000)
            {
                potentialSheepFarmLocation.ReprocessFields();
                break;
            }
        }

        while (queuedTargetPotentialSheepFarmFloorTileLayers.Count > 0)
        {
            FloorTileLayer baseFloorTileLayer = queuedTargetPotentialSheepFarmFloorTileLayers[0];
            queuedTargetPotentialSheepFarmFloorTileLayers.RemoveAt(0);

            AIPotentialSheepFarmLocation potentialSheepFarmLocation = new AIPotentialSheepFarmLocation();
            potentialSheepFarmLocation.OnCreation(player, baseFloorTileLayer.coord);

            if (potentialSheepFarmLocation.TryAllocateBuilding())
            {
                potentialSheepFarmLocations.Add(potentialSheepFarmLocation);

                potentialSheepFarmLocation.VerifyAsKeeping();

                foreach (var allReservedCoord in potentialSheepFarmLocation.allReservedCoordsHash)
                {
                    allReservedCoordsHash.Add(allReservedCoord);
                }

                OnPotentialSheepFarmLocationsUpdated();
                // Once two or more locations exist, the rest of the queue is discarded.
                if (potentialSheepFarmLocations.Count >= 2)
                {
                    queuedTargetPotentialSheepFarmFloorTileLayers.Clear();
                    break;
                }
            }

            if (!isDoAll)
            {
                break;
            }
        }

        if (queuedTargetPotentialSheepFarmFloorTileLayers.Count > 0)
        {
            if (!priorityLowJobs.Contains(JobType.CheckPotentialSheepFarmLocations))
            {
                priorityLowJobs.Enqueue(JobType.CheckPotentialSheepFarmLocations);
            }
        }
    }

    void OnPotentialSheepFarmLocationsUpdated()
    {
        if (isVisualDebug)
        {
            GameRender.instance.RefreshAISheepFarmBuildingPlacementSpecs(player, potentialSheepFarmLocations);
        }
    }

    /// <summary>
    /// Sorts by field count ascending, with ties broken by base coord uid, and walks from the end,
    /// so the site with the most fields is tried first. Only sites with 50 or more fields qualify.
    /// A failed placement drops the site, and a successful one drops it too. The method returns
    /// true only once the new farm is linked to a road and its structures are drawn.
    /// </summary>
    public bool TryBuildSheepFarm()
    {
        if (potentialSheepFarmLocations.Count == 0)
        {
            return false;
        }

        potentialSheepFarmLocations.Sort((AIPotentialSheepFarmLocation a1, AIPotentialSheepFarmLocation a2) =>
        {
            if (a1.fieldCount == a2.fieldCount)
            {
                return a1.baseCoord.uid.CompareTo(a2.baseCoord.uid);
            }
            else
            {
                return a1.fieldCount.CompareTo(a2.fieldCount);
            }

        });

        int i = potentialSheepFarmLocations.Count;
        while (i-- > 0)
        {
            AIPotentialSheepFarmLocation potentialSheepFarmLocation = potentialSheepFarmLocations[i];
            if (potentialSheepFarmLocation.fieldCount >= 50)
            {
                if (TryBuildAt(BuildingID.Sheep_Farm, Age.LEVEL_1, potentialSheepFarmLocation.buildingPlacementSpec))
                {
                    potentialSheepFarmLocation.Deactivate();
                    potentialSheepFarmLocations.RemoveAt(i);

                    Debug.Log("---lastCreatedBuilding:" + lastCreatedBuilding);
                    Debug.Log("---lastCreatedBuilding.occupierData.GetEntranceLayer():" + lastCreatedBuilding.occupierData.GetMainEntranceLayer());
                    // If the road link fails, the farm stays placed and the scan moves on to the
                    // next site.
                    if (BuildPathToNearestLandRoute(lastCreatedBuilding, lastCreatedBuilding.occupierData.GetMainEntranceLayer()))
                    {
                        Game.instance.RecordUserCommand(new AutoDrawStructuresUserCommand(lastCreatedBuilding), player);
                        OnPotentialSheepFarmLocationsUpdated();
                        return true;
                    }
                }
                else
                {
                    potentialSheepFarmLocation.Deactivate();
                    potentialSheepFarmLocations.RemoveAt(i);
                }
                OnPotentialSheepFarmLocationsUpdated();
            }
        }
        return false;
    }

    /// <summary>
    /// Coords are removed from the shared set outright, so a coord that another owner also reserved
    /// is freed for that owner too.
    /// </summary>
    public void RemoveReservedCoords(HashSet<FloorIntVector2> reservedCoordsHash)
    {
        foreach (FloorIntVector2 reservedCoord in reservedCoordsHash)
        {
            allReservedCoordsHash.Remove(reservedCoord);
        }
        OnReservedCoordsUpdated();
    }

    public void RemoveReservedCoord(FloorIntVector2 reservedCoord)
    {
        allReservedCoordsHash.Remove(reservedCoord);
        OnReservedCoordsUpdated();
    }

    public void OnReservedCoordsUpdated()
    {
        if (isVisualDebug)
        {
            GameRender.instance.RefreshAIReservedCoords(player, allReservedCoordsHash);
        }
    }

    /// <summary>
    /// Called when a building stays unconnected. Its retry counter is cleared, its entrance coord
    /// is blocked for its type, and a destroy command is recorded.
    /// </summary>
    void DestroyAndBlockLocationForBuilding(Building building)
    {
        entityCheckCountDict.Remove(building.uid);

        if (blockedBuildingTypeLocationsHashDict.TryGetValue(building.typeId, out HashSet<FloorIntVector2> blockedLocationHash))
        {
            blockedLocationHash.Add(building.occupierData.GetMainEntranceLayer().coord);
        }
        else
        {
            blockedLocationHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance) { building.occupierData.GetMainEntranceLayer().coord };
        }

        blockedBuildingTypeLocationsHashDict[building.typeId] = blockedLocationHash;

        Game.instance.RecordUserCommand(new DestroyBuildingUserCommand(building), player);
    }

    /// <summary>
    /// Creates one weighting per tech the codex reports as available, using the scenario
    /// difficulty.
    /// </summary>
    void PopulateInitialTechResearchWeightings()
    {
        List<TechInfo> availableTechs = new List<TechInfo>();
        Game.instance.codex.GetAvailableTechs(ref availableTechs);
        foreach (TechInfo techInfo in availableTechs)
        {
            AITechResearchWeighting techResearchWeighting = new AITechResearchWeighting();
            techResearchWeighting.OnCreation(player, scenarioDifficulty, techInfo.typeId);
            techResearchWeightings.Add(techResearchWeighting);
        }
    }

    /// <summary>
    /// Low-priority loop that takes at most one action per run. For each workshop that can
    /// research, weightings are sorted by priority ascending, ties by tech id descending, and
    /// walked from the end, so the highest priority comes first. An idle level-1 workshop that can
    /// upgrade is upgraded instead of starting research.
    /// </summary>
    void CheckTechResearch()
    {
        priorityLowJobs.Enqueue(JobType.CheckTechResearch);

        List<Building> allWorkshopBuildings = player.buildingsDict[BuildingID.Workshop];
        int i = allWorkshopBuildings.Count;
        while (i-- > 0)
        {
            Building workshop = allWorkshopBuildings[i];
            if (workshop.techResearchData.CanStartTechResearch())
            {
                foreach (AITechResearchWeighting aITechResearchWeighting in techResearchWeightings)
                {
                }

                techResearchWeightings.Sort((AITechResearchWeighting w1, AITechResearchWeighting w2) =>
                {
                    if (w2.priority == w1.priority)
                    {
                        return ((int)w2.techTypeId).CompareTo((int)w1.techTypeId);
                    }
                    else
                    {
                        return w1.priority.CompareTo(w2.priority);
                    }

                });

                if (workshop.CanUpgrade() && workshop.age == Age.LEVEL_1 && workshop.techResearchData.GetActiveResearchProject() == null)
                {
                    Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(workshop, true), player);
                    break;
                }

                int j = techResearchWeightings.Count;
                while (j-- > 0)
                {
                    AITechResearchWeighting techResearchWeighting = techResearchWeightings[j];
                    TechInfo techInfo = techResearchWeighting.techTypeId.ToInfo();
                    if (workshop.techResearchData.CanStartTechResearch(techInfo))
                    {
                        // A tech starts only when every natural-resource cost item has been
                        // produced at least once. On HARD, the workshop is prioritised for
                        // military techs and unprioritised for all others.
                        bool haveProducedAllNaturalResCosts = true;
                        foreach (Cost cost in techInfo.costs)
                        {
                            if (cost.itemTypeId.IsNaturalResource() && player.HasProducedItem(cost.itemTypeId) == false)
                            {
                                haveProducedAllNaturalResCosts = false;
                            }
                        }

                        if (haveProducedAllNaturalResCosts)
                        {
                            Game.instance.RecordUserCommand(new StartTechResearchUserCommand(workshop, techInfo.typeId), player);

                            switch (scenarioDifficulty)
                            {
                                case ScenarioDifficulty.HARD:
                                    if (techInfo.category == TechCategory.MILITARY)
                                    {
                                        Game.instance.RecordUserCommand(new ChangeBuildingPrioritisationUserCommand(workshop.uid, true), player);
                                    }
                                    else
                                    {
                                        Game.instance.RecordUserCommand(new ChangeBuildingPrioritisationUserCommand(workshop.uid, false), player);
                                    }
                                    break;
                            }

                            // The weighting is dropped so the same tech is not chosen again.
                            techResearchWeightings.RemoveAt(j);
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Queues the job only for the first freed layer; the job re-queues itself while layers remain.
    /// </summary>
    public void OnFreedFloorTileLayer(FloorTileLayer layer)
    {
        dirtyFreedFloorTileLayers.Enqueue(layer);
        if (dirtyFreedFloorTileLayers.Count == 1)
        {
            priorityHighJobs.Enqueue(JobType.CheckFreedFloorTileLayer);
        }
    }

    /// <summary>
    /// Handles up to 50 layers per run. A freed layer is sculpted toward a neighbour in some
    /// direction when that neighbour is owned and carries a flag, and the freed layer has no linked
    /// neighbour on that side and can be sculpted. Its shared edge then matches the neighbour. As
    /// the copies show, corners 0 and 1 lie on the north edge, 2 and 3 on the south, 1 and 3 on the
    /// east, and 0 and 2 on the west.
    /// </summary>
    void CheckFreedFloorTileLayer()
    {
        int maxCheckCount = 50;
        while (dirtyFreedFloorTileLayers.Count > 0 && maxCheckCount-- > 0)
        {
            tempLayer = dirtyFreedFloorTileLayers.Dequeue();
            foreach (FloorIntVector2 dir in FloorIntVector2.directions)
            {
                FloorTileLayer neighbourLayer = Game.instance.floorData.GetLandLayer(tempLayer.coord + dir);
                if (neighbourLayer != null && neighbourLayer.parentTile.owner == player)
                {
                    if (tempLayer.GetNeighbour(dir) == null && tempLayer.CanSculpt() && neighbourLayer.flag != null)
                    {
                        List<FloorTileLayerHeightRef> layerHeightData = new List<FloorTileLayerHeightRef>();
                        int[] heightData = new int[4];
                        // Starts from the layer's current render heights, and only the two corners
                        // on the shared edge change. For example, a neighbour to the north gives
                        // its south corners 2 and 3 to this layer's north corners 0 and 1.
                        Array.Copy(tempLayer.renderUpperHeightData, heightData, heightData.Length);
                        if (dir == FloorIntVector2.NORTH)
                        {
                            heightData[0] = neighbourLayer.upperHeightData[2];
                            heightData[1] = neighbourLayer.upperHeightData[3];
                        }
                        else if (dir == FloorIntVector2.EAST)
                        {
                            heightData[1] = neighbourLayer.upperHeightData[0];
                            heightData[3] = neighbourLayer.upperHeightData[2];
                        }
                        else if (dir == FloorIntVector2.SOUTH)
                        {
                            heightData[2] = neighbourLayer.upperHeightData[0];
                            heightData[3] = neighbourLayer.upperHeightData[1];
                        }
                        else if (dir == FloorIntVector2.WEST)
                        {
                            heightData[0] = neighbourLayer.upperHeightData[1];
                            heightData[2] = neighbourLayer.upperHeightData[3];
                        }

                        layerHeightData.Add(new FloorTileLayerHeightRef() { layerRef = tempLayer.GetRef(), cornerHeights = heightData });

                        Game.instance.RecordUserCommand(new DoSculptUserCommand(layerHeightData), player);
                    }
                }
            }
        }

        if (dirtyFreedFloorTileLayers.Count > 0)
        {
            priorityHighJobs.Enqueue(JobType.CheckFreedFloorTileLayer);
        }
    }

    /// <summary>
    /// Lays a closed loop of dirt roads around the HQ flag. The eight offsets, whose first and last
    /// are both the flag itself, are rotated by the HQ rotation. Each consecutive pair, seven in
    /// all, is joined when both ends are valid flag positions and neither is reserved.
    /// </summary>
    void BuildInitialRoads(FloorTileLayer baseFlagLayer)
    {
        List<FloorIntVector2> relRoadFlagCoords = new List<FloorIntVector2>();
        relRoadFlagCoords.Add(new FloorIntVector2(0, 0));
        relRoadFlagCoords.Add(new FloorIntVector2(2, 1));
        relRoadFlagCoords.Add(new FloorIntVector2(2, 4));
        relRoadFlagCoords.Add(new FloorIntVector2(2, 7));
        relRoadFlagCoords.Add(new FloorIntVector2(-2, 7));
        relRoadFlagCoords.Add(new FloorIntVector2(-2, 4));
        relRoadFlagCoords.Add(new FloorIntVector2(-2, 1));
        relRoadFlagCoords.Add(new FloorIntVector2(0, 0));

        List<FloorIntVector2> clonedRelRoadFlagCoords = relRoadFlagCoords;
        int flagCount = clonedRelRoadFlagCoords.Count;
        for (int i = 0; i < flagCount - 1; i++)
        {
            FloorIntVector2 relRoadFlags0Coord = clonedRelRoadFlagCoords[i];
            FloorIntVector2 coord = player.headquarters.flag.occupierData.mainBaseLayer.coord + (FloorIntVector2.Rotate(relRoadFlags0Coord, player.headquarters.occupierData.rotation));
            FloorTileLayer layer0 = Game.instance.floorData.GetLandLayer(coord);

            FloorIntVector2 relRoadFlags1Coord = clonedRelRoadFlagCoords[i + 1];
            FloorIntVector2 coord2 = player.headquarters.flag.occupierData.mainBaseLayer.coord + (FloorIntVector2.Rotate(relRoadFlags1Coord, player.headquarters.occupierData.rotation));
            FloorTileLayer layer1 = Game.instance.floorData.GetLandLayer(coord2);

            if (layer0 != null && layer1 != null && Game.instance.IsValidFlagPosition(player, layer0, ref ReusableData.tempValidityResult) && Game.instance.IsValidFlagPosition(player, layer1, ref ReusableData.tempValidityResult))
            {
                if (layer1 != null && !allReservedCoordsHash.Contains(layer0.coord) && !allReservedCoordsHash.Contains(layer1.coord))
                {
                    List<FloorTileLayer> floorTileLayerRoadRoute = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteForRoads(player, null, layer0, layer1, 1);
                    if (floorTileLayerRoadRoute.Count > 0)
                    {
                        Game.instance.RecordUserCommand(new CreateRoadUserCommand(LandRouteID.DIRT_ROAD, floorTileLayerRoadRoute), player);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lays starter roads outward from the HQ flag. relDirs1 gives a start tile per direction,
    /// relDirs0 a 3-tile step, and relDirsAll the unit direction, all rotated by the HQ rotation.
    /// The forward start tile is joined to the HQ flag first. Then up to seven 3-tile steps lay
    /// road segments, and up to four single-tile paths continue in the same direction from the last
    /// road end.
    /// </summary>
    void BuildInitialRoads2()
    {
        FloorTileLayer baseLayer = player.headquarters.flag.layer;
        List<FloorIntVector2> relDirs0 = new List<FloorIntVector2>()
        {
            { new FloorIntVector2(0, -3) },
            { new FloorIntVector2(-3, 0) },
            { new FloorIntVector2(0, 3) },
            { new FloorIntVector2(3, 0) }
        };

        List<FloorIntVector2> relDirs1 = new List<FloorIntVector2>()
        {
            { new FloorIntVector2(0, 0) },
            { new FloorIntVector2(-2, 1) },
            { new FloorIntVector2(0, 0) },
            { new FloorIntVector2(2, 1) }
        };

        List<FloorIntVector2> relDirsAll = new List<FloorIntVector2>()
        {
            { new FloorIntVector2(0, -1) },
            { new FloorIntVector2(-1, 0) },
            { new FloorIntVector2(0, 1) },
            { new FloorIntVector2(1, 0) }
        };

        int relDirCount = relDirsAll.Count;
        for (int index = 0; index < relDirCount; index++)
        {
            FloorIntVector2 relDir = relDirsAll[index];
            FloorIntVector2 relDirs0Coord = FloorIntVector2.Rotate(relDirs0[index], player.headquarters.occupierData.rotation.ToRotationInt());
            FloorIntVector2 relDirs1Coord = FloorIntVector2.Rotate(relDirs1[index], player.headquarters.occupierData.rotation.ToRotationInt());

            relDir.Rotate(player.headquarters.occupierData.rotation.ToRotationInt());

            // The direction opposite the HQ rotation is skipped.
            if (relDir == FloorIntVector2.Reverse(player.headquarters.occupierData.rotation))
            {
                continue;
            }

            FloorTileLayer layer1 = Game.instance.floorData.GetLandLayer(baseLayer.coord + relDirs1Coord);
            if (layer1 != null)
            {
                FloorTile floorTile = Game.instance.floorData.GetFloorTile(layer1.coord);
                if (floorTile != null)
                {
                    layer1 = floorTile.GetLandLayer();
                }

                if (layer1 != null)
                {
                    if (baseLayer != null && !allReservedCoordsHash.Contains(layer1.coord) && !allReservedCoordsHash.Contains(baseLayer.coord))
                    {
                        if (relDir == player.headquarters.occupierData.rotation)
                        {
                            List<FloorTileLayer> floorTileLayerRoadRoute = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteForRoads(player, null, layer1, baseLayer, 1);
                            if (floorTileLayerRoadRoute.Count > 0)
                            {
                                Game.instance.RecordUserCommand(new CreateRoadUserCommand(LandRouteID.DIRT_ROAD, floorTileLayerRoadRoute), player);
                            }
                        }

                        FloorTileLayer newLayer = null;

                        int length = 0;
                        while (length++ < 7)
                        {
                            FloorIntVector2 checkCoord = layer1.coord + relDirs0Coord;
                            FloorTile floorTile1 = Game.instance.floorData.GetFloorTile(checkCoord);
                            if (floorTile1 != null)
                            {
                                FloorTileLayer newLayer1 = floorTile1.GetLandLayer();

                                // A step only counts on land that is not sand, is a valid flag
                                // position, and is not reserved at either end.
                                if (newLayer1 != null && newLayer1.terrainType1 != TerrainId.Sand && Game.instance.IsValidFlagPosition(player, newLayer1, ref tempValidityResult) && !allReservedCoordsHash.Contains(layer1.coord) && !allReservedCoordsHash.Contains(newLayer1.coord))
                                {
                                    List<FloorTileLayer> floorTileLayerRoadRoute = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteForRoads(player, null, layer1, newLayer1, 1);
                                    if (floorTileLayerRoadRoute.Count > 0)
                                    {
                                        // A segment is recorded only when its start is routed to
                                        // the HQ flag, building a footpath first if needed. The
                                        // segment's end tile becomes the point the extension
                                        // starts from.
                                        bool hasPath0 = RoutePathfinder.FindPathFlagToFlag(player.headquarters.flag, layer1.flag);
                                        if (!hasPath0)
                                        {
                                            hasPath0 = BuildPathToNearestLandRoute(player.headquarters, layer1);
                                        }

                                        if (hasPath0)
                                        {
                                            newLayer = floorTileLayerRoadRoute[floorTileLayerRoadRoute.Count - 1];
                                            Game.instance.RecordUserCommand(new CreateRoadUserCommand(LandRouteID.DIRT_ROAD, floorTileLayerRoadRoute), player);
                                        }
                                    }

                                    layer1 = newLayer1;
                                }
                            }
                        }

                        if (newLayer != null)
                        {
                            // Each of the four steps needs an owned, unoccupied land layer, and
                            // newLayer advances only when one is found.
                            for (int step = 0; step < 4; step++)
                            {
                                FloorTileLayer checkLayer = Game.instance.floorData.GetLandLayer(newLayer.coord + relDir);
                                if (checkLayer != null && checkLayer.parentTile.owner == player)
                                {
                                    if (checkLayer.IsUnoccupied())
                                    {
                                        Game.instance.RecordUserCommand(new CreatePathUserCommand(0, new List<FloorTileLayer>() { newLayer, checkLayer }), player);
                                        newLayer = checkLayer;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    bool BuildPathToNearestLandRoute(Entity entity, FloorTileLayer entranceLayer)
    {
        return BuildPathToNearestLandRoute(entity, entranceLayer, ref foundFlag);
    }

    /// <summary>
    /// Searches for a route within 40 from the entrance to the nearest road and records it as a
    /// path of the player's current path type, clearing the entity's retry count. Each failure adds
    /// one to that count. The eleventh consecutive failure, with the count already at 10, clears
    /// the count and destroys and blocks the site of a building; completed watchtowers are spared.
    /// </summary>
    bool BuildPathToNearestLandRoute(Entity entity, FloorTileLayer entranceLayer, ref Flag resultFlag)
    {
        Log("PATH", "entity:" + entity + ", entranceLayer:" + entranceLayer);
        FloorTileLayerPathfinder.CalculateNearestAvailableRoad(shortestRouteToExistingRoad, player, null, entranceLayer, 40, 8, tempLayersHash, ref resultFlag);
        Log("PATH", "shortestRouteToExistingRoad:" + shortestRouteToExistingRoad.PrintInlineList());
        if (shortestRouteToExistingRoad.Count > 0)
        {
            Game.instance.RecordUserCommand(new CreatePathUserCommand(player.GetCurrentPathTypeId(), shortestRouteToExistingRoad), player);
            entityCheckCountDict.Remove(entity.uid);
            return true;
        }

        int tries = 0;
        entityCheckCountDict.TryGetValue(entity.uid, out tries);

        // For example, failures one to ten store counts 1 to 10. Only on the next failure does
        // this branch run.
        if (tries >= 10)
        {
            entityCheckCountDict.Remove(entity.uid);
            if (entity.type == EntityInfo.Type.BUILDING)
            {
                Building building = entity as Building;

                if (building.typeId != BuildingID.Watchtower || building.IsUnderConstruction())
                {
                    DestroyAndBlockLocationForBuilding(building);
                }
            }
        }
        else
        {
            entityCheckCountDict[entity.uid] = tries + 1;
        }
        return false;
    }

    /// <summary>
    /// Keeps its slot in the default queue by re-queuing and does no other work.
    /// </summary>
    void CheckBuildingItemDistances()
    {
        priorityDefaultJobs.Enqueue(JobType.CheckBuildingItemDistances);
    }

    /// <summary>
    /// Low-priority loop. With no road layer yet and a shaft mine on stone, a road layer is built
    /// within 15 of the HQ. If units are blocked, it is built near the first blocked unit that
    /// still exists instead, and only one unit is tried per run.
    /// </summary>
    void CheckRoadLayer()
    {
        priorityLowJobs.Enqueue(JobType.CheckRoadLayer);

        if (player.buildingCountDict[BuildingID.Road_Layer] == 0)
        {
            bool hasStoneMine = false;
            int max = player.buildingsDict[BuildingID.Shaft_Mine].Count;
            int i = max;
            while (i-- > 0)
            {
                Building mine = player.buildingsDict[BuildingID.Shaft_Mine][i];
                if ((mine.productionData as BuildingProductionMountainMineData).targetNaturalResourceTypeId == NaturalResourceID.STONE)
                {
                    hasStoneMine = true;
                    break;
                }
            }

            if (hasStoneMine)
            {
                if (player.blockedRoadsUnitUIdsHash.Count == 0)
                {
                    bool built = TryBuildBuildingClosestToLayer(BuildingID.Road_Layer, player.headquarters.occupierData.mainBaseLayer, 15);
                    if (built)
                    {
                        Log("ROAD LAYER", "trying to build road layer near HQ - success!");
                    }
                    else
                    {
                        Log("ROAD LAYER", "trying to build road layer near HQ - failed");
                    }
                }
                else
                {
                    foreach (int unitUId in player.blockedRoadsUnitUIdsHash)
                    {
                        Unit unit = Game.instance.GetEntityByUId<Unit>(unitUId);
                        if (unit != null)
                        {
                            bool built = TryBuildBuildingClosestToLayer(BuildingID.Road_Layer, unit.locomotorData.currentLayer, 15);
                            if (built)
                            {
                                Log("ROAD LAYER", string.Format("trying to build road layer near unit:{0} - success", unit.locomotorData.currentLayer.coord));
                            }
                            else
                            {
                                Log("ROAD LAYER", string.Format("trying to build road layer near unit:{0} - failed", unit.locomotorData.currentLayer.coord));
                            }
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans owned tiles from the saved cursor, at most 250 tiles per run. A path tile not
    /// connected to a building, the border or something harvestable is destroyed. Buildings and
    /// structures whose destruction has completed get a final destroy command. The cursor wraps to
    /// 0 at the end of the list.
    /// </summary>
    void CheckRedundantPaths()
    {
        Log("REDUNDANT PATHS", "start - currentTileCheckIndex:" + currentTileCheckIndex + ", player.ccOwnedTileCoords:" + player.ccOwnedTileCoords.Count);
        priorityDefaultJobs.Enqueue(JobType.CheckRedundantPaths);

        int maxCalc = 250;
        int maxDestroy = 10;
        int count = player.ccOwnedTileCoords.Count;
        while (count > 0 && maxCalc-- > 0 && maxDestroy > 0 && currentTileCheckIndex < count)
        {
            FloorTileLayer layerToCheck = Game.instance.floorData.GetLandLayer(player.ccOwnedTileCoords[currentTileCheckIndex]);
            if (layerToCheck.landRouteTypeId.IsPath() && layerToCheck.parentTile.owner == player)
            {
                if (FloorTileLayerPathfinder.IsPathTileConnectedToBuildingOrBorderOrHarvestable(player, layerToCheck) == false)
                {
                    Game.instance.RecordUserCommand(new DestroyPathTileUserCommand(layerToCheck), player);
                }
                // maxDestroy counts every owned path tile examined, destroyed or not, so a run
                // stops after 10 such tiles.
                maxDestroy--;
            }

            if (layerToCheck.HasOccupier(out Building building))
            {
                if (building.state == Building.State.DESTRUCTION_COMPLETE)
                {
                    Game.instance.RecordUserCommand(new DestroyBuildingUserCommand(building), player);
                }
            }
            else if (layerToCheck.HasOccupier(out Structure structure))
            {
                if (structure.state == Structure.State.DESTRUCTION_COMPLETE)
                {
                    Game.instance.RecordUserCommand(new DestroyStructureUserCommand(structure), player);
                }
            }

            currentTileCheckIndex += 1;
            if (currentTileCheckIndex >= count)
            {
                currentTileCheckIndex = 0;
            }
        }
    }

    /// <summary>
    /// Default loop. Buildings without a flag get a path. A building whose nearest flag route is
    /// longer than 6 (and not int.MaxValue), or that just got a path, gets a 4-tile road from the
    /// found flag or from one of its own flags, and falls back to another path if no road is made.
    /// Standalone flags are then checked for removal.
    /// </summary>
    public void CheckBuildingFlags()
    {
        priorityDefaultJobs.Enqueue(JobType.CheckBuildingFlags);

        // Connect buildings that have no flag or are far from the road network.
        //
        int i = player.buildings.Count;
        while (i-- > 0)
        {
            Building building = player.buildings[i];
            bool builtPath = false;
            // This local shadows the field, so each building starts with no found flag.
            Flag foundFlag = null;
            if (building.flags.Count == 0)
            {
                builtPath = BuildPathToNearestLandRoute(building, building.occupierData.GetMainEntranceLayer(), ref foundFlag);
            }
            // For example, a route length of 7 qualifies, while 6 does not.
            if ((building.nearestFlagRouteLength > 6 && building.nearestFlagRouteLength < int.MaxValue) || builtPath)
            {
                bool built = false;

                if (foundFlag != null)
                {
                    built = TryMakeNewRoadToLayer(foundFlag.occupierData.mainBaseLayer, building);
                }
                else
                {
                    int a = building.flags.Count;
                    while (a-- > 0)
                    {
                        if (TryMakeNewRoadToLayer(building.flags[a].occupierData.mainBaseLayer, building))
                        {
                            built = true;
                            break;
                        }
                    }
                }

                if (built == false)
                {
                    BuildPathToNearestLandRoute(building, building.occupierData.GetMainEntranceLayer());
                }
            }
        }

        // Destroy stale standalone flags
        //
        i = player.flags.Count;
        while (i-- > 0)
        {
            Flag flag = player.flags[i];
            if (!flag.isDestroyed)
            {
                // Only flags older than 5000 ticks with at most one outgoing connection are
                // considered for removal.
                if (Game.instance.gameTick - flag.lifetimeStatsData.creationTick > 5000)
                {
                    if (flag.outgoingTransportConnections.Count <= 1)
                    {
                        bool isValid = true;
                        foreach (FloorIntVector2 dir in FloorIntVector2.GetDirections())
                        {
                            // A point 4 tiles away on another owner's tile keeps the flag. Off-map
                            // points do not count against it, and flags within 6 of the HQ are
                            // always kept.
                            FloorTileLayer checkLayer = Game.instance.floorData.GetLandLayer(flag.occupierData.mainBaseLayer.coord + dir * 4);
                            if (checkLayer != null && checkLayer.parentTile.owner != player)
                            {
                                isValid = false;
                            }
                        }

                        if (isValid && FloorIntVector2.VeryCheapDistance(flag.occupierData.mainBaseLayer.coord, player.headquarters.occupierData.mainBaseLayer.coord) > 6)
                        {
                            Game.instance.RecordUserCommand(new DestroyFlagUserCommand(flag), player);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Routes for roads from the flag layer to the building's entrance. It needs at least four
    /// tiles in that route and builds a road over only the first four.
    /// </summary>
    bool TryMakeNewRoadToLayer(FloorTileLayer flagLayer, Building building)
    {
        List<FloorTileLayer> floorTileLayerRoadRoute = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteForRoads(player, null, flagLayer, building.occupierData.GetMainEntranceLayer(), -1);
        if (floorTileLayerRoadRoute.Count >= 4)
        {
            List<FloorTileLayer> shortList = new List<FloorTileLayer>();
            for (int i = 0; i < 4; i++)
            {
                shortList.Add(floorTileLayerRoadRoute[i]);
            }

            Game.instance.RecordUserCommand(new CreateRoadUserCommand(player.GetCurrentRoadTypeId(), shortList), player);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Copies the player's flags without any flag on the target coord, stores each flag's distance
    /// in its aiTempDist, and sorts by that distance descending, so the farthest flag comes first.
    /// </summary>
    List<Flag> GetNearestFlags(FloorTileLayer targetLayer)
    {
        List<Flag> flags = new List<Flag>(player.flags);
        int i = flags.Count;
        while (i-- > 0)
        {
            Flag flag = flags[i];
            if (flag.layer.coord == targetLayer.coord)
            {
                flags.RemoveAt(i);
                continue;
            }
            flag.aiTempDist = FloorIntVector2.VeryCheapDistance(targetLayer.coord, flag.layer.coord);
        }
        flags.Sort((Flag f1, Flag f2) => f2.aiTempDist.CompareTo(f1.aiTempDist));
        return flags;
    }

    /// <summary>
    /// Both end flags are queued; the job is queued only if the queue was empty before.
    /// </summary>
    public void OnPathDestroyed(LandRoute doomedPath)
    {
        int prevCount = dirtyConnectedCheckFlags.Count;
        dirtyConnectedCheckFlags.Enqueue(doomedPath.flag1);
        dirtyConnectedCheckFlags.Enqueue(doomedPath.flag2);

        if (prevCount == 0)
        {
            priorityHighJobs.Enqueue(JobType.CheckConnectedFlags);
        }
    }

    /// <summary>
    /// Handles up to 10 flags per run. A live flag with no route to the HQ flag gets a footpath
    /// attempt. If it is still cut off, it is destroyed and the run stops, leaving the rest queued
    /// for the re-queued job.
    /// </summary>
    void CheckConnectedFlags()
    {
        int checkCount = Mathf.Min(10, dirtyConnectedCheckFlags.Count);

        while (checkCount-- > 0)
        {
            Flag checkFlag = dirtyConnectedCheckFlags.Dequeue();
            if (checkFlag != null)
            {
                if (!checkFlag.isDestroyed)
                {
                    if (player.headquarters.flag != null)
                    {
                        if (RoutePathfinder.FindPathFlagToFlag(checkFlag, player.headquarters.flag) == false)
                        {
                            Debug.Log("#NO ROUTE# no rotue for flag:" + checkFlag);
                            BuildPathToNearestLandRoute(checkFlag, checkFlag.occupierData.mainBaseLayer);
                            if (RoutePathfinder.FindPathFlagToFlag(checkFlag, player.headquarters.flag) == false)
                            {
                                ReusableData.tempFlags.Clear();
                                checkFlag.GetConnectedFlags(ReusableData.tempFlags);

                                Game.instance.RecordUserCommand(new DestroyFlagUserCommand(checkFlag), player);
                                break;
                            }
                        }
                    }
                }
            }
        }

        if (dirtyConnectedCheckFlags.Count > 0)
        {
            priorityHighJobs.Enqueue(JobType.CheckConnectedFlags);
        }
    }

    /// <summary>
    /// Prints only while DevTools is on, tagged with the category, the player's game id and the
    /// tick.
    /// </summary>
    void Log(string category, string msg)
    {
        if (ResourceSingleton<DevTools>.Instance.isOn)
        {
            string content = string.Format("#AI {0}# [{1} {2}]: {3}", category, player.gameId, Game.instance.gameTick, msg);
            Debug.Log(content);
        }
    }

    /// <summary>
    /// Reschedules itself first, then runs one job if the queue has any. The default and low
    /// methods follow the same pattern with their own intervals and timestamp types.
    /// </summary>
    public void ProcessPriorityHigh()
    {
        int nextTimeToTick = JOB_PRIORITY_HIGH_INTERVAL;
        switch (scenarioDifficulty)
        {
            case ScenarioDifficulty.CASUAL:
                nextTimeToTick *= 4;
                break;
        }
        Game.instance.MarkNextPlayerTimestamp(player, Game.instance.gameTick + nextTimeToTick, PlayerTimestampLookup.Type.AI_PRIORITY_HIGH);

        JobType job = JobType._None;
        if (priorityHighJobs.Count > 0)
        {
            job = priorityHighJobs.Dequeue();
            ProcessJob(job);
        }
    }

    public void ProcessPriorityDefault()
    {
        int nextTimeToTick = JOB_PRIORITY_DEFAULT_INTERVAL;
        switch (scenarioDifficulty)
        {
            case ScenarioDifficulty.CASUAL:
                nextTimeToTick *= 4;
                break;
        }
        Game.instance.MarkNextPlayerTimestamp(player, Game.instance.gameTick + nextTimeToTick, PlayerTimestampLookup.Type.AI_PRIORITY_UI);

        JobType job = JobType._None;
        if (priorityDefaultJobs.Count > 0)
        {
            job = priorityDefaultJobs.Dequeue();
            ProcessJob(job);
        }
    }

    public void ProcessPriorityLow()
    {
        int nextTimeToTick = JOB_PRIORITY_LOW_INTERVAL;
        switch (scenarioDifficulty)
        {
            case ScenarioDifficulty.CASUAL:
                nextTimeToTick *= 4;
                break;
        }
        Game.instance.MarkNextPlayerTimestamp(player, Game.instance.gameTick + nextTimeToTick, PlayerTimestampLookup.Type.AI_PRIORITY_LOW);

        JobType job = JobType._None;
        if (priorityLowJobs.Count > 0)
        {
            job = priorityLowJobs.Dequeue();
            ProcessJob(job);
        }
    }

    /// <summary>
    /// Dispatches by job type and logs any job that takes more than 0.1 seconds of real time.
    /// </summary>
    void ProcessJob(JobType job)
    {
        float t0 = Time.realtimeSinceStartup;
        switch (job)
        {
            case JobType.CheckFishingHutLocations: CheckFishingHutLocations(); break;
            case JobType.CheckMilitary: CheckMilitary(); break;
            case JobType.CheckResourceBalance: CheckResourceBalance(); break;
            case JobType.CheckNaturalResources: CheckNaturalResources(); break;
            case JobType.CheckFarmFields: CheckFarmFields(); break;
            case JobType.CheckForestryLayers: CheckForestryLayers(); break;
            case JobType.ProcessNewTerritory: ProcessNewTerritory(); break;
            case JobType.CheckFreedFloorTileLayer: CheckFreedFloorTileLayer(); break;
            case JobType.CheckItemDemands: CheckItemDemands(); break;
            case JobType.CheckPlayerRelationships: CheckPlayerRelationships(); break;
            case JobType.CheckConnectedFlags: CheckConnectedFlags(); break;
            case JobType.CheckBuildingFlags: CheckBuildingFlags(); break;
            case JobType.CheckTechResearch: CheckTechResearch(); break;
            case JobType.CheckMountainMineLocations: CheckMountainMineLocations(); break;
            case JobType.CheckRedundantPaths: CheckRedundantPaths(); break;
            case JobType.CheckBuildingItemDistances: CheckBuildingItemDistances(); break;
            case JobType.CheckPotentialSheepFarmLocations: ProcessTargetPotentialSheepFarmLocations(); break;
            case JobType.CheckRoadLayer: CheckRoadLayer(); break;
            case JobType.RunInitialProcess: RunInitialProcess(); break;
        }
        float t1 = Time.realtimeSinceStartup;

        if (t1 - t0 > 0.1f)
        {
            this.Log("JOB WARNING", "player:" + player.gameId + ", Job:" + job + " took:" + (t1 - t0));
        }
    }

    /// <summary>
    /// Writes state in a fixed order that Deserialise reads back field by field, so adding or
    /// reordering a field here needs the same change there. Entity queues are written by uid and
    /// layers by ref or coord, which is why Deserialise reads them into the pp collections.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(priorityHighJobs, buffer, offset);
        offset = DataEncoder.Encode(priorityDefaultJobs, buffer, offset);
        offset = DataEncoder.Encode(priorityLowJobs, buffer, offset);

        // potentialFishingHutLayers
        offset = DataEncoder.Encode(potentialFishingHutBuildingSpecs, buffer, offset);
        offset = DataEncoder.Encode(potentialFishingHutCoordsHash, buffer, offset);
        offset = DataEncoder.EncodeEntities(dirtyFishes, buffer, offset);

        // dirtyMountainNaturalResourceMines
        offset = DataEncoder.Encode(potentialMountainMineBuildingSpecs, buffer, offset);
        offset = DataEncoder.Encode(potentialMountainMineCoordsHash, buffer, offset);
        offset = DataEncoder.EncodeEntities(dirtyMountainNaturalResourceMines, buffer, offset);

        // reservedCoordsHash
        offset = DataEncoder.Encode(allReservedCoordsHash, buffer, offset);

        offset = DataEncoder.EncodeEntities(dirtyFarms, buffer, offset);

        offset = DataEncoder.Encode(queuedTargetPotentialSheepFarmFloorTileLayers, buffer, offset);
        offset = DataEncoder.Encode(nextSheepFarmProductionBalance, buffer, offset);

        offset = DataEncoder.EncodeList(targetLumberjackFloorTileLayers, buffer, offset);
        offset = DataEncoder.EncodeEntities(dirtyForestries, buffer, offset);

        offset = DataEncoder.EncodeList(activeItemBalanceCheckWeightings, buffer, offset);
        offset = DataEncoder.Encode(addedConsumptionBalanceCheckItemTypeIds, buffer, offset);
        offset = DataEncoder.Encode(addedConsumptionBalanceCheckItemCategories, buffer, offset);

        offset = DataEncoder.Encode(zzz_availableCheckNaturalResourceTypeIds, buffer, offset);
        offset = DataEncoder.Encode(zzz_naturalResourceAvailabilityIterator, buffer, offset);

        offset = DataEncoder.EncodeEntities(dirtyMilitaryBuildings, buffer, offset);
        offset = DataEncoder.EncodeList(territoryExpansionWeightings, buffer, offset);
        offset = DataEncoder.EncodeEntities(newMilitaryBuildings, buffer, offset);

        offset = DataEncoder.Encode(dirtyFreedFloorTileLayers, buffer, offset);

        offset = DataEncoder.EncodeEntities(dirtyConnectedCheckFlags, buffer, offset);

        offset = DataEncoder.EncodePlayers(dirtyPlayerRelationships, buffer, offset);
        offset = DataEncoder.EncodePlayers(dirtyPlayerRelationshipsHash, buffer, offset);

        offset = DataEncoder.EncodeFloorTiles(newlyOwnedFloorTiles, buffer, offset);

        offset = DataEncoder.Encode(naturalResourceGroupBuildingUIdsDict, buffer, offset);
        offset = DataEncoder.EncodeIntIntDict(buildingUIdNaturalResourceGroupIdAssignmentDict, buffer, offset);

        offset = DataEncoder.EncodeList(techResearchWeightings, buffer, offset);

        offset = DataEncoder.EncodeIntIntDict(entityCheckCountDict, buffer, offset);
        offset = DataEncoder.Encode(blockedBuildingTypeLocationsHashDict, buffer, offset);

        offset = DataEncoder.EncodeIntIntDict(farmLastAutoDrawDict, buffer, offset);

        offset = DataEncoder.EncodeIntIntDict(storehouseBuildingUIdDict, buffer, offset);
        offset = DataEncoder.Encode(forestryReservedCoordDict, buffer, offset);

        offset = DataEncoder.Encode(currentTileCheckIndex, buffer, offset);

        offset = DataEncoder.Encode(scenarioDifficulty, buffer, offset);
        offset = DataEncoder.Encode(processJobCounter, buffer, offset);

        offset = DataEncoder.EncodeList(potentialSheepFarmLocations, buffer, offset);
        offset = DataEncoder.Encode(initialProcessCount, buffer, offset);

        return offset;
    }


    /// <summary>
    /// Reads in Serialise's order. Fields that the save's bundle version predates are not read, so
    /// they keep their initialised values. OnPostDeserialise must run afterwards to rebuild the
    /// entity queues and layer lists.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out priorityHighJobs, buffer, offset);
        offset = DataEncoder.Decode(out priorityDefaultJobs, buffer, offset);

        if (Game.instance.currentBundleVersion >= 301)
        {
            offset = DataEncoder.Decode(out priorityLowJobs, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 241)
        {
            offset = DataEncoder.Decode(out potentialFishingHutBuildingSpecs, buffer, offset);
        }
        else
        {
            offset = DataEncoder.Decode(out zzz_ppPotentialFishingHutLayerRefs, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 246)
        {
            offset = DataEncoder.Decode(out potentialFishingHutCoordsHash, buffer, offset);
        }
        offset = DataEncoder.DecodeEntities(out ppDirtyFishUIds, buffer, offset);

        if (Game.instance.currentBundleVersion >= 246)
        {
            offset = DataEncoder.Decode(out potentialMountainMineBuildingSpecs, buffer, offset);
            offset = DataEncoder.Decode(out potentialMountainMineCoordsHash, buffer, offset);
            offset = DataEncoder.DecodeEntities(out ppDirtyNaturalResourceMountainMinesUIds, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 246)
        {
            offset = DataEncoder.Decode(out allReservedCoordsHash, buffer, offset);
        }

        offset = DataEncoder.DecodeEntities(out ppDirtyFarmUIds, buffer, offset);

        offset = DataEncoder.Decode(out ppTargetSheepFarmFloorTileLayers, buffer, offset);
        offset = DataEncoder.Decode(out nextSheepFarmProductionBalance, buffer, offset);

        offset = DataEncoder.DecodeList(out targetLumberjackFloorTileLayers, buffer, offset);
        offset = DataEncoder.DecodeEntities(out ppDirtyForestryUIds, buffer, offset);

        offset = DataEncoder.DecodeList(out activeItemBalanceCheckWeightings, buffer, offset);
        offset = DataEncoder.Decode(out addedConsumptionBalanceCheckItemTypeIds, buffer, offset);
        offset = DataEncoder.Decode(out addedConsumptionBalanceCheckItemCategories, buffer, offset);

        offset = DataEncoder.Decode(out zzz_availableCheckNaturalResourceTypeIds, buffer, offset);
        offset = DataEncoder.Decode(out zzz_naturalResourceAvailabilityIterator, buffer, offset);

        offset = DataEncoder.DecodeEntities(out ppDirtyMilitaryBuildingUIds, buffer, offset);
        if (Game.instance.currentBundleVersion >= 135)
        {
            offset = DataEncoder.DecodeList(out territoryExpansionWeightings, buffer, offset);
        }
        if (Game.instance.currentBundleVersion < 135)
        {
            offset = DataEncoder.DecodeFloorTiles(out zzz_ppTargetMilitaryFloorTilesCoords, buffer, offset);
        }
        offset = DataEncoder.DecodeEntities(out ppNewMilitaryBuildingUIds, buffer, offset);

        offset = DataEncoder.Decode(out ppDirtyFreedFloorTileLayerRefs, buffer, offset);

        offset = DataEncoder.DecodeEntities(out ppDirtyConnectedCheckFlagUIds, buffer, offset);

        offset = DataEncoder.DecodePlayers(out ppDirtyPlayerRelationshipGameIds, buffer, offset);
        offset = DataEncoder.DecodePlayers(out ppDirtyPlayerRelationshipHashGameIds, buffer, offset);

        if (Game.instance.currentBundleVersion < 241)
        {
            offset = DataEncoder.DecodeFloorTiles(out zzz_ppNewlyOwnedFloorTileCoords, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 246)
        {
            offset = DataEncoder.DecodeFloorTiles(out ppNewlyOwnedFloorTileCoords, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 238)
        {
            offset = DataEncoder.Decode(out naturalResourceGroupBuildingUIdsDict, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 292)
        {
            offset = DataEncoder.DecodeIntIntDict(out buildingUIdNaturalResourceGroupIdAssignmentDict, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 248)
        {
            offset = DataEncoder.DecodeList(out techResearchWeightings, buffer, offset);
        }

        // The retry dictionary changed encoding: DecodeEnumIntDict is used from 248 up to 330, and
        // DecodeIntIntDict from 331 on.
        if (Game.instance.currentBundleVersion >= 248 && Game.instance.currentBundleVersion < 331)
        {
            offset = DataEncoder.DecodeEnumIntDict(out entityCheckCountDict, buffer, offset);
        }
        else if (Game.instance.currentBundleVersion >= 331)
        {
            offset = DataEncoder.DecodeIntIntDict(out entityCheckCountDict, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 248)
        {
            offset = DataEncoder.Decode(out blockedBuildingTypeLocationsHashDict, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 301)
        {
            offset = DataEncoder.DecodeIntIntDict(out farmLastAutoDrawDict, buffer, offset);

            offset = DataEncoder.DecodeIntIntDict(out storehouseBuildingUIdDict, buffer, offset);
            if (Game.instance.currentBundleVersion >= 348)
            {
                offset = DataEncoder.Decode(out forestryReservedCoordDict, buffer, offset);
            }

            offset = DataEncoder.Decode(out currentTileCheckIndex, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 291)
        {
            offset = DataEncoder.Decode(out scenarioDifficulty, buffer, offset);
            offset = DataEncoder.Decode(out processJobCounter, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 347)
        {
            offset = DataEncoder.DecodeList(out potentialSheepFarmLocations, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 348)
        {
            offset = DataEncoder.Decode(out initialProcessCount, buffer, offset);
        }

        return offset;
    }

}
