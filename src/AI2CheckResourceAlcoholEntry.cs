/*
 * Decides whether the AI player should place a cider press, and tries to place one. It returns
 * early when the surplus factor is above 0.9, when the player holds more than 10 items of the
 * checked category, or when a cider press is already under construction. Otherwise it first tries
 * to build next to each orchard placement spec, then next to one residence. The residence is
 * picked by how long ago it was last tried. The per-residence last-try tick dictionary is the only
 * state kept between calls, and it is written into save data.
 */
using System.Collections.Generic;
using UnityEngine;

public class AI2CheckResourceAlcoholEntry : AI2CheckResourceEntry {
    /* MEMBERS */
    private Dictionary<int, int> residenceLastTryTickDict = new Dictionary<int, int>();

    /// <summary>
    /// Tags this entry as Type.Alcohol (100). The setter ignores its value.
    /// </summary>
    public override byte byteTypeId { get { return (byte)AI2CheckResourceEntry.Type.Alcohol; } set { } }


    /* FUNCTIONS */
    public override void Process(ref AI2JobProcessLog processLog, AI2LogicData logicData, Player player, AI2ResourceBalanceCheckWeighting checkWeighting, float maximumSurplusFactor) {
        if(maximumSurplusFactor > 0.9f) {
            return;
        }

        if(player.itemCategoryQuantityDict[checkWeighting.itemCategory] > 10) {
            return;
        }

        if(player.buildingsConstructionDict[BuildingID.Cider_Press].Count > 0) {
            return;
        }

        float startTime = Time.realtimeSinceStartup;
        List<AI2BuildingPlacementSpec> orchardSpecs = logicData.GetBuildingPlacementSpecs(AI2BuildingPlacementSpec.Type.Orchard);
        if(orchardSpecs != null) {
            int orchardDataIndex = orchardSpecs.Count;
            // Walks the orchard specs from last to first. The first successful placement ends the
            // whole call.
            while(orchardDataIndex-- > 0) {
                AI2BuildingPlacementSpec spec = orchardSpecs[orchardDataIndex];

                if(logicData.TryBuildBuildingClosestToLayer(BuildingID.Cider_Press, spec.entranceCoord, 20)) {
                    return;
                }
            }
        }
        float afterApplePlacementTime = Time.realtimeSinceStartup;
        if(processLog.shouldLog) {
            processLog.AddMessage(ReusableData.FormatString("ALCO - orchardSpecs: {1}, TOOK: {0}", Mathf.RoundToInt((afterApplePlacementTime - startTime) * 1000), (orchardSpecs == null) ? "[0]" : orchardSpecs.Count.ToString()));
        }

        // The list comes from a shared pool, so both exits below must hand it back with
        // ReusableData.Release.
        List<Building> sortedResidences = ReusableData.GetBuildingList();
        
        // Candidates are all level-2 residences plus level-1 residences that are currently
        // upgrading.
        foreach(Building building in player.ageBuildingsDict[Age.LEVEL_2][BuildingID.Residence]) {
            sortedResidences.Add(building);
        }

        foreach(Building building in player.ageBuildingsDict[Age.LEVEL_1][BuildingID.Residence]) {
            if(!building.IsUpgrading()) {
                continue;
            }

            sortedResidences.Add(building);
        }

        // Sorts ascending by last-try tick, so residences never tried (tick 0) come first. For
        // example, ticks {absent, 500, 200} sort as absent, 200, 500.
        sortedResidences.Sort((Building building1, Building building2) => {
            int building1LastTryTick;
            this.residenceLastTryTickDict.TryGetValue(building1.uid, out building1LastTryTick);
            int building2LastTryTick;
            this.residenceLastTryTickDict.TryGetValue(building2.uid, out building2LastTryTick);

            return building1LastTryTick.CompareTo(building2LastTryTick);
        });

        // This is 0 for an empty list, which skips the loop, and 1 otherwise. Only index 0, the
        // least recently tried residence, is attempted per call.
        int residenceIndex = Mathf.Min(1, sortedResidences.Count);
        if(processLog.shouldLog) {
            processLog.AddMessage(ReusableData.FormatString("  RES 2s: {0}", ArrayExtensions.PrintInlineUIdList(sortedResidences)));
        }
        while(residenceIndex-- > 0) {
            Building residence = sortedResidences[residenceIndex];

            // The tick is stamped before the attempt. Even a failed try pushes this residence to
            // the back, so the next call tries a different one.
            this.residenceLastTryTickDict[residence.uid] = Game.instance.gameTick;

            float testStartTime = Time.realtimeSinceStartup;
            bool isBuilt = logicData.TryBuildBuildingClosestToLayer(BuildingID.Cider_Press, residence.occupierData.GetMainEntranceLayer(), 5);
            if(processLog.shouldLog) {
                processLog.AddMessage(ReusableData.FormatString("ALCO -----  RES: {0}", Mathf.RoundToInt((Time.realtimeSinceStartup - testStartTime) * 1000)));
            }

            if(isBuilt) {
                ReusableData.Release(sortedResidences);
                return;
            }
        }
        ReusableData.Release(sortedResidences);

        float endTime = Time.realtimeSinceStartup;
        if(processLog.shouldLog) {
            processLog.AddMessage(ReusableData.FormatString("ALCO - 2: {0}", Mathf.RoundToInt((endTime - afterApplePlacementTime) * 1000)));
        }
    }

    public override int Serialise(byte[] buffer, int offset) {
        // Saving this dictionary keeps the residence rotation across save and load.
        offset = DataEncoder.EncodeIntIntDict(this.residenceLastTryTickDict, buffer, offset);
        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.DecodeIntIntDict(out this.residenceLastTryTickDict, buffer, offset);
        return offset;
    }
}
