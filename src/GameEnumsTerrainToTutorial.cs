/*
 * Defines the fixed numeric vocabularies for terrain overlay shapes and overlay roles, timed
 * actions, tips, railway track pieces, trains, transport rules, tunnels and tutorial actions and
 * dialogue, plus one struct pairing an overlay with a tint. Every member has an explicit value, so
 * reordering members never changes a number, but editing a value changes the meaning of any
 * integer already stored or cast from it. Several enums keep a real member at 0 and put a none or
 * unset member at 255, so a zero-initialised field is not the none case. The using directive is
 * needed only for the struct's Color field.
 */
using UnityEngine;

/// <summary>
/// Values run without gaps from 0 to 94, with _None at 0, so a default or freshly allocated field
/// of this type reads as _None. Most of the range is made of blocks of edge shapes, and the shapes
/// keep one order inside each block.
/// </summary>
public enum TerrainOverlayId
{
    _None = 0,
    BuildingEntrance = 1,
    RoadWaypoint = 2,
    RoadPost = 3,
    PathEndPoint = 4,
    Water = 5,
    Add = 6,
    AddEmpty = 7,
    Remove = 8,
    Tree = 9,
    TreeEmpty = 10,
    Fish = 11,
    InvalidFertile = 12,
    TileSide = 13,
    TileWhole = 14,
    TileCorner = 15,
    /// <summary>
    /// The Owner group has five shapes, Side, CornerFull, End, Straight and CornerEmpty, with no
    /// Empty or Standalone member, so it does not line up with the seven-member blocks that follow.
    /// </summary>
    Mining = 16,
    InvalidFromSide = 17,
    ValidGround = 18,
    Military = 19,
    AddSmall = 20,
    /// <summary>
    /// From here to 68 there are six blocks of seven, each ordered Empty, Side, CornerFull, End,
    /// Straight, CornerEmpty, Standalone and starting seven apart (27, 34, 41, 48, 55, 62). A shape
    /// therefore has the same offset from its block's Empty member in every block: End is Empty
    /// plus 3, e.g. AreaThinEnd 30 = 27 + 3 and WaterPartialInvalidEnd 65 = 62 + 3. Inserting a
    /// member inside these runs would shift every later value and break that spacing.
    /// </summary>
    GridOverlay = 21,
    OwnerSide = 22,
    OwnerCornerFull = 23,
    OwnerEnd = 24,
    OwnerStraight = 25,
    OwnerCornerEmpty = 26,
    AreaThinEmpty = 27,
    AreaThinSide = 28,
    AreaThinCornerFull = 29,
    AreaThinEnd = 30,
    AreaThinStraight = 31,
    AreaThinCornerEmpty = 32,
    AreaThinStandalone = 33,
    AreaThickEmpty = 34,
    AreaThickSide = 35,
    AreaThickCornerFull = 36,
    AreaThickEnd = 37,
    AreaThickStraight = 38,
    AreaThickCornerEmpty = 39,
    AreaThickStandalone = 40,
    TerritoryAddEmpty = 41,
    TerritoryAddSide = 42,
    TerritoryAddCornerFull = 43,
    TerritoryAddEnd = 44,
    TerritoryAddStraight = 45,
    TerritoryAddCornerEmpty = 46,
    TerritoryAddStandalone = 47,
    AreaSquareThickEmpty = 48,
    AreaSquareThickSide = 49,
    AreaSquareThickCornerFull = 50,
    AreaSquareThickEnd = 51,
    AreaSquareThickStraight = 52,
    AreaSquareThickCornerEmpty = 53,
    AreaSquareThickStandalone = 54,
    WaterInvalidEmpty = 55,
    WaterInvalidSide = 56,
    WaterInvalidCornerFull = 57,
    WaterInvalidEnd = 58,
    WaterInvalidStraight = 59,
    WaterInvalidCornerEmpty = 60,
    WaterInvalidStandalone = 61,
    WaterPartialInvalidEmpty = 62,
    /// <summary>
    /// Directional route pieces span 69 to 81, thirteen members, with separate Start and End pieces
    /// for straight and diagonal runs plus RouteCornerDiag.
    /// </summary>
    WaterPartialInvalidSide = 63,
    WaterPartialInvalidCornerFull = 64,
    WaterPartialInvalidEnd = 65,
    WaterPartialInvalidStraight = 66,
    WaterPartialInvalidCornerEmpty = 67,
    WaterPartialInvalidStandalone = 68,
    RouteStraight = 69,
    RouteStart = 70,
    RouteEnd = 71,
    RouteStartDiag = 72,
    RouteEndDiag = 73,
    RouteDiag = 74,
    RouteTurnStraight45DiagRight = 75,
    /// <summary>
    /// The non-directional set, 82 to 91, has ten members: it merges Start and End into one
    /// StartEnd piece and has no corner piece, so it is not a fixed offset from the directional
    /// set. RouteStraight 69 pairs with RouteNonDirStraight 82, a gap of 13, but RouteDiag 74 pairs
    /// with RouteNonDirDiag 85, a gap of 11.
    /// </summary>
    RouteTurnStraight45DiagLeft = 76,
    RouteTurnDiagStraight45Left = 77,
    RouteTurnDiagStraight45Right = 78,
    RouteTurnStraightStraight90Right = 79,
    RouteTurnStraightStraight90Left = 80,
    RouteCornerDiag = 81,
    RouteNonDirStraight = 82,
    RouteNonDirStartEnd = 83,
    RouteNonDirStartEndDiag = 84,
    RouteNonDirDiag = 85,
    RouteNonDirTurnStraight45DiagRight = 86,
    RouteNonDirTurnStraight45DiagLeft = 87,
    RouteNonDirTurnDiagStraight45Left = 88,
    RouteNonDirTurnDiagStraight45Right = 89,
    RouteNonDirTurnStraightStraight90Right = 90,
    RouteNonDirTurnStraightStraight90Left = 91,
    TunnelStartEnd = 92,
    TunnelMiddle = 93,
    /// <summary>
    /// OtherPlayer holds the highest value, 94; giving a new member 95 leaves every earlier value
    /// unchanged.
    /// </summary>
    OtherPlayer = 94,
}

