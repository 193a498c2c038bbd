/*
 * A pooled row in the water list. It shows a type's name, its icon and a count, and has a toggle
 * that reports to the water sub-panel. In the scenario editor the count is the number of groups of
 * the type. Otherwise it is what the local player has revealed, or, for _HIDDEN, how many spots
 * and groups remain unrevealed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapOverviewWaterContentRowUI : AssetPoolItem
{
    /* NON-SERIALIZABLE */
    private MapOverviewPanelWaterContentsSubPanelUI parentPanelUI;
    private WaterContentID waterContentId;

    /* SERIALIZABLE */
    public Image iconImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI infiniteAmountLbl;
    public TextMeshProUGUI depositAmountLbl;
    public Toggle indicatorTgl;

    /* CUSTOM METHODS */
    public void Init(MapOverviewPanelWaterContentsSubPanelUI parentPanelUI, WaterContentID waterContentId, bool isIndicatorsOn)
    {
        this.parentPanelUI = parentPanelUI;
        this.waterContentId = waterContentId;
        titleLbl.text = waterContentId.ToName();
        iconImg.sprite = IconManager.instance.GetSpriteIcon(waterContentId);

        // The toggle is set before the object is activated, so the activeSelf guard in
        // OnClickIndicatorToggled can stop this change from being forwarded.
        indicatorTgl.isOn = isIndicatorsOn;

        gameObject.SetActive(true);

        Refresh();
    }

    public override void Activate()
    {
        base.Activate();
    }

    public override void Deactivate()
    {
        parentPanelUI = null;
        base.Deactivate();
    }

    public void Refresh()
    {
        // The scenario editor counts entries in the game's group list whose type matches. Spots
        // outside groups are not counted.
        if (CoreManager.instance.mode == CoreManager.Mode.SCENARIO_EDITOR)
        {
            int count = 0;
            Debug.LogFormat("Game.instance.waterContentGroups: {0}", Game.instance.waterContentGroups.Count);
            foreach (WaterContentGroup item in Game.instance.waterContentGroups)
            {
                if (item.waterContentTypeId == waterContentId)
                {
                    count++;
                }
            }

            infiniteAmountLbl.text = count.ToString();
        }
        else
        {
            if (waterContentId == WaterContentID._HIDDEN)
            {
                // The unrevealed count adds two parts. The first is spots of types other than
                // ROCK_FISH and LOBSTER, minus the player's visible uids of those types. The
                // second is all groups minus the group ids the player sees. For example, 10 such
                // spots with 4 seen gives 6, and 5 groups with 2 seen adds 3, showing 9.
                int weCanSeeCount = 0;
                int cannotSeeCount = 0;
                foreach (KeyValuePair<WaterContentID, HashSet<int>> item in Player.me.visibleWaterContentUIdDict)
                {
                    if (item.Key != WaterContentID.ROCK_FISH && item.Key != WaterContentID.LOBSTER)
                    {
                        weCanSeeCount += item.Value.Count;
                    }
                }

                foreach (WaterContent item in Game.instance.GetAllWaterContents())
                {
                    if (item.typeId != WaterContentID.ROCK_FISH && item.typeId != WaterContentID.LOBSTER)
                    {
                        cannotSeeCount++;
                    }
                }

                cannotSeeCount = cannotSeeCount - weCanSeeCount;

                weCanSeeCount = 0;
                foreach (KeyValuePair<WaterContentID, HashSet<int>> item in Player.me.visibleWaterContentGroupIdDict)
                {
                    weCanSeeCount += item.Value.Count;
                }
                cannotSeeCount += Game.instance.waterContentGroupDict.Count - weCanSeeCount;

                infiniteAmountLbl.text = cannotSeeCount.ToString();
            }
            else
            {
                // ROCK_FISH and LOBSTER show revealed groups, and other types show revealed single
                // spots. Either dictionary must hold an entry for the type, because indexing a
                // missing key throws.
                if (waterContentId == WaterContentID.ROCK_FISH || waterContentId == WaterContentID.LOBSTER)
                {
                    infiniteAmountLbl.text = Player.me.visibleWaterContentGroupIdDict[waterContentId].Count.ToString();
                }
                else
                {
                    infiniteAmountLbl.text = Player.me.visibleWaterContentUIdDict[waterContentId].Count.ToString();
                }
            }
        }
    }

    public void OnClickIndicatorToggled(bool isOn)
    {
        // Only a shown row forwards its toggle, so changes made while the row is inactive never
        // redraw the panel's markers.
        if (gameObject.activeSelf)
        {
            parentPanelUI.OnIndicatorToggled(waterContentId, isOn);
        }
    }
}
