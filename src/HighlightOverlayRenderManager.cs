/*
 * Pools highlight overlay renderers and pairs each handed-out HighlightOverlayGroup with one of
 * them. GetOverlayGroup binds a queued or new renderer to a group from ReusableData, and
 * ReleaseOverlayGroup clears that renderer and requeues it. OnFloorTileLayerChanged marks groups
 * that cover a changed coordinate as dirty, and ProcessHighlightOverlays redraws and resets dirty
 * groups.
 */
using System.Collections.Generic;
using UnityEngine;

public class HighlightOverlayRenderManager : BaseMonoBehaviour
{
    public HighlightOverlayRender highlightOverlayRenderPrefab;

    /// <summary>
    /// Pre-creates five renderers; the post-decrement loop runs with i = 4, 3, 2, 1, 0, so they get
    /// those ids in that queue order.
    /// </summary>
    public void Init()
    {
        int i = 5;
        while (i-- > 0)
        {
            HighlightOverlayRender highlightOverlayRender = Object.Instantiate(highlightOverlayRenderPrefab, transform, worldPositionStays: true);
            highlightOverlayRender.Init(i);
            availableHighlightOverlayRenderQueue.Enqueue(highlightOverlayRender);
        }
    }
    
    /// <summary>
    /// Reuses a queued renderer, renumbering it with SetId, or instantiates one when the queue is
    /// empty; either way it takes currentId, which then advances.
    /// </summary>
    private HighlightOverlayRender GetHighlightOverlayRender()
    {
        HighlightOverlayRender highlightOverlayRender;
        if (availableHighlightOverlayRenderQueue.Count > 0)
        {
            highlightOverlayRender = availableHighlightOverlayRenderQueue.Dequeue();
            highlightOverlayRender.SetId(currentId);
        }
        else
        {
            highlightOverlayRender = Object.Instantiate(highlightOverlayRenderPrefab, transform, worldPositionStays: true);
            highlightOverlayRender.Init(currentId);
        }
        currentId++;
        return highlightOverlayRender;
    }

    private readonly Queue<HighlightOverlayRender> availableHighlightOverlayRenderQueue = new Queue<HighlightOverlayRender>();

    /// <summary>
    /// Maps each live group to its renderer; GetOverlayGroup adds entries and ReleaseOverlayGroup
    /// removes them.
    /// </summary>
    private readonly Dictionary<HighlightOverlayGroup, HighlightOverlayRender> activeOverlayGroupDict = new Dictionary<HighlightOverlayGroup, HighlightOverlayRender>();

    private int currentId;
    
    public HighlightOverlayGroup GetOverlayGroup(int depth = 0)
    {
        var result = ReusableData.GetHighlightOverlayGroup();
        result.Init(depth);
        var overlay = GetHighlightOverlayRender();
        activeOverlayGroupDict[result] = overlay;
        return result;
    }
    
    
    public void ReleaseOverlayGroup(HighlightOverlayGroup overlayGroup)
    {
        if (overlayGroup == null) return;
        HighlightOverlayRender overlay;
        if (activeOverlayGroupDict.TryGetValue(overlayGroup, out overlay))
        {
            overlay.Clear();
            availableHighlightOverlayRenderQueue.Enqueue(overlay);
            activeOverlayGroupDict.Remove(overlayGroup);
        }
        // Release runs even when no renderer was paired with this group.
        overlayGroup.Release();
    }

    public void ProcessHighlightOverlays()
    {
        foreach (var kv in activeOverlayGroupDict)
        {
            if (kv.Key.isDirty)
            {
                // redraw the overlay
                kv.Value.Draw(kv.Key);
                kv.Key.ResetDirty();
            }
        }
    }

    public void OnFloorTileLayerChanged(FloorTileLayer floorTileLayer)
    {
        foreach (var kv in activeOverlayGroupDict)
        {
            // Only groups whose layerCoordHash holds this coordinate are marked; they redraw on
            // the next ProcessHighlightOverlays.
            if (kv.Key.layerCoordHash.Contains(floorTileLayer.coord))
            {
                kv.Key.ForceDirty();
            }
        }
    }
}
