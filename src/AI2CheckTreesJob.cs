/*
 * Manages the AI's wood supply and tree planting. On its first run, it places two level-1
 * lumberjack huts near the nearest tree within 100 of the headquarters entrance, or near the
 * headquarters when none is found. It adds a forestry when fewer than 10 grown trees are
 * available, and marks saplings as active. Later runs wait until meat, fish or vegetables have
 * been produced. Each such run then services one forestry from a round-robin queue, dropping
 * invalid planting layers and reserving new ones up to targetTreeCount. New forestries are queued
 * and raise the job to High priority.
 */
using System.Collections.Generic;

public class AI2CheckTreesJob : AI2Job
{
    private bool isFirstRun = true;
    /// <summary>
    /// Round-robin order; each CheckForestryLayers call takes one forestry from the front and puts
    /// it back at the end if it still stands.
    /// </summary>
    private Queue<Building> forestries = new Queue<Building>();
    private Queue<int> ppForestryUIds;//Post processing queue used for deserialisation

    /// <summary>
    /// Target number of priority planting layers per forestry; a forestry with 28 layers asks the
    /// search for 7 more.
    /// </summary>
    private const int targetTreeCount = 35;

    public override byte byteTypeId { get { return (byte)AI2Job.Type.CheckTrees; } set { } }

    public override void OnPostDeserialise(AI2LogicData logicData)
    {
        base.OnPostDeserialise(logicData);
        foreach (int uid in ppForestryUIds)
        {
            // Each saved id is resolved back to a building; entries that come back null or
            // destroyed are dropped from the queue when CheckForestryLayers reaches them.
            forestries.Enqueue(Game.instance.GetEntityByUId<Building>(uid));
        }
    }

    public override void OnBuildingCreated(Building building)
    {
        base.OnBuildingCreated(building);
        if (building.typeId == BuildingID.Forestry)
        {
            forestries.Enqueue(building);
            SetCurrentPriority(PriorityType.High);
        }
    }

    public override bool Process(ref AI2JobProcessLog processLog)
    {
        SetCurrentPriority(PriorityType.Low);
        if (isFirstRun)
        {
            isFirstRun = false;

            //buildings for getting initial trees
            Tree tree = null;
            FloorTileLayerPathfinder.CalculateNearestTree(player, player.headquarters.occupierData.GetMainEntranceLayer(), 100, ref tree);
            // Both calls use the same arguments, so two huts are requested, each searched for
            // within 100 of the tree or the headquarters.
            logicData.TryBuildBuildingClosestToLayer(BuildingID.Lumberjack_Hut, Age.LEVEL_1, (tree != null) ? tree.occupierData.mainBaseLayer : player.headquarters.occupierData.mainBaseLayer, 100);
            logicData.TryBuildBuildingClosestToLayer(BuildingID.Lumberjack_Hut, Age.LEVEL_1, (tree != null) ? tree.occupierData.mainBaseLayer : player.headquarters.occupierData.mainBaseLayer, 100);

            // With fewer than 10 grown trees, a forestry is also requested, searched within 40 of
            // the same layer.
            if(player.availableGrownTreeCount < 10)
            {
                logicData.TryBuildBuildingClosestToLayer(BuildingID.Forestry, Age.LEVEL_1, (tree != null) ? tree.occupierData.mainBaseLayer : player.headquarters.occupierData.mainBaseLayer, 40);
            }
            // Saplings are added as an active item whether or not a forestry was placed.
            logicData.AddActiveItem(ItemID.SAPLING);
        }
        else
        {
            if (!player.HasProducedItem(ItemID.MEAT) && !player.HasProducedItem(ItemID.FISH) && !player.HasProducedItem(ItemID.VEGETABLES))
            {
                return true;//Don't plant any new trees until a food source has been established (and they can process food to survive). This will allow the game to ignore losing natural resources to trees.
            }

            // Runs only when some food item has been produced; otherwise the early return above
            // skips planting.
            CheckForestryLayers();
        }

        return true;
    }

