/*
 * An AI job that gets a player's first and second research workshops built and then keeps them
 * researching, upgrading and unblocked. Building events raise or lower the job's priority and
 * register items the logic should treat as active. Process handles one of three cases per call:
 * placing a workshop near a weighted candidate location, upgrading a workshop, or starting or
 * cancelling a tech on one. Tech candidates are kept as per-tech weightings that are re-scored and
 * sorted before each pick. Buildings already used as location candidates are stored in
 * triedBuildingsHash and persisted as entity uids, which OnPostDeserialise resolves back into
 * buildings.
 */
using System.Collections.Generic;

public class AI2CheckResearchJob : AI2Job
{
    /// <summary>
    /// Tick span used twice: in CASUAL games as the pause after a research finishes, and as the
    /// idle time after which a stalled research is cancelled.
    /// </summary>
    private const int noWorkTimeFinish = 18000;

    /// <summary>
    /// One entry per tech that was available at creation; an entry is removed once its tech is
    /// started, so each tech is started by this job at most once.
    /// </summary>
    private List<AITechResearchWeighting> techResearchWeightings = new List<AITechResearchWeighting>();
    /// <summary>
    /// Candidate coordinates to place a workshop near; cleared after a successful placement, after
    /// which GetCoordToBuildNear returns FloorIntVector2.ZERO.
    /// </summary>
    private List<AI2BuildLocationWeighting> buildLocationWeightings = new List<AI2BuildLocationWeighting>();
    /// <summary>
    /// Buildings already turned into location candidates; HashSet.Add returning false is what stops
    /// the same mine, sawmill or residence being added twice.
    /// </summary>
    private HashSet<Building> triedBuildingsHash = new HashSet<Building>();
    /// <summary>
    /// Uids read by Deserialise, held only until OnPostDeserialise can look the buildings up.
    /// </summary>
    private HashSet<int> ppTriedBuildingHashUIds;
    /// <summary>
    /// Starts far in the past so the CASUAL cool-down never blocks the first research: at gameTick
    /// 0 the gap is 9999999, well over 18000.
    /// </summary>
    private int lastResearchFinisedTick = -9999999;

    /// <summary>
    /// Type tag for this job; the setter ignores assignments.
    /// </summary>
    public override byte byteTypeId { get { return 17; } set { } }

    /// <summary>
    /// Seeds a weighting for every tech the codex reports as available, plus one build location at
    /// the headquarters with weight and total weight 10.
    /// </summary>
    public override void OnCreation(AI2LogicData logicData, AI2Job.PriorityType priorityType, int startingPriority)
    {
        base.OnCreation(logicData, priorityType, startingPriority);

        List<TechInfo> theValidTechs = new List<TechInfo>();
        Game.instance.codex.GetAvailableTechs(ref theValidTechs);

        foreach (TechInfo techInfo in theValidTechs)
        {
            AITechResearchWeighting techResearchWeighting = new AITechResearchWeighting();
            techResearchWeighting.OnCreation(player, logicData.scenarioDifficulty, techInfo.typeId);
            techResearchWeightings.Add(techResearchWeighting);
        }

        AI2BuildLocationWeighting buildLocationWeighting = new AI2BuildLocationWeighting();
        buildLocationWeighting.coord = logicData.player.headquarters.occupierData.mainBaseLayer.coord;
        buildLocationWeighting.weight = 10;
        buildLocationWeighting.totalWeight = 10;

        buildLocationWeightings.Add(buildLocationWeighting);
    }

    /// <summary>
    /// Deserialise only restores raw data, so the weightings are rebound to the player here and the
    /// stored uids are resolved once entities exist; uids with no matching building are skipped.
    /// </summary>
    public override void OnPostDeserialise(AI2LogicData logicData)
    {
        base.OnPostDeserialise(logicData);

        foreach (var techResearchWeighting in techResearchWeightings)
        {
            techResearchWeighting.OnPostDeserialise(player);
        }

        if (ppTriedBuildingHashUIds != null)
        {
            foreach (int uId in ppTriedBuildingHashUIds)
            {
                var building = Game.instance.GetEntityByUId<Building>(uId);
                if (building != null)
                    triedBuildingsHash.Add(building);
            }
        }
    }

