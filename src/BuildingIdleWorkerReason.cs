/*
 * Describes why a building's worker is idle: a reason code plus the structure or animal involved
 * when the reason concerns one, with the other ids left at their none values.
 * BuildingIdleWorkerReasonTypeComparer compares reason codes by value so they can serve as keys in
 * hash-based collections.
 */
using System.Collections.Generic;

public struct BuildingIdleWorkerReason
{
    #region Variables.
    public BuildingIdleWorkerReason.ReasonType reasonType;
    /// <summary>
    /// Only the id that fits the reason is set; the constructors put the others at their none
    /// values.
    /// </summary>
    public StructureID structureId;
    public NaturalResourceID naturalResourceId;
    public AnimalID animalId;

    /// <summary>
    /// Members take values from 0 upward in declaration order, except Unknown_Reason, which is
    /// fixed at 255; inserting a member in the middle renumbers every member after it.
    /// </summary>
    public enum ReasonType
    {
        ResourceQueueFull,
        ForestryNoLayersSet,
        ForestryNoLayersAvailable,
        LumberjackNoTrees,
        NoNaturalResources,
        EnergyConsumptionDisabled,
        WaitingForResources,
        NoEnergy,
        WaitingForWorker,
        ProductionHalted,
        SheepFarmNotEnoughFields,
        CowFarmNotEnoughFields,
        OrchardNoFields,
        WheatFarmNoFields,
        RoadLayerNoRoads,
        WaitingForWheatFieldsToGrow,
        WaitingForApplesToGrow,
        WaitingForVegetablesToGrow,
        WaitingForCocoaBeansToGrow,
        VegetableFarmNoFields,
        CocoaFarmNoFields,
        FarmNoFields,
        FarmWaitingToGrow,
        AnimalFarmNotEnoughFields,
        RoadBridgeConstructionDepotNoBridgeAssigned,
        Unknown_Reason = 255,
    }
    #endregion

    /// <summary>
    /// A struct constructor has to assign every field, so each overload sets the ids it does not
    /// take to their none values.
    /// </summary>
    public BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType reasonType)
    {
        this.reasonType = reasonType;
        this.structureId = StructureID.None;
        this.naturalResourceId = NaturalResourceID._NONE;
        this.animalId = AnimalID._NONE;
    }

    /// <summary>
    /// For reasons tied to a structure type.
    /// </summary>
    public BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType reasonType, StructureID structureId)
    {
        this.reasonType = reasonType;
        this.structureId = structureId;
        this.naturalResourceId = NaturalResourceID._NONE;
        this.animalId = AnimalID._NONE;
    }

    /// <summary>
    /// For reasons tied to an animal; no constructor here sets naturalResourceId to anything but
    /// _NONE.
    /// </summary>
    public BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType reasonType, AnimalID animalId)
    {
        this.reasonType = reasonType;
        this.structureId = StructureID.None;
        this.naturalResourceId = NaturalResourceID._NONE;
        this.animalId = animalId;
    }
}

public class BuildingIdleWorkerReasonTypeComparer : IEqualityComparer<BuildingIdleWorkerReason.ReasonType>
{
    #region Variables.
    /// <summary>
    /// The comparer holds no state, so this one shared instance can serve any number of
    /// collections.
    /// </summary>
    public static BuildingIdleWorkerReasonTypeComparer instance = new BuildingIdleWorkerReasonTypeComparer();
    #endregion

    #region IEqualityComparer implementation.
    public bool Equals(BuildingIdleWorkerReason.ReasonType x, BuildingIdleWorkerReason.ReasonType y)
    {
        return x == y;
    }

    /// <summary>
    /// Hashes to the underlying integer, so distinct reason codes always get distinct hashes.
    /// </summary>
    public int GetHashCode(BuildingIdleWorkerReason.ReasonType x)
    {
        return (int)x;
    }
    #endregion
}