/// <summary>
/// Values run without gaps from 0 to 94, with _None at 0 as the default and NOTHING as a separate
/// member at 1, so an unset field and a field set to NOTHING stay distinguishable. Related members
/// are not always adjacent: valid sculpt corners sit at 3 to 6 while the invalid corners sit at 71
/// to 74.
/// </summary>
public enum TerrainOverlayTypeId
{
    _None = 0,
    NOTHING = 1,
    SculptWhole = 2,
    /// <summary>
    /// Corners are ordered TL, TR, BL, BR both here and in the invalid set at 71 to 74, so each
    /// invalid corner is its valid corner plus 68, e.g. SculptCornerBR 6 and SculptCornerBRInvalid
    /// 74.
    /// </summary>
    SculptCornerTL = 3,
    SculptCornerTR = 4,
    SculptCornerBL = 5,
    SculptCornerBR = 6,
    /// <summary>
    /// Sides come as an invalid set then a valid set, each ordered East, North, West, South, so a
    /// valid side is its invalid side plus 4, e.g. SculptSideWestInvalid 9 and SculptSideWestValid
    /// 13.
    /// </summary>
    SculptSideEastInvalid = 7,
    SculptSideNorthInvalid = 8,
    SculptSideWestInvalid = 9,
    SculptSideSouthInvalid = 10,
    SculptSideEastValid = 11,
    SculptSideNorthValid = 12,
    SculptSideWestValid = 13,
    SculptSideSouthValid = 14,
    BuildInvalidWater = 15,
    BuildInvalidPartialWater = 16,
    BuildInvalid = 17,
    BuildValid = 18,
    DEBUG_UNIT_CURRENT = 19,
    BuildInvalidEntrance = 20,
    BuildValidEntrance = 21,
    BuildStartFlag = 22,
    BuildInvalidFlag = 23,
    BuildValidFlag = 24,
    BuildCompleteFlag = 25,
    BuildStartPath = 26,
    BuildInvalidPath = 27,
    BuildValidPath = 28,
    BuildCompletePath = 29,
    /// <summary>
    /// The tile set is ordered Invalid, Target, Match (30 to 32) but the icon set is ordered
    /// Target, Invalid, Match (33 to 35), so there is no single offset from tile to icon: Invalid
    /// goes 30 to 34 (+4) while Target goes 31 to 33 (+2).
    /// </summary>
    BuildFishInvalid = 30,
    BuildFishTarget = 31,
    BuildFishMatch = 32,
    BuildFishIconTarget = 33,
    BuildFishIconInvalid = 34,
    BuildFishIconMatch = 35,
    PriorityLayerRemove = 36,
    PriorityLayerAdd = 37,
    PriorityLayerRemoveIcon = 38,
    PriorityLayerAddIcon = 39,
    PriorityLayerCurrent = 40,
    PriorityLayerCurrentIconPlantTree = 41,
    PriorityLayerCurrentIconChopTree = 42,
    /// <summary>
    /// Unlike the fish members, the mine tile and icon pairs share one order, Target then Invalid,
    /// so each icon is its tile member plus 2, e.g. 44 to 46.
    /// </summary>
    BuildingMountainMineTarget = 43,
    BuildingMountainMineInvalid = 44,
    BuildingMountainMineIconTarget = 45,
    BuildingMountainMineIconInvalid = 46,
    BuildingInvalidFertile = 47,
    BuildingSheepFieldIconInvalid = 48,
    BuildingWellIconInvalid = 49,
    BuildingFullWaterIconInvalid = 50,
    FILTERED_ROAD_TARGET_SUCCESS = 51,
    TerritoryGain = 52,
    TerritoryGainIcon = 53,
    AvailableMilitaryCoord = 54,
    AvailableMilitaryCoordIcon = 55,
    BuildMilitaryCoreCoordIconInvalid = 56,
    BuildMilitaryCoreCoordIconMatch = 57,
    BuildValidTrack = 58,
    SelectTrack = 59,
    TrackSelected = 60,
    FishAdd = 61,
    FishRemove = 62,
    GeneralInvalid = 63,
    PriorityLayerInvalid = 64,
    SculptWholeInvalid = 65,
    ProximityBoost = 66,
    ProximityBoostTargetEntity = 67,
    PlaceValidWaypoint = 68,
    MilitaryRangeSoloOwner = 69,
    MilitaryRangeJointOwner = 70,
    SculptCornerTLInvalid = 71,
    SculptCornerTRInvalid = 72,
    SculptCornerBLInvalid = 73,
    SculptCornerBRInvalid = 74,
    /// <summary>
    /// These Empty variants sit at 75 to 78, away from their base members: PriorityLayerAddIcon 39,
    /// PriorityLayerAdd 37, PriorityLayerCurrentIconChopTree 42 and PriorityLayerCurrent 40.
    /// </summary>
    PriorityLayerAddIconEmpty = 75,
    PriorityLayerAddEmpty = 76,
    PriorityLayerCurrentIconChopTreeEmpty = 77,
    PriorityLayerCurrentEmpty = 78,
    MapEditorFishAll = 79,
    MapEditorFishIcon = 80,
    StructureExisting = 81,
    MapEditorNaturalResourceAddValid = 82,
    MapEditorNaturalResourceAddInvalid = 83,
    MapEditorNaturalResourceRemoveValid = 84,
    MapEditorNaturalResourceRemoveInvalid = 85,
    MapEditorHeadquartersMarkerFloor = 86,
    BuildTrainTunnelStartLayerValid = 87,
    BuildTrainTunnelStartLayerInvalid = 88,
    BuildTrainTunnelMiddleLayerValid = 89,
    BuildTrainTunnelMiddleLayerInvalid = 90,
    TileOccupiedByTree = 91,
    ProximityLimitValid = 92,
    ProximityLimitInvalid = 93,
    BuildOtherPlayerIconInvalid = 94,
}

