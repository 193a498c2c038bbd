/*
 * Renders the headquarters and applies the owner's two colours to two mesh sets. On the
 * HQSpecialInit event it either plays the opening rocket landing for the local player's HQ or
 * throws away the intro props. DoLandCo runs the landing in timed phases while DoCheckSkipLandCo
 * polls for a skip key. Both end in EndLandCo, which stops the two coroutines, undoes DoLandCo's
 * hiding, restores the floor and path state and starts the game. DoLandCo writes the saved camera
 * pose and path status, and EndLandCo reads them back.
 */
using MiroRix.UI;
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeadquartersRender : BuildingRender {
	// Public Fields

	[Header("Headquarters")]
	public Transform rocketTfm;
	public Transform rocketInternalTfm;
	public Transform camCloseUp;
	public Transform camCloseUpTargetTfm;
	public CaptainUnitRender captainUnit;
	public BotFace captainFace;
	public List<ParticleSystem> particleSystems;
	public Animator rocketAnim;

	public List<UnitMeshRendererMaterialRef> colouredMeshRendererRefs;
	public List<UnitMeshRendererMaterialRef> mainShipMeshRendererRefs;

	[Header("audio")]
	[SoundGroup]
	public string buildingHQLandingSFX;

	// Private Fields

	private PlaySoundResult damageSoundResult;
	private Headquarters headquarters;

	private bool isLandingCo;
	/// <summary>
	/// Handles kept so that EndLandCo can stop both coroutines, whichever path ends the landing.
	/// </summary>
	private Coroutine landCo;
	private Coroutine checkSkipLandCo;

	/// <summary>
	/// Camera pose that EndLandCo restores on a forced stop; saved at the start of the landing and
	/// saved again at the start of the close-up.
	/// </summary>
	private Vector3 prevWorldPos;
	private Quaternion prevWorldRot;
	/// <summary>
	/// Land route status of the flag tile, blanked during the landing and put back by EndLandCo.
	/// </summary>
	private FloorTileLayer.RoadPathNeighbourStatus prevPathStatus;

	private int currentDamageId;

	// Base Methods

	public override void OnCreation(Entity entity) {
		base.OnCreation(entity);

		headquarters = entity as Headquarters;
	}

	protected override void OnChangeColour() {
		base.OnChangeColour();

		// The shared block is cleared and given the first owner colour for the coloured parts,
		// then overwritten with the second colour for the main ship parts; each SetPropertyBlock
		// call applies whichever colour is current.
		EntityRender.propertyBlock.Clear();
		Color color1 = building.ownerData.owner.colourId.ToColour1();
		Color color2 = building.ownerData.owner.colourId.ToColour2();

		EntityRender.propertyBlock.SetColor("_Color", color1);
		foreach (UnitMeshRendererMaterialRef meshRendererRef in colouredMeshRendererRefs) {
			meshRendererRef.meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, meshRendererRef.materialIndex);
		}

		EntityRender.propertyBlock.SetColor("_Color", color2);
		foreach (UnitMeshRendererMaterialRef meshRendererRef in mainShipMeshRendererRefs) {
			meshRendererRef.meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, meshRendererRef.materialIndex);
		}
	}

	protected override void OnOwnerChanged() {
		base.OnOwnerChanged();
		// Reapplies colours so the new owner's colours replace the old ones.
		OnChangeColour();
	}

	private void OnEventSpecialHQInit() {
		Debug.LogFormat("OnEventSpecialHQInit");
		CameraManager.instance.InitCam();

		if (headquarters.ownerData.owner == Player.me) {
			// The intro plays only in default playback at or before tick zero; a replay or a later
			// tick goes straight to refreshed floors with the captain removed.
			if (Game.instance.playbackMode == Game.PlaybackMode.DEFAULT && Game.instance.gameTick <= 0) {
				landCo = StartCoroutine(DoLandCo());
				checkSkipLandCo = StartCoroutine(DoCheckSkipLandCo());
			} else {
				InputManager.instance.ClearIntroSequence();
				CameraManager.instance.ClearIntroSequence(true);
				headquarters.occupierData.RefreshFloor();
				if (headquarters.flag != null) {
					headquarters.flag.occupierData.RefreshFloor();
				}
				Destroy(captainUnit.gameObject);
			}
		} else {
			// Other players' HQs never play the intro, so the captain and the landing particles
			// are destroyed at once.
			Destroy(captainUnit.gameObject);
			foreach (var pS in particleSystems) {
				Destroy(pS.gameObject);
			}
		}
	}

	private IEnumerator DoCheckSkipLandCo() {
		while (true) {
			if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space)) {
				// Skipping works only in LOCAL network mode and is ignored while StoryIntroWindow
				// is the current window.
				if (Game.instance.networkMode == Game.NetworkMode.LOCAL) {
					if (WindowManager.instance.GetCurrentWindow() == null || !(WindowManager.instance.GetCurrentWindow() is StoryIntroWindow)) {
						EndLandCo();
					}
				}
			}
			// Polls once per frame until EndLandCo stops this coroutine.
			yield return null;
		}
	}

	private IEnumerator DoLandCo() {
		InputManager.instance.StartIntroSequence();

		prevWorldPos = CameraManager.instance.cam.transform.position;
		prevWorldRot = CameraManager.instance.cam.transform.rotation;

		Vector3 lookAtPos = transform.position;
		// Aims the camera at a point 30 units above the HQ.
		lookAtPos.y += 30f;
		CameraManager.instance.cam.transform.LookAt(lookAtPos);

		if (Game.instance.scenarioData.scenarioId == ScenarioManager.ScenarioID.TUTORIAL) {
			WindowManager.instance.OpenWindow<StoryIntroWindow>();

			// Waits for the story window to open and then close before the rocket starts.
			while (WindowManager.instance.GetCurrentWindow() == null) { yield return null; }
			while (WindowManager.instance.GetCurrentWindow() != null) { yield return null; }

		}

		rocketAnim.SetTrigger("Start");

		// Resuming the game also ends the landing; EndLandCo removes this listener.
		GameEventAggregator.Listen(this, "gameResumed", () => { EndLandCo(); });

		CameraManager.instance.introSequencer.SetTarget(rocketTfm);

		MasterAudio.PlaySoundAndForget(buildingHQLandingSFX);

		for (int i = 0; i < particleSystems.Count; ++i) {
			particleSystems[i].Play();
		}

		CameraManager.instance.introSequencer.ChangeMode(IntroSequencer.Mode.LANDING);
		CameraManager.instance.introSequencer.InitiateRotation();

		ResourceSingleton<GlobalAssetManager>.Instance.DisableLandRouteFloor();

		// The HQ floor layers are reset and the flag is hidden for the landing; EndLandCo
		// refreshes the floors, shows the flag and restores the saved path status.
		headquarters.occupierData.ResetLayers();
		headquarters.flag.GetRender().Hide();

		headquarters.flag.occupierData.ResetLayers();
		prevPathStatus = headquarters.flag.occupierData.mainBaseLayer.landRouteNeighbourStatus;
		headquarters.flag.occupierData.mainBaseLayer.landRouteNeighbourStatus = FloorTileLayer.RoadPathNeighbourStatus.BLANK;
		botGeneratorRender.gameObject.SetActive(false);

		// One frame passes before stored items receive a visibility toggle event with 0; EndLandCo
		// sends them 1.
		yield return null;

		ReusableData.tempItems.Clear();
		headquarters.specialStorageData.GetAllStoredItems(ReusableData.tempItems);
		int itemI = ReusableData.tempItems.Count;
		while (itemI-- > 0) {
			ReusableData.tempItems[itemI].AddEvent(EntityEvent.Type.EntityToggleVisibility, 0);
		}

		// Holding K lengthens the landing phase from 5 to 20 seconds.
		yield return new WaitForSeconds(Input.GetKey(KeyCode.K) ? 20f : 5f);

		CameraManager.instance.introSequencer.ChangeMode(IntroSequencer.Mode.CLOSE_UP);

		captainUnit.RefreshColour(entity.ownerData.owner.colourId);
		captainUnit.animator.SetTrigger("Start");

		// Overwrites the pose saved at the start, so a forced stop after this point returns the
		// camera to where the landing phase left it.
		prevWorldPos = CameraManager.instance.cam.transform.position;
		prevWorldRot = CameraManager.instance.cam.transform.rotation;

		// TransformPoint of the zero vector gives camCloseUp's world position.
		CameraManager.instance.cam.transform.position = camCloseUp.TransformPoint(Vector3.zero);

		CameraManager.instance.introSequencer.SetTarget(camCloseUpTargetTfm);

		yield return new WaitForSeconds(5.5f);

		// When the close-up runs to its end, a networked game still force-stops and restores the
		// camera, while a local game zooms out from the rocket.
		EndLandCo(Game.instance.networkMode == Game.NetworkMode.NETWORKED);
	}

	/// <summary>
	/// isForceStop defaults to true, which is what the skip key and the gameResumed listener get.
	/// </summary>
	private void EndLandCo(bool isForceStop = true) {
		GameEventAggregator.StopListening(this, "gameResumed");

		rocketAnim.SetTrigger("Finish");
		MasterAudio.FadeOutAllOfSound(buildingHQLandingSFX, 2f);

		if (landCo != null) {
			StopCoroutine(landCo);
		}

		if (checkSkipLandCo != null) {
			StopCoroutine(checkSkipLandCo);
		}

		headquarters.flag.GetRender().Show();

		headquarters.SetState(Building.State.ACTIVE);

		headquarters.occupierData.RefreshFloor();

		ReusableData.tempItems.Clear();
		headquarters.specialStorageData.GetAllStoredItems(ReusableData.tempItems);
		int itemI = ReusableData.tempItems.Count;
		while (itemI-- > 0) {
			ReusableData.tempItems[itemI].AddEvent(EntityEvent.Type.EntityToggleVisibility, 1);
		}

		// A forced stop clears the intro sequence and returns the camera to the saved pose;
		// otherwise the sequencer zooms out from the rocket.
		if (isForceStop) {
			InputManager.instance.ClearIntroSequence();
			CameraManager.instance.ClearIntroSequence(false);
			CameraManager.instance.SetCamPosition(prevWorldPos, prevWorldRot);
		} else {
			CameraManager.instance.introSequencer.StartZoomOut(rocketTfm);
		}

		ResourceSingleton<GlobalAssetManager>.Instance.EnableLandRouteFloor();

		headquarters.flag.occupierData.RefreshFloor();
		headquarters.flag.occupierData.mainBaseLayer.landRouteNeighbourStatus = prevPathStatus;

		botGeneratorRender.gameObject.SetActive(true);
		Destroy(captainUnit.gameObject);
		// Stored items are fetched again and each one has a render created.
		ReusableData.tempItems.Clear();
		(building as Headquarters).specialStorageData.GetAllStoredItems(ReusableData.tempItems);
		foreach (Item item in ReusableData.tempItems)
			item.CreateRender();

		foreach (var pS in particleSystems) {
			Destroy(pS.gameObject);
		}

		// Only the local player's HQ starts the game.
		if (headquarters.ownerData.owner.IsMe()) {
			CoreManager.instance.StartGame();
		}
	}

	public override bool ProcessEvent(EntityEvent entityEvent) {
		if (!base.ProcessEvent(entityEvent)) {
			switch (entityEvent.type) {
			case EntityEvent.Type.HQSpecialInit:
				OnEventSpecialHQInit();
				return true;
			}
		}
		return false;
	}
}
