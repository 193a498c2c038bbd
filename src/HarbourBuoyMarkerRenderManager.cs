/*
 * Places one pooled buoy marker at the centre of each buoy location's tile, at a height taken from
 * sea level. Draw adds markers without removing earlier ones, and Clear returns all markers of
 * this type to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class HarbourBuoyMarkerRenderManager : BaseMonoBehaviour
{
    public void Draw(List<BasePortQueueBuoyLocation> buoyLocations)
    {
        foreach (var location in buoyLocations)
        {
            var render = ResourceSingleton<AssetPoolManager>.Instance.Get<HarbourBuoyMarkerRender>();
            render.Activate(transform, true);

            render.transform.position = new Vector3(location.layer.coord.x + 0.5f, FloorData.seaLevel * 0.1f, location.layer.coord.y + 0.5f);
        }
    }

    public void Clear()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<HarbourBuoyMarkerRender>();
    }
}
