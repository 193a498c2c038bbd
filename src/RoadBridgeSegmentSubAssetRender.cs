/*
 * Pooled bridge deck for one segment, with a middle variant, an optional end variant and a
 * construction group; its floor overlay is written into the deck mesh's second UV set and vertex
 * colours. Init stores the direction and end flag and enables the floor collider only for placed
 * segments, and SetState then shows one group. DrawFloor caches each mesh instance and its
 * original uv2 once, then remaps every original uv2 into the atlas tile that GetOverlayUVs picks
 * from the tile layer's road or path neighbour pattern, rotated to follow the route. Subclasses
 * extend Init and SetState to add supports.
 */
using UnityEngine;

public class RoadBridgeSegmentSubAssetRender : AssetPoolItem
{
    /// <summary>
    /// Enabled only for placed segments.
    /// </summary>
    public Collider floorCollider;
    public GameObject mainMiddleGrp;
    public GameObject mainEndGrp;
    public GameObject constructionGrp;

    public MeshFilter mainMiddleBridgeFilter;
    public MeshFilter mainEndBridgeFilter;

    private Mesh bridgeMiddleMesh;
    private Mesh bridgeEndMesh;

    /// <summary>
    /// Original uv2 of each deck mesh, read once. Every DrawFloor maps from these rather than from
    /// already remapped values, so repeated redraws do not compound.
    /// </summary>
    private Vector2[] origMiddleUV2;
    private Vector2[] origEndUV2;

    /// <summary>
    /// Read by SetState and DrawFloor. A value of 1 keeps the end group unrotated and any other
    /// value turns it 180 degrees; only -1 adds 180 degrees to the floor overlay of end segments.
    /// </summary>
    private int dir;
    private bool isEnd;

    public virtual void Init(bool isTemp, int index, int segmentIndex, int dir, bool isEnd, int totalLength)
    {
        floorCollider.enabled = !isTemp;

        this.dir = dir;
        this.isEnd = isEnd;
    }

    public virtual void SetState(bool isUnderConstruction)
    {
        // Every group is hidden first, so exactly one of construction, end or middle is shown
        // afterwards.
        mainMiddleGrp.SetActive(false);

        if(mainEndGrp != null)
        {
            mainEndGrp.SetActive(false);
        }

        constructionGrp.SetActive(false);

        if (isUnderConstruction)
        {
            constructionGrp.SetActive(true);
        }
        else
        {
            // The end model is used only when this is an end segment and the prefab has one;
            // otherwise the middle model stands in.
            if (isEnd && mainEndGrp != null)
            {
                mainEndGrp.SetActive(true);
                mainEndGrp.transform.localRotation = Quaternion.Euler(new Vector3(0, (dir == 1) ? 0 : 180, 0));
            }
            else
            {
                mainMiddleGrp.SetActive(true);
            }
        }
    }

    public void DrawFloor(FloorTileLayer tileLayer, FloorIntVector2 rotation)
    {
        if (bridgeMiddleMesh == null)
        {
            // MeshFilter.mesh gives this instance its own mesh, so the uv2 and colour writes below
            // do not touch the shared asset; caching avoids asking for it again on each redraw.
            bridgeMiddleMesh = mainMiddleBridgeFilter.mesh;
        }
        if (bridgeEndMesh == null && mainEndBridgeFilter != null)
        {
            bridgeEndMesh = mainEndBridgeFilter.mesh;
        }
        if (origMiddleUV2 == null)
        {
            origMiddleUV2 = bridgeMiddleMesh.uv2;
        }
        // End data is read only when the prefab has an end filter.
        if (origEndUV2 == null && mainEndBridgeFilter != null)
        {
            origEndUV2 = bridgeEndMesh.uv2;
        }

        if (isEnd && bridgeEndMesh != null)
        {
            DrawFloor(tileLayer, rotation, origEndUV2, bridgeEndMesh);
        }
        else
        {
            DrawFloor(tileLayer, rotation, origMiddleUV2, bridgeMiddleMesh);
        }
    }
    
