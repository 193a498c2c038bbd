/// <summary>
/// Raises the issuing player's military size by the given amount.
/// </summary>
public class IncreaseMilitarySizeUserCommand : UserCommand
{
    /// <summary>
    /// The type id is fixed for this command, and the setter discards any value given.
    /// </summary>
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Increase_Military_Size; } set { } }

    public int amount = 1;

    public IncreaseMilitarySizeUserCommand() { }

    public IncreaseMilitarySizeUserCommand(int amount)
    {
        this.amount = amount;
    }

    public override bool Process()
    {
        Player player = GetPlayer();
        // Returns false and changes nothing when no player is found or amount is zero or negative,
        // so this command can only raise the size.
        if (player == null || amount <= 0)
        {
            return false;
        }

        player.militarySize += amount;
        return true;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - amount: {1}", base.ToString(), amount);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // amount is written before the base fields and read back in the same order in Deserialise;
        // both return the offset just past what they handled.
        offset = DataEncoder.Encode(amount, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out amount, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
