/*
 * Builds the per-quad mesh data for one floor tile layer: four UVs in each of several channels
 * (fog-of-war edge cells, terrain blend cells, owner border highlights, owner colour, and a detail
 * overlay) plus four vertex colours that pack terrain indices and opacity. RefreshFloor picks the
 * overlay's atlas position, rotation, flip and texture slot and stores them in private fields, so
 * it has to run before PopOverlayUVs reads them. UpdateOpacity compares the tile's fog of war and
 * owner with cached previous values, sets the floor and entity opacity types, and pushes
 * fog-of-war events to every occupier. PopColour and GetColour then turn those opacity types into
 * alpha. Each Pop method has a List overload that fills a shared ReusableData scratch array and
 * then appends or overwrites four entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

// Render representation of a floor tile layer.
public class FloorTileLayerRender
{
    public const float HEIGHT_SCALE = 0.1f;
    public const float ITEM_HEIGHT = 3f;

    public const float FRINGE_ANGLE_Y = 0.1f;
    public const float FRINGE_ANGLE_Z = 0.05f;
    public const float FRINGE_ANGLE_BOTTOM_Z = 0.02f;

    /// <summary>
    /// Shared by all instances. PopColour and GetColour look up both terrain types of a layer here
    /// and write the results into the red and green bytes of the vertex colour. A terrain with no
    /// entry gives index 0, and the cast to byte keeps only the low eight bits of any larger index.
    /// </summary>
    public static Dictionary<TerrainId, int> terrainTypeColourIdDict = new Dictionary<TerrainId, int>(FloorTileLayerTerrainTypeComparer.instance);
    /// <summary>
    /// Maps a player colour id to a cell of the owner colour atlas read by PopOwnerColourUVs. An
    /// owner whose colour id is missing here is treated like an unowned tile and gets the cell at
    /// the UV origin.
    /// </summary>
    public static Dictionary<PlayerColourId, int> playerColourIdDict = new Dictionary<PlayerColourId, int>(PlayerColourIdComparer.instance);

    /// <summary>
    /// Ordered from least to most visible. GetFloorOpacityValue and GetEntityOpacityValue turn each
    /// value into an alpha, and UpdateOpacity also sends the entity value as the integer argument
    /// of EntityFogOfWarUpdated events.
    /// </summary>
    public enum OpacityType
    {
        HIDDEN,
        OUTSIDE_TERRITORY,
        PROPOSED_TERRITORY,
        INSIDE_TERRITORY
    }

    /// <summary>
    /// Each member, NONE included, occupies its own bit, so NONE equals 1 rather than 0 and several
    /// kinds of refresh can be combined with a bitwise OR in one value.
    /// </summary>
    [Flags]
    public enum RefreshTypes : int
    {
        NONE                = 1 << 0,
        CLEAR               = 1 << 1,
        FLOOR               = 1 << 2,
        TERRAIN             = 1 << 3,
        FOG_OF_WAR          = 1 << 4,
        OWNER               = 1 << 5
    }

    /// <summary>
    /// The layer whose tile, terrain, owner and occupiers every method here reads; it is assigned
    /// once, in the constructor.
    /// </summary>
    public FloorTileLayer tileLayer { get; private set; }

    /// <summary>
    /// Filled only through RegisterFloorChunk, which appends without checking for duplicates.
    /// </summary>
    public readonly List<FloorChunkRender> floorChunkRenders = new List<FloorChunkRender>(); // One floor tile layer could be split into multiple floor chunk parts

    /// <summary>
    /// These four water indices start at -1, and no method in this class reads or writes them.
    /// </summary>
    public int waterVertIndex = -1;
    public int waterTriIndex = -1;
    public int waterMarshVertIndex = -1;
    public int waterMarshTriIndex = -1;
    
    /// <summary>
    /// Set by RefreshFloor to 0 for bare terrain detail, 1 for an occupier footprint, and 2 for a
    /// land route, highlight or flag. PopOverlayUVs switches land and tunnel layers to
    /// PopLandRouteUVs only when the value is 2.
    /// </summary>
    private int textureArrayIndex;

    /// <summary>
    /// While this is anything other than _None, PopOwnerHighlightUVs returns the overlay cell from
    /// GetHighlightUVs instead of the owner border. SetOverlay and ClearOverlay change it.
    /// </summary>
    private TerrainOverlayTypeId overlayId;

    public RefreshTypes refreshTypes = RefreshTypes.NONE;

    /// <summary>
    /// Snapshot of the fog of war and owner from the last UpdateOpacity call that did work.
    /// UpdateOpacity returns early while both still match, so the starting values HIDDEN and null
    /// make the first call on a visible or owned tile run in full.
    /// </summary>
    public FloorTile.FogOfWar prevFogOfWar = FloorTile.FogOfWar.HIDDEN;
    public Player prevOwner = null;

    /// <summary>
    /// Written by UpdateOpacity, and also set to OUTSIDE_TERRITORY by PopBaseUVs whenever the tile
    /// is hidden. PopColour uses the floor value for alpha when isFloorEntity is true, and
    /// entityOpacityType otherwise.
    /// </summary>
    public OpacityType floorOpacityType = OpacityType.HIDDEN;
    public OpacityType entityOpacityType = OpacityType.HIDDEN;

    // Variations
    private bool tileIsFlipped; // Flags if the uv coord is flipped or not
    /// <summary>
    /// Quarter turns from 0 to 3, chosen by RefreshFloor and consumed by the rotation switch in
    /// PopOverlayUVs. Any other value matches no case there, and the four UV slots are left as they
    /// were.
    /// </summary>
    private int tileRotation; // Multiples of 90 degrees from the uv coord
    /// <summary>
    /// Bottom-left UV of the detail cell chosen by RefreshFloor. Every branch of RefreshFloor first
    /// resets these to the empty atlas rect, so a layer with nothing to show samples that empty
    /// cell.
    /// </summary>
    private float coordX;
    private float coordY;

    /// <summary>
    /// Last pathId seen by PopLandRouteUVs outside drawing mode. It starts at -1, which matches
    /// none of the pathIds in that switch (0 to 30), so the first non-drawing call on a visible
    /// tile counts as a change.
    /// </summary>
    private int curPathId = -1;

    /// <summary>
    /// Only stores the layer and bumps a creation counter. The UV variation fields keep their
    /// defaults (origin coordinates, rotation 0, not flipped, texture slot 0) until RefreshFloor
    /// runs.
    /// </summary>
    public FloorTileLayerRender(FloorTileLayer floorTileLayer)
    {
        tileLayer = floorTileLayer;

        Game.debugFTLRenderCreation++;
    }
    /// <summary>
    /// A .NET finalizer, run by the garbage collector on its own thread at no fixed time after the
    /// object becomes unreachable; it only bumps the removal counter.
    /// </summary>
    ~FloorTileLayerRender()
    {
        Game.debugFTLRenderRemoved++;
    }

    /// <summary>
    /// The same chunk registered twice appears twice in floorChunkRenders.
    /// </summary>
    public void RegisterFloorChunk(FloorChunkRender floorChunkRender)
    {
        floorChunkRenders.Add(floorChunkRender);
    }

    #region UV

    /// <summary>
    /// Fills the shared ReusableData.tempPopUVs through the array overload at offset 0, then copies
    /// the four Vector2 structs into the caller's list. Because the scratch array is shared, its
    /// values must be copied out before another Pop call reuses it.
    /// </summary>
    public void PopBaseUVs(ref List<Vector2> uvList, int index = -1)
    {
        Vector2[] uvs = ReusableData.tempPopUVs;
        PopBaseUVs(ref uvs);
        // An index of -1 appends four new UVs. Any other index overwrites four existing entries,
        // so the list must already hold at least index + 4 items or the List indexer throws
        // ArgumentOutOfRangeException.
        if (index == -1)
        {
            uvList.Add(uvs[0]);
            uvList.Add(uvs[1]);
            uvList.Add(uvs[2]);
            uvList.Add(uvs[3]);
        }
        else
        {
            uvList[index] = uvs[0];
            uvList[index + 1] = uvs[1];
            uvList[index + 2] = uvs[2];
            uvList[index + 3] = uvs[3];
        }
    }

    /// <summary>
    /// Chooses one cell of a 16-by-16 grid from a cell index (coordIndex) and a base row
    /// (coordRow). The index selects a neighbour-edge pattern for fog-of-war borders, and the
    /// quad's four corners are written at uv[index] onward.
    /// </summary>
    public void PopBaseUVs(ref Vector2[] uv, int index = 0)
    {
        int coordIndex = 0;
        int coordRow = 8;

        // Read before the mode check but only used outside the map editor.
        FloorTile.FogOfWar fogOfWar = tileLayer.parentTile.GetFogOfWar(Player.me);

        // The map editor always uses the cell at column 1, row 14, whatever the fog of war is.
        if (Game.instance.mode == Game.Mode.MAP_EDITOR)
        { 
            coordIndex = 1;
            coordRow = 14;
        }
        else
        {
            // Handle the different terrain types for their surface uv details
            int[] neighboursFogOfWars = ReusableData.tempDirArr1;
            // The four neighbour states are written into the shared scratch array tempDirArr1 as
            // integers, which is why each test casts the FogOfWar value to int. The values are
            // read right away, before anything else can overwrite the scratch array.
            tileLayer.parentTile.GetNeighbourFogOfWars(ref neighboursFogOfWars);

            if (fogOfWar == FloorTile.FogOfWar.HIDDEN)
            {
                // A side effect of building UVs: a hidden tile's floor opacity type becomes
                // OUTSIDE_TERRITORY here, independent of UpdateOpacity.
                floorOpacityType = OpacityType.OUTSIDE_TERRITORY;
                // Hidden
                coordRow = 12;
                // A hidden tile picks a cell only when at least two neighbours are VISIBLE. For
                // visible neighbour sets {0,1,2} the index is 10 (whatever neighbour 3 is),
                // {0,1,3} 14, {0,1} 9, {0,2,3} 11, {0,2} 12, {0,3} 6, {1,2,3} 13, {1,2} 7, {1,3}
                // 15 and {2,3} 8. A single visible neighbour, or none, leaves index 0. Any state
                // other than VISIBLE counts as not visible.
                if (neighboursFogOfWars[0] == (int)FloorTile.FogOfWar.VISIBLE)
                {
                    if (neighboursFogOfWars[1] == (int)FloorTile.FogOfWar.VISIBLE)
                    {
                        if (neighboursFogOfWars[2] == (int)FloorTile.FogOfWar.VISIBLE)
                        {
                            coordIndex = 10;
                        }
                        else if (neighboursFogOfWars[3] == (int)FloorTile.FogOfWar.VISIBLE)
                        {
                            coordIndex = 14;
                        }
                        else
                        {
                            coordIndex = 9;
                        }
                    }
                    else if (neighboursFogOfWars[2] == (int)FloorTile.FogOfWar.VISIBLE)
                    {
                        if (neighboursFogOfWars[3] == (int)FloorTile.FogOfWar.VISIBLE)
                        {
                            coordIndex = 11;
                        }
                        else
                        {
                            coordIndex = 12;
                        }
                    }
                    else
                    {
                        if (neighboursFogOfWars[3] == (int)FloorTile.FogOfWar.VISIBLE)
                        {
                            coordIndex = 6;
                        }
                    }
                }
                else
                {
                    if (neighboursFogOfWars[1] == (int)FloorTile.FogOfWar.VISIBLE)
                    {
                        if (neighboursFogOfWars[2] == (int)FloorTile.FogOfWar.VISIBLE)
                        {
                            if (neighboursFogOfWars[3] == (int)FloorTile.FogOfWar.VISIBLE)
                            {
                                coordIndex = 13;
                            }
                            else
                            {
                                coordIndex = 7;
                            }
                        }
                        else
                        {
                            if (neighboursFogOfWars[3] == (int)FloorTile.FogOfWar.VISIBLE)
                            {
                                coordIndex = 15;
                            }
                        }
                    }
                    else
                    {
                        if (neighboursFogOfWars[2] == (int)FloorTile.FogOfWar.VISIBLE)
                        {
                            if (neighboursFogOfWars[3] == (int)FloorTile.FogOfWar.VISIBLE)
                            {
                                coordIndex = 8;
                            }
                        }
                    }
                }
            }
            else
            {
                // Normal
                coordIndex = 1;
                // A visible tile uses the same index for the same set of neighbours, but tests for
                // HIDDEN, and it also gives single neighbours a cell: {0} 5, {1} 3, {2} 4, {3} 2.
                // With no hidden neighbour the index stays at 1. For example, hidden neighbours 1
                // and 3 take the path through the n0 else-branch and give 15.
                if (neighboursFogOfWars[0] == (int)FloorTile.FogOfWar.HIDDEN)
                {
                    if (neighboursFogOfWars[1] == (int)FloorTile.FogOfWar.HIDDEN)
                    {
                        if (neighboursFogOfWars[2] == (int)FloorTile.FogOfWar.HIDDEN)
                        {
                            coordIndex = 10;
                        }
                        else
                        {
                            if (neighboursFogOfWars[3] == (int)FloorTile.FogOfWar.HIDDEN)
                            {
                                coordIndex = 14;
                            }
                            else
                            {
                                coordIndex = 9;
                            }
                        }
                    }
                    else
                    {
                        if (neighboursFogOfWars[2] == (int)FloorTile.FogOfWar.HIDDEN)
                        {
                            if (neighboursFogOfWars[3] == (int)FloorTile.FogOfWar.HIDDEN)
                            {
                                coordIndex = 11;
                            }
                            else
                            {
                                coordIndex = 12;
                            }
                        }
                        else
                        {
                            if (neighboursFogOfWars[3] == (int)FloorTile.FogOfWar.HIDDEN)
                            {
                                coordIndex = 6;
                            }
                            else
                            {
                                coordIndex = 5;
                            }
                        }
                    }
                }
                else
                {
                    if (neighboursFogOfWars[1] == (int)FloorTile.FogOfWar.HIDDEN)
                    {
                        if (neighboursFogOfWars[2] == (int)FloorTile.FogOfWar.HIDDEN)
                        {
                            if (neighboursFogOfWars[3] == (int)FloorTile.FogOfWar.HIDDEN)
                            {
                                coordIndex = 13;
                            }
                            else
                            {
                                coordIndex = 7;
                            }
                        }
                        else
                        {
                            if (neighboursFogOfWars[3] == (int)FloorTile.FogOfWar.HIDDEN)
                            {
                                coordIndex = 15;
                            }
                            else
                            {
                                coordIndex = 3;
                            }
                        }
                    }
                    else
                    {
                        if (neighboursFogOfWars[2] == (int)FloorTile.FogOfWar.HIDDEN)
                        {
                            if (neighboursFogOfWars[3] == (int)FloorTile.FogOfWar.HIDDEN)
                            {
                                coordIndex = 8;
                            }
                            else
                            {
                                coordIndex = 4;
                            }
                        }
                        else
                        {
                            if (neighboursFogOfWars[3] == (int)FloorTile.FogOfWar.HIDDEN)
                            {
                                coordIndex = 2;
                            }
                        }
                    }
                }
                // Visible tiles share row 14 with the map editor, so a visible tile with no hidden
                // neighbour shows the same cell (index 1) that the map editor always uses.
                coordRow = 14;
            }
        }

        // The index is split into a column (index % 8) and an extra row (index / 8, integer
        // division) on top of coordRow, in steps of 1/16. Example: a hidden tile with index 10
        // lands at column 2, row 13, giving u = 0.125 and v = 0.8125, and the quad spans up to
        // 0.1875 and 0.875.
        float scale = 1f / 16f;
        float coordU = Mathf.Floor(coordIndex % 8) * scale;
        float coordV = (Mathf.Floor(coordIndex / 8) + coordRow) * scale;

        // Vertex order used by every Pop method when unrotated: top-left, top-right, bottom-left,
        // bottom-right, with v + scale as the top edge.
        uv[index + 0] = new Vector2(coordU, coordV + scale);
        uv[index + 1] = new Vector2(coordU + scale, coordV + scale);
        uv[index + 2] = new Vector2(coordU, coordV);
        uv[index + 3] = new Vector2(coordU + scale, coordV);
    }

    /// <summary>
    /// The same append-or-overwrite wrapper as the PopBaseUVs list overload, around the terrain-UV
    /// array overload; the index rules are the same.
    /// </summary>
    public void PopTerrainUVs(ref List<Vector2> uvList, int index = -1)
    {
        Vector2[] uv = ReusableData.tempPopUVs;
        PopTerrainUVs(ref uv);
        if (index == -1)
        {
            uvList.Add(uv[0]);
            uvList.Add(uv[1]);
            uvList.Add(uv[2]);
            uvList.Add(uv[3]);
        }
        else
        {
            uvList[index] = uv[0];
            uvList[index + 1] = uv[1];
            uvList[index + 2] = uv[2];
            uvList[index + 3] = uv[3];
        }
    }

    /// <summary>
    /// Picks a cell of a 32-by-32 blend grid: the column comes from the first terrain's segment id
    /// and the row from the second's. A layer with snow or mud in either category is shifted 16
    /// columns right.
    /// </summary>
    public void PopTerrainUVs(ref Vector2[] uv, int index = 0)
    {
        float uCoord = 0f;
        float vCoord = 0f;

        int tutorialRowCoord = 0;
        // Always need to track if snow, for visual feedback of the snow growing
        if (tileLayer.terrainCategory1 == TerrainCategory.Snow || tileLayer.terrainCategory2 == TerrainCategory.Snow ||
             tileLayer.terrainCategory1 == TerrainCategory.Mud || tileLayer.terrainCategory2 == TerrainCategory.Mud)
        {
            tutorialRowCoord = 1; // Draw the snow visual for guide
        }

        float scale = 1f / 32f;
        // Example: segment ids 3 and 5 on a snowy layer give u = (3 + 16) / 32 = 0.59375 and v = 5
        // / 32 = 0.15625.
        uCoord = (tileLayer.terrainType1SegmentId + tutorialRowCoord * 16) * scale;
        vCoord = (tileLayer.terrainType2SegmentId) * scale;

        // Have to do a 0.001 to prevent gap visual articfacts
        float cornerOffset = 0.001f;
        // Every corner is pulled 0.001 toward the cell centre, so the sampled area is 1/32 minus
        // 0.002 on each axis.
        Vector2 uv1 = new Vector2(uCoord + cornerOffset, vCoord + scale - cornerOffset);
        Vector2 uv2 = new Vector2(uCoord + scale - cornerOffset, vCoord + scale - cornerOffset);
        Vector2 uv3 = new Vector2(uCoord + cornerOffset, vCoord + cornerOffset);
        Vector2 uv4 = new Vector2(uCoord + scale - cornerOffset, vCoord + cornerOffset);

        uv[index] = uv1;
        uv[index + 1] = uv2;
        uv[index + 2] = uv3;
        uv[index + 3] = uv4;
    }

    /// <summary>
    /// The same append-or-overwrite wrapper around the owner-highlight array overload.
    /// </summary>
    public void PopOwnerHighlightUVs(ref List<Vector2> uvList, int index = -1)
    {
        Vector2[] uv = ReusableData.tempPopUVs;
        PopOwnerHighlightUVs(ref uv);
        if (index == -1)
        {
            uvList.Add(uv[0]);
            uvList.Add(uv[1]);
            uvList.Add(uv[2]);
            uvList.Add(uv[3]);
        }
        else
        {
            uvList[index] = uv[0];
            uvList[index + 1] = uv[1];
            uvList[index + 2] = uv[2];
            uvList[index + 3] = uv[3];
        }
    }

    /// <summary>
    /// Produces a border overlay on owned tiles by picking one of five edge shapes and a rotation
    /// from which neighbours and corners report 0 in the owner queries. An active overlayId
    /// replaces all of this with the highlight cell.
    /// </summary>
    public void PopOwnerHighlightUVs(ref Vector2[] uv, int index = 0)
    {
        // An active overlay takes priority over owner borders, so clearing it with ClearOverlay is
        // what brings the border back.
        if (overlayId != TerrainOverlayTypeId._None)
        {
            GetHighlightUVs(ref uv, index);
            return;
        }
        else
        {
            // Check neighbour
            byte playerOwnerId = Player.NO_ONE;
            // Unowned tiles keep Player.NO_ONE, so the whole neighbour test below is skipped and
            // coordIndex stays 0.
            if (tileLayer.parentTile.owner != null)
            {
                playerOwnerId = tileLayer.parentTile.owner.gameId;
            }

            int cornerRotationIndex = 0;
            int coordIndex = 0;
            if (playerOwnerId != Player.NO_ONE)
            {
                int[] neighboursFogOfWars = ReusableData.tempDirArr1;
                // The shared scratch array is reused here. Despite the variable's name, its
                // contents now come from GetNeighbourOwners, and each entry equal to 0 marks an
                // edge.
                tileLayer.GetNeighbourOwners(ref neighboursFogOfWars);
                // With one zero entry the shape is Side (index 1): {0} rotation 3, {1} 2, {2} 1,
                // {3} 0. Two adjacent zeros give CornerFull (2), two opposite zeros give Straight
                // (4), and three give End (3). When all four are 0, the {0,1,2} test is reached
                // first, so the result is End with rotation 2.
                if (neighboursFogOfWars[0] == 0)
                {
                    if (neighboursFogOfWars[1] == 0)
                    {
                        if (neighboursFogOfWars[2] == 0)
                        {
                            coordIndex = 3;
                            cornerRotationIndex = 2;
                        }
                        else
                        {
                            if (neighboursFogOfWars[3] == 0)
                            {
                                coordIndex = 3;
                                cornerRotationIndex = 3;
                            }
                            else
                            {
                                coordIndex = 2;
                                cornerRotationIndex = 2;
                            }
                        }
                    }
                    else
                    {
                        if (neighboursFogOfWars[2] == 0)
                        {
                            if (neighboursFogOfWars[3] == 0)
                            {
                                coordIndex = 3;
                                cornerRotationIndex = 0;
                            }
                            else
                            {
                                coordIndex = 4;
                                cornerRotationIndex = 1;
                            }
                        }
                        else
                        {
                            if (neighboursFogOfWars[3] == 0)
                            {
                                coordIndex = 2;
                                cornerRotationIndex = 3;
                            }
                            else
                            {
                                coordIndex = 1;
                                cornerRotationIndex = 3;
                            }
                        }
                    }
                }
                else
                {
                    if (neighboursFogOfWars[1] == 0)
                    {
                        if (neighboursFogOfWars[2] == 0)
                        {
                            if (neighboursFogOfWars[3] == 0)
                            {
                                coordIndex = 3;
                                cornerRotationIndex = 1;
                            }
                            else
                            {
                                coordIndex = 2;
                                cornerRotationIndex = 1;
                            }
                        }
                        else
                        {
                            if (neighboursFogOfWars[3] == 0)
                            {
                                coordIndex = 4;
                                cornerRotationIndex = 0;
                            }
                            else
                            {
                                coordIndex = 1;
                                cornerRotationIndex = 2;
                            }
                        }
                    }
                    else
                    {
                        if (neighboursFogOfWars[2] == 0)
                        {
                            if (neighboursFogOfWars[3] == 0)
                            {
                                coordIndex = 2;
                                cornerRotationIndex = 0;
                            }
                            else
                            {
                                coordIndex = 1;
                                cornerRotationIndex = 1;
                            }
                        }
                        else
                        {
                            if (neighboursFogOfWars[3] == 0)
                            {
                                coordIndex = 1;
                                cornerRotationIndex = 0;
                            }
                        }
                    }
                }


                // Only when no side is 0 are the four corners checked. The first zero corner in
                // order 0 to 3 gives CornerEmpty with rotation 3, 2, 0 or 1; if no corner is 0
                // either, the index stays 0.
                if (coordIndex == 0)
                {
                    // Corner condition
                    tileLayer.GetCornerOwners(ref neighboursFogOfWars);
                    if (neighboursFogOfWars[0] == 0)
                    {
                        coordIndex = 5;
                        cornerRotationIndex = 3;
                    }
                    else
                    {
                        if (neighboursFogOfWars[1] == 0)
                        {
                            coordIndex = 5;
                            cornerRotationIndex = 2;
                        }
                        else
                        {
                            if (neighboursFogOfWars[2] == 0)
                            {
                                coordIndex = 5;
                                cornerRotationIndex = 0;
                            }
                            else
                            {
                                if (neighboursFogOfWars[3] == 0)
                                {
                                    coordIndex = 5;
                                    cornerRotationIndex = 1;
                                }
                            }
                        }
                    }
                }
            }

            // Defaults to the empty atlas rect, used when the index is 0 or the overlay lookup
            // fails.
            Rect emptyCoordRect = ResourceSingleton<GlobalAssetManager>.Instance.emptyCoordRect;
            float coordU = emptyCoordRect.x;
            float coordV = emptyCoordRect.y;
            // Cells are 128 pixels square, so the UV size is 128 divided by the atlas size; for a
            // 2048-pixel atlas that is 0.0625.
            float scaleU = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasWidth;
            float scaleV = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasHeight;
            float paddedOffset = 8f;

            TerrainOverlayId terrainOverlay = TerrainOverlayId._None;
            // Index 0 leaves TerrainOverlayId._None, and the coordinates then stay at the empty
            // rect unless the dictionary holds an entry for _None.
            switch (coordIndex)
            {
                case 1: terrainOverlay = TerrainOverlayId.OwnerSide; break;
                case 2: terrainOverlay = TerrainOverlayId.OwnerCornerFull; break;
                case 3: terrainOverlay = TerrainOverlayId.OwnerEnd; break;
                case 4: terrainOverlay = TerrainOverlayId.OwnerStraight; break;
                case 5: terrainOverlay = TerrainOverlayId.OwnerCornerEmpty; break;
            }
            GlobalAssetManager.TerrainOverlayCoord terrainOverlayCoord;
            if (ResourceSingleton<GlobalAssetManager>.Instance.terrainOverlayFloorCoordDict.TryGetValue(terrainOverlay, out terrainOverlayCoord))
            {
                // Need to be careful especially for when the floorAlpha is involved
                coordU = terrainOverlayCoord.rect.x;
                coordV = terrainOverlayCoord.rect.y;
                // A padded atlas entry has an 8-pixel margin, so the origin is moved past it; for
                // a 2048-pixel atlas that adds 8 / 2048 ≈ 0.0039 to each axis.
                if (terrainOverlayCoord.isPadded)
                {
                    coordU += paddedOffset / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasWidth;
                    coordV += paddedOffset / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasHeight;
                }
            }

            Vector2 uv1 = new Vector2(coordU, coordV + scaleV);
            Vector2 uv2 = new Vector2(coordU + scaleU, coordV + scaleV);
            Vector2 uv3 = new Vector2(coordU, coordV);
            Vector2 uv4 = new Vector2(coordU + scaleU, coordV);
            // Reorders the same four corners instead of recomputing them. Case 2 gives each vertex
            // its diagonally opposite corner (a half turn), and cases 1 and 3 are quarter turns in
            // opposite directions. Only 0 to 3 are ever assigned above, so one case always runs.
            switch (cornerRotationIndex)
            {
                case 0: // South West
                    uv[index] = uv1;
                    uv[index + 1] = uv2;
                    uv[index + 2] = uv3;
                    uv[index + 3] = uv4;
                    break;
                case 3: // South East
                    uv[index] = uv2;
                    uv[index + 1] = uv4;
                    uv[index + 2] = uv1;
                    uv[index + 3] = uv3;
                    break;
                case 1: // North West
                    uv[index] = uv3;
                    uv[index + 1] = uv1;
                    uv[index + 2] = uv4;
                    uv[index + 3] = uv2;
                    break;
                case 2: // North East
                    uv[index] = uv4;
                    uv[index + 1] = uv3;
                    uv[index + 2] = uv2;
                    uv[index + 3] = uv1;
                    break;
            }
            return;
        }
    }

    /// <summary>
    /// The same append-or-overwrite wrapper around the owner-colour array overload.
    /// </summary>
    public void PopOwnerColourUVs(ref List<Vector2> uvList, int index = -1)
    {
        Vector2[] uv = ReusableData.tempPopUVs;
        PopOwnerColourUVs(ref uv);
        if (index == -1)
        {
            uvList.Add(uv[0]);
            uvList.Add(uv[1]);
            uvList.Add(uv[2]);
            uvList.Add(uv[3]);
        }
        else
        {
            uvList[index] = uv[0];
            uvList[index + 1] = uv[1];
            uvList[index + 2] = uv[2];
            uvList[index + 3] = uv[3];
        }
    }

    /// <summary>
    /// Maps the owner's colour index to a cell of a grid with 1/16 steps, and inset by 0.001 like
    /// the terrain UVs. An unowned tile, or an owner whose colour has no index, samples the cell at
    /// the origin.
    /// </summary>
    public void PopOwnerColourUVs(ref Vector2[] uv, int index = 0)
    {
        float scaleUV = 1 / 16f;
        float coordU = 0f;
        float coordV = 0f;

        int id;
        if (tileLayer.parentTile.owner != null && playerColourIdDict.TryGetValue(tileLayer.parentTile.owner.colourId, out id))
        {
            // The v row is the index divided by 16, floored. Example: index 5 gives u = 5 / 16 =
            // 0.3125 and v = 0.
            coordU = scaleUV * id % 16f;
            coordV = scaleUV * Mathf.Floor(id / 16f);
        }

        // Have to do a 0.001 to prevent gap visual articfacts
        float cornerOffset = 0.001f;
        Vector2 uv1 = new Vector2(coordU + cornerOffset, coordV + scaleUV - cornerOffset);
        Vector2 uv2 = new Vector2(coordU + scaleUV - cornerOffset, coordV + scaleUV - cornerOffset);
        Vector2 uv3 = new Vector2(coordU + cornerOffset, coordV + cornerOffset);
        Vector2 uv4 = new Vector2(coordU + scaleUV - cornerOffset, coordV + cornerOffset);

        uv[index] = uv1;
        uv[index + 1] = uv2;
        uv[index + 2] = uv3;
        uv[index + 3] = uv4;
    }

    #region Overlay

    /// <summary>
    /// Stores the overlay and flags this render for a FLOOR refresh through the floor render; the
    /// new UVs appear only when the floor render repopulates this layer.
    /// </summary>
    public void SetOverlay(TerrainOverlayTypeId overlayId)
    {
        this.overlayId = overlayId;
        GameRender.instance.floorRender.SetFloorTileLayerRenderChanged(this, RefreshTypes.FLOOR);
    }

    /// <summary>
    /// Resetting to _None makes PopOwnerHighlightUVs fall back to the owner border. Like
    /// SetOverlay, it flags a FLOOR refresh.
    /// </summary>
    public void ClearOverlay()
    {
        this.overlayId = TerrainOverlayTypeId._None;
        GameRender.instance.floorRender.SetFloorTileLayerRenderChanged(this, RefreshTypes.FLOOR);
    }

    /// <summary>
    /// Places the overlay cell in a block that starts halfway across the atlas (u + 0.5) and at
    /// cell row 12, with 8 overlay ids per row.
    /// </summary>
    private void GetHighlightUVs(ref Vector2[] uv, int index = 0)
    {
        float scaleX = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasWidth;
        float scaleY = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasHeight;

        int rowTypeId = 12;
        // Example on a 2048-by-2048 atlas (cell size 0.0625): overlay id 3 gives u = 3 * 0.0625 +
        // 0.5 = 0.6875 and v = 12 * 0.0625 = 0.75, and overlay id 9 moves to column 1 of row 13.
        float coordU = Mathf.Floor((int)overlayId % 8) * scaleX + 0.5f;
        float coordV = (Mathf.Floor((int)overlayId / 8) + rowTypeId) * scaleY;

        // Have to do a 0.001 to prevent gap visual articfacts
        float cornerOffset = 0.001f;
        Vector2 uv1 = new Vector2(coordU + cornerOffset, coordV + scaleY - cornerOffset);
        Vector2 uv2 = new Vector2(coordU + scaleX - cornerOffset, coordV + scaleY - cornerOffset);
        Vector2 uv3 = new Vector2(coordU + cornerOffset, coordV + cornerOffset);
        Vector2 uv4 = new Vector2(coordU + scaleX - cornerOffset, coordV + cornerOffset);

        uv[index] = uv1;
        uv[index + 1] = uv2;
        uv[index + 2] = uv3;
        uv[index + 3] = uv4;
    }

    /// <summary>
    /// The same append-or-overwrite wrapper around the overlay array overload.
    /// </summary>
    public void PopOverlayUVs(ref List<Vector2> uvList, int index = -1)
    {
        Vector2[] uv = ReusableData.tempPopUVs;
        PopOverlayUVs(ref uv);
        if (index == -1)
        {
            uvList.Add(uv[0]);
            uvList.Add(uv[1]);
            uvList.Add(uv[2]);
            uvList.Add(uv[3]);
        }
        else
        {
            uvList[index] = uv[0];
            uvList[index + 1] = uv[1];
            uvList[index + 2] = uv[2];
            uvList[index + 3] = uv[3];
        }
    }

    /// <summary>
    /// Writes the detail-overlay quad from the position, rotation and flip that RefreshFloor
    /// stored. Land route tiles and exposed marsh layers take other paths first, and water layers
    /// use the stored values unchanged.
    /// </summary>
    public void PopOverlayUVs(ref Vector2[] uv, int index = 0)
    {
        float scaleU = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasWidth;
        float scaleV = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasHeight;

        // Local copies, so the marsh branch can vary them without changing the stored fields.
        float coordU = coordX;
        float coordV = coordY;
        int rotation = tileRotation;

        switch (tileLayer.type)
        {
            case FloorTileLayer.Type.LAND:
            case FloorTileLayer.Type.TUNNEL:
                // Draw different road/paths routes, on top of existing tiles
                if (this.textureArrayIndex == 2)
                {
                    // Handle Road/Path overlay
                    PopLandRouteUVs(scaleU, scaleV, ref uv, index);
                    // Returning here skips the flip and rotation switch below, because
                    // PopLandRouteUVs applies its own rotation from the route neighbour state.
                    return;
                }
                break;
            case FloorTileLayer.Type.MARSH:
                // For marshes, we show with polygon detail if exposed
                if (tileLayer.layerAbove == null || tileLayer.layerAbove.lowHeight > tileLayer.lowHeight)
                {
                    // The hash is seeded from the game seed plus x * 10000 + y, so each tile gets
                    // the same variation on every call. For example, seed 42 at coord (7, 3) gives
                    // 70045, and tiles keep distinct seeds while y stays below 10000.
                    GameRender.instance.xxHash.SetSeed(Game.instance.settings.seed + (tileLayer.coord.x * 10000) + tileLayer.coord.y);
                    // The marsh variation picks a new u from Range(1, 15) only when Range(0, 1)
                    // returns 0, always picks a rotation, and fixes v at 3. These values are used
                    // directly as UV coordinates.
                    if (GameRender.instance.xxHash.Range(0, 1) == 0)
                    {
                        coordU = GameRender.instance.xxHash.Range(1, 15);
                    }
                    rotation = GameRender.instance.xxHash.Range(0, 3);
                    coordV = 3f;
                }
                break;
            case FloorTileLayer.Type.WATER:
                // For water block tiles, we take the entity
                break;
        }

        Vector2 uv1 = new Vector2(coordU, coordV + scaleV);
        Vector2 uv2 = new Vector2(coordU + scaleU, coordV + scaleV);
        Vector2 uv3 = new Vector2(coordU, coordV);
        Vector2 uv4 = new Vector2(coordU + scaleU, coordV);

        // A flipped tile mirrors the quad left to right before rotating; for rotation 0, the
        // top-left vertex takes the top-right UV and so on. The flipped and plain switches handle
        // the same four rotations.
        if (tileIsFlipped)
        {
            switch (rotation)
            {
                case 0:
                    uv[index] = uv2;
                    uv[index + 1] = uv1;
                    uv[index + 2] = uv4;
                    uv[index + 3] = uv3;
                    return;
                case 3:
                    uv[index] = uv1;
                    uv[index + 1] = uv3;
                    uv[index + 2] = uv2;
                    uv[index + 3] = uv4;
                    return;
                case 1:
                    uv[index] = uv4;
                    uv[index + 1] = uv2;
                    uv[index + 2] = uv3;
                    uv[index + 3] = uv1;
                    return;
                case 2:
                    uv[index] = uv3;
                    uv[index + 1] = uv4;
                    uv[index + 2] = uv1;
                    uv[index + 3] = uv2;
                    return;
            }
        }
        else
        {
            switch (rotation)
            {
                case 0:
                    uv[index] = uv1;
                    uv[index + 1] = uv2;
                    uv[index + 2] = uv3;
                    uv[index + 3] = uv4;
                    return;
                case 3:
                    uv[index] = uv2;
                    uv[index + 1] = uv4;
                    uv[index + 2] = uv1;
                    uv[index + 3] = uv3;
                    return;
                case 1:
                    uv[index] = uv3;
                    uv[index + 1] = uv1;
                    uv[index + 2] = uv4;
                    uv[index + 3] = uv2;
                    return;
                case 2:
                    uv[index] = uv4;
                    uv[index + 1] = uv3;
                    uv[index + 2] = uv2;
                    uv[index + 3] = uv1;
                    return;
            }
        }
    }

    public void PopLandRouteUVs(float scaleX, float scaleY, ref Vector2[] uv, int index)
    {
        // True while a route is being drawn or the layer is highlighted. It suppresses the dust
        // effect below and, in PopColour, lowers the blue channel to 120.
        bool isDraw = tileLayer.IsDrawingLandRoute() || tileLayer.isDrawHighlight;
        // Local switch that turns on the log line below; as written it is false.
        bool DEBUG = false;

        // Land route
        int rowTypeId = (int)tileLayer.landRouteNeighbourRotation; // Can be 0, 1, 2, 3
        // A status missing from the switch keeps cell (0, 0) and pathId 0, the same values as
        // ROAD_STANDALONE.
        FloorIntVector2 routeCoordIndex = default;
        int pathId = 0;
        // Each neighbour status selects a column and row within the route block and a pathId. The
        // pathId is compared with curPathId to detect that the tile's route shape changed.
        switch (tileLayer.landRouteNeighbourStatus)
        {
            case FloorTileLayer.RoadPathNeighbourStatus.BLANK: routeCoordIndex = new FloorIntVector2(14, 0); pathId = 30; break;
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_STANDALONE: routeCoordIndex = new FloorIntVector2(0, 0); pathId = 0; break; // Big Null Dot Icon
            case FloorTileLayer.RoadPathNeighbourStatus.PATH_STANDALONE: routeCoordIndex = new FloorIntVector2(9, 0); pathId = 16; break; // Big Null Dot Icon

            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_STRAIGHT: routeCoordIndex = new FloorIntVector2(1, 0); pathId = 1; break; // Road Straight ||
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_STRAIGHT_W: routeCoordIndex = new FloorIntVector2(3, 0); pathId = 3; break; // || + -
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_STRAIGHT_WE: routeCoordIndex = new FloorIntVector2(4, 0); pathId = 4; break; // || + ...
            case FloorTileLayer.RoadPathNeighbourStatus.PATH_STRAIGHT: routeCoordIndex = new FloorIntVector2(9, 1); pathId = 17; break; // Path Straight || Same as using (1, 0) + flipping uv

            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_TURN: routeCoordIndex = new FloorIntVector2(2, 0); pathId = 2; break; // |_ Turn
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_TURN_N: routeCoordIndex = new FloorIntVector2(5, 0); pathId = 5; break; //  _ + |_
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_TURN_W: routeCoordIndex = new FloorIntVector2(6, 0); pathId = 6; break; // |_ + -
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_TURN_NW: routeCoordIndex = new FloorIntVector2(3, 1); pathId = 11; break; //  _ + |_ + -
            case FloorTileLayer.RoadPathNeighbourStatus.PATH_TURN: routeCoordIndex = new FloorIntVector2(10, 1); pathId = 18; break; // Path |_ Same as using (2, 0) + flipping uv

            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_CROSS: routeCoordIndex = new FloorIntVector2(2, 1); pathId = 10; break; // . + |_ + -
            case FloorTileLayer.RoadPathNeighbourStatus.PATH_CROSS: routeCoordIndex = new FloorIntVector2(8, 0); pathId = 26; break; // Path Cross. Same as using (2, 1) + flipping uv

            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_START: routeCoordIndex = new FloorIntVector2(0, 1); pathId = 8; break; // . Road Start of the pathfinding
            case FloorTileLayer.RoadPathNeighbourStatus.PATH_START: routeCoordIndex = new FloorIntVector2(7, 0); pathId = 24; break; // Path Start Same as using (0, 1) + flipping uv
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_START_N: routeCoordIndex = new FloorIntVector2(5, 1); pathId = 13; break; // .  +  _
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_START_W: routeCoordIndex = new FloorIntVector2(4, 1); pathId = 12; break; // .  +  -
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_START_E: routeCoordIndex = new FloorIntVector2(6, 1); pathId = 14; break; // .  + ..
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_START_NW: routeCoordIndex = new FloorIntVector2(10, 0); pathId = 19; break; // .  +  _  + -
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_START_NE: routeCoordIndex = new FloorIntVector2(11, 1); pathId = 20; break; // .  +  _  + ..
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_START_WE: routeCoordIndex = new FloorIntVector2(8, 1); pathId = 27; break; // .  +  -  + ..
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_START_NWE: routeCoordIndex = new FloorIntVector2(11, 0); pathId = 21; break; // .  +  -  + _  + ..

            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_T: routeCoordIndex = new FloorIntVector2(1, 1); pathId = 9; break; // .  + -  + |  +  _ Road T
            case FloorTileLayer.RoadPathNeighbourStatus.ROAD_T_N: routeCoordIndex = new FloorIntVector2(12, 0); pathId = 22; break; // .  + - || +  -  + _  Flipped T
            case FloorTileLayer.RoadPathNeighbourStatus.PATH_T: routeCoordIndex = new FloorIntVector2(7, 1); pathId = 25; break; // Path T Flipped uv over (1,1)

            default: break;
        }

        // Get the path highlight status and add generate a background tile in case there is a space in between
        LandRouteID landRouteTypeId = tileLayer.GetPreparedHighestLandRouteTypeId();

        if (DEBUG)
            Debug.LogFormat("]--- tileLayer.landRouteNeighbourStatus: {0}, routeTypeId: {1}, isDraw: {2}", 
                tileLayer.landRouteNeighbourStatus, landRouteTypeId, isDraw);

        Rect emptyCoordRect = ResourceSingleton<GlobalAssetManager>.Instance.emptyCoordRect;
        int k_CustomDetailAtlasWidth = ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasWidth;
        int k_CustomDetailAtlasHeight = ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasHeight;
        float coordU = emptyCoordRect.x;
        float coordV = emptyCoordRect.y;
        Rect routeRect;
        // A route type with no atlas entry leaves the empty rect. Otherwise cells are 128 pixels
        // wide with an 8-pixel gutter, plus a 4-pixel half-gutter offset into the first cell.
        if (ResourceSingleton<GlobalAssetManager>.Instance.landRouteFloorCoordDict.TryGetValue(landRouteTypeId, out routeRect))
        {
            // Example for cell (3, 1) on a 2048-pixel atlas: u = rect.x + (3 * 128 + 3 * 8 + 4) /
            // 2048 = rect.x + 412 / 2048, and v = rect.y + (128 + 8 + 4) / 2048 = rect.y + 140 /
            // 2048.
            coordU = routeRect.x + routeCoordIndex.x * (128f / k_CustomDetailAtlasWidth) + routeCoordIndex.x * 8f / k_CustomDetailAtlasWidth + (8f / 2f) / k_CustomDetailAtlasWidth;
            coordV = routeRect.y + routeCoordIndex.y * (128f / k_CustomDetailAtlasHeight) + routeCoordIndex.y * 8f / k_CustomDetailAtlasHeight + (8f / 2f) / k_CustomDetailAtlasHeight;
        }

        Vector2 uv1 = new Vector2(coordU, coordV + scaleY);
        Vector2 uv2 = new Vector2(coordU + scaleX, coordV + scaleY);
        Vector2 uv3 = new Vector2(coordU, coordV);
        Vector2 uv4 = new Vector2(coordU + scaleX, coordV);

        // The same corner reordering as the owner highlight, driven by the layer's route rotation.
        // A rotation outside 0 to 3 writes nothing.
        switch (rowTypeId)
        {
            case 0:
                uv[index] = uv1;
                uv[index + 1] = uv2;
                uv[index + 2] = uv3;
                uv[index + 3] = uv4;
                break;
            case 3:
                uv[index] = uv2;
                uv[index + 1] = uv4;
                uv[index + 2] = uv1;
                uv[index + 3] = uv3;
                break;
            case 1:
                uv[index] = uv3;
                uv[index + 1] = uv1;
                uv[index + 2] = uv4;
                uv[index + 3] = uv2;
                break;
            case 2:
                uv[index] = uv4;
                uv[index + 1] = uv3;
                uv[index + 2] = uv2;
                uv[index + 3] = uv1;
                break;
        }

        // isDraw: Because pathfinding will lag it out when many pathfinding are done in once. The track routes must be drawn. Did with land entity routes too.
        if (!isDraw)
        {
            // We then render the particles if not drawing routes of applicable
            if (curPathId != pathId && GameRender.instance.hasDoneFirstPass && tileLayer.parentTile.GetFogOfWar(Player.me) != FloorTile.FogOfWar.HIDDEN) // Compare a change in the path
            {
                // Spawns a pooled dust effect at the tile, at the layer's height, whenever the
                // route shape changes outside drawing mode. It fires only once the first render
                // pass has finished and only on tiles not hidden from the local player.
                Vector3 effectCoords = tileLayer.coord.ToVector3FromCoord();
                effectCoords.y = FloorRender.GetLayerHeight(effectCoords, tileLayer);
                PlacePathRoadDustEffectRender placePathRoadDustEffectRender = ResourceSingleton<AssetPoolManager>.Instance.Get<PlacePathRoadDustEffectRender>();
                placePathRoadDustEffectRender.Activate(GameRender.instance.effectsHolder, true);
                placePathRoadDustEffectRender.transform.position = effectCoords;
                placePathRoadDustEffectRender.AutoPlayAndDestroy();
            }
            // Updated only when not drawing, so a route being previewed keeps the last committed
            // pathId, and the effect fires once drawing ends if the shape differs.
            curPathId = pathId;
        }
    }

    /// <summary>
    /// Chooses what the detail overlay shows and stores it in textureArrayIndex, coordX, coordY,
    /// tileRotation and tileIsFlipped for PopOverlayUVs. Route layers get slot 2, empty layers get
    /// hashed terrain or water detail in slot 0, and occupied layers get their occupier's footprint
    /// in slot 1.
    /// </summary>
    public void RefreshFloor()
    {
        // Routes, highlights and flags take priority over every occupier check. Only the
        // coordinates are reset here; rotation and flip keep whatever an earlier refresh left.
        if (tileLayer.HasAnyLandRoutes() || tileLayer.isDrawHighlight || (tileLayer.occupier != null && tileLayer.occupier.type == EntityInfo.Type.FLAG))
        {
            // Route coordinate
            Rect emptyCoordRect = ResourceSingleton<GlobalAssetManager>.Instance.emptyCoordRect;
            coordX = emptyCoordRect.x;
            coordY = emptyCoordRect.y;
            this.textureArrayIndex = 2;
        }
        else if (tileLayer.occupier == null && tileLayer.tempOccupier == null && tileLayer.preparedOccupier == null)
        {
            // Empty layer: nothing occupies it now, temporarily, or in preparation.
            this.textureArrayIndex = 0;

            Rect emptyCoordRect = ResourceSingleton<GlobalAssetManager>.Instance.emptyCoordRect;
            coordX = emptyCoordRect.x;
            coordY = emptyCoordRect.y;
            int k_CustomDetailAtlasWidth = ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasWidth;
            int k_CustomDetailAtlasHeight = ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasHeight;
            // Handle the different terrain types for their surface uv details
            if (tileLayer.type == FloorTileLayer.Type.LAND || tileLayer.type == FloorTileLayer.Type.TUNNEL)
            {
                // if there is a occupier above, don't. Still need for tunnels
                GlobalAssetManager.TerrainTypeDetailSpec terrainTypeDetailSpec;
                // Detail is only scattered on land or tunnel layers with nothing above them, a
                // single uniform terrain (both terrain types equal), and a detail spec for that
                // terrain.
                if (tileLayer.layerAbove == null && tileLayer.terrainType1 == tileLayer.terrainType2 &&
                    ResourceSingleton<GlobalAssetManager>.Instance.terrainTypeDetailSpecDict.TryGetValue(tileLayer.terrainType1, out terrainTypeDetailSpec))
                {
                    // Results depend on the order of hash calls after seeding. Adding or removing
                    // a Range call before the rotation and flip picks would change every tile's
                    // pattern.
                    GameRender.instance.xxHash.SetSeed(Game.instance.settings.seed + (tileLayer.coord.x * 10000) + tileLayer.coord.y);
                    // A roll below the spec's frequency places a detail. For example, a frequency
                    // of 0.25 decorates roughly a quarter of eligible tiles, and the rest keep the
                    // empty rect.
                    if (GameRender.instance.xxHash.Range(0f, 1f) < terrainTypeDetailSpec.frequency)
                    {
                        TerrainDetailId terrainDetailId = terrainTypeDetailSpec.detailIds[GameRender.instance.xxHash.Range(0, terrainTypeDetailSpec.detailIds.Count)];

                        Rect coordRect;
                        if (ResourceSingleton<GlobalAssetManager>.Instance.terrainDetailFloorCoordDict.TryGetValue(terrainDetailId, out coordRect))
                        {
                            coordX = coordRect.x + tileLayer.terrainTileOffsetX * (128f / k_CustomDetailAtlasWidth);
                            coordY = coordRect.y + tileLayer.terrainTileOffsetY * (128f / k_CustomDetailAtlasHeight);

                            // Rotation and flip are only rerolled when a detail is placed;
                            // otherwise the previous values stay.
                            tileRotation = GameRender.instance.xxHash.Range(0, 4);
                            tileIsFlipped = GameRender.instance.xxHash.Range(0, 2) == 0 ? true : false;
                        }
                    }
                }
            }
            else if (tileLayer.type == FloorTileLayer.Type.WATER && tileLayer.HasEnvironmentOccupier(EntityInfo.Type.WATER_CONTENT)) // Water Block - but exclude those that are not meant for water block (causing it to show through the water)
            {
                // Only the first environment occupier is inspected.
                Entity entity = tileLayer.environmentOccupiers[0]; // Should be only one
                // These two water contents force the 3x3 blob cell, offset by the tile's position
                // in the footprint and using the layer's stored rotation and flip.
                if (entity.Is(WaterContentID.DEEP_SEA_ROCK_FISH) || entity.Is(WaterContentID.DEEP_SEA_LOBSTER))
                {
                    GameRender.instance.xxHash.SetSeed(Game.instance.settings.seed + (tileLayer.coord.x * 10000) + tileLayer.coord.y);
                    GameRender.instance.xxHash.Range(0, 2);
                    TerrainDetailId terrainDetailId = TerrainDetailId.WaterBlob3x3A; // Force this only
                    tileRotation = tileLayer.terrainTileOffsetRotation;
                    tileIsFlipped = tileLayer.terrainTileFlipped;
                    Rect coordRect;
                    if (ResourceSingleton<GlobalAssetManager>.Instance.terrainDetailFloorCoordDict.TryGetValue(terrainDetailId, out coordRect))
                    {
                        coordX = coordRect.x + tileLayer.terrainTileOffsetX * (128f / k_CustomDetailAtlasWidth);
                        coordY = coordRect.y + tileLayer.terrainTileOffsetY * (128f / k_CustomDetailAtlasHeight);
                    }
                }
                else
                {
                    // Other water content gets one of two single-tile blobs chosen by the hash,
                    // with a random rotation and flip and no footprint offset.
                    GameRender.instance.xxHash.SetSeed(Game.instance.settings.seed + (tileLayer.coord.x * 10000) + tileLayer.coord.y);

                    TerrainDetailId terrainDetailId;
                    if (GameRender.instance.xxHash.Range(0, 2) == 0)
                    {
                        terrainDetailId = TerrainDetailId.WaterBlob1;
                    }
                    else
                    {
                        terrainDetailId = TerrainDetailId.WaterBlob2;
                    }

                    Rect coordRect;
                    if (ResourceSingleton<GlobalAssetManager>.Instance.terrainDetailFloorCoordDict.TryGetValue(terrainDetailId, out coordRect))
                    {
                        coordX = coordRect.x;
                        coordY = coordRect.y;
                        tileRotation = GameRender.instance.xxHash.Range(0, 4);
                        tileIsFlipped = GameRender.instance.xxHash.Range(0, 2) == 0 ? true : false;
                    }
                }
            }
        }
        // This is for structures, with no foundations, like acquired attachments
        else
        {
            // Occupied layer. The footprint cell is offset by the tile's position in the occupier
            // (128 pixels per step), using the layer's stored rotation and flip.
            this.textureArrayIndex = 1;
            // Reset the UVs first
            Rect emptyCoordRect = ResourceSingleton<GlobalAssetManager>.Instance.emptyCoordRect;
            int k_CustomDetailAtlasWidth = ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasWidth;
            int k_CustomDetailAtlasHeight = ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasHeight;
            coordX = emptyCoordRect.x;
            coordY = emptyCoordRect.y;

            Entity entity = null;
            // A live occupier wins unless it is being destroyed, then a temporary occupier, then a
            // prepared one. With none of them usable the layer keeps the empty rect.
            if (tileLayer.occupier != null && !tileLayer.occupier.IsPreparedForDestruction())
            {
                entity = tileLayer.occupier;
            }
            else if (tileLayer.tempOccupier != null)
            {
                entity = tileLayer.tempOccupier;
            }
            else if (tileLayer.preparedOccupier != null)
            {
                entity = tileLayer.preparedOccupier;
            }

            if (entity != null)
            {
                switch (entity.type)
                {
                    case EntityInfo.Type.NATURAL_RESOURCE:
                        break;
                    case EntityInfo.Type.BUILDING:
                        Building building = entity as Building;
                        tileRotation = tileLayer.terrainTileOffsetRotation;
                        tileIsFlipped = tileLayer.terrainTileFlipped;
                        Rect coordRect;
                        // Destroyed buildings and the headquarters intro state show no footprint.
                        // Other buildings look up their type and age together.
                        if (building.state != Building.State.DESTROYED && building.state != Building.State.HEADQUARTERS_INTRO &&
                        ResourceSingleton<GlobalAssetManager>.Instance.buildingFloorCoordDict.TryGetValue(new BuildingAge(building.typeId, building.age), out coordRect))
                        {
                            coordX = coordRect.x + tileLayer.terrainTileOffsetX * (128f / k_CustomDetailAtlasWidth);
                            coordY = coordRect.y + tileLayer.terrainTileOffsetY * (128f / k_CustomDetailAtlasHeight);
                        }
                        break;
                    case EntityInfo.Type.TRACK:
                        tileRotation = tileLayer.terrainTileOffsetRotation;
                        tileIsFlipped = tileLayer.terrainTileFlipped;
                        // A track type without its own entry falls back to the standard track cell
                        // at its origin, without the footprint offset.
                        if (ResourceSingleton<GlobalAssetManager>.Instance.trackFloorCoordDict.TryGetValue((entity as Track).typeId, out coordRect))
                        {
                            coordX = coordRect.x + tileLayer.terrainTileOffsetX * (128f / k_CustomDetailAtlasWidth);
                            coordY = coordRect.y + tileLayer.terrainTileOffsetY * (128f / k_CustomDetailAtlasHeight);
                        }
                        else if (ResourceSingleton<GlobalAssetManager>.Instance.trackFloorCoordDict.TryGetValue(TrackID.STANDARD, out coordRect))
                        {
                            coordX = coordRect.x;
                            coordY = coordRect.y;
                        }
                        break;
                    case EntityInfo.Type.FLORA:
                        MountainNaturalResourceMine flora = entity as MountainNaturalResourceMine;
                        // Only this mine type, linked to a shaft building (shaftMineUId not -1),
                        // borrows that building's footprint.
                        if (flora != null && flora.typeId == FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A && flora.shaftMineUId != -1)
                        {
                            Building shaftBuilding = Game.instance.GetEntityByUId<Building>(flora.shaftMineUId);
                            if (shaftBuilding != null)
                            {
                                Rect shaftCoordRect;
                                if (ResourceSingleton<GlobalAssetManager>.Instance.buildingFloorCoordDict.TryGetValue(shaftBuilding.GetAge(), out shaftCoordRect))
                                {
                                    // The footprint tile at offset (0, 0) is shown empty, while
                                    // every other tile of the mine shows its part of the shaft
                                    // building's footprint.
                                    if (tileLayer.terrainTileOffsetX == 0 && tileLayer.terrainTileOffsetY == 0)
                                    {
                                        coordX = ResourceSingleton<GlobalAssetManager>.Instance.emptyCoordRect.x;
                                        coordY = ResourceSingleton<GlobalAssetManager>.Instance.emptyCoordRect.y;
                                    }
                                    else
                                    {
                                        coordX = shaftCoordRect.x + tileLayer.terrainTileOffsetX * (128f / k_CustomDetailAtlasWidth);
                                        coordY = shaftCoordRect.y + tileLayer.terrainTileOffsetY * (128f / k_CustomDetailAtlasHeight);
                                    }
                                }
                            }
                        }
                        break;
                    case EntityInfo.Type.STRUCTURE:
                        tileRotation = tileLayer.terrainTileOffsetRotation;
                        tileIsFlipped = tileLayer.terrainTileFlipped;
                        GlobalAssetManager.StructureCoord structureCoord;
                        if (ResourceSingleton<GlobalAssetManager>.Instance.structureFloorCoordDict.TryGetValue((entity as Structure).typeId, out structureCoord))
                        {
                            // A dynamic structure floor follows its neighbours: the neighbour
                            // status picks one of five cells stacked in a column, and the
                            // neighbour rotation replaces the stored rotation.
                            if (structureCoord.floorType == GlobalAssetManager.StructureCoord.FloorType.Dynamic)
                            {
                                tileRotation = (int)tileLayer.neighbourRotation;
                                int landRouteIndex = 0;
                                switch (tileLayer.neighbourStatus)
                                {
                                    case FloorTileLayer.NeighbourStatus.CROSS: landRouteIndex = 0; break; // Walkway-Road Cross Coord
                                    case FloorTileLayer.NeighbourStatus.TURN: landRouteIndex = 1; break; // Walkway-Road Curve Coord
                                    case FloorTileLayer.NeighbourStatus.STRAIGHT: landRouteIndex = 3; break; // Walkway-Road Straight Coord
                                    case FloorTileLayer.NeighbourStatus.T: landRouteIndex = 2; break; // Walkway-Road T Coord
                                    case FloorTileLayer.NeighbourStatus.START: landRouteIndex = 4; break; // Walkway-Road Empty Dot Coord
                                    default: 
                                        landRouteIndex = 4; 
                                        // With no recognised neighbour shape, the dot cell is used
                                        // and, when there is a parent building, the rotation is
                                        // the reverse of the parent's.
                                        if ((entity as Structure).parentBuilding != null)
                                        {
                                            tileRotation = FloorIntVector2.ReverseRotationInt((entity as Structure).parentBuilding.occupierData.rotation.ToRotationInt());
                                        }
                                        break; // Walkway-Road Empty Dot Cood
                                }
                                float landMarginSize = 8f;
                                coordX = structureCoord.rect.x + landMarginSize / k_CustomDetailAtlasWidth;
                                // The cells are 128 pixels tall with 8-pixel margins on both
                                // sides. For the T shape (index 2) on a 2048-pixel atlas: v =
                                // rect.y + (256 + 32 + 8) / 2048 = rect.y + 296 / 2048.
                                coordY = structureCoord.rect.y +
                                         landRouteIndex * 128f / k_CustomDetailAtlasHeight +
                                         landRouteIndex * (landMarginSize * 2) / k_CustomDetailAtlasHeight +
                                         landMarginSize / k_CustomDetailAtlasHeight;
                            }
                            else if (structureCoord.floorType == GlobalAssetManager.StructureCoord.FloorType.Fixed)
                            {
                                // A fixed structure floor is laid out like buildings, offset by
                                // the tile's position in the footprint.
                                coordX = structureCoord.rect.x + tileLayer.terrainTileOffsetX * (128f / k_CustomDetailAtlasWidth);
                                coordY = structureCoord.rect.y + tileLayer.terrainTileOffsetY * (128f / k_CustomDetailAtlasHeight);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Queues a PositionUpdated event on the main occupier and on every semi-hard, environment and
    /// soft occupier of this layer. It does not change any UV or colour.
    /// </summary>
    public void CheckOccupierHeightChange()
    {
        if (tileLayer.occupier != null)
        {
            tileLayer.occupier.AddEvent(EntityEvent.Type.PositionUpdated);
        }
        // Check semi hard occupiers e.g. geyser for pipe shifting
        int i = tileLayer.semiHardOccupiers.Count;
        // Each list is walked from its last element to its first.
        while (i-- > 0)
        {
            tileLayer.semiHardOccupiers[i].AddEvent(EntityEvent.Type.PositionUpdated);
        }

        i = tileLayer.environmentOccupiers.Count;
        while (i-- > 0)
        {
            tileLayer.environmentOccupiers[i].AddEvent(EntityEvent.Type.PositionUpdated);
        }

        i = tileLayer.softOccupiers.Count;
        while (i-- > 0)
        {
            tileLayer.softOccupiers[i].AddEvent(EntityEvent.Type.PositionUpdated);
        }
    }

    #endregion Overlay

    #endregion UV

    /// <summary>
    /// Wrapper like the UV ones, using the shared tempPopCols array. It always calls the array
    /// overload with isFloorEntity left true, so the floor opacity is used.
    /// </summary>
    public void PopColour(ref List<Color32> colList, int index = -1)
    {
        Color32[] cols = ReusableData.tempPopCols;
        PopColour(ref cols);
        if (index == -1)
        {
            colList.Add(cols[0]);
            colList.Add(cols[1]);
            colList.Add(cols[2]);
            colList.Add(cols[3]);
        }
        else
        {
            colList[index] = cols[0];
            colList[index + 1] = cols[1];
            colList[index + 2] = cols[2];
            colList[index + 3] = cols[3];
        }
    }

    /// <summary>
    /// Packs the two terrain indices into red and green, route drawing into blue (120 while
    /// drawing, 255 otherwise), and opacity into alpha. The same colour goes to all four vertices.
    /// </summary>
    public void PopColour(ref Color32[] cols, int index = 0, bool isFloorEntity = true)
    {
        bool isDraw = tileLayer.IsDrawingLandRoute() || tileLayer.isDrawHighlight;
        int terrain1Index;
        terrainTypeColourIdDict.TryGetValue(tileLayer.terrainType1, out terrain1Index);
        int terrain2Index;
        terrainTypeColourIdDict.TryGetValue(tileLayer.terrainType2, out terrain2Index);
        // Alpha is the opacity value times 255, truncated. INSIDE_TERRITORY gives 255,
        // OUTSIDE_TERRITORY 0.4 gives 102, floor HIDDEN 0.5 gives 127, and entity HIDDEN gives 0.
        Color32 col = new Color32() { r = (byte)terrain1Index, g = (byte)terrain2Index, b = (byte)(isDraw ? 120 : 255), a = (byte)((isFloorEntity ? GetFloorOpacityValue(floorOpacityType) : GetEntityOpacityValue(entityOpacityType)) * 255) };
        cols[index] = col;
        cols[index + 1] = col;
        cols[index + 2] = col;
        cols[index + 3] = col;
    }

    /// <summary>
    /// Returns the same colour PopColour would write, without touching any array.
    /// </summary>
    public Color32 GetColour(bool isFloorEntity = true)
    {
        bool isDraw = tileLayer.IsDrawingLandRoute() || tileLayer.isDrawHighlight;
        int terrain1Index;
        terrainTypeColourIdDict.TryGetValue(tileLayer.terrainType1, out terrain1Index);
        int terrain2Index;
        terrainTypeColourIdDict.TryGetValue(tileLayer.terrainType2, out terrain2Index);
        return new Color32() { r = (byte)terrain1Index, g = (byte)terrain2Index, b = (byte)(isDraw ? 120 : 255), a = (byte)((isFloorEntity ? GetFloorOpacityValue(floorOpacityType) : GetEntityOpacityValue(entityOpacityType)) * 255) };
    }

    #region Utilities
    /// <summary>
    /// Recomputes opacity when the tile's fog of war or owner has changed since the last run. It
    /// then pushes the result to the occupiers and caches the new state.
    /// </summary>
    public void UpdateOpacity()
    {
        FloorTile.FogOfWar fogOfWar;
        // With fog of war off, the tile counts as VISIBLE and the cached value is forced to
        // HIDDEN. The comparison below therefore always sees a change, and the method never
        // returns early in that mode.
        if (!Game.instance.environmentVariables.IsFogWar())
        {
            fogOfWar = FloorTile.FogOfWar.VISIBLE;
            prevFogOfWar = FloorTile.FogOfWar.HIDDEN;
        }
        else
        {
            fogOfWar = tileLayer.parentTile.GetFogOfWar(Player.me);
        }

        bool fowChanged = fogOfWar != prevFogOfWar;
        bool ownerChanged = tileLayer.parentTile.owner != prevOwner;
        // Nothing changed, so opacity types and occupiers are left as they are.
        if (!fowChanged && !ownerChanged)
        {
            return;
        }

        // Overall occupier opacities including floor
        switch (fogOfWar)
        {
            // A fog state that is neither HIDDEN nor VISIBLE leaves both opacity types unchanged.
            case FloorTile.FogOfWar.HIDDEN: entityOpacityType = floorOpacityType = OpacityType.HIDDEN; break;
            case FloorTile.FogOfWar.VISIBLE:
                if (tileLayer.parentTile.owner == null)
                {
                    entityOpacityType = floorOpacityType = OpacityType.OUTSIDE_TERRITORY;
                }
                else
                {
                    entityOpacityType = floorOpacityType = OpacityType.INSIDE_TERRITORY;
                }
                // The territory-gain effect plays only when the owner changed to a player, in
                // normal game mode, after the first render pass, and only on visible tiles.
                if (ownerChanged && GameRender.instance.hasDoneFirstPass && Game.instance.mode == Game.Mode.GAME && tileLayer.parentTile.owner != null)
                {
                    Vector3 effectCoords = tileLayer.coord.ToVector3FromCoord();
                    effectCoords.y = FloorRender.GetLayerHeight(effectCoords, tileLayer);
                    TerritoryGainTileEffectRender territoryGainTileEffectRender = ResourceSingleton<AssetPoolManager>.Instance.Get<TerritoryGainTileEffectRender>();
                    territoryGainTileEffectRender.Init(tileLayer.parentTile.owner);
                    territoryGainTileEffectRender.Activate(GameRender.instance.effectsHolder, true);
                    territoryGainTileEffectRender.transform.position = effectCoords;
                    territoryGainTileEffectRender.TriggerSound(tileLayer.parentTile.owner);
                    territoryGainTileEffectRender.AutoPlayAndDestroy();
                }
                break;
        }

        // Update all entities
        if (fogOfWar != FloorTile.FogOfWar.HIDDEN)
        {
            // Each occupier has its render created, then receives the new entity opacity as an
            // integer event argument.
            if (tileLayer.occupier != null)
            {
                tileLayer.occupier.CreateRender();
                tileLayer.occupier.AddEvent(EntityEvent.Type.EntityFogOfWarUpdated, (int)entityOpacityType);
            }

            int i = tileLayer.semiHardOccupiers.Count;
            while (i-- > 0)
            {
                tileLayer.semiHardOccupiers[i].CreateRender();
                tileLayer.semiHardOccupiers[i].AddEvent(EntityEvent.Type.EntityFogOfWarUpdated, (int)entityOpacityType);
            }

            i = tileLayer.environmentOccupiers.Count;
            while (i-- > 0)
            {
                tileLayer.environmentOccupiers[i].CreateRender();
                tileLayer.environmentOccupiers[i].AddEvent(EntityEvent.Type.EntityFogOfWarUpdated, (int)entityOpacityType);
            }

            i = tileLayer.softOccupiers.Count;
            while (i-- > 0)
            {
                tileLayer.softOccupiers[i].CreateRender();
                tileLayer.softOccupiers[i].AddEvent(EntityEvent.Type.EntityFogOfWarUpdated, (int)entityOpacityType);
            }

            // Tunnels directly below follow this tile's visibility
            if (tileLayer.layerBelow != null && tileLayer.layerBelow.type == FloorTileLayer.Type.TUNNEL)
            {
                // A tunnel layer directly below gets this tile's entity opacity for its tunnel
                // segment.
                TunnelSegment tunnelSegment;
                if (tileLayer.layerBelow.TryGetSoftOccupier(out tunnelSegment))
                {
                    tunnelSegment.CreateRender();
                    tunnelSegment.AddEvent(EntityEvent.Type.EntityFogOfWarUpdated, (int)entityOpacityType);
                }
            }
        }
        else
        {
            // On a hidden tile only soft occupiers lose their renders; the main, semi-hard and
            // environment occupiers get no event.
            int i = tileLayer.softOccupiers.Count;
            while (i-- > 0)
            {
                tileLayer.softOccupiers[i].DestroyRender();
            }
        }


        // Cached after all updates, so the next call compares against the state just applied.
        prevFogOfWar = fogOfWar;
        prevOwner = tileLayer.parentTile.owner;
    }

    /// <summary>
    /// A hidden floor stays half transparent (0.5), slightly more visible than a floor outside the
    /// territory (0.4). Any other value returns 0.
    /// </summary>
    public static float GetFloorOpacityValue(OpacityType floorOpacity)
    {
        switch (floorOpacity)
        {
            case OpacityType.HIDDEN: return 0.5f;
            case OpacityType.OUTSIDE_TERRITORY: return 0.4f;
            case OpacityType.PROPOSED_TERRITORY: return 0.7f;
            case OpacityType.INSIDE_TERRITORY: return 1f;
        }
        return 0f;
    }

    /// <summary>
    /// Unlike the floor, a hidden entity is fully transparent (0). The other values match the floor
    /// table.
    /// </summary>
    public static float GetEntityOpacityValue(OpacityType entityOpacity)
    {
        switch (entityOpacity)
        {
            case OpacityType.HIDDEN: return 0f;
            case OpacityType.OUTSIDE_TERRITORY: return 0.4f;
            case OpacityType.PROPOSED_TERRITORY: return 0.7f;
            case OpacityType.INSIDE_TERRITORY: return 1f;
        }
        return 0f;
    }
    #endregion Utilities
}
