/*
 * Debug tool for placing and removing mountain natural-resource mines on the terrain. On Enter it
 * chooses the first available flora type and the first rocks colour range if none is set yet,
 * builds a temporary preview mine through ChangeFlora, and borrows highlight overlay group 0. Exit
 * ends any drag, destroys the preview and returns the group. Each Update can drag a flora's
 * height, step the rotation, apply pre-adjustments, and then move, colour and show or hide the
 * preview while tinting the type's base tiles valid or invalid. A left click places a mine,
 * removes one with Shift, or, with T held, starts a height drag. Two static events report type and
 * resource changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InputGodPaintMountainMineState : InputBaseState
{
    //================================================================================
    // Constructor
    //================================================================================
    public InputGodPaintMountainMineState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    //================================================================================
    // Variables (Private)
    //================================================================================
    private bool isSubPositionMoving = false;
    /// <summary>
    /// Flora picked under the cursor when a T-drag starts. It is null when the drag began on empty
    /// space, and then the drag changes nothing.
    /// </summary>
    private Flora subPositionMoveFlora;
    /// <summary>
    /// The flora's subPosition.z at drag start. The drag offset is added to this value each frame
    /// rather than added up frame by frame.
    /// </summary>
    private float subPositionMoveStartPosition;
    /// <summary>
    /// Mouse position in screen space at drag start; only the vertical change from it affects the
    /// height.
    /// </summary>
    private Vector2 subPositionMoveStartMousePos;

    /// <summary>
    /// _NONE means no type has been chosen yet; Enter replaces it with availableFlora[0].
    /// </summary>
    private FloraID currentMountainNaturalResourceMineTypeId = FloraID._NONE;
    /// <summary>
    /// Preview mine made with OnTempCreation and moved by UpdateHighlights every frame. It is never
    /// passed to CreateFlora; placed mines are separate entities.
    /// </summary>
    private MountainNaturalResourceMine tempMountainNaturalResourceMine;
    private FloraInfo currentMountainNaturalResourceMineInfo;
    /// <summary>
    /// Rotation used for the preview, the validity check and placed mines; each press of R steps it
    /// by one.
    /// </summary>
    private FloorIntVector2 currentRotation = FloorIntVector2.DEFAULT_ROTATION;
    /// <summary>
    /// x and y hold the offset within the tile, set from the cursor while Control is held. z holds
    /// a height offset, scaled by 0.1 when it lifts the preview.
    /// </summary>
    private Vector3 rndSubPos;
    /// <summary>
    /// Extra rotation that UpdateMine passes to CreateFlora; only the rotation pre-adjustment
    /// changes it.
    /// </summary>
    private float rndRotation;
    private float rndScale = 1;
    /// <summary>
    /// Preview colours drawn from the current ranges. rndColour2 keeps its default until
    /// ChangeColourRange2 is called.
    /// </summary>
    private Color32 rndColour1;
    private Color32 rndColour2;
    private float colour2Factor;
    /// <summary>
    /// Reused list of base-tile layers for the overlay. It is cleared before each refill so only
    /// the current footprint is highlighted.
    /// </summary>
    List<FloorTileLayer> tempLayers = new List<FloorTileLayer>();

    /// <summary>
    /// While a pre-adjustment flag is set, the target tile and cursor position are frozen and mouse
    /// movement changes only the height or rotation of the next placement.
    /// </summary>
    private bool isPreAdjustingHeight = false;
    private bool isPreAdjustingRotation = false;
    private Vector2 preAdjustmentStartMousePos;
    private float preAdjustmentRndSubPosZ;
    private float preAdjustmentRndRotation;
    /// <summary>
    /// Tile captured when a pre-adjustment starts. It is used in place of the hovered tile so that
    /// moving the mouse to adjust does not move the target.
    /// </summary>
    private FloorTileLayer preAdjustmentFixedCurrentFloorTileLayer;
    private Vector3 preAdjustmentFixedCurrentTerrainInputPosition;

    private HighlightOverlayGroup mainOverlayGroup;
    

    //================================================================================
    // Variables (Pubic)
    //================================================================================
    public ColourRange currentColour1Range { get; private set; }
    public ColourRange currentColour2Range { get; private set; }

    /// <summary>
    /// Resource given to each placed mine and to the preview. It holds the enum's default value
    /// until ChangeNaturalResource is called.
    /// </summary>
    public NaturalResourceID currentNaturalResourceTypeId { get; private set; }

    /// <summary>
    /// Flora types the scroll wheel cycles through, in this order.
    /// </summary>
    public static List<FloraID> availableFlora = new List<FloraID>()
    {
        FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A
    };

    //================================================================================
    // Event
    //================================================================================
    public static event Action<FloraID> onFloraTypeIdChanged;
    /// <summary>
    /// Raised by ChangeNaturalResource with the newly stored value, once the preview has been
    /// updated.
    /// </summary>
    public static event Action<NaturalResourceID> onNaturalResourceTypeIdChanged;

    //================================================================================
    // Functions (Override)
    //================================================================================
    public override void UnInitGame()
    {
        // Drops the preview and the cached tile references so nothing from the ended game stays
        // referenced by this state.
        base.UnInitGame();

        ClearMountainNaturalResourceMinePrefab();

        preAdjustmentFixedCurrentFloorTileLayer = null;

        tempLayers.Clear();
    }

    public override void Enter()
    {
        // On the first Enter the first available flora becomes the default; later entries keep the
        // previous choice.
        if (currentMountainNaturalResourceMineTypeId == FloraID._NONE)
        {
            currentMountainNaturalResourceMineTypeId = availableFlora[0];
        }

        if (currentColour1Range == null)
        {
            // Colour range 1 defaults to the first entry of the rocks colour list. Range 2 is not
            // set here.
            ChangeColourRange1(ResourceSingleton<GameColours>.Instance.rocksColourList[0].id);
        }

        // Called even when the type is unchanged, so a preview destroyed by Exit is built again
        // and listeners receive the current type.
        ChangeFlora(currentMountainNaturalResourceMineTypeId);

        mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
    }

    public override void Exit()
    {
        // Ends any T-drag so it cannot carry on when the state is entered again.
        StopSubPositionMoving();

        ClearMountainNaturalResourceMinePrefab();

        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;

        tempLayers.Clear();

        base.Exit();
    }

    public override void OnLeftMouseDown()
    {
        // Holding T turns a click into a height drag on the flora under the cursor instead of a
        // placement.
        if (Input.GetKey(KeyCode.T))
        {
            StartSubPositionMoving();
        }
        else
        {
            PaintMine();
        }

    }

    public override void OnLeftMouseUp()
    {
        StopSubPositionMoving();
    }

    public override void OnScrollLeft()
    {
        ChangeFlora(-1);
    }

    public override void OnScrollRight()
    {
        ChangeFlora(1);
    }

    public override void Update()
    {
        if (isSubPositionMoving)
        {
            // UpdateMine runs only while a T-drag is active, so from here it always takes its drag
            // branch.
            UpdateMine(false);
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            // Each press of R steps the placement rotation by one.
            currentRotation.Rotate(1);
        }

        // Pre-adjustments run before the highlight so the preview uses this frame's adjusted
        // height.
        UpdatePreAdjustments();
        UpdateHighlights();
    }

    //================================================================================
    // Functions (Input)
    //================================================================================
    private void StartSubPositionMoving()
    {
        isSubPositionMoving = true;

        // The start mouse position is recorded even when no flora is hit.
        subPositionMoveStartMousePos = Input.mousePosition;

        if (GetEntityRenderAtInputPosition(out EntityRender entityRender))
        {
            // Only flora can be dragged; any other entity leaves subPositionMoveFlora null.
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

    //================================================================================
    // Functions (Action)
    //================================================================================
    public void ChangeColourRange1(ColourRangeID id)
    {
        // Looks up the range and at once draws a new preview colour from it.
        currentColour1Range = ResourceSingleton<GameColours>.Instance.rocksColourDict[id];
        SetRandomColour1();
    }

    public void ChangeColourRange2(ColourRangeID id)
    {
        currentColour2Range = ResourceSingleton<GameColours>.Instance.rocksColourDict[id];
        SetRandomColour2();
    }

    private void SetRandomColour1()
    {
        // Passes a random seed in [0, int.MaxValue) to GetRandomColor, so each call picks a fresh
        // colour within the range.
        rndColour1 = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColour1Range, UnityEngine.Random.Range(0, int.MaxValue));
    }

    private void SetRandomColour2()
    {
        rndColour2 = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColour2Range, UnityEngine.Random.Range(0, int.MaxValue));
    }

    public void ChangeNaturalResource(NaturalResourceID naturalResourceTypeId)
    {
        currentNaturalResourceTypeId = naturalResourceTypeId;

        if(tempMountainNaturalResourceMine != null)
        {
            // IMPORTANT #7VS74UF34
            tempMountainNaturalResourceMine.naturalResourceTypeId = currentNaturalResourceTypeId;
            // The preview is told through an event that its resource type changed, right after the
            // field is set.
            tempMountainNaturalResourceMine.AddEvent(EntityEvent.Type.NaturalResourceMineNaturalResourceTypeChange);
        }

        if (InputGodPaintMountainMineState.onNaturalResourceTypeIdChanged != null)
        {
            InputGodPaintMountainMineState.onNaturalResourceTypeIdChanged(currentNaturalResourceTypeId);
        }
    }

    

    public void ChangeFlora(FloraID floraTypeId)
    {
        currentMountainNaturalResourceMineTypeId = floraTypeId;
        // Cached info drives the occupancy rules, the rotation and sub-location options, and the
        // footprint used for highlighting.
        currentMountainNaturalResourceMineInfo = currentMountainNaturalResourceMineTypeId.ToInfo();

        // A preview is built only when none exists.
        CreateMountainNaturalResourceMinePrefab();

        if(tempMountainNaturalResourceMine != null)
        {
            // IMPORTANT #7VS74UF34
            tempMountainNaturalResourceMine.naturalResourceTypeId = currentNaturalResourceTypeId;
            tempMountainNaturalResourceMine.AddEvent(EntityEvent.Type.NaturalResourceMineNaturalResourceTypeChange);
        }

        if (InputGodPaintMountainMineState.onFloraTypeIdChanged != null)
        {
            InputGodPaintMountainMineState.onFloraTypeIdChanged(currentMountainNaturalResourceMineTypeId);
        }
    }

    /// <summary>
    /// Steps the flora type by change and wraps it into 0..floras.Count-1, for example -1 becomes
    /// Count-1, choosing only from availableFlora.
    /// </summary>
    private void ChangeFlora(int change)
    {
        List<FloraID> floras = availableFlora;
        // IndexOf returns -1 when the current id is not in the list. Adding +1 then gives index 0,
        // and adding -1 gives -2, which wraps to the last entry. With a single entry, both
        // directions come back to index 0.
        int floraTypeIdInt = floras.IndexOf(currentMountainNaturalResourceMineTypeId);
        floraTypeIdInt += change;
        if (floraTypeIdInt < 0)
        {
            floraTypeIdInt = floras.Count - 1;
        }
        else if (floraTypeIdInt >= floras.Count)
        {
            floraTypeIdInt = 0;
        }
        ChangeFlora(floras[floraTypeIdInt]);

    }

    private void ClearMountainNaturalResourceMinePrefab()
    {
        if(tempMountainNaturalResourceMine != null)
        {
            // The render is destroyed before the reference is dropped so no preview stays on
            // screen.
            tempMountainNaturalResourceMine.DestroyRender();
            tempMountainNaturalResourceMine = null;
        }
        
    }

    private void CreateMountainNaturalResourceMinePrefab()
    {
        if(tempMountainNaturalResourceMine == null)
        {
            // The type id is cast to byte for GenerateObject, and the result is cast to
            // MountainNaturalResourceMine. That cast throws InvalidCastException for any other
            // class, so each id in availableFlora must produce a mine.
            tempMountainNaturalResourceMine = (MountainNaturalResourceMine)Entity.GenerateObject<Flora>((byte)currentMountainNaturalResourceMineTypeId);
            tempMountainNaturalResourceMine.OnTempCreation();
            tempMountainNaturalResourceMine.CreateRender();
        }
    }

    private void PaintMine()
    {
        if(IsShiftPressed())
        {
            // IMPORTANT - 3i35i7wjsgj
            if (GetEntityRenderAtInputPosition(out EntityRender entityRender) && 
                entityRender.entity.type == EntityInfo.Type.FLORA &&
                entityRender.entity.GetInfo<FloraInfo>().category == Flora.Category.MountainMine)
            {
                // First tries the entity render under the cursor. Only flora in the MountainMine
                // category are destroyed, so other flora survive a Shift-click.
                Game.instance.DestroyFlora(entityRender.entity as Flora);
            }
            else
            {
                // Fallback when no mine render is hit: checks the flora occupying the hovered
                // tile.
                if (currentFloorTileLayer != null &&
                   currentFloorTileLayer.HasOccupier(out Flora flora) &&
                   flora.GetInfo<FloraInfo>().category == Flora.Category.MountainMine)
                {
                    Game.instance.DestroyFlora(flora);
                }
            }
        }
        else
        {
            if(currentFloorTileLayer != null)
            {
                // HARD and SEMI_HARD types need an unoccupied tile. ENVIRONMENT types are refused
                // once the tile holds more than 5 environment occupiers, so a tile with 5 can take
                // a sixth but a tile with 6 cannot.
                FloorTileLayer.OccupierType floraToPlaceOccupierType = currentMountainNaturalResourceMineInfo.occupierType;
                if (floraToPlaceOccupierType == FloorTileLayer.OccupierType.HARD)
                {
                    if (!currentFloorTileLayer.IsUnoccupied())
                    {
                        return;
                    }
                }
                else if (floraToPlaceOccupierType == FloorTileLayer.OccupierType.ENVIRONMENT)
                {
                    if (currentFloorTileLayer.environmentOccupiers.Count > 5)
                    {
                        return;
                    }
                }
                else if (floraToPlaceOccupierType == FloorTileLayer.OccupierType.SEMI_HARD)
                {
                    if (!currentFloorTileLayer.IsUnoccupied())
                    {
                        return;
                    }
                }

                if (IsControlPressed())
                {
                    return;
                }

                // Final check by the game rules for this player, type, tile and rotation.
                if (!Game.instance.IsValidFloraPosition(Player.me, currentMountainNaturalResourceMineTypeId, currentFloorTileLayer, currentRotation).isSuccess)
                {
                    return;
                }

                // Placed mines get scale 1, zero sub-position and zero extra rotation, and one
                // fresh colour from range 1 is used for both colour slots.
                float rndScale = 1;
                Color32 color32 = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColour1Range, UnityEngine.Random.Range(0, int.MaxValue));


                // IMPORTANT - 239307uf378
                Flora flora = Game.instance.CreateFlora(currentMountainNaturalResourceMineTypeId, currentFloorTileLayer, currentRotation, Vector3.zero, 0, rndScale, color32, colour2Factor, color32);
                (flora as MountainNaturalResourceMine).SetNaturalResource(currentNaturalResourceTypeId);
                // The resource type is set before the render is created.
                flora.CreateRender();

                if (IsControlPressed())
                {
                    flora.subPosition.x = (currentTerrainInputPosition.x % 1) - 0.5f;
                    flora.subPosition.y = (currentTerrainInputPosition.z % 1) - 0.5f;
                    flora.AddEvent(EntityEvent.Type.PositionUpdated);
                }
            }
        }
    }

    /// <summary>
    /// Captures the tile, the cursor terrain position, the mouse position and the current height,
    /// so later frames offset from fixed values.
    /// </summary>
    private void StartPreAdjustmentHeight()
    {
        isPreAdjustingHeight = true;
        preAdjustmentFixedCurrentFloorTileLayer = currentFloorTileLayer;
        preAdjustmentFixedCurrentTerrainInputPosition = currentTerrainInputPosition;
        preAdjustmentStartMousePos = Input.mousePosition;
        preAdjustmentRndSubPosZ = rndSubPos.z;
    }

    private void StopPreAdjustmentHeight()
    {
        isPreAdjustingHeight = false;
    }

    /// <summary>
    /// Captures the same fixed values as the height pre-adjustment, but keeps the current rotation
    /// instead of the height.
    /// </summary>
    private void StartPreAdjustmentRotation()
    {
        isPreAdjustingRotation = true;
        preAdjustmentFixedCurrentFloorTileLayer = currentFloorTileLayer;
        preAdjustmentFixedCurrentTerrainInputPosition = currentTerrainInputPosition;
        preAdjustmentRndRotation = rndRotation;
        preAdjustmentStartMousePos = Input.mousePosition;
    }

    private void StopPreAdjustmentRotation()
    {
        isPreAdjustingRotation = false;
    }

    private void UpdatePreAdjustments()
    {
        if (isPreAdjustingRotation)
        {
            if(currentMountainNaturalResourceMineInfo.can360Rotate)
            {
                // Rotation changes by 0.5 per pixel of leftward mouse movement, so 40 pixels left
                // adds 20. This happens only for types with can360Rotate.
                rndRotation = preAdjustmentRndRotation + (preAdjustmentStartMousePos.x - Input.mousePosition.x) / 2f;
            }
            
        }
        if (isPreAdjustingHeight)
        {
            // Height offset rises by 0.1 per pixel upward: 50 pixels up adds 5 to z, which
            // UpdateHighlights scales by 0.1 to lift the preview by 0.5.
            rndSubPos.z = preAdjustmentRndSubPosZ + (Input.mousePosition.y - preAdjustmentStartMousePos.y) / 10f;
        }
    }

    /// <summary>
    /// During a T-drag this moves the grabbed flora's height. Otherwise it places a mine with the
    /// randomised sub-position, rotation, scale and colours, using the frozen tile during a
    /// pre-adjustment.
    /// </summary>
    private void UpdateMine(bool isMouseDown)
    {
        if (isSubPositionMoving)
        {
            if (subPositionMoveFlora != null)
            {
                float currentDeltaY = Input.mousePosition.y - subPositionMoveStartMousePos.y;
                // Height changes by 1/40 per pixel, measured from the drag start: 80 pixels up
                // adds 2 to subPosition.z.
                subPositionMoveFlora.subPosition.z = subPositionMoveStartPosition + (currentDeltaY / 40f);

                subPositionMoveFlora.AddEvent(EntityEvent.Type.PositionUpdated);
            }
        }
        else
        {
            FloorTileLayer floorTileLayerToCreateFlora = currentFloorTileLayer;
            if (isPreAdjustingRotation || isPreAdjustingHeight)
            {
                floorTileLayerToCreateFlora = preAdjustmentFixedCurrentFloorTileLayer;
            }

            if (floorTileLayerToCreateFlora != null)
            {
                FloorTileLayer.OccupierType floraToPlaceOccupierType = currentMountainNaturalResourceMineInfo.occupierType;
                if (floraToPlaceOccupierType == FloorTileLayer.OccupierType.HARD)
                {
                    if (!floorTileLayerToCreateFlora.IsUnoccupied())
                    {
                        return;
                    }
                }
                else if (floraToPlaceOccupierType == FloorTileLayer.OccupierType.ENVIRONMENT)
                {
                    if (floorTileLayerToCreateFlora.environmentOccupiers.Count > 5)
                    {
                        return;
                    }
                }
                else if (floraToPlaceOccupierType == FloorTileLayer.OccupierType.SEMI_HARD)
                {
                    // For SEMI_HARD types an occupied tile is refused only when its occupier's
                    // main base layer is this same tile, so a tile covered by part of another
                    // occupier's footprint is accepted.
                    if (!floorTileLayerToCreateFlora.IsUnoccupied() && floorTileLayerToCreateFlora.occupier.occupierData.mainBaseLayer == floorTileLayerToCreateFlora)
                    {
                        return;
                    }
                }

                // Control blocks placement unless the call comes from a mouse-down.
                if (IsControlPressed() && !isMouseDown)
                {
                    return;
                }

                if (!Game.instance.IsValidFloraPosition(Player.me, currentMountainNaturalResourceMineTypeId, floorTileLayerToCreateFlora, FloorIntVector2.DEFAULT_ROTATION).isSuccess)
                {
                    return;
                }

                // Types without sub-locations are centred in x and y, and types that cannot rotate
                // freely have their rotation reset to the default.
                if (!currentMountainNaturalResourceMineInfo.canHaveSubLoc)
                {
                    rndSubPos.x = rndSubPos.y = 0;
                }

                if(!currentMountainNaturalResourceMineInfo.can360Rotate)
                {
                    currentRotation = FloorIntVector2.DEFAULT_ROTATION;
                }

                // IMPORTANT - 239307uf378
                Flora flora = Game.instance.CreateFlora(currentMountainNaturalResourceMineTypeId, floorTileLayerToCreateFlora, currentRotation, rndSubPos, rndRotation, rndScale, rndColour1, colour2Factor, rndColour2);
                flora.CreateRender();
            }
        }

        
    }

    /// <summary>
    /// Each frame decides whether the current target can take a mine, shows or hides the preview to
    /// match, positions and colours it, and rebuilds the overlay over the type's base footprint.
    /// </summary>
    private void UpdateHighlights()
    {
        // Without a render there is nothing to move, so the overlay is also left as it was.
        if (tempMountainNaturalResourceMine.GetRender() == null)
        {
            return;
        }

        mainOverlayGroup.Clear();

        // Starts as invalid. Every failing rule jumps to finish, so isValid is true only when all
        // checks pass.
        bool isValid = false;

        FloorTileLayer floorTileLayerToCreateFlora = currentFloorTileLayer;
        Vector3 terrainInputPositionToCheck = currentTerrainInputPosition;
        if (isPreAdjustingRotation || isPreAdjustingHeight)
        {
            floorTileLayerToCreateFlora = preAdjustmentFixedCurrentFloorTileLayer;
            terrainInputPositionToCheck = preAdjustmentFixedCurrentTerrainInputPosition;
        }
        if (floorTileLayerToCreateFlora != null)
        {
            FloorTileLayer.OccupierType floraToPlaceOccupierType = currentMountainNaturalResourceMineInfo.occupierType;
            if (floraToPlaceOccupierType == FloorTileLayer.OccupierType.HARD)
            {
                if (!floorTileLayerToCreateFlora.IsUnoccupied())
                {
                    goto finish;
                }
            }
            else if (floraToPlaceOccupierType == FloorTileLayer.OccupierType.ENVIRONMENT)
            {
                if (floorTileLayerToCreateFlora.environmentOccupiers.Count > 5)
                {
                    goto finish;
                }
            }
            else if (floraToPlaceOccupierType == FloorTileLayer.OccupierType.SEMI_HARD)
            {
                if (!currentFloorTileLayer.IsUnoccupied())
                {
                    goto finish;
                }
            }

            if (!Game.instance.IsValidFloraPosition(Player.me, currentMountainNaturalResourceMineTypeId, floorTileLayerToCreateFlora, currentRotation).isSuccess)
            {
                goto finish;
            }

            isValid = true;
        }

    // Visibility is sent as a byte, 1 only when the target is valid and Shift is not held, so the
    // preview hides in remove mode and over invalid tiles.
    finish:

        tempMountainNaturalResourceMine.AddEvent(EntityEvent.Type.EntityToggleVisibility, (isValid && !IsShiftPressed()) ? (byte)1 : (byte)0);



        // With Control held and a type that allows sub-locations, x and y follow the cursor's
        // fractional terrain position centred on the tile: an x of 12.8 gives 0.8 − 0.5 = 0.3.
        // Otherwise the preview snaps to the layer height plus z × 0.1.
        if (IsControlPressed() && currentMountainNaturalResourceMineInfo.canHaveSubLoc)
        {
            rndSubPos.x = (terrainInputPositionToCheck.x % 1) - 0.5f;
            rndSubPos.y = (terrainInputPositionToCheck.z % 1) - 0.5f;
        }
        else if (floorTileLayerToCreateFlora != null)
        {
            FloorRender.SetLayerHeight(tempMountainNaturalResourceMine.GetRender().transform, floorTileLayerToCreateFlora);

            Vector3 pos = tempMountainNaturalResourceMine.GetRender().transform.position;
            pos.y += rndSubPos.z * 0.1f;
            tempMountainNaturalResourceMine.GetRender().transform.position = pos;
        }

        // The preview's yaw comes from currentRotation converted to degrees.
        tempMountainNaturalResourceMine.GetRender().transform.rotation = Quaternion.Euler(new Vector3(0, currentRotation.ConvertToDegrees(), 0));
        tempMountainNaturalResourceMine.AddEvent(EntityEvent.Type.PositionUpdated);


        // Preview colours are reapplied every frame, so changes to the range take effect at once.
        tempMountainNaturalResourceMine.colour = rndColour1;
        if (tempMountainNaturalResourceMine != null) 
        {
            tempMountainNaturalResourceMine.colour2 = rndColour2;
            tempMountainNaturalResourceMine.colour2Factor = colour2Factor;
        }
        tempMountainNaturalResourceMine.AddEvent(EntityEvent.Type.EntityFogOfWarUpdated, 3);


        if (floorTileLayerToCreateFlora != null)
        {
            tempLayers.Clear();
            List<BuildingBaseOffset> baseOffsets = currentMountainNaturalResourceMineInfo.baseOffsets;
            // Each base offset is added to the target coordinate and the land layer there is
            // collected. Offsets with no land layer are skipped, so the tinted area can be smaller
            // than the footprint.
            for (int i = baseOffsets.Count - 1; i >= 0; i--)
            {
                FloorIntVector2 layerToCheckCoord = floorTileLayerToCreateFlora.coord + baseOffsets[i].coord;
                FloorTileLayer layerToCheck = Game.instance.floorData.GetLandLayer(layerToCheckCoord);

                if (layerToCheck != null)
                {
                    tempLayers.Add(layerToCheck);
                }
            }

            // The whole footprint is tinted valid or invalid together.
            mainOverlayGroup.Add(tempLayers, isValid ? TerrainOverlayTypeId.BuildValid : TerrainOverlayTypeId.BuildInvalid);
        }

    }

}
