/*
 * Draws a track piece and its pooled extras: buffer markers at the north or south ends that have
 * no track neighbour, and a one-way signal while a direction is set, being chosen or hovered.
 * OnCreation places a temporary track at its proposed height and stops there. A placed track sits
 * at its base layer's low height and gets its buffers and signal. Later changes arrive as entity
 * events, and each event reruns only the matching update. Each extra lives in one field, is
 * fetched only when that field is null, and is handed back to the pool in Reset.
 */
using UnityEngine;

public class TrackRender : EntityRender
{
    public Transform unconnectedMarkerNorthTfm;
    public Transform unconnectedMarkerSouthTfm;

    /// <summary>
    /// Null means that end is connected or no buffer has been fetched yet.
    /// </summary>
    private TrackBufferRender bufferNorthRender;
    private TrackBufferRender bufferSouthRender;

    public Transform oneWaySignalTfm;
    private TrackOneWaySignalRender oneWaySignalRender;
    private Outline oneWaySignalOutline;

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        var track = entity as Track;

        // A temporary track is only placed; buffers and signal are skipped, so a preview fetches
        // no pooled extras.
        if (track.state == Track.State.TEMPORARY)
        {
            OnTempPositionUpdated();
        }
        else
        {
            OnPositionUpdated();
            UpdateTrackBuffers();
            UpdateTrackOneWaySignal();
        }
    }

    public override void Reset()
    {
        // Every held item goes back to the pool and its field is nulled before the base reset, so
        // a reused render starts bare.
        if (bufferNorthRender != null)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(bufferNorthRender);
            bufferNorthRender = null;
        }

        if (bufferSouthRender != null)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(bufferSouthRender);
            bufferSouthRender = null;
        }

        if (oneWaySignalRender != null)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(oneWaySignalRender);
            oneWaySignalRender = null;
        }

        base.Reset();
    }

    protected override void OnPositionUpdated()
    {
        var track = entity as Track;

        // Without occupier data or a base layer, the transform is left where it was.
        if (track.occupierData == null || track.occupierData.mainBaseLayer == null)
        {
            return;
        }

        GameRender.instance.floorRender.SetGroundLocationDirect(transform, track.occupierData.mainBaseLayer, track.occupierData.mainBaseLayer.lowHeight);
        transform.rotation = Quaternion.Euler(new Vector3(0, track.occupierData.rotation.ConvertToDegrees(), 0));
    }

    protected override void OnTempPositionUpdated()
    {
        var track = entity as Track;

        if (track.tempOccupierData == null || track.tempOccupierData.mainBaseLayer == null)
        {
            return;
        }

        // Unlike OnPositionUpdated, the height comes from the track's proposed height rather than
        // the layer's low height.
        GameRender.instance.floorRender.SetGroundLocationDirect(transform, track.tempOccupierData.mainBaseLayer, track.proposedHeight);
        transform.rotation = Quaternion.Euler(new Vector3(0, track.tempOccupierData.rotation.ConvertToDegrees(), 0));
    }

    private void UpdateTrackBuffers()
    {
        var track = entity as Track;

        var northNeighbour = track.GetTrackNeighbourByLocalConnection(FloorIntVector2.NORTH);

        // A neighbour at this end returns any buffer held there; a null neighbour means the end is
        // open and needs one.
        if (northNeighbour != null)
        {
            if (bufferNorthRender != null)
            {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem(bufferNorthRender);
                bufferNorthRender = null;
            }
        }
        else
        {
            // Fetching only when none is held keeps repeated neighbour events from stacking
            // buffers.
            if (bufferNorthRender == null)
            {
                bufferNorthRender = ResourceSingleton<AssetPoolManager>.Instance.Get<TrackBufferRender>();
                bufferNorthRender.Activate(unconnectedMarkerNorthTfm);
            }
        }

        var southNeighbour = track.GetTrackNeighbourByLocalConnection(FloorIntVector2.SOUTH);

        if (southNeighbour != null)
        {
            if (bufferSouthRender != null)
            {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem(bufferSouthRender);
                bufferSouthRender = null;
            }
        }
        else
        {
            if (bufferSouthRender == null)
            {
                bufferSouthRender = ResourceSingleton<AssetPoolManager>.Instance.Get<TrackBufferRender>();
                bufferSouthRender.Activate(unconnectedMarkerSouthTfm);
            }
        }
    }

    protected override void OnSelectableUpdated(int infoInt)
    {
        // Any positive info value switches the valid-selection outline on; zero or less passes
        // false.
        ToggleOutline(infoInt > 0, OutlineMode.VALID_SELECTION);
    }

    private void UpdateTrackOneWaySignal()
    {
        var track = entity as Track;

        var oneWaySignalDir = track.oneWayDirection;
        var settingState = track.isSettingOneWayDirection;
        var hoverState = track.isHoverOneWayDirection;

        // A ZERO direction with neither flag set means no signal is needed, so any held item
        // returns to the pool.
        if (oneWaySignalDir == FloorIntVector2.ZERO && !settingState && !hoverState)
        {
            if (this.oneWaySignalRender != null)
            {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem(oneWaySignalRender);
                oneWaySignalRender = null;
            }
        }
        else
        {
            if (oneWaySignalRender == null)
            {
                oneWaySignalRender = ResourceSingleton<AssetPoolManager>.Instance.Get<TrackOneWaySignalRender>();
                oneWaySignalRender.Activate(oneWaySignalTfm);
            }

            // Only NORTH turns the signal by 180 degrees; every other direction, including ZERO
            // while setting or hovering, keeps the default facing.
            if (oneWaySignalDir == FloorIntVector2.NORTH)
            {
                oneWaySignalRender.transform.localRotation = Quaternion.Euler(new Vector3(0, -180, 0));
            }
            else
            {
                oneWaySignalRender.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
            }

            // Exactly one group is active: the awaiting group while setting or hovering, and the
            // main group once a direction stands.
            oneWaySignalRender.awaitingDirectionGrp.SetActive(settingState || hoverState);
            oneWaySignalRender.mainGrp.SetActive(!settingState && !hoverState);
        }
    }

    protected override void OnSelectableHover(bool isHover)
    {
        var track = entity as Track;

        // Leaving hover on a valid one-way neighbour restores the valid-selection outline instead
        // of clearing it.
        if (!isHover && track.isValidOneWayDirectionNeighbour)
        {
            ToggleOutline(
                true, 
                OutlineMode.VALID_SELECTION);
        }
        else
        {
            ToggleOutline(
                isHover, 
                isHover ? OutlineMode.SELECTION_HOVER : OutlineMode.NONE);
        }
    }

    private void OnDestroyOneWaySignalHover(bool isOn)
    {
        if (oneWaySignalRender == null)
        {
            if (oneWaySignalOutline != null)
            {
                Destroy(oneWaySignalOutline);
            }
        }
        else
        {
            // With a signal item present, "on" adds the outline once at width 4 and, on every
            // call, recolours it red and forces a refresh; "off" destroys it.
            if (isOn)
            {
                if (oneWaySignalOutline == null)
                {
                    oneWaySignalOutline = oneWaySignalRender.gameObject.AddComponent<Outline>();
                    oneWaySignalOutline.OutlineMode = Outline.Mode.OutlineVisible;
                    oneWaySignalOutline.OutlineWidth = 4;
                }

                oneWaySignalOutline.OutlineColor = Color.red;
                oneWaySignalOutline.forceUpdate = true;
            }
            else
            {
                if (oneWaySignalOutline != null)
                {
                    Destroy(oneWaySignalOutline);
                }
            }
        }
    }

    public override bool ProcessEvent(EntityEvent entityEvent)
    {
        // Events the base handles stay with it; the three track events return true and anything
        // else returns false.
        if (!base.ProcessEvent(entityEvent))
        {
            switch(entityEvent.type)
            {
                case EntityEvent.Type.TrackNeighboursChanged:
                    UpdateTrackBuffers();
                    return true;
                case EntityEvent.Type.TrackOneWaySignalChanged:
                    UpdateTrackOneWaySignal();
                    return true;
                case EntityEvent.Type.DestroyOneWaySignalHover:
                    // A targetInt of 1 turns the hover outline on; any other value turns it off.
                    OnDestroyOneWaySignalHover(entityEvent.targetInt == 1);
                    return true;
            }
        }
        return false;
    }
}
