/*
 * Fills a container with pooled island storage rows, each given an island number, an item and a
 * target. It refreshes them all on "meStorageChanged" between InitGame and UnInitGame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class GameScenarioPanelChallenge2GoalsUI : BaseMonoBehaviour
{
    public Transform rowsTfm;

    List<GameScenarioPanelChallenge2IslandStorageRowUI> rows = new List<GameScenarioPanelChallenge2IslandStorageRowUI>();

    public void Init()
    {
        DrawRows();
        Refresh();
    }

    public void InitGame()
    {
        GameEventAggregator.Listen(this, "meStorageChanged", Player_onStorageChanged);
    }

    public void UnInitGame()
    {
        GameEventAggregator.StopListening(this, "meStorageChanged");
    }

    void Player_onStorageChanged()
    {
        Refresh();
    }

    void ClearRows()
    {
        // Returns every pooled row of this type to the pool.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<GameScenarioPanelChallenge2IslandStorageRowUI>();
    }

    void DrawRows()
    {
        ClearRows();

        // Five rows for islands 1 to 5, each asking for 100 of ItemID.BEER.
        for(int i = 0; i < 5; i++)
        {
            GameScenarioPanelChallenge2IslandStorageRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioPanelChallenge2IslandStorageRowUI>();
            row.Init(i + 1, ItemID.BEER, 100);
            row.Activate(rowsTfm);
            rows.Add(row);
        }
    }

    public void Refresh()
    {
        foreach(GameScenarioPanelChallenge2IslandStorageRowUI row in rows)
        {
            row.Refresh();
        }
    }
}
