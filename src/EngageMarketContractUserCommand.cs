using System;

/// <summary>
/// Takes on a market contract at a trade terminal for one of its items; the terminal reference is cached locally but only
/// its uid is transmitted.
/// </summary>
public class EngageMarketContractUserCommand : UserCommand
{
	public override byte byteTypeId {
		get => (byte)UserCommand.Type.Engage_Market_Contract;
		set { }
	}

    public Building tradeTerminal;
    public int buildingUId;
    public int marketContractUId;
    public ItemID itemTypeId;

    public EngageMarketContractUserCommand() { }
    public EngageMarketContractUserCommand(Building tradeTerminal, int marketContractUId, ItemID itemTypeId)
    {
        this.tradeTerminal = tradeTerminal;
        this.buildingUId = this.tradeTerminal.uid;
        this.marketContractUId = marketContractUId;
        this.itemTypeId = itemTypeId;
    }

    public override bool Process()
    {
        // After deserialisation only buildingUId is set, so the terminal is resolved lazily here.
        if (tradeTerminal == null)
        {
            tradeTerminal = Game.instance.GetEntityByUId<Building>(buildingUId);
            if (tradeTerminal == null)
            {
                return false;
            }
        }
        return tradeTerminal.tradeTerminalData.EngageMarketContract(marketContractUId, itemTypeId);
    }
    /// <summary>
    /// Relies on Process having resolved tradeTerminal first when the command came off the wire.
    /// </summary>
    public override FloorTileLayer GetFocusLayer()
    {
        return tradeTerminal.occupierData.mainBaseLayer;
    }
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(buildingUId, buffer, offset);
        offset = DataEncoder.Encode(marketContractUId, buffer, offset);
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);

        return base.Serialise(buffer, offset);
    }
    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out marketContractUId, buffer, offset);
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