    public override void OnBuildingCreated(Building building)
    {
        base.OnBuildingCreated(building);

        // Each newly created workshop registers planks with the logic as an active item.
        if (building.typeId == BuildingID.Workshop)
            logicData.AddActiveItem(ItemID.PLANKS);
    }

    public override void OnBuildingUpgradeStarted(Building building)
    {
        base.OnBuildingUpgradeStarted(building);

        // A workshop starting its upgrade from level 1 registers level 2 energy as an active item.
        if (building.typeId == BuildingID.Workshop && building.age == Age.LEVEL_1)
            logicData.AddActiveItem(ItemID.ENERGY_L2);
    }

    public override void OnBuildingConstructionComplete(Building building)
    {
        base.OnBuildingConstructionComplete(building);

        // A finished workshop raises priority so the next Process call can start research there.
        if (building.typeId == BuildingID.Workshop)
            SetCurrentPriority(PriorityType.High);
    }

    public override void OnTechResearchStarted(Building building, TechID techTypeId)
    {
        base.OnTechResearchStarted(building, techTypeId);
        // Priority drops while research runs and is raised again when it completes or is
        // cancelled.
        SetCurrentPriority(PriorityType.Low);
    }

    public override void OnTechResearchComplete(TechID techTypeId)
    {
        base.OnTechResearchComplete(techTypeId);
        SetCurrentPriority(PriorityType.High);
        // Recorded for the CASUAL cool-down check in Process.
        lastResearchFinisedTick = Game.instance.gameTick;
    }

