using System;
using System.Collections.Generic;
using UnityEngine;

// Increment when you modify this class
#if UNITY_EDITOR
[RCS_FileHash("704a257eed482399940e626b103525f8")]
#endif


/*
Component which controls the time between an TrainEntity moving between Tracks.
• Updates the currentTrackSubLoc and previousTrack temporary variables.
**/
public class TrainLocomotorData : EntityDataComponent
{
    #region Variables
    public TrackSubLocation currentTrackSubLoc;
    public bool isMovingForwards = true;
    public float currentTrackProgress;
    public float currentTrackLength = 1;
    private Track previousTrack;

    public List<TrackSubLocation> trackRouteSequence = new List<TrackSubLocation>();
    private float currentSpeed;
    public float currentRouteLength;

    private float maxSpeed = -1;
    private float speedFactor = 1f;
    private float acceleration;
    private float finalCalculatedSpeed;
    private float minSpeedFactor = 0.4f;

    private int curCoordX;
    private int curCoordY;
    public TrainEntity trainEntity;
    private FloorTile.FogOfWar prevFogOfWar;
    private int lastGameTick;
    private int debugCount;
    private Track debugCurrent;
    private Track debugTarget;
    private Track debugUltimateTarget;
    private bool isDebug;
    #endregion

    public TrainLocomotorData()
    {
        typeId = TypeID.Train_Locomotor;
    }

    public override void OnCreation(Entity entity)
    {
        this.trainEntity = entity as TrainEntity;
        base.OnCreation(entity);
    }

    /// <summary>Called immediately after entity creation.</summary>
    public void OnCustomCreation(Track track, FloorIntVector2 trackEntryDirection)
    {
        SetInstantlyToTrack(track, trackEntryDirection);

        RefreshSpeed();
    }

    /// <summary>Called only in deserialisation process, after OnCreation.</summary>
    public override void OnPostDeserialise(Entity entity)
    {
        this.trainEntity = entity as TrainEntity;
        base.OnPostDeserialise(entity);
        if (maxSpeed < 0)
        {
            maxSpeed = GetInfo<TrainLocomotorDataInfo>().maxSpeed;
            acceleration = maxSpeed * GetInfo<TrainLocomotorDataInfo>().accelerationFactor;
        }
        // Uses local instances to compare against the lookup dictionary and reassigned the object refs if necessary
        currentTrackSubLoc.OnPostDeserialise();
        SetCurrentTrack(currentTrackSubLoc);
        int t = trackRouteSequence.Count;
        int count = t;
        for (int i = 0; i < count; i++)
        {
            trackRouteSequence[i].OnPostDeserialise();
        }
    }

    public void OnPostDeserialise2()
    {
        CheckVisibility();
    }

    public override void OnDestroy()
    {
        currentTrackSubLoc.track.RemoveOccupyingTrainEntity(entity as TrainEntity);
        base.OnDestroy();
    }

    public void RefreshSpeed()
    {
        var mul =  trainEntity.ownerData.owner.GetVehicleSpeedMultiplier();
        var loadFactor = trainEntity.parentTrain.GetAmountFull() * GetInfo<TrainLocomotorDataInfo>().fullLoadSpeedReduction;
        maxSpeed = GetInfo<TrainLocomotorDataInfo>().maxSpeed * mul;
        acceleration = maxSpeed * GetInfo<TrainLocomotorDataInfo>().accelerationFactor * (mul - loadFactor);
    }

    private void OnTrackChanged()
    {
        RefreshHighlights();
    }

    #region MovementAndExploration

    public void SetInstantlyToTrack(Track track, FloorIntVector2 trackEntryDirection)
    {
        Debug.Log("#TRAIN LOC# [" + this.entity + "] SetInstantlyToTrack - track:" + track + ", trackEntryDirection:" + trackEntryDirection);
        if (trackEntryDirection == FloorIntVector2.SOUTH)
        {
            currentTrackProgress = 0.5f + (trainEntity.type == EntityInfo.Type.TRAIN_ENGINE ? -0.5f : 0f);
        }
        else
        {
            currentTrackProgress = track.GetInfo().trackLength - 0.5f + (trainEntity.type == EntityInfo.Type.TRAIN_ENGINE ? 0.5f : 0f);
        }
        SetCurrentTrack(new TrackSubLocation { track = track, entryDirection = trackEntryDirection, targetProgress = trackEntryDirection == FloorIntVector2.SOUTH ? track.GetInfo().trackLength : 0f });
    }

