/*
 * Paints terrain in a god-mode input state: while the left button is held it paints the selected
 * terrain in a circular brush around the cursor, every frame. Tiles the brush circle crosses are
 * split into two segments, and whole tiles inside the circle are filled. DoDetailPaint intersects
 * the circle with the integer grid lines, groups the crossing points by each tile's land layer,
 * and snaps them to perimeter ids. It then writes type and segment pairs through SetTerrain,
 * merging them with existing splits via FloorTileLayerSegmentOverlayResolver. Scrolling changes
 * the brush size or cycles the terrain, and Control-click picks the terrain under the cursor.
 * Enter and Exit show and hide the sculpt projector, and a construction grid overlay follows the
 * hovered tile.
 */
using MiroRix.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

public class InputGodPaintTerrainState : InputBaseState
{
    /// <summary>
    /// Reset to NONE by Enter and at the end of every stroke in StopPainting.
    /// </summary>
    private Status status;

    /// <summary>
    /// Raised by SetBrushSize with the clamped size on every call, even when the size did not
    /// change, as with the zero change applied in Enter.
    /// </summary>
    public static event Action<float> onBrushSizeChanged;

    /// <summary>
    /// Terrain the brush paints. A value of TerrainId.None makes DoDetailPaint, DoBlockPaint and
    /// DoBorderLine return without writing anything.
    /// </summary>
    public TerrainId currentTerrainId { get; private set; }

    /// <summary>
    /// Second terrain used only by DoBorderLine for the other side of a traced border. None stops
    /// tracing.
    /// </summary>
    public TerrainId terrainType2 { get; private set; }

    /// <summary>
    /// Last tile written by DoBlockPaint, so a held stroke rewrites a tile only once. StopPainting
    /// reads it for the Shift+Alt segment swap and then clears it.
    /// </summary>
    FloorTileLayer paintingFloorTileLayer;

    bool hasPaintedNewTile;

    bool isInitialSwap;

    /// <summary>
    /// Both directions are put back to ZERO at the end of every stroke in StopPainting.
    /// </summary>
    private FloorIntVector2 initialPaintDirection = FloorIntVector2.ZERO;
    private FloorIntVector2 initialPaintDirection90 = FloorIntVector2.ZERO;

    int indPaintRange;

    /// <summary>
    /// Brush radius in tile units. SetBrushSize keeps it within 0.1 to 10, and the same value
    /// becomes the map-editor projector's orthographic size.
    /// </summary>
    public float currentBrushSize = 2.0f;

    /// <summary>
    /// Set only by a plain left click (no Control, no Comma debug key) and cleared on mouse up. A
    /// held button after a picker or debug click therefore never paints.
    /// </summary>
    bool isPaintValid;

    /// <summary>
    /// Scales the Mouse ScrollWheel axis while the change-scale hotkey is held: an axis reading of
    /// 0.1 changes the brush size by 0.07.
    /// </summary>
    const float SCALE_MULTIPLIER = 0.7f;

    /// <summary>
    /// Tile the border trace is currently in. Comparing it with the hovered tile makes DoBorderLine
    /// act only when the cursor crosses into another tile.
    /// </summary>
    FloorTileLayer currentBorderLayer;

    /// <summary>
    /// Perimeter id where the trace entered currentBorderLayer. A value of -1 means no entry is
    /// known yet, so the first tile of a trace is never painted.
    /// </summary>
    int borderEntryPoint = -1;

    // 网格叠加层 ID
    int currentGridId;

    /// <summary>
    /// Raised by ChangeTerrainType only on a real change, but by ChangeTerrainIndex on every step.
    /// </summary>
    public static event Action<TerrainId> onTerrainTypeChanged;

    public static event Action<TerrainId> onBorderType1Changed;
    /// <summary>
    /// Raised by ChangeTerrainType2 only when the value actually changes.
    /// </summary>
    public static event Action<TerrainId> onTerrainType2Changed;

    // 调试用地形区段 ID
    int debugBaseTerrainId1;
    int debugBaseTerrainId2;
    int debugPaintTerrainId1;
    int debugPaintTerrainId2;

    List<GameObject> debugSpheres;

    // 可用地形类型列表
    public static List<TerrainId> availableTerrainTypes = new List<TerrainId>();

    public InputGodPaintTerrainState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public override void Enter()
    {
        base.Enter();

        status = Status.NONE;

        // 初始化可用地形类型列表
        availableTerrainTypes.Clear();
        // The static list is shared by every instance, so it is cleared first and rebuilt from
        // floorData.terrainDict on each Enter to avoid repeating entries.
        foreach (var terrainInfo in Game.instance.floorData.terrainDict)
        {
            availableTerrainTypes.Add(terrainInfo.Value.terrainId);
        }

        // 加载保存的调试地形 ID
        debugBaseTerrainId1 = PlayerPrefs.GetInt("DebugBaseTerrainId1", 0);
        // Keys missing from PlayerPrefs read as 0.
        debugBaseTerrainId2 = PlayerPrefs.GetInt("DebugBaseTerrainId2", 0);
        debugPaintTerrainId1 = PlayerPrefs.GetInt("DebugPaintTerrainId1", 0);
        debugPaintTerrainId2 = PlayerPrefs.GetInt("DebugPaintTerrainId2", 0);

        GameRender.instance.godSculptPrj.gameObject.SetActive(true);

        // A zero change re-applies the clamp and pushes the current size to listeners and to the
        // projector.
        ChangeBrushSize(0.0f);
    }