public enum TerritoryOwnershipRequirementType
{
    PlayerOwned = 0,
    PlayerOwnerOrUnowned = 1,
    Any = 2,
}

/// <summary>
/// Values start at 13 and leave gaps such as 58 to 59, 66 to 69 and 73 to 79, so no member has 0
/// and default(TimestampAction) is an unnamed value: Enum.IsDefined returns false for it and
/// ToString gives "0". Prefixes mostly form numeric bands, UNIT_ from 40 to 57 and TRANSPORT_BOAT_
/// from 80 to 82, but BUILDING_ members appear both at 13 to 39 and at 61 to 64.
/// </summary>
public enum TimestampAction
{
    BUILDING_CAPTURE_RESTART_BURN = 13,
    BUILDING_CAPTURE_BURN_COMPLETE = 14,
    BUILDING_VALIDATE_MILITARY_STATE = 15,
    BUILDING_REVALIDATE_DUE_FOR_EXPORT = 16,
    BUILDING_PRODUCTION_POST_UPGRADE_CHECK = 17,
    BUILDING_CHECK_NEAREST_EXPORTS = 18,
    BUILDING_POST_CAPTURE_CHECKS = 19,
    BUILDING_COMPLETE_CONSTRUCTION = 20,
    BUILDING_CHECK_IDLE_UTILITY_UNITS = 21,
    BUILDING_CHECK_IDLE_WORKER_UNITS = 22,
    BUILDING_CHECK_ITEMS_FOR_EXPORT = 23,
    BUILDING_UNIT_PRINT_COMPLETE = 24,
    BUILDING_DEPLOY_UNIT_SPECIAL = 25,
    BUILDING_PRODUCTION_UPDATE_SCORE = 26,
    BUILDING_ACTIVE_NEED_1_STATE_CHECK = 27,
    BUILDING_ACTIVE_NEED_2_STATE_CHECK = 28,
    BUILDING_ACTIVE_NEED_3_STATE_CHECK = 29,
    BUILDING_ACTIVE_NEED_4_STATE_CHECK = 30,
    BUILDING_TRADE_TERMINAL_ACTION = 31,
    BUILDING_COMPLETE_DESTRUCTION_1 = 32,
    BUILDING_MILITARY_OWNERSHIP_INIT_GROWTH = 33,
    BUILDING_CHECK_IDLE_CONSTRUCTION_UNITS = 34,
    BUILDING_PRODUCTION_RECORD_RATE = 35,
    BUILDING_RESEARCH_UPDATE_SCORE = 36,
    BUILDING_RESEARCH_RECORD_RATE = 37,
    BUILDING_COMPLETE_PROCESSING = 38,
    BUILDING_COMPLETE_DESTRUCTION_2 = 39,
    UNIT_COMPLETE_WORKER_PROCESSING = 40,
    UNIT_COMPLETE_PICK_UP_ITEM = 41,
    UNIT_COMPLETE_DROP_OFF_ITEM = 42,
    UNIT_CHECK_IDLE = 43,
    UNIT_COMPLETE_PICK_UP_ITEM_UTILITY_SHELF_A = 44,
    UNIT_COMPLETE_PICK_UP_ITEM_UTILITY_SHELF_B = 45,
    UNIT_COMPLETE_DROP_OFF_ITEM_UTILITY_SHELF_A = 46,
    UNIT_COMPLETE_DROP_OFF_ITEM_UTILITY_SHELF_B = 47,
    UNIT_COMPLETE_CONSTRUCTION_PROCESSING = 48,
    UNIT_START_IDLE = 49,
    UNIT_COMPLETE_IDLE = 50,
    UNIT_COMPLETE_WORKER_INTO_PROCESSING = 51,
    UNIT_COMPLETE_WORKER_OUT_OF_PROCESSING = 52,
    UNIT_COMPLETE_DESTRUCTION_1 = 53,
    UNIT_RETURN_TO_IDLE = 54,
    UNIT_UPDATE_BLOCKED_TIME = 55,
    UNIT_CARRIER_RECHECK = 56,
    UNIT_COMPLETE_DECONSTRUCTION_PROCESSING = 57,
    BOAT_COMPLETE_PROCESSING = 60,
    BUILDING_BOATYARD_INITIALISE_1_CONSTRUCTION = 61,
    BUILDING_BOATYARD_INITIALISE_2_CONSTRUCTION = 62,
    BUILDING_BOATYARD_FINALISE_CONSTRUCTION_STAGE = 63,
    BUILDING_ALLIED_TRADE_TERMINAL_ACTION = 64,
    FISHING_STATION_UNLOAD = 65,
    FLORA_TREE_STUMP_REMOVE = 70,
    ITEM_NUDGE_WITHIN_STORAGE = 71,
    ITEM_DROP_WITHIN_STORAGE = 72,
    TRANSPORT_BOAT_CHECK_DEPART = 80,
    TRANSPORT_BOAT_RETRY_ROUTE = 81,
    TRANSPORT_BOAT_LEAVE_DOCK = 82,
    BLESSING_RECEIVER_EXPIRE = 90,
    TRAIN_CHECK_DEPART = 100,
    TRAIN_CHECK_ROUTE = 101,
    STRUCTURE_COMPLETE_GROWTH = 120,
    STRUCTURE_START_GROWTH = 121,
    zzz_STRUCTURE_EXPIRATION = 122,
    STRUCTURE_COMPLETE_DESTRUCTION_1 = 123,
    PLANTABLE_FIELD_HARVEST_TILE = 124,
    VEGETABLE_FIELD_HARVEST_TILE = 125,
    FISHING_BOAT_COMPLETE_JOB = 130,
    FISHING_BOAT_RETRY_RETURN_HOME = 131,
    RUNESTONE_REGISTER_POINT = 140,
    /// <summary>
    /// The last two members jump to 200 and 201, so the highest value is far larger than the member
    /// count and the values are not dense indices.
    /// </summary>
    FLORA_COMPLETE_GROWTH = 200,
    FORCE_REPROCESS_LAND_OWNERSHIP = 201,
}

