/*
 * Handles the input mode for placing and removing one-way signals on tracks. A plain click selects
 * an eligible track, one with no platforms and no direction set, and marks its north and south
 * track neighbours as selectable. A second click on either neighbour records a user command that
 * gives the selected track a direction, then clears the selection. A Shift-click records the same
 * command with a zero direction to remove a signal. Every frame UpdateHighlight sends hover events
 * to the track under the cursor, and prevHoverTrack carries that hover across frames so events go
 * out only on change.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputPlaceSignalState : InputBaseState
{
    /// <summary>
    /// Shift state from the last frame, compared in Update to notice a switch between removal and
    /// placement hovering.
    /// </summary>
    private bool prevIsShiftDown;

    private EntityRender currentEntityRender;

    private List<FloorTileLayer> toHighlightLayers = new List<FloorTileLayer>();


    /// <summary>
    /// Track that last received hover events; the next frame compares against it so events are sent
    /// only when the hovered track changes, and its hover flags are undone on change or Exit.
    /// </summary>
    private Track prevHoverTrack;

    /// <summary>
    /// Track picked by the first click; while it is set, plain clicks try to place a signal instead
    /// of selecting.
    /// </summary>
    private Track selectedTrack;
    /// <summary>
    /// North and south neighbours of selectedTrack by local connection; either may be null, and
    /// both stay flagged as valid direction targets until unselection.
    /// </summary>
    private Track selectedDirectionTrack1;
    private Track selectedDirectionTrack2;




    public InputPlaceSignalState(InputManager.InputMode inputMode, bool isDebug)
        : base(inputMode, isDebug)
    {

    }

    public override void UnInitGame()
    {
        base.UnInitGame();

        UnselectTrack();
        currentEntityRender = null;
        prevHoverTrack = null;
    }

    /// <summary>
    /// The first cancel only drops a selected track and keeps the state; with nothing selected the
    /// state may be left.
    /// </summary>
    public override bool Cancel()
    {
        if(selectedTrack != null)
        {
            UnselectTrack();
            return false;
        }

        return true;
    }

    public override void Enter()
    {

    }

    public override void OnLeftMouseDown()
    {
        // Shift takes priority: it removes a signal whether or not a track is selected, and any
        // selection is kept.
        if(IsShiftPressed())
        {
            TryRemoveSignal();
        }
        else
        {
            if(selectedTrack != null)
            {
                TryPlaceSignal();
            }
            else
            {
                TrySelectTrack();
            }
        }

    }

    public override void Update()
    {
        bool isShiftDown = IsShiftPressed();

        UpdateHighlight(isShiftDown != prevIsShiftDown);

        // Stored after the call so the next frame can tell whether Shift changed.
        prevIsShiftDown = isShiftDown;
    }

    public override void Exit()
    {
        base.Exit();
        prevIsShiftDown = false;
        // Undoes every hover flag and hover event on the last hovered track, since no later
        // UpdateHighlight will clear them.
        if( prevHoverTrack != null)
        {
            prevHoverTrack.isHoverOneWayDirection = false;
            prevHoverTrack.isSettingOneWayDirection = false;
            prevHoverTrack.AddEvent(EntityEvent.Type.TrackOneWaySignalChanged);
            prevHoverTrack.AddEvent(EntityEvent.Type.DestroyOneWaySignalHover, 0);
        }
        prevHoverTrack = null;

        UnselectTrack();
    }

    private Entity GetCurrentEntity()
    {
        if (currentEntityRender != null)
        {
            if(ResourceSingleton<DevTools>.Instance.isOn && currentEntityRender.entity == null)
            {
                Debug.Log("null entity for render:" + currentEntityRender);
                
            }

            if(currentEntityRender.entity != null && currentEntityRender.entity.IsManuallyDestroyable())
            {
                return currentEntityRender.entity;
            }
            
        }
        if (currentFloorTileLayer != null)
        {
            if (currentFloorTileLayer.occupier != null)
            {
                return currentFloorTileLayer.occupier;
            }

            if (currentFloorTileLayer.roads.Count > 0)
            {
                return currentFloorTileLayer.roads[0];
            }
        }

        return null;
    }

    private void UpdateHighlight(bool isForce = false)
    {
        Track newHoverTrack = null;

        // In removal mode only a track that already has a direction is hovered; the removal hover
        // event is turned on for it and off for the previous track.
        if (IsShiftPressed())
        {
            if (GetEntityRenderAtInputPosition(out currentEntityRender))
            {
                if (currentEntityRender.entity.type == EntityInfo.Type.TRACK)
                {
                    Track addedTrack = currentEntityRender.entity as Track;

                    if(addedTrack.oneWayDirection != FloorIntVector2.ZERO)
                    {
                        newHoverTrack = addedTrack;
                    }
                }
            }

            if(prevHoverTrack != newHoverTrack)
            {
                if (newHoverTrack != null)
                {
                    newHoverTrack.AddEvent(EntityEvent.Type.DestroyOneWaySignalHover, 1);
                }
                if (prevHoverTrack != null)
                {
                    prevHoverTrack.AddEvent(EntityEvent.Type.DestroyOneWaySignalHover, 0);
                    prevHoverTrack.isHoverOneWayDirection = false;
                    prevHoverTrack.AddEvent(EntityEvent.Type.TrackOneWaySignalChanged);
                }
            }

            prevHoverTrack = newHoverTrack;
        }
        else
        {
            if (GetEntityRenderAtInputPosition(out currentEntityRender))
            {
                if (currentEntityRender.entity.type == EntityInfo.Type.TRACK)
                {
                    Track addedTrack = currentEntityRender.entity as Track;

                    // Without a selection, only tracks that could be selected are hovered,
                    // matching TrySelectTrack; with a selection, only the north or south neighbour
                    // that a click could use.
                    if (selectedTrack == null)
                    {
                        if (addedTrack.platformNeighbourData.platforms.Count == 0 && addedTrack.oneWayDirection == FloorIntVector2.ZERO)
                        {
                            newHoverTrack = addedTrack;
                        }
                    }
                    else if (selectedTrack.GetTrackNeighbourByLocalConnection(FloorIntVector2.NORTH) == addedTrack)
                    {
                        newHoverTrack = addedTrack;
                    }
                    else if (selectedTrack.GetTrackNeighbourByLocalConnection(FloorIntVector2.SOUTH) == addedTrack)
                    {
                        newHoverTrack = addedTrack;
                    }
                }
            }

            if (prevHoverTrack != newHoverTrack)
            {
                if (newHoverTrack != null)
                {
                    if (selectedTrack != null)
                    {
                        newHoverTrack.AddEvent(EntityEvent.Type.SelectableHover, 1);
                    }
                    // The direction-hover flag marks a selection candidate, so it is true only
                    // while nothing is selected; selectable hover is sent only for neighbour
                    // targets.
                    newHoverTrack.isHoverOneWayDirection = (selectedTrack == null);
                    newHoverTrack.AddEvent(EntityEvent.Type.TrackOneWaySignalChanged);
                }
                if (prevHoverTrack != null)
                {
                    // The previous track is cleared of every hover kind, because it may have been
                    // hovered in either Shift mode.
                    prevHoverTrack.isHoverOneWayDirection = false;
                    prevHoverTrack.AddEvent(EntityEvent.Type.SelectableHover, 0);

                    prevHoverTrack.AddEvent(EntityEvent.Type.TrackOneWaySignalChanged);
                    prevHoverTrack.AddEvent(EntityEvent.Type.DestroyOneWaySignalHover, 0);
                }
            }

            prevHoverTrack = newHoverTrack;
        }


    }

    private void TryRemoveSignal()
    {
        Track track = null;

        // The track comes from the rendered entity under the cursor; only when no render is hit
        // does it fall back to a track occupying the hovered tile, and a hit on a non-track entity
        // yields none.
        if (GetEntityRenderAtInputPosition(out currentEntityRender))
        {
            if(currentEntityRender.entity.type == EntityInfo.Type.TRACK)
            {
                track = currentEntityRender.entity as Track;
            }
        }
        else if(currentFloorTileLayer != null)
        {
            currentFloorTileLayer.HasOccupier(out track);
            
        }

        if (track == null)
        {
            return;
        }

        // Removal is a direction-change command with a zero direction, recorded for the local
        // player.
        Game.instance.RecordUserCommand(new ChangeTrackOneWaySignalUserCommand(track, FloorIntVector2.ZERO), Player.me);

    }

    private void TrySelectTrack()
    {
        Track track = null;

        if (GetEntityRenderAtInputPosition(out currentEntityRender))
        {
            if (currentEntityRender.entity.type == EntityInfo.Type.TRACK)
            {
                track = currentEntityRender.entity as Track;
            }
        }
        else if (currentFloorTileLayer != null)
        {
            currentFloorTileLayer.HasOccupier(out track);

        }

        if (track == null)
        {
            return;
        }

        // Tracks next to a platform or already holding a direction cannot be selected, the same
        // rule the hover uses.
        if(track.platformNeighbourData.platforms.Count > 0 || track.oneWayDirection != FloorIntVector2.ZERO)
        {
            return;
        }


        selectedTrack = track;
        selectedTrack.isSettingOneWayDirection = true;
        selectedTrack.AddEvent(EntityEvent.Type.TrackOneWaySignalChanged);

        // Looked up by local connection, so the two targets follow the track's own orientation; a
        // missing neighbour stays null and gets no selectable event.
        selectedDirectionTrack1 = selectedTrack.GetTrackNeighbourByLocalConnection(FloorIntVector2.NORTH);
        if (selectedDirectionTrack1 != null)
        {
            selectedDirectionTrack1.isValidOneWayDirectionNeighbour = true;
            selectedDirectionTrack1.AddEvent(EntityEvent.Type.Selectable, 1);
        }

        selectedDirectionTrack2 = selectedTrack.GetTrackNeighbourByLocalConnection(FloorIntVector2.SOUTH);
        if(selectedDirectionTrack2 != null)
        {
            selectedDirectionTrack2.isValidOneWayDirectionNeighbour = true;
            selectedDirectionTrack2.AddEvent(EntityEvent.Type.Selectable, 1);
        }

    }

    private void UnselectTrack()
    {
        // Reverses each flag and event set by TrySelectTrack and does nothing with no selection,
        // so Cancel, Exit and UnInitGame can call it freely.
        if (selectedTrack != null)
        {
            selectedTrack.isSettingOneWayDirection = false;
            selectedTrack.AddEvent(EntityEvent.Type.TrackOneWaySignalChanged);
            
            selectedTrack = null;
            if (selectedDirectionTrack1 != null)
            {
                selectedDirectionTrack1.isValidOneWayDirectionNeighbour = false;
                selectedDirectionTrack1.AddEvent(EntityEvent.Type.Selectable, 0);
                selectedDirectionTrack1 = null;
            }
            if (selectedDirectionTrack2 != null)
            {
                selectedDirectionTrack2.isValidOneWayDirectionNeighbour = false;
                selectedDirectionTrack2.AddEvent(EntityEvent.Type.Selectable, 0);
                selectedDirectionTrack2 = null;
            }

        }

    }

    private void TryPlaceSignal()
    {
        Track track = null;

        if (GetEntityRenderAtInputPosition(out currentEntityRender))
        {
            if (currentEntityRender.entity.type == EntityInfo.Type.TRACK)
            {
                track = currentEntityRender.entity as Track;
            }
        }
        else if (currentFloorTileLayer != null)
        {
            currentFloorTileLayer.HasOccupier(out track);

        }

        if (track == null)
        {
            return;
        }


        // The direction points away from the clicked neighbour: clicking the north neighbour gives
        // SOUTH, the south one gives NORTH; any other track leaves ZERO, and the click is ignored
        // with the selection kept.
        FloorIntVector2 directionRef = FloorIntVector2.ZERO;
        if (selectedTrack.GetTrackNeighbourByLocalConnection(FloorIntVector2.NORTH) == track)
        {
            directionRef = FloorIntVector2.SOUTH;
        }
        else if (selectedTrack.GetTrackNeighbourByLocalConnection(FloorIntVector2.SOUTH) == track)
        {
            directionRef = FloorIntVector2.NORTH;
        }

        if(directionRef == FloorIntVector2.ZERO)
        {
            return;
        }

        // selectedTrack is non-null here, as OnLeftMouseDown calls this only while a track is
        // selected; after recording, UnselectTrack clears the neighbours and the selection.
        selectedTrack.isSettingOneWayDirection = false;
        Game.instance.RecordUserCommand(new ChangeTrackOneWaySignalUserCommand(selectedTrack, directionRef), Player.me);

        UnselectTrack();

    }
}
