/*
 * Keeps a boost indicator floating half a unit above a target transform. Init must set that target
 * before the first CustomUpdate, which reads its position.
 */
using UnityEngine;

public class InWorldBoostIndicatorOverlayUI : InWorldOverlayUI
{
    private Transform targetTransform;

    public void Init(Transform targetTransform)
    {
        this.targetTransform = targetTransform;
    }


    #region Loop ==================================

    public override void Activate()
    {
        GameUI.instance.AddActiveInWorldOverlay(this);
        base.Activate();
    }
    public override void Deactivate()
    {
        GameUI.instance.RemoveActiveInWorldOverlay(this);
        base.Deactivate();
    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();
        SetPosition(targetTransform.position + new Vector3(0f, 0.5f, 0f));
    }
    #endregion
}
