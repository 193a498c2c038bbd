/// <summary>
/// Removes a structure (a field, pier, platform...) found by uid. While a networked command waits
/// for its tick, the parent building counts it as a pending removal.
/// </summary>
public class DestroyStructureUserCommand : UserCommand
{
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Destroy_Structure; } set { } }

    /// <summary>
    /// Looked up by uid in Prepare, Unprepare, Process and GetFocusLayer, so each sees the
    /// structure as it is at that moment.
    /// </summary>
    public int structureUId;

    public DestroyStructureUserCommand() { }

    public DestroyStructureUserCommand(Structure structure)
    {
        this.structureUId = structure.uid;
    }

    public override void Prepare()
    {
        // Base preparation runs first, then this command is added to the parent building's pending
        // removals.
        base.Prepare();

        Structure structure = Game.instance.GetEntityByUId<Structure>(structureUId);
        // Structures without a parent building or with no structures data are skipped, so nothing
        // is registered for them.
        if (structure != null && structure.parentBuilding != null && structure.parentBuilding.structuresData != null)
        {
            structure.parentBuilding.structuresData.AddRemovalStructurePreparedCommands(this);
        }
    }

    public override void Unprepare()
    {
        // Undoes Prepare by removing this same instance; if the structure or its parent has gone
        // meanwhile, the removal step is skipped.
        base.Unprepare();

        Structure structure = Game.instance.GetEntityByUId<Structure>(structureUId);
        if (structure != null && structure.parentBuilding != null && structure.parentBuilding.structuresData != null)
        {
            structure.parentBuilding.structuresData.RemoveRemovalStructurePreparedCommands(this);
        }
    }

    public override bool Process()
    {
        Structure structure = Game.instance.GetEntityByUId<Structure>(structureUId);
        if (structure == null)
        {
            return false;
        }

        // Unlike the other destroy commands, success comes from DestroyStructure's own result, so
        // a refused removal fails the command.
        return Game.instance.DestroyStructure(structure);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return Game.instance.GetEntityByUId<Structure>(structureUId)?.occupierData?.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - structureUId: {1}", base.ToString(), structureUId);
    }

    /// <summary>
    /// Writes structureUId before the base fields; Deserialise reads them in the same order.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(structureUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out structureUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
