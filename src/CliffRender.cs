/*
 * Builds the visible faces of a cliff tile out of pooled cliff pieces. OnCreation runs
 * OnEventStateChange at once, which first releases any earlier pieces. It then spawns one piece
 * for each of the four neighbours whose land layer rises above this tile's shared edge, picked by
 * the size of the rise and turned to face that side. Pieces live in cliffItems until Reset or the
 * next state change returns them to the pool. ApplyDarkness pushes the light factor onto every
 * renderer inside them, and OnPositionUpdated seats the tile at its base layer's low height and
 * rotation.
 */
using System.Collections.Generic;
using UnityEngine;

public class CliffRender : EntityRender
{
    public List<MeshRenderer> meshRenderers = null;

    /// <summary>
    /// Typed view of the entity. OnEventStateChange and ChooseItem read its occupier data, so the
    /// entity must be a Cliff with a main base layer.
    /// </summary>
    private Cliff cliff = null;
    /// <summary>
    /// Pieces spawned by ChooseItem. Each one goes back through AssetPoolManager.ResetItem before
    /// the list is cleared.
    /// </summary>
    private List<AssetPoolItem> cliffItems = new List<AssetPoolItem>();

    public override void OnCreation(Entity entity)
    {
        cliff = entity as Cliff;

        base.OnCreation(entity);
        // Builds the first set of faces straight away instead of waiting for a state-change event.
        this.OnEventStateChange();
    }

    public override void Reset()
    {
        // Pieces are released before base.Reset runs. Clearing the list afterwards stops a second
        // Reset from releasing them twice.
        int i = this.cliffItems.Count;
        while (i-- > 0)
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(this.cliffItems[i]);
        this.cliffItems.Clear();

        base.Reset();
    }

    public override bool ApplyDarkness(float factor)
    {
        // When the base declines to apply darkness, the pieces keep whatever property block they
        // already have.
        if (base.ApplyDarkness(factor) == false)
            return false;

        // One block carrying only _LightFactor is shared by all renderers. Setting it replaces the
        // block each renderer had before.
        var propBlock = new MaterialPropertyBlock();
        propBlock.SetFloat("_LightFactor", factor);

        int i = this.cliffItems.Count;
        while (i-- > 0)
        {
            // Renderers are looked up on each call because the set of pieces changes with every
            // state change, and one piece may hold several renderers.
            var renderers = this.cliffItems[i].GetComponentsInChildren<MeshRenderer>();
            int j = renderers.Length;
            while (j-- > 0)
                renderers[j].SetPropertyBlock(propBlock);
        }

        return true;
    }

    protected override void OnPositionUpdated()
    {
        // Without occupier data or a base layer there is nothing to anchor the tile to, so the
        // transform stays where it is.
        if (entity.occupierData == null)
            return;
        if (entity.occupierData.mainBaseLayer == null)
            return;
        
        // The tile sits at the base layer's low height, the same reference ChooseItem measures
        // each rise from.
        GameRender.instance.floorRender.SetGroundLocationDirect(this.transform, entity.occupierData.mainBaseLayer, entity.occupierData.mainBaseLayer.lowHeight);
        this.transform.rotation = Quaternion.Euler(new Vector3(0, (float)entity.occupierData.rotation.ConvertToDegrees(), 0));
    }

