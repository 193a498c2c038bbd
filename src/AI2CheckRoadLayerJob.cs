/*
 * Keeps the AI's road layer buildings in step with research and with stone supply. When any
 * building finishes construction, the job is raised to High priority, and each run drops it back
 * to Low. A run does nothing until stone land routes are researched. After that, it requests
 * upgrades for upgradable road layers once brick routes are researched, and tries to place a road
 * layer when the player has none. It switches production on only while some shaft mine targets
 * stone. Road layers near units reported on blocked roads get the roads at those units' flags as
 * priority layers.
 */
using System.Collections.Generic;

public class AI2CheckRoadLayerJob : AI2Job
{
    public override byte byteTypeId { get { return (byte)AI2Job.Type.CheckRoadLayer; } set { } }

    public override void OnBuildingConstructionComplete(Building building)
    {
        base.OnBuildingConstructionComplete(building);
        // A finished building of any type raises the priority so the checks run soon; Process puts
        // it back to Low.
        SetCurrentPriority(PriorityType.High);
    }

    public override bool Process(ref AI2JobProcessLog processLog)
    {
        // Reset before any check, so every return path leaves the job at Low until another
        // construction completes.
        SetCurrentPriority(PriorityType.Low);

        // Without stone land routes there is nothing to place or switch, so the run ends here.
        if (!player.HasResearchedTech(TechID.LAND_ROUTES_STONE))
        {
            return true;
        }

        if (player.HasResearchedTech(TechID.LAND_ROUTES_BRICK))
        {
            //upgrade all road layers
            foreach(Building building in player.buildingsDict[BuildingID.Road_Layer])
            {
                if(building.CanUpgrade())
                {
                    // The upgrade is requested through a recorded command for the player rather
                    // than applied directly.
                    Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(building, true), player);
                }
            }
        }

        // A road layer is only placed when the player has none, so a run places at most one.
        if (player.buildingCountDict[BuildingID.Road_Layer] == 0)
        {
            // Searches within 15 of the headquarters' main base layer first; on failure, it
            // searches near the last workshop in the list.
            if (!logicData.TryBuildBuildingClosestToLayer(BuildingID.Road_Layer, player.headquarters.occupierData.mainBaseLayer, 15))
            {
                List<Building> workshops = player.buildingsDict[BuildingID.Workshop];
                if (workshops.Count > 0)
                {
                    logicData.TryBuildBuildingClosestToLayer(BuildingID.Road_Layer, workshops[workshops.Count - 1].occupierData.mainBaseLayer, 15);
                }
            }

        }

        // Stays false unless a shaft mine targeting stone is found, so with no shaft mines every
        // road layer is switched off.
        bool productionActive = false;

        List<Building> shaftMines;
        if (player.buildingsDict.TryGetValue(BuildingID.Shaft_Mine, out shaftMines))
        {
            bool targetingStone = false;
            
            foreach(Building shaftmine in shaftMines)
            {
                // The cast assumes each shaft mine carries mountain mine production data; the loop
                // stops at the first one targeting stone.
                if((shaftmine.productionData as BuildingProductionMountainMineData).targetNaturalResourceTypeId == NaturalResourceID.STONE)
                {
                    targetingStone = true;
                    break;
                }
            }

            if(targetingStone)
            {
                productionActive = true;
            }
        }

        //Activate/Deactivate stone roads
        List<Building> roadLayers = player.buildingsDict[BuildingID.Road_Layer];
        foreach(Building roadLayer in roadLayers)
        {
            // A state command is recorded for every road layer on every run, even when its state
            // already matches.
            Game.instance.RecordUserCommand(new ChangeBuildingProductionStateUserCommand(roadLayer, productionActive), player);
        }

        //Check blocked roads
        if(player.blockedRoadsUnitUIdsHash.Count > 0)
        {
            foreach(int unitId in player.blockedRoadsUnitUIdsHash)
            {
                Unit entity = Game.instance.GetEntityByUId<Unit>(unitId);
                if (entity != null)
                {
                    foreach(Building roadLayer in roadLayers)
                    {
                        // Only road layers whose base tile is under 100 by this distance from the
                        // blocked unit's first flag tile get the extra priority layers.
                        if(FloorIntVector2.CheapIntDistance(entity.landRoute.flag1.layer.coord, roadLayer.occupierData.mainBaseLayer.coord) < 100)
                        {
                            //since we can't get a route in the game's natural processing, manually make it possible for it to happen
                            foreach(LandRoute route in entity.landRoute.flag1.GetRoads())
                            {
                                // Roads at both of the unit's route flags are added, so the road
                                // layer can work either side of the blocked route.
                                roadLayer.priorityLayersData.TryAddPriorityLayers(route.layers, true);
                            }
                            foreach(LandRoute route in entity.landRoute.flag2.GetRoads())
                            {
                                roadLayer.priorityLayersData.TryAddPriorityLayers(route.layers, true);
                            }
                        }
                    }
                }
            }
        }

        return true;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        return base.Deserialise(buffer, offset);
    }
}
