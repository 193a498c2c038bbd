/*
 * Creates one pooled sale row for each item in the market, ordered by ItemID, each needing a
 * single sale. All rows re-read their sold counts whenever "meCashMoneyChanged" fires between
 * InitGame and UnInitGame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class GameScenarioPanelChallenge3GoalsUI : BaseMonoBehaviour
{
    public Transform rowsTfm;

    List<GameScenarioPanelChallenge3ResourceSaleRowUI> rows = new List<GameScenarioPanelChallenge3ResourceSaleRowUI>();

    public void Init()
    {
        DrawRows();
        Refresh();
    }

    public void InitGame()
    {
        GameEventAggregator.Listen(this, "meCashMoneyChanged", Player_onCashMoneyChanged);
    }

    public void UnInitGame()
    {
        GameEventAggregator.StopListening(this, "meCashMoneyChanged");
    }

    void Player_onCashMoneyChanged()
    {
        Refresh();
    }

    void ClearRows()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<GameScenarioPanelChallenge3ResourceSaleRowUI>();
    }

    void DrawRows()
    {
        ClearRows();

        // The keys are copied into a list so they can be sorted, which gives the rows a fixed
        // order.
        List<ItemID> itemTypeIds = new List<ItemID>();

        foreach (KeyValuePair<ItemID, MarketItemData> kp in Game.instance.marketData.itemDict)
        {
            itemTypeIds.Add(kp.Key);
        }

        itemTypeIds.Sort();

        foreach(ItemID itemTypeId in itemTypeIds)
        {
            GameScenarioPanelChallenge3ResourceSaleRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioPanelChallenge3ResourceSaleRowUI>();
            // With a target of 1, a single sale completes the row.
            row.Init(itemTypeId, 1);
            row.Activate(rowsTfm);
            rows.Add(row);
        }
    }

    public void Refresh()
    {
        foreach (GameScenarioPanelChallenge3ResourceSaleRowUI row in rows)
        {
            row.Refresh();
        }
    }
}
