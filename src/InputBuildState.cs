/*
 * Previews a chosen building under the cursor, checks whether it may be placed there, and on left
 * click records a command to create it. ChangeBuilding sets the type and age, and RefreshBuilding
 * builds the preview entity. UpdateBuilding runs from Update and from the rotate, flip and
 * creation handlers. Each pass undoes the previous pass's temporary terrain changes, occupiers and
 * overlays, validates again, then redraws highlights, the grid and the train-station track
 * previews. Validation can be narrowed by an exact filter location, an inclusive min/max
 * coordinate box, or tutorial checks. Enter takes the five overlay groups that the redraw writes
 * into, and Exit returns them.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class InputBuildState : InputBaseState {
    /// <summary>
    /// Last flip used for each building type, so a new preview of that type starts flipped the same
    /// way. ClearTempBuilding and Exit write it, and CreateTempBuilding reads it, falling back to
    /// unflipped.
    /// </summary>
    private Dictionary<BuildingID, bool> previousIsFlippedDict = new Dictionary<BuildingID, bool>();
    /// <summary>
    /// Last rotation used for each building type. It is kept and restored alongside the flip, and
    /// falls back to FloorIntVector2.DEFAULT_ROTATION when the type has not been previewed yet.
    /// </summary>
    private Dictionary<BuildingID, FloorIntVector2> previousRotationDict = new Dictionary<BuildingID, FloorIntVector2>();
    protected BuildingID currentBuildingTypeId;
    /// <summary>
    /// Age used for validation, requirement checks and the deploy command. displayAge is only what
    /// the tooltip shows, and ChangeBuilding sets it to Age._NONE when the type has a single age
    /// component.
    /// </summary>
    protected Age _currentAge;
    protected Age displayAge;

    protected BuildingInfo currentBuildingInfo;
    private BuildingTrainStationDataInfo trainStationDataInfo;
    private BuildingSharedStorageDataInfo sharedStorageDataInfo;


    /// <summary>
    /// Set by RefreshBuilding to the military ownership range for territory-giving buildings, and
    /// to 0 for every other type.
    /// </summary>
    private int currentOwnershipRadius = 0;

    /// <summary>
    /// Preview entity built by CreateTempBuilding. Its tempOccupierData (main base layer, rotation,
    /// flip) is the placement that every validation, highlight and deploy call in this class reads.
    /// </summary>
    private Building tempBuilding;
    /// <summary>
    /// One preview track per platform offset across all platform groups. They are created in the
    /// same nested order that UpdateTempTracks walks, so that method's running index lines up with
    /// this list.
    /// </summary>
    private List<Track> tempTracks = new List<Track>();

    /// <summary>
    /// Result of the latest UpdateBuilding pass. It chooses between error highlights and
    /// footprint/territory/proximity highlights, and it is passed to the grid overlay as its valid
    /// flag.
    /// </summary>
    private bool isCurrentBuildingPositionValid = false;
    private int adjustedResultHeight = 0;
    /// <summary>
    /// PlayerOwned when the building info requires land ownership, otherwise PlayerOwnerOrUnowned.
    /// CancelBuilding resets it to PlayerOwned.
    /// </summary>
    protected TerritoryOwnershipRequirementType territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwned;

    private List<FloorTile> tempOwnershipTiles = new List<FloorTile>();
    /// <summary>
    /// Layer captured when the height-adjust hotkey goes down. While it is set, the preview stays
    /// anchored there instead of following the cursor, and vertical mouse movement drives
    /// fixedHeightYChange.
    /// </summary>
    protected FloorTileLayer fixedFloorTileLayer;

    /// <summary>
    /// Height offset passed to validation and to the deploy command. Update keeps it even and
    /// within -18 to 18, and it returns to 0 when the hotkey is released or a building is placed.
    /// </summary>
    private int fixedHeightYChange = 0;
    /// <summary>
    /// Mouse Y when the height-adjust hotkey went down; vertical travel is measured from here.
    /// </summary>
    private float startMouseY;

    /// <summary>
    /// Set by PauseBuilding and consumed once by ResumeBuilding, which forces the next
    /// UpdateBuilding to redraw even if the cursor has not moved.
    /// </summary>
    private bool hasPaused = false;
    /// <summary>
    /// Entrance layers given a temporary land route by SetTempOccupier. ClearTempOccupier walks
    /// this list to undo exactly those changes.
    /// </summary>
    private List<FloorTileLayer> tempEntranceOccupierLayers = new List<FloorTileLayer>();
    /// <summary>
    /// Footprint layers given the preview as temporary occupier. The same list is used to find
    /// which existing proximity boost area the preview stands in.
    /// </summary>
    private List<FloorTileLayer> tempBuildingOccupierLayers = new List<FloorTileLayer>();

    /// <summary>
    /// When set through SetFilterLocation, a placement passes only at exactly this layer with the
    /// filter's rotation and flip. Cancel refuses while it is set, and a successful deploy clears
    /// it.
    /// </summary>
    private FloorTileLayer filteredTargetLayer;
    /// <summary>
    /// Footprint of the filter target, rebuilt in UpdateBuilding from base offsets and drawn by
    /// SetFilterHighlights. Entries may be null where no land layer exists.
    /// </summary>
    private List<FloorTileLayer> filteredTargetLayers = new List<FloorTileLayer>();
    private FloorIntVector2 filteredTargetRotation;
    private bool isFilterTargetFlipped;

    /// <summary>
    /// Turns on an inclusive box check against filteredMinCoord and filteredMaxCoord. It applies to
    /// the placement coordinate and also trims the military coordinate markers.
    /// </summary>
    private bool isFilteringMinMaxCoord = false;
    private FloorIntVector2 filteredMinCoord;
    private FloorIntVector2 filteredMaxCoord;
    private string filteredErrorMsg = "";

    /// <summary>
    /// Which of rotate and flip the player may use. Unset means no mode has been chosen yet, and
    /// Enter then computes the tooltip.
    /// </summary>
    private ModificationMode modificationMode;
    /// <summary>
    /// Hotkey hint built by UpdateModificationMode and appended to every build tooltip.
    /// </summary>
    private string modificationTooltip;
    private List<FloorTileLayer> customTargetLayers = new List<FloorTileLayer>();
    private List<FloorTileLayer> customTargetLayers2 = new List<FloorTileLayer>();
    private List<FloorTileLayer> toHighlightLandLayers = new List<FloorTileLayer>();
    private List<FloorTileLayer> toHighlightWaterLayers = new List<FloorTileLayer>();
    private List<FloorTileLayer> toHighlightFishLayers = new List<FloorTileLayer>();
    /// <summary>
    /// Scratch sets for the proximity range passes. They deduplicate coordinates, buildings and
    /// land routes so each gets one highlight and one indicator event per pass.
    /// </summary>
    private HashSet<FloorIntVector2> targetCoordHash = new HashSet<FloorIntVector2>();
    private HashSet<Building> checkedBuildingsHash = new HashSet<Building>();
    private HashSet<LandRoute> checkedLandRoutesHash = new HashSet<LandRoute>();
    /// <summary>
    /// Units that were sent a boost indicator value of 1. ClearProximityBoostUnits sends each one 0
    /// and empties the list.
    /// </summary>
    private List<Unit> proximityBoostUnits = new List<Unit>();
    private bool isTutorialLookoutDistanceCheck;
    private bool isTutorialLookout2DistanceCheck;
    private bool isTutorialBuildingCountCheck;

    /// <summary>
    /// Mine found under the shaft mine's entrance tile at the last valid position. It is told
    /// NaturalResourceMineBuildingChanged with 1 while highlighted and with 0 when the preview
    /// leaves it.
    /// </summary>
    private MountainNaturalResourceMine validMountainNaturalResourceMine;
    /// <summary>
    /// Filled by IsValidBuildingPosition. Its layerAdjustments are the terrain changes
    /// DoTempLayerAdjustments applies and ClearTempLayerAdjustments undoes, so it must not be reset
    /// between those two calls.
    /// </summary>
    private ValidityResult validityResult = new ValidityResult();

    /// <summary>
    /// Overlay groups taken from the highlight renderer in Enter and released in Exit.
    /// ClearHighlightOverlays empties all five at the start of each redraw, so nothing drawn here
    /// outlives one pass.
    /// </summary>
    private HighlightOverlayGroup base1OverlayGroup;
    private HighlightOverlayGroup base2OverlayGroup;
    private HighlightOverlayGroup base3OverlayGroup;
    private HighlightOverlayGroup icon1OverlayGroup;
    private HighlightOverlayGroup icon2OverlayGroup;
    /// <summary>
    /// Id of the construction grid overlay drawn last; 0 when none is drawn.
    /// </summary>
    private int currentGridId;
    /// <summary>
    /// Boost components of the player's existing proximity boost buildings, collected in
    /// RefreshBuilding. UpdateBuilding checks whether the preview footprint falls inside any of
    /// their target areas.
    /// </summary>
    private List<BuildingProximityBoostData> proximityBoostDatas = new List<BuildingProximityBoostData>();

    public Age currentAge {
        get {
            return this._currentAge;
        }
    }
    public InputBuildState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug) { }
    /// <summary>
    /// Drops every reference and empties every cache so nothing from a finished game stays in the
    /// state. tempBuilding is nulled before ClearTempBuilding runs, so that call queues no hide and
    /// stores no rotation for it, and only hides the temporary tracks.
    /// </summary>
    public override void UnInitGame() {
        base.UnInitGame();
        this.currentBuildingInfo = null;
        this.trainStationDataInfo = null;
        this.sharedStorageDataInfo = null;
        this.tempBuilding = null;
        this.ClearTempBuilding();
        this.tempHeightOverlays.Clear();
        this.tempOwnershipTiles.Clear();
        this.tempEntranceOccupierLayers.Clear();
        this.tempBuildingOccupierLayers.Clear();
        this.fixedFloorTileLayer = null;
        this.isFilteringMinMaxCoord = false;
        this.filteredTargetLayer = null;
        this.filteredTargetLayers.Clear();
        this.filteredTargetRotation = FloorIntVector2.DEFAULT_ROTATION;
        this.customTargetLayers.Clear();
        this.toHighlightLandLayers.Clear();
        this.toHighlightWaterLayers.Clear();
        this.toHighlightFishLayers.Clear();
        this.previousIsFlippedDict.Clear();
        this.previousRotationDict.Clear();
        this.validityResult.Reset();
        this.validMountainNaturalResourceMine = null;
        this.checkedBuildingsHash.Clear();
        this.checkedLandRoutesHash.Clear();
        this.proximityBoostUnits.Clear();
        this.matchBuilding = null;
    }

    public override void Enter() {
        // Both listeners are removed by name in Exit, so each Enter must be paired with an Exit.
        GameEventAggregator.Listen<Building>(CoreManager.instance, "meBuildingCreated", Instance_onBuildingCreated);
        GameEventAggregator.Listen(CoreManager.instance, "meBuildingCreationStarted", Instance_onBuildingCreationStarted);

        // Only the first Enter before any ChangeModificationMode call computes the tooltip here.
        // Later entries keep the tooltip already built.
        if (this.modificationMode == ModificationMode.Unset) {
            this.UpdateModificationMode();
        }
        this.SetFilterHighlights(true);
        // Five separate groups are taken, and Exit releases all five. Every redraw and pause
        // writes into or clears them, so they must exist while the state is active.
        this.base1OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup();
        this.base2OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup();
        this.base3OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup();
        this.icon1OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup();
        this.icon2OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup();
    }

    public override void Exit() {
        base.Exit();
        GameEventAggregator.StopListening(CoreManager.instance, "meBuildingCreated");
        GameEventAggregator.StopListening(CoreManager.instance, "meBuildingCreationStarted");

        // Stores the preview's orientation before CancelBuilding discards the preview, so
        // re-entering build mode with the same type restores it.
        if (this.tempBuilding != null) {
            this.previousIsFlippedDict[this.tempBuilding.typeId] = this.tempBuilding.tempOccupierData.isFlipped;
            this.previousRotationDict[this.tempBuilding.typeId] = this.tempBuilding.tempOccupierData.rotation;
        }
        this.CancelBuilding();
        this.trainStationDataInfo = null;
        this.sharedStorageDataInfo = null;
        this.fixedFloorTileLayer = null;
        this.ClearFilterHighlights();
        this.ClearMountainMineOverlays();

        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(this.base1OverlayGroup);
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(this.base2OverlayGroup);
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(this.base3OverlayGroup);
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(this.icon1OverlayGroup);
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(this.icon2OverlayGroup);


        this.base1OverlayGroup = null;
        this.base2OverlayGroup = null;
        this.base3OverlayGroup = null;
        this.icon1OverlayGroup = null;
        this.icon2OverlayGroup = null;
        this.ClearGridOverlay();
        this.ClearTreeFade();
        this.proximityBoostDatas.Clear();

        // The preview is going away, so a mine still highlighted as a shaft mine target is told to
        // drop that state with 0.
        if (this.validMountainNaturalResourceMine != null) {
            this.validMountainNaturalResourceMine.AddEvent(EntityEvent.Type.NaturalResourceMineBuildingChanged, 0);
            this.validMountainNaturalResourceMine = null;
        }

        this.matchBuilding = null;
    }

    /// <summary>
    /// Returns whether the state may be cancelled. It returns false during the two tutorial
    /// construction-panel segments and while a filter location is set, so the player cannot leave a
    /// required placement.
    /// </summary>
    public override bool Cancel() {
        if (Game.instance.tutorialManager2 != null && Game.instance.tutorialManager2.GetCurrentSegment() != null) {
            if (Game.instance.tutorialManager2.GetCurrentSegment().dialogueId == TutorialDialogueID.T1_ExplainConstructionPanel || Game.instance.tutorialManager2.GetCurrentSegment().dialogueId == TutorialDialogueID.T1_ExplainResidenceConstructionPanel) {
                return false;
            } 
        }
        return this.filteredTargetLayer == null;
    }
    public override void OnLeftMouseDown() {
        // While the height hotkey is held, the building is placed at the anchored layer rather
        // than at the layer now under the cursor.
        this.DeployBuilding(this.fixedFloorTileLayer ?? this.currentFloorTileLayer);
    }
    public override void Update() {
        bool forceRefreshCurrentFloorTileLayer = false;
        // Pressing the hotkey anchors the preview and records the mouse start.
        // lastFixedHeightYChange = 999 lies outside the clamped -18 to 18 range, so the first
        // anchored UpdateBuilding never matches it and always redraws.
        if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionHeightAdjust])) {
            this.fixedFloorTileLayer = this.currentFloorTileLayer;
            this.startMouseY = Input.mousePosition.y;
            this.lastFixedHeightYChange = 999;
        } else if (Input.GetKeyUp(HotKeys.hotkeyDict[HotKeyID.ConstructionHeightAdjust])) {
            // Releasing drops the anchor and the height offset, and forces a redraw at the cursor
            // even when the cursor layer has not changed.
            this.fixedFloorTileLayer = null;
            this.fixedHeightYChange = 0;
            forceRefreshCurrentFloorTileLayer = true;
        }

        if (this.fixedFloorTileLayer != null) {
            // Every 10 pixels of vertical travel is one step. Odd steps are moved down to an even
            // value: +30 px gives 3, then 2, and -30 px gives -3, then -4. The result is then
            // clamped to -18 to 18.
            this.fixedHeightYChange = Mathf.RoundToInt((Input.mousePosition.y - this.startMouseY) / 10);
            if (this.fixedHeightYChange > 0 && this.fixedHeightYChange % 2 == 1) {
                this.fixedHeightYChange--;
            }
            if (this.fixedHeightYChange < 0 && Mathf.Abs(this.fixedHeightYChange) % 2 == 1) {
                this.fixedHeightYChange--;
            }
            if (this.fixedHeightYChange < -18) {
                this.fixedHeightYChange = -18;
            }
            if (this.fixedHeightYChange > 18) {
                this.fixedHeightYChange = 18;
            }
        }
        // Called every frame; UpdateBuilding itself returns early when nothing relevant has
        // changed.
        this.UpdateBuilding(forceRefreshCurrentFloorTileLayer);
        this.UpdateTreeFade();
    }
    public override void Hide() {
        // Hides the preview and its overlays but keeps the building type, so the next
        // UpdateBuilding resumes with a forced redraw.
        this.PauseBuilding();
    }
    /// <summary>
    /// Resets the terrain under the current preview adjustments to base and clears their stored
    /// heights, instead of restoring them, when any building starts being created.
    /// </summary>
    private void Instance_onBuildingCreationStarted() {
        this.ResetTempLayerAdjustments();
    }
    /// <summary>
    /// After a building is created, drops the preview's terrain adjustments and redraws at the
    /// cursor. Listed tutorial segments skip this, and so does any moment when another input state
    /// is current.
    /// </summary>
    private void Instance_onBuildingCreated(Building building) {
        if (Game.instance.tutorialManager2 != null && Game.instance.tutorialManager2.GetCurrentSegment() != null) {
            if (Game.instance.tutorialManager2.GetCurrentSegment().dialogueId == TutorialDialogueID.T1_ExplainEntityConstruction || Game.instance.tutorialManager2.GetCurrentSegment().dialogueId == TutorialDialogueID.T1_ConnectResidence || Game.instance.tutorialManager2.GetCurrentSegment().dialogueId == TutorialDialogueID.T1_ConnectFishingHut || Game.instance.tutorialManager2.GetCurrentSegment().dialogueId == TutorialDialogueID.T1_ConnectAndWaitForLumberjackConstruction || Game.instance.tutorialManager2.GetCurrentSegment().dialogueId == TutorialDialogueID.T1_WaitForSecondResidenceConstruction) {
                return;
            } 
        }
        if (InputManager.instance.currentInputState != this) {
            return;
        }
        this.ResetTempLayerAdjustments();
        this.UpdateBuilding(true);
    }
    public override void OnRotate() {
        // Rotation is allowed in All and OnlyRotate, flipping only in All. Each applies a forced
        // redraw so the new orientation is validated at once.
        if (this.modificationMode == ModificationMode.All || this.modificationMode == ModificationMode.OnlyRotate) {
            this.RotateBuilding();
            this.UpdateBuilding(true);
        }
    }
    public override void OnFlip() {
        if (this.modificationMode == ModificationMode.All) {
            this.FlipBuilding();
            this.UpdateBuilding(true);
        }
    }
    public override InputManager.TerrainHitMode GetTerrainHitMode() {
        return InputManager.TerrainHitMode.BOTH;
    }

    /// <summary>
    /// Switches the previewed type and age and rebuilds the preview. BuildingID.None is ignored,
    /// which leaves the current preview unchanged.
    /// </summary>
    public void ChangeBuilding(BuildingID buildingTypeId, Age newAge) {
        if (buildingTypeId == BuildingID.None) {
            return;
        }
        this._currentAge = this.displayAge = newAge;

        // Checks the previous type before it is overwritten, so track height overlays shown for a
        // train station are hidden when switching away.
        if (this.currentBuildingTypeId.IsTrainStation()) {
            GameUI.instance.HideAllTrackHeightOverlays();
        }

        this.currentBuildingTypeId = buildingTypeId;
        this.currentBuildingInfo = this.currentBuildingTypeId.ToInfo();

        // If any custom entrance direction is FloorIntVector2.INVALID, the placement coordinate is
        // used as it is instead of being shifted back by the rotation vector. The same flag
        // controls flag placement and footprint offsets later on.
        this.isFlagOffset = true;
        if (this.currentBuildingInfo.customEntranceDirections != null) {
            if (this.currentBuildingInfo.customEntranceDirections.Exists(vector2Direction => vector2Direction.coord == FloorIntVector2.INVALID)) {
                this.isFlagOffset = false;
            }
        }

        if (this.currentBuildingInfo.ageComponentsDict.Count == 1) {
            this.displayAge = Age._NONE;
        }

        // Buildings that require land ownership may only go on the player's land; all others may
        // also go on unowned land.
        this.territoryOwnershipRequirementType = this.currentBuildingInfo.zzz_doesRequireLandOwnership ? TerritoryOwnershipRequirementType.PlayerOwned : TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned;
        if (this.currentBuildingTypeId.IsTrainStation()) {
            GameUI.instance.ShowAllTrackHeightOverlays(Player.me);
        }

        // Any existing mine highlighters are removed, and they are drawn again only when the new
        // type is a shaft mine.
        this.ClearMountainMineOverlays();
        if (this.currentBuildingTypeId.IsShaftMine()) {
            this.DrawMountainMineOverlays();
        }

        this.RefreshBuilding();
    }

    /// <summary>
    /// Recomputes the ownership radius, rebuilds the preview entity and collects the player's
    /// proximity boost data, then forces a redraw.
    /// </summary>
    private void RefreshBuilding() {
        this.currentOwnershipRadius = 0;
        if (this.currentBuildingTypeId.DoesGiveTerritory()) {
            this.currentOwnershipRadius = this.currentBuildingInfo.GetAgeCompInfo<BuildingMilitaryDataInfo>(this._currentAge, EntityDataComponent.TypeID.Building_Military).ownershipRange;
        }
        this.CreateTempBuilding();

        this.proximityBoostDatas.Clear();
        // Pooled list; it must be handed back with ReusableData.Release after use, as is done once
        // the loop ends.
        var proximityBoostBuildings = ReusableData.GetBuildingList();
        Player.me.GetProximityBoostBuildings(proximityBoostBuildings);
        BuildingProximityBoostData currentProximityBoostData = null;
        foreach (Building building in proximityBoostBuildings) {
            BuildingProximityBoostData proximityBoostData = building.GetDataComponent<BuildingProximityBoostData>(EntityDataComponent.TypeID.Building_Proximity_Boost);
            if (proximityBoostData != null) {
                this.proximityBoostDatas.Add(proximityBoostData);
                foreach (FloorTileLayer layer in building.occupierData.additionalBaseLayers) {
                    if (proximityBoostData.targetCoordHash.Contains(layer.coord)) {
                        if (currentProximityBoostData == null || proximityBoostData.GetInfo().boost > currentProximityBoostData.GetInfo().boost) {
                            currentProximityBoostData = proximityBoostData;
                        }
                    }
                }
            }
        }
        ReusableData.Release(proximityBoostBuildings);
        this.UpdateBuilding(true);
    }

    /// <summary>
    /// Saves the preview's rotation and flip for its type, queues hiding of its render, then hides
    /// and forgets every temporary track. tempTracks is empty afterwards either way.
    /// </summary>
    private void ClearTempBuilding() {
        if (this.tempBuilding != null) {
            this.previousIsFlippedDict[this.tempBuilding.typeId] = this.tempBuilding.tempOccupierData.isFlipped;
            this.previousRotationDict[this.tempBuilding.typeId] = this.tempBuilding.tempOccupierData.rotation;
            GameRender.instance.QueueEntityRenderHide(this.tempBuilding);
            this.tempBuilding = null;
        }

        var index = this.tempTracks.Count;
        while (index-- > 0) {
            GameRender.instance.QueueEntityRenderHide(this.tempTracks[index]);
        }
        this.tempTracks.Clear();
    }

    /// <summary>
    /// Discards any previous preview and builds a new one for the current type and age, restoring
    /// remembered orientation. Its main base layer starts at the cursor layer.
    /// </summary>
    protected void CreateTempBuilding() {
        this.ClearTempBuilding();
        this.tempBuilding = Entity.GenerateObject<Building>((byte)this.currentBuildingTypeId);
        this.tempBuilding.OnTempCreation(this.currentAge);
        this.tempBuilding.tempOccupierData.mainBaseLayer = this.currentFloorTileLayer;
        this.tempBuilding.tempOccupierData.isFlipped = this.previousIsFlippedDict.ContainsKey(this.currentBuildingTypeId) ? this.previousIsFlippedDict[this.currentBuildingTypeId] : false;
        this.tempBuilding.tempOccupierData.rotation = this.previousRotationDict.ContainsKey(this.currentBuildingTypeId) ? this.previousRotationDict[this.currentBuildingTypeId] : FloorIntVector2.DEFAULT_ROTATION;
        this.tempBuilding.CreateRender();
        this.trainStationDataInfo = this.currentBuildingInfo.GetCompInfo<BuildingTrainStationDataInfo>(EntityDataComponent.TypeID.Building_Train_Station);
        if (this.trainStationDataInfo != null) {
            foreach (TrainStationPlatformGroupSpec platformGroupSpec in this.trainStationDataInfo.platformGroupSpecs) {
                foreach (FloorIntVector2 trackOffset in platformGroupSpec.offsets) {
                    Track temp = Entity.GenerateObject<Track>(0);
                    temp.OnTempCreation();
                    // Gives each temporary track its own uid counting down from int.MaxValue -
                    // 500, so the first three get int.MaxValue - 500, - 501 and - 502.
                    temp.uid = int.MaxValue - 500 - this.tempTracks.Count;
                    temp.CreateRender();
                    this.tempTracks.Add(temp);
                }
            }
        }
        // Read by SetErrorHighlights to mark the storage entrance tile; null for types without
        // shared storage.
        this.sharedStorageDataInfo = this.currentBuildingInfo.GetCompInfo<BuildingSharedStorageDataInfo>(EntityDataComponent.TypeID.Building_Shared_Storage);
    }
    /// <summary>
    /// Rotates the preview's rotation vector in place by dir and plays the rotate sound. The caller
    /// redraws.
    /// </summary>
    private void RotateBuilding(int dir = 1) {
        this.tempBuilding.tempOccupierData.rotation.Rotate(dir);
        MasterAudio.PlaySoundAndForget(AudioManager.instance.buildRotateSFX);
    }

    private void FlipBuilding() {
        this.tempBuilding.tempOccupierData.isFlipped = !this.tempBuilding.tempOccupierData.isFlipped;
        MasterAudio.PlaySoundAndForget(AudioManager.instance.buildFlipSFX);
    }
    private List<FloorTileLayerDirections> matchTrackLayerDirections = new List<FloorTileLayerDirections>();
    /// <summary>
    /// For train stations, lists for each platform offset the land layer beside the platform and
    /// the two track directions accepted there. IsValidBuildingPosition and DeployBuilding receive
    /// this list. Types without station data return before the list is touched.
    /// </summary>
    private void UpdateTrackMatchList(FloorTileLayer floorTileLayer) {
        if (this.trainStationDataInfo == null) {
            return;
        }
        this.matchTrackLayerDirections.Clear();
        if (floorTileLayer == null) {
            return;
        }
        foreach (TrainStationPlatformGroupSpec platformGroupSpec in this.trainStationDataInfo.platformGroupSpecs) {
            foreach (FloorIntVector2 platformOffset in platformGroupSpec.offsets) {
                // The offset is flipped first, then rotated, then moved one platform direction
                // outward, and measured from the placement coordinate minus the rotation vector.
                // This matches where UpdateTempTracks puts the tracks.
                FloorIntVector2 targetOffset = platformOffset;
                if (this.tempBuilding.tempOccupierData.isFlipped) {
                    targetOffset.Flip();
                }
                FloorIntVector2 adjustedOffset = FloorIntVector2.Rotate(targetOffset, this.tempBuilding.tempOccupierData.rotation);
                FloorIntVector2 adjustedPlatformDir = FloorIntVector2.Rotate(platformGroupSpec.platformDir, this.tempBuilding.tempOccupierData.rotation);
                FloorIntVector2 targetCoord = floorTileLayer.coord - this.tempBuilding.tempOccupierData.rotation + adjustedOffset + adjustedPlatformDir;
                FloorTileLayer targetLayer = Game.instance.floorData.GetLandLayer(targetCoord);
                // GetLandLayer may return null here, and the entry is added with a null layer. Its
                // directions are the platform direction rotated one and three steps past the
                // building's rotation.
                this.matchTrackLayerDirections.Add(new FloorTileLayerDirections() { layer = targetLayer, dirHash = new HashSet<FloorIntVector2>() { FloorIntVector2.Rotate(platformGroupSpec.platformDir, this.tempBuilding.tempOccupierData.rotation.ToRotationInt() + 1), FloorIntVector2.Rotate(platformGroupSpec.platformDir, this.tempBuilding.tempOccupierData.rotation.ToRotationInt() + 3) } });
            }
        }
    }

    private Building matchBuilding;
    /// <summary>
    /// Finds an existing building of the same type under the match-building offsets. If those
    /// offsets touch two different such buildings, the result is null. One building found under
    /// some offsets, with the others empty, still counts as the match.
    /// </summary>
    private void UpdateMatchBuilding(FloorTileLayer floorTileLayer) {
        this.matchBuilding = null;
        if (floorTileLayer == null) {
            return;
        }
        foreach (BuildingBaseOffset baseOffset in this.currentBuildingInfo.baseOffsets) {
            if (baseOffset.isMatchBuilding) {
                FloorIntVector2 targetOffset = baseOffset.coord;
                if (this.tempBuilding.tempOccupierData.isFlipped) {
                    targetOffset.Flip();
                }
                FloorIntVector2 adjustedOffset = FloorIntVector2.Rotate(targetOffset, this.tempBuilding.tempOccupierData.rotation);
                FloorTileLayer targetLayer = Game.instance.floorData.GetLandLayer(floorTileLayer.coord - this.tempBuilding.tempOccupierData.rotation + adjustedOffset);
                Building building;
                if (targetLayer != null && targetLayer.HasOccupier(out building) && building.typeId == this.currentBuildingTypeId) {
                    if (this.matchBuilding == null) {
                        this.matchBuilding = building;
                    } else {
                        if (this.matchBuilding != building) {
                            this.matchBuilding = null;
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves each temporary track to its platform position and shows it only when the last pass was
    /// valid, the layer exists and holds no track. Each shown track also gets a pooled height
    /// overlay.
    /// </summary>
    private void UpdateTempTracks(bool isForce) {
        if (this.trainStationDataInfo == null) {
            return;
        }
        // Height overlays are released before the main-base check, so an invalid or cursorless
        // pass leaves none behind.
        this.ClearTempHeightOverlays();
        if (this.tempBuilding.tempOccupierData.mainBaseLayer == null) {
            return;
        }
        var trackIndex = 0;
        foreach (TrainStationPlatformGroupSpec platformGroupSpec in this.trainStationDataInfo.platformGroupSpecs) {
            foreach (var platformOffset in platformGroupSpec.offsets) {
                // The index advances in the same nested order CreateTempBuilding used to create
                // the tracks, so each offset keeps its own track entity.
                var temp = this.tempTracks[trackIndex++];
                var targetOffset = platformOffset;
                if (this.tempBuilding.tempOccupierData.isFlipped) {
                    targetOffset.Flip();
                }
                FloorIntVector2 adjustedOffset = FloorIntVector2.Rotate(targetOffset, this.tempBuilding.tempOccupierData.rotation);
                FloorIntVector2 adjustedPlatformDir = FloorIntVector2.Rotate(platformGroupSpec.platformDir, this.tempBuilding.tempOccupierData.rotation);
                // The coordinate starts from mainBaseLayer, which UpdateBuilding has already moved
                // back by the rotation when isFlagOffset is set. For that reason no rotation is
                // subtracted here, unlike in UpdateTrackMatchList.
                FloorIntVector2 targetCoord = this.tempBuilding.tempOccupierData.mainBaseLayer.coord + adjustedOffset + adjustedPlatformDir;
                FloorTileLayer targetLayer = Game.instance.floorData.GetLandLayer(targetCoord);
                temp.AddEvent(EntityEvent.Type.EntityToggleVisibility, targetLayer != null && this.lastIsValid && !targetLayer.HasOccupier(EntityInfo.Type.TRACK) ? 1 : 0);
                if (targetLayer != null && this.lastIsValid) {
                    temp.proposedHeight = targetLayer.renderUpperHeightData[0];
                    temp.tempOccupierData.mainBaseLayer = targetLayer;
                    temp.tempOccupierData.rotation = FloorIntVector2.Rotate(platformGroupSpec.platformDir, this.tempBuilding.tempOccupierData.rotation.ToRotationInt() + 1);
                    temp.AddEvent(EntityEvent.Type.TempPositionUpdated);
                    InWorldTrackHeightOverlayUI heightOverlay = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldTrackHeightOverlayUI>();
                    heightOverlay.Init(targetLayer);
                    heightOverlay.Activate(GameUI.instance.inWorldOverlayHolder);
                    this.tempHeightOverlays.Add(heightOverlay);
                }
            }
        }
    }

    /// <summary>
    /// Validity of the most recent UpdateBuilding pass. UpdateTempTracks reads it to decide whether
    /// track previews are shown and moved.
    /// </summary>
    private bool lastIsValid;
    /// <summary>
    /// Rebuilds the whole preview for the current or anchored layer. It undoes the last pass,
    /// validates through one of three paths (exact filter, normal, then tutorial checks), moves the
    /// preview and draws type-specific highlights. isForce redraws even when the cursor layer is
    /// unchanged.
    /// </summary>
    protected void UpdateBuilding(bool isForce = false) {
        if (this.currentBuildingTypeId == BuildingID.None) {
            return;
        }
        // Coming back from a pause always forces a full redraw, since PauseBuilding cleared
        // everything.
        if (this.ResumeBuilding()) {
            isForce = true;
        }
        // Without cursor movement, a force or an anchor, nothing has changed since the last pass.
        if (!this.hasFloorTileLayerChanged && !isForce && this.fixedFloorTileLayer == null) {
            return;
        }
        // While anchored, only a change in the height step causes a redraw. lastFixedHeightYChange
        // is stored at the end of each full pass.
        if (this.fixedFloorTileLayer != null && this.lastFixedHeightYChange == this.fixedHeightYChange) {
            return;
        }
        var floorTileLayer = this.fixedFloorTileLayer ?? this.currentFloorTileLayer;
        // Previous terrain adjustments, occupiers, height overlays and boost indicators are undone
        // first, so validation and drawing start from the unmodified world.
        this.ClearTempLayerAdjustments();
        this.ClearTempOccupier();
        this.ClearTempHeightOverlays();
        this.ClearProximityBoostUnits();
        var isValid = true;
        // With no layer under the cursor, the tooltip and preview are hidden, and UpdateTempTracks
        // hides the tracks because lastIsValid is false.
        if (floorTileLayer == null) {
            Tooltip2UI.instance.Deactivate();
            isValid = false;
        }
        lastIsValid = isValid;
        tempBuilding.AddEvent(EntityEvent.Type.EntityToggleVisibility, isValid ? 1 : 0);
        if (!isValid) {
            this.UpdateTempTracks(isForce);
            return;
        }
        // Both match inputs must be computed before any IsValidBuildingPosition call below, which
        // receives them.
        this.UpdateTrackMatchList(floorTileLayer);
        this.UpdateMatchBuilding(floorTileLayer);
        var isGoodBuild = false;
        // Filter path: the filter footprint is rebuilt from base offsets (flipped if the filter is
        // flipped, y raised by 1, then rotated by the filter rotation), so a base offset of (2,0)
        // starts as (2,1) before rotation.
        if (this.filteredTargetLayer != null) {
            this.filteredTargetLayers.Clear();
            for (var i = 0; i < this.currentBuildingInfo.baseOffsets.Count; i++) {
                var baseOffset = this.currentBuildingInfo.baseOffsets[i].coord;
                if (this.isFilterTargetFlipped) {
                    baseOffset.Flip();
                }
                baseOffset.y += 1;
                baseOffset = FloorIntVector2.Rotate(baseOffset, this.filteredTargetRotation);
                this.filteredTargetLayers.Add(Game.instance.floorData.GetLandLayer(this.filteredTargetLayer.coord + baseOffset));
            }
            if (!Requirement.CheckRequirements(Player.me, this.currentBuildingInfo.GetAgeCompInfo<BuildingConstructionDataInfo>(this._currentAge, EntityDataComponent.TypeID.Building_Construction).requirements, ref ReusableData.tempValidityResult)) {
                // With dev tools on and Left Shift held, unmet age requirements are ignored and
                // checking continues.
                if (!ResourceSingleton<DevTools>.Instance.isOn || !Input.GetKey(KeyCode.LeftShift)) {
                    isGoodBuild = false;
                    GameUI.instance.lastErrorMessage = string.Format(I2.Loc.LocalizationManager.GetTranslation("BuildMode_InvalidAge"), this.currentBuildingInfo.GetName());
                    goto skip;
                }
            }
            // Only the exact filter layer and rotation pass. Flip must also match, except for
            // Sheep_Farm, which accepts either flip.
            if (floorTileLayer == this.filteredTargetLayer && this.tempBuilding.tempOccupierData.rotation == this.filteredTargetRotation && (this.tempBuilding.tempOccupierData.isFlipped == this.isFilterTargetFlipped || this.tempBuilding.typeId == BuildingID.Sheep_Farm)) {
                if (Game.instance.IsValidBuildingPosition(Player.me, floorTileLayer, this.currentBuildingTypeId, this._currentAge, this.tempBuilding.tempOccupierData.rotation, this.tempBuilding.tempOccupierData.isFlipped, this.fixedHeightYChange, this.territoryOwnershipRequirementType, false, ref validityResult, null, null, false, this.matchTrackLayerDirections, this.matchBuilding)) {
                    isGoodBuild = true;
                    goto skip;
                } else {
                    GameUI.instance.lastErrorMessage = validityResult.GetDescription();
                    goto skip;
                }
            }
            // Reached only when the placement is not the filter target, so isGoodBuild stays false
            // with the filter message.
            GameUI.instance.lastErrorMessage = I2.Loc.LocalizationManager.GetTranslation("BuildMode_FilterInvalid");
        } else {
            // Normal path: the construction requirements for this age are checked first, then the
            // position itself.
            if (!Requirement.CheckRequirements(Player.me, this.currentBuildingInfo.GetAgeCompInfo<BuildingConstructionDataInfo>(this._currentAge, EntityDataComponent.TypeID.Building_Construction).requirements, ref ReusableData.tempValidityResult)) {
                if (!ResourceSingleton<DevTools>.Instance.isOn || !Input.GetKey(KeyCode.LeftShift)) {
                    isGoodBuild = false;
                    GameUI.instance.lastErrorMessage = I2.Loc.LocalizationManager.GetTranslation("BuildMode_TechnologyUnresearched");
                    goto skip;
                }
            }
            if (Game.instance.IsValidBuildingPosition(Player.me, floorTileLayer, this.currentBuildingTypeId, this._currentAge, this.tempBuilding.tempOccupierData.rotation, this.tempBuilding.tempOccupierData.isFlipped, this.fixedHeightYChange, this.territoryOwnershipRequirementType, false, ref validityResult, null, null, false, this.matchTrackLayerDirections, this.matchBuilding)) {
                // The box check uses the cursor coordinate, or for attacking military buildings
                // their first target location, found by subtracting the rotation vector and adding
                // the rotated location. Bounds are inclusive on both ends.
                if (this.isFilteringMinMaxCoord) {
                    var targetCoord = this.currentFloorTileLayer.coord;
                    if (this.currentBuildingTypeId.IsAttackingMilitaryBuilding()) {
                        var targetLocation = this.currentBuildingInfo.GetAgeCompInfo<BuildingMilitaryDataInfo>(this.currentAge, EntityDataComponent.TypeID.Building_Military).targetLocations[0].coord;
                        targetCoord = this.currentFloorTileLayer.coord - this.tempBuilding.tempOccupierData.rotation + FloorIntVector2.Rotate(targetLocation, this.tempBuilding.tempOccupierData.rotation.ToRotationInt());
                    }
                    if (targetCoord.x > this.filteredMaxCoord.x || targetCoord.x < this.filteredMinCoord.x || targetCoord.y > this.filteredMaxCoord.y || targetCoord.y < this.filteredMinCoord.y) {
                        isGoodBuild = false;
                        GameUI.instance.lastErrorMessage = I2.Loc.LocalizationManager.GetTranslation("BuildMode_FilterInvalid");
                    } else {
                        isGoodBuild = true;
                    }
                } else {
                    isGoodBuild = true;
                }
            } else {
                GameUI.instance.lastErrorMessage = validityResult.GetDescription();
            }
        }

        // Tutorial lookout checks run only on a placement that already passed. It must lie more
        // than 9 from the headquarters' main base and more than 5 east of it: with headquarters at
        // (20,20), (31,20) passes and (24,30) fails the east test.
        skip:
        if (isGoodBuild && this.isTutorialLookoutDistanceCheck) {
            isGoodBuild = false;
            if (FloorIntVector2.Distance(Player.me.headquarters.occupierData.mainBaseLayer.coord, floorTileLayer.coord) > 9) {
                if (floorTileLayer.coord.x > Player.me.headquarters.occupierData.mainBaseLayer.coord.x + 5) {
                    isGoodBuild = true;
                    goto skip2;
                } else {
                    GameUI.instance.lastErrorMessage = "Place on the eastern border";
                }
            } else {
                GameUI.instance.lastErrorMessage = "Place closer to the border";
            }
        } else if(isGoodBuild && this.isTutorialLookout2DistanceCheck) {
            isGoodBuild = false;
            if (FloorIntVector2.Distance(Player.me.headquarters.occupierData.mainBaseLayer.coord, floorTileLayer.coord) > 9) {
                if (floorTileLayer.coord.x > Player.me.headquarters.occupierData.mainBaseLayer.coord.x + 5) {
                    isGoodBuild = true;
                    goto skip2;
                } else {
                    GameUI.instance.lastErrorMessage = "Place on the eastern border";
                }
            } else {
                GameUI.instance.lastErrorMessage = "Place closer to the border";
            }
        }

        // lastIsValid is overwritten with the final verdict, so UpdateTempTracks sees the result
        // after filter and tutorial checks.
        skip2:
        this.lastIsValid = isGoodBuild;
        // Invalid: the tooltip shows the error and the modification hint, and the preview is
        // marked invalid and hidden. Its main base still moves to the flag layer when one exists,
        // so the grid overlay follows the cursor.
        if (!isGoodBuild) {
            Tooltip2UI.instance.Activate(this.currentBuildingInfo, this.displayAge, Tooltip2UI.State.INVALID_BUILD, string.Format("{0}\n{1}", GameUI.instance.lastErrorMessage, this.modificationTooltip));
            tempBuilding.AddEvent(EntityEvent.Type.EntityToggleValid, 0);
            tempBuilding.AddEvent(EntityEvent.Type.EntityToggleVisibility, 0);
            this.isCurrentBuildingPositionValid = false;
            FloorIntVector2 offset = floorTileLayer.coord;
            if (this.isFlagOffset) {
                offset -= this.tempBuilding.tempOccupierData.rotation;
            }
            var flagFloorLayer = Game.instance.floorData.GetLandLayer(offset);
            if (flagFloorLayer != null) {
                this.tempBuilding.tempOccupierData.mainBaseLayer = flagFloorLayer;
            }
            // A mine highlighted by an earlier valid pass is released unless it now has a mountain
            // mine on it.
            if (this.validMountainNaturalResourceMine != null && !this.validMountainNaturalResourceMine.HasMountainMine()) {
                this.validMountainNaturalResourceMine.AddEvent(EntityEvent.Type.NaturalResourceMineBuildingChanged, 0);
            }
        } else {
            // Valid: train stations add a hint for the height-adjust hotkey, and the validator's
            // terrain adjustments are applied at once so the preview sits on the adjusted ground.
            Tooltip2UI.instance.Activate(this.currentBuildingInfo, this.displayAge, Tooltip2UI.State.BUILD, this.modificationTooltip + (this.currentBuildingTypeId.IsTrainStation() ? "\n" + string.Format(I2.Loc.LocalizationManager.GetTranslation("BuildState_ChangeHeight"), ("<hotkey>" + Lexicon.GetName(HotKeys.hotkeyDict[HotKeyID.ConstructionHeightAdjust]) + "</hotkey>").ParseGameText()) : ""));
            tempBuilding.AddEvent(EntityEvent.Type.EntityToggleValid, 1);
            this.DoTempLayerAdjustments();

            FloorIntVector2 offset = floorTileLayer.coord;
            if (this.isFlagOffset) {
                offset -= this.tempBuilding.tempOccupierData.rotation;
            }
            var flagFloorLayer = Game.instance.floorData.GetLandLayer(offset);
            this.isCurrentBuildingPositionValid = true;
            // Unlike the invalid branch, this stores the flag layer even when it is null.
            this.tempBuilding.tempOccupierData.mainBaseLayer = flagFloorLayer;
            this.SetTempOccupier(floorTileLayer, this.currentBuildingInfo.customEntranceDirections, this.currentBuildingInfo.baseOffsets);
            this.SetTempTrackHeightOverlays(floorTileLayer, this.currentBuildingInfo.baseOffsets);
            if (this.currentBuildingTypeId.IsShaftMine()) {
                // The entrance offset comes from the Shaft_Mine level 1 data for every shaft mine
                // type. Here it is rotated before it is flipped, then added to the placement
                // coordinate.
                var targetOffset = BuildingID.Shaft_Mine.ToInfo().GetAgeCompInfo<BuildingProductionMountainMineDataInfo>(Age.LEVEL_1).entranceTileOffset;
                targetOffset = FloorIntVector2.Rotate(targetOffset, this.tempBuilding.tempOccupierData.rotation);
                if (this.tempBuilding.tempOccupierData.isFlipped) {
                    targetOffset = FloorIntVector2.Flip(targetOffset);
                }
                targetOffset = targetOffset + floorTileLayer.coord;
                this.validMountainNaturalResourceMine = null;
                // Reset first because the null-conditional call leaves the field untouched when no
                // land layer exists at the entrance tile.
                Game.instance.floorData.GetLandLayer(targetOffset)?.HasOccupier<MountainNaturalResourceMine>(out this.validMountainNaturalResourceMine);
                if (this.validMountainNaturalResourceMine != null) {
                    this.validMountainNaturalResourceMine.AddEvent(EntityEvent.Type.NaturalResourceMineBuildingChanged, 1);
                }
            }
        }
        // Sent on both branches so the preview's render picks up the new main base layer and
        // orientation.
        tempBuilding.AddEvent(EntityEvent.Type.TempPositionUpdated);
        this.ClearHighlightOverlays();
        // Error highlights and the filter footprint are drawn only when the placement failed.
        if (!this.isCurrentBuildingPositionValid) {
            this.SetErrorHighlights(floorTileLayer);
            this.SetFilterHighlights(false);
        }
        // Fishing hut: every available fish is highlighted. Two lists with the same layers are
        // kept, one for the base overlay and one for the icon.
        if (this.currentBuildingTypeId == BuildingID.Fishing_Hut) {
            this.customTargetLayers.Clear();
            this.customTargetLayers2.Clear();
            foreach (var fish in Player.me.availableFish) {
                this.customTargetLayers.Add(fish.occupierData.mainBaseLayer);
                this.customTargetLayers2.Add(fish.occupierData.mainBaseLayer);
            }
            if (!isGoodBuild) {
                this.base1OverlayGroup.Add(this.customTargetLayers2, TerrainOverlayTypeId.BuildFishTarget);
                this.icon1OverlayGroup.Add(this.customTargetLayers, TerrainOverlayTypeId.BuildFishIconTarget);
            } else {
                // The fishing tile is the flipped, rotated fishing offset plus the reversed
                // rotation vector from the cursor, taken as the top water layer there. The fish on
                // that layer gets the Match overlays and the others get Target.
                var targetOffset = this.currentBuildingInfo.GetAgeCompInfo<BuildingProductionFishingHutDataInfo>(this.currentAge).fishingTileOffset;
                if (this.tempBuilding.tempOccupierData.isFlipped) {
                    targetOffset.Flip();
                }
                targetOffset = FloorIntVector2.Rotate(targetOffset, this.tempBuilding.tempOccupierData.rotation) + FloorIntVector2.Reverse(this.tempBuilding.tempOccupierData.rotation);
                var selectedFloorTileLayer = Game.instance.floorData.GetTopWaterLayer(this.currentFloorTileLayer.coord + targetOffset);
                if (selectedFloorTileLayer != null) {
                    for (var i = this.customTargetLayers.Count; i-- > 0;) {
                        var floorTileLayer2 = this.customTargetLayers[i];
                        var isSelected = floorTileLayer2 == selectedFloorTileLayer;
                        this.base1OverlayGroup.Add(floorTileLayer2, isSelected ? TerrainOverlayTypeId.BuildFishMatch : TerrainOverlayTypeId.BuildFishTarget);
                        this.base1OverlayGroup.Add(floorTileLayer2, isSelected ? TerrainOverlayTypeId.BuildFishIconMatch : TerrainOverlayTypeId.BuildFishIconTarget);
                    }
                } else {
                    this.base1OverlayGroup.Add(this.customTargetLayers2, TerrainOverlayTypeId.BuildFishTarget);
                    this.base1OverlayGroup.Add(this.customTargetLayers, TerrainOverlayTypeId.BuildFishIconTarget);
                }
            }
        } else if (this.currentBuildingTypeId.IsShaftMine()) {
            // Shaft mine: the mineable tiles of every mine with shaftMineUId -1 are collected and
            // shown only while the placement is invalid, guiding the player to valid spots.
            this.customTargetLayers.Clear();
            foreach (var tuple in Player.me.availableMountainNaturalResourceMinesDict) {
                for (var i = tuple.Value.Count; i-- > 0;) {
                    var mine = tuple.Value[i];
                    if (mine.shaftMineUId == -1) {
                        for (var j = mine.mineableLayerCoords.Count; j-- > 0;) {
                            this.customTargetLayers.Add(Game.instance.floorData.GetLandLayer(mine.mineableLayerCoords[j]));
                        }
                    }
                }
            }
            if (!isGoodBuild) {
                this.base1OverlayGroup.Add(this.customTargetLayers, TerrainOverlayTypeId.BuildingMountainMineTarget);
                this.icon1OverlayGroup.Add(this.customTargetLayers, TerrainOverlayTypeId.BuildingMountainMineIconTarget);
            }
        } else if (this.currentBuildingTypeId.DoesGiveTerritory()) {
            // Attacking military buildings mark candidate core coordinates within CheapIntDistance
            // 15 of the core. They come from the player's available military coordinates when any
            // exist, and otherwise from a scan of nearby tiles.
            if (this.currentBuildingTypeId.IsAttackingMilitaryBuilding()) {
                var info = this.currentBuildingInfo.GetAgeCompInfo<BuildingMilitaryDataInfo>(this.currentAge, EntityDataComponent.TypeID.Building_Military);
                this.customTargetLayers.Clear();
                var coreCoordOffset = info.targetLocations[0].coord;
                var coreCoord = this.currentFloorTileLayer.coord + this.tempBuilding.tempOccupierData.rotation + FloorIntVector2.Rotate(coreCoordOffset, this.tempBuilding.tempOccupierData.rotation);

                var tileUseOwnershipHash = Player.me.ccOwnedTileCoordsHash;

                if (Player.me.availableMilitaryCoordHash.Count > 0) {
                    foreach (FloorIntVector2 militaryCoord in Player.me.availableMilitaryCoordHash) {
                        if (FloorIntVector2.CheapIntDistance(militaryCoord, coreCoord) <= 15) {
                            var floorTileLayer2 = Game.instance.floorData.GetLandLayer(militaryCoord);
                            // A candidate must have a land layer that is not fully underwater, is
                            // unoccupied and has no land routes, and it must lie inside the filter
                            // box when one is active.
                            if (floorTileLayer2 != null && !floorTileLayer2.IsFullyBelowWater() && floorTileLayer2.IsUnoccupied() && !floorTileLayer2.HasAnyLandRoutes()) {
                                var isGood = true;
                                if (this.isFilteringMinMaxCoord) {
                                    if (militaryCoord.x < this.filteredMinCoord.x || militaryCoord.x > this.filteredMaxCoord.x || militaryCoord.y < this.filteredMinCoord.y || militaryCoord.y > this.filteredMaxCoord.y) {
                                        isGood = false;
                                    }
                                }
                                if (isGood) {
                                    this.customTargetLayers.Add(Game.instance.floorData.GetLandLayer(militaryCoord));
                                }
                            }
                        }
                    }
                } else {
                    var limit = 15;
                    // The scan covers a 30 by 30 square from core - 15 up to core + 14 on each
                    // axis. It then keeps coordinates within distance 15 that are not banned and
                    // that meet the ownership rule.
                    for (var coordX = coreCoord.x - limit; coordX < coreCoord.x + limit; coordX++) {
                        for (var coordY = coreCoord.y - limit; coordY < coreCoord.y + limit; coordY++) {
                            var newCoord = new FloorIntVector2(coordX, coordY);
                            if (FloorIntVector2.CheapIntDistance(newCoord, coreCoord) <= 15) {
                                if (Player.me.bannedMilitaryCoordBuildingUIdDict.ContainsKey(newCoord)) {
                                    continue;
                                }

                                if (this.territoryOwnershipRequirementType == TerritoryOwnershipRequirementType.PlayerOwned) {
                                    if (!tileUseOwnershipHash.Contains(newCoord)) {
                                        continue;
                                    }
                                } else if (this.territoryOwnershipRequirementType == TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned) {
                                    var floorTile = Game.instance.floorData.GetFloorTile(newCoord);
                                    // Under PlayerOwnerOrUnowned only tiles with no owner, or
                                    // owned by Player.noone, are kept. Tiles owned by the player
                                    // are also skipped on this path.
                                    if (floorTile == null || (floorTile.owner != null && floorTile.owner != Player.noone)) {
                                        continue;
                                    }
                                }
                                var floorTileLayer2 = Game.instance.floorData.GetLandLayer(newCoord);
                                if (floorTileLayer2 != null && !floorTileLayer2.IsFullyBelowWater() && floorTileLayer2.IsUnoccupied() && !floorTileLayer2.HasAnyLandRoutes()) {
                                    var isGood = true;
                                    if (this.isFilteringMinMaxCoord) {
                                        if (newCoord.x < this.filteredMinCoord.x || newCoord.x > this.filteredMaxCoord.x || newCoord.y < this.filteredMinCoord.y || newCoord.y > this.filteredMaxCoord.y) {
                                            isGood = false;
                                        }
                                    }
                                    if (isGood) {
                                        this.customTargetLayers.Add(Game.instance.floorData.GetLandLayer(newCoord));
                                    }
                                }
                            }
                        }
                    }
                }
                this.icon1OverlayGroup.Add(this.customTargetLayers, TerrainOverlayTypeId.AvailableMilitaryCoordIcon);
            }

            // On a valid placement, footprint tiles whose requirements include a special tile get
            // the core-coordinate match icon on each of their layers.
            if (this.isCurrentBuildingPositionValid) {
                var limit = this.currentBuildingInfo.baseOffsets.Count;
                for (var index = 0; index < limit; index++) {
                    var baseOffset = this.currentBuildingInfo.baseOffsets[index];
                    if (baseOffset.showFootprintHighlight) {
                        FloorIntVector2 targetOffset = baseOffset.coord;
                        if (this.tempBuilding.tempOccupierData.isFlipped) {
                            targetOffset.Flip();
                        }
                        targetOffset.Rotate(this.tempBuilding.tempOccupierData.rotation.ToRotationInt());
                        targetOffset -= this.tempBuilding.tempOccupierData.rotation;
                        var floorTileLayer2 = Game.instance.floorData.GetFloorTile(floorTileLayer.coord + targetOffset);
                        if (floorTileLayer2 != null) {
                            var layerCount = floorTileLayer2.layers.Count;
                            while (layerCount-- > 0) {
                                var floorTileLayer3 = floorTileLayer2.layers[layerCount];
                                if (floorTileLayer3 != null) {
                                    if (baseOffset.requirements.Count > 0) {
                                        if (baseOffset.requirements.Exists(_req => _req.type == Requirement.Type.Special_Tile)) {
                                            this.icon1OverlayGroup.Add(floorTileLayer3, TerrainOverlayTypeId.BuildMilitaryCoreCoordIconMatch);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Territory gain is previewed around the first target location. Power 1 - dist /
                // range is positive exactly when the distance is below the range, so a range of 5
                // marks unowned tiles at distances 0 up to under 5. Nothing is marked when
                // ownershipPower is 0 or less.
                var info = this.currentBuildingInfo.GetAgeCompInfo<BuildingMilitaryDataInfo>(this._currentAge, EntityDataComponent.TypeID.Building_Military);
                var ownershipRange = Mathf.RoundToInt(info.ownershipRange);
                var ownershipPower = info.ownershipPower;
                var coreCoordOffset = info.targetLocations[0].coord;
                var coreCoord = this.currentFloorTileLayer.coord - this.tempBuilding.tempOccupierData.rotation + FloorIntVector2.Rotate(coreCoordOffset, this.tempBuilding.tempOccupierData.rotation);
                var coreFloorTileLayer = Game.instance.floorData.GetLandLayer(coreCoord);

                var sampleCount = 0;
                if (ownershipPower > 0) {
                    for (var coordX = -ownershipRange; coordX <= ownershipRange; coordX++) {
                        for (var coordY = -ownershipRange; coordY <= ownershipRange; coordY++) {
                            var newCoord = coreFloorTileLayer.coord + new FloorIntVector2(coordX, coordY);
                            var floorTile = Game.instance.floorData.GetFloorTile(newCoord);
                            if (floorTile != null) {
                                var dist = FloorIntVector2.Distance(coreFloorTileLayer.coord, newCoord);
                                var power = 1 - (dist / ownershipRange);
                                if (power > 0 && floorTile.owner == null) {
                                    foreach (var layer in floorTile.layers) {
                                        this.base2OverlayGroup.Add(layer, TerrainOverlayTypeId.TerritoryGain);
                                    }
                                }
                            }
                            sampleCount++;
                        }
                    }
                }
            }
        } else if (this.currentBuildingInfo.GetAgeCompInfo<BuildingProximityBoostDataInfo>(this.currentAge) != null) {
            // Proximity boost buildings on a valid placement highlight a disc around each flipped,
            // rotated range offset from the main base. Only coordinates strictly closer than the
            // range count, so a range of 1 yields just the centre tile.
            if (this.isCurrentBuildingPositionValid) {
                var info = this.currentBuildingInfo.GetAgeCompInfo<BuildingProximityBoostDataInfo>(this.currentAge);
                var limit = info.range;
                this.checkedLandRoutesHash.Clear();
                this.checkedBuildingsHash.Clear();
                this.targetCoordHash.Clear();

                foreach (var rangeOffset in info.rangeOffsets) {
                    var targetOffset = rangeOffset;
                    if (this.tempBuilding.tempOccupierData.isFlipped) {
                        targetOffset.Flip();
                    }
                    targetOffset = FloorIntVector2.Rotate(targetOffset, this.tempBuilding.tempOccupierData.rotation);
                    var offsetCoord = this.tempBuilding.tempOccupierData.mainBaseLayer.coord + targetOffset;
                    for (var newX = -limit; newX <= limit; newX++) {
                        for (var newY = -limit; newY <= limit; newY++) {
                            var newCoord = new FloorIntVector2(offsetCoord.x + newX, offsetCoord.y + newY);
                            if (FloorIntVector2.Distance(offsetCoord, newCoord) < limit) {
                                this.targetCoordHash.Add(newCoord);
                            }
                        }
                    }
                }

                foreach (var c in this.targetCoordHash) {
                    var checkTile = Game.instance.floorData.GetFloorTile(c);
                    if (checkTile != null) {
                        foreach (var tempLayer in checkTile.layers) {
                            this.base2OverlayGroup.Add(tempLayer, TerrainOverlayTypeId.ProximityBoost);
                        }
                        var targetLayer = checkTile.GetLandLayer();
                        {
                            Building targetBuilding;
                            if (targetLayer.HasOccupier(out targetBuilding) && !this.checkedBuildingsHash.Contains(targetBuilding)) {
                                // Only the player's own buildings that are finished and not
                                // destroyed are marked. Their worker, utility and construction
                                // units get the boost indicator and are recorded for later
                                // clearing.
                                if (targetBuilding.ownerData.owner == Player.me && targetBuilding.ownerData.owner != Player.noone && !targetBuilding.IsUnderConstruction() && targetBuilding.state != Building.State.DESTRUCTION_COMPLETE) {
                                    this.base1OverlayGroup.Add(targetBuilding.occupierData.additionalBaseLayers, TerrainOverlayTypeId.ProximityBoostTargetEntity);
                                    foreach (var unit in targetBuilding.workerUnits) {
                                        unit.AddEvent(EntityEvent.Type.UnitBoostIndicatorUpdated, 1);
                                        this.proximityBoostUnits.Add(unit);
                                    }
                                    foreach (var unit in targetBuilding.utilityUnits) {
                                        unit.AddEvent(EntityEvent.Type.UnitBoostIndicatorUpdated, 1);
                                        this.proximityBoostUnits.Add(unit);
                                    }
                                    foreach (var unit in targetBuilding.constructionUnits) {
                                        unit.AddEvent(EntityEvent.Type.UnitBoostIndicatorUpdated, 1);
                                        this.proximityBoostUnits.Add(unit);
                                    }
                                }
                                this.checkedBuildingsHash.Add(targetBuilding);
                            }
                            foreach (var landRoute in targetLayer.roads) {
                                // HashSet.Add returns false for a route seen before, so each
                                // route's unit is marked once even when its layers fall in several
                                // tiles.
                                if (this.checkedLandRoutesHash.Add(landRoute) && landRoute.unit != null) {
                                    landRoute.unit.AddEvent(EntityEvent.Type.UnitBoostIndicatorUpdated, 1);
                                    this.proximityBoostUnits.Add(landRoute.unit);
                                    this.base3OverlayGroup.Add(landRoute.layers, TerrainOverlayTypeId.ProximityBoostTargetEntity);
                                }
                            }
                        }
                    }
                }
            }
        } else if (this.currentBuildingInfo.GetAgeCompInfo<BuildingProximityLimitsDataInfo>(this.currentAge) != null) {
            // Proximity limit buildings draw the same kind of disc using minDistance, coloured
            // valid or invalid from this pass's result. Unlike boost buildings, the disc is drawn
            // for both outcomes.
            var info = this.currentBuildingInfo.GetAgeCompInfo<BuildingProximityLimitsDataInfo>(this.currentAge);
            var limit = info.minDistance;
            this.checkedLandRoutesHash.Clear();
            this.checkedBuildingsHash.Clear();
            this.targetCoordHash.Clear();

            foreach (var targetOffset2 in info.targetOffsets) {
                var targetOffset = targetOffset2;
                if (this.tempBuilding.tempOccupierData.isFlipped) {
                    targetOffset.Flip();
                }
                targetOffset = FloorIntVector2.Rotate(targetOffset, this.tempBuilding.tempOccupierData.rotation);
                var offsetCoord = this.tempBuilding.tempOccupierData.mainBaseLayer.coord + targetOffset;
                for (var newX = -limit; newX <= limit; newX++) {
                    for (var newY = -limit; newY <= limit; newY++) {
                        var newCoord = new FloorIntVector2(offsetCoord.x + newX, offsetCoord.y + newY);
                        if (FloorIntVector2.Distance(offsetCoord, newCoord) < limit) {
                            this.targetCoordHash.Add(newCoord);
                        }
                    }
                }
            }

            foreach (var c in this.targetCoordHash) {
                var checkTile = Game.instance.floorData.GetFloorTile(c);
                if (checkTile != null) {
                    foreach (var tempLayer in checkTile.layers) {
                        this.base2OverlayGroup.Add(tempLayer, this.isCurrentBuildingPositionValid ? TerrainOverlayTypeId.ProximityLimitValid : TerrainOverlayTypeId.ProximityLimitInvalid);
                    }
                }
            }
        }

        // Picks the existing boost whose target area contains any preview footprint layer,
        // preferring a strictly higher boost, so ties keep the first one found. That area and the
        // footprint are then highlighted.
        BuildingProximityBoostData activeProximityBoostData = null;
        foreach (var tempBuildingOccupierLayer in this.tempBuildingOccupierLayers) {
            foreach (var proximityBoostData in this.proximityBoostDatas) {
                if (proximityBoostData.targetCoordHash.Contains(tempBuildingOccupierLayer.coord)) {
                    if (activeProximityBoostData == null || activeProximityBoostData != proximityBoostData && proximityBoostData.GetInfo().boost > activeProximityBoostData.GetInfo().boost) {
                        activeProximityBoostData = proximityBoostData;
                    }
                }
            }
        }

        if (activeProximityBoostData != null) {
            foreach (var targetCoord in activeProximityBoostData.targetCoordHash) {
                FloorTileLayer targetLayer = Game.instance.floorData.GetLandLayer(targetCoord);
                if (targetLayer != null) {
                    this.base3OverlayGroup.Add(targetLayer, TerrainOverlayTypeId.ProximityBoost);
                }
            }
            foreach (var tempBuildingOccupierLayer in this.tempBuildingOccupierLayers) {
                this.base2OverlayGroup.Add(tempBuildingOccupierLayer, TerrainOverlayTypeId.ProximityBoostTargetEntity);
            }
        }

        // Stored only after a full pass, so the anchored-height check above compares against what
        // was last drawn.
        this.lastFixedHeightYChange = fixedHeightYChange;
        // Both run last because they read isCurrentBuildingPositionValid, the moved main base
        // layer and lastIsValid set above.
        this.UpdateGridOverlay(isForce);
        this.UpdateTempTracks(isForce);
    }

    /// <summary>
    /// Marks why an invalid placement failed. Each highlighted footprint offset gets an overlay
    /// chosen by the first matching requirement type, in a fixed priority order. Entrances, and a
    /// shared storage entrance if any, are then marked too.
    /// </summary>
    private void SetErrorHighlights(FloorTileLayer entranceFloorTileLayer) {
        if (!this.isCurrentBuildingPositionValid) {
            this.toHighlightLandLayers.Clear();
            this.toHighlightWaterLayers.Clear();
            this.toHighlightFishLayers.Clear();
            var limit = this.currentBuildingInfo.baseOffsets.Count;
            for (var index = 0; index < limit; index++) {
                var baseOffset = this.currentBuildingInfo.baseOffsets[index];
                if (baseOffset.showFootprintHighlight) {
                    FloorIntVector2 targetOffset = baseOffset.coord;
                    if (this.tempBuilding.tempOccupierData.isFlipped) {
                        targetOffset.Flip();
                    }
                    targetOffset.Rotate(this.tempBuilding.tempOccupierData.rotation.ToRotationInt());
                    targetOffset -= this.tempBuilding.tempOccupierData.rotation;
                    // Uses the top core layer at the flipped, rotated footprint offset minus the
                    // rotation vector; offsets with no core layer are skipped.
                    var targetFloorLayerCore = Game.instance.floorData.GetTopCoreLayer(entranceFloorTileLayer.coord + targetOffset);
                    if (targetFloorLayerCore != null) {
                        if (baseOffset.requirements.Count > 0) {
                            if (baseOffset.requirements.Exists(_req => _req.type == Requirement.Type.Fish)) {
                                this.base1OverlayGroup.Add(targetFloorLayerCore, TerrainOverlayTypeId.BuildInvalidWater);
                                this.icon1OverlayGroup.Add(targetFloorLayerCore, TerrainOverlayTypeId.BuildFishIconInvalid);
                            } else if (baseOffset.requirements.Exists(_req => _req.type == Requirement.Type.Mountain_Mine_Occupier)) {
                                this.base1OverlayGroup.Add(targetFloorLayerCore, TerrainOverlayTypeId.BuildingMountainMineInvalid);
                                this.icon1OverlayGroup.Add(targetFloorLayerCore, TerrainOverlayTypeId.BuildingMountainMineIconInvalid);
                            } else if (baseOffset.requirements.Exists(_req => _req.type == Requirement.Type.IsTerrainCategory)) {
                                var req = baseOffset.requirements.Find(_req => _req.type == Requirement.Type.IsTerrainCategory);
                                var val = TerrainOverlayTypeId.BuildInvalid;
                                // A terrain category requirement whose match set contains 0 gets
                                // the fertile overlay; any other set gets the plain invalid
                                // overlay.
                                if (req.matchIdHash.Contains(0)) {
                                    val = TerrainOverlayTypeId.BuildingInvalidFertile;
                                }
                                this.base1OverlayGroup.Add(targetFloorLayerCore, val);
                            } else if (baseOffset.requirements.Exists(_req => _req.type == Requirement.Type.Special_Tile)) {
                                if (this.currentBuildingTypeId.IsAttackingMilitaryBuilding()) {
                                    this.base1OverlayGroup.Add(targetFloorLayerCore, TerrainOverlayTypeId.BuildInvalid);
                                    this.icon1OverlayGroup.Add(targetFloorLayerCore, TerrainOverlayTypeId.BuildMilitaryCoreCoordIconInvalid);
                                }
                            } else if (baseOffset.requirements.Exists(_req => _req.type == Requirement.Type.OtherOwner)) {
                                this.base1OverlayGroup.Add(targetFloorLayerCore, TerrainOverlayTypeId.BuildInvalidPath);
                                this.icon1OverlayGroup.Add(targetFloorLayerCore, TerrainOverlayTypeId.BuildOtherPlayerIconInvalid, default(Color), this.tempBuilding.tempOccupierData.rotation.ToRotationInt());
                            } else if (baseOffset.requirements.Exists(_req => _req.type == Requirement.Type.MeOrOtherOwner)) {
                                this.base1OverlayGroup.Add(targetFloorLayerCore, TerrainOverlayTypeId.BuildInvalid);
                            } else {
                                // Fallback: a Terrain_Type requirement picks the overlay by
                                // targetId, and the full-water icon is added only if the icon
                                // group has nothing at that coordinate yet.
                                var req = baseOffset.requirements.Find(_req => _req.type == Requirement.Type.Terrain_Type);
                                if (req != null) {
                                    if (req.targetId == 1) {
                                        this.base1OverlayGroup.Add(targetFloorLayerCore, TerrainOverlayTypeId.BuildInvalidWater);
                                        if (!this.icon1OverlayGroup.DoesContain(targetFloorLayerCore.coord)) {
                                            this.icon1OverlayGroup.Add(targetFloorLayerCore, TerrainOverlayTypeId.BuildingFullWaterIconInvalid);
                                        }
                                    } else if (req.targetId == 2) {
                                        this.base1OverlayGroup.Add(targetFloorLayerCore, TerrainOverlayTypeId.BuildInvalidPartialWater);
                                    } else {
                                        this.base1OverlayGroup.Add(targetFloorLayerCore, TerrainOverlayTypeId.BuildInvalid);
                                    }
                                }
                            }
                        } else {
                            // Offsets without requirements are marked only if they must be
                            // unoccupied, and then on the tile's land layer.
                            if (baseOffset.doesNeedUnoccupied) {
                                this.base1OverlayGroup.Add(targetFloorLayerCore.parentTile.GetLandLayer(), TerrainOverlayTypeId.BuildInvalid);
                            }
                        }
                    }
                }
            }
            // Custom entrances are transformed like footprint offsets; with none, the placement
            // layer itself is marked as the entrance.
            if (this.currentBuildingInfo.customEntranceDirections.Count > 0) {
                foreach (var customEntranceDirection in this.currentBuildingInfo.customEntranceDirections) {
                    FloorIntVector2 targetOffset = customEntranceDirection.coord;
                    if (this.tempBuilding.tempOccupierData.isFlipped) {
                        targetOffset.Flip();
                    }
                    targetOffset.Rotate(this.tempBuilding.tempOccupierData.rotation.ToRotationInt());
                    targetOffset -= this.tempBuilding.tempOccupierData.rotation;
                    var targetFloorLayerCore = Game.instance.floorData.GetTopCoreLayer(entranceFloorTileLayer.coord + targetOffset);
                    if (targetFloorLayerCore != null) {
                        this.base1OverlayGroup.Add(targetFloorLayerCore, TerrainOverlayTypeId.BuildInvalidEntrance);
                    }
                }
            } else {
                this.base1OverlayGroup.Add(entranceFloorTileLayer, TerrainOverlayTypeId.BuildInvalidEntrance);
            }
            if (this.sharedStorageDataInfo != null) {
                // The storage entrance sits at the shared storage offset plus (0,2), rotated by
                // the building's rotation, measured from the placement layer without subtracting
                // the rotation vector.
                var storageOffset = entranceFloorTileLayer.coord + FloorIntVector2.Rotate(this.sharedStorageDataInfo.offsetCoord + new FloorIntVector2(0, 2), this.tempBuilding.tempOccupierData.rotation);
                var storageEntranceLayer = Game.instance.floorData.GetLandLayer(storageOffset);
                this.base1OverlayGroup.Add(storageEntranceLayer, TerrainOverlayTypeId.BuildInvalidPath);
                this.icon1OverlayGroup.Add(storageEntranceLayer, TerrainOverlayTypeId.BuildOtherPlayerIconInvalid, default(Color), this.tempBuilding.tempOccupierData.rotation.ToRotationInt());
            }

            var index2 = this.toHighlightLandLayers.Count;
            while (index2-- > 0) {
                if (this.toHighlightLandLayers[index2].type != FloorTileLayer.Type.LAND) {
                    this.toHighlightLandLayers.RemoveAt(index2);
                }
            }
            index2 = this.toHighlightWaterLayers.Count;
            while (index2-- > 0) {
                if (this.toHighlightWaterLayers[index2].type != FloorTileLayer.Type.LAND) {
                    this.toHighlightWaterLayers.RemoveAt(index2);
                }
            }
        }
    }
    /// <summary>
    /// Builds the create command from the preview's orientation, height offset and ownership rule.
    /// The building starts in free construction when dev tools are on and either Shift is held, or
    /// when the game is in free construction. The final argument is true while any Alt key is held.
    /// </summary>
    protected virtual CreateBuildingUserCommand BuildDeployCommand(FloorTileLayer useFloorTileLayer, bool isFlipped, bool isCreateFlag) {
        return new CreateBuildingUserCommand(this.currentBuildingTypeId, this._currentAge, this.tempBuilding.tempOccupierData.rotation.ToRotationInt(), isFlipped, this.fixedHeightYChange, useFloorTileLayer, this.territoryOwnershipRequirementType, (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) && ResourceSingleton<DevTools>.Instance.isOn || Game.instance.isFreeConstruction ? Building.State.UNDER_FREE_CONSTRUCTION : Building.State.UNDER_CONSTRUCTION, isCreateFlag, Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.AltGr));
    }
    /// <summary>
    /// Validates and places the building at the given layer, recording a command when every check
    /// passes and playing the invalid sound otherwise. A null layer does nothing.
    /// </summary>
    protected virtual void DeployBuilding(FloorTileLayer useFloorTileLayer) {
        if (useFloorTileLayer == null) {
            return;
        }
        // Temporary occupiers, terrain changes and overlays are removed before validating, so the
        // check runs against the real world rather than the preview's own modifications.
        this.ClearTempOccupier();
        this.ClearTempLayerAdjustments();
        this.ClearTempHeightOverlays();
        this.ClearFilterHighlights();
        this.ClearMountainMineOverlays();
        if (this.currentBuildingTypeId.IsShaftMine()) {
            this.DrawMountainMineOverlays();
        }
        var isGood = false;
        if (this.filteredTargetLayer != null) {
            // The exact-filter rule matches UpdateBuilding's, but the position check here gets
            // null instead of the track match list and match building.
            if (useFloorTileLayer == this.filteredTargetLayer && this.tempBuilding.tempOccupierData.rotation == this.filteredTargetRotation && (this.tempBuilding.tempOccupierData.isFlipped == this.isFilterTargetFlipped || this.tempBuilding.typeId == BuildingID.Sheep_Farm)) {
                if (!Game.instance.IsValidBuildingPosition(Player.me, useFloorTileLayer, this.currentBuildingTypeId, this._currentAge, this.tempBuilding.tempOccupierData.rotation, this.tempBuilding.tempOccupierData.isFlipped, this.fixedHeightYChange, this.territoryOwnershipRequirementType, false, ref validityResult, null, null, false, null, null)) {
                    goto skip;
                }
                isGood = true;
            } else {
                GameUI.instance.lastErrorMessage = "";
            }
        } else if (this.isTutorialLookoutDistanceCheck) {
            // During the lookout tutorial, the placement must again be more than 9 from
            // headquarters and more than 5 to its east before the position is validated.
            if (FloorIntVector2.Distance(Player.me.headquarters.occupierData.mainBaseLayer.coord, useFloorTileLayer.coord) > 9) {
                if (useFloorTileLayer.coord.x > Player.me.headquarters.occupierData.mainBaseLayer.coord.x + 5) {
                    isGood = Game.instance.IsValidBuildingPosition(Player.me, useFloorTileLayer, this.currentBuildingTypeId, this._currentAge, this.tempBuilding.tempOccupierData.rotation, this.tempBuilding.tempOccupierData.isFlipped, this.fixedHeightYChange, this.territoryOwnershipRequirementType, false, ref validityResult, null, null, false, this.matchTrackLayerDirections, this.matchBuilding);
                } else {
                    GameUI.instance.lastErrorMessage = "";
                }
            } else {
                GameUI.instance.lastErrorMessage = "";
            }
        }else {
            if (Game.instance.IsValidBuildingPosition(Player.me, useFloorTileLayer, this.currentBuildingTypeId, this._currentAge, this.tempBuilding.tempOccupierData.rotation, this.tempBuilding.tempOccupierData.isFlipped, this.fixedHeightYChange, this.territoryOwnershipRequirementType, false, ref validityResult, null, null, false, this.matchTrackLayerDirections, this.matchBuilding)) {
                isGood = true;
            }
            // For attacking military buildings under a bounds filter, the bounds result is combined
            // with the validity result. A position outside the bounds is always refused, and one
            // inside is accepted only if IsValidBuildingPosition passed.
            if (this.isFilteringMinMaxCoord && this.currentBuildingTypeId.IsAttackingMilitaryBuilding()) {
                // The core coordinate here is the placement minus the rotation vector plus the
                // rotated first target location, the same point UpdateBuilding tests against the
                // box.
                var coreCoordOffset = this.currentBuildingInfo.GetAgeCompInfo<BuildingMilitaryDataInfo>(this.currentAge, EntityDataComponent.TypeID.Building_Military).targetLocations[0].coord;
                var targetCoord = useFloorTileLayer.coord - this.tempBuilding.tempOccupierData.rotation + FloorIntVector2.Rotate(coreCoordOffset, this.tempBuilding.tempOccupierData.rotation);
                var isSubGood = true;
                if (this.isFilteringMinMaxCoord) {
                    if (targetCoord.x < this.filteredMinCoord.x || targetCoord.x > this.filteredMaxCoord.x || targetCoord.y < this.filteredMinCoord.y || targetCoord.y > this.filteredMaxCoord.y) {
                        isSubGood = false;
                    }
                }
                isGood = isGood && isSubGood;
            }
        }

        // Requirement results from earlier calls are cleared so the construction requirement check
        // starts empty; dev tools with Left Shift still bypass it.
        skip:
        ReusableData.tempValidityResult.Reset();
        if (isGood) {
            if (!Requirement.CheckRequirements(Player.me, this.currentBuildingInfo.GetAgeCompInfo<BuildingConstructionDataInfo>(this._currentAge, EntityDataComponent.TypeID.Building_Construction).requirements, ref ReusableData.tempValidityResult)) {
                if (!ResourceSingleton<DevTools>.Instance.isOn || !Input.GetKey(KeyCode.LeftShift)) {
                    isGood = false;
                }
            }
        }

        if(this.isTutorialBuildingCountCheck) {

            // Blocks the placement once the player's count of this type reaches the tutorial's
            // allowance and opens an alert. Types not in the allowance map are not limited.
            if (Game.instance.tutorialManager2.allowedBuildingCountDict.ContainsKey(this.currentBuildingTypeId) && Player.me.buildingCountDict[this.currentBuildingTypeId] >= Game.instance.tutorialManager2.allowedBuildingCountDict[this.currentBuildingTypeId]) {
                isGood = false;
                GameUI.instance.lastErrorMessage = "";

                MiroRix.UI.WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams { message = "You've reached the limit for that type of building at this point in the tutorial." });
            }
        }

        if (isGood) {
            // Only the recorded command creates the building; the preview itself is never placed.
            Game.instance.RecordUserCommand(this.BuildDeployCommand(useFloorTileLayer, this.tempBuilding.tempOccupierData.isFlipped, false), Player.me);
            MasterAudio.PlaySoundAndForget(AudioManager.instance.smallBuildings.Contains(this.currentBuildingTypeId) ? AudioManager.instance.buildPlaceSmallSFX : AudioManager.instance.buildPlaceLargeSFX);
            // The height anchor is released after each placement, so the next building starts at
            // ground offset 0 following the cursor.
            this.fixedHeightYChange = 0;
            this.lastFixedHeightYChange = 0;
            this.fixedFloorTileLayer = null;
            // Only while build mode is still current is the preview redrawn and the one-shot
            // filter location cleared, so a filter allows a single placement.
            if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.BUILD) {
                this.UpdateBuilding(true);
                Tooltip2UI.instance.Deactivate();
                this.validMountainNaturalResourceMine = null;
                this.ClearFilterLocation();
            }
        } else {
            MasterAudio.PlaySoundAndForget(AudioManager.instance.invalidPlacementSFX);
        }
    }
    /// <summary>
    /// Returns whether a pause was pending and clears it, so only the first UpdateBuilding after a
    /// pause is forced.
    /// </summary>
    private bool ResumeBuilding() {
        var hasPaused = this.hasPaused;
        this.hasPaused = false;
        return hasPaused;
    }

    /// <summary>
    /// Hides the preview and removes every temporary change and overlay, leaving the type and
    /// remembered orientation intact. A second call before resuming does nothing.
    /// </summary>
    private void PauseBuilding() {
        if (this.hasPaused) {
            return;
        }
        if (this.tempBuilding != null) {
            this.tempBuilding.AddEvent(EntityEvent.Type.EntityToggleVisibility, 0);
        }
        this.ClearTempOccupier();
        this.ClearTempLayerAdjustments();
        this.ClearHighlightOverlays();
        this.ClearTempHeightOverlays();
        this.SetFilterHighlights(true);
        this.ClearProximityBoostUnits();
        this.ClearGridOverlay();
        this.hasPaused = true;
    }
    /// <summary>
    /// Fully ends the preview: ownership rule reset, preview and tracks discarded, height anchor
    /// dropped and all temporary state removed.
    /// </summary>
    private void CancelBuilding() {
        this.territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwned;
        this.ClearTempBuilding();
        this.fixedHeightYChange = 0;
        this.lastFixedHeightYChange = 0;
        this.fixedFloorTileLayer = null;
        this.ClearTempOccupier();
        this.ClearTempLayerAdjustments();
        this.ClearTempHeightOverlays();
        this.ClearFilterHighlights();
        this.ClearProximityBoostUnits();
        if (this.currentBuildingTypeId.IsTrainStation()) {
            GameUI.instance.HideAllTrackHeightOverlays();
        }
    }
    /// <summary>
    /// Walks the validator's adjustments backwards, applying each as a temporary change and hiding
    /// environment occupiers on its layer.
    /// </summary>
    private void DoTempLayerAdjustments() {
        var limit = this.validityResult.layerAdjustments.Count;
        while (limit-- > 0) {
            var layer = this.validityResult.layerAdjustments[limit].layer;
            this.validityResult.layerAdjustments[limit].ApplyAdjustment(true);
            layer.SetEnvironmentOccupierVisibility(false);
        }
    }
    /// <summary>
    /// Restores each layer touched by the last adjustments to its stored height and shows its
    /// environment occupiers again. Layers are deduplicated by coordinate, so a layer named by
    /// several adjustments is restored once. validityResult is then reset.
    /// </summary>
    private void ClearTempLayerAdjustments() {
        var limit = this.validityResult.layerAdjustments.Count;
        var tempCoordHash = ReusableData.tempCoordHash;
        tempCoordHash.Clear();
        var tempLayers = ReusableData.tempLayers;
        tempLayers.Clear();
        while (limit-- > 0) {
            var adjustment = this.validityResult.layerAdjustments[limit];
            var layer = adjustment.layer;
            if (!tempCoordHash.Contains(layer.coord)) {
                tempCoordHash.Add(layer.coord);
                tempLayers.Add(layer);
            }
            var limit2 = adjustment.additionalLayers.Count;
            while (limit2-- > 0) {
                if (!tempCoordHash.Contains(adjustment.additionalLayers[limit2].coord)) {
                    tempCoordHash.Add(adjustment.additionalLayers[limit2].coord);
                    tempLayers.Add(adjustment.additionalLayers[limit2]);
                }
            }
        }

        limit = tempLayers.Count;
        while (limit-- > 0) {
            var layer = tempLayers[limit];
            layer.ResetFromStoredHeight();
            layer.SetEnvironmentOccupierVisibility(true);
        }
        this.validityResult.Reset();
    }

    /// <summary>
    /// Like ClearTempLayerAdjustments, but it discards stored heights and resets only unoccupied
    /// layers to base, leaving occupied ones as they are.
    /// </summary>
    private void ResetTempLayerAdjustments() {
        var limit = this.validityResult.layerAdjustments.Count;
        var tempCoordHash = ReusableData.tempCoordHash;
        tempCoordHash.Clear();
        var tempLayers = ReusableData.tempLayers;
        tempLayers.Clear();
        while (limit-- > 0) {
            var adjustment = this.validityResult.layerAdjustments[limit];
            var layer = adjustment.layer;
            if (!tempCoordHash.Contains(layer.coord)) {
                tempCoordHash.Add(layer.coord);
                tempLayers.Add(layer);
            }
            var limit2 = adjustment.additionalLayers.Count;
            while (limit2-- > 0) {
                if (!tempCoordHash.Contains(adjustment.additionalLayers[limit2].coord)) {
                    tempCoordHash.Add(adjustment.additionalLayers[limit2].coord);
                    tempLayers.Add(adjustment.additionalLayers[limit2]);
                }
            }
            layer.ClearStoredHeight();
        }

        limit = tempLayers.Count;
        while (limit-- > 0) {
            var layer = tempLayers[limit];
            if (!layer.IsOccupied()) {
                layer.ResetToBase();
                layer.SetEnvironmentOccupierVisibility(true);
            }
        }
        this.validityResult.Reset();
    }
    /// <summary>
    /// Undoes SetTempOccupier. Entrances lose their drawn route and temporary occupier, footprint
    /// layers lose the preview occupier, and terrain offsets are cleared only where no real
    /// occupier remains.
    /// </summary>
    public virtual void ClearTempOccupier() {
        foreach (var tempEntranceOccupierLayer in this.tempEntranceOccupierLayers) {
            tempEntranceOccupierLayer.SetIsDrawingLandRoute(false, LandRouteID._None);
            tempEntranceOccupierLayer.SetTempOccupier(null);
            tempEntranceOccupierLayer.RefreshLandRoute(null, true);
            if (tempEntranceOccupierLayer.occupier == null) {
                tempEntranceOccupierLayer.ClearTerrainOffsets();
            }
            tempEntranceOccupierLayer.OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN, true);
        }
        this.tempEntranceOccupierLayers.Clear();
        for (var i = 0; i < this.tempBuildingOccupierLayers.Count; i++) {
            this.tempBuildingOccupierLayers[i].SetTempOccupier(null);
            if (this.tempBuildingOccupierLayers[i].occupier == null) {
                this.tempBuildingOccupierLayers[i].ClearTerrainOffsets();
            }
            this.tempBuildingOccupierLayers[i].OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN, true);
        }
        this.tempBuildingOccupierLayers.Clear();
    }
    /// <summary>
    /// Marks the preview's entrances and footprint on the terrain. Entrances are the valid custom
    /// ones, or the placement layer when there are none, drawn with their existing route type or a
    /// dirt path. Occupied footprint layers are then linked and given terrain offsets.
    /// </summary>
    private void SetTempOccupier(FloorTileLayer useFloorTileLayer, List<FloorIntVector2Direction> customEntranceDirections, List<BuildingBaseOffset> baseOffsets) {
        if (customEntranceDirections.Count > 0) {
            foreach (var d in customEntranceDirections) {
                var targetOffset = d.coord;
                if (this.tempBuilding.tempOccupierData.isFlipped) {
                    targetOffset = FloorIntVector2.Flip(targetOffset);
                }
                targetOffset = FloorIntVector2.Rotate(targetOffset, this.tempBuilding.tempOccupierData.rotation.ToRotationInt());
                targetOffset -= this.tempBuilding.tempOccupierData.rotation;
                var entranceLayer2 = Game.instance.floorData.GetLandLayer(useFloorTileLayer.coord + targetOffset);
                if (entranceLayer2 != null) {
                    if (Game.instance.IsValidBuildingEntranceLayer(Player.me, entranceLayer2, this.territoryOwnershipRequirementType, false, ReusableData.tempValidityResult)) {
                        this.tempEntranceOccupierLayers.Add(entranceLayer2);
                    }
                }
            }
        } else {
            this.tempEntranceOccupierLayers.Add(useFloorTileLayer);
        }
        foreach (var entranceFloorTileLayer in this.tempEntranceOccupierLayers) {
            entranceFloorTileLayer.SetIsDrawingLandRoute(true, entranceFloorTileLayer.landRouteTypeId != LandRouteID._None ? entranceFloorTileLayer.landRouteTypeId : LandRouteID.DIRT_PATH);
            entranceFloorTileLayer.OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR, true);
        }
        FloorTileLayer firstTempOccupierLayer = null;
        this.tempBuildingOccupierLayers.Clear();
        for (var i = 0; i < baseOffsets.Count; i++) {
            var baseOffset = baseOffsets[i];
            var targetOffset = baseOffset.coord;
            if (this.tempBuilding.tempOccupierData.isFlipped) {
                targetOffset = FloorIntVector2.Flip(targetOffset);
            }
            targetOffset = FloorIntVector2.Rotate(targetOffset, this.tempBuilding.tempOccupierData.rotation.ToRotationInt());
            // Footprint offsets are shifted back by the rotation vector only when isFlagOffset is
            // set, matching how the main base layer was chosen.
            if (this.isFlagOffset) {
                targetOffset -= this.tempBuilding.tempOccupierData.rotation;
            }

            var coreFloorTile = Game.instance.floorData.GetFloorTile(useFloorTileLayer.coord + targetOffset);
            if (coreFloorTile != null && baseOffset.isOccupy) {
                var coreFloorTileLayer = coreFloorTile.GetLandLayer();
                if (i == 0) {
                    firstTempOccupierLayer = coreFloorTileLayer;
                }
                // The first entrance directly north, south, east or west of this footprint tile
                // gets its route joined to it; later entrances are not checked for this tile.
                foreach (var entranceFloorTileLayer in this.tempEntranceOccupierLayers) {
                    var immediateCoord = entranceFloorTileLayer.coord - coreFloorTileLayer.coord;
                    if (immediateCoord == FloorIntVector2.NORTH || immediateCoord == FloorIntVector2.WEST || immediateCoord == FloorIntVector2.EAST || immediateCoord == FloorIntVector2.SOUTH) {
                        entranceFloorTileLayer.RefreshLandRoute(coreFloorTileLayer, true);
                        break;
                    }
                }
                targetOffset = coreFloorTileLayer.coord - firstTempOccupierLayer.coord;
                var targetRotInt = this.tempBuilding.tempOccupierData.rotation.ToRotationInt();
                if (targetRotInt == 2) {
                    targetOffset.Rotate(targetRotInt);
                } else if (targetRotInt != 0) {
                    targetOffset.Rotate(FloorIntVector2.GetOppositeRotationInt(targetRotInt));
                }
                coreFloorTileLayer.SetTempOccupier(this.tempBuilding);
                // Terrain offsets take the unrotated base offset (flipped when the preview is
                // flipped) together with the rotation, so the layer can shape itself to its part
                // of the building.
                coreFloorTileLayer.SetTerrainOffsets(this.tempBuilding.tempOccupierData.isFlipped ? FloorIntVector2.Flip(baseOffset.coord) : baseOffset.coord, this.tempBuilding.tempOccupierData.rotation.ToRotationInt(), this.tempBuilding.tempOccupierData.isFlipped, true, this.tempBuilding);
                this.tempBuildingOccupierLayers.Add(coreFloorTileLayer);
            }
        }
    }

    /// <summary>
    /// Sends 0 to every unit marked during the last proximity pass and forgets them.
    /// </summary>
    private void ClearProximityBoostUnits() {
        foreach (var unit in this.proximityBoostUnits) {
            unit.AddEvent(EntityEvent.Type.UnitBoostIndicatorUpdated, 0);
        }
        this.proximityBoostUnits.Clear();
    }

    private List<InWorldTrackHeightOverlayUI> tempHeightOverlays = new List<InWorldTrackHeightOverlayUI>();
    /// <summary>
    /// Returns every pooled height overlay to the asset pool and empties the list.
    /// </summary>
    private void ClearTempHeightOverlays() {
        var index = this.tempHeightOverlays.Count;
        while (index-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<InWorldTrackHeightOverlayUI>(this.tempHeightOverlays[index]);
        }
        this.tempHeightOverlays.Clear();
    }
    /// <summary>
    /// Adds a pooled height overlay on the top solid layer of each footprint tile that has track
    /// directions, transformed like the other footprint offsets.
    /// </summary>
    private void SetTempTrackHeightOverlays(FloorTileLayer flagLayer, List<BuildingBaseOffset> baseOffsets) {
        for (var i = 0; i < baseOffsets.Count; i++) {
            var baseOffset = baseOffsets[i];
            if (baseOffset.trackDirections.Count == 0) {
                continue;
            }
            var targetOffset = baseOffset.coord;
            if (this.tempBuilding.tempOccupierData.isFlipped) {
                targetOffset.Flip();
            }
            targetOffset.Rotate(this.tempBuilding.tempOccupierData.rotation.ToRotationInt());
            targetOffset -= this.tempBuilding.tempOccupierData.rotation;
            var floorTile = Game.instance.floorData.GetFloorTile(flagLayer.coord + targetOffset);
            if (floorTile == null) {
                continue;
            }
            var targetFloorTileLayer = floorTile.GetTopSolidLayer();
            var heightOverlay = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldTrackHeightOverlayUI>();
            heightOverlay.Init(targetFloorTileLayer);
            heightOverlay.Activate(GameUI.instance.inWorldOverlayHolder);
            this.tempHeightOverlays.Add(heightOverlay);
        }
    }

    private void ClearHighlightOverlays() {
        this.base1OverlayGroup.Clear();
        this.base2OverlayGroup.Clear();
        this.base3OverlayGroup.Clear();
        this.icon1OverlayGroup.Clear();
        this.icon2OverlayGroup.Clear();
    }

    /// <summary>
    /// Removes the grid drawn last; 0 marks that none is drawn.
    /// </summary>
    private void ClearGridOverlay() {
        GameRender.instance.floorRender.gridOverlayRenderManager.ClearById(this.currentGridId);
        this.currentGridId = 0;
    }

    /// <summary>
    /// Uses FloorIntVector2IDComparer.instance for hashing and equality, reused by
    /// UpdateGridOverlay each pass.
    /// </summary>
    private HashSet<FloorIntVector2> tempCoords = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    /// <summary>
    /// Redraws the construction grid over the occupying footprint when the cursor layer changed or
    /// a redraw is forced. Offsets are flipped and rotated from the main base layer, which already
    /// includes the flag shift, or from the cursor layer if there is no base.
    /// </summary>
    private void UpdateGridOverlay(bool isForce = false) {
        if (!this.hasFloorTileLayerChanged && !isForce) {
            return;
        }
        this.ClearGridOverlay();

        if (this.currentFloorTileLayer == null || this.tempBuilding == null) {
            return;
        }

        FloorIntVector2 initialCoord;
        if (this.tempBuilding.tempOccupierData.mainBaseLayer != null) {
            initialCoord = this.tempBuilding.tempOccupierData.mainBaseLayer.coord;
        } else {
            initialCoord = this.currentFloorTileLayer.coord;
        }
        this.tempCoords.Clear();
        foreach (var offset in this.currentBuildingInfo.baseOffsets) {
            if (offset.isOccupy) {
                var targetOffset = offset.coord;
                if (this.tempBuilding.tempOccupierData.isFlipped) {
                    targetOffset = FloorIntVector2.Flip(targetOffset);
                }
                targetOffset = FloorIntVector2.Rotate(targetOffset, this.tempBuilding.tempOccupierData.rotation);
                tempCoords.Add(initialCoord + targetOffset);
            }
        }
        this.currentGridId = GameRender.instance.floorRender.gridOverlayRenderManager.DrawOverlay(GridOverlayRender.Type.ConstructionGrid, this.tempCoords, this.isCurrentBuildingPositionValid, 3);
    }
    /// <summary>
    /// Rebuilds the tooltip only when the mode actually changes.
    /// </summary>
    public void ChangeModificationMode(ModificationMode mode) {
        if (mode == this.modificationMode) {
            return;
        }
        this.modificationMode = mode;
        this.UpdateModificationMode();
    }
    /// <summary>
    /// Builds the hotkey hint for the mode; Unset has no case and leaves the tooltip as it was.
    /// </summary>
    private void UpdateModificationMode() {
        switch (this.modificationMode) {
            case ModificationMode.None: {
                    this.modificationTooltip = "";
                    break;
                }
            case ModificationMode.OnlyRotate: {
                    this.modificationTooltip = string.Format(I2.Loc.LocalizationManager.GetTranslation("BuildState_Rotate"), Lexicon.GetName(HotKeys.hotkeyDict[HotKeyID.ConstructionRotate])).ParseGameText();
                    break;
                }
            case ModificationMode.All: {
                    this.modificationTooltip = string.Format(I2.Loc.LocalizationManager.GetTranslation("BuildState_RotateAndFlip"), Lexicon.GetName(HotKeys.hotkeyDict[HotKeyID.ConstructionRotate]), Lexicon.GetName(HotKeys.hotkeyDict[HotKeyID.ConstructionFlip])).ParseGameText();
                    break;
                }
        }
    }

    /// <summary>
    /// Resets all pooled mine highlighter overlays at once, including any not drawn by this class.
    /// </summary>
    private void ClearMountainMineOverlays() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<InWorldMountainMineHighlighterOverlayUI>();
    }
    /// <summary>
    /// Adds a highlighter for each of the player's mines not yet claimed by a shaft mine whose
    /// render is a MountainNaturalResourceMineRender.
    /// </summary>
    private void DrawMountainMineOverlays() {
        this.ClearMountainMineOverlays();
        foreach (var keyValuePair in Player.me.availableMountainNaturalResourceMinesDict) {
            foreach (var mine in keyValuePair.Value) {
                if (mine.shaftMineUId != -1) {
                    // Doesn't need to be shown if it's already being mined
                    continue;
                }
                var render = mine.GetRender() as MountainNaturalResourceMineRender;
                if (render != null) {
                    GameUI.instance.CreateInWorldMountainMineHighlighter(render);
                }
            }
        }
    }

    /// <summary>
    /// Turns on the inclusive coordinate box used by UpdateBuilding, DeployBuilding and the
    /// military marker scan.
    /// </summary>
    public void SetMinMaxCoordFilter(FloorIntVector2 minCoord, FloorIntVector2 maxCoord) {
        this.isFilteringMinMaxCoord = true;
        this.filteredErrorMsg = "Place closer to the Stone deposit";
        this.filteredMinCoord = minCoord;
        this.filteredMaxCoord = maxCoord;
    }
    public void ClearMinMaxCoordFilter() {
        this.isFilteringMinMaxCoord = false;
        this.filteredMinCoord = FloorIntVector2.ZERO;
        this.filteredMaxCoord = FloorIntVector2.ZERO;
    }

    /// <summary>
    /// GetLandLayer may return null, in which case no exact filter is active. A set filter blocks
    /// Cancel and is cleared after one successful placement.
    /// </summary>
    public void SetFilterLocation(FloorIntVector2 coord, FloorIntVector2 rotation, bool isFlipped) {
        this.filteredTargetLayer = Game.instance.floorData.GetLandLayer(coord);
        this.filteredTargetRotation = rotation;
        this.isFilterTargetFlipped = isFlipped;
    }
    public void ClearFilterLocation() {
        this.filteredTargetLayer = null;
    }

    /// <summary>
    /// Draws the filter footprint as valid and the filter layer as a valid entrance, but only after
    /// UpdateBuilding has rebuilt the footprint list.
    /// </summary>
    private void SetFilterHighlights(bool isRedraw) {
        if (this.filteredTargetLayers.Count > 0) {
            this.base3OverlayGroup.Add(this.filteredTargetLayers, TerrainOverlayTypeId.BuildValid);
            this.base3OverlayGroup.Add(this.filteredTargetLayer, TerrainOverlayTypeId.BuildValidEntrance);
        }
    }
    /// <summary>
    /// Empties only the footprint list; the overlays themselves are emptied by
    /// ClearHighlightOverlays or when the groups are released.
    /// </summary>
    private void ClearFilterHighlights() {
        this.filteredTargetLayers.Clear();
    }
    /// <summary>
    /// Turns the lookout placement rule on or off for both preview and deploy.
    /// </summary>
    public void ToggleTutorialLookoutDistanceCheck(bool isOn) {
        this.isTutorialLookoutDistanceCheck = isOn;
    }
    public void ToggleTutorialLookout2DistanceCheck(bool isOn) {
        this.isTutorialLookout2DistanceCheck = isOn;
    }
    /// <summary>
    /// Turns the tutorial building-count limit in DeployBuilding on or off.
    /// </summary>
    public void ToggleTutorialBuildingCountCheck(bool isOn) {
        this.isTutorialBuildingCountCheck = isOn;
    }
    /// <summary>
    /// Starts outside the -18 to 18 range, so the first anchored pass never matches it.
    /// </summary>
    private int lastFixedHeightYChange = 999;
    /// <summary>
    /// Cleared by ChangeBuilding when a custom entrance direction is INVALID, and then placement
    /// coordinates are not shifted back by the rotation vector.
    /// </summary>
    private bool isFlagOffset = true;
    /// <summary>
    /// Unset: no mode chosen yet. None: no rotation or flip. OnlyRotate: rotation only. All:
    /// rotation and flip.
    /// </summary>
    public enum ModificationMode {
        Unset = 0,
        None,
        OnlyRotate,
        All
    }
}
