using System;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x02000578 RID: 1400
public class RouteOverlayRenderManager : BaseMonoBehaviour
{
	// Token: 0x06001C98 RID: 7320 RVA: 0x001051A0 File Offset: 0x001033A0
	public void Init(int width, int height, int chunkSize)
	{
		this.width = width;
		this.height = height;
		this.chunkSize = chunkSize;
	}

	// Token: 0x06001C99 RID: 7321 RVA: 0x001051B8 File Offset: 0x001033B8
	public int DrawOverlay(RouteOverlayRender.Type type, List<FloorTileLayerDirectionsItem> layerDirs, float factor = 1f)
	{
		RouteOverlayRender routeOverlayRender = this.GetRouteOverlayRender();
		routeOverlayRender.Draw(type, layerDirs, factor);
		// The caller keeps this id so it can release the overlay later through ClearById.
		return routeOverlayRender.id;
	}

	// Token: 0x06001C9A RID: 7322 RVA: 0x001051DC File Offset: 0x001033DC
	private RouteOverlayRender GetRouteOverlayRender()
	{
		RouteOverlayRender routeOverlayRender;
		if (this.availableRouteOverlayRenderQueue.Count > 0)
		{
			// A pooled render gets a fresh id, but its height offset stays the one set when it was
			// first created.
			routeOverlayRender = this.availableRouteOverlayRenderQueue.Dequeue();
			routeOverlayRender.SetId(this.currentId);
		}
		else
		{
			routeOverlayRender = UnityEngine.Object.Instantiate<RouteOverlayRender>(this.routeOverlayRenderPrefab, base.transform, true);
			routeOverlayRender.Init(this.currentId, this.width, this.height, this.chunkSize);
		}
		// Ids only ever increase until Clear resets them, so an id that has been released is not
		// handed out again in the meantime.
		this.currentId++;
		this.activeRouteOverlayRenderDict[routeOverlayRender.id] = routeOverlayRender;
		return routeOverlayRender;
	}

	// Token: 0x06001C9B RID: 7323 RVA: 0x0010526C File Offset: 0x0010346C
	public void ClearById(int id)
	{
		RouteOverlayRender routeOverlayRender;
		if (!this.activeRouteOverlayRenderDict.TryGetValue(id, out routeOverlayRender))
		{
			// An unknown id, or one that was already released, is ignored, so a render never
			// enters the queue twice through this path.
			return;
		}
		this.activeRouteOverlayRenderDict.Remove(id);
		routeOverlayRender.Clear();
		this.availableRouteOverlayRenderQueue.Enqueue(routeOverlayRender);
	}

	// Token: 0x06001C9C RID: 7324 RVA: 0x001052A4 File Offset: 0x001034A4
	public void Clear()
	{
		foreach (KeyValuePair<int, RouteOverlayRender> keyValuePair in this.activeRouteOverlayRenderDict)
		{
			keyValuePair.Value.Clear();
			this.availableRouteOverlayRenderQueue.Enqueue(keyValuePair.Value);
		}
		// Ids start again from 0 after a full clear, so any id a caller still holds from before
		// may now refer to a new overlay.
		this.currentId = 0;
		this.activeRouteOverlayRenderDict.Clear();
	}

	// Token: 0x04001D88 RID: 7560
	public RouteOverlayRender routeOverlayRenderPrefab;

	// Token: 0x04001D89 RID: 7561
	private Queue<RouteOverlayRender> availableRouteOverlayRenderQueue = new Queue<RouteOverlayRender>();

	// Token: 0x04001D8A RID: 7562
	private Dictionary<int, RouteOverlayRender> activeRouteOverlayRenderDict = new Dictionary<int, RouteOverlayRender>();

	// Token: 0x04001D8B RID: 7563
	private int currentId;

	// Token: 0x04001D8C RID: 7564
	private int width;

	// Token: 0x04001D8D RID: 7565
	private int height;

	// Token: 0x04001D8E RID: 7566
	private int chunkSize;
}
