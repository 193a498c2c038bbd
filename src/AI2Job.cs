/*
 * Defines the base class for AI jobs, plus two equality comparers keyed on enum integer values. A
 * job is set up either by OnCreation, or by Deserialise followed by OnPostDeserialise. Both paths
 * bind the logic data and player that later calls use. Scheduling works by accumulation:
 * SetCurrentPriority looks up a rate for a PriorityType, OnAIAdvancePriority adds that rate to
 * totalPriority, and OnComplete resets it to zero. Subclasses override byteTypeId, Process,
 * ShouldKeep and the empty event hooks. Their Serialise and Deserialise overrides handle their own
 * fields before calling the base, which handles the two priority values.
 */
using System.Collections.Generic;

public class AI2Job : IExtSerialisable
{
    /// <summary>
    /// byteTypeId casts these values to byte, so each must fit in 0 to 255; _None takes 255.
    /// </summary>
    public enum Type
    {
        InitialProcess = 0,
        BuildInitialRoads = 1,

        CheckFishing = 10,
        CheckMountainMines = 11,
        CheckTrees = 12,

        CheckMilitary = 13,
        CheckResourceBalance = 14,
        ProcessNewTerritory = 15,
        CheckFarmLocations = 16,
        CheckResearch = 17,
        CheckNaturalResources = 18,
        CheckRedundantPaths = 19,
        CheckBuildingFlags = 20,
        CheckBuildingPriorities = 21,
        CheckFarmFields = 22,
        CheckBuildingEfficiency = 23,
        CheckRoadLayer = 24,
        CheckSculpting = 25,
        CheckFlagConnectivity = 26,
        CheckBoatBuildings = 27,
        CheckSpacePort = 28,

        _None = byte.MaxValue,
    }


    /// <summary>
    /// Declared order gives the values 0 to 3, which AI2PriorityTypeComparer uses as hash codes.
    /// </summary>
    public enum PriorityType
    {
        Maximum,
        High,
        Medium,
        Low
    }

    protected AI2LogicData logicData;
    protected Player player;
    /// <summary>
    /// Grows by currentPriority on each advance and drops to 0 on completion; with a current
    /// priority of 5, three advances take it from 0 to 15.
    /// </summary>
    public int totalPriority;
    /// <summary>
    /// The increment added per advance, taken from logicData.defaultPriorityDict rather than the
    /// PriorityType value itself.
    /// </summary>
    public int currentPriority;

    /// <summary>
    /// The setter is empty, so assigning a type id has no effect; each subclass returns its own
    /// Type.
    /// </summary>
    public virtual byte byteTypeId { get { return (byte)Type._None; } set { } }
    public AI2Job.Type type { get { return (AI2Job.Type)byteTypeId; } }

    public virtual void OnCreation(AI2LogicData logicData, PriorityType priorityType, int startingPriority)
    {
        this.logicData = logicData;
        player = logicData.player;
        // startingPriority seeds the accumulated total before the per-advance rate is set.
        totalPriority = startingPriority;
        SetCurrentPriority(priorityType);
    }

    public virtual void OnPostDeserialise(AI2LogicData logicData)
    {
        this.logicData = logicData;
        player = logicData.player;
    }

    public virtual void SetCurrentPriority(PriorityType newPriorityType)
    {
        // Reads logicData, so it only works after OnCreation or OnPostDeserialise has bound it.
        currentPriority = logicData.defaultPriorityDict[newPriorityType];
    }

    public void OnAIAdvancePriority()
    {
        totalPriority += currentPriority;
    }

    /// <summary>
    ///     Where the actual work on the job is done.
    /// </summary>
    public virtual bool Process(ref AI2JobProcessLog processLog)
    {
        return true;
    }

    /// <summary>
    ///     When the final priority job has finished, all other jobs that are
    ///     in an idle state of waiting for something to happen will be completed.
    ///     This is the function that gets called on them.
    /// </summary>
    public void OnComplete()
    {
        totalPriority = 0;
    }

    /// <summary>
    ///     Job misbehaviour may require the AI to remove jobs from the list.
    /// </summary>
    public virtual bool ShouldKeep()
    {
        // Returning false marks the job for removal.
        return true;
    }

    public virtual void OnBuildingCreated(Building building)
    {

    }

    public virtual void OnBuildingConstructionComplete(Building building)
    {

    }

    public virtual void OnBuildingUpgradeStarted(Building building)
    {

    }

    public virtual void OnBuildingUpgradeComplete(Building building)
    {

    }

    public virtual void OnBuildingDestroyed(Building building)
    {

    }

    public virtual void OnTechResearchStarted(Building building, TechID techTypeId)
    {

    }

    public virtual void OnTechResearchComplete(TechID techTypeId)
    {

    }

    protected void Log(string category, string msg)
    {
        if (ResourceSingleton<DevTools>.Instance.isOn)
        {
            // Writes only while the dev tools flag is on, tagged with the category, the player's
            // game id and the current game tick.
            UnityEngine.Debug.Log(ReusableData.FormatString("#AI {0}# [{1} {2}]: {3}", category, logicData.player.gameId, Game.instance.gameTick, msg));
        }
    }

    public virtual int Serialise(byte[] buffer, int offset)
    {
        // The order must match Deserialise, and subclass fields come before these in the buffer.
        offset = DataEncoder.Encode(totalPriority, buffer, offset);
        offset = DataEncoder.Encode(currentPriority, buffer, offset);

        return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out totalPriority, buffer, offset);
        offset = DataEncoder.Decode(out currentPriority, buffer, offset);

        return offset;
    }

}

public class AI2JobTypeComparer : IEqualityComparer<AI2Job.Type>
{
    public static AI2JobTypeComparer instance = new AI2JobTypeComparer();

    public bool Equals(AI2Job.Type x, AI2Job.Type y)
    {
        return x == y;
    }

    public int GetHashCode(AI2Job.Type x)
    {
        // The hash is the enum's integer value, so distinct types never share a hash code.
        return (int)x;
    }
}

public class AI2PriorityTypeComparer : IEqualityComparer<AI2Job.PriorityType>
{
    public static AI2PriorityTypeComparer instance = new AI2PriorityTypeComparer();

    public bool Equals(AI2Job.PriorityType x, AI2Job.PriorityType y)
    {
        return x == y;
    }

    public int GetHashCode(AI2Job.PriorityType x)
    {
        return (int)x;
    }
}
