/*
 * Input mode for placing and removing structures that belong to a parent building, using a
 * render-only preview structure that follows the cursor. Enter builds the preview and takes
 * overlay group 0. Exit stops painting, destroys the preview, resets temporarily flattened terrain
 * and releases the group. While the button is up, Update refreshes the preview, tooltip and tile
 * highlights when the hovered layer changes or Shift toggles. While the left button is held, it
 * deploys on each newly hovered layer, or removes with Shift. Both actions are issued as recorded
 * user commands rather than applied directly.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputStructureState : InputBaseState {
	public static event System.Action<StructureInfo> onStructureChanged;

    private StructureID currentStructureTypeId;
    private StructureInfo currentStructureInfo;
    private Building parentBuilding;

    /// <summary>
    /// Placement direction. RotateStructure advances it one step, and ToRotationInt converts it for
    /// commands and for rotating base offsets.
    /// </summary>
    private FloorIntVector2 currentStructureRotation = new FloorIntVector2(0, -1);
    private Structure tempStructure;

    /// <summary>
    /// Written only by UpdateHighlight, where it picks the add or invalid highlight type.
    /// </summary>
    private bool isCurrentBuildingPositionValid = false;
    private bool isPainting;
    private HighlightOverlayGroup mainOverlayGroup;

    /// <summary>
    /// Layers whose heights were changed to flatten ground under the preview.
    /// ClearTempHeightAdjustments resets and empties them, and it runs before every new adjustment
    /// so changes from an earlier position don't linger.
    /// </summary>
    private List<FloorTileLayer> currentAdjustedPlaceBuildingTileLayers = new List<FloorTileLayer>();

    /// <summary>
    /// Built in ChangeStructure and shown instead of the validity text when the building is at its
    /// structure limit.
    /// </summary>
    private string maxAmountMessage = "";

    public InputStructureState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug) {
    }

    public override void UnInitGame() {
        base.UnInitGame();
        currentStructureInfo = null;
        parentBuilding = null;
        tempStructure = null;
        currentAdjustedPlaceBuildingTileLayers.Clear();
    }

    /// <summary>
    /// The preview uses whatever type was last set by ChangeStructure. With none set, no preview
    /// exists and UpdateHighlight returns early.
    /// </summary>
    public override void Enter() {
        CreateStructurePrefab();
        this.mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
    }

    public override void Exit() {
        base.Exit();
        StopPainting();
        CancelStructure();

        // Reset so that, on re-entry with Shift held, the first Update sees a change and forces a
        // highlight refresh.
        prevIsShiftDown = false;

        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(this.mainOverlayGroup);
        this.mainOverlayGroup = null;
    }

    /// <summary>
    /// The press acts on the hovered layer at once. Later frames while the button is held are
    /// handled in Update.
    /// </summary>
    public override void OnLeftMouseDown() {
        StartPainting();

        if (IsShiftPressed()) {
            TryRemoveStructure();
        } else {
            TryDeployStructure(currentFloorTileLayer);
        }
    }

    public override void OnLeftMouseUp() {
        StopPainting();
    }

    /// <summary>
    /// Shift state from the previous Update. A change forces a refresh even if the hovered layer is
    /// the same, so the preview switches between add and remove mode.
    /// </summary>
    private bool prevIsShiftDown = false;

    public override void Update() {
        bool isShiftDown = IsShiftPressed();
        // Removal is tried every held frame, but deployment only when the hovered layer changes
        // (CustomUpdateNew), so a still cursor doesn't send repeated create commands.
        if (isPainting) {
            if (IsShiftPressed()) {
                TryRemoveStructure();
            } else {
                CustomUpdateNew();
            }
        } else {
            UpdateHighlight(isShiftDown != prevIsShiftDown);
        }
        prevIsShiftDown = isShiftDown;
    }

    public override void OnRotate() {
        RotateStructure();
    }

    /// <summary>
    /// Non-rotatable types are snapped to SOUTH so placement and highlights use one fixed
    /// orientation. The preview is then rebuilt for the new type.
    /// </summary>
    public void ChangeStructure(StructureID structureTypeId, Building building) {
        this.currentStructureTypeId = structureTypeId;
        this.currentStructureInfo = CustomEnumExt.ToInfo(structureTypeId);
        if (!currentStructureInfo.canRotate) {
            currentStructureRotation = FloorIntVector2.SOUTH;
        }
        this.parentBuilding = building;

        CreateStructurePrefab();

        maxAmountMessage = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("StructureState_Max"), Lexicon.GetPluralName(currentStructureTypeId)).ParseGameText();
    }

    private void ClearTempStructurePrefab() {
        if (tempStructure != null) {
            tempStructure.DestroyRender();
            tempStructure = null;
        }
    }

    private void CreateStructurePrefab() {
        ClearTempStructurePrefab();

        if (currentStructureInfo == null) {
            return;
        }

        // The type id is narrowed to a byte for the entity factory.
        tempStructure = Entity.GenerateObject<Structure>((byte)currentStructureInfo.typeId);
        tempStructure.CreateRender();
    }

    private void RotateStructure() {
        if (!currentStructureInfo.canRotate) {
            return;
        }

        // One rotation step, then a forced refresh, since the hovered layer hasn't changed.
        currentStructureRotation.Rotate(1);
        UpdateHighlight(true);
    }

    /// <summary>
    /// Does nothing unless the hovered layer changed or the caller forces it. The preview is hidden
    /// when nothing is hovered or the building can't take structures.
    /// </summary>
    private void UpdateHighlight(bool isForce = false) {
        if (!hasFloorTileLayerChanged && !isForce)
            return;

        Tooltip2UI.instance.Deactivate();
        // Earlier flattening is undone before validity is checked again.
        ClearTempHeightAdjustments();

        if (tempStructure == null) {
            return;
        }

        bool isValid = true;
        if (currentFloorTileLayer == null) {
            isValid = false;
        } else if ((parentBuilding != null) && (!parentBuilding.structuresData.CanPlaceStructure()))
        {
            isValid = false;
        }
        tempStructure.AddEvent(EntityEvent.Type.EntityToggleVisibility, isValid ? 1 : 0);

        if (!isValid) {
            return;
        }

        if (!IsShiftPressed()) {
            // The sixth argument is true when the building has no structures yet, i.e. this one
            // would be its first.
            if (Game.instance.IsValidStructurePosition(Player.me, currentStructureTypeId, parentBuilding, currentFloorTileLayer, currentStructureRotation, parentBuilding.structuresData.structures.Count == 0, ref ReusableData.tempValidityResult)
            && !parentBuilding.structuresData.IsAtStructureLimit()) {
                Tooltip2UI.instance.Activate(currentStructureInfo, Tooltip2UI.State.STRUCTURE, "");

                tempStructure.AddEvent(EntityEvent.Type.EntityToggleValid, 1);
                int adjustedHeight = -1;
                if (currentStructureInfo.isRequiresFlat) {
                    currentAdjustedPlaceBuildingTileLayers.Clear();
                    // For flat-only types, terrain under the rotated base offsets is adjusted, and
                    // each changed layer is recorded for later reset.
                    Game.instance.floorData.AdjustTerrainForDeployingStructures(Player.me, currentStructureInfo.baseOffsets, false, currentStructureRotation, currentFloorTileLayer, false, true, 0, out adjustedHeight, ref currentAdjustedPlaceBuildingTileLayers);
                }
                isCurrentBuildingPositionValid = true;
            } else {
                if(parentBuilding.structuresData.IsAtStructureLimit()) {
                    Tooltip2UI.instance.Activate(currentStructureInfo, Tooltip2UI.State.INVALID_STRUCTURE, maxAmountMessage);
                } else {
                    Tooltip2UI.instance.Activate(currentStructureInfo, Tooltip2UI.State.INVALID_STRUCTURE, ReusableData.tempValidityResult.GetDescription());
                }

                // Holds the validity description even when the limit message is what the tooltip
                // shows.
                GameUI.instance.lastErrorMessage = ReusableData.tempValidityResult.GetDescription();
                isCurrentBuildingPositionValid = false;
            }

            tempStructure.AddEvent(EntityEvent.Type.TempPositionUpdated, 0);

            mainOverlayGroup.Clear();
            if (isCurrentBuildingPositionValid) {
                SetHighlights(TerrainOverlayTypeId.PriorityLayerAdd);
            } else {
                SetHighlights(TerrainOverlayTypeId.PriorityLayerInvalid);
            }
        } else {
            // Remove mode: the preview is marked invalid, and only the base layers of a removable
            // structure are highlighted.
            tempStructure.AddEvent(EntityEvent.Type.EntityToggleValid, 0);
            Structure currentStructure;
            bool canRemove = IsValidRemove(out currentStructure);
            if (canRemove) {
                Tooltip2UI.instance.Activate(currentStructureInfo, Tooltip2UI.State.REMOVE_STRUCTURE);
            }
            mainOverlayGroup.Clear();
            if (canRemove) {
                SetHighlights(TerrainOverlayTypeId.PriorityLayerRemove, currentStructure);
            }
        }
    }

	private List<FloorTileLayer> toHighlightLayers = new List<FloorTileLayer>();
    /// <summary>
    /// With a structure given, it highlights that structure's additional base layers. Otherwise it
    /// rotates each base offset of the current type, and for every offset that lands on an existing
    /// tile it searches from the hovered layer for a connected layer (search limit 200).
    /// </summary>
    private void SetHighlights(TerrainOverlayTypeId type, Structure currentStructure = null) {
		toHighlightLayers.Clear();

        if (currentStructure != null) {
            foreach (var L in currentStructure.occupierData.additionalBaseLayers)
			{
				toHighlightLayers.Add(L);
			}
		} else {
			for (int i = 0, count = currentStructureInfo.baseOffsets.Count; i < count; i++) {
				FloorIntVector2 rotatedCoordToCheck = FloorIntVector2.Rotate(currentStructureInfo.baseOffsets[i].coord, currentStructureRotation.ToRotationInt());
				if (Game.instance.floorData.GetFloorTile(currentFloorTileLayer.coord + rotatedCoordToCheck) != null) {
					FloorTileLayer baseLayer = FloorTileLayerPathfinder.FindConnectedFloorTileLayerByCoord(currentFloorTileLayer, currentFloorTileLayer.coord + rotatedCoordToCheck, 200);
					if (baseLayer != null) {
						toHighlightLayers.Add(baseLayer);
					}
				}
			}
		}

		// remove non-Land
		for(int i = toHighlightLayers.Count - 1; i >= 0; i--)
		{
			// Walking backwards lets RemoveAt drop entries without skipping the one that shifts
			// into place.
			if(toHighlightLayers[i].type != FloorTileLayer.Type.LAND)
			{
				toHighlightLayers.RemoveAt(i);
			}
		}

		mainOverlayGroup.Add(toHighlightLayers, type);
    }

    /// <summary>
    /// The hover highlight is cleared so it doesn't stay up while painting.
    /// </summary>
    private void StartPainting() {
        mainOverlayGroup.Clear();
        isPainting = true;
    }

    private void StopPainting() {
        if (isPainting) {
            mainOverlayGroup.Clear();
            isPainting = false;
        }
    }

    /// <summary>
    /// Runs only when the hovered layer changed and the building can still take a structure below
    /// its limit.
    /// </summary>
    private void CustomUpdateNew() {
        if (!hasFloorTileLayerChanged) {
            return;
        }
        if (currentFloorTileLayer == null) {
            return;
        }

        if (parentBuilding != null) {
            if (!parentBuilding.structuresData.CanPlaceStructure() || parentBuilding.structuresData.IsAtStructureLimit()) {
                return;
            }
        }

        TryDeployStructure(currentFloorTileLayer);
    }

    private void TryDeployStructure(FloorTileLayer layer) {
        if (layer == null) {
            return;
        }
        if (parentBuilding != null) {
            if (!parentBuilding.structuresData.CanPlaceStructure() || parentBuilding.structuresData.IsAtStructureLimit()) {
                return;
            }
        }

        // Resets preview flattening before the real placement check.
        ClearTempHeightAdjustments();

        // Validity is rechecked for the given layer. On success a create command carries the
        // building, type, integer rotation and layer.
        if (Game.instance.IsValidStructurePosition(Player.me, currentStructureTypeId, parentBuilding, layer, currentStructureRotation, parentBuilding.structuresData.structures.Count == 0, ref ReusableData.tempValidityResult)) {
            Game.instance.RecordUserCommand(new CreateStructureUserCommand(this.parentBuilding, currentStructureInfo.typeId, currentStructureRotation.ToRotationInt(), layer), Player.me);
            Tooltip2UI.instance.Deactivate();
        }
    }

    /// <summary>
    /// Checks the entity render under the cursor first, then the structure occupying the hovered
    /// layer. A candidate qualifies only if it has the selected type and parent building, a uid
    /// above zero, and CanRemove returns true. On failure the out value is null.
    /// </summary>
    private bool IsValidRemove(out Structure resultStructure) {
        EntityRender entityRender;
        if (GetEntityRenderAtInputPosition(out entityRender) && (entityRender.entity != null)) {
            if (entityRender.entity.type == EntityInfo.Type.STRUCTURE) {
                Structure structure = entityRender.entity as Structure;
                ValidityResultType ValidityResultType;
                Debug.LogFormat("[1] structure.CanRemove: {0}", structure.CanRemove(out ValidityResultType));
                if (structure.typeId == currentStructureInfo.typeId && structure.parentBuilding == this.parentBuilding && entityRender.entity.uid > 0 && structure.CanRemove(out ValidityResultType)) {
                    resultStructure = structure;
                    return true;
                }
            }
        }

        Structure tileStructure;
        ValidityResultType ValidityResultType2;
        if (currentFloorTileLayer != null && currentFloorTileLayer.HasOccupier<Structure>(out tileStructure)) {
            Debug.LogFormat("[2] structure[{1}].CanRemove: {0}", tileStructure.CanRemove(out ValidityResultType2), tileStructure);
            if (tileStructure.typeId == currentStructureInfo.typeId && tileStructure.parentBuilding == this.parentBuilding && tileStructure.uid > 0 && tileStructure.CanRemove(out ValidityResultType2)) {
                resultStructure = tileStructure;
                return true;
            }
        }

        resultStructure = null;
        return false;
    }

    private void TryRemoveStructure() {
        Structure structure;
        if (this.IsValidRemove(out structure)) {
            // Removal goes through a recorded command like placement does.
            UserCommand command = new DestroyStructureUserCommand(structure);
            Game.instance.RecordUserCommand(command, Player.me);
            Tooltip2UI.instance.Deactivate();
        }
    }

    private void CancelStructure() {
        // Destroys the preview and restores any flattened terrain, leaving no temporary changes
        // behind.
        ClearTempStructurePrefab();
        ClearTempHeightAdjustments();
    }

    private void ClearTempHeightAdjustments() {
        foreach (FloorTileLayer L in this.currentAdjustedPlaceBuildingTileLayers) {
            L.ResetFromStoredHeight();
        }
        this.currentAdjustedPlaceBuildingTileLayers.Clear();
    }
}
