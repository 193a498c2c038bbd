/*
 * Turns each frame's mouse and keyboard input into camera moves, hotkey actions and calls on the
 * active input state, for both the game and the map editor. CustomUpdate skips the whole frame
 * while input is disabled, a text field has focus or a window is open. Otherwise it raycasts the
 * UI, runs right-drag panning, middle-drag orbiting and edge panning, dispatches hotkeys, then
 * raycasts the terrain and passes the hit to the current InputBaseState. Awake builds one state
 * object per registered InputMode. SwitchInputMode exits the old state, enters the new one,
 * rebuilds the terrain collision mask and raises onInputModeUpdated. InitGame must run before
 * CustomUpdate, because it supplies the camera and the starting state.
 */
using System;
using System.Collections.Generic;
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Reached through the static instance set in Awake. Other code reads the per-frame results through
/// the public get-only properties.
/// </summary>
public class InputManager : BaseMonoBehaviour
{
	/// <summary>
	/// Set alongside currentHighlightFloorTileLayer. WALL means the terrain ray hit a wall
	/// collider; LAYER covers floor and water hits.
	/// </summary>
	public enum HitType : int
	{
		LAYER = 0,
		WALL = 1
	}

	public enum InputMode
	{
		SELECT,
		BUILD,
		ROAD,
		TRACK,
		SCULPT,
		TEST,
		FLORA_PAINT,
		GOD_SCULPT,
		GOD_PAINT,
		STRUCTURE,
		ROAD_BRIDGE,
		REMOVE,
		FLAG_BUILDING,
		BOAT_NAVIGATION,
		BUILD_SINGLE,
		GOD_PAINT_TERRAIN,
		GOD_PAINT_NATURAL_RESOURCES,
		GOD_PAINT_FLORA,
		SCENARIO_PLAYER_START_POSITION,
		GOD_PAINT_CLIFFS,
		GOD_BLOCK_SCULPT,
		GOD_PAINT_WATER,
		BUILDING_LAYER_PRIORITY,
		GOD_CLEAR_ENTITIES,
		PATH,
		GOD_PAINT_MOUNTAIN_MINES,
		GOD_PAINT_FISH,
		GOD_PAINT_ICE,
		SCOUT,
		GOD_SELECT,
		SCULPT_RESET,
		GOD_PAINT_DETAIL,
		SCULPT_SIDE_MATCH,
		SELECT_ENTITY,
		SCULPT_WHOLE,
		SCULPT_CORNER,
		PLACE_SIGNAL,
		DECONSTRUCT,
		TRAIN_TUNNEL,
		GOD_PAINT_CRASHED_COLONY_SHIPS,
		GOD_PAINT_RUNESTONES
	}

	/// <summary>
	/// PAN blocks middle-drag rotation and all keyboard handling until mouse buttons 0, 1 and 2 are
	/// all released, which resets the mode to NONE.
	/// </summary>
	private enum MouseMode
	{
		NONE,
		PAN,
		ROTATION
	}

	/// <summary>
	/// Each input state reports one of these, and SetCollisionMask turns it into
	/// terrainCollisionLayerMask.
	/// </summary>
	public enum TerrainHitMode
	{
		BOTH,
		WATER,
		LAND
	}

	/// <summary>
	/// Assigned in Awake and cleared in OnDestroy.
	/// </summary>
	public static InputManager instance;

	/// <summary>
	/// Cached in InitGame and used only to pick the keyboard branch; RevertToSelectMode and the
	/// overlay toggles read Game.instance.mode live instead.
	/// </summary>
	private Game.Mode gameMode;

	public const float DOUBLE_CLICK_TIME = 0.3f;

	/// <summary>
	/// When false, the whole keyboard block is skipped, but panning, edge panning and the state
	/// update still run.
	/// </summary>
	public bool areKeysAvailable = true;

	private bool isEdgePanningOn = true;

	/// <summary>
	/// User sensitivity. It is multiplied by the fixed master factor below, so the defaults give
	/// 0.5 * 0.8 = 0.4.
	/// </summary>
	private float edgePanningFactor = 0.5f;

	private float edgePanningMasterFactor = 0.8f;

	private Camera cam;

	/// <summary>
	/// These layer indices are resolved by name in Awake. They are used both to build terrain
	/// bitmasks and to classify the frontmost UI raycast hit.
	/// </summary>
	private int landLayer;

	private int wallLayer;

	private int waterLayer;

	private int uiLayer;

	private int uiOverlayLayer;

	private int uiPanelBackgroundLayer;

	private int uiPanelBackgroundLayer2;

	/// <summary>
	/// Set when a right press closed a draggable panel, so that the matching right release does not
	/// also cancel the input state. It is cleared on that release.
	/// </summary>
	private bool hasClosedPanel;

	/// <summary>
	/// True only from a pan-button press made while WindowManager is NORMAL until its release; drag
	/// panning requires it.
	/// </summary>
	private bool hasStartedDragScrolling;

	/// <summary>
	/// A single flag shared by the intro, game-complete and first-person toggles below.
	/// </summary>
	private bool isEnabled = true;

	public InputBaseState currentInputState;

	/// <summary>
	/// Written on each left press, not on release, so a double click is two presses less than 0.3 s
	/// apart.
	/// </summary>
	private float lastLeftMouseUpTime;

	private float lastMiddleMouseDownTime;

	/// <summary>
	/// Right button pans and middle button rotates.
	/// </summary>
	private int panMouseButtonId = 1;

	private int rotateMouseButtonId = 2;

	/// <summary>
	/// Filled once in Awake. Modes without an entry cannot be looked up.
	/// </summary>
	private Dictionary<InputMode, InputBaseState> inputStateDict = new Dictionary<InputMode, InputBaseState>();

