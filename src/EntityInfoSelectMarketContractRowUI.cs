/*
 * Pooled row for one market contract: it shows the contract's title and time left and holds one
 * child row per running cost. Init stores the panel, trade terminal and contract, builds the child
 * rows and refreshes, while Deactivate returns the children to the pool and drops references
 * before pooling itself.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class EntityInfoSelectMarketContractRowUI : AssetPoolItem
{
    public MarketContract marketContract { get; private set; }

    public TextMeshProUGUI mainLbl;
    public TextMeshProUGUI timeLeftLbl;

    [Header("Content")]
    public Transform rowHolder;

    private EntityInfoSelectMarketContractSidePanelUI sidePanelUI;
    private Building tradeTerminal;

    private List<EntityInfoSelectMarketContractRunningCostRowUI> rows =
        new List<EntityInfoSelectMarketContractRunningCostRowUI>();

    public void Init(EntityInfoSelectMarketContractSidePanelUI sidePanelUI, Building tradeTerminal,
        MarketContract marketContract)
    {
        this.sidePanelUI = sidePanelUI;
        this.tradeTerminal = tradeTerminal;
        this.marketContract = marketContract;
        mainLbl.text = marketContract.title;
        DrawRows();
        Refresh();
    }

    public override void Deactivate()
    {
        this.sidePanelUI = null;
        this.tradeTerminal = null;
        this.marketContract = null;
        ClearRows();
        base.Deactivate();
    }

    /// <summary>
    /// Resets only this row's own children, item by item, since running-cost rows of other contract
    /// rows are live at the same time.
    /// </summary>
    private void ClearRows()
    {
        int c = rows.Count;
        while (c-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<EntityInfoSelectMarketContractRunningCostRowUI>(rows[c]);
        }

        rows.Clear();
    }

    private void DrawRows()
    {
        this.ClearRows();

        // The fields are set in Init before DrawRows, so each child is built with this row's
        // panel, terminal and contract.
        int c = this.marketContract.runningCosts.Count;
        for (int i = 0; i < c; i++)
        {
            RunningCost resourceVO = this.marketContract.runningCosts[i];
            EntityInfoSelectMarketContractRunningCostRowUI row =
                ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectMarketContractRunningCostRowUI>();
            row.Init(this.sidePanelUI, this.tradeTerminal, this.marketContract, resourceVO);
            row.Activate(this.rowHolder);
            this.rows.Add(row);
        }
    }

    public void Refresh()
    {
        // Time left is the ticks until expiration converted to game days, shown with at most one
        // decimal; for example, 2 days prints "2" and 1.5 prints "1.5".
        timeLeftLbl.text = (marketContract.expirationTick - Game.instance.gameTick).ToGameDays().ToString("0.#");

        int c = this.rows.Count;
        for (int i = 0; i < c; i++)
        {
            rows[i].Refresh();
        }
    }
}
