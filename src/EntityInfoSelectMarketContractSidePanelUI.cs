/*
 * Side panel listing the game's active market contracts for a trade terminal, with one pooled row
 * each. Open stores the terminal, listens for the "marketContractsChanged" event to rebuild the
 * rows, draws them and shows the panel, and Close stops listening. Picking a running-cost row
 * records an EngageMarketContractUserCommand for the local player and closes the panel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoSelectMarketContractSidePanelUI : DraggablePanel
{
    private List<MarketContract> availableContracts = new List<MarketContract>();
    private List<EntityInfoSelectMarketContractRowUI> contractRows = new List<EntityInfoSelectMarketContractRowUI>();

    public Transform rowHolder;
    
    private Building tradeTerminal;

    public void Open(Building tradeTerminal)
    {
        this.tradeTerminal = tradeTerminal;
        // Listening starts before the first draw, and each event rebuilds every row from
        // Game.instance.marketData.
        GameEventAggregator.Listen(this, "marketContractsChanged", DrawContracts);
        DrawContracts();
        Refresh();
        gameObject.SetActive(true);
    }

    private void MarketData_onContractsChanged()
    {
        DrawContracts();
    }

    public override void Close()
    {
        this.tradeTerminal = null;
        GameEventAggregator.StopListening(this, "marketContractsChanged");
        gameObject.SetActive(false);
    }

    private void ClearRows()
    {
        int c = contractRows.Count;
        while (c-- > 0)
        {
            // Rows are returned one by one, so only this panel's contract rows go back to the
            // pool.
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<EntityInfoSelectMarketContractRowUI>(contractRows[c]);
        }

        contractRows.Clear();
    }

    private void DrawContracts()
    {
        this.ClearRows();

        int c1 = Game.instance.marketData.activeContracts.Count;
        for (int i1 = 0; i1 < c1; i1++)
        {
            MarketContract mc = Game.instance.marketData.activeContracts[i1];
            EntityInfoSelectMarketContractRowUI row =
                ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectMarketContractRowUI>();
            row.Init(this, this.tradeTerminal, mc);
            row.Activate(this.rowHolder);
            this.contractRows.Add(row);
        }
    }

    private void Refresh()
    {
        int c = this.contractRows.Count;
        for (int i = 0; i < c; i++)
        {
            EntityInfoSelectMarketContractRowUI row = contractRows[i];
            row.Refresh();
        }
    }

    /// <summary>
    /// The command carries the contract uid and the item type of the clicked running cost, and is
    /// recorded for Player.me rather than for the terminal's owner.
    /// </summary>
    public void OnRowClicked(EntityInfoSelectMarketContractRunningCostRowUI rowUI)
    {
        Game.instance.RecordUserCommand(new EngageMarketContractUserCommand(tradeTerminal, rowUI.marketContract.uid,
            rowUI.runningCost.cost.itemTypeId), Player.me);
        this.Close();
    }

    public void ClickClose()
    {
        this.Close();
    }
}