/// <summary>
/// Runs from 0 to 25 without gaps, twenty-six members, so a value can index a 26-entry array
/// directly.
/// </summary>
public enum TipType
{
    ALWAYS_BUILD_LEVEL_1 = 0,
    ALWAYS_STONE = 1,
    USE_CONTROL_TO_DRAW_ROADS = 2,
    SHARE_PATHS = 3,
    CHECK_RESOURCE_PANEL = 4,
    STOREHOUSE_LONG_DISTANCE = 5,
    BUILDING_HOTKEYS = 6,
    UPGRADE_HOTKEY = 7,
    SHORT_ROADS = 8,
    UPGRADE_ROADS = 9,
    USE_MAP = 10,
    LUMBERJACK_PRIORITY = 11,
    SCULPT_LAND = 12,
    OVERWRITE_PATHS = 13,
    RIGHT_CLICK_CANCEL = 14,
    WATCHTOWER_RANGE = 15,
    JUMP_TO_COLONY_SHIP = 16,
    BUILDING_PRIORITISATION = 17,
    FLIP_ORIENTATION = 18,
    TRAIN_STATION_CONSTRUCTION = 19,
    UNSUPPORTED_BRIDGES = 20,
    PAUSED_CONSTRUCTION = 21,
    SELECT_RESOURCE = 22,
    WATCHTOWER_UPGRADE_TERRITORY = 23,
    TRACK_OUTSIDE_TERRITORY = 24,
    FLOATING_WATCHTOWERS = 25,
}

/// <summary>
/// As in the other track enums below, a real piece takes 0 and _NONE sits at 255; an unassigned
/// field defaults to 0 and so reads as STANDARD rather than _NONE, which has to be set explicitly.
/// The underlying type is still int, so 255 is an ordinary value, not a byte limit.
/// </summary>
public enum TrackDirectionMode
{
    STANDARD = 0,
    SMALL_LEFT = 1,
    SMALL_RIGHT = 2,
    _NONE = 255,
}

/// <summary>
/// Same layout: FLAT at 0 is the default, and _NONE at 255 is seen only where assigned.
/// </summary>
public enum TrackElevationMode
{
    FLAT = 0,
    UP = 1,
    DOWN = 2,
    _NONE = 255,
}

