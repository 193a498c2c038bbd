/*
 * Lets the player place a road bridge with two clicks: the first click marks a start tile, and the
 * second validates the span again and records a create command. Between clicks, Update calls
 * UpdateBridge every frame. UpdateBridge snaps the cursor to the start's dominant axis and
 * validates the span. It then previews it with temporary segment entities and temporary layer
 * adjustments. Holding the height-adjust hotkey locks the end tile, so vertical mouse movement
 * sets a height offset instead. Each validation path first restores the layers adjusted by the
 * previous preview. Those adjustments are read from the shared validityResult. The fields
 * lastValidAutoHeightChange and lastSuccessFixedHeightYChange use int.MinValue to mean "unset".
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine;

public class InputRoadBridgeState : InputBaseState
{
  /// <summary>
  /// Set by ChangeRoadBridgeType; its requirements are checked on every start and preview, and Exit
  /// sets it back to null.
  /// </summary>
  private RoadBridgeInfo currentRoadBridgeInfo;
  /// <summary>
  /// Reused preview bridge entity; UpdateBridge refills its segments list on each refresh.
  /// </summary>
  private RoadBridge tempRoadBridge;
  /// <summary>
  /// Non-null means a placement is in progress; Cancel, OnLeftMouseDown, Update and UpdateBridge
  /// all branch on it.
  /// </summary>
  private FloorTileLayer startLayer;
  /// <summary>
  /// End tile last chosen by UpdateBridge and handed to validation in TryComplete.
  /// </summary>
  private FloorTileLayer endLayer;
  private HighlightOverlayGroup mainOverlayGroup;

  /// <summary>
  /// Non-null only while the height-adjust hotkey is held; it replaces the cursor tile as the end
  /// so that mouse movement changes height rather than length.
  /// </summary>
  private FloorTileLayer fixedFloorTileLayer;
  /// <summary>
  /// Mouse Y captured when the hotkey goes down; height steps are measured from it at 10 pixels per
  /// step.
  /// </summary>
  private float startMouseY;
  private int fixedHeightYChange;
  /// <summary>
  /// Height value of the last preview built while fixed; UpdateBridge skips work when it matches
  /// fixedHeightYChange.
  /// </summary>
  private int lastFixedHeightYChange;
  private const int MAX_FIXED_HEIGHT_CHANGE = 10;

  private string modificationTooltip;
  private string validBoatUnderpassTooltip;
  private string invalidBoatUnderpassTooltip;
  private string startTooltip;

  /// <summary>
  /// Cycles through 0..1000, so temporary segment uids fall between int.MaxValue - 2000 and
  /// int.MaxValue - 1000.
  /// </summary>
  private int uidCount;
  private List<RoadBridgeSegment> tempBridgeSegments = new List<RoadBridgeSegment>();
  /// <summary>
  /// Shared by every validation call; its layerAdjustments are what the preview applies and
  /// ClearTempLayerAdjustments restores.
  /// </summary>
  private ValidityResult validityResult = new ValidityResult();
  /// <summary>
  /// int.MinValue means no fixed height has validated yet; otherwise GetActiveHeightChange returns
  /// this value first.
  /// </summary>
  private int lastSuccessFixedHeightYChange = int.MinValue;
  /// <summary>
  /// Height found by the auto search in UpdateBridge, or int.MinValue when unset.
  /// </summary>
  private int lastValidAutoHeightChange = int.MinValue;
  private List<RoadBridgeSegmentLayerResult> resultLayerHeights = new List<RoadBridgeSegmentLayerResult>();

  /// <summary>
  /// Raised after ChangeRoadBridgeType has updated the type and rebuilt the preview bridge.
  /// </summary>
  public static event Action<RoadBridgeID> onBridgeTypeChanged;

  public RoadBridgeID currentTypeId { get; private set; }

  public InputRoadBridgeState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
  {
  }

  public override void Enter()
  {
    base.Enter();

    // Inserts the display name of the height-adjust hotkey into the translated hint shown while
    // dragging.
    modificationTooltip = StringExt.ParseGameText(
        ReusableData.FormatString(LocalizationManager.GetTranslation("RoadBridgeState_ChangeHeight"),
            Lexicon.GetName(HotKeys.hotkeyDict[HotKeyID.ConstructionHeightAdjust])));
    validBoatUnderpassTooltip = LocalizationManager.GetTranslation("RoadBridgePlacementTooltipBoatsCanPassUnder");
    invalidBoatUnderpassTooltip = LocalizationManager.GetTranslation("RoadBridgePlacementTooltipBoatsCannotPassUnder");
    startTooltip = LocalizationManager.GetTranslation("RoadBridgeState_StartTip");

    // Builds the preview entity for whatever currentTypeId holds on entry.
    CreateTempBridge();

    // Overlay group 0 is held for the whole time in this state and released in Exit.
    mainOverlayGroup =
        GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
  }

  /// <summary>
  /// Works in two stages: if a start is marked, it discards the preview and the start and returns
  /// false; it returns true only when nothing was started.
  /// </summary>
  public override bool Cancel()
  {
    if (startLayer != null)
    {
      ClearTempBridge();
      startLayer = null;
      return false;
    }
    fixedFloorTileLayer = null;
    return true;
  }

  public override void Exit()
  {
    base.Exit();

    // Restores the adjusted layer heights and hides the segments before the indicators and the
    // overlay group are cleared.
    ClearTempBridge();

    GameRender.instance.floorRender.heightOccupationIndicatorRenderManager.Clear();
    GameRender.instance.floorRender.bridgeClearanceIndicatorRenderManager.Clear();
    GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
    mainOverlayGroup = null;

    startLayer = null;
    endLayer = null;
    fixedFloorTileLayer = null;
    lastValidAutoHeightChange = int.MinValue;
    lastSuccessFixedHeightYChange = int.MinValue;
    fixedHeightYChange = 0;
    lastFixedHeightYChange = 0;
    currentRoadBridgeInfo = null;
  }

  public override void UnInitGame()
  {
    base.UnInitGame();
    validityResult.Reset();
    startLayer = null;
    endLayer = null;
    currentRoadBridgeInfo = null;
  }

  public override void OnLeftMouseDown()
  {
    if (startLayer != null)
    {
      var wasCompleted = TryComplete();
      Debug.LogFormat("wasCompleted: {0}", wasCompleted);
      if (wasCompleted)
      {
        // After a successful placement startLayer is null, so the forced refresh goes back to
        // showing the start hint under the cursor.
        UpdateBridge(true);
      }
    }
    else
    {
      MarkBridgeStart();
    }
  }

  public override void Update()
  {
    bool forceRefresh = false;
    if (startLayer != null)
    {
      // Toggle whether shift is fixed based on shift key input
      if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionHeightAdjust]))
      {
        // Find the "end" cell
        var xyDiff = currentFloorTileLayer.coord - startLayer.coord;
        // Snaps the cursor to the dominant axis from the start. Example: start (3,5) and cursor
        // (7,6) give diff (4,1), so the end is (7,5). A tie such as (2,2) uses the y axis.
        var endCell =
            Math.Abs(xyDiff.x) > Math.Abs(xyDiff.y) ?
                new FloorIntVector2(startLayer.coord.x + xyDiff.x, startLayer.coord.y) :
                new FloorIntVector2(startLayer.coord.x, startLayer.coord.y + xyDiff.y);
        var landLayer = Game.instance.floorData.GetLandLayer(endCell);
        // Falls back to the cursor's own layer when the snapped cell has no land layer.
        fixedFloorTileLayer = landLayer != null ? landLayer : currentFloorTileLayer;

        startMouseY = Input.mousePosition.y;
        // 999 lies outside the clamped range, so the first UpdateBridge after the key press is not
        // skipped as unchanged.
        lastFixedHeightYChange = 999;
        fixedHeightYChange = lastValidAutoHeightChange;
        lastValidAutoHeightChange = int.MinValue;
      }
      else if (Input.GetKeyUp(HotKeys.hotkeyDict[HotKeyID.ConstructionHeightAdjust]))
      {
        // On release, the lock and any cached fixed height are dropped; forceRefresh makes the
        // preview return to auto height even if the tile did not change.
        fixedFloorTileLayer = null;
        fixedHeightYChange = 0;
        lastFixedHeightYChange = 0;
        lastSuccessFixedHeightYChange = int.MinValue;
        forceRefresh = true;
      }
    }

    if (fixedFloorTileLayer != null)
    {
      // Based on fixedFloorTileLayer and mouse position calculate fixedHeightYChange

      fixedHeightYChange = Mathf.RoundToInt((Input.mousePosition.y - startMouseY) / 10f);

      // Clamp changes between [-10,10]
      if (fixedHeightYChange < -10)
      {
        fixedHeightYChange = -10;
      }
      if (fixedHeightYChange > MAX_FIXED_HEIGHT_CHANGE)
      {
        fixedHeightYChange = MAX_FIXED_HEIGHT_CHANGE;
      }
    }

    // Runs every frame; UpdateBridge's own early returns skip frames where nothing relevant
    // changed.
    UpdateBridge(forceRefresh);
  }

  public void ChangeRoadBridgeType(RoadBridgeID newTypeId)
  {
    currentTypeId = newTypeId;
    currentRoadBridgeInfo = newTypeId.ToInfo();
    CreateTempBridge();

    onBridgeTypeChanged?.Invoke(currentTypeId);
  }

  /// <summary>
  /// Order of priority: a fixed height that last validated; otherwise the fixed offset added to the
  /// auto height and clamped to ±10 (e.g. fixed 3 with auto 4 gives 7, fixed 8 with auto 4 gives
  /// 10); otherwise the auto height alone.
  /// </summary>
  private int GetActiveHeightChange()
  {
    if (lastSuccessFixedHeightYChange != int.MinValue)
    {
      // Use the fixed height change that has been chosen
      return lastSuccessFixedHeightYChange;
    }

    // If the last fixed height change attempt failed, we fallback on the auto height
    var addedHeight = fixedHeightYChange != 0 && lastSuccessFixedHeightYChange == int.MinValue;
    if (addedHeight)
    {
      if (fixedHeightYChange > 0)
      {
        // Add on top of the auto height
        return Mathf.Min(fixedHeightYChange + lastValidAutoHeightChange, MAX_FIXED_HEIGHT_CHANGE);
      }
      else if (fixedHeightYChange < 0)
      {
        return Mathf.Max(fixedHeightYChange + lastValidAutoHeightChange, -10);
      }
    }

    // Only auto everything
    return lastValidAutoHeightChange;
  }

  /// <summary>
  /// Needs both a start and an end; otherwise it leaves all state unchanged and reports false.
  /// </summary>
  private bool TryComplete()
  {
    if (startLayer == null)
    {
      return false;
    }
    if (endLayer == null)
    {
      return false;
    }

    // The preview's temporary layer changes are undone first, so the final validation sees the
    // real terrain heights.
    ClearTempBridge();
    ClearTempLayerAdjustments();

    int additionalHeight;
    FloorTileLayer finalEndLayer;
    // Passes false for the flag where UpdateBridge passes true, so this call validates for real
    // placement rather than for the preview.
    Game.instance.ValidateRoadBridge(Player.me, currentTypeId, startLayer, endLayer, false, GetActiveHeightChange(), out additionalHeight, out finalEndLayer, ref resultLayerHeights, ref validityResult);

    if (validityResult.type == ValidityResultType.Success)
    {
      // Place the entity
      var startDir = FloorIntVector2.Normalise(finalEndLayer.coord - startLayer.coord);
      var userCommand = new CreateRoadBridgeUserCommand(currentTypeId, startDir, startLayer, endLayer, GetActiveHeightChange(), IsShiftPressed() && ResourceSingleton<DevTools>.Instance.isOn);
      Game.instance.RecordUserCommand(userCommand, Player.me);

      // Play audio
      MasterAudio.PlaySoundAndForget(currentTypeId == RoadBridgeID.Wood ? 
          AudioManager.instance.buildPlaceSmallSFX : AudioManager.instance.buildPlaceLargeSFX);

      // Success resets every drag and height field, so the next click starts a fresh bridge.
      lastValidAutoHeightChange = int.MinValue;
      lastSuccessFixedHeightYChange = int.MinValue;
      fixedFloorTileLayer = null;
      fixedHeightYChange = 0;
      lastFixedHeightYChange = 0;
      startLayer = null;
      endLayer = null;
      return true;
    }

    // On failure only the start is dropped; the player must click a new start.
    startLayer = null;
    return false;
  }

  private void ClearTempBridge()
  {
    ClearTempLayerAdjustments();
    ClearTempSegments();
  }

  private void CreateTempBridge()
  {
    tempRoadBridge = Entity.GenerateObject<RoadBridge>((byte)currentTypeId); // Recycle object
    tempRoadBridge.type = EntityInfo.Type.ROAD_BRIDGE;
    tempRoadBridge.OnTempCreation();

    tempRoadBridge.CreateRender();
  }

  /// <summary>
  /// Queues each temporary segment for hiding, then forgets them; the entities are not destroyed
  /// here.
  /// </summary>
  private void ClearTempSegments()
  {
    int i = tempBridgeSegments.Count;
    while (i-- > 0)
    {
      GameRender.instance.QueueEntityRenderHide(tempBridgeSegments[i]);
    }
    tempBridgeSegments.Clear();
  }

  private void ClearTempLayerAdjustments()
  {
    // Collects the distinct layers, by coordinate, from all adjustments and their additional
    // layers. This way each one is restored from its stored height once, even when adjustments
    // overlap.
    int count = validityResult.layerAdjustments.Count;

    ReusableData.tempCoordHash.Clear();
    var tempCoordHash = ReusableData.tempCoordHash;
    ReusableData.tempLayers.Clear();
    var tempLayers = ReusableData.tempLayers;

    while (count-- > 0)
    {
      FloorTileLayerAdjustment layerAdjustment = validityResult.layerAdjustments[count];
      FloorTileLayer layer = layerAdjustment.layer;
      if (!tempCoordHash.Contains(layer.coord))
      {
        tempCoordHash.Add(layer.coord);
        tempLayers.Add(layer);
      }
      int count2 = layerAdjustment.additionalLayers.Count;
      while (count2-- > 0)
      {
        if (!tempCoordHash.Contains(layerAdjustment.additionalLayers[count2].coord))
        {
          tempCoordHash.Add(layerAdjustment.additionalLayers[count2].coord);
          tempLayers.Add(layerAdjustment.additionalLayers[count2]);
        }
      }
    }
    count = tempLayers.Count;
    while (count-- > 0)
    {
      tempLayers[count].ResetFromStoredHeight();
      tempLayers[count].SetEnvironmentOccupierVisibility(true);
    }
    // Resets the result after restoring, so the next validation starts from an empty result.
    validityResult.Reset();
  }

  private void MarkBridgeStart()
  {
    // A start needs a tile that can begin a bridge and met requirements. With dev tools on,
    // holding LeftShift bypasses only the requirement check, not the tile check.
    bool unlocked = true;
    if (!currentFloorTileLayer.CanStartBridge(Player.me))
    {
      unlocked = false;
    }
    else if (!Requirement.CheckRequirements(Player.me, currentRoadBridgeInfo.requirements, ref ReusableData.tempValidityResult))
    {
      // If we are in dev mode and hold left shift, lets allow them to still draw
      if (!ResourceSingleton<DevTools>.Instance.isOn || !Input.GetKey(KeyCode.LeftShift))
      {
        unlocked = false;
      }
    }

    if (!unlocked)
    {
      return;
    }

    // Set the start layer
    startLayer = currentFloorTileLayer;

    MasterAudio.PlaySoundAndForget(AudioManager.instance.placeStartFlagSFX);
  }

  private void UpdateBridge(bool isForce = false)
  {
    // Without a hovered tile there is nothing to preview.
    if (currentFloorTileLayer == null)
    {
      return;
    }

    // If absolutely no inputs have changed, do not do anything
    if (fixedFloorTileLayer == null && !hasFloorTileLayerChanged && !isForce)
    {
      return;
    }

    // If we are changing the height but this height hasn't changed then do nothing
    if (fixedFloorTileLayer != null && lastFixedHeightYChange == fixedHeightYChange)
    {
      return;
    }
    lastFixedHeightYChange = fixedHeightYChange;

    // If we fixed the height during this operation we are going to overide the passed in tile
    var floorTileLayer = currentFloorTileLayer;
    // End selection: the locked tile while adjusting height, else the axis-snapped land layer,
    // else the hovered tile.
    if (fixedFloorTileLayer != null)
    {
      floorTileLayer = fixedFloorTileLayer;
    }
    // If we fix the start position then the passed in tile is just the base of drag direction
    else if (startLayer != null)
    {
      var xyDiff = currentFloorTileLayer.coord - startLayer.coord;
      var endCell =
          Math.Abs(xyDiff.x) > Math.Abs(xyDiff.y) ?
              new FloorIntVector2(startLayer.coord.x + xyDiff.x, startLayer.coord.y) :
              new FloorIntVector2(startLayer.coord.x, startLayer.coord.y + xyDiff.y);
      var landLayer = Game.instance.floorData.GetLandLayer(endCell);
      if (landLayer != null)
      {
        floorTileLayer = landLayer;
      }
    }

    endLayer = floorTileLayer;
    if (endLayer == null)
    {
      Tooltip2UI.instance.Deactivate();
    }
    // Wipes the previous frame's preview, including restoring adjusted layers, before validating
    // again.
    mainOverlayGroup.Clear();

    ClearTempSegments();
    ClearTempLayerAdjustments();

    GameRender.instance.floorRender.heightOccupationIndicatorRenderManager.Clear();
    GameRender.instance.floorRender.bridgeClearanceIndicatorRenderManager.Clear();

    // Check if the current bridge is unlocked
    bool unlocked = true;
    // The requirement failure is stored in lastErrorMessage so later tooltips can show it.
    if (!Requirement.CheckRequirements(Player.me, currentRoadBridgeInfo.requirements, ref ReusableData.tempValidityResult))
    {
      // If we are in dev mode and hold left shift, lets allow them to still draw
      if (!ResourceSingleton<DevTools>.Instance.isOn || !Input.GetKey(KeyCode.LeftShift))
      {
        unlocked = false;
        GameUI.instance.lastErrorMessage = LocalizationManager.GetTranslation("BuildMode_TechnologyUnresearched");
      }
    }

    // Check start position, if there is no startLayer set (we are not in a middle of an operation;
    // the start will be thet currentFloorTileLayer
    if (startLayer == null)
    {
      if (!floorTileLayer.CanStartBridge(Player.me))
      {
        unlocked = false;
        GameUI.instance.lastErrorMessage = LocalizationManager.GetTranslation("RoadBridgeBuildMode_InvalidStart");
      }

      mainOverlayGroup.Add(floorTileLayer, unlocked ? TerrainOverlayTypeId.BuildValid : TerrainOverlayTypeId.BuildInvalid);

      if (!unlocked)
      {
        Tooltip2UI.instance.Activate(currentRoadBridgeInfo, Tooltip2UI.State.INVALID_BUILD_ROAD_BRIDGE, GameUI.instance.lastErrorMessage);
      }
      else
      {
        Tooltip2UI.instance.Activate(currentRoadBridgeInfo, Tooltip2UI.State.BUILD_ROAD_BRIDGE, startTooltip);
      }

      return;
    }

    // Check that the start layer can still begin a bridge
    if (!startLayer.CanStartBridge(Player.me))
    {
      unlocked = false;
      GameUI.instance.lastErrorMessage = LocalizationManager.GetTranslation("RoadBridgeBuildMode_InvalidStart");
    }

    FloorTileLayer finalEndLayer = null;
    resultLayerHeights.Clear();
    int additionalHeight;
    ValidityResultType failedValidityResult = ValidityResultType.None;

    // Fixed mode: the fixed offset is combined with the auto height and validated. On success it
    // is cached. On failure GetActiveHeightChange falls back to the last cached fixed height, or
    // to the same combination if none is cached.
    if (fixedHeightYChange != 0)
    {
      var activeHeightChange = 0;
      if (fixedHeightYChange > 0)
      {
        activeHeightChange = Mathf.Min(fixedHeightYChange + lastValidAutoHeightChange, MAX_FIXED_HEIGHT_CHANGE);
      }
      else if (fixedHeightYChange < 0)
      {
        activeHeightChange = Mathf.Max(fixedHeightYChange + lastValidAutoHeightChange, -10);
      }

      Game.instance.ValidateRoadBridge(Player.me, currentTypeId, startLayer, endLayer, true, activeHeightChange, out additionalHeight, out finalEndLayer, ref resultLayerHeights, ref validityResult);
      failedValidityResult = validityResult.type;
      if (validityResult.type == ValidityResultType.Success)
      {
        // Cache this successfull height change, still valid!
        lastSuccessFixedHeightYChange = activeHeightChange;
        Debug.LogFormat("WTF - SET lastSuccessFixedHeightYChange: {0}", lastSuccessFixedHeightYChange);
      }
      else
      {
        Debug.LogFormat("WTF - 2 lastSuccessFixedHeightYChange: {0}", lastSuccessFixedHeightYChange);
        // Fallback on auto height
        Game.instance.ValidateRoadBridge(Player.me, currentTypeId, startLayer, endLayer, true, GetActiveHeightChange(), out additionalHeight, out finalEndLayer, ref resultLayerHeights, ref validityResult);
        failedValidityResult = validityResult.type;
      }
    }
    else
    {
      // Auto mode tries heights 2, 4, 6, 8, 10 and 12, stopping at the first success. If all fail,
      // lastValidAutoHeightChange is left at 12. failedValidityResult keeps the type from the
      // first attempt, at height 2.
      lastValidAutoHeightChange = 0;

      do
      {
        lastValidAutoHeightChange += 2;
        Game.instance.ValidateRoadBridge(Player.me, currentTypeId, startLayer, endLayer, true, lastValidAutoHeightChange, out additionalHeight, out finalEndLayer, ref resultLayerHeights, ref validityResult);

        if (failedValidityResult == ValidityResultType.None)
        {
          failedValidityResult = validityResult.type;
        }
      }
      while (validityResult.type != ValidityResultType.Success && lastValidAutoHeightChange <= MAX_FIXED_HEIGHT_CHANGE);
    }

    if (resultLayerHeights != null)
    {
      // The segment top is the highest result layer or the start's lowHeight, whichever is larger.
      // Example: heights 3, 5 and 4 with a start lowHeight of 6 give 6.
      var maxResultedLayerHeight = 0;
      foreach (var resultLayerHeight in resultLayerHeights)
      {
        if (resultLayerHeight.height > maxResultedLayerHeight)
        {
          maxResultedLayerHeight = resultLayerHeight.height;
        }
      }

      if (startLayer.lowHeight > maxResultedLayerHeight)
      {
        maxResultedLayerHeight = startLayer.lowHeight;
      }

      var startDir = FloorIntVector2.Normalise(finalEndLayer.coord - startLayer.coord);

      tempRoadBridge.segments.Clear();
      foreach (var resultLayerHeight in resultLayerHeights)
      {
        var segment = Entity.GenerateObject<RoadBridgeSegment>((byte)RoadBridgeSegmentID.Default);
        // Temporary segments take uids counting down from int.MaxValue - 1000, so they do not
        // overlap the range of ordinary entity uids.
        segment.uid = int.MaxValue - 1000 - uidCount;
        segment.type = EntityInfo.Type.ROAD_BRIDGE_SEGMENT;
        segment.OnTempCreation(tempRoadBridge, resultLayerHeight, maxResultedLayerHeight, startDir);
        segment.CreateRender();
        tempBridgeSegments.Add(segment);

        uidCount++;
        if (uidCount > 1000)
        {
          uidCount = 0;
        }
      }

      // Notifies the preview bridge that its segments moved so its rendering can update.
      tempRoadBridge.AddEvent(EntityEvent.Type.PositionUpdated, 0);
    }

    // Only a valid, unlocked span applies its terrain adjustments to the preview;
    // ClearTempLayerAdjustments undoes them on the next refresh.
    if (unlocked && validityResult.type == ValidityResultType.Success)
    {
      foreach (var adjustment in validityResult.layerAdjustments)
      {
        adjustment.ApplyAdjustment(true);
      }

      #region Check if lower layers e.g. water

      bool hasWaterLayers = false;
      var finalLayers = ReusableData.GetLayerList();
      foreach (var result in resultLayerHeights)
      {
        var finalLayer = Game.instance.floorData.GetLandLayer(result.coord);

        if (finalLayer.IsBelowSeaLevel())
        {
          hasWaterLayers = true;
        }
        finalLayers.Add(finalLayer.parentTile.GetTopWaterLayer());
      }
      #endregion

      bool validLowerBridgeHeight = false;

      #region Check if lower layers pass clearance check
      // Clearance above sea level under the bridge. Example: additionalHeight 12,
      // lowerHeightOccupation 2 and seaLevel 4 give 6; this passes if defaultBoatHeight is 6 or
      // less.
      var currentlowerY = additionalHeight - currentRoadBridgeInfo.lowerHeightOccupation - FloorData.seaLevel;
      if (hasWaterLayers)
      {
        validLowerBridgeHeight = currentlowerY >= FloorData.defaultBoatHeight;
      }
      #endregion

      mainOverlayGroup.Add(startLayer, TerrainOverlayTypeId.BuildValid);
      mainOverlayGroup.Add(finalEndLayer, TerrainOverlayTypeId.BuildValid);

      if (hasWaterLayers)
      {
        // The tooltip shows the fraction clearance/required only when boats cannot pass.
        Tooltip2UI.instance.Activate(currentRoadBridgeInfo, Tooltip2UI.State.BUILD_ROAD_BRIDGE,
            ReusableData.FormatString("{0}\n\n{1}", modificationTooltip, validLowerBridgeHeight ? validBoatUnderpassTooltip : 
            ReusableData.FormatString("{0} ({1}/{2})", invalidBoatUnderpassTooltip, currentlowerY, FloorData.defaultBoatHeight)));
      }
      else
      {
        Tooltip2UI.instance.Activate(currentRoadBridgeInfo, Tooltip2UI.State.BUILD_ROAD_BRIDGE, modificationTooltip);
      }

      ReusableData.Release(finalLayers);
    }
    else
    {
      // A validity text starting with "!" is replaced by the error message stored earlier, such as
      // a requirement or start failure.
      var translationKey = Lexicon.GetBuildingPlacementValidityResultType(failedValidityResult);
      if (translationKey.StartsWith("!"))
      {
        translationKey = GameUI.instance.lastErrorMessage;
      }
      Tooltip2UI.instance.Activate(currentRoadBridgeInfo, Tooltip2UI.State.INVALID_BUILD_ROAD_BRIDGE, ReusableData.FormatString("{0}\n{1}", translationKey, modificationTooltip));

      mainOverlayGroup.Add(startLayer, TerrainOverlayTypeId.BuildInvalid);
      mainOverlayGroup.Add(finalEndLayer, TerrainOverlayTypeId.BuildInvalid);

      // Draws height occupation indicators on the layers the validation reported, showing where
      // the span is blocked.
      foreach (var segment in validityResult.layers)
      {
        GameRender.instance.floorRender.heightOccupationIndicatorRenderManager.Draw(segment, true);
      }
    }
  }
}