    public override void Exit()
    {
        removeList.Clear();

        // Returns to the pool every DebugSphere that DoDetailPaint placed to mark circle
        // crossings.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<DebugSphere>();

        // Clears the overlay and resets currentGridId to 0.
        ClearGridOverlay();

        GameRender.instance.godSculptPrj.gameObject.SetActive(false);
    }

    public override void OnLeftMouseDown()
    {
        isPaintValid = false;

        // Control-click acts as an eyedropper instead of painting. If no tile is hovered, it falls
        // through with isPaintValid still false.
        if (IsControlPressed())
        {
            // 控制键 + 点击：从目标地块读取地形类型

            if (currentFloorTileLayer != null)
            {
                // Takes the hovered layer's terrainType1 and returns, so this click cannot start a
                // stroke.
                ChangeTerrainType(currentFloorTileLayer.terrainType1);
                return;
            }
        }
        else
        {
            // 调试日志
            if (Input.GetKey(KeyCode.Comma))
            {
                // The Comma debug click prints what the last DoDetailPaint write replaced on this
                // coordinate, next to its current types and segments. A "-" appears for
                // coordinates never painted in this state.
                bool hasOldType1 = previousCoordType1Dict.TryGetValue(currentFloorTileLayer.coord, out var oldType1);
                bool hasOldType2 = previousCoordType2Dict.TryGetValue(currentFloorTileLayer.coord, out var oldType2);
                bool hasOldSegment = previousCoordSegmentDict.TryGetValue(currentFloorTileLayer.coord, out var oldSegment);

                Debug.LogFormat(
                    "[{0}] Prev Type: {1}:{2}, Prev Seg: {3}:{4} | Cur Type: {5}:{6}, Cur Seg: {7}:{8}",
                    currentFloorTileLayer.coord,
                    hasOldType1 ? oldType1.ToString() : "-",
                    hasOldType2 ? oldType2.ToString() : "-",
                    hasOldSegment ? oldSegment.x.ToString() : "-",
                    hasOldSegment ? oldSegment.y.ToString() : "-",
                    currentFloorTileLayer.terrainType1,
                    currentFloorTileLayer.terrainType2,
                    currentFloorTileLayer.terrainType1SegmentId,
                    currentFloorTileLayer.terrainType2SegmentId);

                return;
            }

            isPaintValid = true;
        }
    }

    public override void OnLeftMouseUp()
    {
        isPaintValid = false;

        // Ends the stroke and clears all per-stroke block and border state.
        StopPainting();
    }
    
    public override void OnScrollLeft()
    {
        if (!IsControlPressed())
        {
            // A plain scroll steps the brush by 0.2, while Control+scroll cycles the terrain by
            // one enum step.
            ChangeBrushSize(-0.2f);
        }
        else
        {
            // 控制键 + 滚动：切换地形类型
            ChangeTerrainIndex(-1);
        }
    }

    public override void OnScrollRight()
    {
        if (!IsControlPressed())
        {
            ChangeBrushSize(0.2f);
        }
        else
        {
            // 控制键 + 滚动：切换地形类型
            ChangeTerrainIndex(1);
        }
    }

    public override void Update()
    {
        UpdateProjector();

        if (Input.GetMouseButton(0))
        {
            // Paints on every frame the button is down, not just on the click. Painting is
            // suppressed over blocking UI, while Control or Alt is held, or after a non-paint
            // click.
            if (!InputManager.instance.isOverBlockingUI && !IsControlPressed() && !IsAltPressed() && isPaintValid)
            {
                DoDetailPaint();
            }
        }

        if (Input.GetKey(HotKeys.hotkeyDict[HotKeyID.MapEditorChangeScale]))
        {
            // Lets the scroll wheel resize the brush smoothly while the change-scale hotkey is
            // held, in addition to the fixed steps in OnScrollLeft and OnScrollRight.
            ChangeBrushSize(Input.GetAxis("Mouse ScrollWheel") * SCALE_MULTIPLIER);
        }

        if (Input.GetKeyDown(KeyCode.F7))
        {
            // The F7 debug window is seeded with the current debug segment ids; SetDebugTerrainIds
            // receives the edited values.
            var param = new DebugSetTerrainIdsWindow.Param();
            param.presetBaseId1 = debugBaseTerrainId1;
            param.presetBaseId2 = debugBaseTerrainId2;
            param.presetPaintId1 = debugPaintTerrainId1;
            param.presetPaintId2 = debugPaintTerrainId2;
            WindowManager.instance.OpenWindowOverlay<DebugSetTerrainIdsWindow>(param);
        }

        // Redraws the grid overlay only when the hovered tile changed.
        UpdateGridOverlay();
    }

    void UpdateProjector()
    {
        Vector3 pos = GameRender.instance.godSculptPrj.position;
        pos.x = currentTerrainInputPosition.x;
        pos.z = currentTerrainInputPosition.z;
        // Keeps the sculpt projector 20 units above the terrain point under the cursor, aligned on
        // x and z.
        pos.y = currentTerrainInputPosition.y + 20.0f;
        GameRender.instance.godSculptPrj.transform.position = pos;
    }