/// <summary>
/// Real pieces run 0 to 11 without gaps, then _NONE jumps to 255, so the highest value does not
/// give the number of pieces, which is 12.
/// </summary>
public enum TrackID
{
    STANDARD = 0,
    SLOPE = 1,
    SLOPE_UP_IN = 2,
    SLOPE_UP_OUT = 3,
    CURVE_LEFT = 4,
    CURVE_RIGHT = 5,
    SBEND_LEFT = 6,
    SBEND_RIGHT = 7,
    SLOPE_UP_CURVE_LEFT = 8,
    SLOPE_UP_CURVE_RIGHT = 9,
    SLOPE_UP_IN_AND_OUT = 10,
    SLOPE_UP_IN_AND_OUT_SMALL = 11,
    _NONE = 255,
}

public enum TrackLandMode
{
    LAND = 0,
    BRIDGE = 1,
    BRIDGE_SUPPORT = 2,
    _NONE = 255,
}

/// <summary>
/// SBEND_LEFT and SBEND_RIGHT are 0 and 1 here but 6 and 7 in TrackID, so casting the integer from
/// one enum to the other yields a different piece. An unassigned field of this type reads as
/// SBEND_LEFT, not _NONE.
/// </summary>
public enum TrackSpecialMode
{
    SBEND_LEFT = 0,
    SBEND_RIGHT = 1,
    _NONE = 255,
}

public enum TrackStepMode
{
    /// <summary>
    /// Up and down alternate, so among these members an even value steps up and an odd value steps
    /// down, and each small variant is its normal step plus 2, e.g. SLOPE_STEP_DOWN 1 and
    /// SLOPE_STEP_DOWN_SMALL 3.
    /// </summary>
    SLOPE_STEP_UP = 0,
    SLOPE_STEP_DOWN = 1,
    SLOPE_STEP_UP_SMALL = 2,
    SLOPE_STEP_DOWN_SMALL = 3,
    _NONE = 255,
}

/// <summary>
/// Levels are zero-based: LEVEL_n has value n minus 1, so LEVEL_3 is 2 and the default 0 is
/// LEVEL_1. Adding 1 to step up a level turns LEVEL_5 (4) into 5, an unnamed value, and does not
/// apply to _NONE at 255.
/// </summary>
public enum TraderReputation
{
    LEVEL_1 = 0,
    LEVEL_2 = 1,
    LEVEL_3 = 2,
    LEVEL_4 = 3,
    LEVEL_5 = 4,
    _NONE = 255,
}

/// <summary>
/// Each of the three train enums here has one member at 0, which is also the default value of any
/// field of its type.
/// </summary>
public enum TrainEngineID
{
    COAL = 0,
}

public enum TrainHopperID
{
    BASIC_WOODEN = 0,
}

public enum TrainID
{
    STANDARD = 0,
}

/// <summary>
/// Three sources from 0 to 2 with no none member, so an unassigned field reads as BUILDING.
/// </summary>
public enum TransportConnectionRemovalSource
{
    BUILDING = 0,
    VEHICLE = 1,
    FLAG = 2,
}

/// <summary>
/// Outgoing is 0 and therefore the default; _Unset at 255 appears only where it is assigned
/// explicitly.
/// </summary>
public enum TransportRuleDirection
{
    Outgoing = 0,
    Incoming = 1,
    _Unset = 255,
}

/// <summary>
/// The blacklist kinds take 0 and 1 and the whitelist kinds take 2 and 3, so among real members a
/// value below 2 is a blacklist kind; _NONE at 255 lies outside both ranges.
/// </summary>
public enum TransportRuleType
{
    BLACKLIST_FULL = 0,
    BLACKLIST_EXCEPTSTORAGE = 1,
    WHITELIST_FULL = 2,
    WHITELIST_ONLY_STORAGE = 3,
    _NONE = 255,
}

/// <summary>
/// One real member at 0 and _None at 255, the same pattern as the track enums, so an unassigned
/// field reads as Brick.
/// </summary>
public enum TunnelID
{
    Brick = 0,
    _None = 255,
}

/// <summary>
/// Same pattern again: the default 0 is Default, and _None at 255 must be assigned on purpose.
/// </summary>
public enum TunnelSegmentID
{
    Default = 0,
    _None = 255,
}

