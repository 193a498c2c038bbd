/*
 * Hands out pooled renderers to draw route overlays and tracks the drawn ones by id. DrawOverlay
 * takes a queued renderer or instantiates one, draws into it and returns its id; ClearById or
 * Clear empties renderers and requeues them. Init must run before the first renderer is
 * instantiated, since its width, height and chunk size go to each new renderer's Init.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathfindingOverlayRenderManager : BaseMonoBehaviour
{
    private Queue<RouteOverlayRender> availableRouteOverlayRenderQueue = new Queue<RouteOverlayRender>();

    private Dictionary<int, RouteOverlayRender> activeRouteOverlayRenderDict =
        new Dictionary<int, RouteOverlayRender>();

    public RouteOverlayRender routeOverlayRenderPrefab;



    private int currentId;

    private int width, height, chunkSize;

    public void Init(int width, int height, int chunkSize)
    {
        this.width = width;
        this.height = height;
        this.chunkSize = chunkSize;
    }

    /// <summary>
    /// The returned id is the key ClearById expects.
    /// </summary>
    public int
        DrawOverlay(RouteOverlayRender.Type type, List<FloorTileLayerDirectionsItem> layerDirs, float factor = 1f)
    {
        var overlay = GetRouteOverlayRender();
        overlay.Draw(type, layerDirs, factor);

        return overlay.id;
    }

    private RouteOverlayRender GetRouteOverlayRender()
    {
        RouteOverlayRender routeOverlayRender;
        if (availableRouteOverlayRenderQueue.Count > 0)
        {
            routeOverlayRender = availableRouteOverlayRenderQueue.Dequeue();
            routeOverlayRender.SetId(currentId);
        }
        else
        {
            routeOverlayRender = Instantiate(routeOverlayRenderPrefab, transform, true);
            routeOverlayRender.Init(currentId, width, height, chunkSize);
        }

        currentId++;
        // Registers under the id just assigned, so ids stay distinct among active renderers until
        // Clear resets the counter.
        activeRouteOverlayRenderDict[routeOverlayRender.id] = routeOverlayRender;
        return routeOverlayRender;
    }

    /// <summary>
    /// Unknown or already cleared ids are ignored.
    /// </summary>
    public void ClearById(int id)
    {
        if (!activeRouteOverlayRenderDict.TryGetValue(id, out var toClear))
        {
            return;
        }

        activeRouteOverlayRenderDict.Remove(id);
        toClear.Clear();
        availableRouteOverlayRenderQueue.Enqueue(toClear);
    }

    public void Clear()
    {
        foreach (var kv in activeRouteOverlayRenderDict)
        {
            kv.Value.Clear();
            availableRouteOverlayRenderQueue.Enqueue(kv.Value);
        }

        // Ids restart at 0 after a full clear; requeued renderers get new ids through SetId when
        // reused.
        currentId = 0;
        activeRouteOverlayRenderDict.Clear();
    }
}