    void StartPainting()
    {
    }

    void StopPainting()
    {
        status = Status.NONE;

        // A stroke that never reached a second tile, with Shift+Alt held at release, swaps the two
        // segments of the tile it started on.
        if (paintingFloorTileLayer != null && !hasPaintedNewTile)
        {
            if (IsShiftPressed() && IsAltPressed())
            {
                paintingFloorTileLayer.SwitchTerrainSegments();
            }
        }

        hasPaintedNewTile = false;
        paintingFloorTileLayer = null;

        initialPaintDirection = initialPaintDirection90 = FloorIntVector2.ZERO;

        isInitialSwap = false;

        currentBorderLayer = null;
        borderEntryPoint = -1;
    }

    /// <summary>
    /// 设置调试地形 ID 并保存
    /// </summary>
    public void SetDebugTerrainIds(int base1, int base2, int paint1, int paint2)
    {
        // Values are stored both here and in PlayerPrefs under the same keys Enter reads, so they
        // carry over to the next Enter.
        debugBaseTerrainId1 = base1;
        debugBaseTerrainId2 = base2;
        debugPaintTerrainId1 = paint1;
        debugPaintTerrainId2 = paint2;

        // 保存到 PlayerPrefs
        PlayerPrefs.SetInt("DebugBaseTerrainId1", base1);
        PlayerPrefs.SetInt("DebugBaseTerrainId2", base2);
        PlayerPrefs.SetInt("DebugPaintTerrainId1", paint1);
        PlayerPrefs.SetInt("DebugPaintTerrainId2", paint2);
    }

    // 将地块设置为调试地形 ID
    void SetLayerToDebugTerrainIds(FloorTileLayer layer, bool isBase)
    {
        // Terrain types are fixed to Rock and Desert2; only the segment ids come from the debug
        // settings.
        if (isBase)
        {
            // 基础层 - 使用调试的基础地形 ID
            layer.SetTerrain(TerrainId.Rock, TerrainId.Desert2, debugBaseTerrainId1, debugBaseTerrainId2);
        }
        else
        {
            // 绘制层 - 使用调试的绘制地形 ID
            layer.SetTerrain(TerrainId.Rock, TerrainId.Desert2, debugPaintTerrainId1, debugPaintTerrainId2);
        }
    }

    /// <summary>
    /// Applies the debug paint segments on top of the layer's current segments through the same
    /// resolver DoDetailPaint uses, with fixed Rock and Desert2 types.
    /// </summary>
    void TryDebugPaintSegment(FloorTileLayer layer)
    {
        int t1SegId = layer.terrainType1SegmentId;
        int t2SegId = layer.terrainType2SegmentId;

        int newSeg1 = debugPaintTerrainId1;
        int newSeg2 = debugPaintTerrainId2;
        FloorTileLayerSegmentOverlayResolver.ResolveSegments(t1SegId, t2SegId, ref newSeg1, ref newSeg2);

        TerrainId type1 = TerrainId.Rock;
        TerrainId type2 = TerrainId.Desert2;
        // When the resolver returns 16 for both segments, type2 is set to type1, so the whole
        // layer becomes Rock.
        if (newSeg1 == 16 && newSeg2 == 16)
        {
            type2 = type1;
        }

        // 设置地形 ID 和区段
        layer.SetTerrain(type1, type2, newSeg1, newSeg2);
    }

    public void ChangeTerrainType(TerrainId terrainId)
    {
        Debug.Log($"ChangeTerrainType - terrainType:{terrainId.ToString()}");

        // Repeated picks of the same terrain neither log a change nor raise onTerrainTypeChanged.
        if (currentTerrainId == terrainId)
        {
            return;
        }

        currentTerrainId = terrainId;

        onTerrainTypeChanged?.Invoke(currentTerrainId);
    }

    /// <summary>
    /// Steps through TerrainId by its underlying value and wraps, treating the values as 0 to
    /// count-1. With N names, -1 from 0 gives N-1, and +1 from N-1 gives 0.
    /// </summary>
    void ChangeTerrainIndex(int change)
    {
        int count = Enum.GetNames(typeof(TerrainId)).Length;
        int newIndex = (int)currentTerrainId;
        newIndex += change;
        if (newIndex < 0)
        {
            newIndex = count - 1;
        }
        if (newIndex >= count)
        {
            newIndex = 0;
        }

        currentTerrainId = (TerrainId)newIndex;

        onTerrainTypeChanged?.Invoke(currentTerrainId);
    }

    void ChangeBrushSize(float change)
    {
        SetBrushSize(currentBrushSize + change);
    }

    /// <summary>
    /// Clamps to the range 0.1 to 10: a request of 12 becomes 10 and one of 0.05 becomes 0.1.
    /// </summary>
    public void SetBrushSize(float size)
    {
        currentBrushSize = size;
        if (currentBrushSize < 0.1f)
        {
            currentBrushSize = 0.1f;
        }

        if (currentBrushSize > 10.0f)
        {
            currentBrushSize = 10.0f;
        }

        onBrushSizeChanged?.Invoke(currentBrushSize);

        // Makes the projector's footprint match the brush radius used by DoDetailPaint.
        CameraManager.instance.mapEditorProjector.orthographicSize = currentBrushSize;
    }