	/// <summary>
	/// Reused every frame by EventSystem.RaycastAll to avoid allocating a new list.
	/// </summary>
	private List<RaycastResult> results = new List<RaycastResult>();

	private Vector3 rightMouseDownStartPos;

	/// <summary>
	/// Screen position of the rotate press, used for the 10-pixel threshold before orbiting starts.
	/// </summary>
	private Vector3 middleMouseDownStartPos;

	/// <summary>
	/// Orbit pivot: the ground-plane point under the screen centre at the moment the rotate button
	/// is pressed. If that ray misses the plane, the previous pivot is kept.
	/// </summary>
	private Vector3 fixedCentrePosition;

	private bool wasPrevOverGameObject;

	private MouseMode mouseMode;

	/// <summary>
	/// Ground point under the cursor on the previous pan frame. Its difference from the current
	/// point gives the pan delta.
	/// </summary>
	private Vector3 _previousWorldPosition;

	/// <summary>
	/// Updated every frame even when not rotating, so the first orbit frame uses only one frame's
	/// mouse motion.
	/// </summary>
	private Vector3 previousMousePosition;

	[HideInInspector]
	public bool isDragScrolling;

	[HideInInspector]
	public bool isRotateViewing;

	/// <summary>
	/// Sign multipliers for the orbit deltas. They stay 0 until OnMiddleMouseInversionChanged runs,
	/// which InitGame calls.
	/// </summary>
	private int middleMouseXInversionFactor;

	private int middleMouseYInversionFactor;

	/// <summary>
	/// Time of the last single-step taken while paused, used to throttle the held-key stepping.
	/// </summary>
	private float lastPauseStep;

	/// <summary>
	/// Created in Start, so it needs EventSystem.current to exist by then. Only its position is
	/// updated per frame.
	/// </summary>
	private PointerEventData pointerData;

	/// <summary>
	/// Shared raycast hit, overwritten by each call to GetTerrainPointAtScreenPosition.
	/// </summary>
	private RaycastHit hit;

	/// <summary>
	/// True when the frontmost UI hit is on the UI, either panel background or overlay layer.
	/// isOverBlockingPanelUI is the same test without the overlay layer.
	/// </summary>
	public bool isOverBlockingUI { get; private set; }

	public bool isOverBlockingPanelUI { get; private set; }

	/// <summary>
	/// Recomputed near the end of CustomUpdate. It is null when the terrain ray misses or the
	/// cursor is over panel UI.
	/// </summary>
	public FloorTileLayer currentHighlightFloorTileLayer { get; private set; }

	public HitType currentFloorTileLayerHitType { get; private set; }

	/// <summary>
	/// Layer of the frontmost UI raycast hit, or 0 when the UI raycast hits nothing.
	/// </summary>
	public int currentMouseLayer { get; private set; }

	public int terrainCollisionLayerMask { get; private set; }

	/// <summary>
	/// Raised with (new mode, previous mode). It is set to null on UnInitGame and OnDestroy, which
	/// drops every subscriber.
	/// </summary>
	public static event Action<InputMode, InputMode> onInputModeUpdated;

