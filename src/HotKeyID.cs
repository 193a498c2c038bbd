/*
 * Numbers each bindable hotkey action and gives it a Description that holds its display label.
 * Construction, selection, toggle and camera actions count up implicitly from 0
 * (ConstructionBuildRoads) to 47 (CameraZoomOut). Later groups, such as game speed, custom views,
 * map editor tools and debug actions, start at explicit values. Because most values depend on
 * declaration order, inserting a member inside a run shifts every later implicit member of that
 * run. All values fit in a byte, with the highest markers at 253 to 255.
 */
using System.ComponentModel;

public enum HotKeyID
{
    [Description("Roads")]ConstructionBuildRoads,
    [Description("Residential Buildings")]ConstructionBuildCatResidential,
    [Description("Current Building")]ConstructionBuild,
    [Description("Current Removal")]ConstructionRemove,
    [Description("God Sculpt")]ConstructionSculpt,
    [Description("Flip")]ConstructionFlip,
    [Description("Height Adjust")]ConstructionHeightAdjust,
    [Description("Rotate")]ConstructionRotate,
    [Description("Paths")]ConstructionBuildPaths,
    /// <summary>
    /// Food (1) is 9, while Food (2) is 29 further down, because values follow declaration order
    /// rather than category.
    /// </summary>
    [Description("Food (1)")]ConstructionBuildCatFood1,
    [Description("Production")]ConstructionBuildCatProduction,
    [Description("Natural Resource Extraction")]ConstructionBuildCatResourceCollection,
    [Description("Military")]ConstructionBuildCatMilitary,
    [Description("Transport")]ConstructionBuildCatTransport,
    [Description("Storage")]ConstructionBuildCatStorage,
    /// <summary>
    /// The label shows "Wonders" even though the member name says Research, so the UI text comes
    /// from the Description rather than the name.
    /// </summary>
    [Description("Wonders")]ConstructionBuildCatResearch,
    [Description("Special")]ConstructionBuildCatSpecial,
    [Description("Building Level Change")]ConstructionChangeLevel,
    [Description("Remove Skip Warning")]RemoveSkipWarning,
    /// <summary>
    /// This is 19, separate from ConstructionRemove at 3, and the two have different labels.
    /// </summary>
    [Description("Remove Building / Road / Land Route / Field")]ConstructionDismantle,
    [Description("Upgrade Current Building")]SelectionUpgrade,
    [Description("Track Item")]SelectionTrack,
    [Description("Toggle Prioritisation")]SelectionTogglePrioritisation,
    [Description("Copy Settings")]SelectionCopySettings,
    [Description("Paste Settings")]SelectionPasteSettings,
    [Description("Show / Hide Map")]ToggleMap,
    [Description("Show / Hide Research Tree")]ToggleTechPanel,
    [Description("Hide / Show Game UI")]ToggleScreenshotMode,
    [Description("Take Postcard Photo")]TogglePostcardCapture,
    /// <summary>
    /// Its value is 29, so it falls between TogglePostcardCapture (28) and CameraPanLeft (30).
    /// </summary>
    [Description("Food (2)")]ConstructionBuildCatFood2,
    [Description("Pan Left")]CameraPanLeft,
    [Description("Pan Right")]CameraPanRight,
    [Description("Pan Forward")]CameraPanForward,
    [Description("Pan Back")]CameraPanBack,
    [Description("Rotate Left")]CameraRotateLeft,
    [Description("Rotate Right")]CameraRotateRight,
    [Description("Go to Headquarters")]CameraReturnToHeadquarters,
    [Description("Fast Pan")]CameraFastPan,
    /// <summary>
    /// The second set of pan keys runs from 38 to 42, right after CameraFastPan at 37.
    /// </summary>
    [Description("Pan Left 2")]CameraPanLeft2,
    [Description("Pan Right 2")]CameraPanRight2,
    [Description("Pan Forward 2")]CameraPanForward2,
    [Description("Pan Back 2")]CameraPanBack2,
    [Description("Fast Pan 2")]CameraFastPan2,
    [Description("Tilt Up")]CameraTiltUp,
    [Description("Tilt Down")]CameraTiltDown,
    [Description("Go to Last Notification")]CameraGoToLastNotification,
    [Description("Zoom In")]CameraZoomIn,
    [Description("Zoom Out")]CameraZoomOut,
    /// <summary>
    /// The explicit 51 leaves 48 to 50 unused after CameraZoomOut (47), and Decrease and Pause
    /// follow as 52 and 53.
    /// </summary>
    [Description("Speed Up")]GameSpeedIncrease = 51,
    [Description("Slow Down")]GameSpeedDecrease,
    [Description("Pause")]GameSpeedPause,
    /// <summary>
    /// The custom views run from 60 to 68, so CustomViewN equals 59 + N; for example, CustomView4
    /// is 63.
    /// </summary>
    [Description("Custom View 1")]CustomView1 = 60,
    [Description("Custom View 2")]CustomView2,
    [Description("Custom View 3")]CustomView3,
    [Description("Custom View 4")]CustomView4,
    [Description("Custom View 5")]CustomView5,
    [Description("Custom View 6")]CustomView6,
    [Description("Custom View 7")]CustomView7,
    [Description("Custom View 8")]CustomView8,
    [Description("Custom View 9")]CustomView9,
    /// <summary>
    /// It is pinned at 70, which leaves 69 unused after CustomView9 (68).
    /// </summary>
    [Description("Fixed Coordinate System")]ShowGridCoord = 70,		// Custom Addition.
    /// <summary>
    /// The map editor adjustments take 100 to 104, ending with MapEditorChangeYPosition.
    /// </summary>
    [Description("Map Editor: Change Brush Size")]MapEditorChangeBrushSize = 100,
    [Description("Map Editor: Change Area Flow")]MapEditorChangeFlow,
    [Description("Map Editor: Change Scale")]MapEditorChangeScale,
    [Description("Map Editor: Change Rotation")]MapEditorChangeRotation,
    [Description("Map Editor: Change Y Position")]MapEditorChangeYPosition,
    /// <summary>
    /// The map editor tool selections take 120 to 126, ending with MapEditorSelectRemoveBrush.
    /// </summary>
    [Description("Map Editor: Select God Sculpt")]MapEditorSelectGodSculpt = 120,
    [Description("Map Editor: Select Paint Terrain")]MapEditorSelectPaintTerrain,
    [Description("Map Editor: Select Paint Flora")]MapEditorSelectPaintFlora,
    [Description("Map Editor: Select Paint Mountains")]MapEditorSelectPaintMoutainMines,
    [Description("Map Editor: Select Paint Natural Resources")]MapEditorSelectPaintNaturalResources,
    [Description("Map Editor: Select Paint Fish")]MapEditorSelectFish,
    [Description("Map Editor: Select Remove Brush")]MapEditorSelectRemoveBrush,
    /// <summary>
    /// The overlay display type is 130, and the colour type follows as 131.
    /// </summary>
    [Description("Fixed Coordinate System: Change Overlay Display Type")]ToggleFixedCoordOverlayDisplayType = 130,		// Custom Addition.
    [Description("Fixed Coordinate System: Change Overlay Display Colour")]ToggleFixedCoordOverlayColourType,		// Custom Addition.
    /// <summary>
    /// Debug1 is 200, and DebugClearConsole follows as 201.
    /// </summary>
    [Description("Debug1")]Debug1 = 200,
    [Description("Clear Console")]DebugClearConsole,
    /// <summary>
    /// _BANNED, _SEP and _NONE take 253, 254 and 255 and have no Description label.
    /// </summary>
    _BANNED = 253,
    _SEP = 254,
    _NONE = 255
}