    /// <summary>
    /// Collects layers to drop from affectedLayerDict after the foreach over it ends, because a
    /// Dictionary cannot be changed while it is being enumerated.
    /// </summary>
    List<FloorTileLayer> removeList = new List<FloorTileLayer>();
    /// <summary>
    /// Values each split write replaced, keyed by coordinate, kept only for the Comma debug log in
    /// OnLeftMouseDown.
    /// </summary>
    Dictionary<FloorIntVector2, FloorIntVector2> previousCoordSegmentDict = new Dictionary<FloorIntVector2, FloorIntVector2>(FloorIntVector2IDComparer.instance);
    Dictionary<FloorIntVector2, TerrainId> previousCoordType1Dict = new Dictionary<FloorIntVector2, TerrainId>(FloorIntVector2IDComparer.instance);
    Dictionary<FloorIntVector2, TerrainId> previousCoordType2Dict = new Dictionary<FloorIntVector2, TerrainId>(FloorIntVector2IDComparer.instance);

    /// <summary>
    /// PlayerPrefs keys under which DoDetailPaint saves the last brush position and size on every
    /// call.
    /// </summary>
    string PP_DEBUG_LAST_POS_X = "PP_DEBUG_LAST_POS_X";
    string PP_DEBUG_LAST_POS_Z = "PP_DEBUG_LAST_POS_Z";
    string PP_DEBUG_LAST_BRUSH_SIZE = "PP_DEBUG_LAST_BRUSH_SIZE";

