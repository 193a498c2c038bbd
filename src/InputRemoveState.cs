/*
 * Runs the remove tool. Each frame it works out what is under the cursor, checks whether the local
 * player may remove it, and shows a highlight overlay with a remove or cannot-remove tooltip. The
 * hover pass in CustomUpdate keeps at most one target, either an entity or a single floor layer,
 * and a left click passes that target to TryRemove. RemoveEntity repeats the ownership and
 * removability checks and may ask for confirmation. The DoRemove overloads then record a user
 * command for the local player, play a sound and force a fresh hover pass. Enter has to run before
 * hovering, because it gets the overlay group that the focus methods draw into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InputRemoveState : InputBaseState
{
    #region New Stuff

    public enum RemoveMode
    {
        DEFAULT,
        DECONSTRUCT
    }

    #endregion

    /// <summary>
    /// Render found under the cursor in the latest hover pass. GetCurrentEntity reads it, so it
    /// must be refreshed before that call.
    /// </summary>
    private EntityRender currentEntityRender;
    private EntityRender previousEntityRender;
    /// <summary>
    /// Floor layer seen in the last hover pass that did work. It lets an empty-to-empty hover over
    /// the same layer skip the refresh.
    /// </summary>
    private FloorTileLayer previousFloorTileLayer;

    public InputRemoveState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    private LandRouteID focusLandRouteTypeId = LandRouteID._None;
    /// <summary>
    /// Alt state from the previous frame. Pressing or releasing Alt forces a refresh even if
    /// nothing under the cursor moved, because Alt switches between whole-road removal and
    /// single-tile removal.
    /// </summary>
    private bool prevIsAltDown;

    public override void Enter()
    {
        base.Enter();
        // Takes overlay group 0. SetFocusLandRoute and SetFocusEntity draw into it without a null
        // check, so hovering depends on this having run.
        mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
    }

    private List<FloorTileLayer> focusHighlightLayers = new List<FloorTileLayer>();

    public override void Exit()
    {
        base.Exit();
        currentEntityRender = null;
        previousEntityRender = null;
        previousFloorTileLayer = null;
        // The overlay group is released and set to null before UnsetFocusEntity runs. The
        // null-conditional Clear there is therefore skipped, and only the hover event and focus
        // fields are reset.
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;
        UnsetFocusEntity();
    }

    public override void UnInitGame()
    {
        // Unlike Exit, this drops the render and layer references and the focus but keeps the
        // overlay group.
        base.UnInitGame();
        currentEntityRender = null;
        previousEntityRender = null;
        previousFloorTileLayer = null;
        UnsetFocusEntity();
    }

    public override void OnLeftMouseDown()
    {
        // Acts on whatever the most recent hover pass focused, not on a fresh lookup at the click
        // position.
        TryRemove();
    }

    public override void Update()
    {
        // Hover work runs every frame, but CustomUpdate returns early unless the target or Alt
        // state has changed.
        CustomUpdate();
    }

    /// <summary>
    /// focusEntity and focusLayer are exclusive. UnsetFocusEntity clears both before either setter
    /// runs, so TryRemove sees at most one of them.
    /// </summary>
    private Entity focusEntity;
    private FloorTileLayer focusLayer;
    private HighlightOverlayGroup mainOverlayGroup;

    /// <summary>
    /// isForce is passed by the removal paths. After a command is recorded, the cursor still rests
    /// on the same target, so the change check alone would keep the old highlight and tooltip.
    /// </summary>
    private void CustomUpdate(bool isForce = false)
    {
        GetEntityRenderAtInputPosition(out currentEntityRender);

        Entity currentEntity = GetCurrentEntity();

        #region Check If Need Update

        // Any of the three equality tests below suppresses the refresh. For example, moving the
        // cursor across several tiles of one building keeps focusEntity equal to currentEntity, so
        // the overlay is not rebuilt.
        bool isChange = true;
        if (focusLayer != null && focusLayer == currentFloorTileLayer) isChange = false;
        if (focusEntity != null && focusEntity == currentEntity) isChange = false;
        // With no entity under the cursor and none focused, staying on the same floor layer
        // (including staying off the map, null to null) counts as no change.
        if (currentEntity == null && focusEntity == null && currentFloorTileLayer == previousFloorTileLayer) isChange = false;
        // This test comes after the others so that an Alt toggle always overrides them.
        if (prevIsAltDown != IsAltPressed()) isChange = true;
        prevIsAltDown = IsAltPressed();
        if (!isChange && !isForce) return;

        #endregion

        #region Update

        previousFloorTileLayer = currentFloorTileLayer;
        // Every refresh starts from nothing. The old hover event, overlay and tooltip are removed
        // before the new target is chosen.
        UnsetFocusEntity();
        Tooltip2UI.instance.Deactivate();

        #endregion

        if (currentEntity != null)
        {
            // Entities owned by another player, or with no ownerData, get no focus and no tooltip
            // at all.
            if (currentEntity.ownerData != null && (currentEntity.ownerData.owner == Player.me || currentEntity.ownerData.owner == Player.noone))
            {
                // This check matters for the floor-layer fallback in GetCurrentEntity. That
                // fallback returns an occupier or road without testing IsManuallyDestroyable.
                if (currentEntity.IsManuallyDestroyable())
                {
                    ValidityResultType invalidType;
                    if (currentEntity.CanRemove(out invalidType))
                    {
                        // On a road tile, holding Alt next to a path or a tile of the same road
                        // narrows the target to this one layer instead of the whole road entity.
                        if (currentFloorTileLayer != null && currentFloorTileLayer.landRouteTypeId.IsRoad())
                        {
                            bool hasAdjPath = HasAdjacentPathOrSameRoad(currentFloorTileLayer);

                            if (IsAltPressed() && hasAdjPath)
                            {
                                SetFocusLandRoute(currentFloorTileLayer);
                                Tooltip2UI.instance.Activate(currentFloorTileLayer, Tooltip2UI.State.REMOVE, "");
                                return;
                            }
                            SetFocusEntity(currentEntity);
                            Tooltip2UI.instance.Activate(currentEntity, Tooltip2UI.State.REMOVE, "", false);

                            return;
                        }
                        Tooltip2UI.instance.Activate(currentEntity, Tooltip2UI.State.REMOVE, "", false);
                        SetFocusEntity(currentEntity);
                    }
                    else
                        Tooltip2UI.instance.Activate(currentEntity, Tooltip2UI.State.CANT_REMOVE, invalidType != ValidityResultType.None ? Lexicon.GetName(invalidType) : "", false);
                }
                else
                {
                    Tooltip2UI.instance.Activate(currentEntity, Tooltip2UI.State.CANT_REMOVE, "", false);
                }
            }
        }
        else if (currentFloorTileLayer != null && currentFloorTileLayer.parentTile.owner == Player.me)
        {
            // With no current entity, an occupier here can only come from GetCurrentEntity
            // returning null early for a road-bridge segment over a path layer.
            if (currentFloorTileLayer.occupier != null)
            {
                SetFocusEntity(currentFloorTileLayer.occupier);
                Tooltip2UI.instance.Activate(currentFloorTileLayer.occupier, Tooltip2UI.State.REMOVE, "", false);
            }
            else if (currentFloorTileLayer.landRouteTypeId.IsPath() || currentFloorTileLayer.preparedLandRouteTypeId.IsPath())
            {
                SetFocusLandRoute(currentFloorTileLayer);
                Tooltip2UI.instance.Activate(currentFloorTileLayer, Tooltip2UI.State.REMOVE, "");
            }
        }
    }

    /// <summary>
    /// Sends DestroyHover with 0, which undoes the 1 sent by SetFocusEntity. It then clears both
    /// focus kinds and any overlay.
    /// </summary>
    private void UnsetFocusEntity()
    {
        if (focusEntity != null)
        {
            focusEntity.AddEvent(EntityEvent.Type.DestroyHover, 0);
            focusEntity = null;
        }
        focusLayer = null;
        focusLandRouteTypeId = LandRouteID._None;
        mainOverlayGroup?.Clear();
    }

    private void SetFocusLandRoute(FloorTileLayer layer)
    {
        focusLayer = layer;
        // Adds one layer to the overlay. The caller must already have cleared the previous focus,
        // as CustomUpdate does.
        mainOverlayGroup.Add(layer, TerrainOverlayTypeId.BuildInvalid, default, -1);
    }

    private void SetFocusEntity(Entity entity)
    {
        focusEntity = entity;

        // Prepared entities become the removal target but get no overlay and no DestroyHover
        // event. UnsetFocusEntity still sends them the 0 event later.
        if (focusEntity.IsPreparedEntity()) return;

        focusHighlightLayers.Clear();
        switch (focusEntity.type)
        {
            // Draw Overlay to show removal greater than focusEntity.
            case EntityInfo.Type.BUILDING:
                foreach (FloorTileLayer layer in focusEntity.occupierData.additionalBaseLayers)
                {
                    focusHighlightLayers.Add(layer);
                }

                // A building's attached structures are highlighted as well, since their base
                // layers are added too.
                BuildingStructuresData structuresData = (focusEntity as Building).structuresData;
                if (structuresData != null)
                {
                    foreach (Structure structure in structuresData.structures)
                    {
                        foreach (FloorTileLayer layer in structure.occupierData.additionalBaseLayers)
                        {
                            focusHighlightLayers.Add(layer);
                        }
                    }
                }
                break;
            case EntityInfo.Type.STRUCTURE:
                foreach (FloorTileLayer layer in focusEntity.occupierData.additionalBaseLayers)
                {
                    focusHighlightLayers.Add(layer);
                }
                break;
            case EntityInfo.Type.FLAG:
                Flag flag = focusEntity as Flag;
                foreach (LandRoute route in flag.GetRoads())
                {
                    foreach (FloorTileLayer layer in route.layers)
                    {
                        // Layers held by another flag at the far end of a road are left out. Only
                        // free tiles and this flag's own tile are marked.
                        if (layer.IsUnoccupied() || layer.occupier == flag)
                        {
                            focusHighlightLayers.Add(layer);
                        }
                    }
                }
                break;
            case EntityInfo.Type.LAND_ROUTE:
                LandRoute landRoute = focusEntity as LandRoute;
                foreach (FloorTileLayer layer in landRoute.layers)
                {
                    if (layer.IsUnoccupied())
                    {
                        focusHighlightLayers.Add(layer);
                    }
                    else
                    {
                        Flag otherFlag;
                        if (layer.HasOccupier<Flag>(out otherFlag))
                        {
                            // A flag at one end of the route is highlighted only when this route
                            // is its only road. For example, a flag with two roads stays unmarked.
                            if (otherFlag.GetRoads().Count == 1)
                            {
                                focusHighlightLayers.Add(layer);
                            }
                        }
                    }
                }
                break;
            case EntityInfo.Type.ROAD_BRIDGE:
                RoadBridge roadBridge = focusEntity as RoadBridge;
                foreach (RoadBridgeSegment segment in roadBridge.segments)
                {
                    focusHighlightLayers.Add(segment.occupierData.mainBaseLayer);
                }
                break;
        }

        if (focusHighlightLayers.Count > 0)
        {
            // Only the five listed entity types build an overlay. Other types fall through with an
            // empty list and change nothing here.
            mainOverlayGroup.Set(focusHighlightLayers, TerrainOverlayTypeId.BuildInvalid, default);
        }

        focusEntity.AddEvent(EntityEvent.Type.DestroyHover, 1);
    }

    /// <summary>
    /// Looks first at the render under the cursor. If that gives no manually destroyable entity, it
    /// falls back to the occupier of the floor layer, then to the layer's first road.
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

                // A bridge segment is mapped to what it carries. On a road it maps to the flag on
                // its layer, or else the first road, which assumes a road layer lists at least one
                // road. On a path it maps to nothing. Otherwise it maps to the whole road bridge.
                if (currentEntityRender.entity.type == EntityInfo.Type.ROAD_BRIDGE_SEGMENT)
                {
                    FloorTileLayer layer = (currentEntityRender.entity as RoadBridgeSegment).occupierData.mainBaseLayer;
                    if (layer.landRouteTypeId.IsRoad())
                    {
                        if (layer.flag != null)
                        {
                            return layer.flag;
                        }
                        else
                        {
                            return layer.roads[0];
                        }
                    }
                    else if (layer.landRouteTypeId.IsPath())
                    {
                        // This returns without the floor-layer fallback, which is how CustomUpdate
                        // can see a null entity over an occupied layer.
                        return null;
                    }
                    else
                    {
                        return (currentEntityRender.entity as RoadBridgeSegment).parentRoadBridge;
                    }
                }
                else
                {
                    return currentEntityRender.entity;
                }
            }
        }
        if (currentFloorTileLayer != null)
        {
            if (currentFloorTileLayer.occupier != null)
            {
                return currentFloorTileLayer.occupier;
            }
            else if (currentFloorTileLayer.roads.Count > 0)
            {
                return currentFloorTileLayer.roads[0];
            }
        }
        return null;
    }

    private void TryRemove()
    {
        // Entity focus wins. A layer is used only when no entity was focused.
        if (focusEntity != null)
        {
            RemoveEntity(focusEntity);
        }
        else if (focusLayer != null)
        {
            RemoveLandRoutes(focusLayer);
        }
    }

    /// <summary>
    /// Returns true if any path neighbour is itself a path, or belongs to the same first road as
    /// this layer, which then must have at least one road. The whole list is scanned and no break
    /// is taken, but the result is the same.
    /// </summary>
    private static bool HasAdjacentPathOrSameRoad(FloorTileLayer layer)
    {
        bool hasAdjPath = false;
        // The list comes from a shared pool and is returned before leaving. It must not be kept
        // after Release.
        List<FloorTileLayer> list = ReusableData.GetLayerList();
        layer.GetPathNeighbours(list);
        foreach (FloorTileLayer neib in list)
        {
            if (neib.landRouteTypeId.IsPath())
            {
                hasAdjPath = true;
                continue;
            }
            if (neib.roads.Count > 0 && neib.roads[0].uid == layer.roads[0].uid) hasAdjPath = true;
        }
        ReusableData.Release(list);
        return hasAdjPath;
    }

    private void RemoveLandRoutes(FloorTileLayer layer)
    {
        // A single tile is removed only on the local player's own ground, whatever focused it.
        if (layer.parentTile.owner != Player.me)
        {
            return;
        }
        Game.instance.RecordUserCommand(new DestroyPathTileUserCommand(layer), Player.me);
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(AudioManager.instance.removeFlagSFX);
        CustomUpdate(true);
    }

    /// <summary>
    /// The ownership, CanRemove and destroyability checks are repeated because the world may have
    /// changed between the hover and the click. A failure returns silently.
    /// </summary>
    private void RemoveEntity(Entity entity)
    {
        if (entity.ownerData.owner != Player.me && entity.ownerData.owner != Player.noone)
        {
            return;
        }
        ValidityResultType invalidType;
        if (!entity.CanRemove(out invalidType))
        {
            return;
        }
        if (!entity.IsManuallyDestroyable())
        {
            return;
        }

        switch (entity.type)
        {
            case EntityInfo.Type.BUILDING:
                Building bld = entity as Building;
                // Because && binds tighter than ||, a building is removed without confirmation if
                // it is under construction with progress below 0.1, or if the skip hotkey is held,
                // or if its destruction is complete. For example, 5% progress removes it at once,
                // while 50% brings up the dialog.
                if (bld.IsUnderConstruction() && bld.constructionData.GetProgress() < 0.1f
                    || Input.GetKey(HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning])
                    || bld.state == Building.State.DESTRUCTION_COMPLETE)
                {
                    DoRemove(bld);
                }
                else
                {
                    // The confirmation dialog receives a callback. The building is removed, and
                    // the hover refreshed, only if the player accepts.
                    GameUI.instance.alertPanelUI.Init(
                        ReusableData.FormatString(
                            I2.Loc.LocalizationManager.GetTranslation("DestroyConfirm"),
                            bld.GetName(),
                            HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning].ToName()
                        ),
                        () => DoRemove(bld)
                        );
                }
                break;
            case EntityInfo.Type.STRUCTURE:
                DoRemove(entity as Structure);
                break;
            case EntityInfo.Type.FLAG:
                bool canRemoveFlag = true;
                Flag flag = entity as Flag;
                // Unless free road-post placement is allowed, a flag serving the headquarters
                // cannot be removed. Nor can a flag serving a harbour when the flag lies on a
                // different land mass from the owner's headquarters.
                if (!flag.ownerData.owner.hasFreeRoadPostPlacement)
                {
                    if (flag.ownerBuildingsHash.Contains(Player.me.headquarters))
                    {
                        canRemoveFlag = false;
                    }
                    else
                    {
                        foreach (Building bld2 in flag.ownerBuildings)
                        {
                            if (bld2.typeId.IsHarbour() && Player.me.headquarters.flag != null
                                && flag.occupierData.mainBaseLayer.parentTile.landMassId != flag.ownerData.owner.headquarters.occupierData.mainBaseLayer.parentTile.landMassId)
                            {
                                canRemoveFlag = false;
                            }
                        }
                    }
                }

                // Even a permitted flag must stand on a tile owned by the local player. Otherwise
                // nothing happens.
                if (canRemoveFlag) canRemoveFlag = flag.occupierData.mainBaseLayer.parentTile.owner == Player.me;
                if (canRemoveFlag)
                {
                    DoRemove(flag);
                }
                break;
            case EntityInfo.Type.BRIDGE:
                // A bridge is removed through the track on its main base layer. No sound plays and
                // no forced refresh follows.
                Track track = (entity as Bridge).occupierData.mainBaseLayer.occupier as Track;
                Game.instance.RecordUserCommand(new RemoveTrackUserCommand(track), Player.me);
                break;
            case EntityInfo.Type.LAND_ROUTE:
                // This repeats the hover-time Alt test so the click matches what was highlighted.
                // The single tile under the cursor is removed instead of the road.
                if (IsAltPressed() && currentFloorTileLayer != null && currentFloorTileLayer.landRouteTypeId.IsRoad()
                    && HasAdjacentPathOrSameRoad(currentFloorTileLayer))
                {
                    RemoveLandRoutes(currentFloorTileLayer);
                    return;
                }

                // The road removed is taken from the layer under the cursor at click time, not
                // from the entity argument.
                if (currentFloorTileLayer.roads.Count > 0)
                    Game.instance.RecordUserCommand(new DestroyLandRouteUserCommand(currentFloorTileLayer.roads[0]), Player.me);
                break;
            case EntityInfo.Type.BOAT:
                Boat boat = entity as Boat;
                if (!Input.GetKey(HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning]))
                    GameUI.instance.alertPanelUI.Init(
                        ReusableData.FormatString(
                            I2.Loc.LocalizationManager.GetTranslation("DestroyConfirm"),
                            boat.GetName(),
                            HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning].ToName()
                        ),
                        () => DoRemove(boat)
                    );
                else
                    DoRemove(boat);
                break;
            case EntityInfo.Type.TRAIN_ENGINE:
                // Hovering an engine removes its whole parent train.
                Train train = (entity as TrainEngine).parentTrain;
                if (!Input.GetKey(HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning]))
                    GameUI.instance.alertPanelUI.Init(
                        ReusableData.FormatString(
                            I2.Loc.LocalizationManager.GetTranslation("DestroyConfirm"),
                            train.GetName(),
                            HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning].ToName()
                        ),
                        () => DoRemove(train)
                    );
                else
                    DoRemove(train);
                break;
            case EntityInfo.Type.TRACK:
                if (!Input.GetKey(HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning]))
                    GameUI.instance.alertPanelUI.Init(
                        ReusableData.FormatString(
                            I2.Loc.LocalizationManager.GetTranslation("DestroyConfirm"),
                            I2.Loc.LocalizationManager.GetTranslation("TrackSection").ToLower(),
                            HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning].ToName()
                        ),
                        () => DoRemove(entity as Track)
                    );
                else
                    DoRemove(entity as Track);
                break;
            case EntityInfo.Type.RESOURCE:
                Item item = entity as Item;
                // Resources use their own warning text, which carries only the hotkey name and not
                // an entity name.
                if (!Input.GetKey(HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning]))
                    GameUI.instance.alertPanelUI.Init(ReusableData.FormatString(
                                I2.Loc.LocalizationManager.GetTranslation("DestroyResourceWarning"),
                                HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning].ToName()
                            ),
                        () => DoRemove(item)
                    );
                else
                    DoRemove(item);
                break;
            case EntityInfo.Type.ROAD_BRIDGE:
                RoadBridge roadBridge = entity as RoadBridge;
                if (!Input.GetKey(HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning]))
                    GameUI.instance.alertPanelUI.Init(
                        ReusableData.FormatString(
                            I2.Loc.LocalizationManager.GetTranslation("DestroyConfirm"),
                            roadBridge.GetName(),
                            HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning].ToName()
                        ),
                        () => DoRemove(roadBridge)
                    );
                else
                    DoRemove(roadBridge);
                break;
            case EntityInfo.Type.TUNNEL_SEGMENT:
                TunnelSegment segment = entity as TunnelSegment;
                // Hovering one segment removes its whole parent tunnel. The prompt is labelled
                // with the segment's type name.
                Tunnel tunnel = segment.parentTunnel;
                if (!Input.GetKey(HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning]))
                    GameUI.instance.alertPanelUI.Init(
                        ReusableData.FormatString(
                            I2.Loc.LocalizationManager.GetTranslation("DestroyConfirm"),
                            segment.typeId.ToName(),
                            HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning].ToName()
                        ),
                        () => DoRemove(tunnel)
                    );
                else
                    DoRemove(tunnel);
                break;
        }
    }

    /// <summary>
    /// Every DoRemove overload follows the same steps: record a user command for the local player,
    /// play a removal sound, and force a hover refresh so the overlay and tooltip drop the removed
    /// target.
    /// </summary>
    private void DoRemove(Building building)
    {
        Game.instance.RecordUserCommand(new DestroyBuildingUserCommand(building), Player.me);
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(AudioManager.instance.removeBuildingSFX);
        CustomUpdate(true);
    }

    private void DoRemove(Boat boat)
    {
        Game.instance.RecordUserCommand(new DestroyBoatUserCommand(boat), Player.me);
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(AudioManager.instance.removeBuildingSFX);
        CustomUpdate(true);
    }

    /// <summary>
    /// Flags, like items and single path tiles, use the flag removal sound. The other overloads use
    /// the building sound.
    /// </summary>
    private void DoRemove(Flag flag)
    {
        Game.instance.RecordUserCommand(new DestroyFlagUserCommand(flag), Player.me);
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(AudioManager.instance.removeFlagSFX);
        CustomUpdate(true);
    }

    private void DoRemove(Structure structure)
    {
        Game.instance.RecordUserCommand(new DestroyStructureUserCommand(structure), Player.me);
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(AudioManager.instance.removeBuildingSFX);
        CustomUpdate(true);
    }

    private void DoRemove(Train train)
    {
        // The command targets the train found through the engine, not the engine itself.
        Game.instance.RecordUserCommand(new DestroyTrainUserCommand(train), Player.me);
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(AudioManager.instance.removeBuildingSFX);
        CustomUpdate(true);
    }

    private void DoRemove(Item item)
    {
        Game.instance.RecordUserCommand(new DestroyItemUserCommand(item), Player.me);
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(AudioManager.instance.removeFlagSFX);
        CustomUpdate(true);
    }

    private void DoRemove(Track track)
    {
        Game.instance.RecordUserCommand(new DestroyTrackUserCommand(track), Player.me);
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(AudioManager.instance.removeBuildingSFX);
        CustomUpdate(true);
    }

    private void DoRemove(RoadBridge roadBridge)
    {
        Game.instance.RecordUserCommand(new RemoveRoadBridgeUserCommand(roadBridge), Player.me);
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(AudioManager.instance.removeBuildingSFX);
        CustomUpdate(true);
    }

    private void DoRemove(Tunnel tunnel)
    {
        // The whole tunnel is passed here, matching the parent tunnel chosen in RemoveEntity.
        Game.instance.RecordUserCommand(new RemoveTunnelUserCommand(tunnel), Player.me);
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(AudioManager.instance.removeBuildingSFX);
        CustomUpdate(true);
    }
}
