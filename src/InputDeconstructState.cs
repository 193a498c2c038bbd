/*
 * Tracks the entity under the cursor and lets the player dismantle it with a left click. Each
 * frame CustomUpdate resolves an entity, first from the hovered render and then from the hovered
 * tile. Only when that changes does it drop the old focus, hide the tooltip and pick a new focus
 * among entities owned by the player or by nobody. Focus highlights a building's extra footprint
 * tiles and sends a DestroyHover event. A click goes through TryDeconstruct, RemoveEntity,
 * DoDeconstruct and DoDeconstruct2, with confirmation dialogs along the way, and ends in recorded
 * user commands. The overlay group used for highlights is held only between Enter and Exit.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine;

public class InputDeconstructState : InputBaseState
{
    /// <summary>
    /// Written every frame through the out parameter in CustomUpdate.
    /// </summary>
    private EntityRender currentEntityRender;

    private EntityRender previousEntityRender;

    /// <summary>
    /// Tile under the cursor at the last focus refresh, so hovering one empty tile does not refresh
    /// every frame.
    /// </summary>
    private FloorTileLayer previousFloorTileLayer;

    /// <summary>
    /// The entity a left click acts on; it is set only by SetFocusEntity and cleared only by
    /// UnsetFocusEntity.
    /// </summary>
    private Entity focusEntity;

    private HighlightOverlayGroup mainOverlayGroup;

    /// <summary>
    /// Reused between focus changes and cleared at the start of each SetFocusEntity call.
    /// </summary>
    private List<FloorTileLayer> focusHighlightLayers = new List<FloorTileLayer>();

    public InputDeconstructState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public override void Enter()
    {
        base.Enter();
        // SetFocusEntity writes into this group, so focus can only be set after Enter has run.
        mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(RenderLayers.Main);
    }

    public override void Exit()
    {
        base.Exit();
        currentEntityRender = null;
        previousEntityRender = null;
        previousFloorTileLayer = null;
        // The group is released and nulled before UnsetFocusEntity, so that call still ends the
        // hover event but its Clear is skipped by the null check.
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;
        UnsetFocusEntity();
    }

    public override void UnInitGame()
    {
        // The overlay group is not released here, so UnsetFocusEntity clears it if it is still
        // held.
        base.UnInitGame();
        currentEntityRender = null;
        previousEntityRender = null;
        previousFloorTileLayer = null;
        UnsetFocusEntity();
    }

    public override void OnLeftMouseDown()
    {
        TryDeconstruct();
    }

    public override void Update()
    {
        CustomUpdate();
    }

    private void CustomUpdate(bool isForce = false)
    {
        GetEntityRenderAtInputPosition(out currentEntityRender);
        Entity entity = GetCurrentEntity();
        bool isFocusChanged = true;
        // Hovering another tile of the already focused entity counts as no change, so the tooltip
        // and highlight are not rebuilt.
        if (focusEntity != null && focusEntity == entity)
        {
            isFocusChanged = false;
        }
        // With nothing under the cursor, only moving to another tile triggers a refresh, which is
        // how the focus is dropped after leaving an entity.
        if (entity == null && currentFloorTileLayer == previousFloorTileLayer)
        {
            isFocusChanged = false;
        }
        if (!isFocusChanged)
        {
            return;
        }
        // Recorded only on a refresh, which keeps the comparison above tied to the last handled
        // tile.
        previousFloorTileLayer = currentFloorTileLayer;
        UnsetFocusEntity();
        Tooltip2UI.instance.Deactivate();
        if (entity != null)
        {
            // Entities with no owner data or owned by another player get neither a tooltip nor
            // focus.
            if (entity.ownerData != null && (entity.ownerData.owner == Player.me || entity.ownerData.owner == Player.noone))
            {
                // An own entity that cannot be dismantled gets the refusal tooltip but no focus,
                // so a click on it does nothing.
                if (entity.CanDeconstruct())
                {
                    Tooltip2UI.instance.Activate(entity, Tooltip2UI.State.DECONSTRUCT, "");
                    SetFocusEntity(entity);
                }
                else
                {
                    Tooltip2UI.instance.Activate(entity, Tooltip2UI.State.CANT_DECONSTRUCT, "");
                }
            }
        }
        else if (currentFloorTileLayer != null && currentFloorTileLayer.parentTile.owner == Player.me && currentFloorTileLayer.occupier != null)
        {
            SetFocusEntity(currentFloorTileLayer.occupier);
            Tooltip2UI.instance.Activate(currentFloorTileLayer.occupier, Tooltip2UI.State.DECONSTRUCT, "");
        }
    }

    private void UnsetFocusEntity()
    {
        if (focusEntity != null)
        {
            // Value 0 ends the hover effect that SetFocusEntity started with value 1.
            focusEntity.AddEvent(EntityEvent.Type.DestroyHover, 0);
            focusEntity = null;
        }
        mainOverlayGroup?.Clear();
    }

    /// <summary>
    /// Expects a non-null entity and a held overlay group. Only buildings add highlight tiles:
    /// their own additional base layers and those of every structure they own. Other entities add
    /// an empty list.
    /// </summary>
    private void SetFocusEntity(Entity entity)
    {
        focusEntity = entity;
        focusHighlightLayers.Clear();
        if (focusEntity.type == EntityInfo.Type.BUILDING)
        {
            foreach (FloorTileLayer additionalBaseLayer in focusEntity.occupierData.additionalBaseLayers)
            {
                focusHighlightLayers.Add(additionalBaseLayer);
            }
            // Without structures data, only the building's own additional layers are highlighted.
            BuildingStructuresData structuresData = (focusEntity as Building).structuresData;
            if (structuresData != null)
            {
                foreach (Structure structure in structuresData.structures)
                {
                    foreach (FloorTileLayer additionalBaseLayer2 in structure.occupierData.additionalBaseLayers)
                    {
                        focusHighlightLayers.Add(additionalBaseLayer2);
                    }
                }
            }
        }
        // The footprint is drawn with the invalid-build overlay to mark what would be removed.
        mainOverlayGroup.Add(focusHighlightLayers, TerrainOverlayTypeId.BuildInvalid);
        focusEntity.AddEvent(EntityEvent.Type.DestroyHover, 1);
    }

    /// <summary>
    /// Priority is the hovered render's entity, if it is manually destroyable, then the tile's
    /// occupier, then the tile's first road, else null. The tile fallbacks skip the destroyable
    /// check, which RemoveEntity applies before acting.
    /// </summary>
    private Entity GetCurrentEntity()
    {
        if (currentEntityRender != null)
        {
            if (ResourceSingleton<DevTools>.Instance.isOn && currentEntityRender.entity == null)
            {
                Debug.Log("null entity for render:" + currentEntityRender);
            }
            if (currentEntityRender.entity != null && currentEntityRender.entity.IsManuallyDestroyable())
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

    private void TryDeconstruct()
    {
        // On the first tutorial scenario dismantling shows an alert and never removes anything.
        if (Game.instance.scenarioData != null && Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_A)
        {
            GameUI.instance.alertPanelUI.Init(LocalizationManager.GetTranslation("DismantlingDisabledTutorial"), null);
        }
        else if (focusEntity != null)
        {
            RemoveEntity(focusEntity);
        }
    }

    private void RemoveEntity(Entity entity)
    {
        // Ownership, CanRemove and IsManuallyDestroyable must all pass; otherwise the click is
        // ignored.
        if ((entity.ownerData.owner == Player.me || entity.ownerData.owner == Player.noone) && entity.CanRemove(out var _) && entity.IsManuallyDestroyable())
        {
            // Buildings need confirmation unless the skip-warning hotkey is held. The dialog names
            // the building and that hotkey, and confirming runs DoDeconstruct.
            if (entity.type == EntityInfo.Type.BUILDING && !Input.GetKey(HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning]))
            {
                GameUI.instance.alertPanelUI.Init(LocalizationManager.GetTranslation("Dismantle_Warning").FormatString(entity.GetName(), HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning].ToName()), new Action(DoDeconstruct));
            }
            else
            {
                DoDeconstruct();
            }
        }
    }

    /// <summary>
    /// Acts on focusEntity when it runs, not on the entity RemoveEntity checked, and returns at
    /// once for anything but a building.
    /// </summary>
    private void DoDeconstruct()
    {
        if (!(focusEntity is Building building))
        {
            return;
        }
        HashSet<Building> exportBuildings = building.GetExportBuildings();
        // If the building has export buildings, the dialog's first callback clears the export
        // rules before dismantling and the second dismantles with the rules kept.
        if (exportBuildings != null && exportBuildings.Count > 0)
        {
            GameUI.instance.alertPanelUI.Init(LocalizationManager.GetTranslation("Dismantle_ExportRulesWarning").FormatString(building.GetName()), delegate
            {
                DoDeconstruct2(shouldClearExportRules: true);
            }, delegate
            {
                DoDeconstruct2();
            });
        }
        else
        {
            DoDeconstruct2();
        }
        // Runs right after a dialog is shown, before the player answers it.
        MasterAudio.PlaySoundAndForget(AudioManager.instance.removeBuildingSFX);
        CustomUpdate(isForce: true);
    }

    private void DoDeconstruct2(bool shouldClearExportRules = false)
    {
        // The clear-rules command is recorded before the deconstruction command, so the rules are
        // gone when dismantling starts.
        if (shouldClearExportRules)
        {
            Game.instance.RecordUserCommand(new ClearBuildingExportRulesUserCommand(focusEntity as Building), Player.me);
        }
        Game.instance.RecordUserCommand(new StartBuildingDeconstructionUserCommand(focusEntity as Building), Player.me);
    }

    /// <summary>
    /// Each DoRemove overload records a destroy command as Player.me and then refreshes the focus.
    /// Only the track overload also plays the removal sound.
    /// </summary>
    private void DoRemove(Boat boat)
    {
        Game.instance.RecordUserCommand(new DestroyBoatUserCommand(boat), Player.me);
        CustomUpdate(isForce: true);
    }

    private void DoRemove(Train train)
    {
        Game.instance.RecordUserCommand(new DestroyTrainUserCommand(train), Player.me);
        CustomUpdate(isForce: true);
    }

    private void DoRemove(Item item)
    {
        Game.instance.RecordUserCommand(new DestroyItemUserCommand(item), Player.me);
        CustomUpdate(isForce: true);
    }

    private void DoRemove(Track track)
    {
        Game.instance.RecordUserCommand(new DestroyTrackUserCommand(track), Player.me);
        MasterAudio.PlaySoundAndForget(AudioManager.instance.removeBuildingSFX);
        CustomUpdate(isForce: true);
    }
}
