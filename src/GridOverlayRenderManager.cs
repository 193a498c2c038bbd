/*
 * Pools GridOverlayRender instances and hands out an id for each drawn overlay. Init prewarms 30
 * renders from the prefab under this transform, each with the grid overlay's atlas position. Each
 * DrawOverlay takes a render from the queue, or creates one when the queue is empty, gives it the
 * next id, draws, and returns that id. ClearById returns one render to the queue and Clear returns
 * all active ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridOverlayRenderManager : BaseMonoBehaviour
{
    public GridOverlayRender gridOverlayRenderPrefab;

    private Queue<GridOverlayRender> availableGridOverlayRenderQueue = new Queue<GridOverlayRender>(); 
    private Dictionary<int, GridOverlayRender> activeGridOverlayRenderDict = new Dictionary<int, GridOverlayRender>();
    private int currentId = 1;

    /// <summary>
    /// Stays at zero when the asset manager has no GridOverlay entry.
    /// </summary>
    private Vector2 textureCoord;

    public void Init()
    {
        if (ResourceSingleton<GlobalAssetManager>.Instance.terrainOverlayFloorCoordDict.TryGetValue(TerrainOverlayId.GridOverlay, out var floorCoord))
        {
            this.textureCoord = new Vector2(floorCoord.rect.x, floorCoord.rect.y);
        }

        // preCount is decremented inside the test, so the prewarmed renders get ids 29 down to 0;
        // each gets a fresh id when it is dequeued.
        int preCount = 30;
        while (preCount-- > 0)
        {
            var newOverlay = Instantiate(this.gridOverlayRenderPrefab, transform, true);
            newOverlay.Init(preCount, this.textureCoord);

            availableGridOverlayRenderQueue.Enqueue(newOverlay);
        }
    }

    public int DrawOverlay(GridOverlayRender.Type type, FloorIntVector2 coord, bool isValid, int range)
    {
        var render = GetRouteOverlayRender();
        render.Draw(type, coord, isValid, range);

        return render.id;
    }

    public int DrawOverlay(GridOverlayRender.Type type, HashSet<FloorIntVector2> coords, bool isValid, int range)
    {
        var render = GetRouteOverlayRender();
        render.Draw(type, coords, isValid, range);

        return render.id;
    }

    /// <summary>
    /// Goes to the render's per-entry colour Draw, so only CoordOverlay produces quads.
    /// </summary>
    public int DrawOverlay(GridOverlayRender.Type type, List<PlayerFixedOverlayCoordEntry> entries, bool isValid, int range)
    {
        var render = GetRouteOverlayRender();
        render.Draw(type, entries);

        return render.id;
    }

    private GridOverlayRender GetRouteOverlayRender()
    {
        GridOverlayRender nextOverlay;
        if (availableGridOverlayRenderQueue.Count > 0)
        {
            nextOverlay = availableGridOverlayRenderQueue.Dequeue();
            nextOverlay.SetId(this.currentId);
        }
        else
        {
            nextOverlay = Instantiate(this.gridOverlayRenderPrefab, transform, true);
            nextOverlay.Init(currentId, this.textureCoord);
        }

        // The counter moves on for every render handed out, so ids from successive draws differ
        // until Clear resets it.
        currentId++;

        this.activeGridOverlayRenderDict[nextOverlay.id] = nextOverlay;

        return nextOverlay;
    }

    public void ClearById(int id)
    {
        // An unknown or already cleared id returns quietly, so clearing the same id twice does not
        // enqueue the render twice.
        if (!this.activeGridOverlayRenderDict.TryGetValue(id, out var render))
        {
            return;
        }

        this.activeGridOverlayRenderDict.Remove(id);
        render.Clear();
        this.availableGridOverlayRenderQueue.Enqueue(render);
    }

    public void Clear()
    {
        foreach (var pair in this.activeGridOverlayRenderDict)
        {
            pair.Value.Clear();
            this.availableGridOverlayRenderQueue.Enqueue(pair.Value);
        }

        // The counter restarts once every active render has been returned to the queue.
        this.currentId = 0;
        this.activeGridOverlayRenderDict.Clear();
    }
}
