/*
 * Base for screen overlays pinned to a world point. Activate caches the camera and the holder
 * size, resets curYOffset and places the overlay once. Each CustomUpdate then maps worldPos
 * through the camera's viewport into holder space and adds curYOffset.
 */
using UnityEngine;

public class InWorldOverlayUI : AssetPoolItem
{
    public RectTransform mainRect;

    protected Vector3 worldPos;

    private float targetHolderWidth;
    private float targetHolderHeight;

    private Camera cam;
    
    protected float curYOffset;
    
    public void SetPosition(Vector3 worldPos)
    {
        this.worldPos = worldPos;
    }
    
    public override void Activate()
    {
        cam = CameraManager.instance.cam;
        targetHolderWidth = GameUI.instance.inWorldOverlayHolder.rect.width;
        targetHolderHeight = GameUI.instance.inWorldOverlayHolder.rect.height;
        curYOffset = 0;
        CustomUpdate();
        base.Activate();
    }

    public override void Deactivate()
    {
        cam = null;
        
        base.Deactivate();
    }
    
    public virtual void CustomUpdate()
    {
        // cam is null before Activate and after Deactivate, so updates then do nothing.
        if (cam == null)
        {
            return;
        }

        Vector2 pos = cam.WorldToViewportPoint(worldPos);
        // Viewport coordinates run from 0 to 1 and are scaled by the holder size cached at
        // Activate. For example, (0.5, 0.25) in a 1920×1080 holder with an offset of 10 gives
        // (960, 280).
        Vector2 finalPos = new Vector2(pos.x * targetHolderWidth, pos.y * targetHolderHeight + curYOffset);
        mainRect.anchoredPosition = finalPos;
    }
}
