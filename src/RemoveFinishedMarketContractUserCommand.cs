/*
 * Asks the game's market data to drop a finished contract identified by uid, and Process returns
 * that call's result. The contract uid is the only field serialised, and it is written before the
 * base class data.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class RemoveFinishedMarketContractUserCommand : UserCommand
{
    public override byte byteTypeId { get { return 95; } set { } }
    public RemoveFinishedMarketContractUserCommand() { }

    public RemoveFinishedMarketContractUserCommand(int marketContractUId)
    {
        this.marketContractUId = marketContractUId;
    }

    public override bool Process()
    {
        return Game.instance.marketData.RemoveFinishedContract(this.marketContractUId);
    }

    /// <summary>
    /// Set by the constructor or by Deserialise; no entity reference is kept, only the uid.
    /// </summary>
    private int marketContractUId;

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.marketContractUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.marketContractUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
