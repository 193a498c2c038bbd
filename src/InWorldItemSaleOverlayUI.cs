/*
 * Shows a rising icon and price for an item sale, half a unit above a given point, optionally
 * after a delay. Init must run before Activate. When the delay is positive, DelayCo on CoreManager
 * calls the base Activate later, and Deactivate stops it so a pooled overlay is not activated
 * afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldItemSaleOverlayUI : InWorldRisingOverlayBaseUI
{
    public Image iconImg;
    public TextMeshProUGUI priceLbl;

    private float delay;
    private Coroutine activateCo;
    
    public void Init(ItemID itemTypeId, float price, Vector3 position, float delay)
    {
        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);
        // One decimal place in the current culture: 7 shows as 7.0, and 0.25 is rounded to one
        // digit.
        priceLbl.text = price.ToString("0.0");

        SetPosition(position + new Vector3(0, 0.5f, 0));
        
        this.delay = delay;
    }
    
    public override void Activate()
    {
        if (delay > 0)
        {
            activateCo = CoreManager.instance.StartCoroutine(DelayCo(delay));
        }
        else
        {
            base.Activate();
        }    
    }

    public override void Deactivate()
    {
        if (activateCo != null)
            CoreManager.instance.StopCoroutine(activateCo);

        activateCo = null;
        
        base.Deactivate();
    }

    private IEnumerator DelayCo(float delay)
    {
        // Waits in scaled time before the rise starts.
        yield return new WaitForSeconds(delay);
        base.Activate();
        yield break;
    }
}