/// <summary>
/// Values run without gaps from 0 to 89. Members prefixed T1_, T2_, T3_ and T5_ are interleaved
/// with unprefixed members instead of forming bands, e.g. T5_Init is 83 and
/// T1_PromptLumberjackBuilding is 84, so a numeric range does not pick out one prefix. Enable and
/// Disable pairs are not always adjacent or in one order: DisableResourcePanelClose 1 precedes its
/// Enable at 2, while EnableRoads 44 precedes DisableRoads 46.
/// </summary>
public enum TutorialActionType
{
    PromptGlobalStorageIcon = 0,
    DisableResourcePanelClose = 1,
    EnableResourcePanelClose = 2,
    PromptResourceOverviewButton = 3,
    PromptBuildButton = 4,
    PromptBuildWell = 5,
    HideEntityInfoPanel = 6,
    DisableGameSpeed = 7,
    EnableGameSpeed = 8,
    HideConstructionBlackoutDialogue = 9,
    HideEntityPanelBlackoutDialogue = 10,
    HideGlobalEnergyBlackoutDialogue = 11,
    HideAllUI = 12,
    T1_Init = 13,
    T1_MoveTopCentreToBottom = 14,
    ShowMainDialogue = 15,
    ShowRemindersUI = 16,
    ShowBottomLeftUI = 17,
    ShowBottomRightUI = 18,
    CloseItemInfoPanel = 19,
    DisableBuildingToggle = 20,
    EnableBuildingToggle = 21,
    DisableBuildings = 22,
    EnableAllBuildings = 23,
    EnableDestroyMode = 24,
    SetFilteredMinMaxBuildCoord = 25,
    ClearFilteredMinMaxBuildCoord = 26,
    SetHighlightBuildLocation = 27,
    ClearHighlightBuildLocation = 28,
    AddPathToVisibleBuildingsHash = 29,
    AddWellToVisibleBuildingsHash = 30,
    ReturnToSelectMode = 31,
    ToggleHotkeysOn = 32,
    SetFilteredRoadCoords = 33,
    SetFilteredPathCoords = 34,
    ClearFilteredRoadAndPathCoords = 35,
    AddResidenceToVisibleBuildingsHash = 36,
    AddResourceCollectorToVisibleBuildingsHash = 37,
    ShowGlobalEnergyBarUI = 38,
    EnableItemInfoConsumptionMenu = 39,
    DisableEntitySelection = 40,
    FilterEntityFirstResidence = 41,
    AddFishingHutToVisibleBuildingsHash = 42,
    AddLumberjackToVisibleBuildingsHash = 43,
    EnableRoads = 44,
    EnablePaths = 45,
    DisableRoads = 46,
    DisablePaths = 47,
    DisableLandRoutes = 48,
    EnableLandRoutes = 49,
    T2_Init = 50,
    T2_ShowTopLeft = 51,
    T2_ShowTopLeftButtons = 52,
    T2_EnableSpecialLookoutDistanceCheck = 53,
    T2_DisableSpecialLookoutDistanceCheck = 54,
    T2_EnableSpecialLookout2DistanceCheck = 55,
    T2_DisableSpecialLookout2DistanceCheck = 56,
    T2_EnableBuildingCountCheck = 57,
    T2_DisableBuildingCountCheck = 58,
    T2_SelectFoodCategoryGlobalStorage = 59,
    T2_Add3ResidencesToLimit = 60,
    T2_Add1WellToLimit = 61,
    AddLookoutToVisibleBuildingsHash = 62,
    UnlockBuildings = 63,
    T2_ShowProductionToggle = 64,
    T2_ReenableGlobalItemIcons = 65,
    AddSheepFarmToVisibleBuildingsHash = 66,
    AddStonecutterToVisibleBuildingsHash = 67,
    AddSawmillToVisibleBuildingsHash = 68,
    AddWeaverToVisibleBuildingsHash = 69,
    AddForestryToVisibleBuildingsHash = 70,
    AddFletcherToVisibleBuildingsHash = 71,
    AddWorkshopToVisibleBuildingsHash = 72,
    AddWatchtowerToVisibleBuildingsHash = 73,
    AddStorehouseToVisibleBuildingsHash = 74,
    AddMonumentToVisibleBuildingsHash = 75,
    T2_UnlockUpgradeMenu = 76,
    T2_UnlockUpgradeButton = 77,
    T2_RemoveBuildingLimits = 78,
    PromptScenarioButton = 79,
    PromptAdvisorButton = 80,
    T3_Init = 81,
    T3_AI_Attack = 82,
    T5_Init = 83,
    T1_PromptLumberjackBuilding = 84,
    T1_PromptStoneNaturalResource = 85,
    T1_ClearInWorldPrompt = 86,
    T1_CompleteTutorial = 87,
    T1_JumpToEntityPanelProductionTab = 88,
    PromptMissionInfoButton = 89,
}

