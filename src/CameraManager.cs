/*
 * Drives the main game camera and the orthographic map camera in one component. InitGame reads
 * settings, hotkeys and post-processing, and InitCam places the view. CustomLateUpdate then runs
 * once per call to turn input into zoom, tilt, orbit and pan, clamped by zoom and fog-of-war
 * bounds; the intro sequencer, first-person mode or a follow target can take over control. The two
 * CentreOn… paths and the jump-location hotkeys move the view to places, and CustomMapCameraUpdate
 * handles the map camera. Depth of field and fog are fed from the last measured distance to the
 * floor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.Rendering.PostProcessing;

public class CameraManager : BaseMonoBehaviour
{
	/// <summary>
	/// DEFAULT is the free strategy camera; FPV slerps toward a transform on a train, unit or boat
	/// render.
	/// </summary>
	public enum ViewMode
	{
		DEFAULT = 0,
		FPV = 1
	}

	/// <summary>
	/// While this is non-null, CustomLateUpdate returns at once; ClearIntroSequence destroys it and
	/// sets it to null.
	/// </summary>
	public IntroSequencer introSequencer { get; private set; }

	/// <summary>
	/// Transform being tracked; when set, it overrides the focus point and is re-centred on each
	/// update. Cleared by StopFollow.
	/// </summary>
	public Transform followEntityTfm { get; private set; }

	public Transform followTfm { get; private set; }

	public bool isLimitsOn { get; private set; }

	public ViewMode viewMode { get; private set; }

	public const float INITIAL_HEIGHT = 15f;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; other code reaches the camera through it.
	/// </summary>
	public static CameraManager instance;

	public Camera cam;

	private bool isEnabled;

	public Material skyboxSpaceMat;

	public Material skyboxBlueMat;

	[Header("Map Editor")]
	public Projector mapEditorProjector;

	[Header("Military")]
	public Projector militaryProjector;

	[Header("Map")]
	public Camera mapCam;

	[Header("Audio")]
	public GameObject audioListenerGrp;

	[DarkTonic.MasterAudio.SoundGroup]
	public string customViewHitSFX;

	[DarkTonic.MasterAudio.SoundGroup]
	public string customViewSavedSFX;

	[DarkTonic.MasterAudio.SoundGroup]
	public string customViewNotSetSFX;

	/// <summary>
	/// Orbit speed in degrees per second; tilt uses half of it and holding Left Control scales
	/// either to 20%.
	/// </summary>
	private float rotationSpeed = 100f;

	/// <summary>
	/// The current* zoom and tilt values are the active limits; ToggleLimits copies them from the
	/// live* or dev* sets.
	/// </summary>
	private float currentMinZoomDistance = 4f;

	private float liveMaxGameZoomDistance = 40f;

	private float devMaxGameZoomDistance = 1000f;

	private float liveMinGameZoomDistance = 4f;

	private float maxScenarioZoomDistance = 500f;

	private float targetRotationSpeed;

	private float currentMaxZoomDistance;

	public float currentTiltMaxAngle = 88f;

	public float currentTiltMinAngle = 30f;

	public float liveTiltMaxAngle = 88f;

	public float liveTiltMinAngle = 30f;

	public float devTiltMaxAngle = 90f;

	/// <summary>
	/// Pivot for tilt and orbit. It is captured from the focus point only when a rotation starts,
	/// so the pivot stays fixed while a key is held.
	/// </summary>
	private Vector3 fixedCentrePosition = new Vector3(5f, 0f, 5f);

	private float devMinGameZoomDistance;

	private float zoomAmount;

	private float targetPanX;

	private float targetPanY;

	/// <summary>
	/// 1 or -1, multiplied into the scroll-wheel zoom delta.
	/// </summary>
	private float zoomInversionFactor = 1f;

	private float zoomSensitivityFactor = 0.5f;

	public float devTiltMinAngle;

	private float hotkeyZoomSensitivityFactor = 0.1f;

	public bool shouldCullBotVoices;

	private bool isShowingHQMarker = true;

	private float angle;

	public LayerMask colliderMask;

	private bool isRotating;

	private Vector3 translationMovement;

	private Entity followEntity;

	private Vector3 prevEntityRenderPos;

	public float distanceToFloor;

	/// <summary>
	/// A zero vector means no preset; InitCam tests it and ResetPresetCam restores it.
	/// </summary>
	private Vector3 presetCamPosition;

	private Vector3 presetCamRotation;

	private float autoRotateSpeed;

	private float autoZoomSpeed;

	private float autoTiltSpeed;

	private float autoPanYSpeed;

	private float autoPanXSpeed;

	private int hitColliderLayerMask;

	private Game.Mode gameMode;

	private Coroutine rotateCamCo;

	/// <summary>
	/// Maps jump slots 1 to 9 to their key codes, so a held slot can be checked by id once the
	/// key-down frame has passed.
	/// </summary>
	private Dictionary<int, KeyCode> jumpHotkeyDictionary = new Dictionary<int, KeyCode>();

	private KeyCode rotateLeftKeyCode;

	private KeyCode rotateRightKeyCode;

	private KeyCode tiltUpKeyCode;

	private KeyCode tiltDownKeyCode;

	private KeyCode panForwardKeyCode;

	private KeyCode panBackKeyCode;

	private KeyCode panLeftKeyCode;

	private KeyCode panRightKeyCode;

	private KeyCode panForward2KeyCode;

	private KeyCode panBack2KeyCode;

	private KeyCode panLeft2KeyCode;

	private KeyCode panRight2KeyCode;

	private KeyCode returnToHeadquartersKeyCode;

	private KeyCode jumpLocation1KeyCode;

	private KeyCode jumpLocation2KeyCode;

	private KeyCode jumpLocation3KeyCode;

	private KeyCode jumpLocation4KeyCode;

	private KeyCode jumpLocation5KeyCode;

	private KeyCode jumpLocation6KeyCode;

	private KeyCode jumpLocation7KeyCode;

	private KeyCode jumpLocation8KeyCode;

	private KeyCode jumpLocation9KeyCode;

	private KeyCode fastPanKeyCode;

	private KeyCode fastPan2KeyCode;

	private KeyCode goToLastNotificationKeyCode;

	private KeyCode zoomInKeyCode;

	private KeyCode zoomOutKeyCode;

	private KeyCode jumpToNorthKeyCode;

	private Transform firstPersonCamTfm;

	/// <summary>
	/// Camera pose saved on entering first-person view and restored by ExitTrainMode.
	/// </summary>
	private Vector3 previousDefaultModePosition;

	private Quaternion previousDefaultModeRotation;

	/// <summary>
	/// Last target passed to CentreOnWorldPosition; it starts at zero, so the first call moves the
	/// camera by the full target vector.
	/// </summary>
	private Vector3 currentPos = Vector3.zero;

	/// <summary>
	/// Slot 1 to 9 whose key is being held, or 0 when none; paired with the time it was pressed.
	/// </summary>
	private int jumpLocationDownId;

	private float jumpLocationDownTimestamp;

	public Transform rndTestTfm;

	private Vector3 prevCamPos;

	/// <summary>
	/// Camera position on the latest update whose centre ray hit the floor. It is restored when a
	/// later update finds no hit.
	/// </summary>
	private Vector3 lastGoodCamPos;

	/// <summary>
	/// Point where the centre ray met the ground plane on the latest update that also hit a
	/// collider. It is the fallback when a CentreOnFloorPosition raycast misses.
	/// </summary>
	private Vector3 lastKnownGroundPos;

	private Vector3 lastKnownGroundCameraPos;

	/// <summary>
	/// -1 or 1 on x or y (world z) names the fog-of-war edge the view centre has crossed. It is
	/// reset to 0 on each update.
	/// </summary>
	private FloorIntVector2 outOfRangeDir;

	private float mapTargetZoomAmount;

	private float mapMaxZoomAmount = 8f;

	/// <summary>
	/// The minimum map size stays 8, while InitGame sets the maximum from the terrain size.
	/// </summary>
	private float mapMinOrthgraphicSize = 8f;

	private float mapMaxOrthgraphicSize = 8f;

	public float mapFocusMoveAmount = 0.025f;

	public float minimumZoomForMove = 0.1f;

	/// <summary>
	/// Viewport point and world point captured when a scroll zoom starts, so the zoom keeps that
	/// spot under the cursor.
	/// </summary>
	private Vector2 zoomFocusPoint;

	private Vector3 zoomMapPosition;

	private Vector3 lastScreenPos;

	private Vector2 mapFocusPoint;

	public float mapCamFactor = 10f;

	[Header("Post Processing")]
	public PostProcessVolume volume;

	private DepthOfField depthOfField;

	private AmbientOcclusion ambientOcclusion;

	private Vignette vignette;

	public float fogFactor;

	/// <summary>
	/// Fog density divides by fogFactor plus distance times this value; see UpdateDepthOfField.
	/// </summary>
	public float fogDistanceFactor;

	private void Awake()
	{
		instance = this;
		introSequencer = GetComponent<IntroSequencer>();
		// The mask has one bit for the Floor layer and one for the Wall layer. ToggleLimits runs
		// before InitGame sets gameMode, and InitGame applies the limits again.
		hitColliderLayerMask = 1 << LayerMask.NameToLayer("Floor") | 1 << LayerMask.NameToLayer("Wall");
		ToggleLimits(true);
	}

	private void Start()
	{
	}

	private void OnDestroy()
	{
		// Stops the game-complete orbit so it does not outlive the component.
		if (rotateCamCo != null)
		{
			StopCoroutine(rotateCamCo);
		}
		rotateCamCo = null;
		GameEventAggregator.StopListening(this, "zoomSensitivityFactorChanged");
		instance = null;
	}

	public void ToggleWaterVisibility(bool isOn)
	{
		if (isOn)
		{
			// Sets or clears only the CustomWater bit; every other layer keeps its current state.
			cam.cullingMask |= 1 << LayerMask.NameToLayer("CustomWater");
			return;
		}
		cam.cullingMask &= ~(1 << LayerMask.NameToLayer("CustomWater"));
	}

	public void OnUpdateMode(CoreManager.Mode mode)
	{
		if (mode == CoreManager.Mode.GAMEPLAY || mode == CoreManager.Mode.SCENARIO_EDITOR)
		{
			// int.MaxValue sets bits 0 to 30, so every layer except 31 renders. Any other mode
			// turns off all layers.
			cam.cullingMask = int.MaxValue;
			return;
		}
		cam.cullingMask = 0;
	}

	public void SetPresetCamLocation(Vector3 position, Vector3 rotation)
	{
		presetCamPosition = position;
		presetCamRotation = rotation;
	}

	/// <summary>
	/// Must run before CustomLateUpdate uses the key codes or depth of field, because
	/// RefreshHotKeys and InitEffects fill those fields here.
	/// </summary>
	public void InitGame(Game game)
	{
		gameMode = game.mode;
		ToggleLimits(isLimitsOn);
		// The largest map zoom shows the whole terrain less a margin; for example, a terrain size
		// of 64 gives 32 - 2.5 = 29.5.
		mapMaxOrthgraphicSize = Game.instance.settings.terrainSize / 2f - 2.5f;
		RenderSettings.skybox = skyboxSpaceMat;
		audioListenerGrp.AddComponent<AudioListener>();
		InitEffects();
		RefreshHotKeys();
		// Only the map editor positions the camera here; other modes call InitCam elsewhere.
		if (game.mode == Game.Mode.MAP_EDITOR)
		{
			InitCam();
		}
		// These handlers are removed again in UnInitGame.
		HotKeys.onHotKeyChanged += HotKeys_onHotKeyChanged;
		HotKeys.onAllHotKeysChanged += HotKeys_onAllHotKeysChanged;
		// The handler reads the flag from the user settings object rather than from its argument,
		// so the first call just syncs the stored preference.
		OnZoomInversionChanged(ProjectRomeUser.me.isZoomInverted);
		zoomSensitivityFactor = ProjectRomeUser.me.zoomSensitivityFactor;
		GameEventAggregator.Listen<bool>(this, "zoomInversionChanged", OnZoomInversionChanged);
		GameEventAggregator.Listen<float>(this, "zoomSensitivityFactorChanged", OnZoomSensitivityFactorChanged);
	}

	private void OnZoomSensitivityFactorChanged(float val)
	{
		zoomSensitivityFactor = val;
	}

	private void OnZoomInversionChanged(bool isZoomInverted)
	{
		zoomInversionFactor = ProjectRomeUser.me.isZoomInverted ? -1f : 1f;
	}

	private void HotKeys_onAllHotKeysChanged()
	{
		RefreshHotKeys();
	}

	private void HotKeys_onHotKeyChanged(HotKeyID obj)
	{
		RefreshHotKeys();
	}

	/// <summary>
	/// Copies all bindings into fields so the per-update code avoids dictionary lookups. Slots 1 to
	/// 9 also go into jumpHotkeyDictionary for the hold-to-save check.
	/// </summary>
	private void RefreshHotKeys()
	{
		rotateLeftKeyCode = HotKeys.hotkeyDict[HotKeyID.CameraRotateLeft];
		rotateRightKeyCode = HotKeys.hotkeyDict[HotKeyID.CameraRotateRight];
		tiltUpKeyCode = HotKeys.hotkeyDict[HotKeyID.CameraTiltUp];
		tiltDownKeyCode = HotKeys.hotkeyDict[HotKeyID.CameraTiltDown];
		panForwardKeyCode = HotKeys.hotkeyDict[HotKeyID.CameraPanForward];
		panBackKeyCode = HotKeys.hotkeyDict[HotKeyID.CameraPanBack];
		panLeftKeyCode = HotKeys.hotkeyDict[HotKeyID.CameraPanLeft];
		panRightKeyCode = HotKeys.hotkeyDict[HotKeyID.CameraPanRight];
		panForward2KeyCode = HotKeys.hotkeyDict[HotKeyID.CameraPanForward2];
		panBack2KeyCode = HotKeys.hotkeyDict[HotKeyID.CameraPanBack2];
		panLeft2KeyCode = HotKeys.hotkeyDict[HotKeyID.CameraPanLeft2];
		panRight2KeyCode = HotKeys.hotkeyDict[HotKeyID.CameraPanRight2];
		returnToHeadquartersKeyCode = HotKeys.hotkeyDict[HotKeyID.CameraReturnToHeadquarters];
		jumpLocation1KeyCode = HotKeys.hotkeyDict[HotKeyID.CustomView1];
		jumpHotkeyDictionary[1] = jumpLocation1KeyCode;
		jumpLocation2KeyCode = HotKeys.hotkeyDict[HotKeyID.CustomView2];
		jumpHotkeyDictionary[2] = jumpLocation2KeyCode;
		jumpLocation3KeyCode = HotKeys.hotkeyDict[HotKeyID.CustomView3];
		jumpHotkeyDictionary[3] = jumpLocation3KeyCode;
		jumpLocation4KeyCode = HotKeys.hotkeyDict[HotKeyID.CustomView4];
		jumpHotkeyDictionary[4] = jumpLocation4KeyCode;
		jumpLocation5KeyCode = HotKeys.hotkeyDict[HotKeyID.CustomView5];
		jumpHotkeyDictionary[5] = jumpLocation5KeyCode;
		jumpLocation6KeyCode = HotKeys.hotkeyDict[HotKeyID.CustomView6];
		jumpHotkeyDictionary[6] = jumpLocation6KeyCode;
		jumpLocation7KeyCode = HotKeys.hotkeyDict[HotKeyID.CustomView7];
		jumpHotkeyDictionary[7] = jumpLocation7KeyCode;
		jumpLocation8KeyCode = HotKeys.hotkeyDict[HotKeyID.CustomView8];
		jumpHotkeyDictionary[8] = jumpLocation8KeyCode;
		jumpLocation9KeyCode = HotKeys.hotkeyDict[HotKeyID.CustomView9];
		jumpHotkeyDictionary[9] = jumpLocation9KeyCode;
		fastPanKeyCode = HotKeys.hotkeyDict[HotKeyID.CameraFastPan];
		fastPan2KeyCode = HotKeys.hotkeyDict[HotKeyID.CameraFastPan2];
		goToLastNotificationKeyCode = HotKeys.hotkeyDict[HotKeyID.CameraGoToLastNotification];
		zoomInKeyCode = HotKeys.hotkeyDict[HotKeyID.CameraZoomIn];
		zoomOutKeyCode = HotKeys.hotkeyDict[HotKeyID.CameraZoomOut];
	}

	/// <summary>
	/// Uses the preset pose if one is set. Otherwise it uses a point 10 back on x and z and 10 up
	/// from the headquarters ground tile, or the map centre when there is no player or
	/// headquarters. The map camera is reset in every case.
	/// </summary>
	public void InitCam()
	{
		if (presetCamPosition != Vector3.zero)
		{
			cam.transform.position = presetCamPosition;
			cam.transform.rotation = Quaternion.Euler(presetCamRotation);
		}
		else if (Player.me != null)
		{
			Headquarters headquarters = Player.me.headquarters;
			if (headquarters != null)
			{
				Vector3 groundPos = GameRender.instance.floorRender.GetGroundLocation(headquarters.occupierData.mainBaseLayer, -1);
				Vector3 camPos = cam.transform.position;
				camPos.x = groundPos.x - 10f;
				camPos.z = groundPos.z - 10f;
				// Only position is set here; the rotation the camera already has is kept.
				camPos.y = groundPos.y + 10f;
				cam.transform.position = camPos;
			}
			else
			{
				CentreOnMap();
			}
		}
		else
		{
			CentreOnMap();
		}
		PositionMapCamera();
	}

	/// <summary>
	/// Reverses InitGame: stops following, unhooks the hotkey events and removes the AudioListener
	/// added there.
	/// </summary>
	public void UnInitGame()
	{
		StopFollow();
		HotKeys.onHotKeyChanged -= HotKeys_onHotKeyChanged;
		HotKeys.onAllHotKeysChanged -= HotKeys_onAllHotKeysChanged;
		Destroy(audioListenerGrp.GetComponent<AudioListener>());
	}

	public void OnStartGame()
	{
		RenderSettings.skybox = null;
		// In a random scenario, holding J at start lifts the limits and jumps to the rndTestTfm
		// pose.
		if (Game.instance.scenarioData != null && Game.instance.scenarioData.scenarioId == ScenarioID._RANDOM && Input.GetKey(KeyCode.J))
		{
			ToggleLimits(false);
			cam.transform.position = rndTestTfm.position;
			cam.transform.rotation = rndTestTfm.rotation;
		}
	}

	public void ResetPresetCam()
	{
		presetCamPosition = Vector3.zero;
		presetCamRotation = Vector3.zero;
	}

	public void SetEnabled(bool isEnabled)
	{
		this.isEnabled = isEnabled;
	}

	/// <summary>
	/// With limits on: tilt 30 to 88 and zoom 4 to 40 in GAME mode. With limits off: tilt
	/// devTiltMinAngle (default 0) to 90 and zoom 0 to 1000. Modes other than GAME use 500 as the
	/// maximum zoom either way.
	/// </summary>
	public void ToggleLimits(bool isOn)
	{
		isLimitsOn = isOn;
		if (isLimitsOn)
		{
			currentTiltMaxAngle = liveTiltMaxAngle;
			currentTiltMinAngle = liveTiltMinAngle;
			currentMinZoomDistance = liveMinGameZoomDistance;
			currentMaxZoomDistance = gameMode == Game.Mode.GAME ? liveMaxGameZoomDistance : maxScenarioZoomDistance;
			return;
		}
		currentTiltMaxAngle = devTiltMaxAngle;
		currentTiltMinAngle = devTiltMinAngle;
		currentMinZoomDistance = devMinGameZoomDistance;
		currentMaxZoomDistance = gameMode == Game.Mode.GAME ? devMaxGameZoomDistance : maxScenarioZoomDistance;
	}

	public void CentreOnMap()
	{
		int terrainSize = Game.instance.settings.terrainSize;
		// The start height of 10000 makes sure the downward ray begins above the ground plane.
		Vector3 pos = new Vector3(terrainSize / 2f, 10000f, terrainSize / 2f);
		CentreOnLocation(pos);
	}

	/// <summary>
	/// Casts straight down to the ground plane and puts the camera 4.5 to the west, 15 up and 6 to
	/// the south of the hit, looking at it. If the plane is not hit, nothing changes.
	/// </summary>
	public void CentreOnLocation(Vector3 pos)
	{
		Ray ray = new Ray(pos, Vector3.down);
		float distance;
		if (GameRender.instance.floorRender.groundPlane.Raycast(ray, out distance))
		{
			Vector3 groundPoint = ray.GetPoint(distance);
			cam.transform.position = groundPoint;
			cam.transform.Translate(-4.5f, INITIAL_HEIGHT, -6f, Space.World);
			cam.transform.LookAt(groundPoint);
		}
	}

	/// <summary>
	/// Resolves the first-person mount in order: train engine render, then unit, then boat. Any
	/// other entity, or a missing mount, leaves the mode unchanged.
	/// </summary>
	public void EnterFirstPersonViewMode(Entity entity)
	{
		if (viewMode == ViewMode.FPV)
		{
			return;
		}
		firstPersonCamTfm = null;
		Train train = entity as Train;
		if (train != null)
		{
			TrainEngineRender engineRender = train.engine.GetRender() as TrainEngineRender;
			firstPersonCamTfm = engineRender.firstPersonCamTfm;
		}
		else
		{
			Unit unit = entity as Unit;
			if (unit != null)
			{
				UnitRender unitRender = unit.GetRender() as UnitRender;
				firstPersonCamTfm = unitRender.firstPersonCamTfm;
			}
			else
			{
				Boat boat = entity as Boat;
				if (boat != null)
				{
					BoatRender boatRender = boat.GetRender() as BoatRender;
					firstPersonCamTfm = boatRender.firstPersonCamTfm;
				}
			}
		}
		if (firstPersonCamTfm == null)
		{
			return;
		}
		viewMode = ViewMode.FPV;
		// Stored so ExitTrainMode can restore the strategy view.
		previousDefaultModePosition = cam.transform.position;
		previousDefaultModeRotation = cam.transform.rotation;
		if (Game.instance.environmentVariables.IsFogWar())
		{
			RenderSettings.skybox = skyboxSpaceMat;
		}
		else
		{
			RenderSettings.skybox = skyboxBlueMat;
		}
		GameUI.instance.OnEnterFirstPersonView();
		InputManager.instance.OnFirstPersonViewMode();
	}

	/// <summary>
	/// Restores the saved pose, then re-centres above where the first-person mount now is.
	/// CentreOnLocation overrides the restored pose only if its ray hits the plane.
	/// </summary>
	public void ExitTrainMode()
	{
		GameUI.instance.RevertToGameUI();
		StopFollow();
		cam.transform.position = previousDefaultModePosition;
		cam.transform.rotation = previousDefaultModeRotation;
		CentreOnLocation(firstPersonCamTfm.position);
		InputManager.instance.ClearTrainViewMode();
	}

	/// <summary>
	/// Trains are tracked through their engine render. If there is no render, nothing is followed
	/// and nothing is subscribed.
	/// </summary>
	public void StartFollow(Entity entity)
	{
		EntityRender entityRender;
		if (entity.type == EntityInfo.Type.TRAIN)
		{
			entityRender = (entity as Train).engine?.GetRender();
		}
		else
		{
			entityRender = entity.GetRender();
		}
		Debug.LogFormat("StartFollow - entity: {0}", entity);
		Debug.LogFormat("StartFollow - entityRender: {0}", entityRender);
		if (entityRender == null)
		{
			return;
		}
		followEntity = entity;
		// Subscribed so a destroyed entity ends the follow; StopFollow unsubscribes.
		followEntity.onDestroyed += FollowEntity_onDestroyed;
		followEntityTfm = entityRender.transform;
		prevEntityRenderPos = followEntityTfm.position;
	}

	/// <summary>
	/// Tracks a bare transform. followEntity is not set, so no destroy event is watched.
	/// </summary>
	public void StartFollow(Transform followTfm)
	{
		followEntityTfm = followTfm;
		prevEntityRenderPos = followEntityTfm.position;
	}

	private void FollowEntity_onDestroyed(Entity obj)
	{
		StopFollow();
	}

	/// <summary>
	/// Always resets the view mode, skybox and follow transform. It returns true only when an
	/// entity follow (not a bare transform) was active.
	/// </summary>
	public bool StopFollow()
	{
		bool wasFollowing = false;
		if (followEntity != null)
		{
			wasFollowing = true;
			followEntity.onDestroyed -= FollowEntity_onDestroyed;
			followEntity = null;
		}
		viewMode = ViewMode.DEFAULT;
		RenderSettings.skybox = null;
		followEntityTfm = null;
		return wasFollowing;
	}

	/// <summary>
	/// Keeps the camera's offset to a moving target: casts down from height 1000 to find the floor
	/// or bridge under the target, then translates by how far that point moved. Example: it moved
	/// from (10,0,10) to (12,0,10), so the camera moves by +2 on x.
	/// </summary>
	private void CentreOnFollowTransform()
	{
		if (followEntityTfm == null)
		{
			return;
		}
		Vector3 targetPos = followEntityTfm.position;
		targetPos.y = 1000f;
		RaycastHit hit;
		if (Physics.Raycast(targetPos, Vector3.down, out hit, 1000f, colliderMask.value | 1 << LayerMask.NameToLayer("Bridge")) && hit.transform)
		{
			targetPos = hit.point;
		}
		Vector3 delta = targetPos - prevEntityRenderPos;
		// Turning toward the target before translating means a pure translation keeps the facing.
		cam.transform.LookAt(targetPos);
		cam.transform.Translate(delta, Space.World);
		distanceToFloor = Vector3.Distance(cam.transform.position, targetPos);
		prevEntityRenderPos = targetPos;
	}

	/// <summary>
	/// Finds a ground location from the entity's data, trying occupier, locomotor, boat, train
	/// track, item render and road bridge middle segment in that order. An entity matching none of
	/// these leaves the camera where it is.
	/// </summary>
	public void CentreOnFloorPosition(Entity entity, float yOffset = 0.35f)
	{
		if (entity.occupierData != null)
		{
			CentreOnFloorPosition(GameRender.instance.floorRender.GetGroundLocation(entity.occupierData.mainBaseLayer, -1), yOffset);
			return;
		}
		if (entity.locomotorData != null)
		{
			CentreOnFloorPosition(GameRender.instance.floorRender.GetGroundLocation(entity.locomotorData.currentLayer, -1), yOffset);
			return;
		}
		if (entity is Boat)
		{
			CentreOnFloorPosition(GameRender.instance.floorRender.GetGroundLocation((entity as Boat).boatLocomotorData.currentLayer, -1), yOffset);
			return;
		}
		if (entity is Train)
		{
			CentreOnFloorPosition(GameRender.instance.floorRender.GetGroundLocation((entity as Train).engine.trainLocomotorData.currentTrackSubLoc.track.GetEndLayer(), -1), yOffset);
			return;
		}
		if (entity is Item)
		{
			EntityRender itemRender = (entity as Item).GetRender();
			if (itemRender != null)
			{
				CentreOnFloorPosition(itemRender.transform.position, yOffset);
			}
		}
		else
		{
			RoadBridge roadBridge = entity as RoadBridge;
			if (roadBridge != null)
			{
				EntityRender segmentRender = roadBridge.GetMiddleSegment().GetRender();
				if (segmentRender != null)
				{
					CentreOnFloorPosition(segmentRender.transform.position, yOffset);
				}
			}
		}
	}

	public void CentreOnFloorPosition(FloorIntVector2 coord)
	{
		CentreOnFloorPosition(GameRender.instance.floorRender.GetGroundLocation(coord, -1), 0.35f);
	}

	/// <summary>
	/// Uses the same 10-back, 10-up offset as InitCam but also turns the camera to face the
	/// headquarters. It needs Player.me and its headquarters.
	/// </summary>
	public void GoToSafeHeadquartersPos()
	{
		Vector3 groundPos = GameRender.instance.floorRender.GetGroundLocation(Player.me.headquarters.occupierData.mainBaseLayer, -1);
		Vector3 camPos = cam.transform.position;
		camPos.x = groundPos.x - 10f;
		camPos.z = groundPos.z - 10f;
		camPos.y = groundPos.y + 10f;
		cam.transform.position = camPos;
		cam.transform.LookAt(groundPos);
	}

	public void CentreOnMapFocusPosition()
	{
		// Turns the map camera's focus viewport point into a world point and removes the map
		// camera's height. CentreOnFloorPosition ignores the vertical part anyway.
		Vector3 worldPos = mapCam.ViewportToWorldPoint(mapFocusPoint);
		worldPos.y -= mapCam.transform.position.y;
		CentreOnFloorPosition(worldPos, 0.35f);
	}

	/// <summary>
	/// Finds the ground currently under the screen point at mid-width and yOffset of the height
	/// (0.35 means 35% up from the bottom). It shifts the camera horizontally so that point lands
	/// on targetPos. Example: ground (20,0,30) and target (50,0,40) give a move of (30,0,10).
	/// </summary>
	public void CentreOnFloorPosition(Vector3 targetPos, float yOffset = 0.35f)
	{
		RaycastHit hit;
		Vector3 groundPos = Vector3.zero;
		if (Physics.Raycast(cam.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height * yOffset, 0f)), out hit, 1000f, colliderMask) && hit.transform)
		{
			groundPos = hit.point;
		}
		// A miss leaves the zero vector, so the last ground point recorded by CustomLateUpdate is
		// used instead.
		if (groundPos == Vector3.zero)
		{
			groundPos = lastKnownGroundPos;
		}
		Vector3 delta = targetPos - groundPos;
		delta.y = 0f;
		cam.transform.Translate(delta, Space.World);
	}

	/// <summary>
	/// Moves by the difference from the previous target, not to an absolute position, so the
	/// camera's offset is kept between calls.
	/// </summary>
	public void CentreOnWorldPosition(Vector3 targetPos)
	{
		Vector3 delta = targetPos - currentPos;
		currentPos = targetPos;
		cam.transform.Translate(delta, Space.World);
	}

	/// <summary>
	/// Frames the end-of-game target and slowly orbits it while manual control is off. If the
	/// target has no render, the player's headquarters is used. For buildings, the render's
	/// followTfm or transform replaces the ground location.
	/// </summary>
	public void OnGameComplete(Entity targetEntity)
	{
		Debug.LogFormat("OnGameComplete - targetEntity: {0}", targetEntity);
		if (targetEntity == null)
		{
			return;
		}
		EntityRender targetRender;
		if (!targetEntity.TryGetRender(out targetRender))
		{
			targetEntity = Player.me.headquarters;
		}
		Vector3 targetPos = GameRender.instance.floorRender.GetGroundLocation(targetEntity.occupierData.mainBaseLayer, -1);
		Transform targetTfm = null;
		BuildingID buildingId = BuildingID.None;
		if (targetEntity.type == EntityInfo.Type.BUILDING)
		{
			buildingId = (targetEntity as Building).typeId;
			EntityRender buildingRender;
			if (targetEntity.TryGetRender(out buildingRender))
			{
				if (buildingRender.followTfm != null)
				{
					targetTfm = buildingRender.followTfm;
					targetPos = targetTfm.position;
				}
				else
				{
					targetTfm = buildingRender.transform;
					targetPos = targetTfm.position;
				}
			}
		}
		Vector3 camPos = cam.transform.position;
		// The large monument gets a wider, higher framing: (+5, +5, -5) against (+4, +3, -4) for
		// everything else.
		if (buildingId == BuildingID.Monument_Large)
		{
			camPos.x = targetPos.x + 5f;
			camPos.z = targetPos.z - 5f;
			camPos.y = targetPos.y + 5f;
		}
		else
		{
			camPos.x = targetPos.x + 4f;
			camPos.z = targetPos.z - 4f;
			camPos.y = targetPos.y + 3f;
		}
		cam.transform.position = camPos;
		if (targetTfm != null)
		{
			StartFollow(targetTfm);
		}
		else
		{
			StartFollow(targetEntity);
		}
		CentreOnFollowTransform();
		cam.transform.LookAt(targetPos);
		// Orbit at 3 degrees per second; ClearGameComplete stops it and turns control back on.
		autoRotateSpeed = 3f;
		rotateCamCo = StartCoroutine(RotateCamCo());
		SetEnabled(false);
	}

	/// <summary>
	/// Needs followEntityTfm to stay set while it runs. It also keeps depth of field updated, since
	/// CustomLateUpdate is disabled at this point.
	/// </summary>
	private IEnumerator RotateCamCo()
	{
		while (true)
		{
			cam.transform.RotateAround(followEntityTfm.position, Vector3.up, Time.deltaTime * autoRotateSpeed);
			UpdateDepthOfField();
			yield return null;
		}
	}

	public void ClearGameComplete()
	{
		if (rotateCamCo != null)
		{
			StopCoroutine(rotateCamCo);
		}
		rotateCamCo = null;
		autoRotateSpeed = 0f;
		SetEnabled(true);
	}

	/// <summary>
	/// Writes the pose to this component's transform, then tests the view through cam. If the view
	/// is out of range, it falls back to the game-start pose and clears auto motion; if that is
	/// also out of range, it goes to the headquarters.
	/// </summary>
	public void SetCamPosition(Vector3 pos, Quaternion rot)
	{
		transform.position = pos;
		transform.rotation = rot;
		if (CheckIfOutOfRange())
		{
			cam.transform.position = Game.instance.environmentVariables.gameStartCamPosition;
			cam.transform.rotation = Quaternion.Euler(Game.instance.environmentVariables.gameStartCamRotation);
			autoPanXSpeed = 0f;
			autoPanYSpeed = 0f;
			autoTiltSpeed = 0f;
			autoZoomSpeed = 0f;
			autoRotateSpeed = 0f;
			if (CheckIfOutOfRange())
			{
				GoToSafeHeadquartersPos();
			}
		}
	}

	/// <summary>
	/// Casts through the screen point at 35% height onto the ground plane. Missing the plane counts
	/// as out of range. In GAME mode the hit must lie within the team's fog-of-war box, or the
	/// player's when there is no team. Other modes only need the plane hit.
	/// </summary>
	private bool CheckIfOutOfRange()
	{
		Ray ray = cam.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height * 0.35f, 0f));
		bool isOutOfRange = false;
		float distance;
		if (GameRender.instance.floorRender.groundPlane.Raycast(ray, out distance))
		{
			if (gameMode == Game.Mode.GAME)
			{
				Vector3 groundPoint = ray.GetPoint(distance);
				if (Player.me.team != null)
				{
					if (groundPoint.x < Player.me.team.minFogOfWarX)
					{
						isOutOfRange = true;
					}
					else if (groundPoint.x > Player.me.team.maxFogOfWarX)
					{
						isOutOfRange = true;
					}
					else if (groundPoint.z < Player.me.team.minFogOfWarY)
					{
						isOutOfRange = true;
					}
					else if (groundPoint.z > Player.me.team.maxFogOfWarY)
					{
						isOutOfRange = true;
					}
				}
				else if (groundPoint.x < Player.me.minFogOfWarX)
				{
					isOutOfRange = true;
				}
				else if (groundPoint.x > Player.me.maxFogOfWarX)
				{
					isOutOfRange = true;
				}
				else if (groundPoint.z < Player.me.minFogOfWarY)
				{
					isOutOfRange = true;
				}
				else if (groundPoint.z > Player.me.maxFogOfWarY)
				{
					isOutOfRange = true;
				}
			}
		}
		else
		{
			isOutOfRange = true;
		}
		return isOutOfRange;
	}

	/// <summary>
	/// Per-update camera step. The order matters: measure the floor and bounds, apply zoom,
	/// tilt/orbit, pan and hotkeys, then let follow or a fallback reposition. Finally undo outward
	/// moves past the fog-of-war edge and update depth of field.
	/// </summary>
	public void CustomLateUpdate()
	{
		if (introSequencer != null)
		{
			return;
		}
		if (!isEnabled)
		{
			return;
		}
		if (viewMode == ViewMode.FPV)
		{
			// Each call moves 10% of the remaining way toward the mount, which gives a smooth lag.
			cam.transform.position = Vector3.Slerp(cam.transform.position, firstPersonCamTfm.position, 0.1f);
			cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, firstPersonCamTfm.rotation, 0.1f);
			// Escape or the right mouse button leaves first-person view. Game speed and pause keys
			// still work here, since the rest of the update is skipped.
			if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1))
			{
				ExitTrainMode();
				return;
			}
			if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.GameSpeedDecrease]))
			{
				CoreManager.instance.ChangeGameSpeed(-1, false);
				return;
			}
			if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.GameSpeedIncrease]))
			{
				CoreManager.instance.ChangeGameSpeed(1, false);
				return;
			}
			if (Input.GetKeyDown(HotKeys.hotkeyDict[HotKeyID.GameSpeedPause]))
			{
				CoreManager.instance.TogglePauseGame();
			}
			return;
		}
		// While the InputManager rotates the view, only depth of field is refreshed.
		if (InputManager.instance.isRotateViewing)
		{
			UpdateDepthOfField();
			return;
		}
		Vector3 focusPos = Vector3.zero;
		distanceToFloor = 0f;
		bool hasGroundHit = false;
		outOfRangeDir.x = 0;
		outOfRangeDir.y = 0;
		bool isOutOfRange = false;
		Ray centreRay = cam.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
		RaycastHit hit;
		// Hits within 1 unit are ignored, so the camera pressed against geometry does not count as
		// a floor hit.
		if (Physics.Raycast(centreRay, out hit, 1000f, colliderMask) && hit.transform && hit.distance > 1f)
		{
			Vector3 hitPoint = hit.point;
			distanceToFloor = hit.distance;
			float seaLevelHeight = FloorData.seaLevel * FloorTileLayerRender.HEIGHT_SCALE;
			// Below sea level, the focus is raised to the water surface and the distance scaled by
			// height ratio. Example: origin y 20, sea 2, hit y 0 gives 18/20 = 0.9 of the
			// distance.
			if (hitPoint.y < seaLevelHeight)
			{
				hitPoint.y = seaLevelHeight;
				float ratio = (centreRay.origin.y - seaLevelHeight) / (centreRay.origin.y - hit.point.y);
				distanceToFloor *= ratio;
			}
			focusPos = hitPoint;
			hasGroundHit = true;
			lastGoodCamPos = cam.transform.position;
		}
		// A follow target replaces the floor hit as the orbit focus.
		if (followEntityTfm != null)
		{
			focusPos = followEntityTfm.position;
		}
		float groundDistance;
		if (GameRender.instance.floorRender.groundPlane.Raycast(centreRay, out groundDistance))
		{
			// Mirrors CheckIfOutOfRange but also records which edge was crossed. Only the first
			// failing bound is kept, checked in the order -x, +x, -z, +z.
			if (gameMode == Game.Mode.GAME)
			{
				Vector3 groundPoint = centreRay.GetPoint(groundDistance);
				if (Player.me.team != null)
				{
					if (groundPoint.x < Player.me.team.minFogOfWarX)
					{
						outOfRangeDir.x = -1;
						isOutOfRange = true;
					}
					else if (groundPoint.x > Player.me.team.maxFogOfWarX)
					{
						outOfRangeDir.x = 1;
						isOutOfRange = true;
					}
					else if (groundPoint.z < Player.me.team.minFogOfWarY)
					{
						outOfRangeDir.y = -1;
						isOutOfRange = true;
					}
					else if (groundPoint.z > Player.me.team.maxFogOfWarY)
					{
						outOfRangeDir.y = 1;
						isOutOfRange = true;
					}
				}
				else if (groundPoint.x < Player.me.minFogOfWarX)
				{
					outOfRangeDir.x = -1;
					isOutOfRange = true;
				}
				else if (groundPoint.x > Player.me.maxFogOfWarX)
				{
					outOfRangeDir.x = 1;
					isOutOfRange = true;
				}
				else if (groundPoint.z < Player.me.minFogOfWarY)
				{
					outOfRangeDir.y = -1;
					isOutOfRange = true;
				}
				else if (groundPoint.z > Player.me.maxFogOfWarY)
				{
					outOfRangeDir.y = 1;
					isOutOfRange = true;
				}
			}
			Vector3 planePoint = centreRay.GetPoint(groundDistance);
			// Recorded only when a collider was also hit, so the fallback stays a point above real
			// ground.
			if (hasGroundHit)
			{
				lastKnownGroundPos = planePoint;
			}
		}
		shouldCullBotVoices = groundDistance > 14f;
		if (!InputManager.instance.isOverBlockingPanelUI)
		{
			// Zoom steps grow with distance. Example: scroll 0.1, distance 20, minimum 4,
			// sensitivity 0.5 gives 0.1 × 41 × 0.15 × 0.5 ≈ 0.31. Zoom hotkeys use a fixed ±0.1.
			float zoomDelta = Input.GetAxis("Mouse ScrollWheel") * (25f + (distanceToFloor - currentMinZoomDistance)) * 0.15f * zoomSensitivityFactor * zoomInversionFactor;
			if (Input.GetKey(zoomInKeyCode))
			{
				zoomDelta = 1f * hotkeyZoomSensitivityFactor;
			}
			else if (Input.GetKey(zoomOutKeyCode))
			{
				zoomDelta = -1f * hotkeyZoomSensitivityFactor;
			}
			else if (Input.anyKey && !Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt) && !Input.GetKey(panForwardKeyCode) && !Input.GetKey(panBackKeyCode) && !Input.GetKey(panLeftKeyCode) && !Input.GetKey(panRightKeyCode))
			{
				zoomDelta = 0f;
			}
			if (!Mathf.Approximately(zoomDelta, 0f))
			{
				// Input that would go further past a limit is dropped; input back toward the
				// allowed range still applies.
				if (distanceToFloor < currentMinZoomDistance && zoomDelta > 0f)
				{
					zoomDelta = 0f;
				}
				else if (distanceToFloor > currentMaxZoomDistance && zoomDelta < 0f)
				{
					zoomDelta = 0f;
				}
				zoomAmount += zoomDelta;
			}
		}
		// Inertia: about 14% of the zoom speed is lost each call.
		zoomAmount *= 0.86f;
		// Past a limit, the camera is pushed back by 1/20 of the overshoot per call. Example:
		// distance 2, minimum 4 moves it 0.1 backward along its view.
		if (distanceToFloor < currentMinZoomDistance && zoomAmount >= 0f)
		{
			cam.transform.Translate(cam.transform.forward * ((distanceToFloor - currentMinZoomDistance) / 20f), Space.World);
			zoomAmount *= 0.95f;
		}
		else if (distanceToFloor > currentMaxZoomDistance && zoomAmount <= 0f)
		{
			cam.transform.Translate(cam.transform.forward * ((distanceToFloor - currentMaxZoomDistance) / 20f), Space.World);
			zoomAmount *= 0.95f;
		}
		cam.transform.Translate(cam.transform.forward * zoomAmount, Space.World);
		bool isRotatingNow = false;
		// Euler x wraps to 360 when pitched upward, so values above 360 minus the maximum also
		// count as inside the range. A zero focus (no hit and no follow) blocks rotation.
		if (Input.GetKey(tiltUpKeyCode) && (cam.transform.localRotation.eulerAngles.x < currentTiltMaxAngle || cam.transform.localRotation.eulerAngles.x > 360f - currentTiltMaxAngle) && focusPos != Vector3.zero)
		{
			if (!isRotating)
			{
				fixedCentrePosition = focusPos;
			}
			// Tilt runs at half the orbit rate, 50 degrees per second, or 10 with Left Control.
			cam.transform.RotateAround(fixedCentrePosition, cam.transform.right, Time.deltaTime * rotationSpeed * (Input.GetKey(KeyCode.LeftControl) ? 0.2f : 1f) * 0.5f);
			isRotatingNow = true;
		}
		else if (Input.GetKey(tiltDownKeyCode) && cam.transform.localRotation.eulerAngles.x > currentTiltMinAngle && focusPos != Vector3.zero)
		{
			if (!isRotating)
			{
				fixedCentrePosition = focusPos;
			}
			cam.transform.RotateAround(fixedCentrePosition, cam.transform.right, -Time.deltaTime * rotationSpeed * (Input.GetKey(KeyCode.LeftControl) ? 0.2f : 1f) * 0.5f);
			isRotatingNow = true;
		}
		if (Input.GetKey(rotateLeftKeyCode) && focusPos != Vector3.zero)
		{
			if (!isRotating)
			{
				fixedCentrePosition = focusPos;
			}
			targetRotationSpeed = rotationSpeed * (Input.GetKey(KeyCode.LeftControl) ? 0.2f : 1f);
			cam.transform.RotateAround(fixedCentrePosition, Vector3.up, Time.deltaTime * targetRotationSpeed);
			isRotatingNow = true;
		}
		else if (Input.GetKey(rotateRightKeyCode) && focusPos != Vector3.zero)
		{
			if (!isRotating)
			{
				fixedCentrePosition = focusPos;
			}
			targetRotationSpeed = -rotationSpeed * (Input.GetKey(KeyCode.LeftControl) ? 0.2f : 1f);
			cam.transform.RotateAround(fixedCentrePosition, Vector3.up, Time.deltaTime * targetRotationSpeed);
			isRotatingNow = true;
		}
		else if (focusPos != Vector3.zero)
		{
			targetRotationSpeed *= 0.8f;
			cam.transform.RotateAround(fixedCentrePosition, Vector3.up, Time.deltaTime * targetRotationSpeed);
		}
		isRotating = isRotatingNow;
		// Pan speed grows with distance to the ground plane. Example: 1/60 s and distance 25 give
		// 0.7 × 1/60 × 30 × 1 = 0.35 per call, and five times that with a fast-pan key held.
		float panSpeed = 0.7f * (Input.GetKey(fastPanKeyCode) || Input.GetKey(fastPan2KeyCode) ? 5f : 1f) * Time.deltaTime * 30f * (groundDistance / 25f);
		Vector3 flatForward = cam.transform.forward;
		// Flattening keeps forward pans level, whatever the tilt.
		flatForward.y = 0f;
		if (Input.GetKey(panForwardKeyCode) || Input.GetKey(panForward2KeyCode))
		{
			targetPanX = panSpeed;
			// Manual panning always ends any follow.
			StopFollow();
		}
		else if (Input.GetKey(panBackKeyCode) || Input.GetKey(panBack2KeyCode))
		{
			targetPanX = -panSpeed;
			StopFollow();
		}
		else
		{
			targetPanX *= 0.8f;
		}
		cam.transform.Translate(Vector3.Normalize(flatForward) * targetPanX, Space.World);
		if (Input.GetKey(panLeftKeyCode) || Input.GetKey(panLeft2KeyCode))
		{
			targetPanY = -panSpeed;
			StopFollow();
		}
		else if (Input.GetKey(panRightKeyCode) || Input.GetKey(panRight2KeyCode))
		{
			targetPanY = panSpeed;
			StopFollow();
		}
		else
		{
			targetPanY *= 0.8f;
		}
		cam.transform.Translate(cam.transform.right * (targetPanY * 0.7f), Space.World);
		if (Input.anyKeyDown)
		{
			if (Input.GetKeyDown(returnToHeadquartersKeyCode))
			{
				// Returns to the start pose in gameplay, or to the map centre in the scenario
				// editor. Auto motion is cleared, and the headquarters is the fallback if that
				// view is out of range.
				StopFollow();
				if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY)
				{
					cam.transform.position = Game.instance.environmentVariables.gameStartCamPosition;
					cam.transform.rotation = Quaternion.Euler(Game.instance.environmentVariables.gameStartCamRotation);
				}
				else if (CoreManager.instance.mode == CoreManager.Mode.SCENARIO_EDITOR)
				{
					CentreOnMap();
				}
				autoPanXSpeed = 0f;
				autoPanYSpeed = 0f;
				autoTiltSpeed = 0f;
				autoZoomSpeed = 0f;
				autoRotateSpeed = 0f;
				bool isOutOfRangeSubCheck = CheckIfOutOfRange();
				Debug.Log("----isOutOfRangeSubCheck:" + isOutOfRangeSubCheck.ToString());
				if (isOutOfRangeSubCheck)
				{
					GoToSafeHeadquartersPos();
					return;
				}
			}
			else if (Input.GetKeyDown(jumpLocation1KeyCode))
			{
				// Pressing only records the slot and time; release or holding past the threshold
				// decides what happens below.
				jumpLocationDownId = 1;
				jumpLocationDownTimestamp = Time.time;
			}
			else if (Input.GetKeyDown(jumpLocation2KeyCode))
			{
				jumpLocationDownId = 2;
				jumpLocationDownTimestamp = Time.time;
			}
			else if (Input.GetKeyDown(jumpLocation3KeyCode))
			{
				jumpLocationDownId = 3;
				jumpLocationDownTimestamp = Time.time;
			}
			else if (Input.GetKeyDown(jumpLocation4KeyCode))
			{
				jumpLocationDownId = 4;
				jumpLocationDownTimestamp = Time.time;
			}
			else if (Input.GetKeyDown(jumpLocation5KeyCode))
			{
				jumpLocationDownId = 5;
				jumpLocationDownTimestamp = Time.time;
			}
			else if (Input.GetKeyDown(jumpLocation6KeyCode))
			{
				jumpLocationDownId = 6;
				jumpLocationDownTimestamp = Time.time;
			}
			else if (Input.GetKeyDown(jumpLocation7KeyCode))
			{
				jumpLocationDownId = 7;
				jumpLocationDownTimestamp = Time.time;
			}
			else if (Input.GetKeyDown(jumpLocation8KeyCode))
			{
				jumpLocationDownId = 8;
				jumpLocationDownTimestamp = Time.time;
			}
			else if (Input.GetKeyDown(jumpLocation9KeyCode))
			{
				jumpLocationDownId = 9;
				jumpLocationDownTimestamp = Time.time;
			}
			else if (Input.GetKeyDown(goToLastNotificationKeyCode))
			{
				StopFollow();
			}
			else if (Input.GetKeyDown(jumpToNorthKeyCode))
			{
				Vector3 eulerAngles = cam.transform.eulerAngles;
				// Orbiting by -90 minus the current yaw leaves the yaw at -90 (270 degrees).
				// Example: yaw 30 turns by -120.
				cam.transform.RotateAround(fixedCentrePosition, Vector3.up, -90f - eulerAngles.y);
			}
		}
		// Released within 0.5 s, the slot jumps to its saved view or reports it as empty. Held
		// past 0.5 s, it saves the current view and clears the slot, so the later release does
		// nothing.
		if (jumpLocationDownId > 0)
		{
			KeyCode jumpKeyCode = jumpHotkeyDictionary[jumpLocationDownId];
			float heldTime = Time.time - jumpLocationDownTimestamp;
			if (!Input.GetKey(jumpKeyCode))
			{
				if (heldTime < 0.5f)
				{
					CameraView cameraView;
					if (Player.me.jumpLocationCameraViewDict.TryGetValue(jumpLocationDownId, out cameraView))
					{
						cam.transform.position = cameraView.position;
						cam.transform.rotation = Quaternion.Euler(cameraView.rotation);
						MasterAudio.PlaySoundAndForget(customViewHitSFX);
					}
					else
					{
						MasterAudio.PlaySoundAndForget(customViewNotSetSFX);
						GameUI.instance.ShowCustomViewToastNotSet(jumpLocationDownId);
					}
				}
				jumpLocationDownId = 0;
			}
			else if (heldTime > 0.5f)
			{
				// Rotation is stored as Euler angles and turned back with Quaternion.Euler on
				// recall.
				Player.me.jumpLocationCameraViewDict[jumpLocationDownId] = new CameraView
				{
					position = cam.transform.position,
					rotation = cam.transform.rotation.eulerAngles
				};
				MasterAudio.PlaySoundAndForget(customViewSavedSFX);
				GameUI.instance.ShowCustomViewToastSaved(jumpLocationDownId);
				GameEventAggregator.Emit<int>("CUSTOM_VIEW_SET", jumpLocationDownId);
				jumpLocationDownId = 0;
			}
		}
		if (followEntityTfm != null)
		{
			CentreOnFollowTransform();
		}
		else if (!hasGroundHit && lastGoodCamPos != Vector3.zero)
		{
			cam.transform.position = lastGoodCamPos;
			zoomAmount = 0f;
		}
		// Past a fog-of-war edge, movement this call is undone when it went further out or did not
		// move back. Moves back toward the allowed area are kept.
		if (isOutOfRange)
		{
			Vector3 camDelta = cam.transform.position - prevCamPos;
			if ((outOfRangeDir.x == -1 && camDelta.x <= 0f) || (outOfRangeDir.x == 1 && camDelta.x >= 0f) || (outOfRangeDir.y == -1 && camDelta.z <= 0f) || (outOfRangeDir.y == 1 && camDelta.z >= 0f))
			{
				cam.transform.position = prevCamPos;
			}
		}
		UpdateDepthOfField();
		// Taken after all movement, so the next call's out-of-range check compares against it.
		prevCamPos = cam.transform.position;
	}

	/// <summary>
	/// Ends the intro gate on CustomLateUpdate and applies the saved depth-of-field setting.
	/// </summary>
	public void ClearIntroSequence(bool isLoadGame = false)
	{
		Destroy(introSequencer);
		introSequencer = null;
		if (Game.instance != null)
		{
			Game.instance.environmentVariables.InitGame(isLoadGame);
		}
		OnStartGameEffects();
	}

	/// <summary>
	/// Map camera update. Scrolling adds to a zoom velocity scaled by the square root of the
	/// current size. Example: size 16 and scroll 0.1 give 0.1 × 4 × 1.4 = 0.56, limited to ±8.
	/// </summary>
	public void CustomMapCameraUpdate()
	{
		float scroll = Input.GetAxis("Mouse ScrollWheel");
		if (!Mathf.Approximately(scroll, 0f))
		{
			mapTargetZoomAmount += scroll * 4f * (1f + Mathf.Sqrt(mapCam.orthographicSize) * 0.1f);
			zoomFocusPoint = mapFocusPoint;
			zoomMapPosition = mapCam.ViewportToWorldPoint(mapFocusPoint);
			if (mapTargetZoomAmount > mapMaxZoomAmount)
			{
				mapTargetZoomAmount = mapMaxZoomAmount;
			}
			if (mapTargetZoomAmount < -mapMaxZoomAmount)
			{
				mapTargetZoomAmount = -mapMaxZoomAmount;
			}
		}
		// Zoom inertia keeps running until the velocity is within ±0.01, losing 20% each call.
		if (mapTargetZoomAmount > 0.01f || mapTargetZoomAmount < -0.01f)
		{
			mapCam.orthographicSize -= mapTargetZoomAmount;
			// Rounding to two decimals keeps the size from building up tiny float steps.
			mapCam.orthographicSize = (float)System.Math.Round(mapCam.orthographicSize, 2);
			float maxSize = mapMaxOrthgraphicSize;
			if (mapCam.orthographicSize < mapMinOrthgraphicSize)
			{
				mapCam.orthographicSize = mapMinOrthgraphicSize;
			}
			else if (mapCam.orthographicSize > maxSize)
			{
				mapCam.orthographicSize = maxSize;
			}
			mapTargetZoomAmount *= 0.8f;
			// Re-anchors the map so the world point under the cursor at zoom start stays under it.
			AdjustMapToMaintainPosition(zoomMapPosition, zoomFocusPoint);
		}
		// Key pans move one twelfth of the current size per call: W/S along world x (W negative),
		// A/D along world z.
		float moveStep = mapCam.orthographicSize / 12f;
		float move = 0f;
		if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
		{
			move = -moveStep;
		}
		else if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
		{
			move = moveStep;
		}
		mapCam.transform.Translate(Vector3.right * move, Space.World);
		move = 0f;
		if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
		{
			move = -moveStep;
		}
		else if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
		{
			move = moveStep;
		}
		mapCam.transform.Translate(Vector3.forward * move, Space.World);
		ClampMapCameraPosition();
		// The map camera is rendered by hand here rather than left to render itself.
		mapCam.Render();
	}

	/// <summary>
	/// Maps 0 to 1 onto the minimum to maximum size. Example: minimum 8, maximum 29.5, value 0.5
	/// give 18.75. GetZoomFactor is its inverse.
	/// </summary>
	public void SetZoomFactor(float val)
	{
		mapCam.orthographicSize = mapMinOrthgraphicSize + (mapMaxOrthgraphicSize - mapMinOrthgraphicSize) * val;
	}

	public float GetZoomFactor()
	{
		return (mapCam.orthographicSize - mapMinOrthgraphicSize) / (mapMaxOrthgraphicSize - mapMinOrthgraphicSize);
	}

	/// <summary>
	/// Returns viewport coordinates, 0 to 1 across the map camera's view, for a floor coordinate.
	/// </summary>
	public Vector3 GetPosForWorldObj(FloorIntVector2 pos)
	{
		return mapCam.WorldToViewportPoint(pos.ToVector3FromCoord());
	}

	public void PositionMapCamera()
	{
		// Centres the map camera over the terrain at height 24, fully zoomed out.
		mapCam.transform.localPosition = new Vector3(Game.instance.settings.terrainSize / 2f, 24f, Game.instance.settings.terrainSize / 2f);
		mapCam.orthographicSize = mapMaxOrthgraphicSize;
	}

	/// <summary>
	/// Pushes the map camera back so the viewport corners stay inside the floor with a 2-unit
	/// margin. The z bounds use floorData.width and the x bounds use floorData.height. Example:
	/// bottomLeft.z of -1 moves the camera +3 on z.
	/// </summary>
	public void ClampMapCameraPosition()
	{
		Vector3 bottomLeft = mapCam.ViewportToWorldPoint(new Vector3(0f, 0f));
		Vector3 topRight = mapCam.ViewportToWorldPoint(new Vector3(1f, 1f));
		Vector3 camPos = mapCam.transform.position;
		int margin = 2;
		if (bottomLeft.z < margin)
		{
			camPos.z -= bottomLeft.z - margin;
		}
		else if (topRight.z > Game.instance.floorData.width - margin)
		{
			camPos.z -= topRight.z - (Game.instance.floorData.width - margin);
		}
		if (bottomLeft.x > Game.instance.floorData.height - margin)
		{
			camPos.x -= bottomLeft.x - (Game.instance.floorData.height - margin);
		}
		else if (topRight.x < margin)
		{
			camPos.x -= topRight.x - margin;
		}
		mapCam.transform.position = camPos;
	}

	public void MoveMapCam(Vector3 movement)
	{
		// Drag speed drops as the view widens: size 18 gives 10 + 30/10 = 13. Screen y maps to
		// world x, and screen x to negative world z.
		float divisor = 10f + (48f - mapCam.orthographicSize) / mapCamFactor;
		mapCam.transform.Translate(Vector3.right * movement.y / divisor, Space.World);
		mapCam.transform.Translate(-Vector3.forward * movement.x / divisor, Space.World);
		ClampMapCameraPosition();
	}

	/// <summary>
	/// Moves by the world difference between the start and end viewport points, so the ground that
	/// was under the start point ends under the cursor. Zoom inertia is cancelled first.
	/// </summary>
	public void MoveMapCam(Vector2 endMousePosition, Vector2 startMostPosition)
	{
		mapTargetZoomAmount = 0f;
		Vector3 endWorldPos = mapCam.ViewportToWorldPoint(endMousePosition);
		Vector3 delta = mapCam.ViewportToWorldPoint(startMostPosition) - endWorldPos;
		delta.y = 0f;
		mapCam.transform.Translate(delta, Space.World);
		ClampMapCameraPosition();
	}

	/// <summary>
	/// After a size change, shifts the map so maintainPosition sits under the viewport point
	/// targetPoint again.
	/// </summary>
	public void AdjustMapToMaintainPosition(Vector3 maintainPosition, Vector2 targetPoint)
	{
		Vector3 targetWorldPos = mapCam.ViewportToWorldPoint(targetPoint);
		Vector3 delta = maintainPosition - targetWorldPos;
		delta.y = 0f;
		mapCam.transform.Translate(delta, Space.World);
		ClampMapCameraPosition();
	}

	public void SetMapFocusPoint(Vector2 point)
	{
		mapFocusPoint = point;
	}

	private void RefreshEffects()
	{
	}

	/// <summary>
	/// Needs the profile to hold all three settings. Depth of field starts off and is only turned
	/// on from the user setting by OnStartGameEffects, after the intro.
	/// </summary>
	private void InitEffects()
	{
		ambientOcclusion = volume.profile.GetSetting<AmbientOcclusion>();
		ambientOcclusion.active = ProjectRomeUser.me.isAmbientOcclusionEnabled;
		vignette = volume.profile.GetSetting<Vignette>();
		vignette.active = ProjectRomeUser.me.isVignetteEnabled;
		depthOfField = volume.profile.GetSetting<DepthOfField>();
		depthOfField.active = false;
		GameEventAggregator.Listen(this, "depthOfFieldChanged", OnDoFChanged);
		GameEventAggregator.Listen(this, "ambientOcclusionChanged", OnAmbientOcclusionChanged);
		GameEventAggregator.Listen(this, "vignetteChanged", OnVignetteChanged);
	}

	private void OnDoFChanged()
	{
		if (depthOfField != null)
		{
			depthOfField.active = ProjectRomeUser.me.isDepthOfFieldEnabled;
		}
	}

	private void OnAmbientOcclusionChanged()
	{
		if (ambientOcclusion != null)
		{
			ambientOcclusion.active = ProjectRomeUser.me.isAmbientOcclusionEnabled;
		}
	}

	private void OnVignetteChanged()
	{
		if (vignette != null)
		{
			vignette.active = ProjectRomeUser.me.isVignetteEnabled;
		}
	}

	private void OnStartGameEffects()
	{
		OnDoFChanged();
	}

	/// <summary>
	/// Skipped when no floor was measured, so the last focus stays. Example: distance 20 gives a
	/// focal length of 50 + 100 = 150.
	/// </summary>
	private void UpdateDepthOfField()
	{
		if (distanceToFloor <= 0f)
		{
			return;
		}
		depthOfField.focusDistance.value = distanceToFloor;
		depthOfField.focalLength.value = 50f + distanceToFloor * 5f;
		float tiltAngle = cam.transform.rotation.eulerAngles.x;
		// Fog thickens as the camera levels out (tilt toward 0) and thins with distance. Example:
		// tilt 60, fogFactor 100, fogDistanceFactor 2, distance 20 give 30/140 ≈ 0.21.
		RenderSettings.fogDensity = (90f - tiltAngle) / (fogFactor + distanceToFloor * fogDistanceFactor);
	}
}
