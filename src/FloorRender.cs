/*
 * Builds and keeps up to date the rendered terrain of a tile map split into square chunks of
 * CHUNK_SIZE tiles. Init creates one chunk render per block and one FloorTileLayerRender per tile
 * layer, then ties each layer render to every chunk that draws it, including neighbour chunks at
 * seams. Later changes go through SetFloorTileLayerChanged, which ORs refresh flags into the layer
 * render and queues its chunks in a dirty set that CustomUpdate drains. Static helpers turn a
 * layer's four corner heights into world heights and normals for placing objects, and pooled ice
 * edge pieces are placed on non-ice tiles beside ice. Init must run before InitGame, CustomUpdate
 * or any layer change, since those read the size, grid and layer-render table it fills.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class FloorRender : BaseMonoBehaviour
{
    /// <summary>
    /// Instantiated once per chunk in Init; the instance must carry a FloorChunkRender component,
    /// which Init fetches with GetComponent.
    /// </summary>
    public GameObject floorChunkPrefab;
    /// <summary>
    /// Instantiated four times in Init as the flat borders around the map.
    /// </summary>
    public GameObject floorBorderPrefab;

    /// <summary>
    /// Tiles per chunk side. The chunk grid is sized by integer division while the chunk loops step
    /// until they pass the edge, so width and height must be multiples of this value.
    /// </summary>
    public const int CHUNK_SIZE = 20;

    /// <summary>
    /// Holder transforms that SetEntityParent chooses between by entity type; several types share
    /// utilities.
    /// </summary>
    [Header("Parent Groups")] public Transform chunkHolder;
    public Transform animals;
    public Transform boats;
    public Transform bridges;
    public Transform buildings;
    public Transform cliffs;
    public Transform fish;
    public Transform flags;
    public Transform floras;
    public Transform ices;
    public Transform items;
    public Transform naturalResources;
    public Transform projectiles;
    public Transform roadBridges;
    public Transform roadBridgeSegments;
    public Transform structures;
    public Transform tracks;
    public Transform trainEngines;
    public Transform trainHoppers;
    [FormerlySerializedAs("tunnels")] public Transform tunnelSegments;
    public Transform units;
    public Transform utilities;

    public RouteOverlayRenderManager routeOverlayRenderManager;
    public GridOverlayRenderManager gridOverlayRenderManager;
    public HighlightOverlayRenderManager highlightOverlayRenderManager;
    public HarbourBuoyMarkerRenderManager harbourBuoyMarkerRenderManager;
    public HeightOccupationIndicatorRenderManager heightOccupationIndicatorRenderManager;
    public BridgeClearanceIndicatorRenderManager bridgeClearanceIndicatorRenderManager;

    /// <summary>
    /// Chunk renders indexed by chunk column and row, that is tile coordinate divided by
    /// CHUNK_SIZE.
    /// </summary>
    private FloorChunkRender[,] chunksGrid;

    /// <summary>
    /// Every chunk in creation order, used for bulk display-mode changes and the timing log.
    /// </summary>
    private List<FloorChunkRender> chunks = new List<FloorChunkRender>();
    /// <summary>
    /// Chunks with pending layer changes; a HashSet, so a chunk queued by several layers is updated
    /// once per CustomUpdate.
    /// </summary>
    private HashSet<FloorChunkRender> dirtyChunks = new HashSet<FloorChunkRender>();

    public Dictionary<int, int> chunkRenderFloorTileLayerRenderVertIndicesDict = new Dictionary<int, int>();
    public Dictionary<int, int> chunkRenderFloorTileLayerRenderTriIndicesDict = new Dictionary<int, int>();
    /// <summary>
    /// Per chunk and land layer, four vertical offsets for seam copies; keys are chunk uid plus
    /// layer uid times 100000, as built in Init.
    /// </summary>
    public Dictionary<int, float[]> chunkRenderFloorTileLayerRenderYOffsetsDict = new Dictionary<int, float[]>();
    public Dictionary<int, int[]> chunkRenderFloorTileLayerRenderWallIndicesDict = new Dictionary<int, int[]>();
    public Dictionary<int, int[]> chunkRenderFloorTileLayerRenderTopFringeIndicesDict = new Dictionary<int, int[]>();
    public Dictionary<int, int[]> chunkRenderFloorTileLayerRenderBottomFringeIndicesDict = new Dictionary<int, int[]>();

    private int width;
    private int height;

    /// <summary>
    /// Layers marked changed before Init; Init replays them once every layer render exists.
    /// </summary>
    private HashSet<FloorTileLayer> preRenderTileLayers = new HashSet<FloorTileLayer>();
    /// <summary>
    /// Layer render for each tile layer, keyed by the layer uid.
    /// </summary>
    public Dictionary<int, FloorTileLayerRender> tileLayerRenderDict = new Dictionary<int, FloorTileLayerRender>();

    /// <summary>
    /// For each non-ice tile, the ice edge piece covering each neighbour direction; one piece can
    /// sit under several direction keys.
    /// </summary>
    private Dictionary<FloorIntVector2, Dictionary<FloorIntVector2, IceEdgeRender>> iceEdgeDict = new Dictionary<FloorIntVector2, Dictionary<FloorIntVector2, IceEdgeRender>>(FloorIntVector2IDComparer.instance);
    /// <summary>
    /// Coords gathered by InitialDrawIceChecks; duplicates collapse in the set.
    /// </summary>
    private HashSet<FloorIntVector2> initialIceLayerCheckHash = new HashSet<FloorIntVector2>();
    /// <summary>
    /// Scratch lists reused by RecheckIceNeighbours and cleared before each use.
    /// </summary>
    private List<FloorIntVector2> allDirs = new List<FloorIntVector2>();
    private List<FloorIntVector2> iceNeighbourCoords = new List<FloorIntVector2>();
    /// <summary>
    /// Scratch reference to the edge table of the coord being rechecked, used as the out target of
    /// TryGetValue.
    /// </summary>
    private Dictionary<FloorIntVector2, IceEdgeRender> existingIceNeighbourDict;

    /// <summary>
    /// Horizontal plane at sea level in world units, built in Init.
    /// </summary>
    public Plane groundPlane;
    /// <summary>
    /// When true, Init also registers land layers on chunk borders with the neighbouring chunks and
    /// lowers those copies slightly.
    /// </summary>
    public static bool isFixSeams = true;

    private void OnDestroy(){
        Debug.Log("#FLOOR RENDER# FLoorrender.OnDestroy()");
    }

    /// <summary>
    /// Order matters: layer renders are all created in the chunk pass before the second pass looks
    /// them up by uid, and pre-game dirty layers are replayed only after both passes.
    /// </summary>
    public void Init(FloorData floorData){
        Debug.Log("#FLOOR RENDER# FLoorrender.Init()");

        this.width = floorData.width;
        this.height = floorData.height;

        // World height is tile height times HEIGHT_SCALE, the same scaling used by the height
        // helpers below.
        groundPlane = new Plane(Vector3.up, new Vector3(0, FloorData.seaLevel * FloorTileLayerRender.HEIGHT_SCALE, 0));

        // The static colour tables are cleared first so a second Init does not keep entries from
        // an earlier asset set.
        FloorTileLayerRender.terrainTypeColourIdDict.Clear();

        foreach (KeyValuePair<TerrainId, int> kv in ResourceSingleton<GlobalAssetManager>.Instance.terrainColourIdDict){
            FloorTileLayerRender.terrainTypeColourIdDict[kv.Key] = kv.Value;
        }

        Debug.LogFormat("FloorTileLayerRender.terrainTypeColourIdDict: {0}", FloorTileLayerRender.terrainTypeColourIdDict.Count);

        FloorTileLayerRender.playerColourIdDict.Clear();

        foreach (KeyValuePair<PlayerColourId, int> playerColourIdKv in ResourceSingleton<GlobalAssetManager>.Instance.playerColourIdDict){
            FloorTileLayerRender.playerColourIdDict[playerColourIdKv.Key] = playerColourIdKv.Value;
        }

        // Integer division, e.g. width 100 gives 5 columns; a size that is not a multiple of
        // CHUNK_SIZE would leave the grid too small for the loop below.
        chunksGrid = new FloorChunkRender[width / CHUNK_SIZE, height / CHUNK_SIZE];

        // For width 100 this is 10, used as the border's z scale.
        float outerFloorSizeMultiplier = width / 2f / 5f;

        // Outter floor borders always have the same height
        Vector3 outerFloorScale = new Vector3((FloorData.seaLevel - 1) / 100f, 1, outerFloorSizeMultiplier);

        // Each border piece is placed at a side midpoint computed from width alone and rotated 90
        // degrees about z, then turned by 0, 270, 180 or 90 degrees about y to face the map.
        GameObject outterFloor1 = GameObject.Instantiate(floorBorderPrefab, this.chunkHolder, true);
        outterFloor1.transform.position = new Vector3(0, 0, width / 2f);
        outterFloor1.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 90));
        outterFloor1.transform.localScale = outerFloorScale;

        GameObject outterFloor2 = GameObject.Instantiate(floorBorderPrefab, this.chunkHolder, true);
        outterFloor2.transform.position = new Vector3(width / 2f, 0, 0);
        outterFloor2.transform.rotation = Quaternion.Euler(new Vector3(0, 270, 90));
        outterFloor2.transform.localScale = outerFloorScale;

        GameObject outterFloor3 = GameObject.Instantiate(floorBorderPrefab, this.chunkHolder, true);
        outterFloor3.transform.position = new Vector3(width, 0, width / 2f);
        outterFloor3.transform.rotation = Quaternion.Euler(new Vector3(0, 180, 90));
        outterFloor3.transform.localScale = outerFloorScale;

        GameObject outterFloor4 = GameObject.Instantiate(floorBorderPrefab, this.chunkHolder, true);
        outterFloor4.transform.position = new Vector3(width / 2f, 0, width);
        outterFloor4.transform.rotation = Quaternion.Euler(new Vector3(0, 90, 90));
        outterFloor4.transform.localScale = outerFloorScale;

        // gx and gy are the chunk grid indices; x and y are the tile coords of the chunk's lower
        // corner.
        int gx = 0;
        int gy = 0;
        // Row stride for chunk uids: for width 100, clc is 5, so the chunk at gx 2, gy 3 gets uid
        // 13.
        int clc = Mathf.CeilToInt((float)width / CHUNK_SIZE);
        int x = 0;
        int y = 0;

        // Columns outer, rows inner; y and gy are reset after each column.
        while (x < width){
            while (y < height){
                GameObject floorChunkGO = GameObject.Instantiate(this.floorChunkPrefab, this.chunkHolder, true);
                FloorChunkRender floorChunkRender = floorChunkGO.GetComponent<FloorChunkRender>();
                // The last two flags are true only for the final column and final row of chunks,
                // e.g. x 80 when width is 100.
                floorChunkRender.Init(this, floorData, (gx * clc) + gy, FloorRender.CHUNK_SIZE, x, y, x == width - FloorRender.CHUNK_SIZE, y == height - FloorRender.CHUNK_SIZE);
                floorChunkGO.gameObject.name = ReusableData.FormatString<int, int, int>("FloorChunk_{0} {1}:{2}", floorChunkRender.uid, x, y);
                chunksGrid[gx, gy] = floorChunkRender;

                // Creates a render for every layer of every tile in the chunk; a later pass looks
                // them up by layer uid.
                for (int cx = 0; cx < CHUNK_SIZE; cx++){
                    for (int cy = 0; cy < CHUNK_SIZE; cy++){
                        int tx = x + cx;
                        int ty = y + cy;

                        FloorTile floorTile = floorData.GetFloorTile(tx, ty);

                        foreach (FloorTileLayer floorTileLayer in floorTile.layers){
                            tileLayerRenderDict[floorTileLayer.uid] = new FloorTileLayerRender(floorTileLayer);
                        }
                    }
                }

                this.chunks.Add(floorChunkRender);

                y += FloorRender.CHUNK_SIZE;
                gy++;
            }

            y = 0;
            gy = 0;
            x += FloorRender.CHUNK_SIZE;
            gx++;
        }

        // Seam copies are pushed down by this many tile-height units on some corners, so the
        // chunk's own copy wins where they overlap.
        float epBaseYOffset = -0.01f;

        int mx = width;
        int my = height;

        // Second pass over every tile: registers each layer render with the chunk that owns the
        // tile.
        for (int dx = 0; dx < mx; dx++){
            for (int dy = 0; dy < my; dy++){
                gx = Mathf.FloorToInt(dx / FloorRender.CHUNK_SIZE);
                gy = Mathf.FloorToInt(dy / FloorRender.CHUNK_SIZE);

                List<FloorTileLayer> browseLayers = floorData.tiles[dx, dy].layers;

                // Walks the layers from last to first.
                for (int i = browseLayers.Count; i-->0;) {
                    FloorTileLayer floorTileLayer = browseLayers[i];

                    FloorTileLayerRender floorTileLayerRender = tileLayerRenderDict[floorTileLayer.uid];
                    int layerUID = floorTileLayerRender.tileLayer.uid;

                    FloorChunkRender dcr = chunksGrid[gx, gy];
                    // Every layer, whatever its type, is drawn by its own chunk.
                    floorTileLayerRender.RegisterFloorChunk(dcr);

                    // Land layers on a chunk edge are also drawn by the neighbouring chunk,
                    // including the diagonal chunk at corners, each with its own offset pattern.
                    if (FloorRender.isFixSeams && floorTileLayerRender.tileLayer.type == FloorTileLayer.Type.LAND){
                        // Tile on a chunk's left column, e.g. dx 20: the copy goes to the chunk at
                        // gx - 1; dx 0 is skipped as it has no left neighbour.
                        if (dx > 0 && dx % FloorRender.CHUNK_SIZE == 0){
                            float[] borderYOffsets = {0, epBaseYOffset, 0, epBaseYOffset};

                            dcr = chunksGrid[gx - 1, gy];
                            floorTileLayerRender.RegisterFloorChunk(dcr);
                            // Example key: chunk uid 13 and layer uid 42 give 4200013; keys stay
                            // distinct while chunk uids are below 100000.
                            chunkRenderFloorTileLayerRenderYOffsetsDict[dcr.uid + (layerUID * 100000)] = borderYOffsets;
                        }

                        // Tile on a chunk's right column, e.g. dx 19: the copy goes to gx + 1; the
                        // last map column is excluded so gx + 1 stays in range.
                        if (dx < mx - 1 && dx % FloorRender.CHUNK_SIZE == (FloorRender.CHUNK_SIZE - 1)){
                            float[] borderYOffsets = {epBaseYOffset, 0, epBaseYOffset, 0};

                            dcr = chunksGrid[gx + 1, gy];
                            floorTileLayerRender.RegisterFloorChunk(dcr);
                            chunkRenderFloorTileLayerRenderYOffsetsDict[dcr.uid + (layerUID * 100000)] = borderYOffsets;
                        }

                        // Same test along y: dy 20 also draws into the chunk at gy - 1.
                        if (dy > 0 && dy % FloorRender.CHUNK_SIZE == 0){
                            float[] borderYOffsets = {epBaseYOffset, epBaseYOffset, 0, 0};

                            dcr = chunksGrid[gx, gy - 1];
                            floorTileLayerRender.RegisterFloorChunk(dcr);
                            chunkRenderFloorTileLayerRenderYOffsetsDict[dcr.uid + (layerUID * 100000)] = borderYOffsets;
                        }

                        // And dy 19 also draws into gy + 1, except on the last map row.
                        if (dy < my - 1 && dy % FloorRender.CHUNK_SIZE == (FloorRender.CHUNK_SIZE - 1)){
                            float[] borderYOffsets = {0, 0, epBaseYOffset, epBaseYOffset};

                            dcr = chunksGrid[gx, gy + 1];
                            floorTileLayerRender.RegisterFloorChunk(dcr);
                            chunkRenderFloorTileLayerRenderYOffsetsDict[dcr.uid + (layerUID * 100000)] = borderYOffsets;
                        }

                        // corners
                        if (dx > 0 && dx % FloorRender.CHUNK_SIZE == 0 && dy > 0 && dy % FloorRender.CHUNK_SIZE == 0){
                            // A tile that is on both a vertical and a horizontal chunk edge also
                            // reaches the diagonal chunk, so it can be registered with up to four
                            // chunks.
                            float[] borderYOffsets = {epBaseYOffset, epBaseYOffset, 0, epBaseYOffset};

                            dcr = chunksGrid[gx - 1, gy - 1];
                            floorTileLayerRender.RegisterFloorChunk(dcr);
                            chunkRenderFloorTileLayerRenderYOffsetsDict[dcr.uid + (layerUID * 100000)] = borderYOffsets;
                        }

                        if (dx < mx - 1 && dx % FloorRender.CHUNK_SIZE == (FloorRender.CHUNK_SIZE - 1) && dy > 0 && dy % FloorRender.CHUNK_SIZE == 0){
                            float[] borderYOffsets = {epBaseYOffset, epBaseYOffset, epBaseYOffset, 0};

                            dcr = chunksGrid[gx + 1, gy - 1];
                            floorTileLayerRender.RegisterFloorChunk(dcr);
                            chunkRenderFloorTileLayerRenderYOffsetsDict[dcr.uid + (layerUID * 100000)] = borderYOffsets;
                        }

                        if (dx > 0 && dx % FloorRender.CHUNK_SIZE == 0 && dy < my - 1 && dy % FloorRender.CHUNK_SIZE == (FloorRender.CHUNK_SIZE - 1)){
                            float[] borderYOffsets = {0, epBaseYOffset, epBaseYOffset, epBaseYOffset};

                            dcr = chunksGrid[gx - 1, gy + 1];
                            floorTileLayerRender.RegisterFloorChunk(dcr);
                            chunkRenderFloorTileLayerRenderYOffsetsDict[dcr.uid + (layerUID * 100000)] = borderYOffsets;
                        }

                        if (dx < mx - 1 && dx % FloorRender.CHUNK_SIZE == (FloorRender.CHUNK_SIZE - 1) && dy < my - 1 && dy % FloorRender.CHUNK_SIZE == (FloorRender.CHUNK_SIZE - 1)){
                            float[] borderYOffsets = {epBaseYOffset, 0, epBaseYOffset, epBaseYOffset};

                            dcr = chunksGrid[gx + 1, gy + 1];
                            floorTileLayerRender.RegisterFloorChunk(dcr);
                            chunkRenderFloorTileLayerRenderYOffsetsDict[dcr.uid + (layerUID * 100000)] = borderYOffsets;
                        }
                    }
                }
            }
        }

        Debug.LogFormat("#FLOOR RENDER# FLoorrender CompleteInit1 - preRenderTileLayers: {0}", preRenderTileLayers.Count);

        float time = Time.realtimeSinceStartup;

        // Done last because SetFloorTileLayerChanged only queues chunks when the layer already has
        // a render in tileLayerRenderDict.
        foreach (FloorTileLayer preRenderTileLayer in preRenderTileLayers){
            this.SetFloorTileLayerChanged(preRenderTileLayer, FloorTileLayerRender.RefreshTypes.FLOOR | FloorTileLayerRender.RefreshTypes.TERRAIN | FloorTileLayerRender.RefreshTypes.FOG_OF_WAR | FloorTileLayerRender.RefreshTypes.OWNER);
        }

        Debug.LogFormat("#FLOOR RENDER# FLoorrender CompleteInit2 - took: {0}", Time.realtimeSinceStartup - time);
    }

    /// <summary>
    /// Uses the width and height stored by Init, so Init must come first.
    /// </summary>
    public void InitGame(){
        this.routeOverlayRenderManager.Init(width, height, FloorRender.CHUNK_SIZE);
        this.gridOverlayRenderManager.Init();
        this.highlightOverlayRenderManager.Init();
    }

    /// <summary>
    /// Used before Init; changes to the same layer collapse in the set and are replayed with the
    /// full refresh mask.
    /// </summary>
    public void SetPreGameDirtyTileLayer(FloorTileLayer floorTileLayer){
        preRenderTileLayers.Add(floorTileLayer);
    }

    /// <summary>
    /// Types with no case keep their current parent.
    /// </summary>
    public void SetEntityParent(EntityRender entityRender, EntityInfo.Type type){
        switch (type){
            case EntityInfo.Type.ANIMAL:{
                entityRender.transform.SetParent(this.animals);
                break;
            }
            case EntityInfo.Type.BOAT:{
                entityRender.transform.SetParent(this.boats);
                break;
            }
            case EntityInfo.Type.BRIDGE:{
                entityRender.transform.SetParent(this.bridges);
                break;
            }
            case EntityInfo.Type.BUILDING:{
                entityRender.transform.SetParent(this.buildings);
                break;
            }
            case EntityInfo.Type.CLIFF:{
                entityRender.transform.SetParent(this.cliffs);
                break;
            }
            case EntityInfo.Type.LAND_ROUTE:{
                entityRender.transform.SetParent(this.utilities);
                break;
            }
            case EntityInfo.Type.WATER_CONTENT:{
                entityRender.transform.SetParent(this.fish);
                break;
            }
            case EntityInfo.Type.FLAG:{
                entityRender.transform.SetParent(this.flags);
                break;
            }
            case EntityInfo.Type.FLORA:{
                entityRender.transform.SetParent(this.floras);
                break;
            }
            case EntityInfo.Type.ICE:{
                entityRender.transform.SetParent(this.ices);
                break;
            }
            case EntityInfo.Type.RESOURCE:{
                entityRender.transform.SetParent(this.items);
                break;
            }
            case EntityInfo.Type.NATURAL_RESOURCE:{
                entityRender.transform.SetParent(this.naturalResources);
                break;
            }
            case EntityInfo.Type.PROJECTILE:{
                entityRender.transform.SetParent(this.projectiles);
                break;
            }
            case EntityInfo.Type.ROAD_BRIDGE:{
                entityRender.transform.SetParent(this.roadBridges);
                break;
            }
            case EntityInfo.Type.ROAD_BRIDGE_SEGMENT:{
                entityRender.transform.SetParent(this.roadBridgeSegments);
                break;
            }
            case EntityInfo.Type.STRUCTURE:{
                entityRender.transform.SetParent(this.structures);
                break;
            }
            case EntityInfo.Type.TRACK:{
                entityRender.transform.SetParent(this.tracks);
                break;
            }
            case EntityInfo.Type.TRAIN:{
                entityRender.transform.SetParent(this.utilities);
                break;
            }
            case EntityInfo.Type.TRAIN_ENGINE:{
                entityRender.transform.SetParent(this.trainEngines);
                break;
            }
            case EntityInfo.Type.TRAIN_HOPPER:{
                entityRender.transform.SetParent(this.trainHoppers);
                break;
            }
            case EntityInfo.Type.TUNNEL:{
                entityRender.transform.SetParent(this.utilities);
                break;
            }
            case EntityInfo.Type.TUNNEL_SEGMENT:{
                entityRender.transform.SetParent(this.tunnelSegments);
                break;
            }
            case EntityInfo.Type.UNIT:{
                entityRender.transform.SetParent(this.units);
                break;
            }
            case EntityInfo.Type.UTILITY:{
                entityRender.transform.SetParent(this.utilities);
                break;
            }
        }
    }

    /// <summary>
    /// Only land, water and marsh layers are drawn as floor by the chunks.
    /// </summary>
    public static bool IsValidDraw(FloorTileLayer layer){
        return layer.type == FloorTileLayer.Type.LAND || layer.type == FloorTileLayer.Type.WATER || layer.type == FloorTileLayer.Type.MARSH;
    }

    /// <summary>
    /// The tile's land layer must already have a render, or the dictionary indexer throws; the new
    /// layer is drawn by exactly the chunks that draw that land layer, seam neighbours included.
    /// </summary>
    public void AddFloorTileLayer(FloorTile floorTile, FloorTileLayer floorTileLayer){
        List<FloorChunkRender> landLayerChunks = this.tileLayerRenderDict[floorTile.landLayer.uid].floorChunkRenders;

        FloorTileLayerRender layerRender = new FloorTileLayerRender(floorTileLayer);

        // The chunks receive the new render before it is stored and marked changed.
        foreach (FloorChunkRender floorChunkRender in landLayerChunks){
            floorChunkRender.AddFloorTileLayer(layerRender);
        }

        this.tileLayerRenderDict[floorTileLayer.uid] = layerRender;
        this.SetFloorTileLayerChanged(floorTileLayer, FloorTileLayerRender.RefreshTypes.FLOOR);
    }

    /// <summary>
    /// Layers of other types return at once without touching tileLayerRenderDict.
    /// </summary>
    public void RemoveFloorTileLayer(FloorTile floorTile, FloorTileLayer doomedFloorTileLayer){
        if (!FloorRender.IsValidDraw(doomedFloorTileLayer)){
            return;
        }

        // The indexer throws when the uid is missing; the null check only covers an entry stored
        // as null.
        FloorTileLayerRender floorTileLayerRender = this.tileLayerRenderDict[doomedFloorTileLayer.uid];

        if (floorTileLayerRender != null){
            foreach (FloorChunkRender floorChunkRender in floorTileLayerRender.floorChunkRenders){
                floorChunkRender.RemoveFloorTileLayer(floorTileLayerRender);
                this.tileLayerRenderDict.Remove(doomedFloorTileLayer.uid);
            }
        }
    }

    /// <summary>
    /// Returns null for a null layer or a layer with no render, so callers can test the result
    /// instead of catching a missing-key error.
    /// </summary>
    public FloorTileLayerRender GetFloorTileLayerRender(FloorTileLayer floorTileLayer){
        if (floorTileLayer == null){
            return null;
        }

        if (!this.tileLayerRenderDict.TryGetValue(floorTileLayer.uid, out FloorTileLayerRender floorTileLayerRender)){
            return null;
        }

        return floorTileLayerRender;
    }

    /// <summary>
    /// Returns false for a null layer, an unknown uid, or an entry whose value is null.
    /// </summary>
    public bool TryGetFloorTileLayerRender(FloorTileLayer floorTileLayer, out FloorTileLayerRender resultTileLayerRender){
        resultTileLayerRender = null;

        if (floorTileLayer == null){
            return false;
        }

        this.tileLayerRenderDict.TryGetValue(floorTileLayer.uid, out resultTileLayerRender);

        return resultTileLayerRender != null;
    }

    /// <summary>
    /// Layers without a render still reach the highlight overlay when TERRAIN is set.
    /// </summary>
    public void SetFloorTileLayerChanged(FloorTileLayer floorTileLayer, FloorTileLayerRender.RefreshTypes refreshTypes){
        // Get changed layer render
        FloorTileLayerRender floorTileLayerRender = this.GetFloorTileLayerRender(floorTileLayer);

        if (floorTileLayerRender != null){
            this.SetFloorTileLayerRenderChanged(floorTileLayerRender, refreshTypes);
        }

        // Only the TERRAIN bit is tested, so FLOOR-only changes do not notify the highlight
        // overlay.
        if ((refreshTypes & FloorTileLayerRender.RefreshTypes.TERRAIN) == FloorTileLayerRender.RefreshTypes.TERRAIN){
            this.highlightOverlayRenderManager.OnFloorTileLayerChanged(floorTileLayer);
        }
    }

    /// <summary>
    /// Refresh flags accumulate across calls until the chunk update handles them.
    /// </summary>
    public void SetFloorTileLayerRenderChanged(FloorTileLayerRender floorTileLayerRender, FloorTileLayerRender.RefreshTypes refreshTypes){
        // A pending CLEAR flag resets the mask to NONE first, so the new flags start a fresh set
        // instead of joining old ones.
        if ((floorTileLayerRender.refreshTypes & FloorTileLayerRender.RefreshTypes.CLEAR) == FloorTileLayerRender.RefreshTypes.CLEAR){
            floorTileLayerRender.refreshTypes = FloorTileLayerRender.RefreshTypes.NONE;
        }

        floorTileLayerRender.refreshTypes |= refreshTypes;

        // Every chunk drawing this layer, seam copies included, is told about the change and
        // queued for the next CustomUpdate.
        foreach (FloorChunkRender floorChunkRender in floorTileLayerRender.floorChunkRenders){
            // This is where the LayerRender is added to the ChunkRender dirty list
            floorChunkRender.AddChangedFloorTileLayerRender(floorTileLayerRender);
            this.dirtyChunks.Add(floorChunkRender);
        }
    }

    /// <summary>
    /// Drains dirtyChunks once; a chunk update that queued another chunk here would change the set
    /// during enumeration and throw.
    /// </summary>
    public void CustomUpdate(bool isFirst = false){
        bool firstVerbose = isFirst;

        // With isFirst set, only the first chunk's update time is logged, together with the dirty
        // and total chunk counts.
        foreach (FloorChunkRender dirtyChunk in this.dirtyChunks){
            float startTimeSub = Time.realtimeSinceStartup;

            dirtyChunk.CustomUpdate(firstVerbose);

            if (firstVerbose){
                Debug.LogFormat("TOOK - dirtyChunk.CustomUpdate() - dirtyChunks: {1}, chunkCOunt: {2}, startTimeSub: {0}", Time.realtimeSinceStartup - startTimeSub, this.dirtyChunks.Count, this.chunks.Count);
            }

            firstVerbose = false;
        }

        // Cleared after the loop, so changes made during the next frame are queued again from an
        // empty set.
        this.dirtyChunks.Clear();

        this.highlightOverlayRenderManager.ProcessHighlightOverlays();
    }

    /// <summary>
    /// Samples the layer surface at the tile centre, coord plus 0.5 on x and z.
    /// </summary>
    public static void SetLayerHeight(Transform transform, FloorTileLayer layer){
        FloorRender.SetLayerHeight(transform, new Vector3(layer.coord.x + 0.5f, 0f, layer.coord.y + 0.5f), layer);
    }

    public static void SetLayerHeight(Transform transform, Vector3 pos, FloorTileLayer layer){
        pos.y = FloorRender.GetLayerHeight(pos, layer);
        transform.position = pos;
    }

    /// <summary>
    /// Uses ToVector3FromCoord for x and z and replaces y with the surface height there.
    /// </summary>
    public static Vector3 GetWorldPosition(FloorTileLayer layer){
        Vector3 result = layer.coord.ToVector3FromCoord();
        result.y = FloorRender.GetLayerHeight(result, layer);
        return result;
    }

    /// <summary>
    /// Splits the tile quad along the diagonal from corner (x, y) to (x+1, y+1) and interpolates
    /// linearly inside the triangle holding the point; corners are data 0 at (x, y+1), 1 at (x+1,
    /// y+1), 2 at (x, y) and 3 at (x+1, y).
    /// </summary>
    public static float GetLayerHeight(Vector3 pos, FloorTileLayer layer){
        FloorIntVector2 coord = layer.coord;

        Vector3 v1 = new Vector3(coord.x, layer.renderUpperHeightData[0], coord.y + 1);
        Vector3 v2 = new Vector3(coord.x + 1, layer.renderUpperHeightData[1], coord.y + 1);
        Vector3 v3 = new Vector3(coord.x, layer.renderUpperHeightData[2], coord.y);
        Vector3 v4 = new Vector3(coord.x + 1, layer.renderUpperHeightData[3], coord.y);

        // Offset of pos inside the tile; values outside 0..1 extrapolate the triangle plane.
        Vector2 v = new Vector2(pos.x - coord.x, pos.z - coord.y);

        float returnHeight;

        // Example: corner heights 2, 4, 0, 2 at the centre (0.5, 0.5) take the else branch: 2 + (0
        // - 2) * 0.5 + (4 - 2) * 0.5 = 2, then times HEIGHT_SCALE.
        if (v.y > v.x){
            float d1 = (v3.y - v1.y) * (1 - v.y);
            float d2 = (v2.y - v1.y) * v.x;
            returnHeight = (v1.y + d1 + d2) * FloorTileLayerRender.HEIGHT_SCALE;
        } else{
            float d1 = (v3.y - v4.y) * (1 - v.x);
            float d2 = (v2.y - v4.y) * v.y;
            returnHeight = (v4.y + d1 + d2) * FloorTileLayerRender.HEIGHT_SCALE;
        }

        return returnHeight;
    }

    /// <summary>
    /// Uses the same diagonal split as GetLayerHeight but with heights already scaled, so the
    /// normal matches the drawn slope; a flat tile gives (0, 1, 0) in both triangles.
    /// </summary>
    public static Vector3 GetLayerNormal(Vector3 pos, FloorTileLayer layer){
        Vector3 v1 = new Vector3(layer.coord.x, layer.renderUpperHeightData[0] * FloorTileLayerRender.HEIGHT_SCALE, layer.coord.y + 1);
        Vector3 v2 = new Vector3(layer.coord.x + 1, layer.renderUpperHeightData[1] * FloorTileLayerRender.HEIGHT_SCALE, layer.coord.y + 1);
        Vector3 v3 = new Vector3(layer.coord.x, layer.renderUpperHeightData[2] * FloorTileLayerRender.HEIGHT_SCALE, layer.coord.y);
        Vector3 v4 = new Vector3(layer.coord.x + 1, layer.renderUpperHeightData[3] * FloorTileLayerRender.HEIGHT_SCALE, layer.coord.y);

        // Fractional part via %, which stays negative for negative coordinates.
        Vector2 v = new Vector2(pos.x % 1, pos.z % 1);

        Vector3 returnV3;

        if (v.y > v.x){
            returnV3 = Vector3.Cross(v1 - v3, v2 - v3);
        } else{
            returnV3 = Vector3.Cross(v2 - v3, v4 - v3);
        }

        return Vector3.Normalize(returnV3);
    }

    /// <summary>
    /// Keeps the current forward and passes the surface normal as the up hint, so up matches the
    /// normal only as far as LookRotation's up hint allows.
    /// </summary>
    public static void SetLayerNormal(Transform transform, FloorTileLayer layer){
        transform.rotation = Quaternion.LookRotation(transform.forward, FloorRender.GetLayerNormal(transform.position, layer));
    }

    /// <summary>
    /// Aims at the tile centre with y 0, which stays the result when the ray hits nothing.
    /// </summary>
    public void SetGroundLocationRaycast(FloorIntVector2 coord, Transform transform, float startDepth, bool isPerpendicular){
        this.SetGroundLocationRaycast(new Vector3(coord.x + 0.5f, 0, coord.y + 0.5f), transform, startDepth, isPerpendicular);
    }

    public void SetGroundLocationRaycast(Vector3 pos, Transform transform, float startDepth, bool isPerpendicular){
        this.SetGroundLocationRaycast(pos, transform, startDepth, isPerpendicular, true);
    }

    /// <summary>
    /// Casts straight down from startDepth, scaled by HEIGHT_SCALE, and snaps to the first floor
    /// collider hit; with no hit only x and z change to pos.
    /// </summary>
    public void SetGroundLocationRaycast(Vector3 pos, Transform transform, float startDepth, bool isPerpendicular, bool isTempAdjust){
        startDepth *= FloorTileLayerRender.HEIGHT_SCALE;
        // Only colliders on the layer named Floor are tested.
        int mask = 1 << LayerMask.NameToLayer("Floor");
        Ray ray = new Ray(new Vector3(pos.x, startDepth, pos.z), Vector3.down);

        // A hit takes the contact height and, when isPerpendicular is set, turns the transform's
        // up to the surface normal.
        if (Physics.Raycast(ray, out RaycastHit rh, float.PositiveInfinity, mask) && rh.transform){
            pos.y = rh.point.y;

            if (isPerpendicular){
                transform.up = rh.normal;
            }
        }

        transform.position = pos;
    }

    /// <summary>
    /// Same as the floor raycast but against the CustomWater layer, and it always aligns up to the
    /// hit normal.
    /// </summary>
    public void SetGroundLocationRaycastWater(Vector3 pos, Transform transform, float startDepth){
        startDepth *= FloorTileLayerRender.HEIGHT_SCALE;
        int mask = 1 << LayerMask.NameToLayer("CustomWater");
        Ray ray = new Ray(new Vector3(pos.x, startDepth, pos.z), Vector3.down);

        if (Physics.Raycast(ray, out RaycastHit rh, float.PositiveInfinity, mask) && rh.transform){
            pos.y = rh.point.y;
            transform.up = rh.normal;
        }

        transform.position = pos;
    }

    /// <summary>
    /// Places the transform at the tile centre without raycasting; any override of 0 or more
    /// replaces topHeight, e.g. coord (3, 7) and override 5 give (3.5, 5 * HEIGHT_SCALE, 7.5).
    /// </summary>
    public void SetGroundLocationDirect(Transform transform, FloorTileLayer layer, int overrideHeight = -1){
        transform.position = new Vector3(layer.coord.x + 0.5f, (overrideHeight > -1 ? overrideHeight : layer.topHeight) * FloorTileLayerRender.HEIGHT_SCALE, layer.coord.y + 0.5f);
    }

    /// <summary>
    /// Always uses the given height, scaled by HEIGHT_SCALE.
    /// </summary>
    public void SetGroundLocationDirect(Transform transform, FloorIntVector2 coord, int overrideHeight){
        transform.position = new Vector3(coord.x + 0.5f, overrideHeight * FloorTileLayerRender.HEIGHT_SCALE, coord.y + 0.5f);
    }

    public Vector3 GetGroundLocation(FloorTileLayer layer, int overrideHeight = -1){
        return new Vector3(layer.coord.x + 0.5f, (overrideHeight > -1 ? overrideHeight : layer.topHeight) * FloorTileLayerRender.HEIGHT_SCALE, layer.coord.y + 0.5f);
    }

    /// <summary>
    /// Without an override, the height comes from the top core layer of the global floor data at
    /// coord.
    /// </summary>
    public Vector3 GetGroundLocation(FloorIntVector2 coord, int overrideHeight = -1){
        return new Vector3(coord.x + 0.5f, (overrideHeight > -1 ? overrideHeight : Game.instance.floorData.GetTopCoreLayer(coord).topHeight) * FloorTileLayerRender.HEIGHT_SCALE, coord.y + 0.5f);
    }

    /// <summary>
    /// Applied to every chunk, not just dirty ones.
    /// </summary>
    public void ChangeAllFloorDisplayMode(FloorChunkRender.FloorDisplayMode mode){
        foreach (FloorChunkRender chunk in this.chunks){
            chunk.ChangeDisplayMode(mode);
        }
    }

    /// <summary>
    /// Collects coords only; duplicates are ignored by the set.
    /// </summary>
    public void InitialDrawIceChecks(FloorIntVector2 coord){
        this.initialIceLayerCheckHash.Add(coord);
    }

    public void ProcessInitialIceDraw(){
        foreach (FloorIntVector2 coord in this.initialIceLayerCheckHash){
        }
    }

    /// <summary>
    /// Rebuilds the ice edge pieces on one tile: old pieces go back to the pool, then a non-ice
    /// tile with ice neighbours gets one or two pieces chosen by how many neighbours have ice and
    /// how they are arranged.
    /// </summary>
    public void RecheckIceNeighbours(FloorIntVector2 coord){
        Debug.Log("#ICE# RecheckIceNeighbours - coord:" + coord);
        FloorTile floorTile = Game.instance.floorData.GetFloorTile(coord);

        if (floorTile == null){
            return;
        }

        // Every piece stored for this coord is returned to the pool before the entry is cleared
        // and removed.
        if (this.iceEdgeDict.TryGetValue(coord, out this.existingIceNeighbourDict)){
            foreach (KeyValuePair<FloorIntVector2, IceEdgeRender> kv in this.existingIceNeighbourDict){
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem(kv.Value);
            }

            this.existingIceNeighbourDict.Clear();
            this.iceEdgeDict.Remove(coord);
        }

        // Tiles that are ice themselves keep no edges, so this return comes after the cleanup.
        if (floorTile.HasLayer(FloorTileLayer.Type.ICE)){
            return;
        }

        this.iceNeighbourCoords.Clear();

        // Collects each direction whose neighbour tile exists and has an ice layer; tiles off the
        // map return null and are skipped.
        for (int i = 0; i < FloorIntVector2.directions.Length; i++){
            FloorIntVector2 neighbourCoords = FloorIntVector2.directions[i];

            FloorTile neighbourTile = Game.instance.floorData.GetFloorTile(coord + neighbourCoords);

            if (neighbourTile != null && neighbourTile.HasLayer(FloorTileLayer.Type.ICE)){
                this.iceNeighbourCoords.Add(neighbourCoords);
            }
        }

        Debug.Log("#ICE# -----iceNeighbourCoords:" + this.iceNeighbourCoords.PrintList());

        // No ice neighbours: the coord keeps no entry in iceEdgeDict.
        if (this.iceNeighbourCoords.Count == 0){
            return;
        }

        IceEdgeRender render0N;

        // The entry was removed above, so this normally creates a new table, which is stored at
        // once.
        if (!this.iceEdgeDict.TryGetValue(coord, out this.existingIceNeighbourDict)){
            this.existingIceNeighbourDict = new Dictionary<FloorIntVector2, IceEdgeRender>(FloorIntVector2IDComparer.instance);
        }

        this.iceEdgeDict[coord] = this.existingIceNeighbourDict;

        // Two opposite neighbours, rotation difference 2, get a separate single-side piece each,
        // rotated toward its neighbour.
        if (this.iceNeighbourCoords.Count == 2 && FloorIntVector2.GetRotationDifference(this.iceNeighbourCoords[0], this.iceNeighbourCoords[1]) == 2){
            render0N = CreateIceEdge<IceEdge0NRender>(coord);
            render0N.transform.rotation = Quaternion.Euler(new Vector3(0, this.iceNeighbourCoords[0].ToRotation(), 0));
            this.existingIceNeighbourDict[this.iceNeighbourCoords[0]] = render0N;

            render0N = CreateIceEdge<IceEdge0NRender>(coord);
            render0N.transform.rotation = Quaternion.Euler(new Vector3(0, this.iceNeighbourCoords[1].ToRotation(), 0));
            this.existingIceNeighbourDict[this.iceNeighbourCoords[1]] = render0N;

            return;
        }

        // One neighbour gets one single-side piece facing it.
        if (this.iceNeighbourCoords.Count == 1){
            render0N = CreateIceEdge<IceEdge0NRender>(coord);
            render0N.transform.rotation = Quaternion.Euler(new Vector3(0, this.iceNeighbourCoords[0].ToRotation(), 0));

            this.existingIceNeighbourDict[this.iceNeighbourCoords[0]] = render0N;

            return;
        }

        // Two neighbours that are not opposite share one corner piece stored under both
        // directions.
        if (this.iceNeighbourCoords.Count == 2){
            IceEdgeRender render1N = CreateIceEdge<IceEdge1NRender>(coord);

            FloorIntVector2 dir1 = this.iceNeighbourCoords[0];
            FloorIntVector2 dir2 = this.iceNeighbourCoords[1];

            // The rotation difference picks which of the two directions sets the rotation: dir2
            // when it is 3, otherwise dir1.
            render1N.transform.rotation = Quaternion.Euler(new Vector3(0, FloorIntVector2.GetRotationDifference(dir1, dir2) == 3 ? dir2.ToRotation() : dir1.ToRotation(), 0));

            this.existingIceNeighbourDict[dir1] = render1N;
            this.existingIceNeighbourDict[dir2] = render1N;

            return;
        }

        // Three neighbours share one piece rotated toward the one direction without ice.
        if (this.iceNeighbourCoords.Count == 3){
            allDirs.Clear();
            allDirs.Add(FloorIntVector2.NORTH);
            allDirs.Add(FloorIntVector2.EAST);
            allDirs.Add(FloorIntVector2.SOUTH);
            allDirs.Add(FloorIntVector2.WEST);

            FloorIntVector2 dir1 = this.iceNeighbourCoords[0];
            FloorIntVector2 dir2 = this.iceNeighbourCoords[1];
            FloorIntVector2 dir3 = this.iceNeighbourCoords[2];

            IceEdgeRender render2N = CreateIceEdge<IceEdge2NRender>(coord);

            FloorIntVector2.GetRotationDifference(dir1, dir2);

            // After removing the three ice directions, the single remaining entry is the open
            // side; this depends on FloorIntVector2 equality.
            allDirs.Remove(dir1);
            allDirs.Remove(dir2);
            allDirs.Remove(dir3);

            // Example: ice to north, east and south leaves west, so the piece takes WEST's
            // rotation.
            render2N.transform.rotation = Quaternion.Euler(new Vector3(0, allDirs[0].ToRotation(), 0));

            this.existingIceNeighbourDict[dir1] = render2N;
            this.existingIceNeighbourDict[dir2] = render2N;
            this.existingIceNeighbourDict[dir3] = render2N;

            return;
        }

        // Ice on all four sides gets one piece rotated to the first collected direction, stored
        // under all four.
        if (this.iceNeighbourCoords.Count == 4){
            IceEdgeRender render3N = CreateIceEdge<IceEdge3NRender>(coord);

            render3N.transform.rotation = Quaternion.Euler(new Vector3(0, this.iceNeighbourCoords[0].ToRotation(), 0));

            this.existingIceNeighbourDict[this.iceNeighbourCoords[0]] = render3N;
            this.existingIceNeighbourDict[this.iceNeighbourCoords[1]] = render3N;
            this.existingIceNeighbourDict[this.iceNeighbourCoords[2]] = render3N;
            this.existingIceNeighbourDict[this.iceNeighbourCoords[3]] = render3N;
        }
    }

    /// <summary>
    /// Takes a pooled piece of type T, activates it under the ices holder, and places it at the
    /// tile centre at sea level; rotation is left to the caller.
    /// </summary>
    private IceEdgeRender CreateIceEdge<T>(FloorIntVector2 coord) where T : IceEdgeRender{
        T iceEdgeRender = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();

        iceEdgeRender.Activate(this.ices, true);
        // Sea level is passed as the override height, so the tile's own height is ignored; the
        // 0.05 lift sits above that.
        Vector3 pos = this.GetGroundLocation(coord, FloorData.seaLevel);
        pos.y += 0.05f;
        iceEdgeRender.transform.position = pos;

        return iceEdgeRender;
    }
}