/// <summary>
/// Values run without gaps from 0 to 214, so the default 0 is T1_Intro1, not _Empty at 187. Entries
/// sharing a prefix mostly sit together, with exceptions: T1_ForestryAllocateTiles_TaskAllocate is
/// 117 among T2_ members, and further T2_ and T3_ members come after _Empty from 188 onward.
/// </summary>
public enum TutorialDialogueID
{
    T1_Intro1 = 0,
    T1_Intro2 = 1,
    T1_KeyboardControls = 2,
    T1_KeyboardControls_TaskPan = 3,
    T1_KeyboardControls_TaskRotate = 4,
    T1_MouseControls = 5,
    T1_MouseControls_TaskPan = 6,
    T1_MouseControls_TaskZoom = 7,
    T1_MouseControls_TaskTilt = 8,
    T1_ResourceStorage = 9,
    T1_ResourceStorage2 = 10,
    T1_ResourceClickOverview = 11,
    T1_ResourceOverview = 12,
    T1_ResourceCloseOverview = 13,
    T1_BuildLumberjackHut = 14,
    T1_ExplainConstructionPanel = 15,
    T1_PlaceLumberjackHut = 16,
    T1_ExplainEntityConstruction = 17,
    T1_ExplainEntityConstructionPanel = 18,
    T1_RoadToLumberjackHut1 = 19,
    T1_RoadToLumberjackHut2 = 20,
    T1_RoadToLumberjackHut3 = 21,
    T1_RoadToLumberjackHut4 = 22,
    T1_WaitForLumberjackHutComplete = 23,
    T1_LumberjackHutConstructionComplete = 24,
    T1_LumberjackHutWaitForBot = 25,
    T1_ExplainEntityProductionPanel1 = 26,
    T1_ExplainEntityProductionPanel2 = 27,
    T1_BuildResidence0 = 28,
    T1_BuildResidence = 29,
    T1_ExplainResidenceConstructionPanel = 30,
    T1_PlaceResidence = 31,
    T1_ConnectResidence = 32,
    T1_ConnectResidence1 = 33,
    T1_WaitForResidenceConstruction = 34,
    T1_WaitForResidenceConstruction2 = 35,
    T1_BuildWell = 36,
    T1_ExplainPaths = 37,
    T1_BuildPath = 38,
    T1_BuildPathComplete = 39,
    T1_ExplainFood = 40,
    T1_BuildFishingHut = 41,
    T1_PlaceFishingHut = 42,
    T1_ConnectFishingHut = 43,
    T1_WaitForFishingHutConstruction = 44,
    T1_WatchFirstFish = 45,
    T1_ClickStoneDeposit = 46,
    T1_StoneDepositInfo = 47,
    T1_BuildWatchtower = 48,
    T1_ConnectWatchtower = 49,
    T1_BuildForestry = 50,
    T1_ForestryPlantTrees = 51,
    T1_ForestryPlantTreesComplete = 52,
    T1_WaitWatchtowerComplete = 53,
    T1_BuildSurfaceMine = 54,
    T1_SurfaceMineComplete = 55,
    T1_BuildMoreResidences = 56,
    T1_BuildSecondResidence = 57,
    T1_ResidenceFullySupplied = 58,
    T1_SpeedControls = 59,
    T1_SpeedControls_TaskButtons = 60,
    T1_SpeedControls_TaskSpeedUpDown = 61,
    T1_SpeedControls_TaskPause = 62,
    T1_ConnectAndWaitForLumberjackConstruction = 63,
    T1_ExplainGlobalEnergy1 = 64,
    T1_ExplainGlobalEnergy2 = 65,
    T1_ExplainGlobalEnergy2aa = 66,
    T1_ExplainGlobalEnergy2a = 67,
    T1_ExplainGlobalEnergy2b = 68,
    T1_ExplainGlobalEnergy3 = 69,
    T1_ExplainGlobalEnergy4 = 70,
    T1_ConnectSecondResidence = 71,
    T1_WaitForSecondResidenceConstruction = 72,
    T1_BuildAnotherFishingHut = 73,
    T1_TutorialComplete = 74,
    T1_TutorialComplete2 = 75,
    T2_Welcome = 76,
    T2_Welcome2 = 77,
    T2_Welcome2_TaskBuildResidences = 78,
    T2_Welcome2_TaskBuildWell = 79,
    T2_Welcome2_TaskBuildFishingHuts = 80,
    T2_Welcome2_TaskBuildLumberjack = 81,
    T2_Welcome3 = 82,
    T2_BuildLookout = 83,
    T2_BuildLookout_TaskBuildLookout = 84,
    T2_WaitForLookoutUnit = 85,
    T2_BuildLookout2a = 86,
    T2_BuildLookout2b = 87,
    T2_BuildLookout2b_TaskBuildLookout = 88,
    T2_BuildLookout2bPath1 = 89,
    T2_BuildLookout2bPath2 = 90,
    T2_BuildLookout2bPath2_TaskSplitPath = 91,
    T2_BuildLookout2bWait = 92,
    T2_BuildMoreResidences2 = 93,
    T2_BuildMoreResidences2b = 94,
    T2_BuildMoreResidences2c = 95,
    T2_BuildMoreResidences2c_TaskBuildResidences = 96,
    T2_CheckWaterBalance = 97,
    T2_CheckWaterBalance2 = 98,
    T2_ExplainWaterBalance = 99,
    T2_BuildAnotherWell = 100,
    T2_BuildAnotherWell_TaskBuild = 101,
    T2_BuildAnotherWellComplete = 102,
    T2_CheckFoodBalance = 103,
    T2_BuildSheepFarm = 104,
    T2_ConnectSheepFarm = 105,
    T2_BuildSheepFarm2 = 106,
    T2_BuildSheepFarm_TaskBuildSheepFarm = 107,
    T2_CreateSheepFarmFields = 108,
    T2_CreateSheepFarmFields_TaskFields = 109,
    T2_CreateSheepFarmFields2 = 110,
    T2_CreateSheepFarmFields3_Updated = 111,
    T2_SoloInstructions = 112,
    T2_SoloInstructions2 = 113,
    T2_BuildForestry = 114,
    T2_BuildForestry_TaskBuild = 115,
    T2_ForestryAllocateTiles = 116,
    T1_ForestryAllocateTiles_TaskAllocate = 117,
    T2_ForestryAllocateTilesSuccess = 118,
    T2_LumberjackAllocateTiles = 119,
    T2_LumberjackAllocateTiles_TaskAllocate = 120,
    T2_BuildStonecutter = 121,
    T2_BuildStonecutter_TaskBuild = 122,
    T2_StonecutterComplete = 123,
    T2_UpgradeResidence1 = 124,
    T2_UpgradeResidence2 = 125,
    T2_UpgradeResidence3 = 126,
    T2_UpgradeResidence3_TaskUpgrade = 127,
    T2_ResidenceUpgrading = 128,
    T2_ResidenceUpgraded = 129,
    T2_BuildSawmill = 130,
    T2_BuildSawmill_TaskBuild = 131,
    T2_BuildSecondLumberjack = 132,
    T2_BuildSecondLumberjack_TaskBuild = 133,
    T2_SecondLumberjackComplete = 134,
    T2_BuildWeaver = 135,
    T2_BuildWeaver_TaskBuild = 136,
    T2_SwitchToWool = 137,
    T2_SwitchToWool_TaskSwitchWool = 138,
    T2_BuildMonument = 139,
    T2_BuildMonument_Task = 140,
    T2_TutorialComplete = 141,
    T2_TutorialComplete2 = 142,
    T3_Intro = 143,
    T3_Intro2 = 144,
    T3_Intro2Task = 145,
    T3_FirstContact = 146,
    T3_FirstContactTask = 147,
    T3_ArrowProduction1 = 148,
    T3_ArrowProduction2 = 149,
    T3_ArrowProduction3 = 150,
    T3_ResearchUpgrade = 151,
    T3_ResearchUpgradeTask = 152,
    T3_ResearchUpgradeComplete = 153,
    T3_WarDeclared1 = 154,
    T3_WarDeclared2 = 155,
    T3_Win = 156,
    T3_TutorialComplete = 157,
    T3_TutorialComplete2 = 158,
    T4_Intro = 159,
    T4_Intro2 = 160,
    T4_Intro2_Task1 = 161,
    T4_Intro2_Task2 = 162,
    T4_Boat = 163,
    T4_BoatTask = 164,
    T4_ColonyExpedition = 165,
    T4_ColonyExpedition_Task = 166,
    T4_AssignBoat = 167,
    T4_AssignBoat_Task = 168,
    T4_ExpeditionBoatLoading = 169,
    T4_ExpeditionBoatLoading_Task = 170,
    T4_ExpeditionBoatGo = 171,
    T4_ExpeditionBoatGo_Task = 172,
    T4_ExpeditionBoatGo2 = 173,
    T4_ExpeditionBoatGo2_Task = 174,
    T4_NewHarbour1 = 175,
    T4_NewHarbour2 = 176,
    T4_NewHarbour3 = 177,
    T5_Intro = 178,
    T5_Build_Road1 = 179,
    T5_Build_Road2 = 180,
    T5_Build_Road2_Task = 181,
    T5_Build_Road2_Complete = 182,
    T5_Build_Residence = 183,
    T5_Build_Residence_Task = 184,
    T5_Build_Residence_Complete = 185,
    T5_Build_Residence_Complete2 = 186,
    _Empty = 187,
    T2_OnResearchComplete2a = 188,
    T2_OnResearchComplete2b = 189,
    T2_OnResearchComplete2c = 190,
    T3_Welcome = 191,
    T3_FakeEnd = 192,
    /// <summary>
    /// The _Overlay_ entries form one run from 193 to 210; T2_SoloInstructionsB1 to B4 follow at
    /// 211 to 214 rather than sitting beside T2_SoloInstructions and T2_SoloInstructions2 at 112
    /// and 113.
    /// </summary>
    _Overlay_ShaftMineCanConstruct = 193,
    _Overlay_HostileColony = 194,
    _Overlay_UnderAttack = 195,
    _Overlay_WatchtowerCapture = 196,
    _Overlay_WatchtowerLost = 197,
    _Overlay_FirstBoatConstructed = 198,
    _Overlay_FirstExpeditionLoaded = 199,
    _Overlay_FirstBoatRouteCreated = 200,
    _Overlay_CoalDiscovered = 201,
    _Overlay_WatchtowerUpgrade = 202,
    _Overlay_SurfaceMineUpgrade = 203,
    _Overlay_ResidenceUpgraded = 204,
    _Overlay_WorkshopUpgraded = 205,
    _Overlay_ResearchedMining = 206,
    _Overlay_ShaftMineMiningNotResearched = 207,
    _Overlay_ShaftMineUnlock = 208,
    _Overlay_SurfaceMineUpgraded = 209,
    _Overlay_GeneralBuildingUpgrade = 210,
    T2_SoloInstructionsB1 = 211,
    T2_SoloInstructionsB2 = 212,
    T2_SoloInstructionsB3 = 213,
    T2_SoloInstructionsB4 = 214,
}

/// <summary>
/// Value type pairing an overlay shape with a Unity Color; its default holds _None and a Color with
/// all four channels 0. As a struct, a copy taken from a List or into a local keeps field edits to
/// itself, and the stored element changes only when the copy is assigned back.
/// </summary>
public struct TerrainOverlayInstance
{
    public TerrainOverlayId overlayId;
    public Color col;
}
