/*
 * Links one item type to a market contract. Deliveries are passed to the contract first, and then
 * this object's own onItemFulfilled event fires. On save only the contract's uid is written. On
 * load that uid is parked in ppMarketContractUId, and OnPostDeserialise must run once the game's
 * market data can return the contract, to restore the reference.
 */
using System;
using UnityEngine;

public class MarketContractItemEngagement : ISerialisable
{
    public MarketContract marketContract;
    public ItemID itemTypeId;
    public event Action onItemFulfilled;
    /// <summary>
    /// -1 means no uid has been read, and OnPostDeserialise then skips the lookup.
    /// </summary>
    private int ppMarketContractUId = -1;

    public void OnPostDeserialise()
    {
        if (ppMarketContractUId > -1)
        {
            marketContract = Game.instance.marketData.GetContract(ppMarketContractUId);
        }
    }

    public void OnItemFulfilled(Player player)
    {
        marketContract.OnItemFulfilled(player, itemTypeId);
        if (onItemFulfilled != null)
        {
            onItemFulfilled();
        }
    }

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(marketContract.uid, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out ppMarketContractUId, buffer, offset);
        return offset;
    }
}
