/*
 * Marks a platform structure as the neighbour of the track lying behind it, one level below. On
 * creation and destruction it finds that track with GetAdjacentTracks and adds or removes itself
 * as the track's platform neighbour. IsTrackAdjacent repeats the same lookup to test one given
 * layer.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrainPlatformLayer : Structure
{
    public override void OnCreation(Player owner, Building parentBuilding, FloorTileLayer layer, FloorIntVector2 rotation)
    {
        base.OnCreation(owner, parentBuilding, layer, rotation);

        // The list comes from a shared pool and is handed back with Release once the tracks have
        // been notified.
        List<Track> matchedTracks = ReusableData.GetTrackList();
        GetAdjacentTracks(matchedTracks);

        Debug.LogFormat("---- layer: {0}, tracks: {1}", layer.coord, matchedTracks.PrintList());

        for (int t = matchedTracks.Count; t-- > 0;)
        {
            matchedTracks[t].AddPlatformNeighbour(this);
        }

        ReusableData.Release(matchedTracks);
    }

    protected override void OnDestroy()
    {
        List<Track> matchedTracks = ReusableData.GetTrackList();
        GetAdjacentTracks(matchedTracks);

        for (int t = matchedTracks.Count; t-- > 0;)
        {
            matchedTracks[t].RemovePlatformNeighbour(this);
        }

        ReusableData.Release(matchedTracks);

        // Tracks are unlinked before the base teardown runs, while occupierData is presumably
        // still in place for the lookup.
        base.OnDestroy();
    }

    /// <summary>
    /// The result type is always None, and the platform always refuses removal.
    /// </summary>
    public override bool CanRemove(out ValidityResultType resultType)
    {
        resultType = ValidityResultType.None;

        return false;
    }

    /// <summary>
    /// Appends to matchList without clearing it. Only the direction opposite the platform's
    /// rotation is checked, so at most one track is added per call. When checkHeights is false, a
    /// track at any height below the platform's top height counts.
    /// </summary>
    public void GetAdjacentTracks(List<Track> matchList, bool checkHeights = true)
    {
        int requiredHeightOffset = GetInfo<TrainPlatformInfo>().heightOffset;

        List<FloorIntVector2> directions = FloorIntVector2.GetDirections();
        for (int d = directions.Count; d-- > 0;)
        {
            if (directions[d] == FloorIntVector2.Reverse(occupierData.rotation))
            {
                FloorTileLayer layer = Game.instance.floorData.GetFloorTileLayerBelow(occupierData.mainBaseLayer.coord + directions[d], occupierData.mainBaseLayer.topHeight);
                if (layer != null)
                {
                    if (layer.HasOccupier(out Track track))
                    {
                        // The platform's top must sit exactly heightOffset above the track's top.
                        // For example, with a platform top of 3 and an offset of 1, a track
                        // topping at 2 matches, but one topping at 1 does not.
                        if (!checkHeights || occupierData.mainBaseLayer.topHeight - layer.topHeight == requiredHeightOffset)
                        {
                            matchList.Add(track);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the same lookup as GetAdjacentTracks with the height check always on. It returns true
    /// only if the given layer's occupier is the track found behind the platform.
    /// </summary>
    public bool IsTrackAdjacent(FloorTileLayer layer)
    {
        int requiredHeightOffset = GetInfo<TrainPlatformInfo>().heightOffset;

        List<FloorIntVector2> directions = FloorIntVector2.GetDirections();
        for (int d = directions.Count; d-- > 0;)
        {
            if (directions[d] == FloorIntVector2.Reverse(occupierData.rotation))
            {
                FloorTileLayer floorBelowLayer = Game.instance.floorData.GetFloorTileLayerBelow(occupierData.mainBaseLayer.coord + directions[d], occupierData.mainBaseLayer.topHeight);
                if (floorBelowLayer != null)
                {
                    if (floorBelowLayer.HasOccupier(out Track track))
                    {
                        if (occupierData.mainBaseLayer.topHeight - floorBelowLayer.topHeight == requiredHeightOffset)
                        {
                            if (layer.occupier == track)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("TrainPlatform[{0}] {1}", uid, occupierData != null && occupierData.mainBaseLayer != null ? occupierData.mainBaseLayer.coord.ToString() : "-");
    }
}
