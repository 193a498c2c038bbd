/*
 * Starts building a boat type at one dock of a boatyard building, optionally as an auto-build. The
 * command carries the boatyard uid, dock index, boat type and auto-build flag, serialised in that
 * order ahead of the base data. Process looks the boatyard up by uid and hands the request to the
 * dock at dockIndex, returning StartConstruction's result.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class StartBoatConstructionUserCommand : UserCommand
{
    public override byte byteTypeId { get { return 45; } set { } }

    private int baseBoatYardUId;
    /// <summary>
    /// Zero-based position in the boatyard's docks list, so 0 is the first dock.
    /// </summary>
    private int dockIndex;
    private BoatID boatTypeId;
    /// <summary>
    /// Passed through unchanged to the dock's StartConstruction.
    /// </summary>
    private bool isAutoBuild;

    public StartBoatConstructionUserCommand()
    { }

    public StartBoatConstructionUserCommand(Building baseBoatYard, int dockIndex, BoatID boatTypeId, bool isAutoBuild)
    {
        this.baseBoatYardUId = baseBoatYard.uid;
        this.dockIndex = dockIndex;
        this.boatTypeId = boatTypeId;
        this.isAutoBuild = isAutoBuild;
    }

    public override bool Process()
    {
        Building baseBoatYard = Game.instance.GetEntityByUId<Building>(this.baseBoatYardUId);
        // A boatyard that no longer exists makes the command fail before any dock is touched.
        if (baseBoatYard == null)
        {
            return false;
        }

        // The index is used without a range check here, so it must name an existing dock.
        return baseBoatYard.boatyardDocksData.docks[this.dockIndex].StartConstruction(this.boatTypeId, this.isAutoBuild);
    }

    public override string ToString()
    {
        return ReusableData.FormatString(
            "{0} - baseBoatYardUId: {1}, boatTypeId: {2}, dockIndex: {3}, isAutoBuild: {4}",
            base.ToString(),
            this.baseBoatYardUId,
            this.boatTypeId,
            this.dockIndex,
            this.isAutoBuild);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.baseBoatYardUId, buffer, offset);
        // Write order must match the read order in Deserialise field for field.
        offset = DataEncoder.Encode(this.dockIndex, buffer, offset);
        offset = DataEncoder.Encode(this.boatTypeId, buffer, offset);
        offset = DataEncoder.Encode(this.isAutoBuild, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.baseBoatYardUId, buffer, offset);
        offset = DataEncoder.Decode(out this.dockIndex, buffer, offset);
        offset = DataEncoder.Decode(out this.boatTypeId, buffer, offset);
        offset = DataEncoder.Decode(out this.isAutoBuild, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
