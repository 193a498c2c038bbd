/*
 * Finds and rates spots where the AI could expand its territory with watchtowers, and decides when
 * to build or upgrade them. Military buildings are queued as dirty. Each Process call either
 * handles one queued building, by sampling points around its border to create or replace expansion
 * targets, or reprocesses up to five of the least recently processed targets and then runs
 * TryBuildNewWatchtower. That method can upgrade one military building, applies per-difficulty
 * limits on concurrent construction, and tries to place a level-1 watchtower at the best-weighted
 * targets. The job's priority is High while buildings are queued and drops to Low once every
 * target has been processed at least once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class AI2CheckMilitaryJob : AI2Job
{
    /// <summary>
    /// Despite the name, this is used only as the CheapIntDistance threshold: after a dirty
    /// building is handled, existing targets closer than this to it are reprocessed.
    /// </summary>
    private const int PROCESS_COUNT = 20;
    /// <summary>
    /// In casual difficulty, the minimum number of game days between the latest completed
    /// watchtower and the start of the next one. It is converted with ToTicksFromGameDays where it
    /// is used.
    /// </summary>
    private const int CASUAL_DAYS_BETWEEN_WATCHTOWERS = 14;
    /// <summary>
    /// The work queue, consumed one building per Process call. Entries added through
    /// AddDirtyMilitaryBuilding are also recorded by uid in the set below so they are queued only
    /// once.
    /// </summary>
    private Queue<Building> dirtyMilitaryBuildings;
    private HashSet<int> dirtyMilitaryBuildingUIdHash;
    /// <summary>
    /// Holds the building uids decoded from a save. They are turned into buildings in
    /// OnPostDeserialise, once entities can be looked up.
    /// </summary>
    private Queue<int> ppDirtyMilitaryBuildingUIds;
    /// <summary>
    /// Per-resource weights keyed by NaturalResourceID. They start with only stone weighted, and
    /// OnTechResearchComplete raises the others.
    /// </summary>
    public Dictionary<NaturalResourceID, int> naturalResourceImportanceFactorDict;

    public override byte byteTypeId { get { return (byte)Type.CheckMilitary; } set { } }

    public AI2CheckMilitaryJob()
    {
        dirtyMilitaryBuildings = new Queue<Building>();
        dirtyMilitaryBuildingUIdHash = new HashSet<int>();
        ppDirtyMilitaryBuildingUIds = new Queue<int>();

        // Stone starts at 2 and every other listed resource at 0 until the matching construction
        // tech is researched.
        var dict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
        dict.Add(NaturalResourceID.STONE, 2);
        dict.Add(NaturalResourceID.IRON_ORE, 0);
        dict.Add(NaturalResourceID.COAL, 0);
        dict.Add(NaturalResourceID.QUARTZ, 0);
        dict.Add(NaturalResourceID.SALT, 0);
        dict.Add(NaturalResourceID.CLAY, 0);
        dict.Add(NaturalResourceID.GOLD, 0);
        naturalResourceImportanceFactorDict = dict;
    }

    /// <summary>
    /// Rebuilds the building queue from the saved uids. A uid that no longer resolves to a building
    /// is dropped rather than queued as null.
    /// </summary>
    public override void OnPostDeserialise(AI2LogicData logicData)
    {
        base.OnPostDeserialise(logicData);
        foreach(var buildingUId in ppDirtyMilitaryBuildingUIds)
        {
            var building = Game.instance.GetEntityByUId<Building>(buildingUId);
            if(building != null)
                dirtyMilitaryBuildings.Enqueue(building);
        }
    }

    /// <summary>
    /// Only the two construction techs change weights. Medieval sets iron ore 4, coal 3 and clay 3;
    /// industrial sets quartz 4, salt 3 and gold 3. Any other tech leaves the dictionary as it is.
    /// </summary>
    public override void OnTechResearchComplete(TechID techTypeId)
    {
        base.OnTechResearchComplete(techTypeId);

        if (techTypeId == TechID.CONSTRUCTION_MEDIEVAL)
        {
            naturalResourceImportanceFactorDict[NaturalResourceID.IRON_ORE] = 4;
            naturalResourceImportanceFactorDict[NaturalResourceID.COAL] = 3;
            naturalResourceImportanceFactorDict[NaturalResourceID.CLAY] = 3;
        }
        else if(techTypeId == TechID.CONSTRUCTION_INDUSTRIAL)
        {
            naturalResourceImportanceFactorDict[NaturalResourceID.QUARTZ] = 4;
            naturalResourceImportanceFactorDict[NaturalResourceID.SALT] = 3;
            naturalResourceImportanceFactorDict[NaturalResourceID.GOLD] = 3;
        }
    }

    public void AddDirtyMilitaryBuilding(Building building)
    {
        // HashSet.Add returns false for a uid already present, so a building that is still queued
        // is not queued twice and the priority is not touched again.
        if(dirtyMilitaryBuildingUIdHash.Add(building.uid))
        {
            dirtyMilitaryBuildings.Enqueue(building);
            SetCurrentPriority(AI2Job.PriorityType.High);
        }
    }

    /// <summary>
    /// Always returns true. A non-empty queue means this call handles exactly one dirty building
    /// and nothing else.
    /// </summary>
    public override bool Process(ref AI2JobProcessLog processLog)
    {
        if(processLog.shouldLog)
            processLog.AddMessage(ReusableData.FormatString("dirtyMilitaryBuildings: {0}", dirtyMilitaryBuildings.Count));
            
        if (dirtyMilitaryBuildings.Count > 0)
        {
            ProcessDirtyMilitaryBuilding(ref processLog);
        }
        else
        {
            //only go from high priority to low priority when some military expansion targets have been processed, otherwise it will keep remaining low-priority and never process military expansion targets
            var anyTargetWithoutLastProcessedTick = false;
            // A lastProcessedTick of -1 marks a target that has never been processed.
            foreach(var target in logicData.militaryExpansionTargets)
            {
                if(target.lastProcessedTick == -1)
                {
                    anyTargetWithoutLastProcessedTick = true;
                    break;
                }
            }

            if(!anyTargetWithoutLastProcessedTick)
                SetCurrentPriority(AI2Job.PriorityType.Low);
        
            // Sorts by lastProcessedTick descending, with ties broken by coord uid descending for
            // a stable order. The loop below reads from the end, so the oldest targets come first.
            // Example: ticks [100, -1, 50] sort to [100, 50, -1], and processing order is -1, 50,
            // 100.
            logicData.militaryExpansionTargets.Sort(
                delegate( AI2MilitaryExpansionTarget w1, AI2MilitaryExpansionTarget w2 )
                {
                    if(w2.lastProcessedTick == w1.lastProcessedTick)
                        return w2.coord.uid.CompareTo(w1.coord.uid);
                    else
                        return w2.lastProcessedTick.CompareTo(w1.lastProcessedTick);
                }
            );

            int count = logicData.militaryExpansionTargets.Count;
            int processedTargets = 0;
            // Processes at most five targets per call, walking backward. Removing the target at
            // the current index leaves the lower indices still to be visited unchanged.
            while(count-- > 0 && processedTargets < 5)
            {
                if(logicData.militaryExpansionTargets[count].Process(this) == AI2MilitaryExpansionTarget.ProcessResult.SHOULD_REMOVE)
                {
                    logicData.militaryExpansionTargets[count].Release();
                    logicData.RemoveMilitaryExpansionTarget(logicData.militaryExpansionTargets[count]);
                }

                processedTargets++;
            }
        
            TryBuildNewWatchtower(ref processLog);
        }

        return true;
    }

    private void ProcessDirtyMilitaryBuilding(ref AI2JobProcessLog processLog)
    {
        // A null entry ends the call early without touching the uid set.
        var dirtyBuilding = dirtyMilitaryBuildings.Dequeue();
        if(dirtyBuilding == null)
            return;

        dirtyMilitaryBuildingUIdHash.Remove(dirtyBuilding.uid);

        var dirtyBuildingCoord = dirtyBuilding.militaryData.coreLayer.coord;

        // Samples one tile short of the building's ownership range. Example: ownershipRange 9
        // gives range 8. At 30°, dx = round(sin 30° × 8) = 4 and dy = round(cos 30° × 8) =
        // round(6.93) = 7.
        var range = dirtyBuilding.militaryData.GetInfo().ownershipRange - 1;
        {
            var circleRes = 30;
            // Twelve samples, at 0°, 30°, … 330°.
            for(int angle = 0; angle < 360; angle += circleRes)
            {
                var dx = Mathf.RoundToInt(Mathf.Sin(angle * Mathf.Deg2Rad) * range);
                var dy = Mathf.RoundToInt(Mathf.Cos(angle * Mathf.Deg2Rad) * range);
                var floorCoord = dirtyBuildingCoord + new FloorIntVector2(dx, dy);

                var floorTile = Game.instance.floorData.GetFloorTile(floorCoord);
                // Sample points that fall off the map have no tile and are skipped.
                if(floorTile == null)
                    continue;

                // A pooled target from ReusableData. Once rejected or replaced, it is handed back
                // with Release.
                var militaryExpansionTarget = ReusableData.GetAITerritoryExpansionWeighting();
                militaryExpansionTarget.OnCreation(player, floorTile.coord);

                // The candidate is compared with other targets only if its own Process does not
                // reject it.
                if(militaryExpansionTarget.Process(this) != AI2MilitaryExpansionTarget.ProcessResult.SHOULD_REMOVE)
                {
                    var anyConflicts = false;
                    var count = logicData.militaryExpansionTargets.Count;
                    // Walks backward because conflicting existing targets are removed from this
                    // same list during the loop.
                    while(count-- > 0)
                    {
                        var existingTarget = logicData.militaryExpansionTargets[count];
                        // Within a distance of 5, only one target is kept. An existing target with
                        // strictly higher weighting wins; on a tie or a lower weighting, the
                        // existing one is removed and released.
                        if(FloorIntVector2.CheapDistanceCheck(existingTarget.coord, floorCoord, 5))
                        {
                            //higher weighting is better, so if existing target is worse than the new proposed candidate, remove it so the new proposed target can replace it. otherwise it should not be added either since there is already a better candidate
                            if(existingTarget.weighting > militaryExpansionTarget.weighting)
                            {
                                militaryExpansionTarget.Release();
                                anyConflicts = true;
                                break;
                            }
                            
                            logicData.RemoveMilitaryExpansionTarget(existingTarget);
                            existingTarget.Release();
                        }
                    }

                    // A candidate within 5 of any existing military building's core coord is not
                    // added.
                    count = player.militaryBuildingDatas.Count;
                    while(count-- > 0)
                    {
                        if(FloorIntVector2.CheapDistanceCheck(player.militaryBuildingDatas[count].coreLayer.coord, floorCoord, 5))
                        {
                            anyConflicts = true;
                            break;
                        }
                    }

                    if(!anyConflicts)
                        logicData.AddMilitaryExpansionTarget(militaryExpansionTarget);
                }
                else
                {
                    militaryExpansionTarget.Release();
                }
            }
        }

        //Reprocess nearby existing expansion candidates
        {
            // Every target near the dirty building is reprocessed with no cap, so targets whose
            // surroundings changed can be dropped. The count is used only for the log.
            var count = logicData.militaryExpansionTargets.Count;
            var nearbyReprocessCount = 0;
            while(count-- > 0)
            {
                var existingTarget = logicData.militaryExpansionTargets[count];
                if(FloorIntVector2.CheapIntDistance(existingTarget.coord, dirtyBuildingCoord) < PROCESS_COUNT)
                {
                    if(existingTarget.Process(this) == AI2MilitaryExpansionTarget.ProcessResult.SHOULD_REMOVE)
                    {
                        logicData.RemoveMilitaryExpansionTarget(existingTarget);
                        existingTarget.Release();
                    }
                
                    nearbyReprocessCount++;
                }
            }
        
            if(processLog.shouldLog)
                processLog.AddMessage(ReusableData.FormatString("nearby reproc: {0}", nearbyReprocessCount));
        }
    }

    private void TryBuildNewWatchtower(ref AI2JobProcessLog processLog)
    {
        // Nothing is done without a headquarters, because the upgrade order below is measured from
        // it.
        if(player.headquarters == null)
            return;
        
        // Upgrades are considered only while fewer than two watchtowers are being upgraded.
        if(player.buildingsUpgradeDict[BuildingID.Watchtower].Count < 2)
        {
            var upgradableBuildings = ReusableData.GetBuildingList();
            var attackedWatchtowerBuildings = ReusableData.GetBuildingList();
            var dataCount = player.militaryBuildingDatas.Count;
            while(dataCount-- > 0)
            {
                var militaryData = player.militaryBuildingDatas[dataCount];
                // Only buildings with at least one building in range are candidates for upgrading
                // or counted as attacked.
                if(militaryData.allBuildingsInRange.Count > 0)
                {
                    if(militaryData.building.typeId == BuildingID.Watchtower)
                    {
                        // A hit-point factor below 1 means the watchtower has taken damage.
                        if(militaryData.GetHitPointsFactor() < 1)
                            attackedWatchtowerBuildings.Add(militaryData.building);
                    }
                    
                    if(militaryData.building.CanUpgrade())
                        upgradableBuildings.Add(militaryData.building);
                }
            }
            
            //when nothing can be upgraded but watchtowers are attacked, upgrade the upgradable watchtower closest to the most damaged one
            if(logicData.scenarioDifficulty != ScenarioDifficulty.CASUAL && upgradableBuildings.Count == 0 && attackedWatchtowerBuildings.Count > 0)
            {
                // Sorts by current hit points ascending, so index 0 is the most damaged
                // watchtower.
                attackedWatchtowerBuildings.Sort(delegate(Building b1, Building b2){
                    return b1.militaryData.currentHitPoints.CompareTo(b2.militaryData.currentHitPoints);
                });
                var casulaSurrogateWatchtower = attackedWatchtowerBuildings[0];

                // The hash starts with the damaged tower so it is never picked as its own
                // secondary. It also dedupes a watchtower that several grid samples land on.
                var added = ReusableData.GetBuildingHash();
                added.Add(casulaSurrogateWatchtower);
                var range = 10;
                var secondaries = ReusableData.GetBuildingList();
                var watchtowerCoord = casulaSurrogateWatchtower.militaryData.coreLayer.coord;
                // Samples every second tile from offset -10 to 8 on both axes, which is 10 × 10 =
                // 100 points around the damaged tower.
                for(var offX = -range; offX < range; offX += 2)
                {
                    for(var offY = -range; offY < range; offY += 2)
                    {
                        var coord = watchtowerCoord + new FloorIntVector2(offX, offY);
                        var floorTileLayer = Game.instance.floorData.GetLandLayer(coord);
                        if(floorTileLayer.occupier != null && floorTileLayer.occupier.Is(BuildingID.Watchtower) && floorTileLayer.occupier.ownerData.owner == player)
                        {
                            var watchtower = floorTileLayer.occupier as Building;
                            if(watchtower.CanUpgrade() && added.Add(watchtower))
                                secondaries.Add(watchtower);
                        }
                    }
                }

                if(secondaries.Count > 0)
                {
                    // Of the owned upgradable watchtowers found, the nearest by Distance to the
                    // damaged one is added as the single upgrade candidate.
                    secondaries.Sort(delegate(Building b1, Building b2){
                        var d1 = FloorIntVector2.Distance(watchtowerCoord, b1.militaryData.coreLayer.coord);
                        var d2 = FloorIntVector2.Distance(watchtowerCoord, b2.militaryData.coreLayer.coord);
                        return d1.CompareTo(d2);
                    });
                    upgradableBuildings.Add(secondaries[0]);
                }

                ReusableData.Release(added);
                ReusableData.Release(secondaries);
            }
            
            if(upgradableBuildings.Count > 0)
            {
                // Sorts by CheapIntDistance to the headquarters, nearest first, with uid as a
                // tiebreak so the choice is deterministic. Only index 0 is upgraded in this call.
                upgradableBuildings.Sort(delegate(Building b1, Building b2){
                    var d1 = FloorIntVector2.CheapIntDistance(b1.occupierData.mainBaseLayer.coord, player.headquarters.occupierData.mainBaseLayer.coord);
                    var d2 = FloorIntVector2.CheapIntDistance(b2.occupierData.mainBaseLayer.coord, player.headquarters.occupierData.mainBaseLayer.coord);
                    if(d1 < d2)
                        return -1;
                    else if(d2 < d1)
                        return 1;

                    return b1.uid.CompareTo(b2.uid);
                });
            
                var building = upgradableBuildings[0];

                //prioritise arrows, unless switching to cannons then prioritise them
                if(logicData.scenarioDifficulty != ScenarioDifficulty.CASUAL)
                {
                    // The ammunition follows the age of the building being upgraded: level 1 adds
                    // arrows as an active item and level 2 adds cannonballs. Both
                    // transport-priority commands are then recorded, arrows first and cannonballs
                    // second.
                    if(building.age == Age.LEVEL_1)
                        logicData.AddActiveItem(ItemID.ARROWS);
                    else if(building.age == Age.LEVEL_2)
                        logicData.AddActiveItem(ItemID.CANNONBALLS);

                    var cau1 = new ChangeItemTransportPriorityUserCommand(){itemId = ItemID.ARROWS, newIndex = 0}; 
                    Game.instance.RecordUserCommand(cau1, player);
                    var cau2 = new ChangeItemTransportPriorityUserCommand(){itemId = ItemID.CANNONBALLS, newIndex = 0}; 
                    Game.instance.RecordUserCommand(cau2, player);
                }

                // The upgrade is issued as a recorded user command for the AI player, not applied
                // to the building directly.
                var cbuc = new ChangeBuildingUpgradeUserCommand(building, true);
                Game.instance.RecordUserCommand(cbuc, player);
            }
            
            // The pooled lists are returned whether or not an upgrade was issued.
            ReusableData.Release(upgradableBuildings);
            ReusableData.Release(attackedWatchtowerBuildings);
        }

        // These branches cap concurrent watchtower construction. Casual allows one, plus a wait
        // since the latest completion. Non-casual allows two once the player has more than two
        // watchtowers, otherwise one.
        if(logicData.scenarioDifficulty == ScenarioDifficulty.CASUAL)
        {
            if(player.buildingsConstructionDict[BuildingID.Watchtower].Count >= 1)
                return;

            List<Building> watchtowers;
            if(player.buildingsDict.TryGetValue(BuildingID.Watchtower, out watchtowers) && watchtowers.Count > 0)
            {
                //get the last finished one and find total number of game ticks between then and now
                var lastFinishedWatchtowerTick = 0;
                foreach(var bld in watchtowers)
                {
                    if(bld.constructionData.constructionCompleteTick > lastFinishedWatchtowerTick)
                        lastFinishedWatchtowerTick = bld.constructionData.constructionCompleteTick;
                }

                // Example: completed at tick 1000, now tick 1500. The gap is 500 ticks, and
                // building waits unless that reaches the 14-day interval in ticks.
                var ticksSinceLastFinishedWatchtower = Game.instance.gameTick - lastFinishedWatchtowerTick;
                if(processLog.shouldLog)
                    processLog.AddMessage(ReusableData.FormatString("CASUAL WT - SinceLast: {0}, Interval: {1}", ticksSinceLastFinishedWatchtower, CASUAL_DAYS_BETWEEN_WATCHTOWERS.ToTicksFromGameDays()));

                if(ticksSinceLastFinishedWatchtower < CASUAL_DAYS_BETWEEN_WATCHTOWERS.ToTicksFromGameDays())
                    return;
            }
        }
        else if((player.buildingCountDict[BuildingID.Watchtower] > 2))
        {
            if(player.buildingsConstructionDict[BuildingID.Watchtower].Count >= 2)
                return;
        }
        else
        {
            if(player.buildingsConstructionDict[BuildingID.Watchtower].Count >= 1)
                return;
        }

        //prevent building if any territory is not complete
        foreach(var militaryData in player.militaryBuildingDatas)
        {
            if(!militaryData.building.IsUnderConstruction() && !militaryData.isTerritoryOccupationComplete)
                return;
        }

        //only allow building if provided territory is not under attack or if attacked, the attacked building is either under construction (all soldiers get shot) or has a soldier in it
        //this is a compromise - ideally building a watchtower would be prevented if the attacked building can't be saved, but this is a big set, costly to compute, and rare that it would be afected, hence compromising on it
        var count = player.militaryBuildingDatas.Count;
        while(count-- > 0)
        {
            if(player.militaryBuildingDatas[count].building.IsAttackingMilitaryBuilding() && !player.militaryBuildingDatas[count].hasSoldierOccupied && !player.militaryBuildingDatas[count].building.IsUnderConstruction())
                return;
        }

        // With no targets left, every military building is re-queued directly. Later Process calls
        // then handle them one at a time and regenerate targets.
        if(logicData.militaryExpansionTargets.Count == 0)
        {
            //reprocess, maybe we re-explored some territory or something
            var bldCount = player.militaryBuildingDatas.Count;
            while(bldCount-- > 0)
            {
                dirtyMilitaryBuildings.Enqueue(player.militaryBuildingDatas[bldCount].building);
            }
        }
        else
        {
            // Sorts by weighting ascending, with ties broken by coord uid descending. Reading from
            // the end tries the highest weighting first.
            logicData.militaryExpansionTargets.Sort(
            delegate(AI2MilitaryExpansionTarget w1, AI2MilitaryExpansionTarget w2)
            {
                if(w2.weighting == w1.weighting)
                    return w2.coord.uid.CompareTo(w1.coord.uid);
                else
                    return w1.weighting.CompareTo(w2.weighting); //ascending
            });
            
            logicData.GetPreferredBuildingAge(BuildingID.Watchtower);
            
            var processedCount = 0;
            count = logicData.militaryExpansionTargets.Count;

            var maxProcessForBuildWatchtower = 5;

            // At most five build attempts per call. Targets skipped by the cooldown below don't
            // count toward the five.
            while(count-- > 0 && processedCount < maxProcessForBuildWatchtower)
            {
                var militaryExpansionTarget = logicData.militaryExpansionTargets[count];
                // A target whose last failed attempt was under 5000 ticks ago is skipped.
                if(militaryExpansionTarget.lastAttemptedBuildTick > -1 && Game.instance.gameTick - militaryExpansionTarget.lastAttemptedBuildTick < 5000)
                    continue;
                
                // Tries a level-1 watchtower within 5 of the target. On success the target is
                // removed and at most one watchtower is started per call.
                if(logicData.TryBuildBuildingClosestToLayer(BuildingID.Watchtower, Age.LEVEL_1, militaryExpansionTarget.coord, 5))
                {
                    logicData.RemoveMilitaryExpansionTarget(militaryExpansionTarget);
                    break;
                }
                else
                {
                    //e.g invalid because destroyed or resources not available, register attempt so it will try again later
                    militaryExpansionTarget.RegisterFailedBuildAttempt(logicData.tempValidityResultTypes, logicData.tempValidityResultEntityUIds);
                }
                
                processedCount++; //only process some of max
            }

            OnUpdateAITerritoryExpansionWeightings(); 
        }
    }

    private void OnUpdateAITerritoryExpansionWeightings(){
    }
    
    /// <summary>
    /// Write order is dirty buildings, uid set, resource weights, then the base job. Deserialise
    /// must read in the same order.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeEntities(dirtyMilitaryBuildings, buffer, offset);
        offset = DataEncoder.Encode(dirtyMilitaryBuildingUIdHash, buffer, offset);
        offset = DataEncoder.Encode(naturalResourceImportanceFactorDict, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // Buildings come back only as uids at this point; OnPostDeserialise resolves them.
        offset = DataEncoder.DecodeEntities(out ppDirtyMilitaryBuildingUIds, buffer, offset);
        // Older saves below the checked bundle version lack the uid set and keep the empty set
        // from the constructor.
        if(Game.instance.currentBundleVersion >= 832)
            offset = DataEncoder.Decode(out dirtyMilitaryBuildingUIdHash, buffer, offset);
        offset = DataEncoder.Decode(out naturalResourceImportanceFactorDict, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