	/// <summary>
	/// Runs before InitGame. It resolves layers, builds every state object once and subscribes to
	/// settings events so that later changes apply live.
	/// </summary>
	private void Awake()
	{
		instance = this;
		landLayer = LayerMask.NameToLayer("Floor");
		wallLayer = LayerMask.NameToLayer("Wall");
		waterLayer = LayerMask.NameToLayer("CustomWater");
		uiLayer = LayerMask.NameToLayer("UI");
		uiOverlayLayer = LayerMask.NameToLayer("UI_Overlay");
		uiPanelBackgroundLayer = LayerMask.NameToLayer("UI_PanelBackground");
		uiPanelBackgroundLayer2 = LayerMask.NameToLayer("UI_Layer2");
		// Each state receives its own mode and a flag that is true only for TEST. FLORA_PAINT,
		// GOD_PAINT and GOD_PAINT_CLIFFS get no entry, so switching to them throws
		// KeyNotFoundException.
		inputStateDict[InputMode.SELECT] = new InputSelectState(InputMode.SELECT, false);
		inputStateDict[InputMode.GOD_SELECT] = new InputGodSelectState(InputMode.GOD_SELECT, false);
		inputStateDict[InputMode.BUILD] = new InputBuildState(InputMode.BUILD, false);
		inputStateDict[InputMode.ROAD] = new InputRoadState(InputMode.ROAD, false);
		inputStateDict[InputMode.TRACK] = new InputTrackState(InputMode.TRACK, false);
		inputStateDict[InputMode.SCULPT] = new InputSculptState(InputMode.SCULPT, false);
		inputStateDict[InputMode.TEST] = new InputTestState(InputMode.TEST, true);
		inputStateDict[InputMode.GOD_SCULPT] = new InputGodSculptState(InputMode.GOD_SCULPT, false);
		inputStateDict[InputMode.STRUCTURE] = new InputStructureState(InputMode.STRUCTURE, false);
		inputStateDict[InputMode.ROAD_BRIDGE] = new InputRoadBridgeState(InputMode.ROAD_BRIDGE, false);
		inputStateDict[InputMode.REMOVE] = new InputRemoveState(InputMode.REMOVE, false);
		inputStateDict[InputMode.FLAG_BUILDING] = new InputFlagBuildingState(InputMode.FLAG_BUILDING, false);
		inputStateDict[InputMode.BOAT_NAVIGATION] = new InputBoatNavigationState(InputMode.BOAT_NAVIGATION, false);
		inputStateDict[InputMode.BUILD_SINGLE] = new InputBuildSingleState(InputMode.BUILD_SINGLE, false);
		inputStateDict[InputMode.GOD_PAINT_TERRAIN] = new InputGodPaintTerrainState(InputMode.GOD_PAINT_TERRAIN, false);
		inputStateDict[InputMode.GOD_PAINT_NATURAL_RESOURCES] = new InputGodPaintNaturalResourcesState(InputMode.GOD_PAINT_NATURAL_RESOURCES, false);
		inputStateDict[InputMode.GOD_PAINT_FLORA] = new InputGodPaintFloraState(InputMode.GOD_PAINT_FLORA, false);
		inputStateDict[InputMode.SCENARIO_PLAYER_START_POSITION] = new InputScenarioPlayerStartPositionState(InputMode.SCENARIO_PLAYER_START_POSITION, false);
		inputStateDict[InputMode.GOD_BLOCK_SCULPT] = new InputGodBlockSculptState(InputMode.GOD_BLOCK_SCULPT, false);
		inputStateDict[InputMode.GOD_PAINT_WATER] = new InputGodPaintWaterState(InputMode.GOD_PAINT_WATER, false);
		inputStateDict[InputMode.BUILDING_LAYER_PRIORITY] = new InputBuildingLayerPriorityState(InputMode.BUILDING_LAYER_PRIORITY, false);
		inputStateDict[InputMode.GOD_CLEAR_ENTITIES] = new InputGodClearEntitiesState(InputMode.GOD_CLEAR_ENTITIES, false);
		inputStateDict[InputMode.PATH] = new InputPathState(InputMode.PATH, false);
		inputStateDict[InputMode.GOD_PAINT_MOUNTAIN_MINES] = new InputGodPaintMountainMineState(InputMode.GOD_PAINT_MOUNTAIN_MINES, false);
		inputStateDict[InputMode.GOD_PAINT_FISH] = new InputGodPaintWaterContentState(InputMode.GOD_PAINT_FISH, false);
		inputStateDict[InputMode.GOD_PAINT_ICE] = new InputGodPaintIceState(InputMode.GOD_PAINT_ICE, false);
		inputStateDict[InputMode.SCOUT] = new InputScoutState(InputMode.SCOUT, false);
		inputStateDict[InputMode.SCULPT_RESET] = new InputSculptResetState(InputMode.SCULPT_RESET, false);
		inputStateDict[InputMode.GOD_PAINT_DETAIL] = new InputGodPaintDetailState(InputMode.GOD_PAINT_DETAIL, false);
		inputStateDict[InputMode.SCULPT_SIDE_MATCH] = new InputSculptSideResetState(InputMode.SCULPT_SIDE_MATCH, false);
		inputStateDict[InputMode.SELECT_ENTITY] = new InputSelectEntityState(InputMode.SELECT_ENTITY, false);
		inputStateDict[InputMode.SCULPT_WHOLE] = new InputSculptWholeState(InputMode.SCULPT_WHOLE, false);
		inputStateDict[InputMode.SCULPT_CORNER] = new InputSculptCornerState(InputMode.SCULPT_CORNER, false);
		inputStateDict[InputMode.PLACE_SIGNAL] = new InputPlaceSignalState(InputMode.PLACE_SIGNAL, false);
		inputStateDict[InputMode.DECONSTRUCT] = new InputDeconstructState(InputMode.DECONSTRUCT, false);
		inputStateDict[InputMode.TRAIN_TUNNEL] = new InputTrainTunnelState(InputMode.TRAIN_TUNNEL, false);
		inputStateDict[InputMode.GOD_PAINT_CRASHED_COLONY_SHIPS] = new InputGodPaintCrashColonyShipsState(InputMode.GOD_PAINT_CRASHED_COLONY_SHIPS, false);
		inputStateDict[InputMode.GOD_PAINT_RUNESTONES] = new InputGodPaintRunestonesState(InputMode.GOD_PAINT_RUNESTONES, false);
		// These handlers only store values. InitGame also calls them directly with the current
		// user settings, so the fields are correct before any event fires.
		GameEventAggregator.Listen(this, "edgePanningChanged", (Action<bool>)OnSetEdgePanning);
		GameEventAggregator.Listen(this, "edgePanningSensitivityChanged", (Action<float>)OnEdgePanningSensitivityChanged);
		GameEventAggregator.Listen(this, "middleMouseInversionChanged", (Action<bool, bool>)OnMiddleMouseInversionChanged);
		GameEventAggregator.Listen(this, "mousePanRotateChanged", (Action<bool>)OnMousePanRotateChanged);
	}

	private void Start()
	{
		pointerData = new PointerEventData(EventSystem.current);
	}

	~InputManager()
	{
		Debug.Log("#FINALIZE# finalise IputManager");
	}

	/// <summary>
	/// Must run before CustomUpdate, because it supplies the camera the raycasts and camera moves
	/// use.
	/// </summary>
	public void InitGame(Game game)
	{
		Debug.Log("InputManager.InitGame");
		isEnabled = true;
		cam = CameraManager.instance.cam;
		gameMode = game.mode;
		foreach (KeyValuePair<InputMode, InputBaseState> entry in inputStateDict)
		{
			entry.Value.InitGame();
		}
		// SELECT is assigned and entered directly, with no Exit on whatever was current before.
		// RevertToSelectMode then does nothing in GAME mode and otherwise exits SELECT and enters
		// GOD_SELECT.
		currentInputState = inputStateDict[InputMode.SELECT];
		SetCollisionMask(currentInputState.GetTerrainHitMode());
		currentInputState.Enter();
		RevertToSelectMode();
		// Applies the stored user preferences through the same handlers the settings events use.
		OnSetEdgePanning(ProjectRomeUser.me.isEdgePanEnabled);
		OnEdgePanningSensitivityChanged(ProjectRomeUser.me.edgePanSensitivityFactor);
		OnMiddleMouseInversionChanged(ProjectRomeUser.me.isMiddleMouseInvertedX, ProjectRomeUser.me.isMiddleMouseInvertedY);
		OnMousePanRotateChanged(ProjectRomeUser.me.isMousePanRotateSwapped);
	}