    public void SetTrackSequence(List<Track> trackRoute, bool isForward)
    {
        isMovingForwards = isForward;

        ClearTrackSubSequence();
        int startingIndex = 0;
        if (trackRoute[0] == currentTrackSubLoc.track)
        {
            startingIndex = 1;
        }
        FloorIntVector2 combinedEntryDir = FloorIntVector2.Reverse(currentTrackSubLoc.track.GetLocalDirectionOfNeighbour(trackRoute[startingIndex]));

        currentTrackSubLoc.entryDirection = combinedEntryDir;
        if (combinedEntryDir == FloorIntVector2.SOUTH)
        {
            currentTrackSubLoc.targetProgress = currentTrackSubLoc.track.GetInfo().trackLength;
        }
        else
        {
            currentTrackSubLoc.targetProgress = 0f;
        }

        var trackRouteCount = trackRoute.Count;
        float currentRouteLengthAdjustment = 0f;
        // Loop and set between all the tracks
        for (int i = startingIndex; i < trackRouteCount - 1; i++)
        {

            if (i == startingIndex)
            {
                combinedEntryDir = trackRoute[i].GetLocalDirectionOfNeighbour(currentTrackSubLoc.track);
            }
            else
            {
                combinedEntryDir = trackRoute[i].GetLocalDirectionOfNeighbour(trackRoute[i - 1]);
            }
            var newSubLoc = ReusableData.GetTrackSubLocation();
            newSubLoc.track = trackRoute[i];
            newSubLoc.entryDirection = combinedEntryDir;
            newSubLoc.targetProgress = combinedEntryDir == FloorIntVector2.SOUTH ? trackRoute[i].GetInfo().trackLength : 0f;
            trackRouteSequence.Add(newSubLoc);
            currentRouteLengthAdjustment += trackRoute[i].GetInfo().trackLength;
        }

        combinedEntryDir = trackRoute[trackRoute.Count - 1].GetLocalDirectionOfNeighbour(trackRoute[trackRoute.Count - 2]);
        // Setup final subloc - same direction, but not into the centre but rather the track side that connects to the next track
        if (trainEntity.type == EntityInfo.Type.TRAIN_ENGINE)
        {
            var finalSubLoc = ReusableData.GetTrackSubLocation();
            finalSubLoc.track = trackRoute[trackRoute.Count - 1];
            finalSubLoc.entryDirection = combinedEntryDir;
            finalSubLoc.targetProgress = (combinedEntryDir == FloorIntVector2.SOUTH && isMovingForwards) ||
                                         (combinedEntryDir == FloorIntVector2.NORTH && !isMovingForwards) ? 0f : 1f;
            trackRouteSequence.Add(finalSubLoc);
        }
        else
        {
            var finalSubLoc = ReusableData.GetTrackSubLocation();
            finalSubLoc.track = trackRoute[trackRoute.Count - 1];
            finalSubLoc.entryDirection = combinedEntryDir;
            finalSubLoc.targetProgress = combinedEntryDir == FloorIntVector2.SOUTH ? trackRoute[trackRoute.Count - 1].GetInfo().trackLength * 0.5f
                : trackRoute[trackRoute.Count - 1].GetInfo().trackLength - (trackRoute[trackRoute.Count - 1].GetInfo().trackLength * 0.5f);
            trackRouteSequence.Add(finalSubLoc);
        }
        currentRouteLength = trackRoute.Count ;
    }

    public float GetWholeProgress()
    {
        if (currentRouteLength > 0)
        {
            return trackRouteSequence.Count / currentRouteLength;
        }
        return 0f;
    }