    /// <summary>
    ///     Checks if any of the forestries need more layers.
    /// </summary>
    private void CheckForestryLayers()
    {
        if(forestries.Count == 0)
        {
            return;
        }

        //cycle through forestries, taking one out and reinserting the forestry when done
        Building forestry = forestries.Dequeue();

        // A null or destroyed forestry is not put back, so it leaves the queue for good.
        if(forestry != null && forestry.state != Building.State.DESTROYED)
        {
            forestries.Enqueue(forestry);

            // The cast assumes forestry production data; its terrain categories decide which
            // layers stay valid for planting.
            HashSet<TerrainCategory> terrainCategories = (forestry.productionData as BuildingProductionForestryData).currentValidTerrainCategoryHash;

            List<FloorTileLayer> priorityLayers = forestry.priorityLayersData.GetLayers();
            int priorityLayerCount = priorityLayers.Count;

            // A pooled list that first collects rejected layers and is then cleared and reused for
            // the new layers, before being released at the end.
            List<FloorTileLayer> layersToRemove = ReusableData.GetLayerList();

            //Clean up invalid priority layers
            while(priorityLayerCount-- > 0)
            {
                // Walks the list backwards by index; rejected layers are also unreserved so other
                // planting can claim them.
                if(!priorityLayers[priorityLayerCount].CanSetForTreePlanting(terrainCategories, player))
                {
                    layersToRemove.Add(priorityLayers[priorityLayerCount]);
                    logicData.UnreserveCoord(priorityLayers[priorityLayerCount].coord, forestry);
                }
            }

            if(layersToRemove.Count > 0)
            {
                // A removal command is recorded only when at least one layer failed the check.
                Game.instance.RecordUserCommand(new RemoveBuildingPriorityLayersUserCommand(forestry, layersToRemove), player);
            }

            int treeHeightLeewayDistance = (forestry.productionData as BuildingProductionForestryData).currentTreeHeightLeewayNeeded;

            //Add more layers
            if(priorityLayers.Count < targetTreeCount)
            {
                // The gap to targetTreeCount is passed to the search as the number of layers to
                // return.
                int need = targetTreeCount - priorityLayers.Count;

                layersToRemove.Clear();

                // Searches within 30 of the forestry's base layer, skipping layers already in its
                // priority set, and fills the reused list with the results.
                FloorTileLayerPathfinder.CalculateNearestEmptyPlantingLayer(player, logicData, forestry, terrainCategories, treeHeightLeewayDistance, forestry.occupierData.mainBaseLayer, 30, need, layersToRemove, forestry.priorityLayersData.priorityLayersHash);

                if(layersToRemove.Count > 0)
                {
                    foreach(FloorTileLayer layer in layersToRemove)
                    {
                        // Each new layer is reserved for tree planting under this forestry; the
                        // cleanup above unreserves layers that later become invalid.
                        logicData.ReserveCoord(layer.coord, new AI2CoordReservationEntry() { type = AI2CoordReservationEntry.Type.Tree_Planting, entity = forestry, isRoadPathBlocked = false });
                    }
                    Game.instance.RecordUserCommand(new AddBuildingPriorityLayersUserCommand(forestry, layersToRemove), player);
                }
            }

            ReusableData.Release(layersToRemove);
        }
        SetCurrentPriority(PriorityType.Low);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Writes isFirstRun, then the forestry queue, then the base fields; Deserialise reads them
        // in the same order.
        offset = DataEncoder.Encode(isFirstRun, buffer, offset);
        offset = DataEncoder.EncodeEntities(forestries, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out isFirstRun, buffer, offset);
        // Only ids are read here; OnPostDeserialise turns them back into buildings and queues
        // them.
        offset = DataEncoder.DecodeEntities(out ppForestryUIds, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