	/// <summary>
	/// Drops the camera, the highlight and all mode-change subscribers, and lets every state
	/// release its per-game data. The state objects themselves are kept for the next InitGame.
	/// </summary>
	public void UnInitGame()
	{
		cam = null;
		InputManager.onInputModeUpdated = null;
		currentHighlightFloorTileLayer = null;
		foreach (KeyValuePair<InputMode, InputBaseState> entry in inputStateDict)
		{
			entry.Value.UnInitGame();
		}
	}

	private void OnDestroy()
	{
		InputManager.onInputModeUpdated = null;
		instance = null;
	}

	/// <summary>
	/// Throws KeyNotFoundException for a mode with no registered state, and InvalidCastException if
	/// T does not match that state's type.
	/// </summary>
	public T GetInputState<T>(InputMode mode) where T : InputBaseState
	{
		return (T)inputStateDict[mode];
	}

	public void SwitchInputMode(InputMode newMode)
	{
		// Re-selecting the active mode is a no-op: no Exit or Enter and no event.
		if (currentInputState.inputMode == newMode)
		{
			return;
		}
		InputMode inputMode = currentInputState.inputMode;
		// The lookup happens before Exit, so an unregistered mode throws while the old state is
		// still active and intact.
		InputBaseState inputBaseState = inputStateDict[newMode];
		currentInputState.Exit();
		currentInputState = inputBaseState;
		currentInputState.Enter();
		// The mask is set after Enter, from the new state's TerrainHitMode, so later terrain
		// raycasts use the new state's layers.
		SetCollisionMask(currentInputState.GetTerrainHitMode());
		if (GameUI.instance.alertPanelUI.gameObject.activeSelf)
		{
			GameUI.instance.alertPanelUI.Close();
		}
		if (InputManager.onInputModeUpdated != null)
		{
			// Subscribers receive (new, old); the old mode was captured before the swap.
			InputManager.onInputModeUpdated(currentInputState.inputMode, inputMode);
		}
	}

	/// <summary>
	/// Uses the live game mode. Any mode other than GAME, such as the map editor, reverts to
	/// GOD_SELECT.
	/// </summary>
	public void RevertToSelectMode()
	{
		if (Game.instance.mode == Game.Mode.GAME)
		{
			SwitchInputMode(InputMode.SELECT);
		}
		else
		{
			SwitchInputMode(InputMode.GOD_SELECT);
		}
	}

	/// <summary>
	/// Builds a bitmask from layer indices. For a hypothetical land layer 8 and wall layer 9, LAND
	/// gives (1&lt;&lt;8)|(1&lt;&lt;9) = 768.
	/// </summary>
	public void SetCollisionMask(TerrainHitMode newTerrainHitMode)
	{
		switch (newTerrainHitMode)
		{
		case TerrainHitMode.WATER:
			terrainCollisionLayerMask = 1 << waterLayer;
			break;
		case TerrainHitMode.LAND:
			terrainCollisionLayerMask = (1 << landLayer) | (1 << wallLayer);
			break;
		case TerrainHitMode.BOTH:
			terrainCollisionLayerMask = (1 << landLayer) | (1 << wallLayer) | (1 << waterLayer);
			break;
		}
	}

	/// <summary>
	/// Casts a ray of at most 4000 units against the current terrain mask. On a miss every out
	/// value is zeroed and false is returned.
	/// </summary>
	public bool GetTerrainPointAtScreenPosition(Vector3 screenPosition, out Vector3 position, out float dist, out int layer)
	{
		Ray ray = cam.ScreenPointToRay(screenPosition);
		if (Physics.Raycast(ray, out hit, 4000f, terrainCollisionLayerMask) && (bool)hit.transform)
		{
			position = hit.point;
			dist = hit.distance;
			layer = hit.transform.gameObject.layer;
			return true;
		}
		position = Vector3.zero;
		dist = 0f;
		layer = 0;
		return false;
	}

	/// <summary>
	/// Intersects the render ground plane, a mathematical plane rather than a collider, so it also
	/// works where no terrain collider exists. On a miss resultPos is left unchanged, but
	/// Plane.Raycast still writes rayDistance.
	/// </summary>
	private bool GetGroundPlanePointAtScreenPosition(Vector3 screenPoint, ref Vector3 resultPos, ref float rayDistance)
	{
		Ray ray = cam.ScreenPointToRay(screenPoint);
		if (GameRender.instance.floorRender.groundPlane.Raycast(ray, out rayDistance))
		{
			resultPos = ray.GetPoint(rayDistance);
			return true;
		}
		return false;
	}

	private void OnSetEdgePanning(bool isOn)
	{
		isEdgePanningOn = isOn;
	}

	private void OnEdgePanningSensitivityChanged(float val)
	{
		edgePanningFactor = val;
	}

