/*
 * Shows a rising icon for an item supplied at a point, half a unit above it, optionally after a
 * delay. Init must run before Activate. A positive delay runs DelayCo on CoreManager, which calls
 * the base Activate later; Deactivate stops that coroutine so a pooled overlay does not activate
 * after being returned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldItemSuppliedOverlayUI : InWorldRisingOverlayBaseUI
{
    public Image iconImg;

    private float delay;
    private Coroutine activateCo;
    
    public void Init(ItemID itemTypeId, Vector3 position, float delay)
    {
        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);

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
        // Waits in scaled time, so a delay of 1 starts the rise one second of game time later.
        yield return new WaitForSeconds(delay);
        base.Activate();
        yield break;
    }
}
