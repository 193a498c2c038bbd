/*
 * Collects floor tile layers to highlight, each as a pooled entry carrying an overlay type, colour
 * and rotation, plus a coord set for quick membership checks. Add and any non-empty Clear set
 * isDirty, and ResetDirty lowers it. Release empties the group, lowers the flag and returns the
 * group to its cache.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class HighlightOverlayGroup : ObjectCacheItem
{
    public List<HighlightOverlayGroupLayerEntry> layerEntries 
        = new List<HighlightOverlayGroupLayerEntry>();
    /// <summary>
    /// Holds each coord once even when several entries share it; DoesContain reads only this set.
    /// </summary>
    public HashSet<FloorIntVector2> layerCoordHash 
        = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    public int depth { get; private set; }
    public bool isDirty { get; private set; }
    public int id;
    
    public void Init(int depth)
    {
        this.depth = depth;
    }

    public override void Release()
    {
        Clear();
        ResetDirty();
        base.Release();
    }

    /// <summary>
    /// Replaces the current contents; when no color is passed, entries get transparent black.
    /// </summary>
    public void Set(List<FloorTileLayer> layers, TerrainOverlayTypeId overlayTypeId, Color color = default)
    {
        Clear();
        foreach (var layer in layers)
        {
            this.Add(layer, overlayTypeId, color);
        }
    }

    public void Set(FloorTileLayer layer, TerrainOverlayTypeId overlayTypeId)
    {
        Clear();
        this.Add(layer, overlayTypeId);
    }

    public void Add(List<FloorTileLayer> layers, TerrainOverlayTypeId overlayTypeId)
    {
        foreach (var layer in layers)
        {
            this.Add(layer, overlayTypeId);
        }
    }

    public bool DoesContain(FloorIntVector2 coord)
    {
        return layerCoordHash.Contains(coord);
    }

    public void Add(FloorTileLayer layer, TerrainOverlayTypeId overlayTypeId, Color overrideCol = default, int rotation = -1)
    {
        // A null layer is skipped and leaves isDirty unchanged.
        if (layer == null)
        {
            return;
        }

        // Entries come from a shared pool through ReusableData and go back to it through Release
        // in Clear.
        var newEntry = ReusableData.GetHighlightOverlayGroupLayerEntry();
        newEntry.layer = layer;
        newEntry.overlayTypeId = overlayTypeId;
        newEntry.rotation = rotation;
        newEntry.color = overrideCol;
        
        this.layerEntries.Add(newEntry);
        this.layerCoordHash.Add(layer.coord);
        
        this.isDirty = true;
    }

    public void ForceDirty()
    {
        isDirty = true;
    }

    public void ResetDirty()
    {
        isDirty = false;
    }

    public void Clear()
    {
        // An already empty group returns early, so clearing it does not mark it dirty.
        if (this.layerEntries.Count == 0)
        {
            return;
        }

        var count = this.layerEntries.Count;
        // Releases the entries from last to first before emptying both collections.
        while (count-- > 0)
        {
            this.layerEntries[count].Release();
        }
        
        this.layerEntries.Clear();
        this.layerCoordHash.Clear();
        this.isDirty = true;
    }
}
