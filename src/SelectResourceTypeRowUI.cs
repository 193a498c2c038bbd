/*
 * Pooled row showing one item type's icon and name. Click hands the stored ItemID to the onSelect
 * listeners, and Deactivate drops them so a reused row starts with none.
 */
using TMPro;
using UnityEngine.UI;

public class SelectResourceTypeRowUI : AssetPoolItem
{
    public Image iconImg;
    public TextMeshProUGUI nameLbl;

    ItemID itemTypeId;


    public event System.Action<ItemID> onSelect;


    public void Init(ItemID itemTypeId)
    {
        this.itemTypeId = itemTypeId;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);
        nameLbl.text = itemTypeId.ToName();
    }

    public override void Deactivate()
    {
        onSelect = null;
        base.Deactivate();
    }

    void DoSelect()
    {
        if (onSelect != null) onSelect(itemTypeId);
    }

    public void Click()
    {
        DoSelect();
    }
}
