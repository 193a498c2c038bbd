/*
 * Lets the player paint priority tiles for an existing building, choosing which tiles it should
 * work on. SetBuilding picks a mode from the building type (trees to plant or chop, road tiles,
 * mountain deposits, or a default that defers to the production data). It also fades the matching
 * trees or resources on owned land. Mouse down starts a drag rectangle and mouse up records an add
 * command, or a remove command if shift is held. Each frame, Update either rebuilds the rectangle
 * preview or the hover preview, then redraws the construction grid. Two overlay layers are used:
 * group 1 shows the building's current priority tiles and group 2 shows the preview over them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InputBuildingLayerPriorityState : InputBaseState
{
  public enum BuildingMode
  {
    Default,
    Plant_Tree,
    Roads_Paths,
    Chop_Tree,
    /// <summary>
    /// Surface mines target a natural resource of the type named by their production data.
    /// </summary>
    Mine_Deposit // Targeting a deposit on the mountain
  }


  private Building building;

  private bool isPainting;

  private bool prevShiftDown;

  private FloorIntVector2 startPaintCoord;
  /// <summary>
  /// Written by IsValidLayer and by CanAddPriorityLayer through ref; only the most recent failure
  /// is kept.
  /// </summary>
  private string invalidReason = "";

  /// <summary>
  /// Shift state at the last preview rebuild, so pressing or releasing shift redraws even when the
  /// hovered tile is unchanged.
  /// </summary>
  private bool lastShiftDown;

  private BuildingMode mode;

  /// <summary>
  /// Flora types a tree chopper targets; null means any tree qualifies.
  /// </summary>
  private HashSet<FloraID> matchFloraIdHash;

  /// <summary>
  /// Trees faded by SetTreeFade, kept so ClearTreeFade can restore exactly those.
  /// </summary>
  private List<Tree> changedTrees = new List<Tree>();

  private List<NaturalResource> changedNaturalResources = new List<NaturalResource>();
  private List<FloorTileLayer> currentPaintLayers = new List<FloorTileLayer>();

  /// <summary>
  /// Set that compares coordinates by FloorIntVector2IDComparer.
  /// </summary>
  private HashSet<FloorIntVector2> tempCoords = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);

  private HighlightOverlayGroup main1OverlayGroup;
  private HighlightOverlayGroup main2OverlayGroup;

  private HighlightOverlayGroup icon1OverlayGroup;
  private HighlightOverlayGroup icon2OverlayGroup;

  public InputBuildingLayerPriorityState(InputManager.InputMode inputMode, bool isDebug)
      : base(inputMode, isDebug)
  {
  }
  /// <summary>
  /// Handle of the drawn construction grid; 0 once cleared.
  /// </summary>
  int currentGridId = 0;

  public override void Enter()
  {
    main1OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
    main2OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(1);

    icon1OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
    icon2OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(1);

    // Stopped in Exit, so the current highlights follow tree counts only while this state is
    // active.
    GameEventAggregator.Listen(InputManager.instance, "meTreeCountChanged", OnTreeCountChanged);
  }

  public override void OnLeftMouseDown()
  {
    StartPainting();
  }

  public override void OnLeftMouseUp()
  {
    StopPainting(true);
  }

  public override void Update()
  {
    if (this.isPainting)
    {
      CustomUpdateNew();     // Use shift-drag an area 
    }
    else
    {
      UpdateHighlight();       // Hover over valid tile
    }
    UpdateGridOverlay();
  }

  public override void Exit()
  {
    base.Exit();
    GameEventAggregator.StopListening(InputManager.instance, "meTreeCountChanged");
    // Called without isActiveStop, so leaving mid-drag records no command.
    StopPainting();

    GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(main1OverlayGroup);
    GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(main2OverlayGroup);
    GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(icon1OverlayGroup);
    GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(icon2OverlayGroup);

    main1OverlayGroup = null;
    main2OverlayGroup = null;
    icon1OverlayGroup = null;
    icon2OverlayGroup = null;

    // Clearing the building makes a later UpdateAllPriorityHighlights draw nothing.
    building = null;
    matchFloraIdHash = null;
    ClearTreeFade();
    ClearNaturalResourceFade();

    ClearGridOverlay();

  }

  private void OnTreeCountChanged()
  {
    UpdateAllPriorityHighlights();
  }

  private void SetTreeFade()
  {
    changedTrees.Clear();
    // Walks the player's owned tiles from last to first. Each one holding a tree is faded, if the
    // flora filter is null or contains that tree's type.
    for (int i = Player.me.ccOwnedTileCoords.Count; i-- > 0;)
    {
      if (Game.instance.floorData.GetLandLayer(Player.me.ccOwnedTileCoords[i]).HasOccupier<Tree>(out var entity))
      {
        // Only trees regarded as target trees because we mainly want to find TREES not the whole flora collection.
        if (matchFloraIdHash == null || matchFloraIdHash.Contains(entity.typeId))
        {
          EntityRender render = entity.GetRender();
          if (render != null)
          {
            (render as TreeRender).SetFade(true);
          }
          // Added even without a render, so the fade is cleared only on renders that exist at
          // clear time.
          changedTrees.Add(entity);
        }
      }
    }
  }

  void ClearTreeFade()
  {
    for (int i = changedTrees.Count; i-- > 0;)
    {
      EntityRender render = changedTrees[i].GetRender();
      if (render != null)
      {
        (render as TreeRender).SetFade(false);
      }
    }
    changedTrees.Clear();
  }
  void SetNaturalResourceFade()
  {
    changedNaturalResources.Clear();
    // Fades only resources whose type equals the building's target resource type.
    for (int i = Player.me.ccOwnedTileCoords.Count; i-- > 0;)
    {
      if (Game.instance.floorData.GetLandLayer(Player.me.ccOwnedTileCoords[i]).HasOccupier<NaturalResource>(out var entity))
      {
        // Only target natural resource matching what the building class goal is.
        if (entity.typeId == building.productionData.targetNaturalResourceTypeId)
        {
          EntityRender render = entity.GetRender();
          if (render != null)
          {
            (render as NaturalResourceRender).SetFade(true);
          }
          changedNaturalResources.Add(entity);
        }
      }
    }
  }

  void ClearNaturalResourceFade()
  {
    for (int i = changedNaturalResources.Count; i-- > 0;)
    {
      // Null entries are tolerated here, unlike in ClearTreeFade.
      EntityRender render = changedNaturalResources[i]?.GetRender();
      if (render != null)
      {
        (render as NaturalResourceRender).SetFade(false);
      }
    }
    changedNaturalResources.Clear();
  }

  public void SetBuilding(Building building)
  {
    this.building = building;


    // The first matching type check wins: road improver, then tree planter, then tree chopper,
    // then surface mine; anything else stays Default.
    mode = BuildingMode.Default;
    if (building.typeId.IsRoadImprover())
    {
      mode = BuildingMode.Roads_Paths;

    }
    else if (building.typeId.IsTreePlanter())
    {
      mode = BuildingMode.Plant_Tree;
      SetTreeFade();
    }
    else if (building.typeId.IsTreeChopper())
    {
      mode = BuildingMode.Chop_Tree;
      // Reset so a filter from an earlier building does not carry over. It stays null, meaning any
      // tree, unless the lumberjack info lists target flora.
      matchFloraIdHash = null;
      if (building.typeId.IsTreeChopper())
      {
        var testInfo = (((building.productionData as BuildingProductionLumberjackData)?.GetInfo()) as BuildingProductionLumberjackDataInfo);
        if (testInfo?.targetFloraIds != null)
        {
          matchFloraIdHash = new HashSet<FloraID>(testInfo.targetFloraIds, FloraIDComparer.instance);
        }
      }
      SetTreeFade();
    }
    else if (building.typeId.IsSurfaceMine())
    {
      mode = BuildingMode.Mine_Deposit;
      SetNaturalResourceFade();
    }

    UpdateAllPriorityHighlights();
  }

  void StartPainting()
  {
    // Nothing starts if the cursor is off the map.
    if (currentFloorTileLayer != null)
    {
      isPainting = true;
      currentPaintLayers.Clear();
      // Without shift, only a valid start tile is collected; with shift, every tile is taken,
      // since removal needs no validity check.
      if (!IsShiftPressed())
      {
        if (IsValidLayer(currentFloorTileLayer))
        {
          currentPaintLayers.Add(currentFloorTileLayer);
        }
      }
      else
      {
        currentPaintLayers.Add(currentFloorTileLayer);
      }
      startPaintCoord = currentFloorTileLayer.coord;
    }
  }

  private void StopPainting(bool isActiveStop = false)
  {
    if (isPainting)
    {
      // Actual commands being issued
      if (isActiveStop)
      {
        // Shift is read at release time, so the key state on mouse up decides between removing and
        // adding.
        if (IsShiftPressed())
        {
          // Remove current priority layers in the bounds
          Game.instance.RecordUserCommand(
              new RemoveBuildingPriorityLayersUserCommand(building, currentPaintLayers), Player.me);
        }
        else
        {
          Game.instance.RecordUserCommand(
              new AddBuildingPriorityLayersUserCommand(building, currentPaintLayers), Player.me);
        }
      }
    }

    // Revert to original highlights?
    UpdateAllPriorityHighlights();

    currentPaintLayers.Clear();
    isPainting = false;
  }

  private bool IsValidLayer(FloorTileLayer floorTileLayer)
  {
    if (floorTileLayer == null)
    {
      return false;
    }

    // The mode checks below only reject tiles. Any tile that passes still has to be accepted by
    // CanAddPriorityLayer at the end.
    if (mode == BuildingMode.Plant_Tree)
    {
      // If loose earth planting only allow loose earth.
      // Otherwise allow anything.
      if (!floorTileLayer.CanSetForTreePlanting((building.productionData as BuildingProductionForestryData).currentValidTerrainCategoryHash, Player.me))
      {
        invalidReason = "Invalid tile";
        return false;
      }
    }
    else if (mode == BuildingMode.Chop_Tree)
    {
      // Valid only when the tile has a tree, the tree matches the flora filter (or the filter is
      // null), and the tile has no land routes. For example, a matching tree on a tile with a land
      // route is rejected as occupied.
      if (!(floorTileLayer.HasOccupier<Tree>(out var tree) && !(!(matchFloraIdHash == null || matchFloraIdHash.Contains(tree.typeId)) || floorTileLayer.HasAnyLandRoutes())))
      {
        invalidReason = "Tile occupied";
        return false;
      }
    }
    else if (mode == BuildingMode.Roads_Paths)
    {
      if (!floorTileLayer.IsRoadOrPath())
      {
        invalidReason = "Tile not road or path";
        return false;
      }
    }
    else if (mode == BuildingMode.Mine_Deposit)
    {
      if (floorTileLayer.occupier == null || !(floorTileLayer.occupier is NaturalResource) || (floorTileLayer.occupier as NaturalResource).typeId != (building.productionData as BuildingProductionResourceCollectorData).targetNaturalResourceTypeId)
      {
        invalidReason = "Invalid tile";
        return false;
      }
    }
    else
    {
      // Default mode returns here, skipping CanAddPriorityLayer. With no production data, every
      // non-null tile is valid.
      return (building.productionData == null || building.productionData.IsValidPriorityLayer(floorTileLayer));
    }


    return building.priorityLayersData.CanAddPriorityLayer(floorTileLayer, ref invalidReason);
  }

  /// <summary>
  /// Says whether a tile currently holds something to act on. This picks the filled or the "Empty"
  /// overlay variant. Unlike IsValidLayer, a chopper counts any tree here, ignoring the flora
  /// filter, and Default mode always gives false.
  /// </summary>
  private bool IsActionableLayer(FloorTileLayer floorTileLayer)
  {
    if (floorTileLayer == null)
    {
      return false;
    }

    if (mode == BuildingMode.Plant_Tree)
    {
      // If loose earth planting only allow loose earth.
      // Otherwise allow anything.
      if ((floorTileLayer.CanSetForTreePlanting((building.productionData as BuildingProductionForestryData).currentValidTerrainCategoryHash, Player.me)))
      {
        return true;
      }
    }
    else if (mode == BuildingMode.Chop_Tree)
    {
      if (floorTileLayer.HasOccupier<Tree>(out var tree))
      {
        return true;
      }
    }
    else if (mode == BuildingMode.Mine_Deposit)
    {
      if (floorTileLayer.occupier != null && (floorTileLayer.occupier is NaturalResource) && (floorTileLayer.occupier as NaturalResource).typeId == (building.productionData as BuildingProductionResourceCollectorData).targetNaturalResourceTypeId)
      {
        // If the building supports it, add it
        return true;
      }
    }
    else if (mode == BuildingMode.Roads_Paths)
    {
      return floorTileLayer.IsRoadOrPath();
    }

    return false;
  }


  private void CustomUpdateNew()
  {
    // Rebuild only when the hovered tile changed or shift was toggled, and never with the cursor
    // off the map.
    if ((!hasFloorTileLayerChanged && IsShiftPressed() == lastShiftDown) ||
          currentFloorTileLayer == null)
    {
      return;
    }
    FloorIntVector2 lastPaintedCoord = currentFloorTileLayer.coord;
    currentPaintLayers.Clear();

    // Inclusive rectangle between the drag start and the current tile. For example, a start of
    // (5,2) and a current tile of (3,4) give x 3..5 and y 2..4. That is 9 tiles and up to 18
    // layers, counting the land and road-bridge layers of each.
    int startingMinX = Mathf.Min(startPaintCoord.x, lastPaintedCoord.x);
    int startingMaxX = Mathf.Max(startPaintCoord.x, lastPaintedCoord.x);

    int startingMinY = Mathf.Min(startPaintCoord.y, lastPaintedCoord.y);
    int startingMaxY = Mathf.Max(startPaintCoord.y, lastPaintedCoord.y);
    for (int i = startingMinX; i <= startingMaxX; i++)
    {
      for (int j = startingMinY; j <= startingMaxY; j++)
      {
        FloorTile floorTile = Game.instance.floorData.GetFloorTile(new FloorIntVector2(i, j));

        if (floorTile != null)
        {
          if (floorTile.TryGetLayer(FloorTileLayer.Type.LAND, out FloorTileLayer floorTileLayer))
          {
            if (!IsShiftPressed())
            {
              if (IsValidLayer(floorTileLayer))
              {
                currentPaintLayers.Add(floorTileLayer);
              }
            }
            else
            {
              currentPaintLayers.Add(floorTileLayer);
            }
          }
          if (floorTile.TryGetLayer(FloorTileLayer.Type.ROAD_BRIDGE, out FloorTileLayer floorTileLayer2))
          {
            if (!IsShiftPressed())
            {
              if (IsValidLayer(floorTileLayer2))
              {
                currentPaintLayers.Add(floorTileLayer2);
              }
            }
            else
            {
              currentPaintLayers.Add(floorTileLayer2);
            }
          }
        }
      }
    }

    // Redraws the current layers first, so the preview below sits on top of them in the second
    // groups.
    UpdateAllPriorityHighlights();


    if (IsShiftPressed())
    {
      // Removal previews mark every tile in the rectangle, valid or not.
      main2OverlayGroup.Add(currentPaintLayers, TerrainOverlayTypeId.PriorityLayerRemove);
      icon2OverlayGroup.Add(currentPaintLayers, TerrainOverlayTypeId.PriorityLayerRemoveIcon);
    }

    if (!IsShiftPressed())
    {
      foreach (var fl in currentPaintLayers)
      {
        main2OverlayGroup.Add(fl, IsActionableLayer(fl) ? TerrainOverlayTypeId.PriorityLayerAdd : TerrainOverlayTypeId.PriorityLayerAddEmpty);
        icon2OverlayGroup.Add(fl, IsActionableLayer(fl) ? TerrainOverlayTypeId.PriorityLayerAddIcon : TerrainOverlayTypeId.PriorityLayerAddIconEmpty);
      }
    }

    lastShiftDown = this.IsShiftPressed();
  }

  private void UpdateHighlight()
  {
    if ((!hasFloorTileLayerChanged && IsShiftPressed() == lastShiftDown) ||
          currentFloorTileLayer == null)
    {
      return;
    }

    UpdateAllPriorityHighlights();

    if (IsShiftPressed())
    {
      main2OverlayGroup.Add(currentFloorTileLayer, TerrainOverlayTypeId.PriorityLayerRemove);
      icon2OverlayGroup.Add(currentFloorTileLayer, TerrainOverlayTypeId.PriorityLayerRemoveIcon);
    }

    if (!IsShiftPressed())
    {
      if (IsValidLayer(currentFloorTileLayer))
      {
        main2OverlayGroup.Add(currentFloorTileLayer, IsActionableLayer(currentFloorTileLayer) ? TerrainOverlayTypeId.PriorityLayerAdd : TerrainOverlayTypeId.PriorityLayerAddEmpty);
        icon2OverlayGroup.Add(currentFloorTileLayer, IsActionableLayer(currentFloorTileLayer) ? TerrainOverlayTypeId.PriorityLayerAddIcon : TerrainOverlayTypeId.PriorityLayerAddIconEmpty);

      }
      else
      {
        main2OverlayGroup.Add(currentFloorTileLayer, TerrainOverlayTypeId.PriorityLayerInvalid);
      }
    }

    lastShiftDown = this.IsShiftPressed();
  }
  /// <summary>
  /// Clears all four groups and draws the building's prepared priority layers into group 1, with a
  /// per-mode fill and icon. It does nothing before Enter or after Exit, while the groups are null.
  /// </summary>
  public void UpdateAllPriorityHighlights()
  {

    if (main1OverlayGroup == null)
    {
      return;
    }
    main1OverlayGroup.Clear();
    main2OverlayGroup.Clear();

    icon1OverlayGroup.Clear();
    icon2OverlayGroup.Clear();

    if (building == null)
    {
      return;
    }
    foreach (FloorTileLayer ft in this.building.priorityLayersData.GetPreparedLayers())
    {
      var iconId = TerrainOverlayTypeId._None;
      var priorityId = TerrainOverlayTypeId.PriorityLayerCurrent;

      switch (mode)
      {
        case BuildingMode.Plant_Tree:
          iconId = TerrainOverlayTypeId.PriorityLayerCurrentIconPlantTree;
          break;
        case BuildingMode.Chop_Tree:
          // For a chopper, a tile whose tree is gone shows the Empty variants.
          priorityId = IsActionableLayer(ft) ? TerrainOverlayTypeId.PriorityLayerCurrent : TerrainOverlayTypeId.PriorityLayerCurrentEmpty;
          iconId = IsActionableLayer(ft) ? TerrainOverlayTypeId.PriorityLayerCurrentIconChopTree : TerrainOverlayTypeId.PriorityLayerCurrentIconChopTreeEmpty;
          break;
        case BuildingMode.Mine_Deposit:
          iconId = TerrainOverlayTypeId.BuildingMountainMineIconTarget;
          break;
        case BuildingMode.Roads_Paths:
          iconId = TerrainOverlayTypeId._None;
          break;
        default:
          iconId = TerrainOverlayTypeId._None;
          break;
      }
      main1OverlayGroup.Add(ft, priorityId);
      icon1OverlayGroup.Add(ft, iconId);


    }
  }

  public void ClearHighlightOverlays()
  {
    main1OverlayGroup.Clear();
    main2OverlayGroup.Clear();

    icon1OverlayGroup.Clear();
    icon2OverlayGroup.Clear();
  }

  void ClearGridOverlay()
  {
    GameRender.instance.floorRender.gridOverlayRenderManager.ClearById(currentGridId);
    currentGridId = 0;
  }
  void UpdateGridOverlay(bool isForce = false)
  {
    // The grid follows the hovered tile and is redrawn only when that tile changes, unless forced.
    if (!(hasFloorTileLayerChanged || isForce))
    {
      return;
    }


    // Cleared even when the cursor leaves the map, so no stale grid stays behind.
    ClearGridOverlay();
    if (currentFloorTileLayer == null)
    {
      return;
    }

    currentGridId = GameRender.instance.floorRender.gridOverlayRenderManager.DrawOverlay(GridOverlayRender.Type.ConstructionGrid, currentFloorTileLayer.coord, true, 3);
  }
}
