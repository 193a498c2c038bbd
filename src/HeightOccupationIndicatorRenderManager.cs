/*
 * Shows pooled height-occupation indicators on floor tile layers. DrawAll clears first, then walks
 * every tile and draws a non-error indicator for each layer whose heightOccupation is above zero.
 * Draw can also be called on its own, for example with isError set, and Clear returns every
 * indicator to the pool.
 */
using UnityEngine;

public class HeightOccupationIndicatorRenderManager : BaseMonoBehaviour
{
    public void DrawAll()
    {
        this.Clear();
        var width = Game.instance.floorData.width;
        var height = Game.instance.floorData.height;

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                var tile = Game.instance.floorData.GetFloorTile(x, y);
                foreach (var tileLayer in tile.layers)
                {
                    if (tileLayer.heightOccupation <= 0)
                    {
                        continue;
                    }

                    this.Draw(tileLayer, false);
                }
            }
        }
    }

    public void Draw(FloorTileLayer floorTileLayer, bool isError)
    {
        var render = ResourceSingleton<AssetPoolManager>.Instance.Get<HeightOccupationIndicatorRender>();
        // Exactly one of the two child groups is active, chosen by isError.
        render.defaultGrp.SetActive(!isError);
        render.errorGrp.SetActive(isError);
        render.Activate(transform, true);

        var renderTransform = render.transform;
        // Placed at the tile centre at the layer's average upper height; the Y scale uses the same
        // HEIGHT_SCALE, so the indicator spans heightOccupation in the same world units.
        renderTransform.position = new Vector3(floorTileLayer.coord.x + 0.5f, floorTileLayer.avgUpperHeight * FloorTileLayerRender.HEIGHT_SCALE, floorTileLayer.coord.y + 0.5f);
        renderTransform.localScale = new Vector3(1, 1f * floorTileLayer.heightOccupation * FloorTileLayerRender.HEIGHT_SCALE, 1);
    }

    public void Clear()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<HeightOccupationIndicatorRender>();
    }
}