	/// <summary>
	/// X becomes 1 when inverted and -1 otherwise, while Y becomes -1 when inverted and 1
	/// otherwise. Both multiply deltas taken as previous minus current mouse position.
	/// </summary>
	private void OnMiddleMouseInversionChanged(bool isMiddleMouseXInverted, bool isMiddleMouseYInverted)
	{
		middleMouseXInversionFactor = (isMiddleMouseXInverted ? 1 : (-1));
		middleMouseYInversionFactor = (isMiddleMouseYInverted ? (-1) : 1);
	}

	private void OnMousePanRotateChanged(bool isSwapped)
	{
		panMouseButtonId = 1;
		rotateMouseButtonId = 2;
	}

	/// <summary>
	/// These pairs all write the one isEnabled flag, so calling any Clear method re-enables input
	/// whatever the other calls left set.
	/// </summary>
	public void StartIntroSequence()
	{
		isEnabled = false;
	}

	public void ClearIntroSequence()
	{
		isEnabled = true;
	}

	public void OnGameComplete()
	{
		isEnabled = false;
	}

	public void ClearGameComplete()
	{
		isEnabled = true;
	}

	public void OnFirstPersonViewMode()
	{
		isEnabled = false;
	}

	public void ClearTrainViewMode()
	{
		isEnabled = true;
	}

