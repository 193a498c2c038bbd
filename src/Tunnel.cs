/*
 * Builds and tears down a tunnel along one direction taken from its first two coordinates.
 * OnCreation walks the coordinates in order: it adds a tunnel floor layer under each land tile,
 * lifts the land surface to the ceiling, creates a TunnelSegment, and creates a track linked to
 * the previous tile's track. It then levels both entrance tiles to the base height. OnDestroy
 * reverses this from the last segment back to the first and restores original land heights.
 * Segments are saved as uids and only become entities in OnPostDeserialise, which must follow
 * Deserialise.
 */
using UnityEngine;
using System.Collections.Generic;
#region Using Statements
using System;
#endregion

public class Tunnel : Entity
{
    /// <summary>
    /// Segment uids read by Deserialise; they stay here until OnPostDeserialise resolves them into
    /// segments.
    /// </summary>
    private int[] ppSegmentUIds;

    public TunnelID typeId;

    /// <summary>
    /// Kept in the same order as the coordinates given to OnCreation; OnDestroy uses that order to
    /// find both ends and the tunnel direction.
    /// </summary>
    public List<TunnelSegment> segments = new List<TunnelSegment>();


    #region Overrides

    /// <summary>
    /// Exposes typeId as a byte; the setter casts the byte straight back to TunnelID.
    /// </summary>
    public override byte byteTypeId
    {
        get { return (byte)typeId; }
        set { this.typeId = (TunnelID)value; }
    }

    #endregion Overrides

    #region Public Methods

    public TunnelInfo GetInfo()
    {
        return GetInfo<TunnelInfo>();
    }