    /// <summary>
    /// Circular brush paint. It finds where the circle meets each integer grid line and collects
    /// those crossings per tile. Tiles with two distinct crossings get a split through SetTerrain,
    /// and tiles deeper inside get the brush terrain on both segments. The preset parameters
    /// replace the cursor position and brush size, and also move currentFloorTileLayer to the tile
    /// under the preset point.
    /// </summary>
    void DoDetailPaint(bool isPreset = false, Vector2 presetPos = default, float presetBrushSize = 0)
    {
        if (currentFloorTileLayer == null)
        {
            return;
        }

        if(currentTerrainId == TerrainId.None)
        {
            return;
        }

        // Clears the previous call's crossing markers, so only the current circle is shown.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<DebugSphere>();

        Vector2 ptInput;
        float brushSize;

        if (isPreset)
        {
            ptInput = presetPos;
            brushSize = presetBrushSize;

            currentFloorTileLayer = Game.instance.floorData.GetLandLayer(new FloorIntVector2(Mathf.FloorToInt(ptInput.x), Mathf.FloorToInt(ptInput.y)));
        }
        else 
        {
            ptInput = new Vector2(currentTerrainInputPosition.x, currentTerrainInputPosition.z);
            brushSize = currentBrushSize;
        }

        // Saved on every painted frame; PlayerPrefs.Save writes them to storage each time.
        PlayerPrefs.SetFloat(PP_DEBUG_LAST_POS_X, ptInput.x);
        PlayerPrefs.SetFloat(PP_DEBUG_LAST_POS_Z, ptInput.y);
        PlayerPrefs.SetFloat(PP_DEBUG_LAST_BRUSH_SIZE, brushSize);
        PlayerPrefs.Save();

        // The box extends one tile past the radius. For centre x 5.5 and radius 2, i runs from
        // ceil(2.5)=3 while i < ceil(8.5), so over 3 to 8.
        float iMin = ptInput.x - (brushSize + 1);
        float iMax = ptInput.x + (brushSize + 1);

        float jMin = ptInput.y - (brushSize + 1);
        float jMax = ptInput.y + (brushSize + 1); 

        affectedLayerDict.Clear();
        FloorTileLayer currentLayer;
        // x axis
        int i, j;
        for (i = Mathf.CeilToInt(iMin); i < Mathf.CeilToInt(iMax); i++)
        {
            // Half-chord of the circle on the vertical line x=i. It is NaN when the line misses
            // the circle. With centre (5.5, 5.5) and radius 2, i=4 gives 1.32, so the crossings
            // are (4, 6.82) and (4, 4.18).
            float x = Mathf.Sqrt(brushSize * brushSize - (i - ptInput.x) * (i - ptInput.x));
            if (!float.IsNaN(x))
            {
                DebugSphere sphere = ResourceSingleton<AssetPoolManager>.Instance.Get<DebugSphere>();
                sphere.Activate();
                sphere.transform.localScale = Vector3.one * 0.2f;
                // Places a small pooled sphere on the ground at the crossing as a visual marker
                // only.
                GameRender.instance.floorRender.SetGroundLocationRaycast(new Vector3(i, 0, ptInput.y + x), sphere.transform, 5000, false);

                Vector2 worldLoc = new Vector2(i, ptInput.y + x);

                // A crossing on the line x=i lies on the edge shared by tile column i and column
                // i-1, so it is recorded for both tiles.
                FloorIntVector2 tileCoord = new FloorIntVector2(i, Mathf.FloorToInt(ptInput.y + x));
                FloorTile floorTile = Game.instance.floorData.GetFloorTile(tileCoord);

                if (floorTile != null)
                {
                    currentLayer = floorTile.GetLandLayer();

                    if (affectedLayerDict.TryGetValue(currentLayer, out var list))
                    {
                        list.Add(worldLoc);
                    }
                    else
                    {
                        affectedLayerDict.Add(currentLayer, new List<Vector2> { worldLoc });
                    }
                }

                tileCoord = new FloorIntVector2(i - 1, Mathf.FloorToInt(ptInput.y + x));
                floorTile = Game.instance.floorData.GetFloorTile(tileCoord);

                if (floorTile != null)
                {
                    currentLayer = floorTile.GetLandLayer();

                    if (affectedLayerDict.TryGetValue(currentLayer, out var list))
                    {
                        list.Add(worldLoc);
                    }
                    else
                    {
                        affectedLayerDict.Add(currentLayer, new List<Vector2> { worldLoc });
                    }
                }

                sphere = ResourceSingleton<AssetPoolManager>.Instance.Get<DebugSphere>();
                sphere.Activate();
                sphere.transform.localScale = Vector3.one * 0.2f;
                GameRender.instance.floorRender.SetGroundLocationRaycast(new Vector3(i, 0, ptInput.y - x), sphere.transform, 5000, false);

                worldLoc = new Vector2(i, ptInput.y - x);

                tileCoord = new FloorIntVector2(i, Mathf.FloorToInt(ptInput.y - x));
                floorTile = Game.instance.floorData.GetFloorTile(tileCoord);

                if (floorTile != null)
                {
                    currentLayer = floorTile.GetLandLayer();

                    if (affectedLayerDict.TryGetValue(currentLayer, out var list))
                    {
                        list.Add(worldLoc);
                    }
                    else
                    {
                        affectedLayerDict.Add(currentLayer, new List<Vector2> { worldLoc });
                    }
                }

                tileCoord = new FloorIntVector2(i - 1, Mathf.FloorToInt(ptInput.y - x));
                floorTile = Game.instance.floorData.GetFloorTile(tileCoord);

                if (floorTile != null)
                {
                    currentLayer = floorTile.GetLandLayer();

                    if (affectedLayerDict.TryGetValue(currentLayer, out var list))
                    {
                        list.Add(worldLoc);
                    }
                    else
                    {
                        affectedLayerDict.Add(currentLayer, new List<Vector2> { worldLoc });
                    }
                }
            }
        }

        // Same as the first loop for the horizontal lines y=j. Here a crossing belongs to tile
        // rows j and j-1.
        for (j = Mathf.CeilToInt(jMin); j < Mathf.CeilToInt(jMax); j++)
        {
            float y = Mathf.Sqrt(brushSize * brushSize - (j - ptInput.y) * (j - ptInput.y));
            if (!float.IsNaN(y))
            {
                DebugSphere sphere = ResourceSingleton<AssetPoolManager>.Instance.Get<DebugSphere>();
                sphere.Activate();
                sphere.transform.localScale = Vector3.one * 0.2f;
                GameRender.instance.floorRender.SetGroundLocationRaycast(new Vector3(ptInput.x + y, 0, j), sphere.transform, 5000, false);

                Vector2 worldLoc = new Vector2(ptInput.x + y, j);

                FloorIntVector2 tileCoord = new FloorIntVector2(Mathf.FloorToInt(ptInput.x + y), j);
                FloorTile floorTile = Game.instance.floorData.GetFloorTile(tileCoord);

                if (floorTile != null)
                {
                    currentLayer = floorTile.GetLandLayer();

                    if (affectedLayerDict.TryGetValue(currentLayer, out var list))
                    {
                        list.Add(worldLoc);
                    }
                    else
                    {
                        affectedLayerDict.Add(currentLayer, new List<Vector2> { worldLoc });
                    }
                }

                tileCoord = new FloorIntVector2(Mathf.FloorToInt(ptInput.x + y), j - 1);
                floorTile = Game.instance.floorData.GetFloorTile(tileCoord);

                if (floorTile != null)
                {
                    currentLayer = floorTile.GetLandLayer();

                    if (affectedLayerDict.TryGetValue(currentLayer, out var list))
                    {
                        list.Add(worldLoc);
                    }
                    else
                    {
                        affectedLayerDict.Add(currentLayer, new List<Vector2> { worldLoc });
                    }
                }

                sphere = ResourceSingleton<AssetPoolManager>.Instance.Get<DebugSphere>();
                sphere.Activate();
                sphere.transform.localScale = Vector3.one * 0.2f;
                GameRender.instance.floorRender.SetGroundLocationRaycast(new Vector3(ptInput.x - y, 0, j), sphere.transform, 5000, false);

                worldLoc = new Vector2(ptInput.x - y, j);

                tileCoord = new FloorIntVector2(Mathf.FloorToInt(ptInput.x - y), j);
                floorTile = Game.instance.floorData.GetFloorTile(tileCoord);

                if (floorTile != null)
                {
                    currentLayer = floorTile.GetLandLayer();

                    if (affectedLayerDict.TryGetValue(currentLayer, out var list))
                    {
                        list.Add(worldLoc);
                    }
                    else
                    {
                        affectedLayerDict.Add(currentLayer, new List<Vector2> { worldLoc });
                    }
                }

                tileCoord = new FloorIntVector2(Mathf.FloorToInt(ptInput.x - y), j - 1);
                floorTile = Game.instance.floorData.GetFloorTile(tileCoord);

                if (floorTile != null)
                {
                    currentLayer = floorTile.GetLandLayer();

                    if (affectedLayerDict.TryGetValue(currentLayer, out var list))
                    {
                        list.Add(worldLoc);
                    }
                    else
                    {
                        affectedLayerDict.Add(currentLayer, new List<Vector2> { worldLoc });
                    }
                }
            }
        }

        removeList.Clear();

        foreach (var kvp in affectedLayerDict)
        {
            // A tile with fewer than two crossings cannot be split and is dropped. If it lies
            // close enough, the fill loop below may still paint it whole.
            if (kvp.Value.Count < 2)
            {
                removeList.Add(kvp.Key);
            }
            else
            {
                // Only the first two crossings are used. t is the crossing's fraction along the
                // edge it lies on: for (3, 5.3) on tile (3, 5), x is whole, so t = 0.3.
                float t1 = UnityEngine.Mathf.Approximately(kvp.Value[0].x % 1, 0) ? kvp.Value[0].y % 1 : kvp.Value[0].x % 1;
                float t2 = UnityEngine.Mathf.Approximately(kvp.Value[1].x % 1, 0) ? kvp.Value[1].y % 1 : kvp.Value[1].x % 1;

                int index1;
                int index2;

                // Converts a crossing into a perimeter id, snapped to a corner or edge midpoint.
                // The ids are 0 at (x, y+1), 2 at (x+0.5, y+1), 4 at (x+1, y+1), 6 at (x+1,
                // y+0.5), 8 at (x+1, y), 10 at (x+0.5, y), 12 at (x, y) and 14 at (x, y+0.5), with
                // 16 wrapping to 0. For example, (3, 5.3) on tile (3, 5) gives 12 + 1*2 = 14.
                if (UnityEngine.Mathf.Approximately(kvp.Value[0].x % 1, 0))
                {
                    if (Math.Abs(kvp.Value[0].x - kvp.Key.coord.x) < 0.01f)
                    {
                        index1 = 12 + UnityEngine.Mathf.RoundToInt(t1 * 2) * 2;
                    }
                    else
                    {
                        index1 = 8 - UnityEngine.Mathf.RoundToInt(t1 * 2) * 2;
                    }
                }
                else
                {
                    if (Math.Abs(kvp.Value[0].y - kvp.Key.coord.y) < 0.01f)
                    {
                        index1 = 12 - UnityEngine.Mathf.RoundToInt(t1 * 2) * 2;
                    }
                    else
                    {
                        index1 = UnityEngine.Mathf.RoundToInt(t1 * 2) * 2;
                    }

                }

                if (UnityEngine.Mathf.Approximately(kvp.Value[1].x % 1, 0))
                {
                    if (Math.Abs(kvp.Value[1].x - kvp.Key.coord.x) < 0.01f)
                    {
                        index2 = 12 + UnityEngine.Mathf.RoundToInt(t2 * 2) * 2;
                    }
                    else
                    {
                        index2 = 8 - UnityEngine.Mathf.RoundToInt(t2 * 2) * 2;
                    }
                }
                else
                {
                    if (Math.Abs(kvp.Value[1].y - kvp.Key.coord.y) < 0.01f)
                    {
                        index2 = 12 - UnityEngine.Mathf.RoundToInt(t2 * 2) * 2;
                    }
                    else
                    {
                        index2 = UnityEngine.Mathf.RoundToInt(t2 * 2) * 2;
                    }
                }

                int part1 = UnityEngine.Mathf.Min(index1, index2);
                int part2 = UnityEngine.Mathf.Max(index1, index2);

                // Picks the perimeter id halfway along the arc from part1 to part2. For ids 6 and
                // 14, middle = 14 - 4 = 10.
                int middle = part2 - (part2 - part1) / 2;
                Vector2 middleOffset = FloorIntVector2.GetOffsetByEdgeId(middle);

                // 计算笔刷中心到中间边缘点的距离，如果大于笔刷半径则取对侧
                float dist = Mathf.RoundToInt(Vector2.Distance(ptInput, new Vector2(kvp.Key.coord.x + middleOffset.x, kvp.Key.coord.y + middleOffset.y)) * 100) / 100.0f;
                // If the middle point lies outside the brush (distance rounded to two decimals),
                // the opposite point 8 ids away is used instead. For middle 10 this gives 18 - 16
                // = 2.
                int corner = middle;
                if (dist > brushSize)
                {
                    corner = middle + 8;
                    if (corner >= 16)
                    {
                        corner -= 16;
                    }
                }

                // 构建段索引
                if (corner > part1 && corner < part2)
                {
                    // The order of the pair records which side of the split the brush covers. If
                    // the probe point lies strictly inside the part1 to part2 arc, the pair is
                    // reversed. For 6 and 14 with point 10 inside the brush, the result is (14,
                    // 6); with point 10 outside, it is (6, 14).
                    index1 = part2;
                    index2 = part1;
                }
                else
                {
                    index1 = part1;
                    index2 = part2;
                }

                // A left-edge crossing near the top snaps to 16, which is the same point as 0.
                if(index1 >= 16)
                {
                    index1 -= 16;
                }

                if(index2 >= 16)
                {
                    index2 -= 16;
                }

                // Two crossings snapped to the same point (including 0 and 16) give no split, so
                // the tile is dropped.
                if(Mathf.Abs(index1 - index2) % 16 != 0)
                {
                    TerrainId newType1;
                    TerrainId newType2;

                    int sourceSegment1 = kvp.Key.terrainType1SegmentId;
                    int sourceSegment2 = kvp.Key.terrainType2SegmentId;

                    bool isType2TheSame = false;

                    // When the brush terrain already fills the layer's second slot, the source
                    // segments are swapped so the resolver sees the brush terrain first.
                    // isType2TheSame also keeps terrainType1 as the other terrain.
                    if (currentTerrainId == kvp.Key.terrainType2)
                    {
                        sourceSegment1 = kvp.Key.terrainType2SegmentId;
                        sourceSegment2 = kvp.Key.terrainType1SegmentId;
                        isType2TheSame = true;
                    }
                
                    newType1 = currentTerrainId;
                    newType2 = currentTerrainId;

                    int newSeg1 = index1;
                    int newSeg2 = index2;

                    // Existing segments are merged with the new cut by ResolveSegments unless both
                    // are 1.
                    if (sourceSegment1 != 1 || sourceSegment2 != 1)
                    {
                        FloorTileLayerSegmentOverlayResolver.ResolveSegments(sourceSegment1, sourceSegment2, ref newSeg1, ref newSeg2);
                    }

                    // If the merged pair collapses to one id, the tile becomes the brush terrain
                    // on both slots with segments 1 and 1.
                    if (newSeg1 == newSeg2)
                    {
                        newSeg1 = 1;
                        newSeg2 = 1;
                    }

                    // 记录之前的地形类型和区段，用于调试日志
                    previousCoordType1Dict[kvp.Key.coord] = kvp.Key.terrainType1;
                    previousCoordType2Dict[kvp.Key.coord] = kvp.Key.terrainType2;
                    previousCoordSegmentDict[kvp.Key.coord] = new FloorIntVector2(kvp.Key.terrainType1SegmentId, kvp.Key.terrainType2SegmentId);

                    // 设置地形 ID 和区段
                    if (newSeg1 == 1 && newSeg2 == 1)
                    {
                        kvp.Key.SetTerrain(newType1, newType2, newSeg1, newSeg2);
                    }
                    else
                    {
                        // Puts the brush terrain in slot 1 and keeps one existing terrain for slot
                        // 2: terrainType1 when the brush matched slot 2, otherwise terrainType2.
                        kvp.Key.SetTerrain(newType1, isType2TheSame ? kvp.Key.terrainType1 : kvp.Key.terrainType2, newSeg1, newSeg2);
                    }
                }
                else
                {
                    removeList.Add(kvp.Key);
                }
            }
        }

        // Removal happens after the enumeration above, walking the list backwards.
        i = removeList.Count;
        while (i-- > 0)
        {
            affectedLayerDict.Remove(removeList[i]);
        }

        // 填充笔刷内部地块
        for (i = -Mathf.CeilToInt(brushSize); i <= brushSize; i++)
        {
            // The loop bounds are asymmetric because the upper test compares against the float
            // radius. Radius 2 spans offsets -2 to 2, while radius 1.5 spans -2 to 1. The scan is
            // centred on the hovered tile's coordinate, not the exact brush point.
            for (j = -Mathf.CeilToInt(brushSize); j <= brushSize; j++)
            {
                FloorIntVector2 tileCoord = new FloorIntVector2(currentFloorTileLayer.coord.x + i, currentFloorTileLayer.coord.y + j);
                // Offsets that CheapDistanceCheck rejects for the radius are skipped.
                if (!FloorIntVector2.CheapDistanceCheck(tileCoord, currentFloorTileLayer.coord, brushSize))
                {
                    continue;
                }

                FloorTile floorTile = Game.instance.floorData.GetFloorTile(tileCoord);

                if (floorTile != null)
                {
                    currentLayer = floorTile.GetLandLayer();

                    // Tiles still in affectedLayerDict keep the split just written. Every other
                    // tile in range gets the brush terrain on both slots with segments 0 and 0.
                    if (!affectedLayerDict.ContainsKey(currentLayer))
                    {
                        currentLayer.SetTerrain(currentTerrainId, currentTerrainId, 0, 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps each crossed tile layer to its circle crossings in discovery order. DoDetailPaint
    /// clears it at the start of every call.
    /// </summary>
    Dictionary<FloorTileLayer, List<Vector2>> affectedLayerDict = new Dictionary<FloorTileLayer, List<Vector2>>();

    /// <summary>
    /// Paints the hovered tile whole with the brush terrain, once per tile, skipping a tile that
    /// equals paintingFloorTileLayer.
    /// </summary>
    void DoBlockPaint()
    {
        if (currentFloorTileLayer == null)
        {
            return;
        }

        if (currentTerrainId == TerrainId.None)
        {
            return;
        }

        if (paintingFloorTileLayer == currentFloorTileLayer)
        {
            return;
        }

        paintingFloorTileLayer = currentFloorTileLayer;

        paintingFloorTileLayer.SetTerrain(currentTerrainId);
    }

    /// <summary>
    /// Wraps a perimeter id into 0 to 15 by adding or subtracting 16 once: -2 becomes 14 and 18
    /// becomes 2.
    /// </summary>
    void NormaliseBorderId(ref int borderId)
    {
        if (borderId > 15)
        {
            borderId = (borderId - 16);
        }

        if (borderId < 0)
        {
            borderId = borderId + 16;
        }
    }

    public void ChangeTerrainType2(TerrainId newTerrainId)
    {
        if (newTerrainId == terrainType2)
        {
            return;
        }

        terrainType2 = newTerrainId;

        onTerrainType2Changed?.Invoke(newTerrainId);
    }

    /// <summary>
    /// Traces a two-terrain border as the cursor moves between orthogonally adjacent tiles. Each
    /// crossing snaps the cursor's fraction along the shared edge to a corner or midpoint, with
    /// 0.25 and 0.75 as the thresholds. The tile just left is then written with its entry and exit
    /// ids. The exit becomes the next tile's entry, using the same perimeter ids as DoDetailPaint.
    /// </summary>
    void DoBorderLine()
    {
        if (currentFloorTileLayer == null)
        {
            return;
        }

        if(currentFloorTileLayer == currentBorderLayer)
        {
            return;
        }

        if (currentTerrainId == TerrainId.None)
        {
            return;
        }

        if (terrainType2 == TerrainId.None)
        {
            return;
        }

        if (currentFloorTileLayer != currentBorderLayer)
        {
            if (currentBorderLayer != null)
            {
                int border1 = borderEntryPoint;
                int border2 = 0;

                int exitPoint = 0;

                // For a diagonal or longer jump no branch matches, so border2 and exitPoint stay
                // 0.
                FloorIntVector2 direction = currentFloorTileLayer.coord - currentBorderLayer.coord;
                if (direction.x == 0)
                {
                    // Moving up from x fraction 0.5 ends the old tile's border at 2 (top midpoint)
                    // and enters the new tile at 10 (bottom midpoint).
                    if (direction.y == 1)
                    {
                        // UP
                        if (currentTerrainInputPosition.x % 1 < 0.25f)
                        {
                            border2 = 0;
                            exitPoint = 12;
                        }
                        else if(currentTerrainInputPosition.x % 1 < 0.75f)
                        {
                            border2 = 2;
                            exitPoint = 10;
                        }
                        else
                        {
                            border2 = 4;
                            exitPoint = 8;
                        }
                    }
                    else if (direction.y == -1)
                    {
                        // DOWN
                        if (currentTerrainInputPosition.x % 1 < 0.25f)
                        {
                            border2 = 12;
                            exitPoint = 0;
                        }
                        else if (currentTerrainInputPosition.x % 1 < 0.75f)
                        {
                            border2 = 10;
                            exitPoint = 2;
                        }
                        else
                        {
                            border2 = 8;
                            exitPoint = 4;
                        }
                    }
                }
                else if (direction.y == 0)
                {
                    if (direction.x == -1)
                    {
                        // LEFT
                        if (currentTerrainInputPosition.z % 1 < 0.25f)
                        {
                            border2 = 12;
                            exitPoint = 8;
                        }
                        else if (currentTerrainInputPosition.z % 1 < 0.75f)
                        {
                            border2 = 14;
                            exitPoint = 6;
                        }
                        else
                        {
                            border2 = 0;
                            exitPoint = 4;
                        }
                    }
                    else if(direction.x == 1)
                    {
                        // RIGHT
                        if (currentTerrainInputPosition.z % 1 < 0.25f)
                        {
                            border2 = 8;
                            exitPoint = 12;
                        }
                        else if (currentTerrainInputPosition.z % 1 < 0.75f)
                        {
                            border2 = 6;
                            exitPoint = 14;
                        }
                        else
                        {
                            border2 = 4;
                            exitPoint = 0;
                        }
                    }
                }

                // A tile is written only once both its entry and its exit are known.
                if (borderEntryPoint > -1)
                {
                    currentBorderLayer.SetTerrain(currentTerrainId, terrainType2, border1, border2);
                }

                borderEntryPoint = exitPoint;
                if (borderEntryPoint > 15)
                {
                    borderEntryPoint -= 16;
                }
            }

            // The trace advances even when nothing was written, so the next crossing uses this
            // tile as the previous one.
            currentBorderLayer = currentFloorTileLayer;
        }
    }

    void SwapTerrain()
    {
        if (currentFloorTileLayer == null)
        {
            return;
        }

        // Swaps the hovered layer's two terrain segments in place.
        currentFloorTileLayer.SwitchTerrainSegments();
    }

    /// <summary>
    /// The stored id is passed to ClearById and then reset to 0.
    /// </summary>
    void ClearGridOverlay()
    {
        GameRender.instance.floorRender.gridOverlayRenderManager.ClearById(currentGridId);

        currentGridId = 0;
    }

    void UpdateGridOverlay(bool isForce = false)
    {
        // The overlay is rebuilt only when the hovered tile changed, or when a redraw is forced.
        if (!hasFloorTileLayerChanged && !isForce)
        {
            return;
        }

        ClearGridOverlay();

        if (currentFloorTileLayer == null)
        {
            return;
        }

        // Draws a construction grid at the hovered tile and keeps its id so the next change or
        // Exit can clear it.
        currentGridId = GameRender.instance.floorRender.gridOverlayRenderManager.DrawOverlay(GridOverlayRender.Type.ConstructionGrid, currentFloorTileLayer.coord, true, 3);
    }

    private enum Status
    {
        NONE,
        BLOCK,
        DETAIL,
    }
}
