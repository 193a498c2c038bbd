/*
 * Decides where the AI builds resource collectors. Surface mines are placed near natural-resource
 * groups, and shaft mines use mountain placement specs prepared elsewhere. Collector buildings are
 * tracked per group id through RegisterResourceCollector and UnregisterResourceCollector, and each
 * group's count controls whether another mine is wanted. A successful surface-mine build ends the
 * call and records which group the new building serves. The uid comes from the most recent
 * OnBuildingCreated. Shaft mines are attempted only when the surface-mine pass did not build, and
 * only while at most one shaft mine is under construction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class AI2CheckNaturalResourcesJob : AI2Job
{
    private int lastCreatedBuildingUId = 0;
    public Dictionary<int, HashSet<int>> naturalResourceGroupBuildingUIdsDict = new Dictionary<int, HashSet<int>>();
    public Dictionary<int, int> buildingUIdNaturalResourceGroupIdAssignmentDict = new Dictionary<int,int>();
    private bool isFirstRun = true;

    public override byte byteTypeId { get { return (byte)Type.CheckNaturalResources; } set { } }

    public override void OnPostDeserialise(AI2LogicData logicData)
    {
        base.OnPostDeserialise(logicData);
    }

    public override void OnBuildingCreated(Building building)
    {
        base.OnBuildingCreated(building);
        // Kept so Process can tie the building it just placed to a resource group.
        lastCreatedBuildingUId = building.uid;   
    }
    
    /// <summary>
    /// The group must already have a set in the dictionary; otherwise the indexer throws
    /// KeyNotFoundException. Adding a uid already in the set has no effect.
    /// </summary>
    public void RegisterResourceCollector(Building building, NaturalResource naturalResource)
    {
        var groupUIdHashSet = naturalResourceGroupBuildingUIdsDict[naturalResource.groupId];
        groupUIdHashSet.Add(building.uid);
    }
    
    public void RegisterResourceCollector(Building building, int naturalResourceGroupId)
    {
        var groupUIdHashSet = naturalResourceGroupBuildingUIdsDict[naturalResourceGroupId];
        groupUIdHashSet.Add(building.uid);
    }
    
    /// <summary>
    /// Removes the building from every group's set, so the caller does not need to know its group.
    /// </summary>
    public void UnregisterResourceCollector(Building building)
    {
        foreach(var kvp in naturalResourceGroupBuildingUIdsDict)
        {
            kvp.Value.Remove(building.uid);
        }
    }
    
    public override bool Process(ref AI2JobProcessLog processLog)
    {
        foreach(var naturalResourceTypeId in Game.instance.codex.GetNaturalResourceTypeIds())
        {
            var age = Game.instance.codex.GetResourceCollectorAgeToMine(naturalResourceTypeId);

            // Surface mines are attempted only with at least two residences, placement allowed at
            // the age the codex gives for mining this resource, and no surface mine under
            // construction.
            if(player.buildingsDict[BuildingID.Residence].Count >= 2 && player.CanPlaceBuildingAtAge(BuildingID.Surface_Mine, age)
                    && player.buildingsConstructionDict[BuildingID.Surface_Mine].Count <= 0)
            {
                foreach(var groupId in player.availableNaturalResourceGroupBuildingUIdsDict[naturalResourceTypeId])
                {
                    HashSet<int> groupBuildingUIds;
                    // Groups with no tracking set in the dictionary are ignored.
                    if(naturalResourceGroupBuildingUIdsDict.TryGetValue(groupId, out groupBuildingUIds))
                    {
                        var itemId = Game.instance.codex.GetItemByNaturalResourceId(naturalResourceTypeId);
                        if(groupBuildingUIds.Count > 0 && player.itemQuantityDict[itemId] >= 16) //skip groups that already have a mine while enough of the item is stocked
                            continue;

                        // A group gets at most two collectors. Example: one mine and 10 items
                        // stocked passes the check above and builds a second mine, but two mines
                        // never get a third.
                        if(groupBuildingUIds.Count < 2)
                        {
                            var naturalResourceGroup = Game.instance.naturalResourceGroupDict[groupId];
                            if(naturalResourceGroup.naturalResources.Count > 0)
                            {
                                var centreCoord = naturalResourceGroup.GetCentreCoord();

                                // The mine is placed near the group's centre within 10. Returning
                                // immediately limits this to one surface mine per call.
                                if(logicData.TryBuildBuildingClosestToLayer(BuildingID.Surface_Mine, age, centreCoord, 10))
                                {
                                    buildingUIdNaturalResourceGroupIdAssignmentDict[this.lastCreatedBuildingUId] = groupId; 
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Shaft mines are considered only while at most one is under construction.
        if(player.buildingsConstructionDict[BuildingID.Shaft_Mine].Count <= 1)
        {
            var placementSpecs = logicData.GetBuildingPlacementSpecs(AI2BuildingPlacementSpec.Type.Mountain_Mine);
            if(placementSpecs != null)
            {
                // Specs are tried from the end of the list, and the first successful build ends
                // the loop.
                for(int i = placementSpecs.Count - 1; i >= 0; i--)
                {
                    var spec = placementSpecs[i] as AI2MountainMinePlacementSpec;
                    var age = player.GetHighestAvailableAgeForBuildingTypeId(BuildingID.Shaft_Mine);
                    if(player.CanPlaceBuildingAtAge(BuildingID.Shaft_Mine, age))
                    {
                        if(logicData.TryBuildAt(BuildingID.Shaft_Mine, age, spec))
                        {
                            // After building, the used spec and every other spec for the same
                            // mountain mine are unreserved and removed, so that mine is not
                            // offered again.
                            spec.Unreserve(logicData);
                            logicData.RemoveBuildingPlacementSpec(spec);

                            for(int j = placementSpecs.Count - 1; j >= 0; j--)
                            {
                                var spec2 = placementSpecs[j] as AI2MountainMinePlacementSpec;
                                if(spec2.mountainMine == spec.mountainMine)
                                {
                                    spec2.Unreserve(logicData);
                                    logicData.RemoveBuildingPlacementSpec(spec2);
                                }
                            }
                            break;
                        }
                    }
                }
            }
        }


        return true;
    }
    
    public override int Serialise(byte[] buffer, int offset)
    {
        // Write order is the flag, group sets, then the uid-to-group assignments. Deserialise must
        // read in the same order.
        offset = DataEncoder.Encode(isFirstRun, buffer, offset);
        offset = DataEncoder.Encode(naturalResourceGroupBuildingUIdsDict, buffer, offset);
        offset = DataEncoder.EncodeIntIntDict(buildingUIdNaturalResourceGroupIdAssignmentDict, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out isFirstRun, buffer, offset);
        // Older saves below the checked bundle version lack both dictionaries and keep the empty
        // ones from the field initialisers.
        if(Game.instance.currentBundleVersion >= 1381)
        {
            offset = DataEncoder.Decode(out naturalResourceGroupBuildingUIdsDict, buffer, offset);
            offset = DataEncoder.DecodeIntIntDict(out buildingUIdNaturalResourceGroupIdAssignmentDict, buffer, offset);
        }
        return base.Deserialise(buffer, offset);
    }
}