    private void DrawFloor(FloorTileLayer tileLayer, FloorIntVector2 rotation, Vector2[] origUV2, Mesh targetMesh)
    {
        // GetOverlayUVs fills these corners in the order leftUp, rightUp, leftDown, rightDown.
        Vector2[] uv = new Vector2[4];

        Vector2[] newUVArray = new Vector2[origUV2.Length];
        Color[] colorArray = new Color[origUV2.Length];

        bool isDebug = false;
        if(tileLayer != null)
        {
            // isDebug only changes the blue channel below: 120/255 (about 0.47) when the layer
            // draws a land route or a highlight, and 1 otherwise.
            isDebug = tileLayer.IsDrawingLandRoute() || tileLayer.isDrawHighlight;
            GetOverlayUVs(ref uv, tileLayer.landRouteNeighbourStatus, tileLayer.GetPreparedHighestLandRouteTypeId(), true);
        }
        else
        {
            // With no tile layer, the blank pattern and the _None route are used; if the
            // coordinate dictionary lacks that route, GetOverlayUVs falls back to emptyCoordRect.
            GetOverlayUVs(ref uv, FloorTileLayer.RoadPathNeighbourStatus.BLANK, LandRouteID._None, true);
        }

        // Red is 1 and green is 0, with blue as described above; alpha keeps the struct default of
        // 0.
        Color color = new Color() { r = 1, g = 0, b = (isDebug ? 120 : 255) / 255f};

        Vector2 leftUpUV = uv[0];
        Vector2 rightUpUV = uv[1];
        Vector2 leftDownUV = uv[2];
        Vector2 rightDownUV = uv[3];

        int degree = 0;
        // degree is 0 when the neighbour rotation is opposite the segment rotation, for example
        // rotation EAST with neighbour WEST, and 180 otherwise. A null layer, or a rotation other
        // than the four cardinals, leaves it at 0.
        if (tileLayer != null)
        {
            if (rotation == FloorIntVector2.EAST)
            {
                degree = (tileLayer.landRouteNeighbourRotation == FloorDirection.WEST) ? 0 : 180;
            }
            else if (rotation == FloorIntVector2.WEST)
            {
                degree = (tileLayer.landRouteNeighbourRotation == FloorDirection.EAST) ? 0 : 180;
            }
            else if (rotation == FloorIntVector2.NORTH)
            {
                degree = (tileLayer.landRouteNeighbourRotation == FloorDirection.SOUTH) ? 0 : 180;
            }
            else if (rotation == FloorIntVector2.SOUTH)
            {
                degree = (tileLayer.landRouteNeighbourRotation == FloorDirection.NORTH) ? 0 : 180;
            }

            // End segments with dir -1 get a further half turn, so 180 becomes 360 degrees.
            if (isEnd && dir == -1)
            {
                degree += 180;
            }
        }

        for (int i = 0; i < origUV2.Length; i++)
        {
            // Each original uv2 is rotated by degree, converted to radians, before it is mapped.
            Vector2 origLocalUV = origUV2[i].RotateUV(Mathf.Deg2Rad * degree);

            leftUpUV = uv[0];
            rightUpUV = uv[1];
            leftDownUV = uv[2];
            rightDownUV = uv[3];
            float left = leftDownUV.x;
            float right = rightDownUV.x - leftDownUV.x;
            float down = leftDownUV.y;
            float up = leftUpUV.y - leftDownUV.y;

            // Maps the rotated point from the unit square into the tile as u = left + width*x and
            // v = down + height*y. For example, left 0.2, width 0.0625 and x 0.5 give 0.23125.
            newUVArray[i] = new Vector2(left + right * origLocalUV.x, down + up * origLocalUV.y);
        }

        for (int i = 0; i < newUVArray.Length; i++)
        {
            colorArray[i] = color;
        }

        // Writes the whole arrays back, so every vertex gets the same colour.
        targetMesh.uv2 = newUVArray;
        targetMesh.colors = colorArray;
    }

