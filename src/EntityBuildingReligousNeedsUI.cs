/*
 * Builds the religious needs panel for one building: one pooled row per active need, plus a
 * satisfaction bar. Init stores the building, builds the rows and activates the GameObject. That
 * activation runs OnEnable, which subscribes to the building's upgrade event so the rows are
 * rebuilt when the building upgrades. Refresh sets the satisfaction bar and asks every row to
 * update. The food prompt methods forward to the row for simple food.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// Panel that makes up the entity info panel
/// </summary>
public class EntityBuildingReligousNeedsUI:EntitySubInfoUI
{
    public Image satisfactionBar;
    public TextMeshProUGUI satisfactionLbl;
    /// <summary>
    /// Width of the satisfaction bar when it is full.
    /// </summary>
    public float barWidth = 304f;

    [Header("Rows")]
    public Transform rowHolder;

    /// <summary>
    /// The rows this panel currently shows, in the same order as activeNeedsData.activeNeeds. Kept
    /// so Refresh and the prompt methods can reach them.
    /// </summary>
    private List<EntityBuildingReligousNeedsRowUI> rows = new List<EntityBuildingReligousNeedsRowUI>();

    [Header("Residences")]
    public TextMeshProUGUI resCountLbl;

    private Building building;

    /// <summary>
    /// Released and set to null in Close if one is held.
    /// </summary>
    private Projector mainPrj;

    public void Init(Building building)
    {
        this.building = building;

        Draw();

        // building is set before this line because OnEnable reads it as soon as the object turns
        // active.
        gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        building.onUpgraded += Building_onUpgraded;
    }

    private void OnDisable()
    {
        building.onUpgraded -= Building_onUpgraded;
    }

    /// <summary>
    /// An upgrade can change the set of active needs, so the rows are rebuilt from scratch.
    /// </summary>
    private void Building_onUpgraded(Building building)
    {
        Draw();
    }

    private void ClearRows()
    {
        // Pooled rows are reset before the list is cleared, so no row stays subscribed to the
        // building's events.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityBuildingReligousNeedsRowUI>();

        rows.Clear();
    }
        
    private void Draw()
    {
        ClearRows();

        for (int i = 0; i < building.activeNeedsData.activeNeeds.Count; i++) {
            var row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingReligousNeedsRowUI>();

            row.Init(building, building.activeNeedsData.activeNeeds[i]);
            // Rows are not refreshed here, so their labels stay empty until the next Refresh.
            row.Activate(rowHolder, true);
            rows.Add(row);
        }
    }
        
    public override void Refresh()
    {
        // Satisfaction is all or nothing: 1 when the state is Full and 0 otherwise. The bar is
        // therefore either at barWidth or at zero width.
        var value = building.activeNeedsData.state == BuildingActiveNeedsData.SatisfactionState.Full ? 1f : 0;
        var satisfactionRectSizeDelta = satisfactionBar.rectTransform.sizeDelta;
        satisfactionRectSizeDelta.x = barWidth * value;
        satisfactionBar.rectTransform.sizeDelta = satisfactionRectSizeDelta;
        // Since value is only 0 or 1, the bar shows LOW_SUPPLY when empty and FULL_SUPPLY when
        // full.
        satisfactionBar.color = value < 0.3f ? ResourceSingleton<GameColours>.Instance.LOW_SUPPLY : (value < 1f ? ResourceSingleton<GameColours>.Instance.NEED_SUPPLY : ResourceSingleton<GameColours>.Instance.FULL_SUPPLY);
        
        for (int i = 0; i < rows.Count; i++) {
            var row = rows[i];

            row.Refresh();
        }
    }

    public override void Close()
    {
        ClearRows();

        if (mainPrj != null)
        {
            GameRender.instance.ResetReligousProjector(mainPrj);
            mainPrj = null;
        }
        
        base.Close();

        // Cleared after base.Close.
        building = null;
    }

    /// <summary>
    /// Proxy event listener
    /// </summary>
    public void PromptFoodIcon()
    {
        // Only the first row whose category is FOOD_SIMPLE is prompted.
        foreach (EntityBuildingReligousNeedsRowUI row in rows)
        {
            if (row.activeNeed.info.itemCategory == Item.Category.FOOD_SIMPLE)
            {
                row.Prompt();
                break;
            }
        }
    }


    /// <summary>
    /// Proxy event listener
    /// </summary>
    public void UnpromptFoodIcon()
    {
        foreach (EntityBuildingReligousNeedsRowUI row in rows)
        {
            if (row.activeNeed.info.itemCategory == Item.Category.FOOD_SIMPLE)
            {
                row.Unprompt();
                break;
            }
        }
    }
}