    public float GetProgress()
    {
        return currentTrackProgress / currentTrackLength;
    }

    protected void GoToNextTrack(float overspill = 0)
    {
        if (isDebug)
        {
            SetLayerDebugSpheres();
        }

        if (trackRouteSequence.Count > 0)
        {
            var newSubLoc = trackRouteSequence[0];
            if (newSubLoc.track.IsBlocked(trainEntity.parentTrain))
            {
                trainEntity.parentTrain.OnBlocked(newSubLoc.track);
                return;
            }
            SetCurrentTrack(newSubLoc);
            currentTrackLength = currentTrackSubLoc.track.GetInfo().trackLength;
            if (currentTrackSubLoc.entryDirection == FloorIntVector2.SOUTH)
            {
                currentTrackProgress = overspill;
            }
            else
            {
                currentTrackProgress = currentTrackLength - overspill;
            }
            trackRouteSequence.RemoveAt(0);
        }
        // Need to stop travelling as soon as the track runs out, because we are at the destination
        else
        {
            ReachDestination();
        }
    }

    private void SetCurrentTrack(TrackSubLocation trackSubLoc)
    {
        if (currentTrackSubLoc != null)
        {
            previousTrack = currentTrackSubLoc.track;
        }

        currentTrackSubLoc = trackSubLoc;

        if (previousTrack != currentTrackSubLoc.track)
        {
            if (previousTrack != null)
            {
                previousTrack.RemoveOccupyingTrainEntity(trainEntity);
            }
            currentTrackSubLoc.track.AddOccupyingTrainEntity(trainEntity);
            if (onNewTrack != null)
            {
                onNewTrack.Invoke(currentTrackSubLoc.track);
            }
        }
        CheckVisibility();
        OnTrackChanged();
    }

    public event Action<Track> onNewTrack;

    public void CheckVisibility()
    {
        FloorTile.FogOfWar fogOfWar = FloorTile.FogOfWar.VISIBLE;
        if (currentTrackSubLoc.track != null)
        {
            fogOfWar = currentTrackSubLoc.track.occupierData.mainBaseLayer.parentTile.GetFogOfWar(Player.me);
        }
        if (fogOfWar != prevFogOfWar)
        {
            if (fogOfWar == FloorTile.FogOfWar.HIDDEN)
            {
                entity.DestroyRender();
            }
            else
            {
                entity.CreateRender();
            }
            prevFogOfWar = fogOfWar;
        }
    }

    public void ForceReachDestination()
    {
        ReachDestination();
    }

    private void ReachDestination()
    {
        if (lastGameTick == Game.instance.gameTick)
        {
            debugCount++;
            if (debugCount > 3)
            {
                return;
            }
        }
        else
        {
            debugCount = 0;
        }
        lastGameTick = Game.instance.gameTick;
        currentSpeed = 0f;
        entity.ReachDestination();
    }

    #endregion

    private float CalculateFinalSpeedFactor()
    {
        currentSpeed += acceleration;
        if (currentSpeed > maxSpeed)
        {
            currentSpeed = maxSpeed;
        }
        finalCalculatedSpeed = currentSpeed * speedFactor;
        return finalCalculatedSpeed;
    }

    private void ClearTrackSubSequence()
    {
        int count = trackRouteSequence.Count;
        while (count-- > 0)
        {
            trackRouteSequence[count].Release();
        }
        trackRouteSequence.Clear();
    }

    public void Stop()
    {
        ClearTrackSubSequence();
        currentSpeed = 0f;
    }

    public void Pause()
    {
        currentSpeed = 0f;
    }

    public void Resume()
    {
        GoToNextTrack();
    }

    public float CalculateSpeed()
    {
        return CalculateFinalSpeedFactor();
    }


    public float GetSpeed() { return finalCalculatedSpeed; }

