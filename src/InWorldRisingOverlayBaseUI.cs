/*
 * Base for overlays that drift upward and fade out, then return themselves to the pool, timed by
 * game ticks rather than frames.
 */
using UnityEngine;

public class InWorldRisingOverlayBaseUI : InWorldOverlayUI
{
    public CanvasGroup canvasGrp;
    
    private float offsetAmount = 1f;
    private int targetTickCount = 120;
    private int endFadeTickCount = 10;

    private Item item;
    private float curOffsetAmount;
    private int count;

    private int lastTick;

    protected void SetDurationTicks(int newTargetTickCount)
    {
        targetTickCount = newTargetTickCount;
    }
    
    public override void Activate()
    {
        GameUI.instance.AddActiveInWorldOverlay(this);

        // These fields are reset before base.Activate, because it calls CustomUpdate, which reads
        // count and lastTick.
        count = 0;
        curOffsetAmount = offsetAmount;
        canvasGrp.alpha = 1;
        lastTick = Game.instance.gameTick;
        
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

        // Catches up on every tick since the last update. Each tick adds a step 2% smaller than
        // the one before (1, then 0.98, then 0.9604), about 45.6 in total over 120 ticks.
        while (lastTick < Game.instance.gameTick)
        {   
            curYOffset += curOffsetAmount;
            curOffsetAmount *= 0.98f;
            
            ++count;
            ++lastTick;
        }
        
        // Fades over the last 10 ticks: at count 115 alpha is 0.5, and at 120 the overlay returns
        // itself to the pool.
        if(count > targetTickCount - endFadeTickCount)
        {
            canvasGrp.alpha = (targetTickCount - count)/(float)endFadeTickCount;
            if (count >= targetTickCount)
            {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem(this);
            }
        }
    }
}
