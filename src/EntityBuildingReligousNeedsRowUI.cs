/*
 * Pooled row showing one active need of a building: the item category name, the energy gained, a
 * fill bar, an overflow bar and an item icon. Init must supply the building and need before
 * Activate, which subscribes to the building's demand events and the expected-item changes of its
 * incoming storage. Those events refresh only the item icon. The labels and bars are updated when
 * the owning panel calls Refresh.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Panel that makes up the entity info UI
/// </summary>
public class EntityBuildingReligousNeedsRowUI:AssetPoolItem
{
    public TextMeshProUGUI nameLbl;
    public Image backgroundBar;
    public Image mainBar;
    public Image overflowBar;
    public TextMeshProUGUI energyLbl;
    /// <summary>
    /// Item icon that is refreshed on demand and en-route changes, and is uninitialised in
    /// Deactivate.
    /// </summary>
    public ItemInDemandIconUI itemUI;

    /// <summary>
    /// Width of mainBar at 100% fill.
    /// </summary>
    public int maxWidth;
    /// <summary>
    /// Width the overflow bar reaches once amount is 3, which is two full units above 1.
    /// </summary>
    public int maxOverflowWidth;

    public BuildingActiveNeed activeNeed { get; private set; }

    private Building building;

    /// <summary>
    /// Only stores references. Nothing is drawn until Refresh is called.
    /// </summary>
    public void Init(Building building, BuildingActiveNeed activeNeed)
    {
        this.building = building;
        this.activeNeed = activeNeed;
    }

    /// <summary>
    /// Needs Init to have set building first; the handlers are subscribed before base.Activate.
    /// </summary>
    public override void Activate()
    {
        building.onItemDemandAdded += Building_onItemDemandAdded;
        building.onItemDemandRemoved += Building_onItemDemandRemoved;

        building.incomingStorageData.onExpectItemChanged += EntityBuildingConstructionRowUI_onExpectItemChanged;

        base.Activate();
    }

    /// <summary>
    /// Unsubscribes from the same building before the references are cleared, so this row can be
    /// reused safely for another building.
    /// </summary>
    public override void Deactivate()
    {
        building.onItemDemandAdded -= Building_onItemDemandAdded;
        building.onItemDemandRemoved -= Building_onItemDemandRemoved;

        building.incomingStorageData.onExpectItemChanged -= EntityBuildingConstructionRowUI_onExpectItemChanged;

        building = null;
        activeNeed = null;
        itemUI.UnInit();
        base.Deactivate();
    }

    private void Building_onItemDemandRemoved(ItemDemand obj)
    {
        itemUI.RefreshDemands();
    }

    private void Building_onItemDemandAdded(ItemDemand obj)
    {
        itemUI.RefreshDemands();
    }

    private void EntityBuildingConstructionRowUI_onExpectItemChanged(EntityStorageData storageData, Item arg1, EntityStorageData.ExpectChangeType expectChangeType)
    {
        itemUI.RefreshEnRoute();
    }

    public void Refresh()
    {
        nameLbl.text = Lexicon.GetName(activeNeed.info.itemCategory);

        var amount = activeNeed.GetAmount();

        // A full or overfull need shows the whole energy. Otherwise the energy is scaled and
        // rounded down, for example energyPotential 10 at amount 0.45 gives "+4/10".
        if (amount >= 1f) {
            energyLbl.text = "+" + activeNeed.energyPotential;
        } else {
            energyLbl.text = "+" + Mathf.FloorToInt(activeNeed.energyPotential * amount) + "/" + activeNeed.energyPotential;
        }

        // The main bar stops at full width, and anything above 1 is shown by the overflow bar
        // instead.
        var barFill = amount;
        if (barFill > 1f) {
            barFill = 1f;
        }

        mainBar.rectTransform.sizeDelta = new Vector2(maxWidth * barFill, mainBar.rectTransform.sizeDelta.y);

        if (amount <= 0f) {
            backgroundBar.color = ResourceSingleton<GameColours>.Instance.EMPTY_SUPPLY;
        } else {
            backgroundBar.color = Color.white;
        }

        // Colour bands: 0 or less is empty, under 0.3 is low, under 1 is needed, and 1 or more is
        // full.
        if (amount <= 0f) {
            mainBar.color = ResourceSingleton<GameColours>.Instance.EMPTY_SUPPLY;
        } else if (amount < 0.3f) {
            mainBar.color = ResourceSingleton<GameColours>.Instance.LOW_SUPPLY;
        } else if (amount < 1f) {
            mainBar.color = ResourceSingleton<GameColours>.Instance.NEED_SUPPLY;
        } else {
            mainBar.color = ResourceSingleton<GameColours>.Instance.FULL_SUPPLY;
        }

        var overflowValue = 0f;
        if (amount > 1f) {
            // Only the part above 1 counts, halved. Amount 2 gives 0.5 of maxOverflowWidth and
            // amount 3 gives all of it. The value is not capped, so amount 4 gives 1.5 times that
            // width.
            overflowValue = (amount - 1f) / 2f;
        }

        overflowBar.rectTransform.sizeDelta = new Vector2(maxOverflowWidth * overflowValue, overflowBar.rectTransform.sizeDelta.y);
    }

    public void Prompt()
    {
        itemUI.Prompt();
    }

    public void Unprompt()
    {
        itemUI.Unprompt();
    }
}