    protected override void OnEventStateChange()
    {
        base.OnEventStateChange();

        // Old pieces are released first so that repeated state changes do not stack duplicate
        // faces.
        int i = this.cliffItems.Count;
        while (i-- > 0)
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(this.cliffItems[i]);
        this.cliffItems.Clear();

        // The index pairs show the corner layout: 0 and 1 form the north edge, 2 and 3 the south,
        // 0 and 2 the west, 1 and 3 the east. Each side compares the neighbour's two corners on
        // the shared edge with this tile's matching corners.
        int height1, height2;
        var floorTile = Game.instance.floorData.GetFloorTile(cliff.occupierData.mainBaseLayer.coord + FloorIntVector2.NORTH).GetLandLayer();
        height1 = floorTile.renderUpperHeightData[2] - cliff.occupierData.mainBaseLayer.renderUpperHeightData[0];
        height2 = floorTile.renderUpperHeightData[3] - cliff.occupierData.mainBaseLayer.renderUpperHeightData[1];
        // A face is needed when either neighbour corner is higher. For example, neighbour corners
        // 6 and 4 against own corners 4 and 4 give height1 = 2, so a piece is spawned facing 0
        // degrees.
        if (height1 > 0 || height2 > 0)
            this.ChooseItem(floorTile.renderUpperHeightData[2], floorTile.renderUpperHeightData[3], 0.0f);

        floorTile = Game.instance.floorData.GetFloorTile(cliff.occupierData.mainBaseLayer.coord + FloorIntVector2.EAST).GetLandLayer();
        height1 = floorTile.renderUpperHeightData[0] - cliff.occupierData.mainBaseLayer.renderUpperHeightData[1];
        height2 = floorTile.renderUpperHeightData[2] - cliff.occupierData.mainBaseLayer.renderUpperHeightData[3];
        // East faces use 90 degrees, west 270 and south 180, measured from the north face at 0.
        if (height1 > 0 || height2 > 0)
            this.ChooseItem(floorTile.renderUpperHeightData[0], floorTile.renderUpperHeightData[2], 90.0f);

        floorTile = Game.instance.floorData.GetFloorTile(cliff.occupierData.mainBaseLayer.coord + FloorIntVector2.WEST).GetLandLayer();
        height1 = floorTile.renderUpperHeightData[1] - cliff.occupierData.mainBaseLayer.renderUpperHeightData[0];
        height2 = floorTile.renderUpperHeightData[3] - cliff.occupierData.mainBaseLayer.renderUpperHeightData[2];
        if (height1 > 0 || height2 > 0)
            this.ChooseItem(floorTile.renderUpperHeightData[1], floorTile.renderUpperHeightData[3], 270.0f);

        floorTile = Game.instance.floorData.GetFloorTile(cliff.occupierData.mainBaseLayer.coord + FloorIntVector2.SOUTH).GetLandLayer();
        height1 = floorTile.renderUpperHeightData[0] - cliff.occupierData.mainBaseLayer.renderUpperHeightData[2];
        height2 = floorTile.renderUpperHeightData[1] - cliff.occupierData.mainBaseLayer.renderUpperHeightData[3];
        if (height1 > 0 || height2 > 0)
            this.ChooseItem(floorTile.renderUpperHeightData[0], floorTile.renderUpperHeightData[1], 180.0f);
    }

    /// <summary>
    /// Spawns and tracks one cliff piece for a side. The model is chosen from the neighbour's rise
    /// in bands of 2.
    /// </summary>
    private void ChooseItem(int neighbourHeight1, int neighbourHeight2, float angle)
    {
        AssetPoolItem render = null;
        // The rise is the taller of the two neighbour corners minus this tile's low height. For
        // example, corners 7 and 5 with low height 2 give 5, which falls in the 6 band and picks
        // Cliff6Render. A rise of 2 or less takes Cliff2Render, and anything above 18 takes
        // Cliff20Render.
        int heightDiff = Mathf.Max(neighbourHeight1, neighbourHeight2) - cliff.occupierData.mainBaseLayer.lowHeight;

        if (heightDiff <= 2)
            render = ResourceSingleton<AssetPoolManager>.Instance.Get<Cliff2Render>();
        else if (heightDiff <= 4)
            render = ResourceSingleton<AssetPoolManager>.Instance.Get<Cliff4Render>();
        else if (heightDiff <= 6)
            render = ResourceSingleton<AssetPoolManager>.Instance.Get<Cliff6Render>();
        else if (heightDiff <= 8)
            render = ResourceSingleton<AssetPoolManager>.Instance.Get<Cliff8Render>();
        else if (heightDiff <= 10)
            render = ResourceSingleton<AssetPoolManager>.Instance.Get<Cliff10Render>();
        else if (heightDiff <= 12)
            render = ResourceSingleton<AssetPoolManager>.Instance.Get<Cliff12Render>();
        else if (heightDiff <= 14)
            render = ResourceSingleton<AssetPoolManager>.Instance.Get<Cliff14Render>();
        else if (heightDiff <= 16)
            render = ResourceSingleton<AssetPoolManager>.Instance.Get<Cliff16Render>();
        else if (heightDiff <= 18)
            render = ResourceSingleton<AssetPoolManager>.Instance.Get<Cliff18Render>();
        else
            render = ResourceSingleton<AssetPoolManager>.Instance.Get<Cliff20Render>();

        // The piece is activated against this transform, and the local Y rotation then turns it
        // toward its side.
        render.Activate(this.transform, true);
        render.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, angle, 0.0f));

        // Tracking the piece lets Reset, ApplyDarkness and the next state change reach it.
        cliffItems.Add(render);
    }
}