    /// <summary>
    /// Always returns true; the outcome is expressed through priority changes and recorded user
    /// commands, and at most one research is started per call.
    /// </summary>
    public override bool Process(ref AI2JobProcessLog processLog)
    {
        int numWorkshops = player.buildingCountDict[BuildingID.Workshop];

        if (numWorkshops == 0)
        {
            // No workshop is attempted until the player has produced some simple food.
            if (!player.HasProducedItemByCategory(Item.Category.FOOD_SIMPLE))
            {
                return true;
            }

            FloorIntVector2 buildLocationNear = GetCoordToBuildNear();

            if (processLog.shouldLog)
                processLog.AddMessage(ReusableData.FormatString("Try At: {0}", buildLocationNear));

            // On failure, one new candidate location is added per call: the first untried surface
            // mine, or if all mines were tried, the first untried sawmill.
            if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Workshop, Age.LEVEL_1, buildLocationNear, 8))
            {
                SetCurrentPriority(AI2Job.PriorityType.Low);
                buildLocationWeightings.Clear();
            }
            else
            {
                SetCurrentPriority(AI2Job.PriorityType.Medium);
                bool addedBuildLocation = false;
                List<Building> buildingList;

                if (player.buildingsDict.TryGetValue(BuildingID.Surface_Mine, out buildingList))
                {
                    foreach (Building building in buildingList)
                    {
                        if (triedBuildingsHash.Add(building))
                        {
                            AI2BuildLocationWeighting buildLocationWeighting = new AI2BuildLocationWeighting();
                            buildLocationWeighting.coord = building.occupierData.mainBaseLayer.coord;
                            buildLocationWeighting.weight = 10;
                            buildLocationWeighting.totalWeight = 10;
                            buildLocationWeightings.Add(buildLocationWeighting);
                            addedBuildLocation = true;

                            break;
                        }
                    }
                }

                if (!addedBuildLocation && player.buildingsDict.TryGetValue(BuildingID.Sawmill, out buildingList))
                {
                    foreach (Building building in buildingList)
                    {
                        if (triedBuildingsHash.Add(building))
                        {
                            AI2BuildLocationWeighting buildLocationWeighting = new AI2BuildLocationWeighting();
                            buildLocationWeighting.coord = building.occupierData.mainBaseLayer.coord;
                            buildLocationWeighting.weight = 10;
                            buildLocationWeighting.totalWeight = 10;
                            buildLocationWeightings.Add(buildLocationWeighting);
                            addedBuildLocation = true;

                            break;
                        }
                    }
                }
            }
        }
        else
        {
            // With exactly one workshop and cider produced, a second workshop is attempted near
            // the weighted candidates.
            if (numWorkshops == 1 && logicData.player.HasProducedItem(ItemID.CIDER))
            {
                FloorIntVector2 buildLocationNear = GetCoordToBuildNear();

                if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Workshop, Age.LEVEL_1, buildLocationNear, 8))
                {
                    SetCurrentPriority(AI2Job.PriorityType.Low);
                    buildLocationWeightings.Clear();
                    return true;
                }
                else
                {
                    List<Building> buildingList = null;
                    SetCurrentPriority(AI2Job.PriorityType.Medium);
                    if (player.buildingsDict.TryGetValue(BuildingID.Residence, out buildingList))
                    {
                        // Walks residences from the newest entry backwards and adds only the first
                        // untried level 2 residence as a candidate.
                        for (int iBuilding = buildingList.Count; iBuilding-- > 0;)
                        {
                            Building building = buildingList[iBuilding];
                            if (building.age == Age.LEVEL_2 && triedBuildingsHash.Add(building))
                            {
                                AI2BuildLocationWeighting buildLocationWeighting = new AI2BuildLocationWeighting();
                                buildLocationWeighting.coord = building.occupierData.mainBaseLayer.coord;
                                buildLocationWeighting.weight = 10;
                                buildLocationWeighting.totalWeight = 10;
                                buildLocationWeightings.Add(buildLocationWeighting);

                                break;
                            }
                        }
                    }
                }
            }

            // CASUAL players idle for noWorkTimeFinish ticks after each finished research; e.g.
            // research finished at tick 40000, so nothing more happens until tick 58000.
            if (logicData.scenarioDifficulty == ScenarioDifficulty.CASUAL)
            {
                SetCurrentPriority(AI2Job.PriorityType.Low);
                if (Game.instance.gameTick - lastResearchFinisedTick < noWorkTimeFinish)
                {
                    return true;
                }
            }

            // Visits workshops from the last list index down to 0; break or return ends the whole
            // pass.
            for (; numWorkshops-- > 0;)
            {
                Building workshopBuilding = player.buildingsDict[BuildingID.Workshop][numWorkshops];

                if (workshopBuilding.techResearchData.CanStartTechResearch())
                {
                    foreach (AITechResearchWeighting weighting in techResearchWeightings)
                    {
                        weighting.Process(logicData);
                    }

                    // Ascending priority, ties by descending tech id, so the reverse scan below
                    // tries the highest priority first and, among equal priorities, the lowest id;
                    // e.g. (2), (5,id 7), (5,id 3) are tried as id 3, id 7, then the priority 2
                    // tech.
                    techResearchWeightings.Sort((AITechResearchWeighting w1, AITechResearchWeighting w2) =>
                    {

                        if (w2.priority == w1.priority)
                            return w2.techTypeId.CompareTo(w1.techTypeId);
                        return w1.priority.CompareTo(w2.priority);
                    });

                    // This building can be updated, as we have the resources, insert an update
                    if (workshopBuilding.CanUpgrade())
                    {
                        // A level 1 workshop is upgraded once MINING_1 and LAND_ROUTES_STONE are
                        // researched, a level 2 one once MINING_2 and BREAD_MAKING_1 are;
                        // upgrading is only ordered with no active research and takes the place of
                        // starting one this call.
                        if (workshopBuilding.age == Age.LEVEL_1 && player.HasResearchedTech(TechID.MINING_1) && player.HasResearchedTech(TechID.LAND_ROUTES_STONE))
                        {
                            if (workshopBuilding.techResearchData.GetActiveResearchProject() == null)
                            {
                                Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(workshopBuilding, true), player);
                                break;
                            }
                        }
                        else if (workshopBuilding.age == Age.LEVEL_2 && player.HasResearchedTech(TechID.MINING_2) && player.HasResearchedTech(TechID.BREAD_MAKING_1))
                        {
                            if (workshopBuilding.techResearchData.GetActiveResearchProject() == null)
                            {
                                Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(workshopBuilding, true), player);
                                break;
                            }
                        }
                    }

                    for (int iTech = techResearchWeightings.Count; iTech-- > 0;)
                    {
                        TechInfo techInfo = techResearchWeightings[iTech].techTypeId.ToInfo();

                        if (workshopBuilding.techResearchData.CanStartTechResearch(techInfo))
                        {
                            bool canStart = true;

                            foreach (Cost cost in techInfo.costs)
                            {
                                // A tech is skipped while any natural resource in its costs has
                                // never been produced by the player.
                                if (cost.itemTypeId.IsNaturalResource() && !player.HasProducedItem(cost.itemTypeId))
                                {
                                    canStart = false;
                                    break;
                                }
                            }

                            if (canStart)
                            {
                                Game.instance.RecordUserCommand(new StartTechResearchUserCommand(workshopBuilding, techInfo.typeId), player);
                                // On HARD, prioritisation of the workshop is turned on for
                                // military techs and off for all others.
                                if (logicData.scenarioDifficulty == ScenarioDifficulty.HARD)
                                {
                                    if (techInfo.category == TechCategory.MILITARY)
                                        Game.instance.RecordUserCommand(new ChangeBuildingPrioritisationUserCommand(workshopBuilding.uid, true), player);
                                    else
                                        Game.instance.RecordUserCommand(new ChangeBuildingPrioritisationUserCommand(workshopBuilding.uid, false), player);
                                }
                                // Removing the started tech keeps it from being picked again; the
                                // index is valid because the list is not re-sorted before this.
                                techResearchWeightings.RemoveAt(iTech);
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    SetCurrentPriority(AI2Job.PriorityType.Low);
                    BuildingTechResearchProject researchProject = workshopBuilding.techResearchData.GetActiveResearchProject();

                    // A lastItemConsumedTick of -1 or less skips the check, so a project that has
                    // never consumed an item is never cancelled here.
                    if (researchProject != null && researchProject.lastItemConsumedTick > -1)
                    {
                        // Cancels when no item was consumed for more than 18000 ticks and nothing
                        // is on its way to the workshop, then raises priority so a new research
                        // can start.
                        if (Game.instance.gameTick - researchProject.lastItemConsumedTick > 18000 && workshopBuilding.incomingStorageData.GetDestinedItemCount() == 0)
                        {
                            Game.instance.RecordUserCommand(new CancelTechResearchUserCommand(workshopBuilding), player);
                            SetCurrentPriority(AI2Job.PriorityType.High);
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Calls ProcessWeight on every candidate and picks the first with the strictly highest total
    /// weight; the winner's total is reset with ClearTotalWeight after it is chosen, which lets
    /// other candidates win later calls.
    /// </summary>
    private FloorIntVector2 GetCoordToBuildNear()
    {
        AI2BuildLocationWeighting bestWeighting = null;
        int highestWeighting = -1;

        foreach (AI2BuildLocationWeighting weighting in buildLocationWeightings)
        {
            weighting.ProcessWeight();

            if (weighting.totalWeight > highestWeighting)
            {
                bestWeighting = weighting;
                highestWeighting = weighting.totalWeight;
            }
        }

        if (bestWeighting == null)
            return FloorIntVector2.ZERO;

        bestWeighting.ClearTotalWeight();

        return bestWeighting.coord;
    }

    /// <summary>
    /// Field order here must match Deserialise exactly, with the base job's data written last.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeList(techResearchWeightings, buffer, offset);
        offset = DataEncoder.EncodeList(buildLocationWeightings, buffer, offset);
        offset = DataEncoder.EncodeEntities(triedBuildingsHash, buffer, offset);
        offset = DataEncoder.Encode(lastResearchFinisedTick, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeList(out techResearchWeightings, buffer, offset);
        offset = DataEncoder.DecodeList(out buildLocationWeightings, buffer, offset);

        // Data with a bundle version below 1421 holds the set in the older building encoding; it
        // is decoded into a local only to advance the offset, leaving triedBuildingsHash empty.
        if (Game.instance.currentBundleVersion < 1421)
        {
            HashSet<Building> triedBuildingsHash;
            offset = DataEncoder.Decode(out triedBuildingsHash, buffer, offset);
        }
        else
        {
            offset = DataEncoder.DecodeEntities(out ppTriedBuildingHashUIds, buffer, offset);
        }

        // The last-research tick is present only from bundle version 754 on; otherwise the field
        // keeps its initial value.
        if (Game.instance.currentBundleVersion >= 754)
            offset = DataEncoder.Decode(out lastResearchFinisedTick, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