    public void CustomUpdate(float speed)
    {
        currentTrackProgress += speed * (currentTrackSubLoc.entryDirection == FloorIntVector2.SOUTH ? 1f : -1f);

        if (currentTrackSubLoc.entryDirection == FloorIntVector2.SOUTH)
        {
            if (currentTrackProgress >= currentTrackSubLoc.targetProgress)
            {
                GoToNextTrack(currentTrackProgress - currentTrackSubLoc.targetProgress);
            }
        }
        else
        {
            if (currentTrackProgress <= currentTrackSubLoc.targetProgress)
            {
                GoToNextTrack(currentTrackSubLoc.targetProgress - currentTrackProgress);
            }
        }
    }

#region Debug

    public void ToggleDebug(bool isOn)
    {
        isDebug = isOn;
        if (isDebug)
        {
            SetLayerDebugSpheres();
        }
    }

    private void ClearHighlights()
    {
        if (debugCurrent != null)
        {
            GameRender.instance.floorRender.GetFloorTileLayerRender(debugCurrent.occupierData.mainBaseLayer).ClearOverlay();
        }
        debugCurrent = null;
    }

    private void SetLayerDebugSpheres()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<DebugSphere>();

        var trackCount = trackRouteSequence.Count;
        while (trackCount-- > 0)
        {
            var worldCoord = trackRouteSequence[trackCount].track.occupierData.mainBaseLayer.coord.ToWorldFloorVector3FromLocoPos();// local == world because active base layer is always 0
            var sphere = ResourceSingleton<AssetPoolManager>.Instance.Get<DebugSphere>();
            sphere.Activate();
            sphere.transform.localScale = Vector3.one * 0.2f;
            GameRender.instance.floorRender.SetGroundLocationRaycast(new Vector3(worldCoord.x, 0, worldCoord.y), sphere.transform, 5000, false);
        }
    }

    private void RefreshHighlights()
    {
        if (!isDebug)
        {
            return;
        }

        ClearHighlights();

        if (currentTrackSubLoc != null)
        {
            debugCurrent = currentTrackSubLoc.track;
            GameRender.instance.floorRender.GetFloorTileLayerRender(debugCurrent.occupierData.mainBaseLayer).SetOverlay(TerrainOverlayTypeId.DEBUG_UNIT_CURRENT);
        }
    }

    #endregion

    #region Serialisation

    public override string ToString()
    {
        return base.ToString() + "__EntityLocomotorData";
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeObj(this.currentTrackSubLoc, buffer, offset);
        offset = DataEncoder.EncodeList<TrackSubLocation>(this.trackRouteSequence, buffer, offset);
        offset = DataEncoder.Encode(this.currentTrackProgress, buffer, offset);
        offset = DataEncoder.Encode(this.currentTrackLength, buffer, offset);
        offset = DataEncoder.Encode(this.currentRouteLength, buffer, offset);
        offset = DataEncoder.Encode(this.currentSpeed, buffer, offset);
        offset = DataEncoder.Encode(this.maxSpeed, buffer, offset);
        offset = DataEncoder.Encode(this.acceleration, buffer, offset);
        offset = DataEncoder.Encode(this.isMovingForwards, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeObj<TrackSubLocation>(out this.currentTrackSubLoc, buffer, offset);
        offset = DataEncoder.DecodeList<TrackSubLocation>(out this.trackRouteSequence, buffer, offset);
        offset = DataEncoder.Decode(out this.currentTrackProgress, buffer, offset);
        offset = DataEncoder.Decode(out this.currentTrackLength, buffer, offset);
        if (Mathf.Approximately(this.currentTrackLength, 0))
        {
            this.currentTrackLength = 1;
        }
        offset = DataEncoder.Decode(out this.currentRouteLength, buffer, offset);
        if (Game.instance.currentBundleVersion >= 285)
        {
            offset = DataEncoder.Decode(out this.currentSpeed, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 533)
        {
            offset = DataEncoder.Decode(out this.maxSpeed, buffer, offset);
            offset = DataEncoder.Decode(out this.acceleration, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 665)
        {
            offset = DataEncoder.Decode(out this.isMovingForwards, buffer, offset);
        }
        return base.Deserialise(buffer, offset);
    }

    #endregion
}
