using TMPro;
using UnityEngine.UI;

/// <summary>
/// Pooled pick-list row for a building type and age. Deactivate drops subscribers before returning
/// to the pool.
/// </summary>
public class SelectBuildingTypeRowUI : AssetPoolItem
{
    public Image iconImg;
    public TextMeshProUGUI nameLbl;
    public TextMeshProUGUI ageLbl;

    BuildingAge buildingAge;


    public event System.Action<BuildingAge> onSelect;


    public void Init(BuildingAge buildingAge)
    {
        this.buildingAge = buildingAge;

        // An age of _NONE has no icon of its own, so the level 1 icon is used. The age label
        // is hidden in that case.
        iconImg.sprite = IconManager.instance.GetSpriteIcon(buildingAge.buildingTypeId, buildingAge.age == Age._NONE ? Age.LEVEL_1 : buildingAge.age);
        nameLbl.text = buildingAge.buildingTypeId.ToName();
        ageLbl.gameObject.SetActive(buildingAge.age != Age._NONE);
        ageLbl.text = ltext.FormatString("({0})", buildingAge.age.ToName());
    }

    public override void Deactivate()
    {
        onSelect = null;
        base.Deactivate();
    }

    void DoSelect()
    {
        if (onSelect != null) onSelect(buildingAge);
    }

    public void Click()
    {
        DoSelect();
    }
}
