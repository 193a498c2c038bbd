/*
 * A pooled row showing how much of one production requirement the building's incoming storage
 * holds. Init only stores the building and the requirement. Refresh reads the stored amount each
 * time, writes "stored/required" and sizes the bar. Deactivate clears both references, so Refresh
 * cannot run on a row that has been returned to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityBuildingItemProductionRowUI : AssetPoolItem
{
    #region FIELDS
    public Text nameLabel;
    public Text progressLabel;

    public RawImage parentBar, widthBar;
    #endregion

    /// <summary>
    /// This is the full bar width when the requirement is met.
    /// </summary>
    private int maxWidth = 215;

    private Building building;
    private BuildingProductionRequirement requirement;

    #region Init
    public void Init(Building building, BuildingProductionRequirement requirement)
    {
        this.building = building;
        this.requirement = requirement;
    }
    #endregion

    #region BasePoolItem
    public override void Deactivate()
    {
        building = null;
        requirement = null;
        base.Deactivate();
    }
    #endregion

    #region Draw
    public void Refresh()
    {
        var itemInfo = requirement.itemTypeId.ToInfo();

        nameLabel.text = itemInfo.GetName();

        int storedAmount = building.incomingStorageData.GetStoredAmountOfItem(requirement.itemTypeId);
        // For example, 8 stored of 5 required gives the label "8/5" and a ratio of 1.6. The ratio
        // is then held at 1, so the bar stays 215 wide and turns FULL_SUPPLY.
        float ratio = storedAmount / (float)requirement.amount;

        progressLabel.text = storedAmount.ToString() + "/" + requirement.amount.ToString();

        // Cap at 1
        if(ratio > 1)
        {
            ratio = 1;
        }

        // Update Width
        widthBar.rectTransform.sizeDelta = new Vector2(maxWidth * ratio, widthBar.rectTransform.sizeDelta.y);
        widthBar.color = ratio < 1 ? ResourceSingleton<GameColours>.Instance.UI_DEFAULT_CAPACITY : ResourceSingleton<GameColours>.Instance.FULL_SUPPLY;
    }
    #endregion
}
