/*
 * A pooled row for one item type's production total. Init sets the name and icon once, and Refresh
 * sets the amount text and a bar filled by a given share, which the panel computes against its
 * largest total.
 */
using System;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ColonyStatsPanelResourceProductionTotalsRowUI : AssetPoolItem
{
    public Image iconImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI amountLbl;
    public SlicedFilledImage amountImg;

    public ItemID itemTypeId { get; private set; }
    public event Action<ColonyStatsPanelResourceProductionTotalsRowUI> onClick;

    public void Init(ItemID itemTypeId)
    {
        this.itemTypeId = itemTypeId;
        titleLbl.text = (itemTypeId).ToName();
        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);
    }

    public override void Deactivate()
    {
        onClick = null;

        base.Deactivate();
    }

    public void Refresh(int amount, float shareAmount) {
        amountLbl.text = amount.ToString();
        amountImg.fillAmount = shareAmount;
    }

    public void Click()
    {
        if (onClick != null)
            onClick(this);
    }
}
