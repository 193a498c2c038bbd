/*
 * One row of the natural resources list. It shows a resource type's icon and name, the number of
 * infinite mountain mines of that type and its deposit amount. Its toggle asks the parent panel to
 * show or hide that type's map indicators. In the scenario editor the values cover the whole map;
 * otherwise they come from what the local player can see, and the hidden type instead counts what
 * the player has not yet found.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TMPro;

public class MapOverviewNaturalResourceRowUI : AssetPoolItem {

    public Image iconImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI infiniteAmountLbl;
    public TextMeshProUGUI depositAmountLbl;
    public Toggle indicatorTgl;

    private MapOverviewPanelNaturalResourcesSubPanelUI parentPanelUI;
    private NaturalResourceID naturalResourceTypeId;

    public void Init(MapOverviewPanelNaturalResourcesSubPanelUI parentPanelUI, NaturalResourceID naturalResourceTypeId, bool isIndicatorsOn) {
        this.parentPanelUI = parentPanelUI;
        this.naturalResourceTypeId = naturalResourceTypeId;

        titleLbl.text = naturalResourceTypeId.ToName();
        iconImg.sprite = IconManager.instance.GetSpriteIcon(naturalResourceTypeId);

        // The toggle is set while the row may still be inactive; OnClickIndicatorToggled ignores
        // calls while the row is inactive, so this starting value is not reported to the parent.
        indicatorTgl.isOn = isIndicatorsOn;
        this.gameObject.SetActive(true);

        Refresh();
    }

    public override void Activate() {
        base.Activate();
    }

    public override void Deactivate() {
        this.parentPanelUI = null;
        base.Deactivate();
    }

    public void Refresh() {
        if (CoreManager.instance.mode == CoreManager.Mode.SCENARIO_EDITOR) {
            // Mines and surface groups are processed first, so the counts below include the
            // editor's latest changes.
            Game.instance.ForceProcessNaturalResourceShaftMines();
            Game.instance.ForceProcessNaturalResourceSurfaceGroups();

            var count = Game.instance.mountainNaturalResourceMines.Count(mine => mine.naturalResourceTypeId == this.naturalResourceTypeId);
            infiniteAmountLbl.text = count.ToString();

            int amount = 0;

            // The deposit amount adds up every resource in every group of this type; two groups
            // holding 30 and 20 give 50.
            var matchingGroups = Game.instance.naturalResourceGroups.FindAll(natResGrp => natResGrp.naturalResourceTypeId == this.naturalResourceTypeId);
            foreach (var natResGrp in matchingGroups) {
                foreach (var natRes in natResGrp.naturalResources) {
                    amount += natRes.amount;
                }
            }
            depositAmountLbl.text = amount.ToString();
        } else if (this.naturalResourceTypeId != NaturalResourceID._HIDDEN) {
            // The player's dictionaries are indexed directly, so each non-hidden type needs an
            // entry in both.
            infiniteAmountLbl.text = Player.me.visibleMountainNaturalResourceMineUIdDict[this.naturalResourceTypeId].Count.ToString();
            depositAmountLbl.text = Player.me.visibleNaturalResourceCount[this.naturalResourceTypeId].ToString();
        } else {
            // For the hidden type, counts the mines and groups the player has not seen. With 10
            // mines of which 4 are visible, and 20 groups of which 15 are visible, the label shows
            // 6 + 5 = 11. The deposit label is left unchanged.
            var totalMines = 0;
            foreach (var item in Player.me.visibleMountainNaturalResourceMineUIdDict) {
                totalMines += item.Value.Count;
            }
            var totalRemainingMines = Game.instance.mountainNaturalResourceMines.Count - totalMines;
            // The same counter is reused to total the visible groups.
            totalMines = 0;
            foreach (var item in Player.me.visibleNaturalResourceGroupIdDict) {
                totalMines += item.Value.Count;
            }
            totalRemainingMines += Game.instance.naturalResourceGroupDict.Count - totalMines;
            this.infiniteAmountLbl.text = totalRemainingMines.ToString();
        }
    }

    public void OnClickIndicatorToggled(bool isOn) {
        if (this.gameObject.activeSelf) {
            parentPanelUI.OnIndicatorToggled(naturalResourceTypeId, isOn);
        }
    }
}
