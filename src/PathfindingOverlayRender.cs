/*
 * Builds a textured mesh overlay that traces a route across floor tiles, split into per-chunk
 * meshes. Draw classifies each tile from its entry and exit directions into a NeighbourStatus
 * (straight, diagonal, 45 or 90 degree turn, start, end or blank) plus a FloorDirection rotation,
 * buckets the tiles by chunk, then writes one quad per tile into that chunk's mesh, tinted by the
 * overlay type. SetBaseUVs maps the status to an atlas cell and orders the four corner UVs by
 * rotation. Clear empties the meshes but keeps the chunk objects, so a renderer can be pooled and
 * redrawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PathfindingOverlayRender : BaseMonoBehaviour
{
    /// <summary>
    /// Draw's colour switch gives the item-route, harbour and building-item values their own colour
    /// and leaves the rest white; the two harbour values also make SetBaseUVs pick the
    /// non-directional RouteNonDir overlays.
    /// </summary>
    public enum Type
    {
        BUILDING_FLAGS,
        [InspectorName("Item Route (So Far)")] ITEM_ROUTE_SO_FAR,
        ITEM_ROUTE_TO_GO,
        [InspectorName("Item Route (All Good)")] ITEM_ROUTE_ALL_GOOD,
        [InspectorName("Item Route (All Warning)")] ITEM_ROUTE_ALL_WARNING,
        [InspectorName("Item Route (All Alert)")] ITEM_ROUTE_ALL_ALERT,
        ROAD_BUSINESS,

        [InspectorName("Harbour Routes (In)")] HARBOUR_ROUTES_IN,
        [InspectorName("Harbour Routes (Out)")] HARBOUR_ROUTES_OUT,
        ACTIVE_BOAT_ROUTE_RETURN,
        ACTIVE_BOAT_ROUTE_DIRECTION,
        MODIFYING_BOAT_ROUTE_RETURN,
        MODIFYING_BOAT_ROUTE_DIRECTION,
        BOAT_NAVIGATION,
        [InspectorName("Building Items (In)")] BUILDING_ITEMS_IN,
        [InspectorName("Building Items (Out)")] BUILDING_ITEMS_OUT,
    }
    
    /// <summary>
    /// Set by Init or SetId; it scales the vertical offset only when Init runs.
    /// </summary>
    public int id { get; private set; }
    
    public GameObject meshChunkPrefab;
    
    private bool hasDrawn;
    /// <summary>
    /// Base lift above the terrain; Draw also adds it to every vertex height before the 0.1 scale.
    /// </summary>
    private const float Y_OFFSET = 0.01f;
    /// <summary>
    /// Extra lift per id step, so renderers with different ids sit at different heights.
    /// </summary>
    private const float Y_OFFSET_INC = 0.002f;

    /// <summary>
    /// Computed once in Init: id 3 gives 0.01 + 3 * 0.002 = 0.016. It becomes the local height of
    /// every chunk object GetMesh creates later.
    /// </summary>
    private float yOffset;

    /// <summary>
    /// Chunks along x by integer division: width 256 with chunkSize 32 gives 8, and any remainder
    /// is dropped.
    /// </summary>
    private int xCount;
    private int yCount;
    private int chunkSize;

    private Color customCol;

    /// <summary>
    /// Set at the start of Draw and read by SetBaseUVs, so SetBaseUVs follows the type of the most
    /// recent Draw.
    /// </summary>
    public Type type { get; private set; }

    /// <summary>
    /// Must run before Draw; chunkSize divides width, height and tile coordinates, so it cannot be
    /// zero.
    /// </summary>
    public void Init(int id, int width, int height, int chunkSize)
    {
        this.id = id;
        yOffset = Y_OFFSET + id * Y_OFFSET_INC;
        xCount = width / chunkSize;
        yCount = height / chunkSize;
        this.chunkSize = chunkSize;
    }

    /// <summary>
    /// Changes only the id; yOffset and the heights of existing chunk objects keep the values from
    /// Init.
    /// </summary>
    public void SetId(int id)
    {
        this.id = id;
    }

    /// <summary>
    /// One mesh per chunk id, created on demand by GetMesh; Clear empties the meshes but never
    /// removes entries.
    /// </summary>
    private readonly Dictionary<int, Mesh> meshDict = new Dictionary<int, Mesh>();

    /// <summary>
    /// Only mesh data is cleared; chunk GameObjects stay, so a pooled renderer reuses them on its
    /// next Draw.
    /// </summary>
    public void Clear()
    {
        foreach (var kv in meshDict)
        {
            kv.Value.Clear();
        }
    }

    /// <summary>
    /// On the first request for a chunk, creates its child object lifted to yOffset and named after
    /// the chunk id. Reading MeshFilter.mesh gives that object its own mesh instance, which is
    /// cached so later draws write into the same mesh.
    /// </summary>
    private Mesh GetMesh(int chunkId)
    {
        if (!meshDict.TryGetValue(chunkId, out var mesh))
        {
            var iconMeshChunkGO = Instantiate(meshChunkPrefab, transform, true);
            var p = new Vector3(0, yOffset, 0);
            iconMeshChunkGO.transform.localPosition = p;
            iconMeshChunkGO.name = "RouteOverlayMesh_" + chunkId;
            mesh = meshDict[chunkId] = iconMeshChunkGO.GetComponent<MeshFilter>().mesh;
        }

        return mesh;
    }

    /// <summary>
    /// Scratch map from chunk id to the tiles to draw there; filled and emptied within one Draw,
    /// with lists borrowed from ReusableData.
    /// </summary>
    private Dictionary<int, List<RouteOverlayLayerInstance>> affectedLayersChunkDict = new Dictionary<int, List<RouteOverlayLayerInstance>>();

    /// <summary>
    /// Steps: clamp factor, clear every chunk mesh, classify each tile of layerDirs into a
    /// RouteOverlayLayerInstance grouped by chunk, pick a colour from type, then rebuild the mesh
    /// of each chunk that got tiles. Chunks with no tiles in this route stay empty because of the
    /// earlier Clear.
    /// </summary>
    public void Draw(Type type, List<FloorTileLayerDirectionsItem> layerDirs, float factor)
    {
        this.type = type;
        // Factor becomes the alpha, so the floor of 0.3 keeps alpha at 76 or more: 0.1 is raised
        // to 0.3, and (byte)(0.3 * 255) = 76.
        if (factor < 0.3f)
        {
            factor = 0.3f;
        }
        // Clearing first means a redraw of a shorter route leaves no quads from the previous one.
        Clear();
        affectedLayersChunkDict.Clear();

        // Holds the previous entry's layer so that consecutive entries for one layer are skipped;
        // only the first of such a run is drawn, while a layer that reappears later in the list
        // gets another quad.
        FloorTileLayer layer = null;
        foreach (FloorTileLayerDirectionsItem directions in layerDirs)
        {
            if (directions.layer == layer) continue;
            var exitDirs = directions.exitDirs;
            int exitCount = exitDirs.Count;
            var entryDirs = directions.entryDirs;
            int entryCount = entryDirs.Count;
            layer = directions.layer;
            
            // Chunk id from the tile's chunk column and row: coord (70, 40), chunkSize 32, xCount
            // 8 gives 70 / 32 = 2, 2 * 8 = 16, plus 40 / 32 = 1, so 17. The same id keys meshDict
            // in GetMesh.
            int chunkId = layer.coord.x / chunkSize * xCount + layer.coord.y / chunkSize;
            
            // The first tile of a chunk borrows a list from ReusableData; it is handed back at the
            // end of Draw.
            if (!affectedLayersChunkDict.TryGetValue(chunkId, out var chunkLayers))
            {
                chunkLayers = ReusableData.GetRouteOverlayLayerInstanceList();
                affectedLayersChunkDict[chunkId] = chunkLayers;
            }
            // Copies the coordinate and four corner heights; tiles with a TRACK occupier get 0.2
            // added to their height before the 0.1 scale.
            var toAdd = new RouteOverlayLayerInstance()
            {
                coord = layer.coord,
                renderUpperHeightData = layer.renderUpperHeightData,
                yOffset = layer.HasOccupier(EntityInfo.Type.TRACK) ? 0.2f : 0f,
            };

            // The shape depends on how many entry and exit directions the tile has: none gives
            // BLANK, one of each gives a straight or turn, exactly one of either gives an end or
            // start. Other counts, such as two exits, set no status or rotation, so the instance
            // keeps its initializer values.
            if (entryCount == 0 && exitCount == 0)
            {
                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.BLANK;
            }
            else if (entryCount == 1 && exitCount == 1)
            {
                // With one entry and one exit the two vectors decide the shape; equal vectors mean
                // the route passes straight through.
                var entry = entryDirs[0];
                var exit = exitDirs[0];
                if (entry == exit)
                {
                    // Straights/Diag Ends

                    toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.STRAIGHT;
                    // Orthogonal vectors keep STRAIGHT; the four diagonal branches below switch
                    // the status to STRAIGHT_DIAG and pick their own rotation.
                    if (entry.x == 1 && entry.y == 0)
                    {
                        //item is travelling left to right
                        toAdd.neighbourRotation = FloorDirection.WEST;
                    }
                    else if (entry.x == -1 && entry.y == 0)
                    {
                        //item is travelling right to left
                        toAdd.neighbourRotation = FloorDirection.EAST;
                    }
                    else if (entry.x == 0 && entry.y == -1)
                    {
                        //item is travelling bottom to up
                        toAdd.neighbourRotation = FloorDirection.NORTH;
                    }
                    else if (entry.x == 0 && entry.y == 1)
                    {
                        //item is travelling up to bottom
                        toAdd.neighbourRotation = FloorDirection.SOUTH;
                    }
                    else if (entry.x == 1 && entry.y == 1)
                    {
                        toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.STRAIGHT_DIAG;
                        //item is travelling top right to bottom left
                        toAdd.neighbourRotation = FloorDirection.SOUTH;
                    }
                    else if (entry.x == -1 && entry.y == 1)
                    {
                        toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.STRAIGHT_DIAG;
                        //item is travelling top left to bottom right
                        toAdd.neighbourRotation = FloorDirection.EAST;
                    }
                    else if (entry.x == 1 && entry.y == -1)
                    {
                        toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.STRAIGHT_DIAG;
                        //item is travelling down right to up left
                        toAdd.neighbourRotation = FloorDirection.WEST;

                    }
                    else if (entry.x == -1 && entry.y == -1)
                    {
                        toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.STRAIGHT_DIAG;
                        //item is travelling down left to up right
                        toAdd.neighbourRotation = FloorDirection.NORTH;

                    }

                }
                else
                {
                    // Turns
                    //find angle between points
                    int angle = FloorIntVector2.GetAngleBetweenDirections(exit, entry);
                    // Only 45 and 90 degree turns are classified; any other angle leaves status
                    // and rotation unset. At 45 degrees a straight entry with a diagonal exit
                    // becomes TURN_STRAIGHT_DIAG and takes its rotation from the entry, while a
                    // diagonal entry with a straight exit becomes TURN_DIAG_STRAIGHT and takes its
                    // rotation from the exit, both by the same vector-to-direction mapping as the
                    // straights.
                    if (angle == 45)
                    {
                        if (entry.x == 1 && entry.y == 0)
                        {
                            //item is travelling left to right
                            if (exit.x == 1 && exit.y == 1)
                            {
                                // Example: entry (1,0) with exit (1,1) is a LEFT turn rotated
                                // WEST; with exit (1,-1) it is a RIGHT turn, so the sign of the
                                // exit's y picks the side.
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_LEFT;
                                toAdd.neighbourRotation = FloorDirection.WEST;
                            }
                            else if (exit.x == 1 && exit.y == -1)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_RIGHT;
                                toAdd.neighbourRotation = FloorDirection.WEST;
                            }
                        }
                        else if (entry.x == -1 && entry.y == 0)
                        {
                            //item is travelling right to left
                            if (exit.x == -1 && exit.y == 1)
                            {
                                // Entering along (-1,0) mirrors the case above: exit y of +1 is
                                // now RIGHT and -1 is LEFT.
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_RIGHT;
                                toAdd.neighbourRotation = FloorDirection.EAST;
                            }
                            else if (exit.x == -1 && exit.y == -1)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_LEFT;
                                toAdd.neighbourRotation = FloorDirection.EAST;
                            }
                        }
                        else if (entry.x == 0 && entry.y == -1)
                        {
                            //item is travelling bottom to up
                            if (exit.x == 1 && exit.y == -1)
                            {
                                // Vertical entries follow the same scheme, rotated NORTH for
                                // (0,-1) and SOUTH for (0,1), with the sign of the exit's x
                                // picking LEFT or RIGHT.
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_LEFT;
                                toAdd.neighbourRotation = FloorDirection.NORTH;
                            }
                            else if (exit.x == -1 && exit.y == -1)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_RIGHT;
                                toAdd.neighbourRotation = FloorDirection.NORTH;
                            }
                        }
                        else if (entry.x == 0 && entry.y == 1)
                        {
                            //item is travelling up to bottom
                            if (exit.x == 1 && exit.y == 1)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_RIGHT;
                                toAdd.neighbourRotation = FloorDirection.SOUTH;
                            }
                            else if (exit.x == -1 && exit.y == 1)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_LEFT;
                                toAdd.neighbourRotation = FloorDirection.SOUTH;
                            }
                        }
                        else if (entry.x == 1 && entry.y == -1)
                        {
                            //item is travelling down right to up left
                            if (exit.x == 0 && exit.y == -1)
                            {
                                // Diagonal entry (1,-1): exit (0,-1) gives NORTH, as a straight
                                // (0,-1) would, and exit (1,0) gives WEST, so the exit vector sets
                                // the rotation here.
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_RIGHT;
                                toAdd.neighbourRotation = FloorDirection.NORTH;
                            }
                            else if (exit.x == 1 && exit.y == 0)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_LEFT;
                                toAdd.neighbourRotation = FloorDirection.WEST;
                            }

                        }
                        else if (entry.x == -1 && entry.y == 1)
                        {
                            //item is travelling top left to bottom right
                            if (exit.x == -1 && exit.y == 0)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_LEFT;
                                toAdd.neighbourRotation = FloorDirection.EAST;
                            }
                            else if (exit.x == 0 && exit.y == 1)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_RIGHT;
                                toAdd.neighbourRotation = FloorDirection.SOUTH;
                            }

                        }
                        else if (entry.x == -1 && entry.y == -1)
                        {
                            //item is travelling down left to up right
                            if (exit.x == -1 && exit.y == 0)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_RIGHT;
                                toAdd.neighbourRotation = FloorDirection.EAST;
                            }
                            else if (exit.x == 0 && exit.y == -1)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_LEFT;
                                toAdd.neighbourRotation = FloorDirection.NORTH;
                            }
                        }
                        else if (entry.x == 1 && entry.y == 1)
                        {
                            //item is travelling top right to bottom left
                            if (exit.x == 1 && exit.y == 0)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_RIGHT;
                                toAdd.neighbourRotation = FloorDirection.WEST;
                            }
                            else if (exit.x == 0 && exit.y == 1)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_LEFT;
                                toAdd.neighbourRotation = FloorDirection.SOUTH;
                            }
                        }
                    }
                    else if (angle == 90)
                    {
                        // Right-angle turns are handled only for orthogonal entries; a diagonal
                        // entry at 90 degrees matches no branch. Rotation follows the entry as for
                        // a straight, and the exit picks LEFT or RIGHT: entry (1,0) with exit
                        // (0,1) gives TURN_STRAIGHT_STRAIGHT_90_LEFT rotated WEST.
                        if (entry.x == 1 && entry.y == 0)
                        {
                            //item is travelling left to right
                            if (exit.x == 0 && exit.y == 1)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_LEFT;
                                toAdd.neighbourRotation = FloorDirection.WEST;
                            }
                            else if (exit.x == 0 && exit.y == -1)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_RIGHT;
                                toAdd.neighbourRotation = FloorDirection.WEST;
                            }
                        }
                        else if (entry.x == -1 && entry.y == 0)
                        {
                            //item is travelling right to left
                            if (exit.x == 0 && exit.y == 1)
                            {
                                // Mirrored for entry (-1,0): exit (0,1) is RIGHT here and (0,-1)
                                // is LEFT.
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_RIGHT;
                                toAdd.neighbourRotation = FloorDirection.EAST;
                            }
                            else if (exit.x == 0 && exit.y == -1)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_LEFT;
                                toAdd.neighbourRotation = FloorDirection.EAST;
                            }
                        }
                        else if (entry.x == 0 && entry.y == 1)
                        {

                            //item is travelling up to bottom
                            if (exit.x == 1 && exit.y == 0)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_RIGHT;
                                toAdd.neighbourRotation = FloorDirection.SOUTH;
                            }
                            else if (exit.x == -1 && exit.y == 0)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_LEFT;
                                toAdd.neighbourRotation = FloorDirection.SOUTH;
                            }
                        }
                        else if (entry.x == 0 && entry.y == -1)
                        {
                            //item is travelling bottom to up
                            if (exit.x == 1 && exit.y == 0)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_LEFT;
                                toAdd.neighbourRotation = FloorDirection.NORTH;
                            }
                            else if (exit.x == -1 && exit.y == 0)
                            {
                                toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_RIGHT;
                                toAdd.neighbourRotation = FloorDirection.NORTH;
                            }
                        }
                    }

                }
            }
            else if (entryCount == 1 && exitCount == 0 || entryCount == 0 && exitCount == 1)
            {
                // Exactly one direction is present, so dir is whichever list holds it, and isEntry
                // tells a route end (entry only) from a route start (exit only).
                var dir = (entryCount > 0) ? entryDirs[0] : exitDirs[0];
                bool isEntry = entryCount > 0;
                
                // Set for the orthogonal cases; the diagonal branches below replace it with
                // END_DIAG or START_DIAG.
                toAdd.neighbourStatus = isEntry ? FloorTileLayer.NeighbourStatus.END : FloorTileLayer.NeighbourStatus.START;
                if (dir.x == 1 && dir.y == 0)
                {
                    // Example: dir (1,0) gives EAST as an END but WEST as a START, the latter
                    // matching a straight with the same vector.
                    toAdd.neighbourRotation = isEntry ? FloorDirection.EAST : FloorDirection.WEST;
                }
                else if (dir.x == -1 && dir.y == 0)
                {
                    toAdd.neighbourRotation = isEntry ? FloorDirection.WEST : FloorDirection.EAST;
                }
                else if (dir.x == 0 && dir.y == -1)
                {
                    toAdd.neighbourRotation = isEntry ? FloorDirection.NORTH: FloorDirection.SOUTH;
                }
                else if (dir.x == 0 && dir.y == 1)
                {
                    toAdd.neighbourRotation = isEntry ? FloorDirection.SOUTH: FloorDirection.NORTH;
                }
                else if (dir.x == 1 && dir.y == 1)
                {
                    // Diagonal ends reuse the STRAIGHT_DIAG mapping for END_DIAG, (1,1) to SOUTH,
                    // and the opposite direction, NORTH, for START_DIAG.
                    if (isEntry)
                    {
                        toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.END_DIAG;
                        //item is travelling top right to bottom left
                        toAdd.neighbourRotation = FloorDirection.SOUTH;
                    }
                    else
                    {
                        toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.START_DIAG;
                        toAdd.neighbourRotation = FloorDirection.NORTH;
                    }
                }
                else if (dir.x == -1 && dir.y == 1)
                {
                    if (isEntry)
                    {
                        toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.END_DIAG;
                        //item is travelling top left to bottom right
                        toAdd.neighbourRotation = FloorDirection.EAST;
                    }
                    else
                    {
                        toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.START_DIAG;
                        toAdd.neighbourRotation = FloorDirection.WEST;
                    }
                }
                else if (dir.x == 1 && dir.y == -1)
                {
                    if (isEntry)
                    {
                        toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.END_DIAG;
                        //item is travelling down right to up left
                        toAdd.neighbourRotation = FloorDirection.WEST;
                    }
                    else
                    {
                        toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.START_DIAG;
                        toAdd.neighbourRotation = FloorDirection.EAST;
                    }

                }
                else if (dir.x == -1 && dir.y == -1)
                {
                    if (isEntry)
                    {
                        toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.END_DIAG;
                        //item is travelling down left to up right
                        toAdd.neighbourRotation = FloorDirection.NORTH;
                    }
                    else
                    {
                        toAdd.neighbourStatus = FloorTileLayer.NeighbourStatus.START_DIAG;
                        toAdd.neighbourRotation = FloorDirection.SOUTH;
                    }

                }
            }

            // Each classified tile becomes one quad in its chunk, and list order sets the vertex
            // order in that chunk's mesh.
            chunkLayers.Add(toAdd);
        }

        // main loop
        Color32 col = Color.white;
        // Types without a case (BUILDING_FLAGS, ROAD_BUSINESS and the boat types) keep white.
        switch (type)
        {
            case Type.ITEM_ROUTE_SO_FAR:
            {
                col = ResourceSingleton<GameColours>.Instance.ROUTE_OVERLAY_ITEM_ROUTE_SO_FAR;
                break;
            }
            case Type.ITEM_ROUTE_TO_GO:
            {
                col = ResourceSingleton<GameColours>.Instance.ROUTE_OVERLAY_ITEM_ROUTE_TO_GO;
                break;
            }
            case Type.ITEM_ROUTE_ALL_GOOD:
            {
                col = ResourceSingleton<GameColours>.Instance.ROUTE_OVERLAY_ITEM_ROUTE_ALL_GOOD;
                break;
            }
            case Type.ITEM_ROUTE_ALL_WARNING:
            {
                col = ResourceSingleton<GameColours>.Instance.ROUTE_OVERLAY_ITEM_ROUTE_ALL_WARNING;
                break;
            }
            case Type.ITEM_ROUTE_ALL_ALERT:
            {
                col = ResourceSingleton<GameColours>.Instance.ROUTE_OVERLAY_ITEM_ROUTE_ALL_ALERT;
                break;
            }
            // Both harbour directions share one colour, and SetBaseUVs treats them alike, so they
            // draw identically.
            case Type.HARBOUR_ROUTES_IN:
            case Type.HARBOUR_ROUTES_OUT:
            {
                col = ResourceSingleton<GameColours>.Instance.ROUTE_OVERLAY_HARBOUR_ROUTES;
                break;
            }
            case Type.BUILDING_ITEMS_IN:
            {
                col = ResourceSingleton<GameColours>.Instance.ROUTE_OVERLAY_BUILDING_ITEMS_IN;
                break;
            }
            case Type.BUILDING_ITEMS_OUT:
            {
                col = ResourceSingleton<GameColours>.Instance.ROUTE_OVERLAY_BUILDING_ITEMS_OUT;
                break;
            }
        }

        // The alpha replaces the palette colour's alpha: factor 1 gives 255, and the 0.3 floor
        // gives 76.
        col.a = (byte)(factor * 255);
        
        // Visits each chunk that got at least one tile and replaces that chunk's mesh data with
        // the new quads.
        foreach (var kv in affectedLayersChunkDict)
        {
            var id = kv.Key;
            var overlaysToDraw = kv.Value;
            
            // Creates the chunk object the first time this renderer draws into that chunk.
            var mesh = GetMesh(id);
            int index = 0;
            // The scratch lists are shared ReusableData buffers, cleared per chunk; the mesh Set
            // calls copy their contents, so the next chunk can reuse them.
            var meshVertices = ReusableData.tempVertices;
            meshVertices.Clear();
            var meshColours = ReusableData.tempColors;
            meshColours.Clear();
            var meshUVs = ReusableData.tempUVs;
            meshUVs.Clear();
            var tempTriangles = ReusableData.tempTriangleList1;
            tempTriangles.Clear();

            foreach (var routeOverlayLayerInstance in overlaysToDraw)
            {
                var layerInstance = routeOverlayLayerInstance;
                // Vertex height is (corner height + 0.01 + track lift) * 0.1: corner height 5 off
                // a track gives (5 + 0.01) * 0.1 = 0.501.
                float baseOffset = Y_OFFSET + layerInstance.yOffset;
                // Corners go top-left (x, y+1), top-right, bottom-left (x, y), bottom-right,
                // matching renderUpperHeightData indices 0 to 3 and the UV order SetBaseUVs
                // writes.
                meshVertices.Add(
                    new Vector3(layerInstance.coord.x, (layerInstance.renderUpperHeightData[0] + baseOffset) * .1f,
                        1 + layerInstance.coord.y));
                meshVertices.Add(
                    new Vector3(1 + layerInstance.coord.x, (layerInstance.renderUpperHeightData[1] + baseOffset) * .1f,
                        1 + layerInstance.coord.y));
                meshVertices.Add(new Vector3(layerInstance.coord.x,
                    (layerInstance.renderUpperHeightData[2] + baseOffset) * .1f, layerInstance.coord.y));
                meshVertices.Add(new Vector3(1 + layerInstance.coord.x,
                    (layerInstance.renderUpperHeightData[3] + baseOffset) * .1f, layerInstance.coord.y));
                // One colour per vertex keeps the colour list as long as the vertex list.
                meshColours.Add(col);
                meshColours.Add(col);
                meshColours.Add(col);
                meshColours.Add(col);
                // Appends this quad's four UVs in the same corner order as the vertices.
                SetBaseUVs(layerInstance.neighbourStatus, layerInstance.neighbourRotation, meshUVs);

                // Two triangles, (0,1,2) and (2,1,3), over the quad's four vertices, offset by
                // index; the second tile uses 4 to 7.
                tempTriangles.Add(index);
                tempTriangles.Add(index + 1);
                tempTriangles.Add(index + 2);
                tempTriangles.Add(index + 2);
                tempTriangles.Add(index + 1);
                tempTriangles.Add(index + 3);

                index += 4;
            }
            
            mesh.SetVertices(meshVertices); //make sure to set the vertices of the mesh first
            mesh.SetUVs(0, meshUVs);
            mesh.SetTriangles(tempTriangles, 0); //we need to make sure to set the triangles of the mesh, after we set the vertices
            mesh.SetColors(meshColours);
        }
        hasDrawn = true;
        // Hands the tile lists back to ReusableData and empties the map, so no tile lists are kept
        // once Draw returns.
        foreach (var kv in affectedLayersChunkDict)
        {
            ReusableData.Release(kv.Value);
        }
        affectedLayersChunkDict.Clear();
    }

    /// <summary>
    /// Appends four UVs for one quad: picks an overlay id from the status, looks up its atlas rect,
    /// and lays a 128-pixel cell from that rect's origin onto the corners in an order set by the
    /// rotation.
    /// </summary>
    public void SetBaseUVs(FloorTileLayer.NeighbourStatus neighbourStatus,
        FloorDirection
            neighbourRotation, List<Vector2> uv)
    {
        // UV size of a 128-pixel cell: with a 4096-pixel atlas this is 128 / 4096 = 0.03125.
        var uvSizeX = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasWidth;
        var uvSizeY = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasHeight;
        // Only rotation values 0 to 3 have a branch below.
        int rot = (int)neighbourRotation;

        // Only overlayId of this instance is read later; its colour is not used in this method.
        TerrainOverlayInstance overlayInstance = new TerrainOverlayInstance()
        {
            col = Color.white
        };
        // Harbour types select the RouteNonDir variants, which share one image for start and end.
        bool harbourRoutes = type == Type.HARBOUR_ROUTES_IN || type == Type.HARBOUR_ROUTES_OUT;

        switch (neighbourStatus)
        {
            case FloorTileLayer.NeighbourStatus.STRAIGHT:
            {
                overlayInstance.overlayId = harbourRoutes ? TerrainOverlayId.RouteNonDirStraight : TerrainOverlayId.RouteStraight;
                break;
            }
            case FloorTileLayer.NeighbourStatus.START:
            {
                overlayInstance.overlayId = harbourRoutes ? TerrainOverlayId.RouteNonDirStartEnd : TerrainOverlayId.RouteStart;
                break;
            }
            case FloorTileLayer.NeighbourStatus.END:
            {
                overlayInstance.overlayId = harbourRoutes ? TerrainOverlayId.RouteNonDirStartEnd : TerrainOverlayId.RouteEnd;
                break;
            }
            case FloorTileLayer.NeighbourStatus.END_DIAG:
            {
                overlayInstance.overlayId = harbourRoutes ? TerrainOverlayId.RouteNonDirStartEndDiag : TerrainOverlayId.RouteEndDiag;
                break;
            }
            case FloorTileLayer.NeighbourStatus.START_DIAG:
            {
                overlayInstance.overlayId = harbourRoutes ? TerrainOverlayId.RouteNonDirStartEndDiag : TerrainOverlayId.RouteStartDiag;
                break;
            }
            case FloorTileLayer.NeighbourStatus.STRAIGHT_DIAG:
            {
                overlayInstance.overlayId = harbourRoutes ? TerrainOverlayId.RouteNonDirDiag : TerrainOverlayId.RouteDiag;
                break;
            }
            case FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_RIGHT:
            {
                overlayInstance.overlayId = harbourRoutes ? TerrainOverlayId.RouteNonDirTurnStraight45DiagRight : TerrainOverlayId.RouteTurnStraight45DiagRight;
                break;
            }
            case FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_DIAG_45_LEFT:
            {
                overlayInstance.overlayId = harbourRoutes ? TerrainOverlayId.RouteNonDirTurnStraight45DiagLeft : TerrainOverlayId.RouteTurnStraight45DiagLeft;
                break;
            }
            case FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_LEFT:
            {
                overlayInstance.overlayId = harbourRoutes ? TerrainOverlayId.RouteNonDirTurnDiagStraight45Left : TerrainOverlayId.RouteTurnDiagStraight45Left;
                break;
            }
            case FloorTileLayer.NeighbourStatus.TURN_DIAG_STRAIGHT_45_RIGHT:
            {
                overlayInstance.overlayId = harbourRoutes ? TerrainOverlayId.RouteNonDirTurnDiagStraight45Right : TerrainOverlayId.RouteTurnDiagStraight45Right;
                break;
            }
            case FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_RIGHT:
            {
                overlayInstance.overlayId = harbourRoutes ? TerrainOverlayId.RouteNonDirTurnStraightStraight90Right : TerrainOverlayId.RouteTurnStraightStraight90Right;
                break;
            }
            case FloorTileLayer.NeighbourStatus.TURN_STRAIGHT_STRAIGHT_90_LEFT:
            {
                overlayInstance.overlayId = harbourRoutes ? TerrainOverlayId.RouteNonDirTurnStraightStraight90Left : TerrainOverlayId.RouteTurnStraightStraight90Left;
                break;
            }
            // CORNER_DIAG uses one overlay regardless of type.
            case FloorTileLayer.NeighbourStatus.CORNER_DIAG:
            {
                overlayInstance.overlayId = TerrainOverlayId.RouteCornerDiag;
                break;
            }
            // BLANK leaves overlayId at its default, so the empty-cell rect is used below.
            case FloorTileLayer.NeighbourStatus.BLANK:
            {
                break;
            }
        }
        // Fallback source: the empty-cell rect, used for BLANK, for statuses without a case and
        // for ids missing from the lookup.
        var baseRect = ResourceSingleton<GlobalAssetManager>.Instance.emptyCoordRect;
        float uvSourceX = baseRect.x;
        float uvSourceY = baseRect.y;

        if (overlayInstance.overlayId != default)
        {
            if (ResourceSingleton<GlobalAssetManager>.Instance.terrainOverlayFloorCoordDict.TryGetValue(
                    overlayInstance.overlayId, out var terrainOverlayCoord))
            {
                uvSourceX = terrainOverlayCoord.rect.x;
                uvSourceY = terrainOverlayCoord.rect.y;
                // Padded cells shift the origin by 8 pixels on each axis, divided by a fixed 4096:
                // 8 / 4096 ≈ 0.00195.
                if (terrainOverlayCoord.isPadded)
                {
                    float padding = 8;
                    uvSourceX += padding / 4096;
                    uvSourceY += padding / 4096;
                }
            }
        }

        // Cell corners in UV space with y growing upward, so the top corners add uvSizeY.
        Vector2 topLeftTextureDims = new Vector2(uvSourceX, uvSourceY + uvSizeY);
        Vector2 topRightTextureDims = new Vector2(uvSourceX + uvSizeX, uvSourceY + uvSizeY);
        Vector2 bottomLeftTextureDims = new Vector2(uvSourceX, uvSourceY);
        Vector2 bottomRightTextureDims = new Vector2(uvSourceX + uvSizeX, uvSourceY);

        //these numbers must be in order [TopLeft, TopRight, BottomLeft, BottomRight]
        if (rot == 0)
        {
            // Rotation 0 maps each texture corner to the matching vertex.
            uv.Add(topLeftTextureDims);
            uv.Add(topRightTextureDims);
            uv.Add(bottomLeftTextureDims);
            uv.Add(bottomRightTextureDims);
        }
        else if (rot == 3)
        {
            // Rotation 3: the top-left vertex gets the texture's top-right, top-right gets
            // bottom-right, and so on round the quad, a quarter turn.
            uv.Add(topRightTextureDims);
            uv.Add(bottomRightTextureDims);
            uv.Add(topLeftTextureDims);
            uv.Add(bottomLeftTextureDims);
        }
        else if (rot == 1)
        {
            // Rotation 1: the top-left vertex gets bottom-left, a quarter turn opposite to
            // rotation 3.
            uv.Add(bottomLeftTextureDims);
            uv.Add(topLeftTextureDims);
            uv.Add(bottomRightTextureDims);
            uv.Add(topRightTextureDims);
        }
        else if (rot == 2)
        {
            // Rotation 2 swaps each corner with its diagonal opposite, a half turn.
            uv.Add(bottomRightTextureDims);
            uv.Add(bottomLeftTextureDims);
            uv.Add(topRightTextureDims);
            uv.Add(topLeftTextureDims);
        }
    }

}
