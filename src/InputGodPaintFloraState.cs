/*
 * Map-editor input state that places, erases, recolours and adjusts flora entities on land tiles.
 * Enter selects a type through ChangeFlora, which builds a preview entity (tempFlora). Each Update
 * runs UpdateFlora while a drag mode is active, applies the hotkey adjustments, then
 * UpdateHighlights positions the preview and marks its footprint tiles. Random scale,
 * sub-position, rotation and colours are rolled ahead of time and shared by the preview and the
 * next created flora, so the preview shows what the next placement will look like. Scale limits
 * chosen for each type are kept in two dictionaries across type switches, and mouse up ends every
 * drag mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InputGodPaintFloraState : InputBaseState
{
    public InputGodPaintFloraState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    /// <summary>
    /// Bounds for rndScale under the current type. ChangeMinScale and ChangeMaxScale keep them
    /// inside the type's own FloraInfo range.
    /// </summary>
    public float minScale { get; private set; }
    public float maxScale { get; private set; }

    private enum Mode
    {
        Individual,
        Brush
    }

    /// <summary>
    /// Degrees added per unit of scroll wheel while the rotation hotkey is held. UpdateFlora also
    /// uses it as the +30 degree edge of the horizontal drag band.
    /// </summary>
    private const float ROTATION_MULTIPLIER = 30f;
    /// <summary>
    /// Scroll-to-height factor for rndSubPos.z. A wheel step of 0.1 adds 0.6 to z, and the preview
    /// rises by a tenth of that (0.06).
    /// </summary>
    private const float Z_POS_MULTIPLIER = 6f;
    /// <summary>
    /// Scroll-to-scale factor. A wheel step of 0.1 changes rndScale by 0.07 before clamping.
    /// </summary>
    private const float SCALE_MULTIPLIER = 0.7f;
    private Mode mode;

    /// <summary>
    /// True from mouse down to mouse up, so UpdateFlora runs every frame and a drag keeps painting.
    /// </summary>
    private bool isPainting;

    /// <summary>
    /// Preview entity shown under the cursor. It is rebuilt on every type change and destroyed by
    /// ClearFloraPrefab.
    /// </summary>
    private Flora tempFlora;

    public FloraID currentFloraTypeId = FloraID._NONE;
    private FloorIntVector2 currentRotation = FloorIntVector2.DEFAULT_ROTATION;

    /// <summary>
    /// Last colour range ids chosen for each palette. ChangeColourRange1 updates them, and
    /// ChangeFlora restores them when switching types.
    /// </summary>
    private ColourRangeID prevFloraCol = ColourRangeID.FLORA_1;
    private ColourRangeID prevRockCol = ColourRangeID.ROCK_1;

    public ColourRange currentColourRange1;
    public float currentColourRange1Factor;
    public ColourRange currentColourRange2;
    public float currentColourRange2Factor;
    /// <summary>
    /// Passed unchanged to CreateFlora and to the preview, so changing it needs no reroll.
    /// </summary>
    public float currentColour2Factor;

    /// <summary>
    /// Values rolled by IterateRandomProperties and applied both to the preview and to the next
    /// placed flora.
    /// </summary>
    private float rndScale;
    /// <summary>
    /// x and y are offsets within the tile around its centre. z is a height offset that survives
    /// rerolls and is only reset by type changes or height pre-adjustment.
    /// </summary>
    private Vector3 rndSubPos;
    private float rndRotation;
    private Color32 rndColour1;
    private Color32 rndColour2;

    /// <summary>
    /// Scale limits remembered for each type, replayed through the clamps in ChangeMinScale and
    /// ChangeMaxScale when the type is chosen again.
    /// </summary>
    private Dictionary<FloraID, float> floraMinScaleDict = new Dictionary<FloraID, float>(FloraIDComparer.instance);
    private Dictionary<FloraID, float> floraMaxScaleDict = new Dictionary<FloraID, float>(FloraIDComparer.instance);

    /// <summary>
    /// Static events raised on type change and after flora are created or erased.
    /// </summary>
    public static event Action<FloraID> onFloraTypeChanged;
    public static event Action onFloraCountChanged;

    private FloraInfo currentFloraInfo;

    /// <summary>
    /// While a pre-adjust hotkey is held, the tile and terrain position are frozen, so scrolling
    /// changes height or rotation without the cursor moving the target.
    /// </summary>
    private bool isPreAdjustingHeight;
    private bool isPreAdjustingRotation;
    private float preAdjustmentRndSubPosZ;
    private FloorTileLayer preAdjustmentFixedCurrentFloorTileLayer;
    private Vector3 preAdjustmentFixedCurrentTerrainInputPosition;

    private bool isMoving;
    private Flora movingFlora;
    /// <summary>
    /// Fields for dragging an existing flora to a new tile. The tile is resolved each frame in
    /// UpdateFlora and committed in StopMoving.
    /// </summary>
    private Vector3 moveOffset;
    private Vector3 movingTerrainInputPosition;
    private FloorTileLayer movingNewFloorTileLayer;

    /// <summary>
    /// Scale and rotation drag. The start values are captured on press, and each frame recomputes
    /// from the mouse delta against them, not incrementally.
    /// </summary>
    private bool isScaleRotationResizing;
    private Flora scaleResizeFlora;
    private float scaleResizeStartScale;
    private float scaleResizeStartRotation;
    private Vector2 scaleResizeStartMousePos;

    /// <summary>
    /// Vertical drag of an existing flora's height offset, also computed from the captured start
    /// values.
    /// </summary>
    private bool isSubPositionMoving;
    private Flora subPositionMoveFlora;
    private float subPositionMoveStartPosition;
    private Vector2 subPositionMoveStartMousePos;

    /// <summary>
    /// Last flora recoloured by the P key. It stops one flora being recoloured on every frame of a
    /// drag, and mouse up clears it.
    /// </summary>
    private Entity previousEntity;

    /// <summary>
    /// Types offered by the editor. Enter uses the first entry when no type has been chosen yet.
    /// </summary>
    public static List<FloraID> availableFlora = new List<FloraID> { FloraID.FIR_TREE, FloraID.CYPRESS_TREE,
        FloraID.PALM_TREE, FloraID.CACTUS_TREE, FloraID.CACTUS_BUSH, FloraID.SMALL_ROCK, FloraID.MOUNTAIN_2_1_A,
        FloraID.MOUNTAIN_2_2_C_TALL, FloraID.MOUNTAIN_3_3_A };

    /// <summary>
    /// Overlay group taken in Enter and released in Exit. UpdateHighlights clears and refills it
    /// every frame.
    /// </summary>
    private HighlightOverlayGroup mainOverlayGroup;

    /// <summary>
    /// Drops every entity and tile reference held by this state and destroys the preview render, so
    /// nothing is kept past the game.
    /// </summary>
    public override void UnInitGame()
    {
        base.UnInitGame();
        ClearFloraPrefab();
        tempFlora = null;
        movingFlora = null;
        scaleResizeFlora = null;
        subPositionMoveFlora = null;
        movingNewFloorTileLayer = null;
        preAdjustmentFixedCurrentFloorTileLayer = null;
        previousEntity = null;
    }

    #region Overrides
    /// <summary>
    /// Unset scale bounds default to 1. ChangeFlora must run here because Update reads
    /// currentFloraInfo and tempFlora from the first frame.
    /// </summary>
    public override void Enter()
    {
        if (minScale <= 0)
            minScale = 1;

        if (maxScale <= 0)
            maxScale = 1;

        if (currentFloraTypeId == FloraID._NONE)
            currentFloraTypeId = availableFlora[0];
        ChangeFlora(currentFloraTypeId);

        mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
    }

    /// <summary>
    /// Ends all drag modes before destroying the preview, then returns the overlay group.
    /// </summary>
    public override void Exit()
    {
        StopScaleResizing();
        StopSubPositionMoving();
        StopMoving();
        StopPaint();
        ClearFloraPrefab();

        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;

        base.Exit();
    }

    /// <summary>
    /// Control-click adopts the type of the flora under the cursor instead of painting.
    /// </summary>
    public override void OnLeftMouseDown()
    {
        if (IsControlPressed())
        {
            DoSelectExistingType();
        }
        else
        {
            StartPaint();
        }
    }

    /// <summary>
    /// Every mode ends on release. Resetting previousEntity lets the next P drag recolour the same
    /// flora again.
    /// </summary>
    public override void OnLeftMouseUp()
    {
        StopScaleResizing();
        StopSubPositionMoving();
        StopMoving();
        StopPaint();
        StopPreAdjustmentHeight();
        StopPreAdjustmentRotation();

        previousEntity = null;
    }

    /// <summary>
    /// Scroll input steps through types by enum index, wrapping at both ends.
    /// </summary>
    public override void OnScrollLeft()
    {
        ChangeFlora(-1);
    }

    public override void OnScrollRight()
    {
        ChangeFlora(1);
    }

    /// <summary>
    /// UpdateFlora runs only during a drag mode. Hotkeys, pre-adjustments and highlights are
    /// handled every frame.
    /// </summary>
    public override void Update()
    {
        if (isPainting || isScaleRotationResizing || isMoving || isSubPositionMoving)
            UpdateFlora();

        // R steps the grid rotation only for types that cannot rotate freely. Freely rotating
        // types face by rndRotation instead.
        if (Input.GetKeyDown(KeyCode.R))
        {
            if (!currentFloraInfo.can360Rotate)
            {
                currentRotation.Rotate(1);
            }
        }

        // Scale hotkey plus wheel nudges rndScale, then clamps it into [minScale, maxScale].
        if (Input.GetKey(HotKeys.hotkeyDict[HotKeyID.MapEditorChangeScale]))
        {
            rndScale += Input.GetAxis("Mouse ScrollWheel") * SCALE_MULTIPLIER;
            if (rndScale < minScale)
            {
                rndScale = minScale;
            }

            if (rndScale > maxScale)
            {
                rndScale = maxScale;
            }
        }

        // StartPreAdjustmentHeight runs once per press while the flag is set. Releasing the key
        // clears the flag.
        if (Input.GetKey(HotKeys.hotkeyDict[HotKeyID.MapEditorChangeYPosition]))
        {
            if (!isPreAdjustingHeight)
                StartPreAdjustmentHeight();
        }
        else
        {
            StopPreAdjustmentHeight();
        }

        if (Input.GetKey(HotKeys.hotkeyDict[HotKeyID.MapEditorChangeRotation]))
        {
            if (!isPreAdjustingRotation)
                StartPreAdjustmentRotation();
        }
        else
        {
            StopPreAdjustmentRotation();
        }

        // Runs after the start checks, so a pre-adjustment begun this frame already takes this
        // frame's scroll.
        UpdatePreAdjustments();

        UpdateHighlights();
    }

    public override InputManager.TerrainHitMode GetTerrainHitMode()
    {
        return InputManager.TerrainHitMode.LAND;
    }
    #endregion Overrides

    /// <summary>
    /// Raises the requested minimum to the type's info minimum. The dictionary keeps the value as
    /// passed, and ChangeFlora replays it through this same clamp later.
    /// </summary>
    public void ChangeMinScale(float minScale)
    {
        this.minScale = minScale;
        if (this.minScale < currentFloraInfo.minScale)
        {
            this.minScale = currentFloraInfo.minScale;
        }

        if (rndScale < minScale)
        {
            rndScale = minScale;
        }

        floraMinScaleDict[currentFloraTypeId] = minScale;
    }

    /// <summary>
    /// Mirror of ChangeMinScale: lowers the requested maximum to the type's info maximum and
    /// remembers the passed value for the type.
    /// </summary>
    public void ChangeMaxScale(float maxScale)
    {
        this.maxScale = maxScale;
        if (this.maxScale > currentFloraInfo.maxScale)
        {
            this.maxScale = currentFloraInfo.maxScale;
        }

        if (rndScale > maxScale)
        {
            rndScale = maxScale;
        }

        floraMaxScaleDict[currentFloraTypeId] = maxScale;
    }

    /// <summary>
    /// Picks the rock or flora palette by the type's colour category, remembers the id for later
    /// type switches, and rerolls colour 1 so the preview updates at once.
    /// </summary>
    public void ChangeColourRange1(ColourRangeID id)
    {
        if (currentFloraInfo.colourPaletteCategory == Flora.ColourPaletteCategory.Rock)
        {
            prevRockCol = id;
            currentColourRange1 = ResourceSingleton<GameColours>.Instance.rocksColourDict[id];
        }
        else
        {
            prevFloraCol = id;
            currentColourRange1 = ResourceSingleton<GameColours>.Instance.floraColourDict[id];
        }
        IterateRandomColour1();
    }

    public void ChangeColourRange1Factor(float newFactor)
    {
        currentColourRange1Factor = newFactor;
        IterateRandomColour1();
    }

    /// <summary>
    /// Unlike range 1, the chosen id is not remembered. ChangeFlora resets range 2 to the
    /// remembered range 1 id.
    /// </summary>
    public void ChangeColourRange2(ColourRangeID id)
    {
        if (currentFloraInfo.colourPaletteCategory == Flora.ColourPaletteCategory.Rock)
        {
            currentColourRange2 = ResourceSingleton<GameColours>.Instance.rocksColourDict[id];
        }
        else
        {
            currentColourRange2 = ResourceSingleton<GameColours>.Instance.floraColourDict[id];
        }
        IterateRandomColour2();
    }

    public void ChangeColourRange2Factor(float newFactor)
    {
        currentColourRange2Factor = newFactor;
        IterateRandomColour2();
    }

    public void ChangeColour2Factor(float newFactor)
    {
        currentColour2Factor = newFactor;
    }

    /// <summary>
    /// Rerolls every random property. It is called after a type change and after each placement, so
    /// consecutive flora differ.
    /// </summary>
    private void IterateRandomProperties()
    {
        IterateRandomScale();
        IterateRandomPosition();
        IterateRandomRotation();
        IterateRandomColour1();
        IterateRandomColour2();
    }

    private void IterateRandomScale()
    {
        // If minScale equals maxScale the result is that exact value.
        rndScale = UnityEngine.Random.Range(minScale, maxScale);
    }

    private void IterateRandomPosition()
    {
        // x and y fall within ±maxSubPositionOffset and z is carried over. UpdateHighlights
        // overwrites x and y with the cursor offset for types that allow a sub-location.
        rndSubPos = new Vector3(UnityEngine.Random.Range(-currentFloraInfo.maxSubPositionOffset, currentFloraInfo.maxSubPositionOffset),
            UnityEngine.Random.Range(-currentFloraInfo.maxSubPositionOffset, currentFloraInfo.maxSubPositionOffset), rndSubPos.z);
    }

    private void IterateRandomRotation()
    {
        // Types without free rotation always get 0 here. Their facing comes from currentRotation.
        rndRotation = 0f;
        if (currentFloraInfo.can360Rotate)
        {
            rndRotation = UnityEngine.Random.Range(0f, 360f);
        }
    }

    private void IterateRandomColour1()
    {
        // A fresh random seed on each call gives a new colour from the current range.
        rndColour1 = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange1, UnityEngine.Random.Range(0, int.MaxValue));
    }

    private void IterateRandomColour2()
    {
        rndColour2 = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange2, UnityEngine.Random.Range(0, int.MaxValue));
    }

    /// <summary>
    /// The order matters. The info is loaded first, because the scale clamps and rerolls read it.
    /// Limits are set before rerolling so rndScale lands in the new range. The preview is rebuilt
    /// last, and then listeners are notified.
    /// </summary>
    public void ChangeFlora(FloraID floraTypeId)
    {
        currentFloraTypeId = floraTypeId;
        currentFloraInfo = currentFloraTypeId.ToInfo();
        if (currentFloraInfo.category == Flora.Category.Rock)
        {
            currentColourRange1 = ResourceSingleton<GameColours>.Instance.rocksColourDict[prevRockCol];
            currentColourRange2 = ResourceSingleton<GameColours>.Instance.rocksColourDict[prevRockCol];
        }
        else
        {
            currentColourRange1 = ResourceSingleton<GameColours>.Instance.floraColourDict[prevFloraCol];
            currentColourRange2 = ResourceSingleton<GameColours>.Instance.floraColourDict[prevFloraCol];
        }

        // A remembered limit for this type wins. Otherwise the type's own info limits apply.
        if (floraMinScaleDict.ContainsKey(floraTypeId))
            ChangeMinScale(floraMinScaleDict[floraTypeId]);
        else
            ChangeMinScale(currentFloraInfo.minScale);

        if (floraMaxScaleDict.ContainsKey(floraTypeId))
            ChangeMaxScale(floraMaxScaleDict[floraTypeId]);
        else
            ChangeMaxScale(currentFloraInfo.maxScale);

        IterateRandomProperties();

        // Freely rotating types drop any grid rotation left from a previous type.
        if (currentFloraInfo.can360Rotate)
        {
            currentRotation = FloorIntVector2.DEFAULT_ROTATION;
        }

        // Only this type keeps a height offset across a type switch.
        if (currentFloraInfo.typeId != FloraID.MOUNTAIN_2_2_C_TALL)
            rndSubPos.z = 0;

        CreateFloraPrefab();

        if (onFloraTypeChanged != null)
        {
            onFloraTypeChanged(currentFloraTypeId);
        }
    }

    /// <summary>
    /// Destroys only the preview's render and drops the reference. It does nothing when no preview
    /// exists.
    /// </summary>
    private void ClearFloraPrefab()
    {
        if (tempFlora != null)
        {
            tempFlora.DestroyRender();
            tempFlora = null;
        }
    }

    private void CreateFloraPrefab()
    {
        ClearFloraPrefab();

        // The type id is narrowed to a byte for GenerateObject. OnTempCreation is called before
        // the render is created.
        tempFlora = Entity.GenerateObject<Flora>((byte)currentFloraTypeId);
        tempFlora.OnTempCreation();
        tempFlora.CreateRender();
    }

    /// <summary>
    /// Cycles by raw enum index over the codex count, wrapping at both ends, then applies the new
    /// type through ChangeFlora(FloraID) so colours, scale limits and the preview follow it.
    /// </summary>
    private void ChangeFlora(int change)
    {
        var flora = Game.instance.codex.GetFloras();
        var newFloraTypeId = (int)currentFloraTypeId;

        newFloraTypeId += change;

        // The index is the enum value bounded by the codex count N. From 0, a step of −1 gives
        // N−1. From N−1, a step of +1 gives 0.
        if (newFloraTypeId < 0)
        {
            newFloraTypeId = flora.Count - 1;
        }
        else if (newFloraTypeId >= flora.Count)
        {
            newFloraTypeId = 0;
        }

        ChangeFlora((FloraID)newFloraTypeId);
    }

    private void StartMoving()
    {
        // The flag is set even when no flora is under the cursor. movingFlora then stays null and
        // UpdateFlora skips the move.
        isMoving = true;
        EntityRender entityRender;
        if (GetEntityRenderAtInputPosition(out entityRender))
        {
            if (entityRender.entity.type == EntityInfo.Type.FLORA)
            {
                movingFlora = entityRender.entity as Flora;
            }
        }
    }

    private void StopMoving()
    {
        // The relocation applies only if the target tile passes the same occupancy rules as
        // placement: HARD needs an empty tile, and ENVIRONMENT allows at most 5 existing
        // occupiers.
        if (isMoving)
        {
            if (movingNewFloorTileLayer == null)
                return;
            var occupierType = currentFloraInfo.occupierType;
            if (occupierType != FloorTileLayer.OccupierType.HARD || movingNewFloorTileLayer.IsUnoccupied())
            {
                if (occupierType != FloorTileLayer.OccupierType.ENVIRONMENT || movingNewFloorTileLayer.environmentOccupiers.Count <= 5)
                {
                    // The flora leaves its old base layer and its layers are reset before
                    // SetOccupier attaches it to the new tile.
                    movingFlora.occupierData.mainBaseLayer.RemoveOccupier(movingFlora);
                    movingFlora.occupierData.ResetLayers();
                    movingFlora.SetOccupier(currentFloraInfo.occupierType, movingNewFloorTileLayer, movingNewFloorTileLayer.coord, FloorIntVector2.ZERO, null, null);
                    // The sub-position comes from the fractional cursor position. x = 12.8 gives
                    // 0.8 − 0.5 = 0.3.
                    movingFlora.subPosition.x = movingTerrainInputPosition.x % 1 - 0.5f;
                    movingFlora.subPosition.y = movingTerrainInputPosition.z % 1 - 0.5f;
                }
            }

            // The position event is raised whether or not the relocation was accepted, so the
            // render resyncs with the stored position.
            movingFlora.AddEvent(EntityEvent.Type.PositionUpdated);

            isMoving = false;
            movingFlora = null;
        }
    }

    private void StartScaleResizing()
    {
        // Only freely rotating types can be scaled or rotated by dragging.
        if (!currentFloraInfo.can360Rotate)
            return;

        isScaleRotationResizing = true;
        scaleResizeStartMousePos = Input.mousePosition;

        EntityRender entityRender;
        if (GetEntityRenderAtInputPosition(out entityRender))
        {
            if (entityRender.entity.type == EntityInfo.Type.FLORA)
            {
                scaleResizeFlora = entityRender.entity as Flora;
                scaleResizeStartScale = scaleResizeFlora.scale;
                scaleResizeStartRotation = scaleResizeFlora.subRotation;
            }
        }
    }

    private void StopScaleResizing()
    {
        isScaleRotationResizing = false;
        scaleResizeFlora = null;
    }

    private void StartSubPositionMoving()
    {
        isSubPositionMoving = true;
        subPositionMoveStartMousePos = Input.mousePosition;
        EntityRender entityRender;
        if (GetEntityRenderAtInputPosition(out entityRender))
        {
            if (entityRender.entity.type == EntityInfo.Type.FLORA)
            {
                subPositionMoveFlora = entityRender.entity as Flora;
                subPositionMoveStartPosition = subPositionMoveFlora.subPosition.z;
            }
        }
    }

    private void StopSubPositionMoving()
    {
        isSubPositionMoving = false;
        subPositionMoveFlora = null;
    }

    private void PaintSelectedPalette()
    {
    }

    /// <summary>
    /// UpdateFlora runs at once, so a click places on the press frame, not only on the next Update.
    /// </summary>
    private void StartPaint()
    {
        isPainting = true;
        UpdateFlora(true);
    }

    private void StopPaint()
    {
        isPainting = false;
    }

    /// <summary>
    /// The first active mode wins: move, then scale/rotate drag, then height drag, then
    /// erase/recolour/place.
    /// </summary>
    private void UpdateFlora(bool isMouseDown = false)
    {
        if (isMoving)
        {
            if (movingFlora != null)
            {
                movingNewFloorTileLayer = Game.instance.floorData.GetFloorTileLayerAtWorldPosition(movingTerrainInputPosition, FloorTileLayer.Type.LAND);
                var resultPos = new Vector3(movingNewFloorTileLayer.coord.x + 0.5f + (movingTerrainInputPosition.x % 1 - 0.5f),
                    0, movingNewFloorTileLayer.coord.y + 0.5f + (movingTerrainInputPosition.z % 1 - 0.5f));
            }
        }
        else if (isScaleRotationResizing)
        {
            if (scaleResizeFlora != null)
            {
                float xMovement = Input.mousePosition.x - scaleResizeStartMousePos.x;
                float yMovement = Input.mousePosition.y - scaleResizeStartMousePos.y;
                // The angle of the drag from its start point, in degrees, ranges from −180 to 180.
                var atan2Angle = Mathf.Atan2(yMovement, xMovement) * Mathf.Rad2Deg;
                // A mostly vertical drag (60–120 degrees either way) changes scale by
                // yMovement/400, so 200 px up adds 0.5. The result is clamped to the type's info
                // range, not to the brush limits. Outside that band, the scale returns to its
                // start value.
                if ((atan2Angle > 60 && atan2Angle < 120) || (atan2Angle < -60 && atan2Angle > -120))
                {
                    scaleResizeFlora.scale = scaleResizeStartScale + (yMovement / 400f);
                    if (scaleResizeFlora.scale < scaleResizeFlora.GetInfo().minScale)
                        scaleResizeFlora.scale = scaleResizeFlora.GetInfo().minScale;
                    else if (scaleResizeFlora.scale > scaleResizeFlora.GetInfo().maxScale)
                        scaleResizeFlora.scale = scaleResizeFlora.GetInfo().maxScale;
                }
                else
                {
                    scaleResizeFlora.scale = scaleResizeStartScale;
                }

                // A mostly horizontal drag (within 30 degrees of the x axis) subtracts xMovement/5
                // degrees, so 100 px right turns by −20. The result is wrapped back into 0–360
                // once. Diagonal drags change neither value.
                if ((atan2Angle < ROTATION_MULTIPLIER && atan2Angle > -30) || (atan2Angle > 150 || atan2Angle < -150))
                {
                    scaleResizeFlora.subRotation = scaleResizeStartRotation - (xMovement / 5f);
                    if (scaleResizeFlora.subRotation > 360)
                        scaleResizeFlora.subRotation = scaleResizeFlora.subRotation - 360;
                    else if (scaleResizeFlora.subRotation < 0)
                        scaleResizeFlora.subRotation = 360 + scaleResizeFlora.subRotation;
                }
                else
                {
                    scaleResizeFlora.subRotation = scaleResizeStartRotation;
                }

                scaleResizeFlora.AddEvent(EntityEvent.Type.PositionUpdated);
            }
        }
        else if (isSubPositionMoving)
        {
            if (subPositionMoveFlora != null)
            {
                float yMovement = Input.mousePosition.y - subPositionMoveStartMousePos.y;

                // A vertical drag changes the height offset by yMovement/40, so 80 px up adds 2.
                subPositionMoveFlora.subPosition.z = subPositionMoveStartPosition + (yMovement / 40f);
                subPositionMoveFlora.AddEvent(EntityEvent.Type.PositionUpdated);
            }
        }
        else
        {
            // Shift erases. It prefers the rendered flora under the cursor, and otherwise falls
            // back to a flora occupying the current tile. The count event fires in the fallback
            // even if nothing was destroyed.
            if (IsShiftPressed())
            {
                EntityRender entityRender;
                if (GetEntityRenderAtInputPosition(out entityRender) &&
                    entityRender.entity.type == EntityInfo.Type.FLORA && !entityRender.entity.isDestroyed)
                {
                    Game.instance.DestroyFlora(entityRender.entity as Flora);
                    if (onFloraCountChanged != null)
                    {
                        onFloraCountChanged();
                    }
                }
                else
                {
                    Flora flora;
                    if (currentFloorTileLayer != null && currentFloorTileLayer.HasOccupier<Flora>(out flora))
                    {
                        if (!flora.isDestroyed)
                        {
                            Game.instance.DestroyFlora(flora);
                        }
                    }
                    if (onFloraCountChanged != null)
                    {
                        onFloraCountChanged();
                    }
                }
            }
            else
            {
                // Holding P recolours instead of placing. Only flora of the selected type get a
                // new rolled colour, and each flora is recoloured once per drag via
                // previousEntity. The method then returns, so nothing is placed.
                if (Input.GetKey(KeyCode.P))
                {
                    Flora flora = null;
                    EntityRender entityRender;
                    if (GetEntityRenderAtInputPosition(out entityRender) && entityRender.entity.type == EntityInfo.Type.FLORA)
                    {
                        flora = entityRender.entity as Flora;
                    }
                    else if (currentFloorTileLayer != null)
                    {
                        currentFloorTileLayer.HasOccupier<Flora>(out flora);
                    }

                    if (flora != null)
                    {
                        if (flora != previousEntity && flora.typeId == currentFloraTypeId)
                        {
                            IterateRandomColour1();
                            flora.colour = rndColour1;
                            flora.AddEvent(EntityEvent.Type.EntityFogOfWarUpdated, 3);
                            previousEntity = flora;
                        }
                    }

                    tempFlora.AddEvent(EntityEvent.Type.EntityToggleVisibility);
                    return;
                }

                // During pre-adjustment, placement targets the frozen tile, matching where the
                // preview is shown.
                var useFloorTileLayer = currentFloorTileLayer;

                if (isPreAdjustingRotation || isPreAdjustingHeight)
                {
                    useFloorTileLayer = preAdjustmentFixedCurrentFloorTileLayer;
                }

                // Trees are never placed on tiles below water.
                bool isCorrectWaterDepth = true;
                if (currentFloraInfo.category == Flora.Category.Tree)
                {
                    if (useFloorTileLayer != null && useFloorTileLayer.IsBelowWater())
                    {
                        isCorrectWaterDepth = false;
                    }
                }

                // Placement stops once the game holds 10000 flora.
                if (isCorrectWaterDepth && useFloorTileLayer != null && Game.instance.GetFloraCount() < 10000)
                {
                    var occupierType = currentFloraInfo.occupierType;
                    // Occupancy rules: HARD needs an empty tile, ENVIRONMENT allows at most 5
                    // existing occupiers, and SEMI_HARD is refused when a semi-hard occupier
                    // already uses this tile as its main base layer.
                    if (occupierType == FloorTileLayer.OccupierType.HARD && useFloorTileLayer.IsUnoccupied() == false)
                    {
                        return;
                    }

                    if (occupierType == FloorTileLayer.OccupierType.ENVIRONMENT && useFloorTileLayer.environmentOccupiers.Count > 5)
                    {
                        return;
                    }

                    if (occupierType == FloorTileLayer.OccupierType.SEMI_HARD)
                    {
                        if (!useFloorTileLayer.IsUnoccupied())
                        {
                            if (useFloorTileLayer.semiHardOccupiers.Exists(occ => occ.occupierData.mainBaseLayer == useFloorTileLayer))
                            {
                                return;
                            }
                        }
                    }

                    // The position check always uses the default rotation, whatever
                    // currentRotation is.
                    if (!Game.instance.IsValidFloraPosition(Player.me, currentFloraTypeId, useFloorTileLayer,
                        FloorIntVector2.DEFAULT_ROTATION).isSuccess)
                    {
                        return;
                    }

                    // Types without a sub-location snap to the tile centre.
                    if (!currentFloraInfo.canHaveSubLoc)
                    {
                        rndSubPos.x = rndSubPos.y = 0;
                    }

                    if (currentFloraInfo.can360Rotate)
                    {
                        currentRotation = FloorIntVector2.DEFAULT_ROTATION;
                    }

                    Game.instance.CreateFlora(currentFloraTypeId, useFloorTileLayer, currentRotation, rndSubPos, rndRotation, rndScale,
                        rndColour1, currentColour2Factor, rndColour2).CreateRender();

                    // Properties are rerolled after each placement. While the mouse stays down,
                    // every frame on a tile that passes the checks places another flora.
                    IterateRandomProperties();

                    if (onFloraCountChanged != null)
                    {
                        onFloraCountChanged();
                    }

                    // Alt limits a click to a single placement.
                    if (IsAltPressed())
                    {
                        StopPaint();
                    }
                }
            }
        }
    }

    private void StartPreAdjustmentHeight()
    {
        // Height pre-adjustment exists only for this type. For others, z is zeroed and the flag
        // stays false, so Update calls this again on each frame the key is held.
        if (currentFloraInfo.typeId != FloraID.MOUNTAIN_2_2_C_TALL)
        {
            rndSubPos.z = 0;
        }
        else
        {
            isPreAdjustingHeight = true;
            preAdjustmentFixedCurrentFloorTileLayer = currentFloorTileLayer;
            preAdjustmentFixedCurrentTerrainInputPosition = currentTerrainInputPosition;
            preAdjustmentRndSubPosZ = rndSubPos.z;
        }
    }

    private void StopPreAdjustmentHeight()
    {
        isPreAdjustingHeight = false;
    }

    private void StartPreAdjustmentRotation()
    {
        isPreAdjustingRotation = true;
        // This overwrites the same frozen tile and position as height pre-adjustment, so starting
        // one while the other is active re-freezes at the current cursor.
        preAdjustmentFixedCurrentFloorTileLayer = currentFloorTileLayer;
        preAdjustmentFixedCurrentTerrainInputPosition = currentTerrainInputPosition;
    }

    private void StopPreAdjustmentRotation()
    {
        isPreAdjustingRotation = false;
    }

    private void UpdatePreAdjustments()
    {
        if (isPreAdjustingRotation)
        {
            if (currentFloraInfo.can360Rotate)
            {
                // A wheel step of 0.1 turns the preview by 3 degrees. The value is not wrapped.
                rndRotation += Input.GetAxis("Mouse ScrollWheel") * ROTATION_MULTIPLIER;
            }
        }

        if (isPreAdjustingHeight)
        {
            // The height offset has no bound here.
            rndSubPos.z += Input.GetAxis("Mouse ScrollWheel") * Z_POS_MULTIPLIER;
        }
    }

    /// <summary>
    /// The validity check mirrors the placement rules in UpdateFlora, apart from the flora count
    /// cap, so the preview appears where a click could place.
    /// </summary>
    private void UpdateHighlights()
    {
        if (tempFlora.GetRender() == null)
            return;

        mainOverlayGroup.Clear();

        bool isFloraValid = false;

        var useFloorTileLayer = currentFloorTileLayer;

        Vector3 useTerrainInputPos = currentTerrainInputPosition;

        if (isPreAdjustingRotation || isPreAdjustingHeight)
        {
            useFloorTileLayer = preAdjustmentFixedCurrentFloorTileLayer;
            useTerrainInputPos = preAdjustmentFixedCurrentTerrainInputPosition;
        }

        if (useFloorTileLayer != null)
        {
            var occupierType = currentFloraInfo.occupierType;
            if (occupierType != FloorTileLayer.OccupierType.HARD || useFloorTileLayer.IsUnoccupied())
            {
                if (occupierType != FloorTileLayer.OccupierType.ENVIRONMENT || useFloorTileLayer.environmentOccupiers.Count <= 5)
                {
                    if (occupierType != FloorTileLayer.OccupierType.SEMI_HARD || useFloorTileLayer.IsUnoccupied() ||
                        !useFloorTileLayer.semiHardOccupiers.Exists(occ => occ.occupierData.mainBaseLayer == useFloorTileLayer))
                    {
                        if (Game.instance.IsValidFloraPosition(Player.me, currentFloraTypeId, useFloorTileLayer,
                            FloorIntVector2.DEFAULT_ROTATION).isSuccess)
                        {
                            if (!(currentFloraInfo.category == Flora.Category.Tree && useFloorTileLayer.IsBelowWater()))
                            {
                                isFloraValid = true;
                            }
                        }
                    }
                }
            }
        }

        // The preview is shown only on a valid tile and hidden while Shift (erase) is held.
        tempFlora.AddEvent(EntityEvent.Type.EntityToggleVisibility, isFloraValid && !IsShiftPressed() ? 1 : 0);

        if (isFloraValid)
        {
            // Sub-location types follow the cursor within the tile. A cursor at x 12.8, z 5.2 on
            // tile (12, 5) gives rndSubPos (0.3, −0.3) and a preview at (12.8, 5.2). This branch
            // does not apply the z height offset.
            if (currentFloraInfo.canHaveSubLoc && !IsShiftPressed())
            {
                rndSubPos.x = useTerrainInputPos.x % 1 - 0.5f;
                rndSubPos.y = useTerrainInputPos.z % 1 - 0.5f;
                FloorRender.SetLayerHeight(tempFlora.GetRender().transform, new Vector3(
                    useFloorTileLayer.coord.x + rndSubPos.x + 0.5f, 0, useFloorTileLayer.coord.y + rndSubPos.y + 0.5f),
                    useFloorTileLayer);
            }
            else
            {
                // Otherwise the preview sits on the tile centre plus the stored offsets, and is
                // raised by a tenth of z.
                FloorRender.SetLayerHeight(tempFlora.GetRender().transform, useFloorTileLayer);

                var newPos = tempFlora.GetRender().transform.position;
                if (currentFloraInfo.canHaveSubLoc)
                {
                    newPos.x += rndSubPos.x;
                    newPos.z += rndSubPos.y;
                }
                newPos.y += rndSubPos.z * 0.1f;
                tempFlora.GetRender().transform.position = newPos;
            }

            // Grid rotation comes first. Perpendicular types then align to the tile normal, and
            // others are re-levelled to stay upright.
            tempFlora.GetRender().transform.rotation = Quaternion.Euler(new Vector3(0, (float)currentRotation.ConvertToDegrees(), 0));
            if (currentFloraInfo.isPerpendicular)
            {
                FloorRender.SetLayerNormal(tempFlora.GetRender().transform, useFloorTileLayer);
            }
            else
            {
                tempFlora.GetRender().transform.rotation = Quaternion.LookRotation(tempFlora.GetRender().transform.forward, Vector3.up);
            }

            if (currentFloraInfo.can360Rotate)
            {
                // The free rotation is applied to the render's sub transform when one exists,
                // after resetting that transform. Otherwise it is applied to the root transform.
                var useTransform = tempFlora.GetRender().transform;
                if ((tempFlora.GetRender() as FloraRender).mainSubTfm != null)
                {
                    useTransform = (tempFlora.GetRender() as FloraRender).mainSubTfm;
                    useTransform.rotation = Quaternion.identity;
                }

                useTransform.rotation *= Quaternion.AngleAxis(rndRotation, Vector3.up);
                useTransform.Rotate(useTransform.up, rndRotation, Space.World);
            }

            // The final scale multiplies rndScale by the render's own scaleFactor.
            tempFlora.GetRender().transform.localScale = Vector3.one * rndScale * (tempFlora.GetRender() as FloraRender).scaleFactor;

            tempFlora.colour = rndColour1;
            // Only Mountain and Tree carry a second colour and its factor.
            if (tempFlora is Mountain)
            {
                (tempFlora as Mountain).colour2 = rndColour2;
                (tempFlora as Mountain).colour2Factor = currentColour2Factor;
            }
            else if (tempFlora is Tree)
            {
                (tempFlora as Tree).colour2 = rndColour2;
                (tempFlora as Tree).colour2Factor = currentColour2Factor;
            }

            tempFlora.GetRender().ApplyDarkness(1f);

            List<FloorTileLayer> useFloorTileLayers = new List<FloorTileLayer>();
            List<BuildingBaseOffset> baseOffsets = currentFloraInfo.baseOffsets;
            // Each base offset is rotated by currentRotation and added to the tile coordinate.
            // Land layers that exist are highlighted as BuildValid, and coordinates without a land
            // layer are skipped.
            for (int i = baseOffsets.Count; i-- > 0;)
            {
                var coord = useFloorTileLayer.coord + FloorIntVector2.Rotate(baseOffsets[i].coord, currentRotation);
                var addFloorTileLayer = Game.instance.floorData.GetLandLayer(coord);
                if (addFloorTileLayer != null)
                {
                    useFloorTileLayers.Add(addFloorTileLayer);
                }
            }

            mainOverlayGroup.Add(useFloorTileLayers, TerrainOverlayTypeId.BuildValid);
        }
    }

    private void DoSelectExistingType()
    {
        EntityRender entityRender;
        if (GetEntityRenderAtInputPosition(out entityRender))
        {
            if (entityRender.entity.type == EntityInfo.Type.FLORA)
            {
                SelectExistingFlora(entityRender.entity as Flora);
            }
        }
    }

    /// <summary>
    /// Hands the flora to the editor panel and copies its height offset, so new placements start at
    /// the same height.
    /// </summary>
    public void SelectExistingFlora(Flora flora)
    {
        MapEditorUI.instance.floraPanelUI.SetToExistingFlora(flora);
        rndSubPos.z = flora.subPosition.z;
    }
}