    /// <summary>
    /// Needs at least two coordinates, since the first pair fixes the direction used for every
    /// tile. With fewer it only logs an error and creates no layers or segments, though
    /// base.OnCreation still runs.
    /// </summary>
    public virtual void OnCreation(
        Player owner,
        List<FloorIntVector2> coords,
        int baseHeight,
        int ceilingHeight
        )
    {
        SetOwner(owner);

        if (coords.Count > 1)
        {
            // Example: coords (5,5),(5,6),(5,7) give dir (0,1), so the entrance before the first
            // tile is (5,4) and the tile past the end is (5,8).
            FloorIntVector2 dir = coords[1] - coords[0];
            foreach (FloorIntVector2 coord in coords)
            {
                FloorTileLayer landLayer = Game.instance.floorData.GetLandLayer(coord);

                // The floor is a new layer on the same parent tile at baseHeight, and the land
                // layer's underside is then set to ceilingHeight.
                FloorTileLayer tunnelLayer = landLayer.parentTile.AddTunnelLayer(
                    TunnelSegmentID.Default,
                    baseHeight,
                    TerrainId.Rock
                    );

                landLayer.SetLowerTileHeight(ceilingHeight);

                // Counts how many of the four upper corners had to be lifted; if all four were,
                // the side tiles are adjusted further down.
                int numCornersRaised = 0;
                int[] upperHeights = new int[4];
                for (int i = 0; i < 4; i++)
                {
                    // Corners at or above ceilingHeight keep their height and lower ones are
                    // lifted to it; heights {2,6,3,8} with ceiling 5 become {5,6,5,8}, leaving
                    // numCornersRaised at 2.
                    upperHeights[i] = landLayer.upperHeightData[i];
                    if (landLayer.upperHeightData[i] < ceilingHeight)
                    {
                        upperHeights[i] = ceilingHeight;
                        // WORKAROUND for SetCornerHeight not setting corners outside the current tile for upper layers
                        // NOTE: towards south or west = matching corners can be 0, 1 or 2, 3
                        // NOTE: towards north or east = matching corners can be 2, 3 or 0, 1
                        List<FloorIntVector2Corner> cornersToSet = ReusableData.GetCornerList();
                        // Each case lists the three neighbouring tiles that share corner i's
                        // vertex, with the index that vertex has on each of them.
                        switch (i)
                        {
                            case 0:
                                cornersToSet.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(-1, 0), 1));
                                cornersToSet.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(-1, 1), 3));
                                cornersToSet.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(0, 1), 2));
                                break;
                            case 1:
                                cornersToSet.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(1, 0), 0));
                                cornersToSet.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(1, 1), 2));
                                cornersToSet.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(0, 1), 3));
                                break;
                            case 2:
                                cornersToSet.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(-1, 0), 3));
                                cornersToSet.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(-1, -1), 1));
                                cornersToSet.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(0, -1), 0));
                                break;
                            case 3:
                                cornersToSet.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(1, 0), 2));
                                cornersToSet.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(1, -1), 0));
                                cornersToSet.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(0, -1), 1));
                                break;
                        }

                        foreach (FloorIntVector2Corner cornerToSet in cornersToSet)
                        {
                            FloorTileLayer adjLayer = Game.instance.floorData.GetLandLayer(cornerToSet.coord);
                            // A neighbour's shared corner is lifted only if that tile exists, is
                            // not this tile, and is empty or holds only flora.
                            if (adjLayer != null && adjLayer != landLayer)
                            {
                                if (!adjLayer.IsOccupied() || adjLayer.occupier.type == EntityInfo.Type.FLORA)
                                {
                                    // Nothing is lifted on neighbours while the first coordinate
                                    // is processed, nor on the tile one step past the last
                                    // coordinate or its two rotated neighbours, so the tiles
                                    // around the entrances are not raised to the ceiling here.
                                    if (coord != coords[0])
                                    {
                                        if (adjLayer.coord != coords[coords.Count - 1] + dir)
                                        {
                                            if (adjLayer.coord != coords[coords.Count - 1] + dir + (FloorIntVector2.Rotate(dir, 1)))
                                            {
                                                if (adjLayer.coord != coords[coords.Count - 1] + dir + (FloorIntVector2.Rotate(dir, 3)))
                                                {
                                                    adjLayer.SetCoreCornerHeight(cornerToSet.cornerIndex, ceilingHeight);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The pooled list is returned inside the corner loop, so each lifted
                        // corner takes and returns its own list.
                        ReusableData.Release(cornersToSet);

                        numCornersRaised++;
                    }
                }

                // All four heights are applied together and confirmed after the neighbours' shared
                // corners have been set.
                landLayer.SetTileHeight(upperHeights);
                landLayer.ConfirmUpperHeights();

                // When the whole tile was lifted, the tiles on both sides of it across the tunnel
                // get lifted too, at the corners GetEntranceCornerIndicesFromDirection returns for
                // the direction back toward this tile; for dir (0,1) the first side offset is
                // (1,0).
                if (numCornersRaised == 4)
                {
                    FloorIntVector2 sideDir = (dir.x == 0 ? new FloorIntVector2(1, 0) : new FloorIntVector2(0, 1));

                    FloorTileLayer sideLayer1 = Game.instance.floorData.GetLandLayer(landLayer.coord + sideDir);
                    if (sideLayer1 != null)
                    {
                        int[] cornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(FloorIntVector2.Reverse(sideDir));
                        foreach (int cornerIndex in cornerIndices)
                        {
                            sideLayer1.SetCornerHeight(owner, cornerIndex, ceilingHeight, false, false, false);
                            sideLayer1.ConfirmUpperHeights();
                        }
                    }

                    // Reversing sideDir repeats the same steps for the opposite side.
                    sideDir = FloorIntVector2.Reverse(sideDir);
                    sideLayer1 = Game.instance.floorData.GetLandLayer(landLayer.coord + sideDir);
                    if (sideLayer1 != null)
                    {
                        int[] cornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(FloorIntVector2.Reverse(sideDir));
                        foreach (int cornerIndex in cornerIndices)
                        {
                            sideLayer1.SetCornerHeight(owner, cornerIndex, ceilingHeight, false, false, false);
                            sideLayer1.ConfirmUpperHeights();
                        }
                    }
                }

                // One segment is created per coordinate in order, so segments lines up with coords
                // index for index.
                TunnelSegment tunnelSegment = Game.instance.CreateTunnelSegment(owner, this, TunnelSegmentID.Default, tunnelLayer, dir, baseHeight, ceilingHeight);
                segments.Add(tunnelSegment);

                // Looks one step back along dir for a track: on that tile's tunnel layer if it has
                // one, otherwise on its land layer. For the first coordinate this is the tile
                // outside the entrance. Because coordinates are handled in order, each earlier
                // tunnel tile already has its track by now.
                FloorTileLayer nextTunnelLayer = Game.instance.floorData.GetFloorTileLayerByType(coord - dir, FloorTileLayer.Type.TUNNEL);
                Track nextTrack = null;
                if (nextTunnelLayer != null)
                {
                    nextTunnelLayer.HasOccupier(out nextTrack);
                }
                else
                {
                    FloorTileLayer nextLandLayer = Game.instance.floorData.GetLandLayer(coord - dir);
                    if (nextLandLayer != null)
                    {
                        nextLandLayer.HasOccupier(out nextTrack);
                    }
                }

                // nextTrack stays null when neither layer yields a track.
                Game.instance.CreateTrack(TrackID.STANDARD, Player.me, tunnelLayer, dir, baseHeight, TrackLandMode._NONE, nextTrack);
            }

            // Both entrance tiles are levelled to baseHeight, each given the direction pointing
            // into the tunnel from its own side.
            AdjustTunnelEntranceLayer(owner, coords[0] - dir, dir, baseHeight);
            AdjustTunnelEntranceLayer(owner, coords[coords.Count - 1] + dir, FloorIntVector2.Reverse(dir), baseHeight);
        }
        else
        {
            Debug.LogErrorFormat("Really shouldn't be less than two coords! coords: {0}", coords.PrintInlineList());
        }

        base.OnCreation();
    }

    /// <summary>
    /// Resolves each saved uid with GetEntityByUId and appends the results in saved order, so
    /// segments keeps its creation order.
    /// </summary>
    public override void OnPostDeserialise()
    {
        base.OnPostDeserialise();

        foreach (int segmentUId in ppSegmentUIds)
        {
            TunnelSegment segment = Game.instance.GetEntityByUId<TunnelSegment>(segmentUId);
            segments.Add(segment);
        }
    }

    /// <summary>
    /// Undoes OnCreation. It restores land heights around both entrances, then works from the last
    /// segment back to the first, removing each segment's track, the segment itself and its tunnel
    /// layer, and restoring the land above. The direction comes from the first two segments'
    /// base-layer coordinates.
    /// </summary>
    protected override void OnDestroy()
    {
        int i = segments.Count;

        FloorIntVector2 dir = segments[1].occupierData.mainBaseLayer.coord - segments[0].occupierData.mainBaseLayer.coord;
        // The tile before the first segment and the one after the last are the entrance tiles that
        // AdjustTunnelEntranceLayer levelled.
        FloorTileLayer landLayer = Game.instance.floorData.GetLandLayer(segments[0].occupierData.mainBaseLayer.coord - dir);
        if (landLayer != null)
        {
            ResetLandLayer(landLayer, dir);
        }

        landLayer = Game.instance.floorData.GetLandLayer(segments[segments.Count - 1].occupierData.mainBaseLayer.coord + dir);
        if (landLayer != null)
        {
            ResetLandLayer(landLayer, dir);
        }

        while (i-- > 0)
        {
            FloorTileLayer floorTileLayer = segments[i].occupierData.mainBaseLayer;
            // The land layer is fetched before the tunnel layer is removed from the parent tile,
            // and reset only after the removal.
            FloorTileLayer landLayer1 = floorTileLayer.parentTile.GetLandLayer();

            // The track occupies the tunnel layer, so it goes before the segment and the layer
            // itself.
            Game.instance.DestroyTrack(floorTileLayer.occupier as Track);
            Game.instance.DestroyTunnelSegment(segments[i]);
            floorTileLayer.parentTile.RemoveLayer(floorTileLayer, floorTileLayer);

            ResetLandLayer(landLayer1, dir);
        }

        base.OnDestroy();
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Restores original heights on a land tile and on its two neighbours reached by Rotate(dir, 1)
    /// and Rotate(dir, 3). Upper heights are confirmed only on tiles whose reset succeeded.
    /// </summary>
    private void ResetLandLayer(FloorTileLayer landLayer, FloorIntVector2 dir)
    {
        if (landLayer.TryResetToOriginalHeights())
        {
            landLayer.ConfirmUpperHeights();
        }

        FloorTileLayer nextLandLayer1Right = Game.instance.floorData.GetLandLayer(landLayer.coord + FloorIntVector2.Rotate(dir, 1));
        if (nextLandLayer1Right != null && nextLandLayer1Right.TryResetToOriginalHeights())
        {
            nextLandLayer1Right.ConfirmUpperHeights();
        }

        FloorTileLayer nextLandLayer1Left = Game.instance.floorData.GetLandLayer(landLayer.coord + FloorIntVector2.Rotate(dir, 3));
        if (nextLandLayer1Left != null && nextLandLayer1Left.TryResetToOriginalHeights())
        {
            nextLandLayer1Left.ConfirmUpperHeights();
        }
    }

    /// <summary>
    /// Lowers the entrance corners of the land tile at coord to baseHeight, along with the matching
    /// corner of the neighbour that shares each one; returns unchanged when coord has no land
    /// layer.
    /// </summary>
    private void AdjustTunnelEntranceLayer(Player owner, FloorIntVector2 coord, FloorIntVector2 direction, int baseHeight)
    {
        FloorTileLayer adjLayer = Game.instance.floorData.GetFloorTileLayerByType(coord, FloorTileLayer.Type.LAND);
        if (adjLayer == null)
        {
            return;
        }

        int[] cornerIndices1 = FloorIntVector2.GetEntranceCornerIndicesFromDirection(direction);
        Debug.LogFormat("= cornerIndices1: {0}", cornerIndices1.PrintInlineList());
        foreach (int i in cornerIndices1)
        {
            adjLayer.SetCornerHeight(owner, i, baseHeight, false, false, false);
            adjLayer.ConfirmUpperHeights();
            Debug.LogFormat("=== [0] SET [{0}] corner:{1}, to: {2}", adjLayer.coord, i, baseHeight);

            // Maps the corner and direction to the neighbour sharing that vertex, e.g. corner 0
            // with direction NORTH pairs with corner 1 of the tile to the WEST. If no case
            // matches, the defaults keep index 0 and a zero offset, so corner 0 of the entrance
            // tile itself is set.
            int matchingCornerIndex1 = 0;
            FloorIntVector2 matchingDir = FloorIntVector2.ZERO;
            if (i == 0)
            {
                if (direction == FloorIntVector2.NORTH)
                {
                    matchingCornerIndex1 = 1;
                    matchingDir = FloorIntVector2.WEST;
                }
                else if (direction == FloorIntVector2.WEST)
                {
                    matchingCornerIndex1 = 2;
                    matchingDir = FloorIntVector2.NORTH;
                }
            }
            else if (i == 1)
            {
                if (direction == FloorIntVector2.NORTH)
                {
                    matchingCornerIndex1 = 0;
                    matchingDir = FloorIntVector2.EAST;
                }
                else if (direction == FloorIntVector2.EAST)
                {
                    matchingCornerIndex1 = 3;
                    matchingDir = FloorIntVector2.NORTH;
                }
            }
            else if (i == 2)
            {
                if (direction == FloorIntVector2.SOUTH)
                {
                    matchingCornerIndex1 = 3;
                    matchingDir = FloorIntVector2.WEST;
                }
                else if (direction == FloorIntVector2.WEST)
                {
                    matchingCornerIndex1 = 0;
                    matchingDir = FloorIntVector2.SOUTH;
                }
            }
            else if (i == 3)
            {
                if (direction == FloorIntVector2.SOUTH)
                {
                    matchingCornerIndex1 = 2;
                    matchingDir = FloorIntVector2.EAST;
                }
                else if (direction == FloorIntVector2.EAST)
                {
                    matchingCornerIndex1 = 1;
                    matchingDir = FloorIntVector2.SOUTH;
                }
            }
            Debug.LogFormat("matchingCornerIndex1: {0}", matchingCornerIndex1);
            Debug.LogFormat("matchingDir: {0}", matchingDir);
            FloorTileLayer matchingLayer1 = Game.instance.floorData.GetFloorTileLayerByType(coord + matchingDir, FloorTileLayer.Type.LAND);
            matchingLayer1.SetCornerHeight(owner, matchingCornerIndex1, baseHeight, false, false, false);
            matchingLayer1.ConfirmUpperHeights();
            Debug.LogFormat("SET [{0}] corner:{1}, to: {2}", matchingLayer1.coord, matchingCornerIndex1, baseHeight);

            Debug.LogFormat("AFTER SET adjLayer: {0}", matchingLayer1);
        }
    }

    #endregion Private Methods

    #region ISerialisable

    public override string ToString()
    {
        return "[Tunnel()]";
    }

    /// <summary>
    /// Segment uids are written ahead of the base Entity fields, the same order Deserialise reads
    /// them.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        // When serialising, encode Entity references as uIds
        offset = DataEncoder.EncodeEntities(segments, buffer, offset);

        // Serialise the rest of serialisable Members
        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// Fills only ppSegmentUIds; segments stays unchanged until OnPostDeserialise runs.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset)
    {
        // When deserialising, decode as uIds, THEN use GetEntityByUId post-deserialisation to extract the actual Entity instances
        offset = DataEncoder.DecodeEntities(out ppSegmentUIds, buffer, offset);

        // Deserialise the rest of serialisable Members
        return base.Deserialise(buffer, offset);
    }

    #endregion ISerialisable
}
