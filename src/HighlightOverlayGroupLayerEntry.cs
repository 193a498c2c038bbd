/*
 * A pooled record of one highlighted layer; Release drops the layer reference and resets rotation
 * to its default of -1, and Add overwrites all four fields when the record is reused.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class HighlightOverlayGroupLayerEntry : ObjectCacheItem
{
    public FloorTileLayer layer;
    public TerrainOverlayTypeId overlayTypeId;
    /// <summary>
    /// FormerlySerializedAs lets Unity load values that were saved under the name overrideCol.
    /// </summary>
    [FormerlySerializedAs("overrideCol")] public Color color;
    public int rotation = -1;

    public override void Release()
    {
        this.layer = null;
        this.rotation = -1;
        base.Release();
    }

    public override string ToString()
    {
        return ReusableData.FormatString("[{0}] {1}, rot: {2}", this.overlayTypeId, this.layer, this.rotation);
    }
}
