/*
 * Fills one pooled row with an entity's icon, name and current proximity boost, for either a
 * building or a land route.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityBuildingProximityBoostEntryRowUI : AssetPoolItem
{
    public Image iconImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI boostLbl;

    public void Init(Building building)
    {
        iconImg.sprite = IconManager.instance.GetSpriteIcon(building.typeId, building.age);
        titleLbl.text = building.GetName();
        // The boost fraction is scaled by 100 and floored, so 0.157 shows as 15.
        boostLbl.text = Mathf.FloorToInt(building.GetDataComponent<BuildingProximityBoostTargetData>(EntityDataComponent.TypeID.Building_Proximity_Boost_Target).currentBoost * 100).ToString();
    }

    public void Init(LandRoute landRoute)
    {
        iconImg.sprite = IconManager.instance.GetSpriteIcon(landRoute.typeId);
        // A land route without a unit shows a dash as its title.
        titleLbl.text = landRoute.unit != null ? landRoute.unit.GetName() : "-";
        boostLbl.text = Mathf.FloorToInt(landRoute.GetDataComponent<BuildingProximityBoostTargetData>(EntityDataComponent.TypeID.Building_Proximity_Boost_Target).currentBoost * 100).ToString();
    }

    public override void Activate()
    {
        base.Activate();
    }

    public override void Deactivate()
    {
        base.Deactivate();
    }
}