	/// <summary>
	/// Must be called once per frame by its owner. Each early return below skips everything,
	/// including the state's Update.
	/// </summary>
	public void CustomUpdate()
	{
		if (!isEnabled)
		{
			return;
		}
		// While a TMP or legacy input field has focus, typed keys must not reach hotkeys or the
		// camera.
		if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>() != null)
		{
			return;
		}
		if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.InputField>() != null)
		{
			return;
		}
		// Any open window suppresses all input handling for the frame.
		if (WindowManager.instance.currentWindowCount > 0)
		{
			return;
		}
		bool isShiftHeld = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
		pointerData.position = Input.mousePosition;
		// RaycastAll sorts its hits front to back, so results[0] is the topmost UI element under
		// the cursor.
		EventSystem.current.RaycastAll(pointerData, results);
		isOverBlockingUI = false;
		isOverBlockingPanelUI = false;
		currentMouseLayer = 0;
		if (results.Count > 0)
		{
			currentMouseLayer = results[0].gameObject.layer;
			// A right press over a panel background closes the first such panel found, and only
			// that one.
			if (Input.GetMouseButtonDown(1))
			{
				for (int i = 0; i < results.Count; i++)
				{
					if (!(results[i].gameObject.layer == uiPanelBackgroundLayer))
					{
						continue;
					}
					DraggablePanel component = results[i].gameObject.GetComponentInParent<DraggablePanel>();
					if (component != null)
					{
						// Recording this keeps the right release from also cancelling the current
						// input state.
						hasClosedPanel = true;
						component.Close();
						break;
					}
					Debug.LogError("results[i].gameObject doesn't have draggable panel:" + results[i].gameObject + "< parent:" + results[i].gameObject.transform.parent.parent.name);
					break;
				}
			}
			// The overlay layer counts as blocking UI but not as panel UI. Over the overlay the
			// terrain raycast and state update still run.
			if (currentMouseLayer == uiLayer || currentMouseLayer == uiPanelBackgroundLayer || currentMouseLayer == uiPanelBackgroundLayer2 || currentMouseLayer == uiOverlayLayer)
			{
				isOverBlockingUI = true;
			}
			if (currentMouseLayer == uiLayer || currentMouseLayer == uiPanelBackgroundLayer || currentMouseLayer == uiPanelBackgroundLayer2)
			{
				isOverBlockingPanelUI = true;
			}
		}
		Vector3 mousePosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0f);
		// A middle press and release less than 0.15 s apart count as a click. It jumps to the last
		// notification only when that hotkey is bound to the middle button and the current state
		// does not consume the click. For example, press at 10.00 s and release at 10.10 s is a
		// click.
		if (Input.GetMouseButtonDown(2))
		{
			lastMiddleMouseDownTime = Time.time;
		}
		else if (Input.GetMouseButtonUp(2) && HotKeys.hotkeyDict[HotKeyID.CameraGoToLastNotification] == KeyCode.Mouse2)
		{
			if (Time.time - lastMiddleMouseDownTime < 0.15f && !currentInputState.OnMiddleMouseClick())
			{
				GameUI.instance.notificationsPanelUI.GoToLastNotification();
			}
		}
		// The orbit pivot is fixed once per press, at the ground point under the screen centre.
		if (Input.GetMouseButtonDown(rotateMouseButtonId))
		{
			middleMouseDownStartPos = Input.mousePosition;
			float resultPos = 0f;
			GetGroundPlanePointAtScreenPosition(new Vector2(Screen.width / 2f, Screen.height / 2f), ref fixedCentrePosition, ref resultPos);
		}
		// Panning can only start from a press made while no window state other than NORMAL is
		// active.
		if (Input.GetMouseButtonDown(panMouseButtonId) && WindowManager.instance.state == WindowManager.State.NORMAL)
		{
			rightMouseDownStartPos = Input.mousePosition;
			CameraManager.instance.StopFollow();
			hasStartedDragScrolling = true;
		}
		if (Input.GetMouseButtonUp(panMouseButtonId))
		{
			// A short right click, with no drag and no panel closed, cancels the current state. A
			// true result from Cancel returns the player to the select mode.
			if (!isDragScrolling && !hasClosedPanel && currentInputState.Cancel())
			{
				RevertToSelectMode();
			}
			hasClosedPanel = false;
			hasStartedDragScrolling = false;
		}
		// Panning is blocked only if mouseMode were ROTATION. Releasing the button leaves this
		// branch and clears isDragScrolling.
		if (Input.GetMouseButton(panMouseButtonId) && (mouseMode == MouseMode.NONE || mouseMode == MouseMode.PAN) && hasStartedDragScrolling)
		{
			Vector3 dragOffset = Input.mousePosition - rightMouseDownStartPos;
			// Dragging starts once the cursor moves more than 10 px from the press. An offset of
			// (6, 8) is exactly 10 and does not yet count.
			if (dragOffset.magnitude > 10f)
			{
				isDragScrolling = true;
			}
			Vector3 resultPos2 = Vector3.zero;
			float rayDistance2 = 0f;
			bool hasPanHit = GetGroundPlanePointAtScreenPosition(mousePosition, ref resultPos2, ref rayDistance2);
			// On the press frame the ground point under the cursor becomes the anchor for the
			// first pan delta.
			if (Input.GetMouseButtonDown(panMouseButtonId) & hasPanHit)
			{
				_previousWorldPosition = resultPos2;
			}
			if (isDragScrolling && hasPanHit)
			{
				// Moving the camera by the difference between the old and new ground points keeps
				// the grabbed ground point under the cursor. Zeroing y keeps the camera height
				// unchanged.
				Vector3 panDelta = _previousWorldPosition - resultPos2;
				panDelta.y = 0f;
				float panSpeed = 1f;
				cam.transform.Translate(panDelta.x * panSpeed, panDelta.y * panSpeed, panDelta.z * panSpeed, Space.World);
				// The anchor is re-sampled after the move, so the next frame measures from the
				// camera's new pose rather than piling up deltas.
				GetGroundPlanePointAtScreenPosition(mousePosition, ref _previousWorldPosition, ref rayDistance2);
				mouseMode = MouseMode.PAN;
			}
		}
		else
		{
			isDragScrolling = false;
		}
		// Rotation needs mouseMode NONE, so an active pan blocks orbiting until every button is
		// released.
		if (Input.GetMouseButton(rotateMouseButtonId) && mouseMode == MouseMode.NONE)
		{
			if ((Input.mousePosition - middleMouseDownStartPos).magnitude > 10f)
			{
				if (!isRotateViewing)
				{
					CameraManager.instance.StopFollow();
				}
				isRotateViewing = true;
			}
			Vector3 resultPos3 = Vector3.zero;
			float rayDistance3 = 0f;
			bool hasRotateHit = GetGroundPlanePointAtScreenPosition(mousePosition, ref resultPos3, ref rayDistance3);
			if (isRotateViewing & hasRotateHit)
			{
				// Yaw is 0.2 degrees per pixel around world up through the pivot. A 10 px move to
				// the right gives delta.x = -10, so the yaw is -2 degrees times the X factor.
				Vector3 mouseDelta = previousMousePosition - mousePosition;
				float rotateSpeed = 1f;
				cam.transform.RotateAround(fixedCentrePosition, Vector3.up, mouseDelta.x * rotateSpeed * 0.2f * middleMouseXInversionFactor);
				mouseDelta.y *= middleMouseYInversionFactor;
				Vector3 eulerAngles = cam.transform.localRotation.eulerAngles;
				// Tilt is applied only if it would not push past the max angle, with a roll check
				// on z, or past the min angle. Movement back toward the allowed range is always
				// permitted.
				if ((eulerAngles.x < CameraManager.instance.currentTiltMaxAngle && eulerAngles.z < 180f) || mouseDelta.y < 0f)
				{
					if (eulerAngles.x > CameraManager.instance.currentTiltMinAngle || mouseDelta.y > 0f)
					{
						cam.transform.RotateAround(fixedCentrePosition, cam.transform.right, mouseDelta.y * rotateSpeed * 0.3f);
					}
				}
				// Angles above 180 are mapped to negatives; 350 becomes -10. The pitch is then
				// pulled back inside the limits. With a hypothetical min of 20 and a pitch of 18,
				// pitchAboveMin is -2 and the camera rotates 2 degrees back.
				float pitch = cam.transform.localRotation.eulerAngles.x;
				if (pitch > 180f)
				{
					pitch -= 360f;
				}
				float pitchAboveMin = pitch - CameraManager.instance.currentTiltMinAngle;
				float pitchBelowMax = CameraManager.instance.currentTiltMaxAngle - pitch;
				if (pitchAboveMin < 0f)
				{
					cam.transform.RotateAround(fixedCentrePosition, cam.transform.right, 0f - pitchAboveMin);
				}
				else if (pitchBelowMax < 0f)
				{
					cam.transform.RotateAround(fixedCentrePosition, cam.transform.right, pitchBelowMax);
				}
			}
		}
		else
		{
			isRotateViewing = false;
		}
		// Only releasing all three buttons ends a pan mode.
		if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2))
		{
			mouseMode = MouseMode.NONE;
		}
		previousMousePosition = mousePosition;
		// Keyboard, edge panning and the terrain update are all skipped while a pan mode is
		// active.
		if (mouseMode != MouseMode.NONE)
		{
			return;
		}
		if (Input.anyKeyDown && areKeysAvailable)
		{
			if (gameMode == Game.Mode.GAME)
			{
				// This is an else-if chain, so at most one of these hotkeys is handled per frame,
				// in this order.
				if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionBuild]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionBuild);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionBuildRoads]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionBuildRoads);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionBuildPaths]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionBuildPaths);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionChangeLevel]))
				{
					// One key serves two panels. It changes the construction level when
					// construction info is open, otherwise it advances the entity info sub-view.
					if (GameUI.instance.constructionPanelUI.constructionInfoPanelUI.gameObject.activeSelf)
					{
						GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionChangeLevel);
					}
					else if (GameUI.instance.entityInfoPanel2UI.gameObject.activeSelf)
					{
						GameUI.instance.entityInfoPanel2UI.AdvanceSubInfo();
					}
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatResidential]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionBuildCatResidential);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatFood1]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionBuildCatFood1);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatFood2]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionBuildCatFood2);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatProduction]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionBuildCatProduction);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatResourceCollection]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionBuildCatResourceCollection);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatMilitary]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionBuildCatMilitary);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatTransport]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionBuildCatTransport);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatStorage]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionBuildCatStorage);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatResearch]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionBuildCatResearch);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionBuildCatSpecial]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionBuildCatSpecial);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.SelectionTrack]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.SelectionTrack);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.GameSpeedDecrease]))
				{
					CoreManager.instance.ChangeGameSpeed(-1, false);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.GameSpeedIncrease]))
				{
					CoreManager.instance.ChangeGameSpeed(1, false);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ToggleMap]))
				{
					GameUI.instance.ToggleMap();
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ToggleTechPanel]))
				{
					GameUI.instance.ToggleTechResearchPanel();
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ToggleScreenshotMode]))
				{
					GameUI.instance.ToggleScreenshotMode();
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.GameSpeedPause]))
				{
					CoreManager.instance.TogglePauseGame();
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionRemove]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionRemove);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionDismantle]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionDismantle);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionSculpt]))
				{
					GameUI.instance.constructionPanelUI.ReceiveHotkey(HotKeyID.ConstructionSculpt);
				}
				// Rotate and flip are checked outside the chain and also fire on mouse buttons 3
				// and 4.
				if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionRotate]) || Input.GetMouseButtonDown(3))
				{
					currentInputState.OnRotate();
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ConstructionFlip]) || Input.GetMouseButtonDown(4))
				{
					currentInputState.OnFlip();
				}
				// Escape is handled here only when the UI did not capture it.
				if (Input.GetKeyDown(KeyCode.Escape) && !GameUI.instance.TryCaptureEscapeKeyValid())
				{
					if (currentInputState.inputMode == InputMode.SELECT)
					{
						// In select mode the first Escape stops camera following. Later presses
						// close panels one per press in this order, and with none open the menu
						// opens.
						if (!CameraManager.instance.StopFollow())
						{
							if (GameUI.instance.entityInfoPanel2UI.gameObject.activeSelf)
							{
								GameUI.instance.entityInfoPanel2UI.Close();
							}
							else if (GameUI.instance.techResearchOverview2PanelUI.gameObject.activeSelf)
							{
								GameUI.instance.CloseTechResearchOverviewPanel(true);
							}
							else if (GameUI.instance.mapOverviewPanelUI.gameObject.activeSelf)
							{
								GameUI.instance.CloseMapOverviewPanel(true);
							}
							else if (!GameUI.instance.TryCloseTopLeftPanel())
							{
								if (GameUI.instance.itemInfoPanelUI.gameObject.activeSelf)
								{
									GameUI.instance.itemInfoPanelUI.Close();
								}
								else
								{
									UIManager.instance.OpenMenuWindow();
								}
							}
						}
					}
					else if (currentInputState.inputMode == InputMode.GOD_SELECT)
					{
						UIManager.instance.OpenMenuWindow();
					}
					else if (currentInputState.Cancel())
					{
						RevertToSelectMode();
					}
				}
				// Holding the key while the game speed is 0 advances one step at most every 0.1 s,
				// so about 10 steps per second held.
				if (Input.GetKey(KeyCode.Backslash) && CoreManager.instance.GetGameSpeed() == 0 && Time.time - lastPauseStep > 0.1f)
				{
					lastPauseStep = Time.time;
					CoreManager.instance.DoStep(1);
				}
				if (Input.GetKey(KeyCode.F6) && ResourceSingleton<DevTools>.Instance.isOn)
				{
					WindowManager.instance.OpenWindowOverlay<LocateEntityWindow>();
				}
			}
			else if (gameMode == Game.Mode.MAP_EDITOR)
			{
				if (Input.GetKeyDown(KeyCode.Escape))
				{
					UIManager.instance.OpenMenuWindow();
				}
				else if (Input.GetKeyDown(KeyCode.BackQuote))
				{
					RevertToSelectMode();
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.MapEditorSelectGodSculpt]))
				{
					MapEditorUI.instance.ReceiveHotkey(HotKeyID.MapEditorSelectGodSculpt);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.MapEditorSelectPaintTerrain]))
				{
					MapEditorUI.instance.ReceiveHotkey(HotKeyID.MapEditorSelectPaintTerrain);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.MapEditorSelectPaintFlora]))
				{
					MapEditorUI.instance.ReceiveHotkey(HotKeyID.MapEditorSelectPaintFlora);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.MapEditorSelectPaintMoutainMines]))
				{
					MapEditorUI.instance.ReceiveHotkey(HotKeyID.MapEditorSelectPaintMoutainMines);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.MapEditorSelectPaintNaturalResources]))
				{
					MapEditorUI.instance.ReceiveHotkey(HotKeyID.MapEditorSelectPaintNaturalResources);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.MapEditorSelectFish]))
				{
					MapEditorUI.instance.ReceiveHotkey(HotKeyID.MapEditorSelectFish);
				}
				else if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.MapEditorSelectRemoveBrush]))
				{
					MapEditorUI.instance.ReceiveHotkey(HotKeyID.MapEditorSelectRemoveBrush);
				}
			}
			// These toggles work in both modes. They use the highlight from the previous frame,
			// because it is recomputed later in this method.
			if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ToggleFixedCoordOverlayDisplayType]))
			{
				if (Game.instance.mode == Game.Mode.GAME)
				{
					Player.me.ToggleFixedCoordOverlayDisplayType(currentHighlightFloorTileLayer);
				}
				else if (Game.instance.mode == Game.Mode.MAP_EDITOR)
				{
					Game.instance.editorCurrentScenarioGame.scenarioData.ToggleFixedCoordOverlayDisplayType(currentHighlightFloorTileLayer);
				}
			}
			if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.ToggleFixedCoordOverlayColourType]))
			{
				if (Game.instance.mode == Game.Mode.GAME)
				{
					Player.me.ToggleFixedCoordOverlayColourType(currentHighlightFloorTileLayer);
				}
				else if (Game.instance.mode == Game.Mode.MAP_EDITOR)
				{
					Game.instance.editorCurrentScenarioGame.scenarioData.ToggleFixedCoordOverlayColourType(currentHighlightFloorTileLayer);
				}
			}
		}
		if (isEdgePanningOn)
		{
			Vector3 zero;
			zero = default(Vector3);
			// The edge zones are within 2 px of each screen edge, with a little slack outside the
			// screen. The top zone extends 30 px above the height, and vertical edges push twice
			// as hard.
			if (Input.mousePosition.x < 2f && Input.mousePosition.x >= -1f)
			{
				zero += -cam.transform.right;
			}
			else if (Input.mousePosition.x > Screen.width - 2 && Input.mousePosition.x <= Screen.width + 1)
			{
				zero += cam.transform.right;
			}
			if (Input.mousePosition.y < 2f && Input.mousePosition.y >= -1f)
			{
				zero += -cam.transform.up * 2f;
			}
			else if (Input.mousePosition.y > Screen.height - 2 && Input.mousePosition.y <= Screen.height + 30)
			{
				zero += cam.transform.up * 2f;
			}
			if (zero != Vector3.zero)
			{
				Vector3 resultPos4 = Vector3.zero;
				float rayDistance4 = 0f;
				if (GetGroundPlanePointAtScreenPosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f), ref resultPos4, ref rayDistance4))
				{
					// Speed grows with the camera's distance to the ground. At 80 units and 60 fps
					// with default settings: 2 * 1 * 0.5 * 0.8 = 0.8 units per frame.
					float distanceFactor = rayDistance4 / 40f;
					float frameFactor = Time.deltaTime * 60f;
					float panStep = distanceFactor * frameFactor * edgePanningFactor * edgePanningMasterFactor;
					// The y component is dropped, so the camera slides horizontally and its tilted
					// up vector supplies forward and back motion.
					cam.transform.Translate(zero.x * panStep, 0f, zero.z * panStep, Space.World);
				}
			}
		}
		// Over panel UI the state's preview and the tooltip are hidden, and the terrain raycast
		// and state update are skipped for this frame.
		if (currentMouseLayer == uiLayer || currentMouseLayer == uiPanelBackgroundLayer || currentMouseLayer == uiPanelBackgroundLayer2)
		{
			currentInputState.Hide();
			Tooltip2UI.instance.Deactivate();
			return;
		}
		Vector3 position = default(Vector3);
		float dist = 0f;
		int layer = 0;
		// On a miss, position is zero and the highlight stays null.
		bool terrainPointAtScreenPosition = GetTerrainPointAtScreenPosition(mousePosition, out position, out dist, out layer);
		currentHighlightFloorTileLayer = null;
		if (terrainPointAtScreenPosition)
		{
			// Non-water hits look up the ROAD_BRIDGE layer type, and water hits look up WATER.
			FloorTileLayer.Type floorLayerType = FloorTileLayer.Type.ROAD_BRIDGE;
			if (layer == waterLayer)
			{
				floorLayerType = FloorTileLayer.Type.WATER;
			}
			// Wall hits use a separate lookup that resolves the floor tile layer a wall belongs
			// to.
			if (layer == wallLayer)
			{
				currentFloorTileLayerHitType = HitType.WALL;
				currentHighlightFloorTileLayer = Game.instance.floorData.GetWallFloorTileLayerAtWorldPosition(position);
			}
			else
			{
				currentFloorTileLayerHitType = HitType.LAYER;
				currentHighlightFloorTileLayer = Game.instance.floorData.GetFloorTileLayerAtWorldPosition(position, floorLayerType);
			}
		}
		// Runs even when the terrain ray missed. currentFloorTileLayerHitType then keeps its value
		// from the last hit.
		currentInputState.UpdateCoreInput(Input.mousePosition, currentHighlightFloorTileLayer, currentFloorTileLayerHitType, position, currentMouseLayer);
		if (Input.GetMouseButtonDown(0))
		{
			bool isDoubleClick = false;
			// With a press at 5.00 s and another at 5.25 s, the 0.25 s gap is under 0.3 s, so the
			// second press is a double click as well as a normal press.
			if (Time.time - lastLeftMouseUpTime < 0.3f)
			{
				isDoubleClick = true;
			}
			if (isDoubleClick)
			{
				currentInputState.OnLeftDoubleClick();
			}
			// A press is forwarded only when the state's hasRegisteredEnter flag is set. This
			// method sets it at the bottom of each frame that gets this far.
			if (currentInputState.hasRegisteredEnter)
			{
				currentInputState.OnLeftMouseDown();
			}
			lastLeftMouseUpTime = Time.time;
		}
		if (Input.GetMouseButtonUp(0))
		{
			currentInputState.OnLeftMouseUp();
		}
		// The flag and the per-frame Update are only applied while a Game instance exists.
		if (Game.instance != null)
		{
			currentInputState.hasRegisteredEnter = true;
			currentInputState.Update();
		}
	}
}
