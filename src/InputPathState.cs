/*
 * Handles the input mode for drawing land routes between floor tiles. Before a route starts,
 * Update re-checks the hovered tile as a start point whenever the cursor moves, showing a start or
 * invalid marker and a tooltip. A left press and release on the same tile calls StartPathDraw;
 * after that, Update drags the route end to the cursor and the next press tries to complete the
 * route. An optional list of filtered coordinates limits valid starts and ends to those tiles and
 * is drawn as extra highlights. All markers share one overlay group that each refresh clears and
 * rebuilds, so the filter highlights are added again at the end of every refresh.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class InputPathState : InputBaseState
{
    /// <summary>
    /// Raised by ChangePathType with the new route type; being static, subscribers hear changes
    /// from any instance of this state.
    /// </summary>
    public static event Action<LandRouteID> onPathTypeChanged;

    /// <summary>
    /// True from a successful StartPathDraw until completion or cancel; it decides whether mouse
    /// input and Update act on the start marker or on the route being drawn.
    /// </summary>
    private bool isDrawing;
    private List<FloorTileLayer> currentHightlightedLayers = new List<FloorTileLayer>();

    //SECTION: Initialization
    private FloorTileLayer lastWaypoint;

    public LandRouteID currentPathType;
    private LandRouteInfo currentPathInfo;
    /// <summary>
    /// Tile under the cursor when the button went down while not drawing; a release over the same
    /// tile starts a route, so a press on one tile and a release on another does nothing.
    /// </summary>
    private FloorTileLayer checkStartMouseDownLayer;
    /// <summary>
    /// Tile currently shown as a valid start, kept so its draw highlight can be switched off before
    /// another tile takes over.
    /// </summary>
    private FloorTileLayer startFloorTileLayer;
    /// <summary>
    /// Set by SetAutoStart and moved into checkStartMouseDownLayer on Enter, so the next button
    /// release over that tile starts a route without a prior press in this state.
    /// </summary>
    private FloorTileLayer autoStartFloorTileLayer;
    /// <summary>
    /// Overlay group 0, taken on Enter and released on Exit; every highlight this state draws goes
    /// through it.
    /// </summary>
    private HighlightOverlayGroup mainOverlayGroup;
    /// <summary>
    /// Handle from the grid overlay manager, kept so the previous grid can be removed; reset to 0
    /// on Exit.
    /// </summary>
    private int gridOverlayId;

    /// <summary>
    /// When non-empty, only tiles at these coordinates may start or end a route; an empty list
    /// means no restriction.
    /// </summary>
    private List<FloorIntVector2> filteredCoords = new List<FloorIntVector2>();
    /// <summary>
    /// Land layers for filteredCoords, built in SetFilteredCoords and drawn as valid-build
    /// highlights.
    /// </summary>
    private List<FloorTileLayer> filteredTargetLayers = new List<FloorTileLayer>();
    private string invalidFilterMsg;
    private string validPathCompleteMsg;

    public InputPathState(InputManager.InputMode inputMode, bool isDebug)
        : base(inputMode, isDebug)
    {

    }

    public override void UnInitGame()
    {
        base.UnInitGame();
        checkStartMouseDownLayer = null;
        currentHightlightedLayers.Clear();
        lastWaypoint = null;
        currentPathInfo = null;
        filteredCoords.Clear();
        filteredTargetLayers.Clear();
    }

    /// <summary>
    /// Returns true when the state may be left. During two tutorial steps cancel is swallowed;
    /// while drawing, the first cancel only drops the route and restores the start marker, so a
    /// second cancel is needed to leave.
    /// </summary>
    public override bool Cancel()
    {
        if(Game.instance.tutorialManager2 != null &&  Game.instance.tutorialManager2.GetCurrentSegment() != null)
        {
            if (Game.instance.tutorialManager2.GetCurrentSegment().dialogueId == TutorialDialogueID.T1_ConnectResidence || Game.instance.tutorialManager2.GetCurrentSegment().dialogueId == TutorialDialogueID.T1_RoadToLumberjackHut2)
            {
                return false;
            }
        }
        
        if (isDrawing)
        {
            CancelPathDraw();
            
            UpdateStartPathHighlight(true);

            return false;
        }


        return true;
    }

    public override void Enter()
    {
        Tooltip2UI.instance.Deactivate();


        // Tooltip texts are localized once per entry rather than each frame; the completion text
        // joins a plain-click line and an Alt-plus-click line with a blank line between them.
        invalidFilterMsg = "PathState_InvalidFilterMsg".Loc();

        validPathCompleteMsg = ReusableData.FormatString(
                                   "{0}\n\n{1}",
                                   ReusableData.FormatString("PathState_ClickToComplete".Loc(), "InputClick".Loc().ToHotmouse()),
                                   ReusableData.FormatString("PathState_ClickToCompleteAndContinue".Loc(), "AltKey".Loc().ToHotkey(), "InputClick".Loc().ToHotmouse()));
            
                                   

        currentPathType = Player.me.GetCurrentPathTypeId();

        if (autoStartFloorTileLayer != null)
        {
            checkStartMouseDownLayer = autoStartFloorTileLayer;
            autoStartFloorTileLayer = null;
        }

		mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);

        SetFilterHighlights();

        // Forced because the cursor may not have moved since entering, and without it no start
        // marker would appear until it did.
        UpdateStartPathHighlight(true);
    }

    public override void Exit()
    {
        
        // Emptying the target layers stops later refreshes from adding the filter highlights
        // again; filteredCoords itself is left unchanged.
        ClearFilterHighlights();

        if(startFloorTileLayer != null)
        {
            startFloorTileLayer.SetDrawHighlight(false, LandRouteID._None);
            startFloorTileLayer = null;
        }

        GameRender.instance.floorRender.gridOverlayRenderManager.ClearById(gridOverlayId);
        gridOverlayId = 0;

        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;

        ClearTreeFade();
        
        base.Exit();

        // Drops any half-drawn route so the game does not keep a temporary route after the state
        // is left.
        CancelFullPathDraw();

    }


    /// <summary>
    /// While drawing, a press completes the route at once; otherwise it only records the tile, and
    /// StartPathDraw waits for the matching release.
    /// </summary>
    public override void OnLeftMouseDown()
    {
        if (isDrawing)
        {
            CompletePathDraw();
        }
        else
        {
            checkStartMouseDownLayer = currentFloorTileLayer;
        }
    }


    public override void OnLeftMouseUp()
    {
        if (isDrawing == false && currentFloorTileLayer == checkStartMouseDownLayer)
        {
            StartPathDraw();
        }
    }

    public override void OnLeftDoubleClick()
    {
    }

    /// <summary>
    /// Only one of the two refreshes runs per frame, depending on isDrawing; each returns early
    /// unless the hovered tile changed.
    /// </summary>
    public override void Update()
    {
        if (isDrawing)
        {
            UpdatePathDraw();
        }
        else
        {
            UpdateStartPathHighlight();
        }

        UpdateGridOverlay();

        UpdateTreeFade();
    }

    public override InputManager.TerrainHitMode GetTerrainHitMode()
    {
        return InputManager.TerrainHitMode.BOTH;
    }

    public void SetAutoStart(FloorTileLayer layer)
    {
        autoStartFloorTileLayer = layer;
    }

    /// <summary>
    /// Also refreshes currentPathInfo, which every tooltip of this state passes along with its
    /// message.
    /// </summary>
    public void ChangePathType(LandRouteID newType)
    {
        currentPathType = newType;
        currentPathInfo = currentPathType.ToInfo();

        if(onPathTypeChanged != null)
        {
            onPathTypeChanged(currentPathType);
        }

    }

    //!SECTION


    //SECTION Highlights and drawing

    private bool ShouldCompletePath()
    {
        Debug.Log("ShouldCompletePath()----IsInvalidFilter():" + IsInvalidFilter().ToString());

        // When a filter is set, a route may end only on a filtered tile, and it may never end on
        // the tile it started from.
        if (IsInvalidFilter() == true)
        {
            return false;
        }

        if (currentFloorTileLayer == startFloorTileLayer)
        {
            return false;
        }

        return true;
    }


    /// <summary>
    /// Re-checks the hovered tile as a route start and redraws the markers; isForce skips the
    /// unchanged-tile early return so state changes show at once.
    /// </summary>
    private void UpdateStartPathHighlight(bool isForce = false)
    {
        if (!hasFloorTileLayerChanged && !isForce)
        {
            return;
        }

        if (currentFloorTileLayer == null)
        {
            return;
        }

        // IsValidPathStartLayer fills reason, and its text becomes the tooltip for an invalid
        // start.
        FloorTileLayerLandRoutePlacementError reason = ReusableData.tempFloorTileLayerLandRoutePlacementError;
        bool isStartValid = Game.instance.floorData.IsValidPathStartLayer(Player.me, currentFloorTileLayer, TerritoryOwnershipRequirementType.PlayerOwned, ref reason);

        if (filteredCoords.Count > 0)
        {
            // Walks the list from the end: with 3 coords, i is tested at 3, 2, 1 and used as 2, 1,
            // 0, stopping at the first match.
            int i = filteredCoords.Count;
            bool hasFilter = false;
            while (i-- > 0)
            {
                if (currentFloorTileLayer.coord == filteredCoords[i])
                {
                    hasFilter = true;
                    break;
                }
            }

            if (!hasFilter)
            {
                isStartValid = false;
                // A tile outside the filter is rejected even when otherwise valid, with the filter
                // error as the tooltip reason.
                reason.type = FloorTileLayerLandRoutePlacementError.Type.InvalidPathFilter;
            }

        }

        // The old start marker is removed before either branch runs, so at most one tile carries
        // the draw highlight.
        if (startFloorTileLayer != null)
        {
            startFloorTileLayer.SetDrawHighlight(false, LandRouteID._None);
            startFloorTileLayer = null;
        }

		// Clearing also removes the filter highlights, which SetFilterHighlights puts back at the
		// end.
		mainOverlayGroup.Clear();

        if (isStartValid)
        {
            startFloorTileLayer = currentFloorTileLayer;
            startFloorTileLayer.SetDrawHighlight(true, currentPathType);

			mainOverlayGroup.Add(currentFloorTileLayer, TerrainOverlayTypeId.BuildStartPath);
			Tooltip2UI.instance.Activate(currentPathInfo, Tooltip2UI.State.START_PATH, ReusableData.FormatString("PathState_ClickToStart".Loc(), "InputClick".Loc().ToHotmouse()));

		}
		else
		{
			mainOverlayGroup.Add(currentFloorTileLayer, TerrainOverlayTypeId.BuildInvalidPath);
			Tooltip2UI.instance.Activate(currentPathInfo, Tooltip2UI.State.INVALID_START_PATH, reason.GetText());
		}

		SetFilterHighlights();

	}

    /// <summary>
    /// Runs the same start and filter checks as UpdateStartPathHighlight, without setting an error
    /// reason, and begins a route only when they pass.
    /// </summary>
    private void StartPathDraw()
    {
        if (currentFloorTileLayer == null)
        {
            return;
        }

        FloorTileLayerLandRoutePlacementError reason = ReusableData.tempFloorTileLayerLandRoutePlacementError;
        bool isStartValid = Game.instance.floorData.IsValidPathStartLayer(Player.me, currentFloorTileLayer, TerritoryOwnershipRequirementType.PlayerOwned, ref reason);

        if (filteredCoords.Count > 0)
        {
            int i = filteredCoords.Count;
            bool hasFilter = false;
            while (i-- > 0)
            {
                if (currentFloorTileLayer.coord == filteredCoords[i])
                {
                    hasFilter = true;
                    break;
                }
            }

            if (!hasFilter)
            {
                isStartValid = false;
            }
        }

        if (isStartValid)
        {
            Game.instance.StartLandRouteDraw(currentPathType, currentFloorTileLayer);
            isDrawing = true;

			DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(AudioManager.instance.placeStartFlagSFX);

			// Forced so the route and its markers appear at once, although the cursor has not
			// moved since the click.
			UpdatePathDraw(true);
        }

    }

    private void SetWaypoint()
    {
		if (currentFloorTileLayer == null)
		{
			return;
		}

        if (filteredCoords.Count > 0)
        {
            return;
        }

        FloorTileLayerLandRoutePlacementError reason = ReusableData.tempFloorTileLayerLandRoutePlacementError;

        if( Game.instance.floorData.IsValidRoadWaypoint(currentFloorTileLayer, ref reason))
        {
            Game.instance.SetPathWaypoint(currentFloorTileLayer);
            lastWaypoint = currentFloorTileLayer;

            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(AudioManager.instance.setWaypointFlagSFX);
        }

    }

    private void UpdatePathDraw(bool isForce = false)
    {
        if (!hasFloorTileLayerChanged && !isForce)
        {
            return;
        }

        if (currentFloorTileLayer == null)
        {
            return;
        }

        // The game rebuilds its temporary route from the start to this tile, given lastWaypoint,
        // and the result is read back from tempDrawingLandRoute.
        Game.instance.UpdatePathEnd(Player.me, currentFloorTileLayer, lastWaypoint);

		mainOverlayGroup.Clear();

        LandRoute drawingRoute = Game.instance.tempDrawingLandRoute;
        // Relies on the route holding at least its start layer once drawing has begun; start and
        // end are its first and last layers.
        FloorTileLayer startLayer = drawingRoute.layers[0];
        FloorTileLayer endLayer = drawingRoute.layers[drawingRoute.layers.Count - 1];

		mainOverlayGroup.Add(startLayer, TerrainOverlayTypeId.BuildValidPath);

        if (IsInvalidFilter() == true)
        {
			mainOverlayGroup.Add(currentFloorTileLayer, TerrainOverlayTypeId.BuildInvalidPath);
			Tooltip2UI.instance.Activate(currentPathInfo, Tooltip2UI.State.INCORRECT_FILTERED_LAYER, invalidFilterMsg);
        }
        else
        {
            // When the route reaches past its start, its last tile is marked as the completion
            // point; if the cursor tile is not that end, the route stops short of the cursor, and
            // the cursor tile is marked invalid.
            if (endLayer != startLayer)
            {
				mainOverlayGroup.Add(endLayer, TerrainOverlayTypeId.BuildCompletePath);

                if (currentFloorTileLayer != endLayer)
                {
					mainOverlayGroup.Add(currentFloorTileLayer, TerrainOverlayTypeId.BuildInvalidPath);
				}

            }

            Tooltip2UI.instance.Activate(currentPathInfo, Tooltip2UI.State.COMPLETE_PATH, validPathCompleteMsg);
        }

		SetFilterHighlights();

	}

    private void CompletePathDraw()
    {
        if (ShouldCompletePath())
        {
            // On failure, tempValidityResult is only logged; isDrawing stays true, so the route
            // remains in progress and the player can move and click again.
            bool isSuccessful = Game.instance.TryCompletePathDraw(currentPathType, Player.me, currentFloorTileLayer, ref ReusableData.tempValidityResult);

            if (isDrawing == true && isSuccessful == true)
            {
                startFloorTileLayer.SetDrawHighlight(false, LandRouteID._None);

                mainOverlayGroup.Clear();

                // With Ctrl or Alt held, a new route starts at once from the tile just clicked, so
                // routes can be chained; otherwise the state returns to choosing a start.
                if (IsControlPressed() || IsAltPressed())
                {
                    isDrawing = false;
                    StartPathDraw();
                }
                else
                {
                    isDrawing = false;
                    // Cleared so the release of this same click does not match a press and start
                    // another route.
                    checkStartMouseDownLayer = null;
                }

                // Forced to bring back the start markers, since the route overlays were just
                // cleared.
                UpdateStartPathHighlight(true);


				DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(AudioManager.instance.placeEndFlagSFX);
				return;
			}
            
            Debug.Log("OOOOPP" + ReusableData.tempValidityResult.GetDescription());
        }



    }

    private void CancelFullPathDraw()
    {
        CancelPathDraw();
    }

    private void CancelPathDraw()
    {
        isDrawing = false;

        // Forgets the waypoint so the next route starts without one.
        lastWaypoint = null;
        Game.instance.CancelPathDraw();
    }

    private void UpdateGridOverlay()
    {

        if (!hasFloorTileLayerChanged)
        {
            return;
        }

        // The previous grid is removed on every tile change, including a move off the floor, where
        // no new grid is drawn.
        GameRender.instance.floorRender.gridOverlayRenderManager.ClearById(gridOverlayId);
       
        if(currentFloorTileLayer == null)
        {
            return;
        }

        gridOverlayId = GameRender.instance.floorRender.gridOverlayRenderManager.DrawOverlay(GridOverlayRender.Type.ConstructionGrid, currentFloorTileLayer.coord, true, 3);
    }

    /// <summary>
    /// Keeps the passed list itself rather than a copy, so ClearFilteredCoords also empties the
    /// caller's list; each coordinate's land layer is looked up for the highlights.
    /// </summary>
    public void SetFilteredCoords(List<FloorIntVector2> filteredCoords)
    {
        this.filteredCoords = filteredCoords;

        filteredTargetLayers.Clear();

        foreach(FloorIntVector2 coord in filteredCoords )
        {
            filteredTargetLayers.Add(Game.instance.floorData.GetLandLayer(coord));
        }
    }

    public void ClearFilteredCoords()
    {
        filteredCoords.Clear();
        filteredTargetLayers.Clear();
    }

    private bool IsInvalidFilter()
    {
        // Returns true only when a filter is set and the hovered tile's coordinate is not in it;
        // an empty filter never invalidates.
        if(filteredCoords.Count == 0)
        {
            return false;
        }

        bool isValid = false;
        if (filteredCoords.Exists(_coord => _coord == currentFloorTileLayer.coord))
        {
            isValid = true;
        }

        return !isValid;
    }

    private void SetFilterHighlights()
    {
		// Adds to whatever the group already holds, so callers clear the group first when they
		// rebuild it.
		if (filteredTargetLayers.Count > 0)
		{
			mainOverlayGroup.Add(filteredTargetLayers, TerrainOverlayTypeId.BuildValid);
		}
	}

    private void ClearFilterHighlights()
    {
        filteredTargetLayers.Clear();
    }

    //!SECTION
}
