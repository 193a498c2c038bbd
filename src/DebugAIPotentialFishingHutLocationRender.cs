/*
 * Pooled debug marker whose Deactivate override only defers to the base class.
 */
using UnityEngine;

public class DebugAIPotentialFishingHutLocationRender : AssetPoolItem
{
    public override void Deactivate()
    {
        base.Deactivate();
    }
}
