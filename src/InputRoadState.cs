/*
 * Handles player input for drawing land routes on the floor grid. Before a draw begins, the tile
 * under the cursor is checked and highlighted as a possible start. Pressing and releasing on the
 * same tile starts a temporary route, or places a flag when Alt is held. While drawing, each frame
 * re-routes the temporary route's end to the cursor through Game.instance, shows a preview end
 * flag, overlays and a tooltip, and a click sets a waypoint or commits the road. Enter acquires
 * three highlight overlay groups and gathers proximity-boost data, and Exit releases them and
 * cancels any draw; optional start and end filter tiles limit where a road may begin and finish.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using I2.Loc;


public class InputRoadState : InputBaseState
{
	/// <summary>
	/// Raised by ChangeRoadType with the newly selected route type, including when Enter reapplies
	/// the remembered type.
	/// </summary>
	public static event System.Action<LandRouteID> onRoadTypeChanged;

	/// <summary>
	/// Preview flag entity placed at the temporary route's end; created lazily, and destroyed on
	/// cancel, on completion without continuing, and in UnInitGame.
	/// </summary>
	private Flag currentTempEndFlag;
	private bool isDrawing;
	/// <summary>
	/// Layer last passed to SetPathWaypoint; it is handed to UpdateRoadEnd and compared with the
	/// cursor so the same tile is not offered as a waypoint again, and it is reset to null after a
	/// completion or cancel.
	/// </summary>
	private FloorTileLayer lastWaypointLayer;

	public LandRouteID currentLandRouteTypeId;
	private LandRouteInfo currentRoadInfo;

	/// <summary>
	/// Filter coordinates set by SetFilteredCoords; their resolved layers below are what the checks
	/// use.
	/// </summary>
	private FloorIntVector2 startFilteredCoord = FloorIntVector2.ZERO;
	private FloorIntVector2 endFilteredCoord = FloorIntVector2.ZERO;
	/// <summary>
	/// When set, only this tile may start a road and SetWaypoint does nothing; when the end layer
	/// is set, a road can only be completed with the cursor on it.
	/// </summary>
	private FloorTileLayer filteredStartTargetLayer;
	private FloorTileLayer filteredEndTargetLayer;
	
	/// <summary>
	/// Tile under the cursor at mouse down; OnLeftMouseUp acts only if the release lands on the
	/// same tile, so pressing and then moving to another tile does nothing.
	/// </summary>
	private FloorTileLayer checkStartMouseDownLayer;
	/// <summary>
	/// Start tile that passed validation and carries the draw highlight; while drawing, the route
	/// begins here.
	/// </summary>
	private FloorTileLayer startFloorTileLayer;
	/// <summary>
	/// Set by SetAutoStart and used only once by the next Enter, which copies it into
	/// checkStartMouseDownLayer so a release on that tile starts drawing with no prior mouse down.
	/// </summary>
	private FloorTileLayer autoStartFloorTileLayer;
	/// <summary>
	/// Localized tooltip texts, built once in Enter while invalidFilterMsg is still empty.
	/// </summary>
	private string invalidEndRoadMsg;
	private string invalidEndRoadInvalidWaypointMsg;
	private string invalidRoadMsg;
	private string invalidFilterMsg = "";
	private string validEndRoadNoFlagMsg;
	private string validEndRoadFlagMsg;
	private string validEndRoadMsg;
	private string validWaypointMsg;
	private string setWaypointMsg;
	private string invalidCanSetWaypointMsg;
	private string validCanSetWaypointMsg;
	private string placeAndContinueMsg;

	/// <summary>
	/// Modifier state from the previous frame; Update forces a refresh when it changes, even if the
	/// cursor did not move.
	/// </summary>
	private bool prevIsCtrlDown;
	private bool prevIsAltDown;

	private List<FloorTileLayer> currentHightlightedLayers = new List<FloorTileLayer>();

	/// <summary>
	/// Group 0 carries start, end, waypoint, invalid and filter markers.
	/// </summary>
	private HighlightOverlayGroup main1OverlayGroup;
	private HighlightOverlayGroup main2OverlayGroup;//highlight target entity of proximity boost
	private HighlightOverlayGroup main3OverlayGroup;//highlight proximity boost

	/// <summary>
	/// Proximity-boost components of the local player's buildings, rebuilt on each Enter and
	/// cleared in Exit and UnInitGame.
	/// </summary>
	private List<BuildingProximityBoostData> proximityBoostDatas = new List<BuildingProximityBoostData>();

	/// <summary>
	/// Id of the construction grid overlay drawn by UpdateGridOverlay; cleared and reset to 0 in
	/// Exit.
	/// </summary>
	private int gridOverlayId = 0;


	public InputRoadState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
	{
	}

	/// <summary>
	/// Drops the preview flag and all per-game references; emptying invalidFilterMsg makes the next
	/// Enter rebuild every localized message.
	/// </summary>
	public override void UnInitGame()
	{
		base.UnInitGame();
		ClearTempEndFlagPrefab();
		checkStartMouseDownLayer = null;
		currentHightlightedLayers.Clear();
		lastWaypointLayer = null;
		currentRoadInfo = null;
		filteredStartTargetLayer = null;
		filteredEndTargetLayer = null;
		proximityBoostDatas.Clear();
		invalidFilterMsg = "";
	}

	/// <summary>
	/// Returns false to keep the state active. During the three listed tutorial segments cancel is
	/// refused outright. While drawing, the first cancel aborts only the current route and
	/// re-highlights the start tile, so a second cancel is needed before this returns true.
	/// </summary>
	public override bool Cancel()
	{
		if (Game.instance.tutorialManager2 != null && Game.instance.tutorialManager2.GetCurrentSegment() != null)
		{
			if (Game.instance.tutorialManager2.GetCurrentSegment ().dialogueId == TutorialDialogueID.T1_ConnectResidence || 
				Game.instance.tutorialManager2.GetCurrentSegment ().dialogueId == TutorialDialogueID.T1_RoadToLumberjackHut2 ||
				Game.instance.tutorialManager2.GetCurrentSegment ().dialogueId == TutorialDialogueID.T1_RoadToLumberjackHut3)
			{
				return false;
			}
		}
		
		if (isDrawing)
		{
			CancelRoadDraw();
			UpdateStartRoadHighlight(true);
			return false;
		}
		return true;
	}

	public override void Enter()
	{
		Tooltip2UI.instance.Deactivate();

		// An empty invalidFilterMsg marks that the messages have not been built yet. The combined
		// messages below reuse strings built earlier in this block, so their order matters.
		if (invalidFilterMsg.Length == 0) {
			invalidFilterMsg = LocalizationManager.GetTranslation ("RoadState_InvalidFilter");
			invalidEndRoadMsg = ReusableData.FormatString(LocalizationManager.GetTranslation("RoadState_InvalidEndRoadMsg"), Game.instance.minFixedRoadLength, LocalizationManager.GetTranslation("InputClick").ToHotmouse());
			invalidEndRoadInvalidWaypointMsg = ReusableData.FormatString(LocalizationManager.GetTranslation("RoadState_InvalidEndRoadInvalidWaypointMsg"), Game.instance.minFixedRoadLength);
			invalidRoadMsg = LocalizationManager.GetTranslation("RoadState_InvalidRoadMsg");
			validEndRoadNoFlagMsg = ReusableData.FormatString (LocalizationManager.GetTranslation ("RoadState_ValidEndRoadNoFlagMsg"), LocalizationManager.GetTranslation ("InputClick").ToHotmouse (),
			LocalizationManager.GetTranslation ("CtrlKey").ToHotkey ());
			validEndRoadMsg = ReusableData.FormatString(LocalizationManager.GetTranslation("RoadState_ValidEndRoadMsg"), LocalizationManager.GetTranslation("InputClick").ToHotmouse());
			validWaypointMsg = ReusableData.FormatString(LocalizationManager.GetTranslation("RoadState_ValidWaypointMsg"), LocalizationManager.GetTranslation("InputClick").ToHotmouse());
			setWaypointMsg = ReusableData.FormatString(LocalizationManager.GetTranslation("RoadState_SetWaypointMsg"), LocalizationManager.GetTranslation("CtrlKey").ToHotkey(), LocalizationManager.GetTranslation("InputClick").ToHotmouse());
			placeAndContinueMsg = ReusableData.FormatString(LocalizationManager.GetTranslation("RoadState_PlaceAndContinueMsg"), LocalizationManager.GetTranslation("AltKey").ToHotkey(), LocalizationManager.GetTranslation("InputClick").ToHotmouse());
			// Combined messages join their parts with blank lines; for example
			// validCanSetWaypointMsg stacks the end-road, set-waypoint and place-and-continue
			// hints.
			validEndRoadFlagMsg = ReusableData.FormatString("{0}\n\n{1}",
				ReusableData.FormatString(LocalizationManager.GetTranslation("RoadState_ValidEndRoadFlagMsg"), LocalizationManager.GetTranslation("InputClick").ToHotmouse()),
				placeAndContinueMsg);
			invalidCanSetWaypointMsg = ReusableData.FormatString("{0}\n\n{1}", invalidEndRoadInvalidWaypointMsg, setWaypointMsg);
			validCanSetWaypointMsg = ReusableData.FormatString("{0}\n\n{1}\n{2}", validEndRoadMsg, setWaypointMsg, placeAndContinueMsg);
		}

		// Groups 0, 1 and 2 are fetched on every Enter because Exit releases them and nulls the
		// fields.
		main1OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
		main2OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(1);
		main3OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(2);

		SetStartFilterHighlights();

		// Re-resolves currentRoadInfo for the remembered type and notifies listeners.
		ChangeRoadType(currentLandRouteTypeId);

		if (autoStartFloorTileLayer != null) 
		{
			checkStartMouseDownLayer = autoStartFloorTileLayer;
			autoStartFloorTileLayer = null;
		}

		proximityBoostDatas.Clear ();
		List<Building> proximityBoostBuildings = ReusableData.GetBuildingList ();
		Player.me.GetProximityBoostBuildings (proximityBoostBuildings);
		BuildingProximityBoostData maxBoostBuildingData = null;
		// Keeps only buildings that carry a proximity-boost data component.
		foreach (Building building in proximityBoostBuildings) {
			BuildingProximityBoostData bpbd = building.GetDataComponent<BuildingProximityBoostData> (EntityDataComponent.TypeID.Building_Proximity_Boost);
			if (bpbd != null) {
				proximityBoostDatas.Add (bpbd);
				foreach (FloorTileLayer layer in building.occupierData.additionalBaseLayers) {
					if (bpbd.targetCoordHash.Contains (layer.coord) && (maxBoostBuildingData == null || bpbd.GetInfo ().boost > maxBoostBuildingData.GetInfo ().boost)) {
						maxBoostBuildingData = bpbd;
					}
				}
			}
		}
		
		// The list came from ReusableData and is handed back to it here.
		ReusableData.Release (proximityBoostBuildings);

		// Forced so the tile under the cursor is evaluated at once, without waiting for the cursor
		// to move.
		UpdateStartRoadHighlight(true);
	}

	public override InputManager.TerrainHitMode GetTerrainHitMode()
	{
		return InputManager.TerrainHitMode.BOTH;
	}

	/// <summary>
	/// Tears down in order: the start highlight, the filters (so they last for a single visit of
	/// this state), the overlay groups, the tree fade, the grid overlay, then base.Exit and any
	/// draw in progress.
	/// </summary>
	public override void Exit()
	{
		if(startFloorTileLayer != null)
		{
			startFloorTileLayer.SetDrawHighlight(false, LandRouteID._None);
			startFloorTileLayer = null;
		}

		ClearFilteredCoords ();

		GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(main1OverlayGroup);
		GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(main2OverlayGroup);
		GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(main3OverlayGroup);
		main1OverlayGroup = null;
		main2OverlayGroup = null;
		main3OverlayGroup = null;

		ClearTreeFade();

		GameRender.instance.floorRender.gridOverlayRenderManager.ClearById(gridOverlayId);
		gridOverlayId = 0;

		proximityBoostDatas.Clear ();

		base.Exit();
		CancelFullRoadDraw();
	}

	/// <summary>
	/// While drawing, the branches are tried in order: Alt with a completable road commits it and
	/// continues from its end; Ctrl on a valid waypoint that is not a forced end sets a waypoint
	/// instead of finishing; a completable road is committed; anything else falls to SetWaypoint,
	/// which acts only when the route reaches the cursor.
	/// </summary>
	public override void OnLeftMouseDown()
	{
		if (isDrawing)
		{
			if (IsAltPressed () && ShouldCompleteRoad ()) {
				CompleteRoadDraw (true);
			} else if (IsControlPressed() && IsValidWaypoint() && ShouldCompleteRoad () && !IsEndOfRoad()) {//place waypoint
				SetWaypoint();
			} else if (ShouldCompleteRoad ()) {//place end flag
				CompleteRoadDraw ();
			} else {//place waypoint
				SetWaypoint ();
			}
		}
		else
		{
			// Not drawing: only remember the pressed tile; the action happens on mouse up.
			checkStartMouseDownLayer = currentFloorTileLayer;
		}
	}

	public override void OnLeftMouseUp()
	{
		// Requires the press and the release on the same tile; Alt places a standalone flag,
		// otherwise a road draw starts there.
		if (!isDrawing && currentFloorTileLayer == checkStartMouseDownLayer)
		{
			if (IsAltPressed ()) {
				PlaceFlag (currentFloorTileLayer);
			} else {
				StartRoadDraw (currentFloorTileLayer);
			}
		}
	}

	public override void OnLeftDoubleClick()
	{
	}

	public override void Update()
	{
		if(isDrawing)
		{
			// The redraw is forced when Ctrl changes state, because Ctrl changes waypoint validity
			// and the tooltip.
			UpdateRoadDraw(IsControlPressed () == prevIsCtrlDown ? false : true);
			prevIsCtrlDown = IsControlPressed();
		}
		else
		{
			// Alt switches between road start and flag placement, so a change forces
			// re-validation.
			UpdateStartRoadHighlight(IsAltPressed () == prevIsAltDown ? false : true);
			prevIsAltDown = IsAltPressed ();
		}

		UpdateGridOverlay();
		UpdateTreeFade();
	}

	/// <summary>
	/// Only stored here; it takes effect on the next Enter.
	/// </summary>
	public void SetAutoStart(FloorTileLayer layer){
		autoStartFloorTileLayer = layer;
	}

	private void ClearTempEndFlagPrefab()
	{
		if (currentTempEndFlag != null) {
			currentTempEndFlag.DestroyRender();
			currentTempEndFlag = null;
		}
	}

	/// <summary>
	/// Destroys any existing preview first, so at most one preview flag exists.
	/// </summary>
	private void CreateTempEndFlagPrefab()
	{
		ClearTempEndFlagPrefab();
		currentTempEndFlag = Entity.GenerateObject<Flag>(0);
		currentTempEndFlag.OnTempCreation ();
		currentTempEndFlag.CreateRender();
	}

	/// <summary>
	/// Also caches the route info that the tooltips pass to Tooltip2UI.
	/// </summary>
	public void ChangeRoadType(LandRouteID newType)
	{
		currentLandRouteTypeId = newType;
		currentRoadInfo = currentLandRouteTypeId.ToInfo ();

		if (onRoadTypeChanged != null) {
			onRoadTypeChanged (currentLandRouteTypeId);
		}
	}

	/// <summary>
	/// Skips the work unless the cursor tile changed or a refresh is forced. Clears the previous
	/// start highlight, then decides validity in three steps: the floor data's start check, the
	/// start filter, and with Alt held the extra rule that the tile has no occupier and no road.
	/// </summary>
	private void UpdateStartRoadHighlight(bool isForce = false)
	{
		if(!hasFloorTileLayerChanged && !isForce)
		{
			return;
		}

		if(currentFloorTileLayer == null)
		{
			return;
		}

		if(startFloorTileLayer != null)
		{
			startFloorTileLayer.SetDrawHighlight(false, LandRouteID._None);
			startFloorTileLayer = null;
		}
		

		FloorTileLayerLandRoutePlacementError result = ReusableData.tempFloorTileLayerLandRoutePlacementError;
		bool isValid = Game.instance.floorData.IsValidRoadStartLayer(Player.me, currentFloorTileLayer, ref result);
		// A filter mismatch overrides the error type, so the tooltip shows the filter reason
		// instead of the floor check's.
		if (filteredStartTargetLayer != null && currentFloorTileLayer != filteredStartTargetLayer) {
			isValid = false;
			result.type = FloorTileLayerLandRoutePlacementError.Type.InvalidRoadFilterStart;
		}

		// A flag can only go on an empty tile without a road, so Alt narrows the rule.
		if(isValid && IsAltPressed())
		{
			isValid = currentFloorTileLayer.occupier == null && !currentFloorTileLayer.landRouteTypeId.IsRoad();
		}

		main1OverlayGroup.Clear();
		main2OverlayGroup.Clear();
		main3OverlayGroup.Clear();

		// Tooltip wording depends on the tile: empty with Alt means placing a flag, empty without
		// Alt means starting on open ground, and occupied means starting from an existing post.
		if (isValid)
		{
			startFloorTileLayer = currentFloorTileLayer;
			startFloorTileLayer.SetDrawHighlight(true, currentLandRouteTypeId);

			if (currentFloorTileLayer.occupier == null) {
				if (IsAltPressed ()) {
					Tooltip2UI.instance.Activate (currentRoadInfo, Tooltip2UI.State.PLACE_FLAG, ReusableData.FormatString (LocalizationManager.GetTranslation ("RoadState_ClickPlaceRoadPost"), LocalizationManager.GetTranslation ("InputClick").ToHotmouse ()));
				} else {
					Tooltip2UI.instance.Activate (currentRoadInfo, Tooltip2UI.State.START_ROAD, ReusableData.FormatString (LocalizationManager.GetTranslation ("RoadState_ClickStartEmpty"), LocalizationManager.GetTranslation ("InputClick").ToHotmouse ()));
				}
			} else {
				Tooltip2UI.instance.Activate (currentRoadInfo, Tooltip2UI.State.START_ROAD, ReusableData.FormatString (LocalizationManager.GetTranslation ("RoadState_ClickStartRoadPost"), LocalizationManager.GetTranslation ("InputClick").ToHotmouse ()));
			}

			main1OverlayGroup.Add(currentFloorTileLayer, TerrainOverlayTypeId.BuildStartFlag, default(Color));
		}
		else
		{
			main1OverlayGroup.Add(currentFloorTileLayer, TerrainOverlayTypeId.BuildInvalidFlag, default(Color));
			Tooltip2UI.instance.Activate (currentRoadInfo, IsAltPressed () ? Tooltip2UI.State.INVALID_FLAG : Tooltip2UI.State.INVALID_START_ROAD, result.GetText());
		}

		// Among boost data whose targets include the start tile, the highest boost wins; the
		// comparison is strict, so on a tie the first one found stays. With boosts of 10 and 20
		// covering the tile, 20 is chosen, its targets are painted in group 2 and the start tile
		// is marked in group 1.
		if (startFloorTileLayer != null) {
			BuildingProximityBoostData maxBoostBuildingData = null;
			foreach (BuildingProximityBoostData bpbd in proximityBoostDatas) {
				if (bpbd.targetCoordHash.Contains (startFloorTileLayer.coord)) {
					if (maxBoostBuildingData == null || (maxBoostBuildingData != bpbd && bpbd.GetInfo ().boost > maxBoostBuildingData.GetInfo ().boost)) {
						maxBoostBuildingData = bpbd;
					}
				}
			}

			if (maxBoostBuildingData != null) {
				foreach (FloorIntVector2 targetCoord in maxBoostBuildingData.targetCoordHash) {
					FloorTileLayer layer = Game.instance.floorData.GetLandLayer (targetCoord);
					main3OverlayGroup.Add (layer, TerrainOverlayTypeId.ProximityBoost, default(Color));
				}
				main2OverlayGroup.Add(startFloorTileLayer, TerrainOverlayTypeId.ProximityBoostTargetEntity);
			}
		}

		// The groups were cleared above, so the start filter marker is added again.
		SetStartFilterHighlights();
	}

	/// <summary>
	/// Creation goes through a recorded CreateFlagUserCommand for the local player, and only after
	/// the start check and the empty-tile check pass.
	/// </summary>
	private void PlaceFlag(FloorTileLayer targetLayer){
		if (targetLayer == null) {
			return;
		}
		bool isValid = Game.instance.floorData.IsValidRoadStartLayer(Player.me, targetLayer, ref ReusableData.tempFloorTileLayerLandRoutePlacementError);
		if (isValid) {
			isValid = currentFloorTileLayer.occupier == null && !currentFloorTileLayer.landRouteTypeId.IsRoad ();
		}
		if (isValid) {
			Game.instance.RecordUserCommand (new CreateFlagUserCommand (targetLayer), Player.me);
		}
	}

	/// <summary>
	/// After validation, the preview flag is created if missing and anchored at the start, Game
	/// begins the temporary route, isDrawing is set, the end filter is drawn unhit, and a forced
	/// UpdateRoadDraw lays out the first frame.
	/// </summary>
	private void StartRoadDraw(FloorTileLayer startingLayer)
	{
		if(startingLayer == null)
		{
			return;
		}

		bool isValid = Game.instance.floorData.IsValidRoadStartLayer(Player.me, startingLayer, ref ReusableData.tempFloorTileLayerLandRoutePlacementError);
		if (filteredStartTargetLayer != null && currentFloorTileLayer != filteredStartTargetLayer) {
			isValid = false;
		}

		if(isValid)
		{
			if(currentTempEndFlag == null)
			{
				CreateTempEndFlagPrefab();
			}

			currentTempEndFlag.tempOccupierData.mainBaseLayer = startingLayer;

			Game.instance.StartLandRouteDraw(currentLandRouteTypeId, startingLayer);
			isDrawing = true;

			MasterAudio.PlaySoundAndForget(AudioManager.instance.placeStartFlagSFX);

			UpdateEndFilterHighlights(false);
			UpdateRoadDraw(true);
		}
	}


	/// <summary>
	/// Refused while a start filter is active. Acts only when the temporary route's last layer is
	/// the cursor tile, meaning the route actually reaches it. The forced redraw runs even when the
	/// waypoint check fails.
	/// </summary>
	private void SetWaypoint()
	{
		if(currentFloorTileLayer == null)
		{
			return;
		}

		if (filteredStartTargetLayer != null) {
			return;
		}
		
		FloorTileLayer lastFloorTileLayer = null;
		if(Game.instance.tempDrawingLandRoute.layers.Count > 0)
		{
			lastFloorTileLayer = Game.instance.tempDrawingLandRoute.layers[Game.instance.tempDrawingLandRoute.layers.Count - 1];
		}
		if(lastFloorTileLayer == null || lastFloorTileLayer != currentFloorTileLayer)
		{
			return;
		}

		if(Game.instance.floorData.IsValidRoadWaypoint(currentFloorTileLayer, ref ReusableData.tempFloorTileLayerLandRoutePlacementError))
		{
			Game.instance.SetPathWaypoint(currentFloorTileLayer);
			lastWaypointLayer = currentFloorTileLayer;
			MasterAudio.PlaySoundAndForget(AudioManager.instance.setWaypointFlagSFX);
		}

		UpdateRoadDraw(true);
	}

	/// <summary>
	/// False when an end filter exists and the cursor is not on it. Otherwise the route length must
	/// lie within min and max inclusive; with min 2 and max 10, counts 2 through 10 pass, while 1
	/// and 11 fail.
	/// </summary>
	private bool ShouldCompleteRoad() {
		if (IsInvalidFilter ())
			return false;
		else if(Game.instance.tempDrawingLandRoute.layers.Count < Game.instance.minFixedRoadLength || Game.instance.tempDrawingLandRoute.layers.Count > Game.instance.maxFixedRoadLength)
		{
			return false;
		} else
		{
			return true;
		}
	}

	/// <summary>
	/// True on a tile that already has a flag, or when the route is at maximum length;
	/// OnLeftMouseDown then finishes the road instead of placing a Ctrl waypoint.
	/// </summary>
	private bool IsEndOfRoad() {
		if (currentFloorTileLayer == null) {
			return false;
		}

		if (currentFloorTileLayer.flag != null) {
			return true;
		}

		if (Game.instance.tempDrawingLandRoute.layers.Count == Game.instance.maxFixedRoadLength) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// True only when an end filter is set and the cursor is elsewhere; with no filter every tile
	/// passes.
	/// </summary>
	private bool IsInvalidFilter() {
		if (filteredEndTargetLayer == null) {
			return false;
		}

		bool isValid = false;
		if (filteredEndTargetLayer == currentFloorTileLayer) {
			isValid = true;
		}

		return !isValid;
	}

	/// <summary>
	/// Used to show the end filter marker as a flag while the cursor is on it.
	/// </summary>
	private bool IsHitEndFilter() {
		return filteredEndTargetLayer == currentFloorTileLayer;
	}

	/// <summary>
	/// Needs Ctrl held, a tile other than the last waypoint, a route length strictly between 1 and
	/// max (with max 10, lengths 2 to 9), and the floor's waypoint check.
	/// </summary>
	private bool IsValidWaypoint()
	{
		if (currentFloorTileLayer == null)
		{
			return false;
		}

		if(	IsControlPressed() &&
			currentFloorTileLayer != lastWaypointLayer &&
			Game.instance.tempDrawingLandRoute.layers.Count > 1 &&
			Game.instance.tempDrawingLandRoute.layers.Count < Game.instance.maxFixedRoadLength &&
			Game.instance.floorData.IsValidRoadWaypoint(currentFloorTileLayer, ref ReusableData.tempFloorTileLayerLandRoutePlacementError))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Game re-routes the temporary route from the last waypoint toward the cursor, then overlays
	/// and the tooltip are rebuilt for one of three cases: the end filter is missed, the road
	/// cannot be completed yet, or it can be completed.
	/// </summary>
	private void UpdateRoadDraw(bool isForce = false)
	{
		if(!hasFloorTileLayerChanged && !isForce)
		{
			return;
		}

		if(currentFloorTileLayer == null)
		{
			return;
		}

		Game.instance.UpdateRoadEnd(Player.me, currentFloorTileLayer, lastWaypointLayer);

		main1OverlayGroup.Clear();
		main2OverlayGroup.Clear();
		main3OverlayGroup.Clear();

		if(currentTempEndFlag == null)
		{
			CreateTempEndFlagPrefab();
		}


		bool isValidWaypoint = IsValidWaypoint();

		if(startFloorTileLayer != null)
		{
			main1OverlayGroup.Add(startFloorTileLayer, TerrainOverlayTypeId.BuildValidFlag, default(Color));
		}

		if (IsInvalidFilter ()) {
			main1OverlayGroup.Add (currentFloorTileLayer, TerrainOverlayTypeId.BuildInvalidFlag, default(Color));
			Tooltip2UI.instance.Activate (currentRoadInfo, Tooltip2UI.State.INCORRECT_FILTERED_LAYER, invalidFilterMsg);
		} else if (!ShouldCompleteRoad ()) {
			if (isValidWaypoint) {
				main1OverlayGroup.Add (currentFloorTileLayer, TerrainOverlayTypeId.PlaceValidWaypoint, default(Color));
			} else {
				main1OverlayGroup.Add (currentFloorTileLayer, TerrainOverlayTypeId.BuildInvalidFlag, default(Color));
			}

			// If the route's last layer is not the cursor tile, the route could not reach it, so
			// the general invalid-road message is shown and both are logged.
			if(Game.instance.tempDrawingLandRoute.layers.Count > 0 && Game.instance.tempDrawingLandRoute.layers[Game.instance.tempDrawingLandRoute.layers.Count - 1] != currentFloorTileLayer)//layer is not top layer
			{
				Debug.LogFormat("currentFloorTileLayer: {0}", currentFloorTileLayer);
				Debug.LogFormat("Game.instance.tempDrawingLandRoute.layers: {0}", Game.instance.tempDrawingLandRoute.layers.PrintList());
				Tooltip2UI.instance.Activate(currentRoadInfo, Tooltip2UI.State.INVALID_END_ROAD, invalidRoadMsg);
			} 
			else if(Game.instance.floorData.IsValidRoadWaypoint(currentFloorTileLayer, ref ReusableData.tempFloorTileLayerLandRoutePlacementError) && currentFloorTileLayer != lastWaypointLayer)//show message for waypoint
			{
				Tooltip2UI.instance.Activate(currentRoadInfo, isValidWaypoint ? Tooltip2UI.State.VALID_WAYPOINT : Tooltip2UI.State.INVALID_CAN_SET_WAYPOINT, isValidWaypoint ? validWaypointMsg : invalidCanSetWaypointMsg);
			} 
			else
			{
				Tooltip2UI.instance.Activate(currentRoadInfo, Tooltip2UI.State.INVALID_END_ROAD, invalidEndRoadInvalidWaypointMsg);
			}
		} 
		else
		{
			// Completable: the message depends on whether the end is forced (an existing flag or
			// max length), sits on the last waypoint, could take a Ctrl waypoint, or could still
			// take one.
			if (currentFloorTileLayer.flag != null || Game.instance.tempDrawingLandRoute.layers.Count == Game.instance.maxFixedRoadLength) {
				Tooltip2UI.instance.Activate (currentRoadInfo, Tooltip2UI.State.COMPLETE_ROAD, validEndRoadFlagMsg);
			} else if (lastWaypointLayer == currentFloorTileLayer) {
				Tooltip2UI.instance.Activate (currentRoadInfo, Tooltip2UI.State.COMPLETE_ROAD, validEndRoadMsg);
			} else if (isValidWaypoint) {
				Tooltip2UI.instance.Activate (currentRoadInfo, Tooltip2UI.State.COMPLETE_ROAD, validWaypointMsg);
			} else {
				Tooltip2UI.instance.Activate (currentRoadInfo, Tooltip2UI.State.COMPLETE_ROAD, validCanSetWaypointMsg);
			}

			// The route's end tile gets the waypoint marker when a Ctrl waypoint is valid,
			// otherwise the plain valid marker.
			main1OverlayGroup.Add(Game.instance.tempDrawingLandRoute.layers[Game.instance.tempDrawingLandRoute.layers.Count - 1], isValidWaypoint ? TerrainOverlayTypeId.PlaceValidWaypoint : TerrainOverlayTypeId.BuildValid, default(Color));
		}

		// Same highest-boost rule as the start highlight, but applied to every layer of the route;
		// the whole route is then marked in group 1.
		BuildingProximityBoostData maxBoostBuildingData = null;
		foreach (FloorTileLayer layer in Game.instance.tempDrawingLandRoute.layers) {
			foreach (BuildingProximityBoostData bpbd in proximityBoostDatas) {
				if (bpbd.targetCoordHash.Contains (layer.coord)) {
					if (maxBoostBuildingData == null || (maxBoostBuildingData != bpbd && bpbd.GetInfo ().boost > maxBoostBuildingData.GetInfo ().boost)) {
						maxBoostBuildingData = bpbd;
					}
				}
			}
		}

		if (maxBoostBuildingData != null) {
			foreach (FloorIntVector2 targetCoord in maxBoostBuildingData.targetCoordHash) {
				FloorTileLayer layer = Game.instance.floorData.GetLandLayer (targetCoord);
				main3OverlayGroup.Add (layer, TerrainOverlayTypeId.ProximityBoost, default(Color));
			}
			main2OverlayGroup.Add (Game.instance.tempDrawingLandRoute.layers, TerrainOverlayTypeId.ProximityBoostTargetEntity);
		}

		// Visibility and anchoring are updated first, then TempPositionUpdated is raised so the
		// preview's render follows the route end.
		RefreshFlagVisibility ();
		currentTempEndFlag.AddEvent(EntityEvent.Type.TempPositionUpdated);

		UpdateEndFilterHighlights(IsHitEndFilter());
	}

	/// <summary>
	/// The first rule shows the flag on the last waypoint or on a tile with roads unless a Ctrl
	/// waypoint is valid. When minFixedRoadLength is above -1, that result is replaced by the
	/// length rule: with min 2, max 10 and length 5, the flag shows unless a waypoint is valid. The
	/// flag is then anchored at the route's last layer.
	/// </summary>
	private void RefreshFlagVisibility() {
		bool showFlag = false;
		if (lastWaypointLayer != null && lastWaypointLayer == currentFloorTileLayer || currentFloorTileLayer.GetRoadCount() > 0) {
			if (!IsValidWaypoint()) {
				showFlag = true;
			}
		}

		if (Game.instance.minFixedRoadLength > -1) {
			showFlag = !IsValidWaypoint() &&
			Game.instance.tempDrawingLandRoute.layers.Count >= Game.instance.minFixedRoadLength &&
			!(Game.instance.tempDrawingLandRoute.layers.Count > Game.instance.maxFixedRoadLength);
		}

		currentTempEndFlag.AddEvent(EntityEvent.Type.EntityToggleVisibility, showFlag ? 1 : 0);
		currentTempEndFlag.tempOccupierData.mainBaseLayer = Game.instance.tempDrawingLandRoute.layers [Game.instance.tempDrawingLandRoute.layers.Count - 1];
	}

	/// <summary>
	/// Game commits the temporary route and reports its last layer. On success, Ctrl or the Alt
	/// continuation starts a new draw from that layer and makes it the start tile; otherwise
	/// drawing ends, the preview is removed and the start highlight is refreshed.
	/// </summary>
	private void CompleteRoadDraw(bool shouldContinueRoadPlacement = false)
	{
		if(startFloorTileLayer == null)
		{
			return;
		}

		bool succeeded;
		FloorTileLayer lastFloorTileLayer;
		succeeded = Game.instance.TryCompleteRoadDraw(currentLandRouteTypeId, Player.me, out lastFloorTileLayer, ref ReusableData.tempValidityResult);

		if (isDrawing & succeeded)
		{
			startFloorTileLayer.SetDrawHighlight(false, LandRouteID._None);
			main1OverlayGroup.Clear();
			main2OverlayGroup.Clear();
			main3OverlayGroup.Clear();

			SetStartFilterHighlights();

			lastWaypointLayer = null;
			if (IsControlPressed () || shouldContinueRoadPlacement) {
				StartRoadDraw (lastFloorTileLayer);
				startFloorTileLayer = lastFloorTileLayer;
				UpdateRoadDraw(true);
			} else {
				isDrawing = false;
				ClearTempEndFlagPrefab ();
				checkStartMouseDownLayer = null;
				UpdateStartRoadHighlight (true);
			}

			MasterAudio.PlaySoundAndForget(AudioManager.instance.placeEndFlagSFX);
		}
	}

	/// <summary>
	/// Beyond CancelRoadDraw, this also clears the drawing marker on the start tile; Exit uses it.
	/// </summary>
	private void CancelFullRoadDraw()
	{
		CancelRoadDraw();
		if(startFloorTileLayer != null)
		{
			startFloorTileLayer.SetIsDrawingLandRoute(false, LandRouteID._None);
		}
	}

	/// <summary>
	/// Resets drawing state and the waypoint, discards the temporary route in Game, and removes the
	/// preview flag.
	/// </summary>
	private void CancelRoadDraw()
	{
		isDrawing = false;

		lastWaypointLayer = null;
		Game.instance.CancelPathDraw();
		ClearTempEndFlagPrefab();
	}

	/// <summary>
	/// Redrawn only when the cursor tile changes. While drawing, the grid centres on the route's
	/// end rather than the cursor, since the route may stop short of it.
	/// </summary>
	private void UpdateGridOverlay()
	{
		if(!hasFloorTileLayerChanged)
		{
			return;
		}

		GameRender.instance.floorRender.gridOverlayRenderManager.ClearById(gridOverlayId);

		if(currentFloorTileLayer == null)
		{
			return;
		}

		FloorTileLayer t = currentFloorTileLayer;
		if (isDrawing) {
			t = Game.instance.tempDrawingLandRoute.layers [Game.instance.tempDrawingLandRoute.layers.Count - 1];
		}
		gridOverlayId = GameRender.instance.floorRender.gridOverlayRenderManager.DrawOverlay(GridOverlayRender.Type.ConstructionGrid, t.coord, true, 3);
	}

	/// <summary>
	/// Both coordinates are resolved to land layers immediately; the layers constrain start and end
	/// until ClearFilteredCoords, which Exit calls.
	/// </summary>
	public void SetFilteredCoords(FloorIntVector2 startFilteredCoord, FloorIntVector2 endFilteredCoord) {
		this.startFilteredCoord = startFilteredCoord;
		this.filteredStartTargetLayer = Game.instance.floorData.GetLandLayer(startFilteredCoord);

		this.endFilteredCoord = endFilteredCoord;
		this.filteredEndTargetLayer = Game.instance.floorData.GetLandLayer (endFilteredCoord);
	}

	public void ClearFilteredCoords() {
		startFilteredCoord.Clear ();
		filteredStartTargetLayer = null;
		filteredEndTargetLayer = null;
	}

	/// <summary>
	/// Added after overlay clears so the required start tile stays visible.
	/// </summary>
	private void SetStartFilterHighlights() {
		if (filteredStartTargetLayer != null) {
			main1OverlayGroup.Add (filteredStartTargetLayer, TerrainOverlayTypeId.BuildValid, default(Color));
		}
	}

	/// <summary>
	/// isOn switches the end filter tile to the flag marker when the cursor is on it.
	/// </summary>
	private void UpdateEndFilterHighlights(bool isOn) {
		if (filteredEndTargetLayer != null) {
			main1OverlayGroup.Add (filteredEndTargetLayer, isOn ? TerrainOverlayTypeId.BuildValidFlag : TerrainOverlayTypeId.BuildValid, default(Color));
		}
	}
}
