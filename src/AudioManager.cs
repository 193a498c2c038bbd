/*
 * Drives all game audio through MasterAudio: menu and game playlists, stereo ambience that follows
 * the camera view, UI and unit sounds, saved volume levels, and fades on pause and game end. Awake
 * builds the lookup tables and Start loads saved volumes. InitGame must run before CustomUpdate,
 * because CustomUpdate uses the camera and ambient handles that InitGame sets up. Each
 * CustomUpdate casts two rays, at points left and right of screen centre, and reads ambience
 * factors from the floor tile layer each ray hits. It eases influence values toward those factors
 * and then sets the volume and pan of each ambient source. UnInitGame reverses InitGame and
 * switches back to the main menu playlist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class AudioManager : BaseMonoBehaviour {

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so while several managers exist it points to the one
	/// that woke last.
	/// </summary>
	public static AudioManager instance;

	[Header("Music")]
	public PlaylistController mainPlaylistController;
	public string mainPlaylist;
	public DelayBetweenSongs delayLogic;
	public string musicVictory = "music_victory";
	public string mainMenuPlaylist;

	[Space]
	[Header("Ambient Parameters")]
	public Transform ambientSoundTfm;
	public float deepWaterDepth;
	public float mountainHeight;
	public float ambienceFadeOutTime;
	public float distanceLeft = 100f;
	public float distanceRight = 100f;

	[Space]
	[Header("Ambient Sound Groups")]
	[SoundGroup]
	public string shorelineSFX;
	public float shorelineVolumeFactor = 1f;
	[SoundGroup]
	public string deepSeaSFX;
	public float deepSeaVolumeFactor = 1f;
	[SoundGroup]
	public string mountainTopSFX;
	public float mountainTopVolumeFactor = 1f;
	[SoundGroup]
	public string forestSFX;
	public float forestVolumeFactor = 1f;
	[SoundGroup]
	public string plainsSFX;
	public float plainsVolumeFactor = 1f;

	[Space]
	[Header("Defaults")]
	[SoundGroup]
	public string defaultProjectileFireSFX;
	[SoundGroup]
	public string defaultProjectileFireLayerSFX;
	[SoundGroup]
	public string defaultProjectileImpactSFX;

	[Space]
	[Header("UI - Notifications")]
	public List<NotificationSFXItem> notificationSFXs;

	/// <summary>
	/// Filled in Awake from notificationSFXs; when two items share a type, the later item's sound
	/// wins.
	/// </summary>
	public Dictionary<Notification2.Type, string> notificationSFXDict = new Dictionary<Notification2.Type, string>();

	[Serializable]
	public class NotificationSFXItem {
		public Notification2.Type type;
		[SoundGroup]
		public string sfx;
	}

	[Space]
	[Header("UI - Warnings")]
	[SoundGroup]
	public string warningLowTreesSFX;
	[SoundGroup]
	public string warningLowResidenceSatisfactionSFX;
	[SoundGroup]
	public string warningBuildMoreResidencesSFX;

	[Space]
	[Header("UI - Interactions")]
	[SoundGroup]
	public string mainMenuSFX;
	[SoundGroup]
	public string closeWindowSFX;
	[SoundGroup]
	public string buildRotateSFX;
	[SoundGroup]
	public string buildFlipSFX;
	[SoundGroup]
	public string buildPlaceSmallSFX;
	[SoundGroup]
	public string buildPlaceLargeSFX;
	public readonly HashSet<BuildingID> smallBuildings = new HashSet<BuildingID> {
		BuildingID.Well,
		BuildingID.Residence,
		BuildingID.Lumberjack_Hut,
		BuildingID.Fishing_Hut
	};

	[SoundGroup]
	public string placeStartFlagSFX;
	[SoundGroup]
	public string setWaypointFlagSFX;
	[SoundGroup]
	public string placeEndFlagSFX;
	[SoundGroup]
	public string removeFlagSFX;
	[SoundGroup]
	public string removeBuildingSFX;
	[SoundGroup]
	public string invalidPlacementSFX;
	[SoundGroup]
	public string placeTrackSFX;
	[SoundGroup]
	public string removeTrackSFX;
	[SoundGroup]
	public string connectTrackSFX;
	[SoundGroup]
	public string selectEntitySFX;
	[SoundGroup]
	public string copySettingsSFX;
	[SoundGroup]
	public string pasteSettingsSFX;
	[SoundGroup]
	public string togglePrioritiseSFX;
	[SoundGroup]
	public string upgradeSFX;

	[Space]
	[Header("UI - Interactions - Units")]
	public List<UnitInteractionSFXReference> unitInteractionsSFXs;

	/// <summary>
	/// Built in Awake from unitInteractionsSFXs, where the later entry for a repeated UnitID wins;
	/// PlayInteractionSound reads it.
	/// </summary>
	private Dictionary<UnitID, string> unitInteractionDict = new Dictionary<UnitID, string>();

	[Space]
	[Header("Boats")]
	[SoundGroup]
	public string boatConstructionCompleteSFX;
	[SoundGroup]
	public string boatArrivalBellSFX;

	[Space]
	[Header("UI - Miscellaneous")]
	[SoundGroup]
	public string testVolumeChangeSFX;

	[Space]
	[Header("Debug")]
	public Transform debugAmbienceTargetLeftTfm;
	public Transform debugAmbienceTargetRightTfm;

	/// <summary>
	/// With the default values, CustomUpdate keeps the ray offset factor between 0.2 and 0.8 of
	/// half the screen width. The offset is widest when the camera is near the floor and narrowest
	/// once its distance reaches this value.
	/// </summary>
	public float centreXOffsetDistanceFactor = 100;
	public float minXOffsetDistanceFactor = 0.2f;
	public float maxXOffsetDistanceFactor = 0.8f;

	public float panFactor = 1;
	/// <summary>
	/// The rays start at Screen.height divided by this value, measured from the bottom of the
	/// screen; with 8, that is one eighth of the way up.
	/// </summary>
	public float screenYFactor = 8;
	/// <summary>
	/// Each CustomUpdate closes this fraction of the gap between the current and target influence;
	/// with 0.1, a step from 0 toward 1 gives 0.1, then 0.19, then 0.271.
	/// </summary>
	public float volChangeFactor = 0.1f; // between 0 and 1
	public float volFactorDistance = 30; // at this distance, ambient volume is where it's defined as in the volume matrix

	public float treeMaxInfluence = 0.2f;
	public float treeInfluenceRadius = 5f;
	public float shorelineInfluenceRadius = 5f;

	/// <summary>
	/// The comparer checks equality and hashes on the enum's integer value. Only this map includes
	/// PLAINS; the played, influence and volume maps hold four types.
	/// </summary>
	private Dictionary<AmbientSoundType, string> ambientTypeDict = new Dictionary<AmbientSoundType, string>(AmbientSoundTypeComparer.instance);

	private FloorTileLayer currentFocusLayerLeft = null;
	private FloorTileLayer currentFocusLayerRight = null;

	private AmbientSoundType currentAmbientSoundType;
	private AmbientSoundType previousAmbientSoundType;

	// to store which sounds are going to be/are playing
	private List<AmbientSoundType> availableAmbientTypes = new List<AmbientSoundType>() {
		AmbientSoundType.DEEP_SEA,
		AmbientSoundType.FOREST,
		AmbientSoundType.MOUNTAIN_TOP,
		AmbientSoundType.SHORELINE,
	};
	/// <summary>
	/// Keys are set in InitGame, and the CustomUpdate volume loop runs over exactly these keys, so
	/// a type with no entry here is never heard.
	/// </summary>
	private Dictionary<AmbientSoundType, PlaySoundResult> ambientPSRDict = new Dictionary<AmbientSoundType, PlaySoundResult>(AmbientSoundTypeComparer.instance);

	/// <summary>
	/// Current influence per type for each side; CustomUpdate eases these toward the matching
	/// target maps.
	/// </summary>
	private Dictionary<AmbientSoundType, float> ambientTypeLeftInfluenceDict = new Dictionary<AmbientSoundType, float>(AmbientSoundTypeComparer.instance);
	private Dictionary<AmbientSoundType, float> ambientTypeRightInfluenceDict = new Dictionary<AmbientSoundType, float>(AmbientSoundTypeComparer.instance);

	/// <summary>
	/// Targets change only when a ray lands on a new floor layer. No code here sets MOUNTAIN_TOP,
	/// so its target stays at the 0 written by InitGame.
	/// </summary>
	private Dictionary<AmbientSoundType, float> ambientTypeLeftTargetInfluenceDict = new Dictionary<AmbientSoundType, float>(AmbientSoundTypeComparer.instance);
	private Dictionary<AmbientSoundType, float> ambientTypeRightTargetInfluenceDict = new Dictionary<AmbientSoundType, float>(AmbientSoundTypeComparer.instance);

	private Dictionary<AmbientSoundType, float> ambientTypeVolumeFactorDict = new Dictionary<AmbientSoundType, float>(AmbientSoundTypeComparer.instance);

	private float currentXOffset = 0;
	private float currentDist = 0;
	private float xOffsetFactor;
	private Camera cam;
	private int hitLayerMask;
	private int landLayer;
	private int waterLayer;
	
	/// <summary>
	/// Hold the layer hit on the previous update, so that target influences are rewritten only when
	/// the hit layer changes.
	/// </summary>
	private FloorTileLayer prevFocusLayerLeft = null;
	private FloorTileLayer prevFocusLayerRight = null;

	/// <summary>
	/// Started only when DevTools is on; UnInitGame stops it and clears the field.
	/// </summary>
	private Coroutine checkMusicCo;
	private string lastMusicClipName = "";

	/// <summary>
	/// Start loads these from PlayerPrefs, the Update methods change them, and Save writes them
	/// back under the same keys.
	/// </summary>
	public float masterVolume { get; private set; }
	public float musicVolume { get; private set; }
	public float sfxVolume { get; private set; }

	~AudioManager() {
		Debug.Log("#FINALIZE# finalise AudioManager["+this.GetHashCode()+"]");
	}

	void Awake() {
		// Bit mask of the Floor, Wall and CustomWater layers, so the CustomUpdate rays ignore
		// every other layer.
		instance = this;
		// will be the main listener
		hitLayerMask = 1 << LayerMask.NameToLayer("Floor") | 1 << LayerMask.NameToLayer("Wall") | 1 << LayerMask.NameToLayer("CustomWater");
		landLayer = LayerMask.NameToLayer("Floor");
		waterLayer = LayerMask.NameToLayer("CustomWater");

		// paramater to SFX map
		ambientTypeDict[AmbientSoundType.DEEP_SEA] = deepSeaSFX;
		ambientTypeDict[AmbientSoundType.FOREST] = forestSFX;
		ambientTypeDict[AmbientSoundType.MOUNTAIN_TOP] = mountainTopSFX;
		ambientTypeDict[AmbientSoundType.PLAINS] = plainsSFX;
		ambientTypeDict[AmbientSoundType.SHORELINE] = shorelineSFX;

		// Turns the inspector lists into dictionaries so lookups are by key instead of by scanning
		// the list.
		foreach (NotificationSFXItem notificationSFX in notificationSFXs) {
			notificationSFXDict[notificationSFX.type] = notificationSFX.sfx;
		}
		foreach (UnitInteractionSFXReference unitInteractionSFX in unitInteractionsSFXs) {
			unitInteractionDict[unitInteractionSFX.unitTypeId] = unitInteractionSFX.sfx;
		}
	}

	void Start() {
		// retrieve playerpref settings
		masterVolume = PlayerPrefs.GetFloat("masterVolume", 1);
		musicVolume = PlayerPrefs.GetFloat("musicVolume", 1);
		sfxVolume = PlayerPrefs.GetFloat("sfxVolume", 1);
		// set the values.
		UpdateMasterVolume(masterVolume);
		UpdateMusicVolume(musicVolume);
		UpdateSFXVolume(sfxVolume);
	}

	public void InitGame() {
		cam = CameraManager.instance.cam;
		// This object's listener stays off during play and UnInitGame turns it back on.
		GetComponent<AudioListener>().enabled = false;

		if (ResourceSingleton<DevTools>.Instance.isOn) {
			checkMusicCo = StartCoroutine(CheckMusicCo());
		}
		GameEventAggregator.Listen(this, "gamePaused", OnGamePaused);
		GameEventAggregator.Listen(this, "gameResumed", OnGameResumed);

		// Both sides need an entry for every available type, because CustomUpdate uses the indexer
		// to read these maps and a missing key would throw.
		foreach (AmbientSoundType type in availableAmbientTypes) {
			ambientTypeLeftInfluenceDict[type] = 0;
			ambientTypeLeftTargetInfluenceDict[type] = 0;
			ambientTypeRightInfluenceDict[type] = 0;
			ambientTypeRightTargetInfluenceDict[type] = 0;
		}

		// Each sound starts at volume 0. The returned PlaySoundResult is kept so that CustomUpdate
		// can set the volume and pan of its AudioSource directly.
		ambientPSRDict[AmbientSoundType.DEEP_SEA] = MasterAudio.PlaySound(deepSeaSFX, 0, null, 0, null);
		ambientPSRDict[AmbientSoundType.SHORELINE] = MasterAudio.PlaySound(shorelineSFX, 0, null, 0, null);
		ambientPSRDict[AmbientSoundType.FOREST] = MasterAudio.PlaySound(forestSFX, 0, null, 0, null);
		ambientPSRDict[AmbientSoundType.MOUNTAIN_TOP] = MasterAudio.PlaySound(mountainTopSFX, 0, null, 0, null);

		ambientTypeVolumeFactorDict[AmbientSoundType.DEEP_SEA] = deepSeaVolumeFactor;
		ambientTypeVolumeFactorDict[AmbientSoundType.SHORELINE] = shorelineVolumeFactor;
		ambientTypeVolumeFactorDict[AmbientSoundType.FOREST] = forestVolumeFactor;
		ambientTypeVolumeFactorDict[AmbientSoundType.MOUNTAIN_TOP] = mountainTopVolumeFactor;

		// The markers are hidden, but CustomUpdate still moves them to the ray hit points.
		debugAmbienceTargetLeftTfm.gameObject.SetActive(false);
		debugAmbienceTargetRightTfm.gameObject.SetActive(false);
	}

	private IEnumerator CheckMusicCo() {
		// https://darktonic.com/2015/12/hey-whats-that-song/
		while (true) {
			// Checks the current playlist clip every 10 seconds and stores its name when it
			// changes.
			AudioClip clip = mainPlaylistController.CurrentPlaylistClip;
			if (clip != null && !clip.name.Equals(lastMusicClipName)) {
				lastMusicClipName = clip.name;
			}
			yield return new WaitForSeconds(10f);
		}
	}

	public void UnInitGame() {
		cam = null;

		currentFocusLayerLeft = null;
		currentFocusLayerRight = null;

		prevFocusLayerLeft = null;
		prevFocusLayerRight = null;

		GetComponent<AudioListener>().enabled = true;
		delayLogic.UnInitGame();
		// Stops the game playlists before the main menu playlist starts at the end of this method.
		MasterAudio.StopAllPlaylists();

		if (checkMusicCo != null) {
			StopCoroutine(checkMusicCo);
			checkMusicCo = null;
		}

		GameEventAggregator.StopListening(this, "gamePaused");
		GameEventAggregator.StopListening(this, "gameResumed");

		// Stops the four ambient groups. The old handles stay in ambientPSRDict until the next
		// InitGame replaces them.
		MasterAudio.StopAllOfSound(deepSeaSFX);
		MasterAudio.StopAllOfSound(shorelineSFX);
		MasterAudio.StopAllOfSound(forestSFX);
		MasterAudio.StopAllOfSound(mountainTopSFX);

		MasterAudio.StartPlaylist(mainMenuPlaylist);
	}

	void OnDestroy() {
		Debug.Log("AudioManager.OnDestroy");
		instance = null;

		prevFocusLayerLeft = null;
		prevFocusLayerRight = null;

		currentFocusLayerLeft = null;
		currentFocusLayerRight = null;
	}

	public void OnStartGame() {
		MasterAudio.StartPlaylist(mainPlaylist);
		delayLogic.OnStartGame();
	}

	public void CustomUpdate() {
		currentDist = CameraManager.instance.distanceToFloor;
		float halfScreenWidth = Screen.width / 2f;
		float halfScreenHeight = Screen.height / screenYFactor;

		// Example: at a floor distance of 50 with centre 100, this gives 0.5, then 0.7 after the
		// minimum is added. At distance 0 it gives 1.2, which is capped to 0.8; at 100 or more it
		// gives 0.2.
		xOffsetFactor = 1 - (currentDist / centreXOffsetDistanceFactor);
		if (xOffsetFactor < 0) {
			xOffsetFactor = 0;
		}
		xOffsetFactor += minXOffsetDistanceFactor;
		if (xOffsetFactor > maxXOffsetDistanceFactor) {
			xOffsetFactor = maxXOffsetDistanceFactor;
		}

		// Example: on a 1920-pixel-wide screen with factor 0.7, the offset is 672, so the rays
		// start at x 288 and x 1632.
		currentXOffset = halfScreenWidth * xOffsetFactor;

		Vector3 screenPosL = new Vector3(halfScreenWidth - currentXOffset, halfScreenHeight, 0);
		Vector3 screenPosR = new Vector3(halfScreenWidth + currentXOffset, halfScreenHeight, 0);


		RaycastHit hitInfo;
		Vector3 hitPoint = Vector3.zero;

		// The last hit is saved before the current layers are cleared, so the change checks below
		// compare against it.
		prevFocusLayerLeft = currentFocusLayerLeft;
		prevFocusLayerRight = currentFocusLayerRight;

		currentFocusLayerLeft = null;
		currentFocusLayerRight = null;

		// On a miss, or a ray longer than 2000 units, the focus layer stays null, distanceLeft
		// keeps its old value, the targets do not change and hitPoint stays at the origin.
		if (Physics.Raycast(cam.ScreenPointToRay(screenPosL), out hitInfo, 2000f, hitLayerMask) && hitInfo.transform) {
			hitPoint = hitInfo.point;
			distanceLeft = hitInfo.distance;
			if (hitInfo.transform.gameObject.layer == waterLayer) {
				// A water hit uses the tile's sea layer and any other hit uses its land layer; the
				// ?. operator gives null when no tile is at that point.
				currentFocusLayerLeft = Game.instance.floorData.GetFloorTileAtWorldPos(hitPoint)?.seaLayer;
			} else {
				currentFocusLayerLeft = Game.instance.floorData.GetFloorTileAtWorldPos(hitPoint)?.landLayer;
			}
		}


		Vector3 hitPointR = Vector3.zero;
		if (Physics.Raycast(cam.ScreenPointToRay(screenPosR), out hitInfo, 2000f, hitLayerMask) && hitInfo.transform) {
			hitPointR = hitInfo.point;
			distanceRight = hitInfo.distance;
			if (hitInfo.transform.gameObject.layer == waterLayer) {
				currentFocusLayerRight = Game.instance.floorData.GetFloorTileAtWorldPos(hitPointR)?.seaLayer;
			} else {
				currentFocusLayerRight = Game.instance.floorData.GetFloorTileAtWorldPos(hitPointR)?.landLayer;
			}
		}

		// A null layer never clears the targets, so the ambience of the last hit layer stays until
		// a different layer is hit.
		if (currentFocusLayerLeft != null && currentFocusLayerLeft != prevFocusLayerLeft) {
			ambientTypeLeftTargetInfluenceDict[AmbientSoundType.FOREST] = currentFocusLayerLeft.ambienceForestFactor;
			ambientTypeLeftTargetInfluenceDict[AmbientSoundType.SHORELINE] = currentFocusLayerLeft.ambienceShorelineFactor;
			ambientTypeLeftTargetInfluenceDict[AmbientSoundType.DEEP_SEA] = currentFocusLayerLeft.ambienceDeepSeaFactor;
			prevFocusLayerLeft = currentFocusLayerLeft;
		}

		if (currentFocusLayerRight != null && currentFocusLayerRight != prevFocusLayerRight) {
			ambientTypeRightTargetInfluenceDict[AmbientSoundType.FOREST] = currentFocusLayerRight.ambienceForestFactor;
			ambientTypeRightTargetInfluenceDict[AmbientSoundType.SHORELINE] = currentFocusLayerRight.ambienceShorelineFactor;
			ambientTypeRightTargetInfluenceDict[AmbientSoundType.DEEP_SEA] = currentFocusLayerRight.ambienceDeepSeaFactor;
			prevFocusLayerRight = currentFocusLayerRight;
		}

		// lerp towards target influence values;
		foreach (KeyValuePair<AmbientSoundType, float> pair in ambientTypeLeftTargetInfluenceDict) {
			ambientTypeLeftInfluenceDict[pair.Key] = ambientTypeLeftInfluenceDict[pair.Key] + ((pair.Value - ambientTypeLeftInfluenceDict[pair.Key]) * volChangeFactor);
		}
		foreach (KeyValuePair<AmbientSoundType, float> pair in ambientTypeRightTargetInfluenceDict) {
			ambientTypeRightInfluenceDict[pair.Key] = ambientTypeRightInfluenceDict[pair.Key] + ((pair.Value - ambientTypeRightInfluenceDict[pair.Key]) * volChangeFactor);
		}

		// Factor based on distance
		float factorLeft = (1 - (distanceLeft / volFactorDistance));
		float factorRight = (1 - (distanceRight / volFactorDistance));
		foreach (KeyValuePair<AmbientSoundType, PlaySoundResult> pair in ambientPSRDict) {
			// Example: left influence 0.8 and right 0.2, both sides at factor 0.5, give 0.4 + 0.1
			// = 0.5. Squared this is 0.25, then scaled by the type's volume factor; the clamp
			// keeps the value between 0 and 1 before squaring.
			float volume = (ambientTypeLeftInfluenceDict[pair.Key] * factorLeft) + (ambientTypeRightInfluenceDict[pair.Key] * factorRight);
			if (volume < 0) {
				volume = 0;
			} else if (volume > 1) {
				volume = 1;
			}
			// formula to roughly keep the waveform type volumes to the defined standards
			pair.Value.ActingVariation.VarAudio.volume = (volume * volume) * ambientTypeVolumeFactorDict[pair.Key];
			// Left influence pans toward -1 and right toward +1; with influences 0.8 and 0.2 and
			// panFactor 1, the pan is -0.6.
			pair.Value.ActingVariation.VarAudio.panStereo = (ambientTypeLeftInfluenceDict[pair.Key] * -panFactor) + (ambientTypeRightInfluenceDict[pair.Key] * panFactor);
		}

		debugAmbienceTargetLeftTfm.transform.position = hitPoint;
		debugAmbienceTargetRightTfm.transform.position = hitPointR;

	}

	public void PlayInteractionSound(Entity entity) {
		// Only unit entities whose typeId has a mapped sound play anything; the sound plays at the
		// entity's render transform.
		if (entity.type == EntityInfo.Type.UNIT && unitInteractionDict.ContainsKey((entity as Unit).typeId)) {
			MasterAudio.PlaySound3DAtTransformAndForget(unitInteractionDict[(entity as Unit).typeId], entity.GetRender().transform);
		}
	}

	public void UpdateMasterVolume(float volume) {
		masterVolume = volume;
		// Sets the global listener volume, which scales every sound, music included.
		AudioListener.volume = masterVolume;
	}

	public void UpdateMusicVolume(float volume) {
		musicVolume = volume;
		// Music volume goes to both the playlist master volume and the MUSIC bus.
		MasterAudio.PlaylistMasterVolume = musicVolume;
		// don't call `MasterAudioGroup.Volume = y;`. Use Bus instead, as Group.volume will hard replace the volume
		MasterAudio.SetBusVolumeByName("MUSIC", musicVolume);
	}

	public void UpdateSFXVolume(float volume) {
		sfxVolume = volume;
		// Sets MasterAudio's master level, which is separate from the playlist volume set above.
		MasterAudio.MasterVolumeLevel = sfxVolume;
	}

	public void PlayTestSFXClip() {
		MasterAudio.PlaySoundAndForget(testVolumeChangeSFX);
	}

	/// <summary>
	/// Writes the keys that Start reads on the next launch.
	/// </summary>
	public void Save() {
		PlayerPrefs.SetFloat("masterVolume", masterVolume);
		PlayerPrefs.SetFloat("musicVolume", musicVolume);
		PlayerPrefs.SetFloat("sfxVolume", sfxVolume);
	}

	private void OnGamePaused() {
		// note: we can mute UI bus so we don't have to handle muting SFX that were previously busy playing before pausing
		MasterAudio.FadeBusToVolume("UNITS", 0, 0.25f);
		MasterAudio.FadeBusToVolume("AMBIENCE", 0, 0.35f);
		MasterAudio.FadeBusToVolume("BATTLE", 0, 0.35f);
		MasterAudio.FadeBusToVolume("BUILDING", 0, 0.25f); // note, this sounds weird for the testSFX. but it's bus is Building
	}

	private void OnGameResumed() {
		// UNITS returns to full volume at once, while the other three buses fade back over 0.25
		// seconds.
		MasterAudio.SetBusVolumeByName("UNITS", 1f);
		MasterAudio.FadeBusToVolume("AMBIENCE", 1, 0.25f);
		MasterAudio.FadeBusToVolume("BATTLE", 1, 0.25f);
		MasterAudio.FadeBusToVolume("BUILDING", 1, 0.25f);
	}

	public void OnGameCompleteStart() {
		// Playlists fade out over one second while the victory sound plays.
		MasterAudio.FadeAllPlaylistsToVolume(0, 1);
		MasterAudio.PlaySoundAndForget(musicVictory);
	}

	public void OnGameCompleteContinue() {
		StartCoroutine(OnGameCompleteContinueCo());
	}

	private IEnumerator OnGameCompleteContinueCo() {
		// The victory sound fades over 4 seconds and the wait runs 6, so the playlists unpause and
		// fade back in over 6 seconds only after it is silent.
		MasterAudio.FadeSoundGroupToVolume(musicVictory, 0, 4);
		yield return new WaitForSeconds(6);
		MasterAudio.UnpauseAllPlaylists();
		MasterAudio.FadeAllPlaylistsToVolume(1, 6);
	}

	public void OnGameCompleteQuit() {
		// Quitting fades the victory sound in a quarter second and restores the playlists to full
		// volume with no fade.
		MasterAudio.FadeSoundGroupToVolume(musicVictory, 0, 0.25f);
		MasterAudio.UnpauseAllPlaylists();
		MasterAudio.FadeAllPlaylistsToVolume(1, 0);
	}

}

[Serializable]
public class UnitInteractionSFXReference {
	public UnitID unitTypeId;
	[SoundGroup]
	public string sfx;
}

/// <summary>
/// A single shared instance is passed to every dictionary keyed by AmbientSoundType in
/// AudioManager.
/// </summary>
public class AmbientSoundTypeComparer : IEqualityComparer<AmbientSoundType> {
	public bool Equals(AmbientSoundType x, AmbientSoundType y) {
		return x == y;
	}

	public int GetHashCode(AmbientSoundType x) {
		return (int) x;
	}

	public static AmbientSoundTypeComparer instance = new AmbientSoundTypeComparer();
}
