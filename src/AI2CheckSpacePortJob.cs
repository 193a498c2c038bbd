/*
 * Sets up market trading for the AI while the market is enabled. If the player has no space port
 * and owns more than MIN_TILES tiles, it tries to place one, first within 10 of the headquarters
 * and then near the last workshop. When placement succeeds, or a port already exists, it applies
 * standing trade rules to the first space port. Those rules keep a recurring stone purchase order,
 * and a recurring selling rule for coal, or for logs when coal can't be sold.
 */
using System.Collections.Generic;

public class AI2CheckSpacePortJob : AI2Job
{
    /// <summary>
    /// Owned-tile threshold; the check is strictly greater, so a player with exactly 1000 tiles
    /// gets no port.
    /// </summary>
    const int MIN_TILES = 1000;
    public override byte byteTypeId { get { return (byte)AI2Job.Type.CheckSpacePort; } set { } }

    public override void OnPostDeserialise(AI2LogicData logicData)
    {
        base.OnPostDeserialise(logicData);
    }

    public override bool Process(ref AI2JobProcessLog processLog)
    {
        if (!Game.instance.isMarketEnabled)
        {
            return true;
        }

        List<Building> spacePorts;
        player.buildingsDict.TryGetValue(BuildingID.Space_Port, out spacePorts);
        if(spacePorts == null || spacePorts.Count == 0)
        {
            if (player.ccOwnedTileCoords.Count > MIN_TILES)
            {
                // The final argument is the search range used around the headquarters, and again
                // around the workshop fallback.
                bool placeSucceeded = logicData.TryBuildBuildingClosestToLayer(BuildingID.Space_Port, player.headquarters.occupierData.mainBaseLayer, 10);
                if (!placeSucceeded)
                {
                    List<Building> workshops = player.buildingsDict[BuildingID.Workshop];
                    if (workshops.Count > 0)
                    {
                        placeSucceeded = logicData.TryBuildBuildingClosestToLayer(BuildingID.Space_Port, workshops[workshops.Count - 1].occupierData.mainBaseLayer, 10);
                    }
                }

                if (placeSucceeded)
                {
                    // ProcessSellPurchaseRules looks the port up again and returns early if it is
                    // not yet listed in buildingsDict.
                    ProcessSellPurchaseRules();
                }
            }
        }
        else
        {
            ProcessSellPurchaseRules();
        }

        return true;
    }

    private void TryPlaceSpacePort()
    {
    }

    private void ProcessSellPurchaseRules()
    {
        List<Building> spacePorts;
        player.buildingsDict.TryGetValue(BuildingID.Space_Port, out spacePorts);
        if(spacePorts == null || spacePorts.Count == 0)
        {
            return;
        }

        // Only the first space port in the list gets trade rules.
        Building spacePort = spacePorts[0];

        // Checked before adding, so repeated runs don't stack stone purchase orders of 10.
        if(!spacePort.tradeTerminalData.HasPurchaseOrder(ItemID.STONE))
        {
            spacePort.tradeTerminalData.AddPurchaseOrder(BuildingTradeTerminalPurchaseOrder.Type.RECURRING, ItemID.STONE, 10);
        }

        // Coal is sold only when the market lists it and the player has produced it at least once.
        if (Game.instance.marketData.itemDict.ContainsKey(ItemID.COAL) && player.HasProducedItem(ItemID.COAL))
        {
            if (!spacePort.tradeTerminalData.HasSellingRule(ItemID.COAL))
            {
                // Clearing all selling rules first drops any earlier logs rule, so the port sells
                // coal alone.
                spacePort.tradeTerminalData.RemoveAllSellingRules();
                spacePort.tradeTerminalData.AddSellingRule(BuildingTradeTerminalSellingRule.Type.RECURRING, ItemID.COAL, 16);
            }
        }
        else
        {
            // A coal rule set on an earlier run is not removed here; the logs rule is added
            // alongside whatever rules remain.
            if (Game.instance.marketData.itemDict.ContainsKey(ItemID.LOGS))
            {
                if (!spacePort.tradeTerminalData.HasSellingRule(ItemID.LOGS))
                {
                    spacePort.tradeTerminalData.AddSellingRule(BuildingTradeTerminalSellingRule.Type.RECURRING, ItemID.LOGS, 16);
                }
            }
        }
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        return base.Deserialise(buffer, offset);
    }
}
