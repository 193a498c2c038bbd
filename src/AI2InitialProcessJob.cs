/// <summary>
/// Prepares the AI at the start of a game in a single pass, after which the job is dropped because
/// ShouldKeep returns false. If any fish are available, each one is handed to the fishing job,
/// which is raised to Maximum priority; every mountain mine on the map is likewise given to the
/// mountain mine job at Maximum. When fewer than 10 trees are available, it records a command
/// setting the construction priority of fishing huts to 0. It then adds the standing jobs with
/// their starting priority types: initial roads and tree checks at Maximum, military and new
/// territory at High, resource balance at Medium and the remaining checks at Low. The space port
/// job is added only when the market is enabled. The headquarters is registered with the military
/// job as a dirty military building and with the new territory job as a new military building, so
/// both start from it. Process returns true after the pass, and currentStage is saved and loaded
/// around the base priority fields.
/// </summary>
public class AI2InitialProcessJob : AI2Job
{
    private int currentStage;

    public override byte byteTypeId { get { return (byte)AI2Job.Type.InitialProcess; } set { } }

    public override void OnPostDeserialise(AI2LogicData logicData)
    {
        base.OnPostDeserialise(logicData);
    }

    public override bool Process(ref AI2JobProcessLog processLog)
    {
        ProcessInitialStages();
        return true;
    }

    /// <summary>
    ///     This should only ever run once, so it is removed after processing.
    /// </summary>
    public override bool ShouldKeep()
    {
        return false;
    }

    /// <summary>
    ///     There's a number of things to do at the start of the AI game. This
    ///     should only run once.
    /// </summary>
    private void ProcessInitialStages()
    {
        //If there's any main territory fish (which will be the case if the AI just didn't trigger growth
        //as quickly as a normal player would), then immediately prioritise a fishing hut to build and a
        //check job to process it.
        if (logicData.player.availableFish.Count > 0)
        {
            AI2CheckFishingJob job = logicData.GetJob<AI2CheckFishingJob>(AI2Job.Type.CheckFishing);
            foreach (WaterContent fish in logicData.player.availableFish)
            {
                job.AddFish(fish);
            }
            job.SetCurrentPriority(AI2Job.PriorityType.Maximum);
        }

        if (Game.instance.mountainNaturalResourceMines.Count > 0)
        {
            AI2CheckMountainMineJob job = logicData.GetJob<AI2CheckMountainMineJob>(AI2Job.Type.CheckMountainMines);
            foreach (MountainNaturalResourceMine mine in Game.instance.mountainNaturalResourceMines)
            {
                job.AddMine(mine);
            }
            job.SetCurrentPriority(AI2Job.PriorityType.Maximum);
        }

        if (logicData.player.availableTreeCount < 10)
        {
            Game.instance.RecordUserCommand(new ChangeBuildingConstructionPriorityUserCommand(BuildingID.Fishing_Hut, 0), logicData.player);
        }

        logicData.AddJob<AI2BuildInitialRoadsJob>(AI2Job.Type.BuildInitialRoads, AI2Job.PriorityType.Maximum);
        logicData.AddJob<AI2CheckTreesJob>(AI2Job.Type.CheckTrees, AI2Job.PriorityType.Maximum);
        logicData.AddJob<AI2CheckMilitaryJob>(AI2Job.Type.CheckMilitary, AI2Job.PriorityType.High).AddDirtyMilitaryBuilding(player.headquarters);
        logicData.AddJob<AI2CheckResourceBalanceJob>(AI2Job.Type.CheckResourceBalance, AI2Job.PriorityType.Medium);
        logicData.AddJob<AI2CheckNaturalResourcesJob>(AI2Job.Type.CheckNaturalResources, AI2Job.PriorityType.Low);
        logicData.AddJob<AI2CheckResearchJob>(AI2Job.Type.CheckResearch, AI2Job.PriorityType.Low);
        logicData.AddJob<AI2CheckRedundantPathsJob>(AI2Job.Type.CheckRedundantPaths, AI2Job.PriorityType.Low);
        logicData.AddJob<AI2CheckSculptingJob>(AI2Job.Type.CheckSculpting, AI2Job.PriorityType.Low);
        logicData.AddJob<AI2CheckBuildingFlagsJob>(AI2Job.Type.CheckBuildingFlags, AI2Job.PriorityType.Low);
        logicData.AddJob<AI2CheckBuildingPrioritiesJob>(AI2Job.Type.CheckBuildingPriorities, AI2Job.PriorityType.Low);
        logicData.AddJob<AI2CheckFarmFieldsJob>(AI2Job.Type.CheckFarmFields, AI2Job.PriorityType.Low);
        logicData.AddJob<AI2CheckBuildingEfficiencyJob>(AI2Job.Type.CheckBuildingEfficiency, AI2Job.PriorityType.Low);
        logicData.AddJob<AI2CheckRoadLayerJob>(AI2Job.Type.CheckRoadLayer, AI2Job.PriorityType.Low);
        if(Game.instance.isMarketEnabled)
        {
            logicData.AddJob<AI2CheckSpacePortJob>(AI2Job.Type.CheckSpacePort, AI2Job.PriorityType.Low);
        }
        logicData.AddJob<AI2ProcessNewTerritoryJob>(AI2Job.Type.ProcessNewTerritory, AI2Job.PriorityType.High).AddNewMilitaryBuilding(player.headquarters);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(currentStage, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out currentStage, buffer, offset);

        return base.Deserialise(buffer, offset);
    }

}
