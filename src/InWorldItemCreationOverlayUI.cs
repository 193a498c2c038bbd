/*
 * Shows a rising icon for a newly made item, one unit above the unit's render, optionally after a
 * delay. Init must run before Activate. A positive delay runs DelayCo on CoreManager, which calls
 * the base Activate later; Deactivate stops that coroutine so a pooled overlay is not activated
 * afterwards.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldItemCreationOverlayUI : InWorldRisingOverlayBaseUI
{
    public Image iconImg;
    
    private float delay;
    private Coroutine activateCo;

    public void Init(Item item, EntityRender unitRender, float delay)
    {
        iconImg.sprite = IconManager.instance.GetSpriteIcon(item.typeId);

        SetPosition(unitRender.transform.position + new Vector3(0, 1, 0));
        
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
        // WaitForSeconds counts scaled time, so a delay of 0.5 starts the rise half a second of
        // game time later.
        yield return new WaitForSeconds(delay);
        base.Activate();
        yield break;
    }
}