    void GetOverlayUVs(ref Vector2[] uv, FloorTileLayer.RoadPathNeighbourStatus landRouteNeighbourStatus, LandRouteID landRouteTypeId, bool isDebug = false)
    {
        // One tile is 128 atlas pixels; for example, a 2048-pixel-wide atlas gives a tileU of
        // 0.0625.
        float tileU = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasWidth;
        float tileV = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasHeight;

        FloorIntVector2 coordOffset = new FloorIntVector2();

        // Picks the (column, row) cell of the pattern inside the route's atlas block; a status not
        // listed keeps new FloorIntVector2().
        switch (landRouteNeighbourStatus)
        {
            case FloorTileLayer.RoadPathNeighbourStatus.BLANK:
                coordOffset = new FloorIntVector2(14, 0);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_STANDALONE:
                coordOffset = new FloorIntVector2(0, 0);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.PATH_STANDALONE:
                coordOffset = new FloorIntVector2(9, 0);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_STRAIGHT:
                coordOffset = new FloorIntVector2(1, 0);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_STRAIGHT_W:
                coordOffset = new FloorIntVector2(3, 0);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_STRAIGHT_WE:
                coordOffset = new FloorIntVector2(4, 0);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.PATH_STRAIGHT:
                coordOffset = new FloorIntVector2(9, 1);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_TURN:
                coordOffset = new FloorIntVector2(2, 0);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_TURN_N:
                coordOffset = new FloorIntVector2(5, 0);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_TURN_W:
                coordOffset = new FloorIntVector2(6, 0);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_TURN_NW:
                coordOffset = new FloorIntVector2(3, 1);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.PATH_TURN:
                coordOffset = new FloorIntVector2(10, 1);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_CROSS:
                coordOffset = new FloorIntVector2(2, 1);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.PATH_CROSS:
                coordOffset = new FloorIntVector2(8, 0);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_START:
                coordOffset = new FloorIntVector2(0, 1);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.PATH_START:
                coordOffset = new FloorIntVector2(7, 0);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_START_N:
                coordOffset = new FloorIntVector2(5, 1);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_START_W:
                coordOffset = new FloorIntVector2(4, 1);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_START_E:
                coordOffset = new FloorIntVector2(6, 1);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_START_NW:
                coordOffset = new FloorIntVector2(10, 0);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_START_NE:
                coordOffset = new FloorIntVector2(11, 1);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_START_WE:
                coordOffset = new FloorIntVector2(8, 1);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_START_NWE:
                coordOffset = new FloorIntVector2(11, 0);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_T:
                coordOffset = new FloorIntVector2(1, 1);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_T_N:
                coordOffset = new FloorIntVector2(12, 0);
                break;
            case FloorTileLayer.RoadPathNeighbourStatus.PATH_T:
                coordOffset = new FloorIntVector2(7, 1);
                break;
        }

        Rect emptyCoord = ResourceSingleton<GlobalAssetManager>.Instance.emptyCoordRect;
        int pixelWidth = ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasWidth;
        int pixelHeight = ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasHeight;

        // Default corner, used when the route has no atlas rectangle.
        float basePointX = emptyCoord.x;
        float basePointY = emptyCoord.y;

        Rect coordRect;
        if(ResourceSingleton<GlobalAssetManager>.Instance.landRouteFloorCoordDict.TryGetValue(landRouteTypeId, out coordRect))
        {
            // Cells sit 136 pixels apart (a 128-pixel tile plus an 8-pixel gutter) with a 4-pixel
            // inset. For example, column 3 in a 2048-wide atlas adds (384+24+4)/2048 ≈ 0.2012 to
            // coordRect.x.
            basePointX = coordRect.x + (coordOffset.x * (128f / pixelWidth)) + (coordOffset.x * 8f/*offset*/ / pixelWidth) +
                (4f/*offset*/ / pixelWidth);
            basePointY = coordRect.y + (coordOffset.y * (128f / pixelHeight)) + (coordOffset.y * 8f/*offset*/ / pixelHeight) +
                (4f/*offset*/ / pixelHeight);
        }

        // The tile spans tileU by tileV, to the right of and above the base point.
        Vector2 leftUp = new Vector2(basePointX, basePointY + tileV);
        Vector2 rightUp = new Vector2(basePointX + tileU, basePointY + tileV);

        Vector2 leftDown = new Vector2(basePointX, basePointY);
        Vector2 rightDown = new Vector2(basePointX + tileU, basePointY);

        uv[0] = leftUp;
        uv[1] = rightUp;
        uv[2] = leftDown;
        uv[3] = rightDown;
    }
}
