/// <summary>
/// Debug command that marks a tech as researched for the issuing player, without a workshop.
/// </summary>
public class DebugResearchTechUserCommand : UserCommand
{
    /// <summary>
    /// The empty setter keeps the type id fixed to this class.
    /// </summary>
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Debug_Research_Tech; } set { } }

    private TechID techId;

    /// <summary>
    /// Leaves techId at its default until Deserialise sets it.
    /// </summary>
    public DebugResearchTechUserCommand() { }

    public DebugResearchTechUserCommand(TechID techId)
    {
        this.techId = techId;
    }

    public override bool Process()
    {
        Player player = GetPlayer();
        // This is the only failure case: with no issuing player there is nobody to credit the tech
        // to.
        if (player == null)
        {
            return false;
        }

        player.AddResearchedTech(techId);
        return true;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - techId: {1}", base.ToString(), techId);
    }

    /// <summary>
    /// Writes techId ahead of the base fields; Deserialise reads in that same order, so the two
    /// must change together.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(techId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out techId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
