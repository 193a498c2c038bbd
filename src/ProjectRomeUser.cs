/*
 * Holds the local player's profile, settings and progress as the process-wide singleton `me`, and
 * persists it to a binary file and, on Steam, to cloud storage. LoadLocalPlayerCo builds `me`,
 * waits for the platform, calls Load and then enables saving by clearing isIniting; every Save
 * before that point does nothing. Progress methods such as RegisterScenarioVictory,
 * CompleteScenario and RegisterAchievement update in-memory tables and then call Save, which runs
 * Serialise. Deserialise reads the same fields in the same order, skipping those newer than the
 * file's recorded bundle version. Graphics options live in PlayerPrefs instead and are applied to
 * Unity QualitySettings through ChangeQualitySettingsLevel and its per-option setters.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using BestHTTP;
using MiroRix.Network;
using MiroRix.UI;
using Newtonsoft.Json;
using Steamworks;

/// <summary>
/// Persistent local user. Static members (me, the avatar caches, the Steam callbacks and events)
/// are shared by the whole process, so Clear must be called before another user can be loaded.
/// </summary>
public class ProjectRomeUser : IJSONEncodable, IJSONEntity
{
	/// <summary>
	/// MEDIUM matches the 64-pixel Steam avatar and LARGE the 184-pixel one, as chosen in
	/// OnSteamAvatarLoaded.
	/// </summary>
	public enum AvatarSize
	{
		LARGE,
		MEDIUM
	}

	public enum SeasonalSetting
	{
		Default,
		AlwaysOn,
		AlwaysOff
	}

	/// <summary>
	/// Set on `me` when the platform cannot be brought up during LoadLocalPlayerCo; _None means no
	/// error.
	/// </summary>
	public enum ErrorType
	{
		Steam_CouldntLoad,
		_None = 255
	}

	public event System.Action onRegister;

	/// <summary>
	/// Raised with the size, the 64-bit Steam id and the new texture each time a Steam avatar is
	/// decoded into one of the static caches.
	/// </summary>
	public static event System.Action<AvatarSize, ulong, Texture2D> onAvatarLoaded;

	/// <summary>
	/// Raised by RefreshSteamInstallations only when either DLC-installed flag actually changes.
	/// </summary>
	public static event System.Action onInstallationsChanged;

	public const string DEFAULT_NAME = "Player 1";

	/// <summary>
	/// Singleton set by LoadLocalPlayerCo and reset by Clear; the Steam callbacks dereference it
	/// without a null check.
	/// </summary>
	public static ProjectRomeUser me { get; private set; }

	public int zzz_id;

	public CSteamID steamId { get; private set; }

	/// <summary>
	/// On non-Steam platforms an empty id is replaced during LoadLocalPlayerCo by the platform name
	/// followed by the current UTC tick count.
	/// </summary>
	public string id = "";

	public string name;

	public string email { get; private set; }

	public string password { get; private set; }

	public string sessionHash { get; private set; }

	public bool isOnline { get; private set; }

	/// <summary>
	/// Value of the "_sessionid" launch query parameter, read from Steam during startup.
	/// </summary>
	public string preloadedSessionId = "";

	/// <summary>
	/// Completed scenario ids stored as ints so the list serialises directly; CompleteScenario
	/// keeps each id at most once.
	/// </summary>
	public List<int> completedScenarios = new List<int>();

	public bool isEdgePanEnabled = true;
	public float edgePanSensitivityFactor = 0.5f;
	public bool isMiddleMouseInvertedX;
	public bool isMiddleMouseInvertedY;
	public bool isZoomInverted;
	public float zoomSensitivityFactor = 0.5f;
	public bool isMousePanRotateSwapped;
	public bool hasFreeRoadPostPlacement;
	public bool hasEightSpeed;
	public bool isUITextScaleLarge;
	public bool isUIAspectMatchWidth;

	public bool hasSeenOverlayWatchtowerUpgrade;
	public bool hasSeenOverlaySurfaceMineUpgrade;
	public bool hasSeenOverlayShaftMineUnlock;
	public bool hasCheckedMap;
	public bool hasCheckedPriorityLumberjack;
	public bool hasCheckedMarketPanel;
	
	public int playerDefaultColour;

	/// <summary>
	/// The nine preset tables below are indexed by qualitySettingsLevel 0, 1 or 2;
	/// ChangeQualitySettingsLevel looks up all of them, so a level outside that range other than -1
	/// throws KeyNotFoundException.
	/// </summary>
	private Dictionary<int, bool> areShadowsOnDict = new Dictionary<int, bool>()
	{
		{ 0, false },
		{ 1, true },
		{ 2, true }
	};
	private Dictionary<int, ShadowQuality> shadowQualityDict = new Dictionary<int, ShadowQuality>()
	{
		{ 0, ShadowQuality.Disable },
		{ 1, ShadowQuality.HardOnly },
		{ 2, ShadowQuality.HardOnly }
	};
	private Dictionary<int, ShadowResolution> shadowResolutionDict = new Dictionary<int, ShadowResolution>()
	{
		{ 0, ShadowResolution.Medium },
		{ 1, ShadowResolution.High },
		{ 2, ShadowResolution.VeryHigh }
	};
	private Dictionary<int, float> shadowDistanceDict = new Dictionary<int, float>()
	{
		{ 0, 0f },
		{ 1, 30f },
		{ 2, 60f }
	};
	private Dictionary<int, bool> isDepthOfFieldEnabledDict = new Dictionary<int, bool>()
	{
		{ 0, false },
		{ 1, true },
		{ 2, true }
	};
	private Dictionary<int, bool> isVignetteEnabledDict = new Dictionary<int, bool>()
	{
		{ 0, false },
		{ 1, true },
		{ 2, true }
	};
	private Dictionary<int, bool> isAmbientOcclusionEnabledDict = new Dictionary<int, bool>()
	{
		{ 0, false },
		{ 1, true },
		{ 2, true }
	};
	private Dictionary<int, float> lodBiasDict = new Dictionary<int, float>()
	{
		{ 0, 0.4f },
		{ 1, 0.7f },
		{ 2, 1f }
	};
	/// <summary>
	/// Only level 2 turns vsync on (count 1); levels 0 and 1 both use 0.
	/// </summary>
	private Dictionary<int, int> vSyncCountDict = new Dictionary<int, int>()
	{
		{ 0, 0 },
		{ 1, 0 },
		{ 2, 1 }
	};

	/// <summary>
	/// -1 marks a custom mix of options, set whenever an individual option is changed with
	/// isSetLevel true; 0 to 2 select a preset.
	/// </summary>
	public int qualitySettingsLevel = 1;
	private int defaultQualitySettings = 1;
	public ShadowQuality shadowQuality = ShadowQuality.HardOnly;
	private ShadowQuality defaultShadowQuality = ShadowQuality.HardOnly;
	public ShadowResolution shadowResolution;
	private ShadowResolution defaultShadowResolution = ShadowResolution.High;
	public float shadowDistance = 60f;
	public bool isDepthOfFieldEnabled = true;
	public bool isVignetteEnabled = true;
	public bool isAmbientOcclusionEnabled = true;
	public float lodBias;
	public int vsyncCount;
	public bool isTickDisplayed;
	public MapGenerationSettings mapGenerationSettings = new MapGenerationSettings();

	/// <summary>
	/// Cycled by ChangeAutoSaveInterval; autoSaveInterval must equal one of these or cycling
	/// restarts from index 0. The last entry is int.MaxValue.
	/// </summary>
	public static List<int> autoSaveIntervalOptions = new List<int>()
	{
		5,
		10,
		15,
		30,
		45,
		60,
		90,
		int.MaxValue
	};
	/// <summary>
	/// Cycled by ChangeAutoSaveCount in the same way, covering 1 to 10.
	/// </summary>
	public static List<int> autoSaveCountOptions = new List<int>()
	{
		1,
		2,
		3,
		4,
		5,
		6,
		7,
		8,
		9,
		10
	};
	public int autoSaveCount = 5;
	public int autoSaveInterval = 15;
	/// <summary>
	/// PlayerPrefs keys. Renaming any of them makes the stored value unreachable and the default is
	/// used instead.
	/// </summary>
	private const string PP_USER_DATA = "my_projectrome_user.dat";
	private const string PP_LAST_BUNDLE_VERSION = "PP_LAST_BUNDLE_VERSION";
	private const string PP_QUALITY_LEVEL = "PP_QUALITY_LEVEL";
	private const string PP_ARE_SHADOWS_ENABLED = "PP_ARE_SHADOWS_ENABLED";
	private const string PP_SHADOW_DISTANCE = "PP_SHADOW_DISTANCE";
	private const string PP_SHADOW_QUALITY = "PP_SHADOW_QUALITY2";
	private const string PP_SHADOW_RESOLUTION = "PP_SHADOW_RESOLUTION";
	private const string PP_IS_DEPTH_OF_FIELD_ENABLED = "PP_IS_DEPTH_OF_FIELD_ENABLED";
	private const string PP_IS_VIGNETTE_ENABLED = "PP_IS_VIGNETTE_ENABLED";
	private const string PP_IS_AMBIENT_OCCLUSION_ENABLED = "PP_IS_AMBIENT_OCCLUSION_ENABLED";
	private const string PP_TEXTURE_QUALITY = "PP_TEXTURE_QUALITY";
	private const string PP_LOD_BIAS = "PP_LOD_BIAS_QUALITY";
	private const string PP_VSYNC_COUNT = "PP_VSYNC_COUNT";
	private const string PP_TICK_DISPLAY = "PP_TICK_DISPLAY";
	private const string PP_HAS_SET_NAME = "PP_HAS_SET_NAME_V7";
	private const string PP_MAP_EDITOR_HEADQUARTERS_OVERLAY = "PP_MAP_EDITOR_HEADQUARTERS_OVERLAY";
	public const string PP_SEEN_SANDBOX_INTRO = "PP_SEEN_SANDBOX_INTRO";
	public const string PP_SEEN_MAP_EDITOR_INTRO = "PP_SEEN_MAP_EDITOR_INTRO";
	public const string PP_LAST_AUTOSAVE_ID = "PP_LAST_AUTO_SAVE_ID";
	public const string PP_AUTO_TERRAIN = "PP_AUTO_TERRAIN";
	public const string PP_LAST_SCENARIO_AUTOSAVE_ID = "PP_LAST_SCENARIO_AUTO_SAVE_ID";
	private const string PP_HAS_AUTO_SUBMITTED_PREVIOUS_SCORES = "PP_HAS_AUTO_SUBMITTED_PREVIOUS_SCORES_V2";
	/// <summary>
	/// Starts as _None; LoadLocalPlayerCo sets Steam_CouldntLoad when Steam fails to initialise in
	/// time.
	/// </summary>
	public ProjectRomeUser.ErrorType error = ProjectRomeUser.ErrorType._None;
	/// <summary>
	/// While true Save returns at once, so the many Save calls made during loading are suppressed
	/// until LoadLocalPlayerCo has finished and saves once.
	/// </summary>
	private bool isIniting = true;
	public string lastSeenLatestFrontier = "";
	/// <summary>
	/// When true IsScenarioUnlocked reports every scenario unlocked; it is serialised, so it
	/// survives restarts until ClearCampaignProgress.
	/// </summary>
	private bool hasUnlockedAll;
	public string prevFrontierScore;
	public SandboxGameSettings sandboxGameSettings = new SandboxGameSettings();
	public SandboxGameSettings testScenarioSandboxGameSettings = new SandboxGameSettings();

	/// <summary>
	/// Steamworks callback handles kept in static fields so each registration stays referenced for
	/// the rest of the process.
	/// </summary>
	protected static Callback<AvatarImageLoaded_t> m_AvatarImageLoaded;
	protected static Callback<LobbyInvite_t> m_LobbyInvite;
	protected static Callback<GameRichPresenceJoinRequested_t> m_GameRichPresenceJoinRequested;
	protected static Callback<PersonaStateChange_t> m_PersonaStateChange;
	protected static Callback<UserStatsReceived_t> m_UserStatsReceived;
    protected static Callback<ScreenshotRequested_t> m_ScreenshotRequested;

	/// <summary>
	/// Avatar textures keyed by the decimal string of the 64-bit Steam id; GetAvatarTexture and
	/// PreloadSteamAvatar check these before asking Steam again.
	/// </summary>
	protected static Dictionary<string, Texture2D> largeCachedTextures = new Dictionary<string, Texture2D>();
	protected static Dictionary<string, Texture2D> mediumCachedTextures = new Dictionary<string, Texture2D>();

	/// <summary>
	/// Best time per scenario and difficulty; a missing difficulty reads as 0 through TryGetValue,
	/// and smaller times are better.
	/// </summary>
	private Dictionary<ScenarioID, Dictionary<ScenarioDifficulty, int>> bestTimesDict = new Dictionary<ScenarioID, Dictionary<ScenarioDifficulty, int>>();
	/// <summary>
	/// Best times for workshop maps keyed by map id string, read by the string overload of
	/// GetBestTime.
	/// </summary>
	private Dictionary<string, Dictionary<ScenarioDifficulty, int>> workshopBestTimesDict = new Dictionary<string, Dictionary<ScenarioDifficulty, int>>();
	private HashSet<AchievementID> achievementHash = new HashSet<AchievementID>();

	/// <summary>
	/// Older mod selection set, still written by Serialise; Deserialise moves its contents into
	/// lastSelectedModIds and empties it.
	/// </summary>
	private HashSet<string> zzz_activeModHash = new HashSet<string>();
	private List<string> lastSelectedModIds = new List<string>();
	private List<string> lastSelectedCreateMapModIds = new List<string>();
	private List<string> lastSelectedMultiplayerModIds = new List<string>();
	private List<ModInstance> activeGlobalModInstances = new List<ModInstance>();

	public MultiplayerGameSettings multiplayerGameSettings = new MultiplayerGameSettings();

	/// <summary>
	/// Best frontier score per rankings id; lower values replace higher ones.
	/// </summary>
	private Dictionary<string, int> frontierBestTimesDict = new Dictionary<string, int>();

	public int lastSeenNewMultiplayerBundleCoopCampaignVersion;
	public SeasonalSetting xmasDecorations;
	public SeasonalSetting pumpkinHarvest;

	public ScenarioVictoryConditionGroup currentEditingVictoryConditionGroup;

	/// <summary>
	/// Coroutine that creates and loads `me` once; when `me` already exists it ends immediately.
	/// Platform setup happens before Load so that Steam cloud storage and ids are available, and
	/// isIniting is only cleared at the end so that one Save writes the fully initialised state.
	/// </summary>
	public static IEnumerator LoadLocalPlayerCo()
	{
		Debug.Log("LoadLocalPlayerCo");
		if (me != null)
		{
			yield break;
		}
		me = new ProjectRomeUser();
		me.email = "";
		me.name = DEFAULT_NAME;
		me.isOnline = true;

		// 457 is the fallback when the key has never been written. Any difference from the running
		// bundle version copies the current data file to a backup named after the old version
		// before anything can overwrite it.
		int lastSavedBundleVersion = PlayerPrefs.GetInt(PP_LAST_BUNDLE_VERSION, 457);
		if (ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion != lastSavedBundleVersion)
		{
			me.CreateBackup(lastSavedBundleVersion);
			PlayerPrefs.SetInt(PP_LAST_BUNDLE_VERSION, ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion);
		}

		if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam)
		{
			Debug.Log("steam start:");

			float startTick = Time.time;
			// Polls once per frame for up to 10 seconds of Time.time. On timeout the coroutine
			// stops with error set and isIniting still true, so this user never saves.
			while (!SteamManager.Initialized)
			{
				if (Time.time - startTick > 10)
				{
					me.error = ProjectRomeUser.ErrorType.Steam_CouldntLoad;
					yield break;
				}
				yield return null;
			}
			Debug.Log("steam complete! - me.error:" + me.error.ToString());
			// Reads DLC installation state once Steam is up; the flags feed HasDLC1 and HasOST.
			me.RefreshSteamInstallations();

			SteamScreenshots.HookScreenshots(false);

			// Registering OnSteamUserStatsReceived before Load matters because Load calls
			// RequestCurrentStats, whose reply overwrites best times from Steam stats.
			m_ScreenshotRequested = Callback<ScreenshotRequested_t>.Create(OnSteamScreenshotRequested);
			m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnSteamUserStatsReceived);
			m_GameRichPresenceJoinRequested = Callback<GameRichPresenceJoinRequested_t>.Create(OnSteamGameRichPresenceJoinRequested);
			m_PersonaStateChange = Callback<PersonaStateChange_t>.Create(OnSteamPersonStateChange);
			me.preloadedSessionId = SteamApps.GetLaunchQueryParam("_sessionid");
			// Steam name and id are assigned after Load so that they replace whatever the saved
			// file held.
			me.Load();

			me.name = SteamFriends.GetPersonaName();
			me.steamId = SteamUser.GetSteamID();
			me.id = me.steamId.ToString();

			Debug.Log("me.name:" + me.name);
			Debug.Log("me.achievementHash:" + me.achievementHash.PrintList());
			// Re-sends every locally recorded achievement to Steam so that achievements earned
			// while offline or on another store reach the account.
			foreach (AchievementID achievementId in me.achievementHash)
			{
				SteamUserStats.SetAchievement(achievementId.ToString());
			}
		}
		else if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.GOG)
		{
			GOGGalaxyWrapperManager galaxy = ResourceSingleton<GOGGalaxyWrapperManager>.Instance;
			me.Load();
			// Non-Steam platforms need a stable id; one is generated only if the loaded file did
			// not supply it, and the final Save persists it. For example on GOG the id becomes
			// "GOG" followed by the tick count.
			if (me.id.Length == 0)
			{
				me.id = ResourceSingleton<ProjectRomeSettings>.Instance.platformType.ToString() + DateTime.UtcNow.Ticks.ToString();
			}
			me.hasDLC1 = galaxy.HasDLC1();
		}
		else if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Epic)
		{
			StringBuilder builder = new StringBuilder();
			foreach (string arg in Environment.GetCommandLineArgs())
			{
				builder.AppendLine();
				builder.AppendLine(arg);
			}
			Debug.LogFormat("GetCommandLineArgs(): {0}", builder.ToString());

			me.Load();

			// Waits for the Epic store manager to finish its own initialisation before reading its
			// DLC ownership flag.
			yield return CoreManager.instance.StartCoroutine(ResourceSingleton<EpicStoreManager>.Instance.InitCo());
			me.hasDLC1 = ResourceSingleton<EpicStoreManager>.Instance.hasDLC;
			if (me.id.Length == 0)
			{
				me.id = ResourceSingleton<ProjectRomeSettings>.Instance.platformType.ToString() + DateTime.UtcNow.Ticks.ToString();
			}
		}
		else
		{
			me.Load();
			if (me.id.Length == 0)
			{
				me.id = ResourceSingleton<ProjectRomeSettings>.Instance.platformType.ToString() + DateTime.UtcNow.Ticks.ToString();
			}

			
			// Any other platform grants DLC1 only for the Dev platform type.
			me.hasDLC1 = ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Dev;
		}
		
		Debug.Log("____me.id:" + me.id);

		// These run while isIniting is still true, so achievements they register are not saved
		// individually; the Save after clearing isIniting covers them.
		me.CheckAutoHighScoresSubmitted();
		me.ProcessInitAchievements();
		me.isIniting = false;

		me.Save();
	}

	private string queuedMultiplayerInvite = "";
	private bool hasCheckArgs;

	/// <summary>
	/// Returns a pending multiplayer invite without consuming it; ClearMultiplayerInvite consumes
	/// it. The command line is scanned only on the first call, so a launch argument is picked up
	/// once and later invites arrive through SetQueuedMultiplayerInvite.
	/// </summary>
	public bool TryGetMultiplayerInvite(out string invite)
	{
		invite = null;
		Debug.LogFormat("[0] - queuedMultiplayerInvite: {0}", queuedMultiplayerInvite);
		if (!hasCheckArgs)
        {
			hasCheckArgs = true;
			string inviteArg = GetArgStartingWith("mpInvite_");
			if (!string.IsNullOrEmpty(inviteArg))
            {
				// Strips the "mpInvite_" prefix; for example the argument "mpInvite_ABC" queues
				// "ABC".
				queuedMultiplayerInvite = inviteArg.Remove(0, "mpInvite_".Length);
			}
		}
		Debug.LogFormat("[1] - queuedMultiplayerInvite: {0}", queuedMultiplayerInvite);
		if (string.IsNullOrEmpty(queuedMultiplayerInvite))
        {
			return false;
		}
		Debug.LogFormat("[2] - queuedMultiplayerInvite: {0}", queuedMultiplayerInvite);

		invite = queuedMultiplayerInvite;
		return true;
	}

	public void ClearMultiplayerInvite()
    {
		Debug.LogFormat("ClearMultiplayerInvite");
		queuedMultiplayerInvite = "";
	}

	/// <summary>
	/// Expects the invite to begin with the 9-character "mpInvite_" prefix: exactly that many
	/// leading characters are dropped whatever they are, and a shorter string makes Remove throw
	/// ArgumentOutOfRangeException.
	/// </summary>
	public string SetQueuedMultiplayerInvite(string invite)
    {
		Debug.LogFormat("SetQueuedMultiplayerInvite - invite: {0}", invite);
		queuedMultiplayerInvite = invite.Remove(0, "mpInvite_".Length);
		return queuedMultiplayerInvite;
	}

	/// <summary>
	/// Returns the first command-line argument with the given prefix, or null when none matches;
	/// the executable path counts as an argument too.
	/// </summary>
	private static string GetArgStartingWith(string name)
    {
		string[] args = Environment.GetCommandLineArgs();
		foreach (string arg in args)
		{
			Debug.LogFormat("arg: {0}", arg);
			if (arg.StartsWith(name))
            {
				return arg;
			}
		}
		return null;
	}

	/// <summary>
	/// One-time upload of local best times to the high-score service, guarded by a PlayerPrefs
	/// flag. It waits until the user has a valid name; once it runs the flag is set even when
	/// nothing qualified, so it never repeats.
	/// </summary>
	public void CheckAutoHighScoresSubmitted()
	{
		if (PlayerPrefs.GetInt(PP_HAS_AUTO_SUBMITTED_PREVIOUS_SCORES, 0) == 0 && HasValidName())
		{
			List<ScenarioID> idList = new List<ScenarioID>();
			List<int> timeList = new List<int>();
			foreach (KeyValuePair<ScenarioID, Dictionary<ScenarioDifficulty, int>> bestTimesEntry in bestTimesDict)
			{
				int currentBestTime;
				// Only non-military scenarios with a positive NORMAL-difficulty time are sent; 0
				// or -1 mean no recorded time.
				if (!ResourceSingleton<ScenarioManager>.Instance.IsMilitaryScenario(bestTimesEntry.Key) && bestTimesEntry.Key != ScenarioID._NO_SCENARIO && bestTimesEntry.Value.TryGetValue(ScenarioDifficulty.NORMAL, out currentBestTime) && currentBestTime > 0)
				{
					idList.Add(bestTimesEntry.Key);
					timeList.Add(currentBestTime);
				}
			}
			if (idList.Count > 0)
			{
				ResourceSingleton<HighScoreManager>.Instance.SubmitAllHighScores(idList, timeList);
			}
			PlayerPrefs.SetInt(PP_HAS_AUTO_SUBMITTED_PREVIOUS_SCORES, 1);
		}
	}

	/// <summary>
	/// Grants gold-medal achievements at startup from saved NORMAL best times, so medals earned
	/// before achievements were tracked are still recognised. The scenario-to-achievement mapping
	/// repeats the one in RegisterScenarioVictory, and both must be changed together.
	/// </summary>
	private void ProcessInitAchievements()
	{
		foreach (ScenarioID economicScenarioId in ResourceSingleton<ScenarioManager>.Instance.economicScenariosHash)
		{
			// GetBestTime gives -1 for an unknown scenario and 0 for a known scenario without a
			// NORMAL time; both are skipped here.
			int bestTime = GetBestTime(economicScenarioId, ScenarioDifficulty.NORMAL);
			if (bestTime <= 0)
			{
				continue;
			}

			ScenarioGame scenario = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenario(economicScenarioId);
			VictoryMedalType victoryMedal = scenario.scenarioData.GetVictoryMedalType(ScenarioDifficulty.NORMAL, bestTime);
			Debug.Log("--myTime:" + bestTime.ToString() + ", scenario:" + economicScenarioId.ToString() + ", medal:" + victoryMedal.ToString());
			if (victoryMedal != VictoryMedalType.GOLD)
			{
				continue;
			}

			if (economicScenarioId == ScenarioID.SCENARIO_B)
			{
				RegisterAchievement(AchievementID.MISSION_2_GOLD, -1);
			}
			else if (economicScenarioId == ScenarioID.SCENARIO_C)
			{
				RegisterAchievement(AchievementID.MISSION_3_GOLD, -1);
			}
			else if (economicScenarioId == ScenarioID.SCENARIO_E)
			{
				RegisterAchievement(AchievementID.MISSION_5_GOLD, -1);
			}
			else if (economicScenarioId == ScenarioID.SCENARIO_G)
			{
				RegisterAchievement(AchievementID.MISSION_7_GOLD, -1);
			}
			else if (economicScenarioId == ScenarioID.SCENARIO_I)
			{
				RegisterAchievement(AchievementID.MISSION_10_GOLD, -1);
			}
			else if (economicScenarioId == ScenarioID.SCENARIO_K)
			{
				RegisterAchievement(AchievementID.MISSION_8_GOLD, -1);
			}
			else if (economicScenarioId == ScenarioID.SCENARIO_L)
			{
				RegisterAchievement(AchievementID.MISSION_11_GOLD, -1);
			}
		}

		// Also checks whole-campaign achievements, since those depend only on completedScenarios.
		CheckCampaignAchievements();
	}

	/// <summary>
	/// Decided by the configured platform type alone, so it already holds before steamId has been
	/// set.
	/// </summary>
	public bool IsSteamUser()
	{
        if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType != ProjectRomeSettings.PlatformType.Steam)
        {
            return false;
        }
		var user = steamId;
        return true;
    }

    /// <summary>
    /// Both handlers reuse the static avatar loader: the first decodes the size Steam reported, the
    /// second reloads both sizes when a persona change carries the avatar flag.
    /// </summary>
    public void OnInventoryResult(AvatarImageLoaded_t callback, bool failure)
    {
        OnSteamAvatarLoaded(callback.m_steamID, callback.m_iWide, callback.m_iTall);
    }

	public void OnInventoryResult(PersonaStateChange_t callback, bool failure)
	{
		if ((callback.m_nChangeFlags & EPersonaChange.k_EPersonaChangeAvatar) != 0)
		{
			OnAllSteamAvatarsLoaded(new CSteamID(callback.m_ulSteamID));
		}
	}

    /// <summary>
    /// Coroutine that fetches an avatar picture derived from the MD5 of the trimmed, lower-cased
    /// email and, on success, stores it in the large cache under this user's id. An empty email
    /// ends it without a request.
    /// </summary>
    private IEnumerator LoadGravatarCo()
    {
        if (email.Length == 0)
        {
            yield break;
        }

        string hash = email.Trim().ToLower().MD5();
        WWW www = new WWW("http://www.gravatar.com/avatar/" + hash + "?s=170&d=404");
        yield return www;

        if (www.error == null)
        {
            largeCachedTextures.Add(id, www.texture);
        }
    }

	/// <summary>
	/// The string overload expects a decimal 64-bit Steam id; ulong.Parse throws on anything else.
	/// </summary>
	public static void PreloadSteamAvatar(string steamId)
    {
		PreloadSteamAvatar(new CSteamID(ulong.Parse(steamId)));
    }

	/// <summary>
	/// Starts loading each size only if it is not cached yet, so repeated preloads of the same user
	/// are cheap.
	/// </summary>
	public static void PreloadSteamAvatar(CSteamID steamId)
    {
		if (!largeCachedTextures.ContainsKey(steamId.m_SteamID.ToString()))
        {
			LoadLargeSteamAvatar(steamId);
		}
		if (!mediumCachedTextures.ContainsKey(steamId.m_SteamID.ToString()))
		{
			LoadMediumSteamAvatar(steamId);
		}
	}



	/// <summary>
	/// When Steam already has the large image it is decoded at once; otherwise Steam is expected to
	/// report it later through its avatar callback.
	/// </summary>
	public static void LoadLargeSteamAvatar(CSteamID steamId)
    {
		int friendAvatar = SteamFriends.GetLargeFriendAvatar(steamId);
		if (friendAvatar != -1)
		{
			OnSteamAvatarLoaded(steamId, 184, 184);
		}
	}

	/// <summary>
	/// RequestUserInformation asks Steam to fetch the persona data; the medium image is decoded now
	/// only when its handle is already positive.
	/// </summary>
	public static void LoadMediumSteamAvatar(CSteamID steamId)
    {
		SteamFriends.RequestUserInformation(steamId, false);
		int friendAvatar = SteamFriends.GetMediumFriendAvatar(steamId);
		if (friendAvatar > 0)
		{
			OnSteamAvatarLoaded(steamId, 64, 64);
		}
	}

    private static void OnAllSteamAvatarsLoaded(CSteamID steamId)
    {
		OnSteamAvatarLoaded(steamId, 184, 184);
		OnSteamAvatarLoaded(steamId, 64, 64);
	}

	/// <summary>
	/// Copies a Steam avatar into a Texture2D, caches it by size and raises onAvatarLoaded. Size is
	/// chosen by width alone: 64 means MEDIUM and any other width LARGE.
	/// </summary>
	private static void OnSteamAvatarLoaded(CSteamID steamId, int width, int height)
    {
		AvatarSize avatarSize = AvatarSize.LARGE;
		if (width == 64)
        {
			avatarSize = AvatarSize.MEDIUM;
		}

		// Four bytes per RGBA pixel: 184 × 184 × 4 = 135424 bytes for large, 64 × 64 × 4 = 16384
		// for medium.
		int size = width * height * 4;
		byte[] image = new byte[size];
		int friendAvatar = -1;
		switch (avatarSize)
		{
			case AvatarSize.LARGE:
				friendAvatar = SteamFriends.GetLargeFriendAvatar(steamId);
				break;

            case AvatarSize.MEDIUM:
                friendAvatar = SteamFriends.GetMediumFriendAvatar(steamId);
                break;
		}

		// GetImageRGBA fills the buffer only when the handle is valid and the size matches;
		// otherwise the failure is just logged and nothing is cached.
		if (SteamUtils.GetImageRGBA(friendAvatar, image, size))
		{
			// The raw RGBA bytes are loaded without mipmaps and Apply uploads them to the GPU.
			Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
			texture.LoadRawTextureData(image);
			texture.Apply();

			if (avatarSize == AvatarSize.LARGE)
            {
				largeCachedTextures[steamId.m_SteamID.ToString()] = texture;
			}
			else if (avatarSize == AvatarSize.MEDIUM)
			{
				mediumCachedTextures[steamId.m_SteamID.ToString()] = texture;
			}

			if (onAvatarLoaded != null)
			{
				onAvatarLoaded(avatarSize, steamId.m_SteamID, texture);
			}
		}
        else
        {
            Debug.Log("---nope  - avatarId:" + friendAvatar.ToString() + ", steamId:" + steamId.m_SteamID.ToString());
        }
	}

	/// <summary>
	/// Returns a cached avatar or null. On a miss for a Steam user on the Steam platform it starts
	/// a load for that size, so callers should listen to onAvatarLoaded instead of polling. Ids
	/// that are not decimal ulongs are logged and yield null.
	/// </summary>
	public static Texture2D GetAvatarTexture(AvatarSize avatarSize, bool isSteamUser, string id)
    {
		if (isSteamUser && ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam)
        {
			ulong ulSteamId;
			if (ulong.TryParse(id, out ulSteamId))
            {
				if (avatarSize == AvatarSize.LARGE)
                {
					if (largeCachedTextures.ContainsKey(ulSteamId.ToString()))
                    {
						return largeCachedTextures[ulSteamId.ToString()];
					}
					LoadLargeSteamAvatar(new CSteamID(ulSteamId));
				}
				else if (avatarSize == AvatarSize.MEDIUM)
				{
					if (mediumCachedTextures.ContainsKey(ulSteamId.ToString()))
                    {
						return mediumCachedTextures[ulSteamId.ToString()];
					}
					LoadMediumSteamAvatar(new CSteamID(ulSteamId));
				}
			}
            else
            {
				Debug.LogError("---invalid steam id:" + id);
            }
		}
		return null;
    }

	/// <summary>
	/// Looks only in the large cache under this user's steamId and never starts a load.
	/// </summary>
	public Texture2D GetAvatarTexture()
	{
		Texture2D result = null;
		if (largeCachedTextures.TryGetValue(steamId.m_SteamID.ToString(), out result))
        {
			return result;
		}

		return null;
	}

    /// <summary>
    /// With screenshot hooking enabled by LoadLocalPlayerCo, Steam sends this request and the
    /// handler simply asks Steam to capture the screenshot itself.
    /// </summary>
    private static void OnSteamScreenshotRequested(ScreenshotRequested_t pCallback)
    {
        Debug.Log("OnSteamScreenshotRequested()");
        SteamScreenshots.TriggerScreenshot();
    }

    private static void OnSteamUserStatsStored(UserStatsStored_t pCallback)
    {
        Debug.LogFormat("OnSteamUserStatsStored - pCallback.m_eResult: {0}", pCallback.m_eResult);
    }

    /// <summary>
    /// Stats replies for other users are ignored; only this user's stats refresh bestTimesDict.
    /// </summary>
    private static void OnSteamUserStatsReceived(UserStatsReceived_t pCallback)
    {
		if (pCallback.m_steamIDUser == me.steamId)
        {
			me.PopulateSteamUserStats();
		}
    }

    private static void OnSteamPersonStateChange(PersonaStateChange_t pCallback)
    {
		Debug.LogFormat("OnSteamPersonStateChange - pCallback.m_nChangeFlags: {0}", pCallback.m_nChangeFlags.PrintFlags());
		Debug.LogFormat("OnSteamPersonStateChange - pCallback.m_ulSteamID: {0}", pCallback.m_ulSteamID);
	}

    /// <summary>
    /// Handles a Steam join request. The connect string is queued as an invite. At the main menu
    /// the queue is cleared and a confirmation dialog offers to open the join window for that game
    /// id; in game only a notice naming the friend is shown and the invite stays queued for
    /// TryGetMultiplayerInvite.
    /// </summary>
    private static void OnSteamGameRichPresenceJoinRequested(GameRichPresenceJoinRequested_t pCallback)
	{
		string joinRequestGameId = pCallback.m_rgchConnect;
		string gameId = me.SetQueuedMultiplayerInvite(joinRequestGameId);
		Debug.LogFormat("OnSteamGameRichPresenceJoinRequested() - joinRequestGameId: {0}", gameId);
		if (CoreManager.instance.mode == CoreManager.Mode.MAIN_MENU)
		{
			me.ClearMultiplayerInvite();
			WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
			{
				message = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("MultiplayerInviteMainMenu"), gameId),
				yesAction = delegate
                {
					WindowManager.instance.OpenWindow<JoinMultiplayerDownloadingWindow>(new JoinMultiplayerDownloadingWindowParams()
					{
						gameId = gameId
					});
				}
			});
		}
        else
        {
			WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
			{
				message = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("MultiplayerInviteInGame"), SteamFriends.GetFriendPersonaName(pCallback.m_steamIDFriend))
			});
		}
	}

	/// <summary>
	/// Overwrites local best times with the Steam stats named "SCENARIO_&lt;scenario
	/// number&gt;_&lt;difficulty number&gt;" for casual, normal and hard. A scenario with no local
	/// entry only receives an empty dictionary, so its Steam stats are not read on this pass.
	/// </summary>
	public void PopulateSteamUserStats()
    {
		Debug.Log("PopulateSteamUserStats()");

		foreach (ScenarioID scenarioId in EnumUtil.GetValueList<ScenarioID>())
		{
			Dictionary<ScenarioDifficulty, int> bestTimeDict;
			if (bestTimesDict.TryGetValue(scenarioId, out bestTimeDict))
            {
				int bestTime_casual;
				if (SteamUserStats.GetStat("SCENARIO_" + ((int)scenarioId).ToString() + "_" + ((int)ScenarioDifficulty.CASUAL).ToString(), out bestTime_casual))
                {
					bestTimeDict[ScenarioDifficulty.CASUAL] = bestTime_casual;
				}

				int bestTime_normal;
				if (SteamUserStats.GetStat("SCENARIO_" + ((int)scenarioId).ToString() + "_" + ((int)ScenarioDifficulty.NORMAL).ToString(), out bestTime_normal))
				{
					bestTimeDict[ScenarioDifficulty.NORMAL] = bestTime_normal;
				}

				int bestTime_hard;
				if (SteamUserStats.GetStat("SCENARIO_" + ((int)scenarioId).ToString() + "_" + ((int)ScenarioDifficulty.HARD).ToString(), out bestTime_hard))
				{
					bestTimeDict[ScenarioDifficulty.HARD] = bestTime_hard;
				}
			}
            else
            {
				bestTimesDict[scenarioId] = new Dictionary<ScenarioDifficulty, int>();
			}
		}

		Debug.LogFormat("----bestTimesDict: {0}", bestTimesDict.Count);
	}

	/// <summary>
	/// Resets every Steam stat without touching achievements, because ResetAllStats is passed
	/// false.
	/// </summary>
	private static void ClearSteamUserStats()
    {
		SteamUserStats.ResetAllStats(false);
    }

    /// <summary>
    /// Returns the live dictionary, so callers that change it change the saved data.
    /// </summary>
    public Dictionary<ScenarioID, Dictionary<ScenarioDifficulty, int>> GetBestTimesDict()
    {
        return bestTimesDict;
    }

    public Dictionary<ScenarioDifficulty, int> GetBestTimesDict(ScenarioID scenarioId)
    {
        if (bestTimesDict.ContainsKey(scenarioId))
        {
            return bestTimesDict[scenarioId];
        }

        return null;
    }

    /// <summary>
    /// Returns -1 when the scenario has no entry at all, but 0 when the scenario exists without
    /// this difficulty, because TryGetValue writes default(int) on a miss.
    /// </summary>
    public int GetBestTime(ScenarioID scenarioId, ScenarioDifficulty scenarioDifficulty)
    {
        if (bestTimesDict.ContainsKey(scenarioId))
        {
            int bestTime = -1;
            bestTimesDict[scenarioId].TryGetValue(scenarioDifficulty, out bestTime);
            return bestTime;
        }

        return -1;
    }

	/// <summary>
	/// Same lookup for workshop maps, with the same -1 and 0 cases.
	/// </summary>
	public int GetBestTime(string mapId, ScenarioDifficulty scenarioDifficulty)
    {
        if (workshopBestTimesDict.ContainsKey(mapId))
        {
            int bestTime = -1;
            workshopBestTimesDict[mapId].TryGetValue(scenarioDifficulty, out bestTime);
            return bestTime;
        }

        return -1;
	}

	public int GetBestFrontierTime(string mapId)
    {
        return frontierBestTimesDict.GetValueOrDefault(mapId, -1);
    }

    /// <summary>
    /// On Steam the stats reset goes first, so the cleared local table is not later refilled from
    /// old Steam values by PopulateSteamUserStats.
    /// </summary>
    public void ClearBestTimes()
    {
        if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam)
        {
            SteamUserStats.ResetAllStats(false);
        }
        bestTimesDict.Clear();
    }

    /// <summary>
    /// Records a win: marks the scenario completed, updates the best time (and the Steam stat when
    /// on Steam), grants gold achievements and queues a high-score submission, then saves.
    /// wasNewBest is reset first so GetIsNewBestScore describes this call only.
    /// </summary>
    public void RegisterScenarioVictory(ScenarioID scenarioId, ScenarioDifficulty scenarioDifficulty, int newTime, VictoryMedalType medalType)
    {
        Debug.Log("RegisterScenarioVictory() - scenarioid:" + scenarioId.ToString() + ", scenarioDifficulty:" + scenarioDifficulty.ToString() + ", newTime:" + newTime.ToString());

        CompleteScenario(scenarioId);

        wasNewBest = false;
        Dictionary<ScenarioDifficulty, int> bestTimeDict;
        if (bestTimesDict.TryGetValue(scenarioId, out bestTimeDict))
        {
            int currentBestTime;
            // A missing difficulty leaves currentBestTime at 0, so the next test treats any time
            // as a new best.
            bestTimeDict.TryGetValue(scenarioDifficulty, out currentBestTime);
            Debug.Log("--newTime:" + newTime.ToString() + ", currentBestTime:" + currentBestTime.ToString() + ", currentBest Conv:" + NumberExtensions.FormatGameTimeRoundedWordy(currentBestTime));
            // Smaller is better: with a stored 900 and a new 850 the entry becomes 850 and
            // wasNewBest is set, while 950 leaves 900 in place.
            if (newTime < currentBestTime || currentBestTime <= 0)
            {
                bestTimeDict[scenarioDifficulty] = newTime;
                if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam)
                {
					Debug.LogFormat("Setting Steam stat: {0} to {1}", ReusableData.FormatString("SCENARIO_{0}_{1}", (int)scenarioId, (int)scenarioDifficulty), newTime);
					bool didSetStat = SteamUserStats.SetStat(ReusableData.FormatString("SCENARIO_{0}_{1}", (int)scenarioId, (int)scenarioDifficulty), newTime);
					Debug.LogFormat("Setting Steam stat result: {0}", didSetStat);
					SteamUserStats.StoreStats();
				}
				wasNewBest = true;
            }
        }
        else
        {
            bestTimesDict[scenarioId] = new Dictionary<ScenarioDifficulty, int>(ScenarioDifficultyComparer.instance);
            bestTimesDict[scenarioId][scenarioDifficulty] = newTime;
            wasNewBest = true;
        }

        // Sandbox games and military scenarios grant no gold-medal achievements; the
        // scenario-to-achievement mapping must match ProcessInitAchievements.
        if (!Game.instance.isSandbox && !Game.instance.scenarioData.IsMilitary() && medalType == VictoryMedalType.GOLD)
        {
            if (scenarioId == ScenarioID.SCENARIO_B)
            {
                RegisterAchievement(AchievementID.MISSION_2_GOLD, -1);
            }
            else if (scenarioId == ScenarioID.SCENARIO_C)
            {
                RegisterAchievement(AchievementID.MISSION_3_GOLD, -1);
            }
            else if (scenarioId == ScenarioID.SCENARIO_E)
            {
                RegisterAchievement(AchievementID.MISSION_5_GOLD, -1);
            }
            else if (scenarioId == ScenarioID.SCENARIO_G)
            {
                RegisterAchievement(AchievementID.MISSION_7_GOLD, -1);
            }
            else if (scenarioId == ScenarioID.SCENARIO_I)
            {
                RegisterAchievement(AchievementID.MISSION_10_GOLD, -1);
            }
            else if (scenarioId == ScenarioID.SCENARIO_K)
            {
                RegisterAchievement(AchievementID.MISSION_8_GOLD, -1);
            }
            else if (scenarioId == ScenarioID.SCENARIO_L)
            {
                RegisterAchievement(AchievementID.MISSION_11_GOLD, -1);
            }
        }

        if (!Game.instance.isSandbox && !Game.instance.scenarioData.IsMilitary() && HasValidName())
        {
			// In networked games only the host of a Core_Multiplayer_Coop1 scenario submits,
			// tagging the score with the other player's name and Steam id so that one entry covers
			// the pair.
			if (Game.instance.networkMode == Game.NetworkMode.NETWORKED)
			{
				if (CustomEnumExt.GetScenarioGameType(scenarioId) == ScenarioGame.Type.Core_Multiplayer_Coop1 &&
					GameNetworkManager.instance.IsHost() &&
					GameNetworkManager.instance.TryGetOtherPlayer(out var playerName, out var steamId))
                {
					ResourceSingleton<HighScoreManager>.Instance.QueueSubmitHighScore(scenarioId, newTime, playerName, steamId, "", OnHighScoreSubmitted);
				}
			}
			else
            {
				ResourceSingleton<HighScoreManager>.Instance.QueueSubmitHighScore(scenarioId, newTime, "", "", "", OnHighScoreSubmitted);
			}
		}

		Save();
	}

	/// <summary>
	/// Set by RegisterScenarioVictory and kept until the next victory or ClearIsNewBestScore.
	/// </summary>
	private bool wasNewBest = false;

	public bool GetIsNewBestScore()
    {
		return wasNewBest;
    }

	public void ClearIsNewBestScore()
    {
		wasNewBest = false;
    }

	/// <summary>
	/// Sends a workshop map score straight away with Send instead of queueing; non-sandbox games
	/// qualify on any difficulty for economic maps and only on NORMAL for military maps. Workshop
	/// best times are not updated here.
	/// </summary>
	public void RegisterWorkshopMapVictory(ulong workshopPublishedFileId, ScenarioDifficulty scenarioDifficulty, int newTime)
    {
		if (!Game.instance.isSandbox && Game.instance.scenarioData.IsMilitary() && scenarioDifficulty == ScenarioDifficulty.NORMAL)
		{
			ResourceSingleton<HighScoreManager>.Instance.SubmitHighScore(workshopPublishedFileId.ToString(), newTime, "", "", "", OnHighScoreSubmitted).Send();
			return;
		}
		if (!Game.instance.isSandbox && !Game.instance.scenarioData.IsMilitary())
		{
			ResourceSingleton<HighScoreManager>.Instance.SubmitHighScore(workshopPublishedFileId.ToString(), newTime, "", "", "", OnHighScoreSubmitted).Send();
		}
	}

	/// <summary>
	/// Merges leaderboard results into local frontier best times. Only entries whose id is a
	/// frontier rankings id and whose score parses as an int count; a lower score replaces the
	/// stored one, and the file is saved once at the end if anything changed.
	/// </summary>
	public void ProcessLeaderboardFrontierScores(List<HighScoreEntry> highScoreEntries)
    {
		bool hasNewTimes = false;
		foreach (HighScoreEntry entry in highScoreEntries)
        {
			string scenarioId = entry.ScenarioID;
			if (int.TryParse(entry.Score, out int newTime))
			{
				if (CustomEnumExt.IsFrontierRankingsId(scenarioId))
				{
					if (frontierBestTimesDict.TryGetValue(scenarioId, out int bestTime))
					{
						if (newTime < bestTime)
						{
							frontierBestTimesDict[scenarioId] = newTime;
							hasNewTimes = true;
						}
					}
					else
					{
						frontierBestTimesDict[scenarioId] = newTime;
						hasNewTimes = true;
					}
				}
			}
		}
		if (hasNewTimes)
        {
			Save();
		}
	}

	/// <summary>
	/// Records a frontier result under its rankings id and remembers the previous score for
	/// display. prevFrontierScore comes from the local best, else from the leaderboard entry
	/// already held by the high-score manager, else stays null.
	/// </summary>
	public void RegisterFrontierMapVictory(string frontierId, int score)
    {
		Debug.Log("RegisterFrontierMapVictory - frontierId:" + frontierId + ", score:" + score.ToString());
		string scenarioId = CustomEnumExt.ToFrontierRankingsId(frontierId);
		prevFrontierScore = null;
		HighScoreEntry lbEntry = ResourceSingleton<HighScoreManager>.Instance.GetMyScore(scenarioId);
		int currentBestTime = GetBestFrontierTime(scenarioId);
		if (currentBestTime > -1)
        {
			prevFrontierScore = currentBestTime.ToString();
		}
		else if (lbEntry != null)
        {
			prevFrontierScore = lbEntry.Score;
        }
		// Lower scores are better: a stored 1200 is replaced by 1100, and a first result is always
		// stored. Each change saves immediately.
		if (frontierBestTimesDict.TryGetValue(scenarioId, out currentBestTime))
		{
			if (score < currentBestTime)
			{
				frontierBestTimesDict[scenarioId] = score;
				Save();
			}
		}
		else
		{
			frontierBestTimesDict[scenarioId] = score;
			Save();
		}
		if (!CustomEnumExt.IsActiveFrontier(frontierId))
		{
			return;
		}
		// Scores are submitted only for the active frontier and only when the player's
		// verification value equals 2.
		if (Player.me.GetVerification() != 2)
		{
			return;
		}
		ResourceSingleton<HighScoreManager>.Instance.QueueSubmitHighScore(scenarioId, score, "", "", "", OnHighScoreSubmitted);
	}

	private void OnHighScoreSubmitted(ServerResponse response)
    {
	}

	/// <summary>
	/// Unlock rules per scenario: each listed scenario needs the scenario with the given numeric
	/// targetId completed. Empty lists are handed to Requirement.CheckRequirements like any other,
	/// and scenarios missing from this table count as unlocked.
	/// </summary>
	private Dictionary<ScenarioID, List<Requirement>> scenarioUnlockRequirements = new Dictionary<ScenarioID, List<Requirement>>()
	{
		{
			ScenarioID.SCENARIO_A,
			new List<Requirement>()
		},
		{
			ScenarioID.SCENARIO_B,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 0
				}
			}
		},
		{
			ScenarioID.SCENARIO_C,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 1
				}
			}
		},
		{
			ScenarioID.SCENARIO_D,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 1
				}
			}
		},
		{
			ScenarioID.SCENARIO_E,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 2
				}
			}
		},
		{
			ScenarioID.SCENARIO_F,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 3
				}
			}
		},
		{
			ScenarioID.SCENARIO_G,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 4
				}
			}
		},
		{
			ScenarioID.SCENARIO_H,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 5
				}
			}
		},
		{
			ScenarioID.SCENARIO_I,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 6
				}
			}
		},
		{
			ScenarioID.SCENARIO_J,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 7
				}
			}
		},
		{
			ScenarioID.SCENARIO_K,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 4
				}
			}
		},
		{
			ScenarioID.SCENARIO_L,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 10
				}
			}
		},
		{
			ScenarioID.SCENARIO_M,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 5
				}
			}
		},
		{
			ScenarioID.SCENARIO_N,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 12
				}
			}
		},
		{
			ScenarioID.SCENARIO_DLC1_A,
			new List<Requirement>()
		},
		{
			ScenarioID.SCENARIO_DLC1_B,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 30
				}
			}
		},
		{
			ScenarioID.SCENARIO_DLC1_C,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 31
				}
			}
		},
		{
			ScenarioID.SCENARIO_DLC1_D,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 32
				}
			}
		},
		{
			ScenarioID.SCENARIO_DLC1_M_A,
			new List<Requirement>()
		},
		{
			ScenarioID.SCENARIO_DLC1_M_B,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 40
				}
			}
		},
		{
			ScenarioID.SCENARIO_MPCOOP1_A,
			new List<Requirement>()
		},
		{
			ScenarioID.SCENARIO_MPCOOP1_B,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 50
				}
			}
		},
		{
			ScenarioID.SCENARIO_MPCOOP1_C,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 51
				}
			}
		},
		{
			ScenarioID.SCENARIO_MPCOOP1_M_A,
			new List<Requirement>()
		},
		{
			ScenarioID.SCENARIO_MPCOOP1_M_B,
			new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Scenario_Complete,
					targetId = 60
				}
			}
		}
	};

	/// <summary>
	/// The unlock-all flag overrides the table; otherwise the scenario's requirement list decides,
	/// and a scenario without an entry is unlocked.
	/// </summary>
	public bool IsScenarioUnlocked(ScenarioID scenarioId)
	{
		if (hasUnlockedAll)
		{
			return true;
		}

		List<Requirement> list;
		if (scenarioUnlockRequirements.TryGetValue(scenarioId, out list))
		{
			if (Requirement.CheckRequirements(null, list))
			{
				return true;
			}
			return false;
		}
		return true;
	}

	public void UnlockAll()
    {
		hasUnlockedAll = true;
		Save();
	}

	/// <summary>
	/// Returns the unlocked scenario with the largest numeric value, skipping the four sentinel
	/// ids; if none qualify the result is the value 0 cast to ScenarioID.
	/// </summary>
	public ScenarioID GetHighestUnlockedScenarioId()
	{
		int result = 0;
		foreach (ScenarioID item in EnumUtil.GetValueList<ScenarioID>())
		{
			if (item != ScenarioID._NO_SCENARIO && item != ScenarioID._WORK_IN_PROGRESS && item != ScenarioID._UNASSIGNED && item != ScenarioID._RANDOM && IsScenarioUnlocked(item) && (int)item > result)
			{
				result = (int)item;
			}
		}
		return (ScenarioID)result;
	}

	/// <summary>
	/// Finds the next scenario to play among values below 30: the lowest unlocked one not
	/// completed. 255 is the no-candidate marker; when nothing qualifies it returns the highest
	/// completed scenario in the range, or 0 if none is completed. For example, with 0 to 4
	/// completed and 5 unlocked it returns 5.
	/// </summary>
	public ScenarioID GetLowestUnlockedUncompletedBaseScenarioId()
	{
		int result = 255;
		int num = 0;
		foreach (ScenarioID item in EnumUtil.GetValueList<ScenarioID>())
		{
			if (item != ScenarioID._NO_SCENARIO && item != ScenarioID._WORK_IN_PROGRESS && item != ScenarioID._UNASSIGNED && item != ScenarioID._RANDOM && (int)item < 30)
			{
				if (HasCompletedScenario(item) && (int)item > num)
				{
					num = (int)item;
				}
				if (IsScenarioUnlocked(item) && !HasCompletedScenario(item) && (int)item < result)
				{
					result = (int)item;
				}
			}
		}

		if (result == 255)
		{
			return (ScenarioID)num;
		}

		return (ScenarioID)result;
	}

	/// <summary>
	/// Same search restricted to values 30 through 49.
	/// </summary>
	public ScenarioID GetLowestUnlockedUncompletedDLC1ScenarioId()
	{
		int result = 255;
		int num = 0;
		foreach (ScenarioID item in EnumUtil.GetValueList<ScenarioID>())
		{
			if (item != ScenarioID._NO_SCENARIO && item != ScenarioID._WORK_IN_PROGRESS && item != ScenarioID._UNASSIGNED && item != ScenarioID._RANDOM && (int)item >= 30 && (int)item < 50)
			{
				if (HasCompletedScenario(item) && (int)item > num)
				{
					num = (int)item;
				}
				if (IsScenarioUnlocked(item) && !HasCompletedScenario(item) && (int)item < result)
				{
					result = (int)item;
				}
			}
		}

		if (result == 255)
		{
			return (ScenarioID)num;
		}

		return (ScenarioID)result;
	}

	/// <summary>
	/// Same search restricted to values 50 through 70 inclusive.
	/// </summary>
	public ScenarioID GetLowestUnlockedUncompletedMPCoop1ScenarioId()
	{
		int result = 255;
		int num = 0;
		foreach (ScenarioID item in EnumUtil.GetValueList<ScenarioID>())
		{
			if (item != ScenarioID._NO_SCENARIO && item != ScenarioID._WORK_IN_PROGRESS && item != ScenarioID._UNASSIGNED && item != ScenarioID._RANDOM && (int)item >= 50 && (int)item <= 70)
			{
				if (HasCompletedScenario(item) && (int)item > num)
				{
					num = (int)item;
				}
				if (IsScenarioUnlocked(item) && !HasCompletedScenario(item) && (int)item < result)
				{
					result = (int)item;
				}
			}
		}

		if (result == 255)
		{
			return (ScenarioID)num;
		}

		return (ScenarioID)result;
	}

	/// <summary>
	/// Nine standard player colours, hashed with PlayerColourIdComparer.
	/// </summary>
	private HashSet<PlayerColourId> freePlayerColourIdHash = new HashSet<PlayerColourId>(PlayerColourIdComparer.instance)
	{
		PlayerColourId.Blue,
		PlayerColourId.Red,
		PlayerColourId.Green,
		PlayerColourId.Yellow,
		PlayerColourId.Orange,
		PlayerColourId.Purple,
		PlayerColourId.Brown,
		PlayerColourId.Pink,
		PlayerColourId.Black
	};

	/// <summary>
	/// Special colours unlocked by completing the linked DLC1 scenario; scenarioPlayerColourDict
	/// below is its exact inverse and both must be edited together.
	/// </summary>
	public static readonly Dictionary<PlayerColourId, ScenarioID> playerColourScenarioDict = new Dictionary<PlayerColourId, ScenarioID>(PlayerColourIdComparer.instance)
	{
		{
			PlayerColourId.Special1,
			ScenarioID.SCENARIO_DLC1_A
		},
		{
			PlayerColourId.Special2,
			ScenarioID.SCENARIO_DLC1_B
		},
		{
			PlayerColourId.Special3,
			ScenarioID.SCENARIO_DLC1_C
		},
		{
			PlayerColourId.Special4,
			ScenarioID.SCENARIO_DLC1_D
		}
	};

	public static readonly Dictionary<ScenarioID, PlayerColourId> scenarioPlayerColourDict = new Dictionary<ScenarioID, PlayerColourId>(ScenarioIDComparer.instance)
	{
		{
			ScenarioID.SCENARIO_DLC1_A,
			PlayerColourId.Special1
		},
		{
			ScenarioID.SCENARIO_DLC1_B,
			PlayerColourId.Special2
		},
		{
			ScenarioID.SCENARIO_DLC1_C,
			PlayerColourId.Special3
		},
		{
			ScenarioID.SCENARIO_DLC1_D,
			PlayerColourId.Special4
		}
	};

	/// <summary>
	/// Adds the scenario once; a repeat completion does nothing beyond clearing
	/// wasLastScenarioCompletedNewColour. A first completion rechecks campaign achievements and the
	/// road-post option, flags a new colour for economic DLC1 scenarios, and saves.
	/// </summary>
	public void CompleteScenario(ScenarioID scenarioId)
	{
		wasLastScenarioCompletedNewColour = false;
		if (!completedScenarios.Contains((int)scenarioId))
		{
			completedScenarios.Add((int)scenarioId);
			CheckCampaignAchievements();
			CheckFreeRoadPostPlacement();

			if (CustomEnumExt.GetScenarioGameType(scenarioId) == ScenarioGame.Type.Core_DLC1 && ResourceSingleton<ScenarioManager>.Instance.IsEconomicScenario(scenarioId))
			{
				wasLastScenarioCompletedNewColour = true;
			}

			Save();
		}
	}

	/// <summary>
	/// With dev tools on and scenario unlocking enabled every scenario counts as completed, which
	/// also unlocks the special colours.
	/// </summary>
	public bool HasCompletedScenario(ScenarioID scenarioId)
	{
		if (ResourceSingleton<DevTools>.Instance.isOn && ResourceSingleton<DevTools>.Instance.isUnlockScenarios)
        {
			return true;
		}
		return completedScenarios.Contains((int)scenarioId);
	}

	/// <summary>
	/// Removes the scenario's best times together with its completion so that a later win is
	/// treated as a first result.
	/// </summary>
	public void UnCompleteScenario(ScenarioID targetScenarioId)
    {
		bestTimesDict.Remove(targetScenarioId);
		completedScenarios.Remove((int)targetScenarioId);
		Save();
    }

	public void ClearScenarios()
	{
        completedScenarios.Clear();
    }

	/// <summary>
	/// Clears unlock-all, completions and best times (including Steam stats on Steam) but keeps
	/// achievements.
	/// </summary>
	public void ClearCampaignProgress()
    {
		hasUnlockedAll = false;
		ClearScenarios();
        ClearBestTimes();
		Save();
	}

    /// <summary>
    /// Grants each campaign achievement when every scenario in that campaign's set is completed. An
    /// empty set passes trivially and grants the achievement; RegisterAchievement ignores repeats.
    /// </summary>
    private void CheckCampaignAchievements()
    {
        bool completedEconomicCampaign = true;
        foreach (ScenarioID scenarioId in ResourceSingleton<ScenarioManager>.Instance.campaignEconomicScenariosHash)
        {
            if (!completedScenarios.Contains((int)scenarioId))
            {
                completedEconomicCampaign = false;
            }
        }
        if (completedEconomicCampaign)
        {
            RegisterAchievement(AchievementID.COMPLETE_ECONOMIC_CAMPAIGN, -1);
        }

        bool completedMilitaryCampaign = true;
        foreach (ScenarioID scenarioId in ResourceSingleton<ScenarioManager>.Instance.campaignMilitaryScenariosHash)
        {
            if (!completedScenarios.Contains((int)scenarioId))
            {
                completedMilitaryCampaign = false;
            }
        }
        if (completedMilitaryCampaign)
        {
            RegisterAchievement(AchievementID.COMPLETE_MILITARY_CAMPAIGN, -1);
        }
    }

    public void SetName(string newName)
    {
        name = newName;
        PlayerPrefs.SetInt(PP_HAS_SET_NAME, 1);
        Save();
    }

    /// <summary>
    /// Steam users always have a name from Steam; elsewhere SetName must have been called once,
    /// which sets a PlayerPrefs flag.
    /// </summary>
    public bool HasValidName()
    {
        return ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam ||
        PlayerPrefs.GetInt(PP_HAS_SET_NAME, 0) != 0;
    }

    const string KEY_UID = "myUId";
    const string KEY_NAME = "myName";

    private const string STEAM_USER_DATA_FILENAME = "player_data.dat";

	/// <summary>
	/// Stores account details, saves and then raises onRegister, so handlers see the saved state.
	/// </summary>
	public void Register(string username, string email, string password, string userId, string sessionHash)
	{
		this.name = username;
		this.email = email;
		this.password = password;
		this.id = userId;
		this.sessionHash = sessionHash;
		Save();
		if (onRegister != null)
		{
			onRegister();
		}
	}

	public void Login(string username, string password, string userId, string sessionHash)
	{
		this.name = username;
		this.password = password;
		this.id = userId;
		this.sessionHash = sessionHash;
		Save();
	}

	/// <summary>
	/// Depends only on the name being non-empty; Logout empties it.
	/// </summary>
	public bool IsLoggedIn()
	{
		return name.Length > 0;
	}

	/// <summary>
	/// Clears credentials and name but keeps id and progress.
	/// </summary>
	public void Logout()
    {
		name = "";
		email = "";
		password = "";
		sessionHash = "";
		Save();
	}

	/// <summary>
	/// The local data file sits in a PlayerData folder under Unity's persistent data path; Save
	/// creates the folder when missing.
	/// </summary>
	private string GetUserDataFileDirectory()
    {
		return Path.Combine(Application.persistentDataPath, "PlayerData");
	}

	private string GetUserDataFilePath()
    {
		return Path.Combine(GetUserDataFileDirectory(), STEAM_USER_DATA_FILENAME);
	}

	/// <summary>
	/// For example version 457 gives "player_data_backup_457.dat" in the same folder.
	/// </summary>
	private string GetUserDataBackupFilePath(int version)
	{
		return Path.Combine(GetUserDataFileDirectory(), "player_data_backup_" + version.ToString() + ".dat");
	}

	/// <summary>
	/// Ownership flags filled by the platform code in LoadLocalPlayerCo or by
	/// RefreshSteamInstallations, and read through HasDLC1 and HasOST.
	/// </summary>
	private bool hasDLC1 = false;
	private bool hasOST = false;

	/// <summary>
	/// Queries Steam for two DLC app ids and updates the flags, raising onInstallationsChanged only
	/// when either differs from the stored value.
	/// </summary>
	public void RefreshSteamInstallations()
    {
		if (IsSteamUser())
        {
            bool hasDLC1 = SteamApps.BIsDlcInstalled(new AppId_t(2784480U));
			bool hasOST = SteamApps.BIsDlcInstalled(new AppId_t(3576970U));
			if (this.hasDLC1 == hasDLC1 && this.hasOST == hasOST)
			{
				return;
			}
			this.hasDLC1 = hasDLC1;
			this.hasOST = hasOST;
			onInstallationsChanged?.Invoke();
		}
    }

	public static bool hasRegisteredSteamCallback = false;

	/// <summary>
	/// Drops the singleton and all avatar listeners so that LoadLocalPlayerCo will create a fresh
	/// user.
	/// </summary>
	public static void Clear()
    {
		onAvatarLoaded = null;
		me = null;
    }

	/// <summary>
	/// Fills this object from saved data and applies the settings that depend on it. On Steam the
	/// cloud file wins when cloud storage is enabled for both app and account and the file exists;
	/// the local file is read only when that did not succeed. A decode exception is logged, and
	/// fields already decoded keep their new values.
	/// </summary>
	public void Load()
	{
		Debug.Log("PRUser.Load() - IsSteamUser():" + IsSteamUser().ToString());

		bool isSuccessfulSteamLoad = false;
		
		hasRegisteredSteamCallback = false;
		if (IsSteamUser())
        {
            Debug.Log("PRUser.Load() ---- SteamRemoteStorage.IsCloudEnabledForApp():" + SteamRemoteStorage.IsCloudEnabledForApp().ToString() + ",  SteamRemoteStorage.IsCloudEnabledForAccount():" + SteamRemoteStorage.IsCloudEnabledForAccount().ToString());
			hasRegisteredSteamCallback = true;
            if (SteamRemoteStorage.IsCloudEnabledForApp() &&
                SteamRemoteStorage.IsCloudEnabledForAccount() &&
                SteamRemoteStorage.FileExists(STEAM_USER_DATA_FILENAME))
            {
                int size = SteamRemoteStorage.GetFileSize(STEAM_USER_DATA_FILENAME);
                byte[] dataBuffer = new byte[size];
                SteamRemoteStorage.FileRead(STEAM_USER_DATA_FILENAME, dataBuffer, size);
                try
                {
                    Deserialise(dataBuffer, 0);
                    isSuccessfulSteamLoad = true;
                }
                catch (Exception e)
                {
                    Debug.LogError("Error reading Steam file[player_data.dat], size:" + size.ToString() + ":" + e);
                }
            }
			// Asks Steam for this user's stats; the reply reaches OnSteamUserStatsReceived and
			// refreshes best times.
			SteamUserStats.RequestCurrentStats();
		}
		Debug.Log("PRUser.Load() ---- isSuccessfulSteamLoad:" + isSuccessfulSteamLoad.ToString());

		if (!isSuccessfulSteamLoad && File.Exists(GetUserDataFilePath()))
        {
			FileStream file = new FileStream(GetUserDataFilePath(), FileMode.Open, FileAccess.Read);
			byte[] _buffer = new byte[file.Length];
			file.Read(_buffer, 0, (int)file.Length);
			file.Close();
			try
			{
                Deserialise(_buffer, 0);
			}
			catch (Exception e)
			{
				Debug.LogError("Error reading local player data file[" + GetUserDataFilePath() + "]: " + e);
			}
		}

		// Applied after decoding so that the loaded completions, text scale and hotkeys take
		// effect.
		CheckFreeRoadPostPlacement();
		InitQualitySettings();
		ResourceSingleton<GlobalAssetManager>.Instance.SetTextScale(isUITextScaleLarge);

		HotKeys.Init();
	}

	/// <summary>
	/// Steam users are identified by their Steam id; others by the generated or stored id.
	/// </summary>
	public string GetUniqueId()
	{
		if (IsSteamUser())
		{
			return steamId.ToString();
		}
		return id.ToString();
	}

	/// <summary>
	/// Serialises the profile and writes it to the Steam cloud when allowed, and always to the
	/// local file. Returns without writing while loading is in progress or when serialisation
	/// fails.
	/// </summary>
	public void Save()
	{
		if (isIniting)
        {
			return;
        }
		Debug.LogFormat("ProjectRomeUser.Save()");

		if (!TryGetSerialisation(out var dataBuffer))
        {
			return;
        }

		// A failed cloud write is only logged; the local write below still happens.
		if (IsSteamUser() && SteamManager.Initialized)
		{
			// If cloud saving is enabled for application and account then use it
			if (SteamRemoteStorage.IsCloudEnabledForApp() && SteamRemoteStorage.IsCloudEnabledForAccount())
			{
				if (!SteamRemoteStorage.FileWrite(STEAM_USER_DATA_FILENAME, dataBuffer, dataBuffer.Length))
				{
					Debug.LogError("Couldn't save user data to Steam cloud");
				}
				else
				{
                    Debug.Log("Steam file saved!");
				}
			}
			else
			{
				Debug.Log("Couldn't save steam file - SteamRemoteStorage.IsCloudEnabledForApp():" + SteamRemoteStorage.IsCloudEnabledForApp().ToString() + ",  SteamRemoteStorage.IsCloudEnabledForAccount():" + SteamRemoteStorage.IsCloudEnabledForAccount().ToString());
			}
		}

		string directoryPath = GetUserDataFileDirectory();
		string filePath = GetUserDataFilePath();
		if (!Directory.Exists(directoryPath))
		{
			Directory.CreateDirectory(directoryPath);
		}
		// FileMode.Create truncates the existing file, so the file holds exactly the new bytes.
		FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.Write);
		file.Write(dataBuffer, 0, dataBuffer.Length);
		file.Close();

		PlayerPrefs.Save();
	}

	/// <summary>
	/// Copies the local data file, overwriting a backup for the same version; when no local file
	/// exists nothing is copied.
	/// </summary>
	public void CreateBackup(int version)
	{
		if (File.Exists(GetUserDataFilePath()))
		{
			File.Copy(GetUserDataFilePath(), GetUserDataBackupFilePath(version), true);
		}
	}

	/// <summary>
	/// Logs out and clears completions, while best times, achievements and settings remain.
	/// </summary>
	public void FullWipe()
	{
		Logout();
		completedScenarios.Clear();
		Save();
	}

	/// <summary>
	/// Reads graphics options from PlayerPrefs and applies them through ChangeQualitySettingsLevel
	/// with isStart true, which applies even when the level is unchanged and does not overwrite the
	/// stored custom values.
	/// </summary>
	private void InitQualitySettings()
	{
		qualitySettingsLevel = PlayerPrefs.GetInt(PP_QUALITY_LEVEL, defaultQualitySettings);
		shadowQuality = (ShadowQuality)PlayerPrefs.GetInt(PP_SHADOW_QUALITY, (int)defaultShadowQuality);
		shadowResolution = (ShadowResolution)PlayerPrefs.GetInt(PP_SHADOW_RESOLUTION, (int)defaultShadowResolution);
		isDepthOfFieldEnabled = PlayerPrefs.GetInt(PP_IS_DEPTH_OF_FIELD_ENABLED, 1) == 1;
		isVignetteEnabled = PlayerPrefs.GetInt(PP_IS_VIGNETTE_ENABLED, 1) == 1;
		// Ambient occlusion defaults to off on Linux and macOS players and on elsewhere, unless a
		// value was stored.
		int aoDefault = 1;
		if (Application.platform == RuntimePlatform.LinuxPlayer || Application.platform == RuntimePlatform.OSXPlayer)
		{
			aoDefault = 0;
		}
		isAmbientOcclusionEnabled = PlayerPrefs.GetInt(PP_IS_AMBIENT_OCCLUSION_ENABLED, aoDefault) == 1;
		Debug.LogFormat("     isAmbientOcclusionEnabled: {0}", isAmbientOcclusionEnabled);
		vsyncCount = PlayerPrefs.GetInt(PP_VSYNC_COUNT, 0);
		isTickDisplayed = PlayerPrefs.GetInt(PP_TICK_DISPLAY, 0) == 1;

		Debug.Log("InitQualitySettings() ----qualitySettingsLevel:" + qualitySettingsLevel.ToString());
		ChangeQualitySettingsLevel(qualitySettingsLevel, true);

		// For the custom level the stored shadow, distance, LOD and vsync values are pushed into
		// QualitySettings; the shadow distance falls back to 30 and the LOD bias to 1 when unset.
		if (qualitySettingsLevel == -1)
		{
			QualitySettings.shadows = (ShadowQuality)PlayerPrefs.GetInt(PP_SHADOW_QUALITY, (int)defaultShadowQuality);
			QualitySettings.shadowResolution = (ShadowResolution)PlayerPrefs.GetInt(PP_SHADOW_RESOLUTION);
			QualitySettings.shadowDistance = shadowDistance = PlayerPrefs.GetFloat(PP_SHADOW_DISTANCE, 30f);
			QualitySettings.lodBias = lodBias = PlayerPrefs.GetFloat(PP_LOD_BIAS, 1f);
			QualitySettings.vSyncCount = vsyncCount;
		}
	}

	/// <summary>
	/// Switches to a preset level 0 to 2 or to custom (-1), ignoring a repeat of the current level
	/// unless isStart is set. Presets go through the per-option setters with isSetLevel false so
	/// they do not recurse back here; the level is stored in PlayerPrefs in every case that gets
	/// past the first check.
	/// </summary>
	public void ChangeQualitySettingsLevel(int newLevel, bool isStart = false)
	{
		Debug.LogFormat("ChangeQualitySettingsLevel - newLevel: {0}, qualitySettingsLevel: {1}", newLevel, qualitySettingsLevel);

		if (newLevel == qualitySettingsLevel && !isStart)
		{
			return;
		}
		qualitySettingsLevel = newLevel;
		Debug.Log("CHANGE TO:----qualitySettingsLevel:" + qualitySettingsLevel.ToString() + ", isStart:" + isStart.ToString());

		if (qualitySettingsLevel == -1)
		{
			// Leaving a preset for custom outside startup takes the current engine values as the
			// custom baseline and stores them all, so the option being changed starts from what is
			// on screen.
			if (!isStart)
			{
				shadowQuality = QualitySettings.shadows;
				shadowDistance = QualitySettings.shadowDistance;
				lodBias = QualitySettings.lodBias;
			}

			if (!isStart)
			{
				PlayerPrefs.SetInt(PP_SHADOW_QUALITY, (int)shadowQuality);
				PlayerPrefs.SetInt(PP_SHADOW_RESOLUTION, (int)shadowResolution);
				PlayerPrefs.SetFloat(PP_SHADOW_DISTANCE, shadowDistance);
				PlayerPrefs.SetFloat(PP_LOD_BIAS, lodBias);
				PlayerPrefs.SetInt(PP_IS_DEPTH_OF_FIELD_ENABLED, isDepthOfFieldEnabled ? 1 : 0);
				PlayerPrefs.SetInt(PP_IS_VIGNETTE_ENABLED, isVignetteEnabled ? 1 : 0);
				PlayerPrefs.SetInt(PP_IS_AMBIENT_OCCLUSION_ENABLED, isAmbientOcclusionEnabled ? 1 : 0);
			}
		}
		else
		{
			// The preset's Unity quality level is applied first and then overridden option by
			// option from the tables, forcing the post-processing setters so their change events
			// fire.
			QualitySettings.SetQualityLevel(qualitySettingsLevel);
			Debug.Log("----qualitySettingsLevel:" + qualitySettingsLevel.ToString());

			ChangeShadowQuality(shadowQualityDict[qualitySettingsLevel], false);
			ChangeShadowResolution(shadowResolutionDict[qualitySettingsLevel], false);
			ChangeShadowDistance(shadowDistanceDict[qualitySettingsLevel], false);
			ChangeIsDepthOfFieldEnabled(isDepthOfFieldEnabledDict[qualitySettingsLevel], true, false);
			ChangeIsVignetteEnabled(isVignetteEnabledDict[qualitySettingsLevel], true, false);
			ChangeIsAmbientOcclusionEnabled(isAmbientOcclusionEnabledDict[qualitySettingsLevel], true, false);
			ChangeLODBias(lodBiasDict[qualitySettingsLevel], false);
			ChangeVSyncCount(vSyncCountDict[qualitySettingsLevel], false);
		}

		PlayerPrefs.SetInt(PP_QUALITY_LEVEL, newLevel);
	}

	/// <summary>
	/// Each setter with isSetLevel true first switches the level to custom; presets pass false to
	/// keep their level.
	/// </summary>
	public void ChangeShadowQuality(ShadowQuality newShadowQuality, bool isSetLevel = true)
	{
		if (isSetLevel)
		{
			ChangeQualitySettingsLevel(-1);
		}
		shadowQuality = newShadowQuality;

		QualitySettings.shadows = newShadowQuality;

		PlayerPrefs.SetInt(PP_SHADOW_QUALITY, (int)newShadowQuality);
	}

	public void ChangeShadowResolution(ShadowResolution newShadowResolution, bool isSetLevel = true)
	{
		if (isSetLevel)
		{
			ChangeQualitySettingsLevel(-1);
		}

		shadowResolution = newShadowResolution;
		QualitySettings.shadowResolution = newShadowResolution;
		// VeryHigh resolution uses 4 cascades and every other resolution 2.
		if (shadowResolution == ShadowResolution.VeryHigh)
		{
			QualitySettings.shadowCascades = 4;
		}
		else
		{
			QualitySettings.shadowCascades = 2;
		}
		PlayerPrefs.SetInt(PP_SHADOW_RESOLUTION, (int)shadowResolution);
	}

	public void ChangeShadowDistance(float newShadowDistance, bool isSetLevel = true)
	{
		if (isSetLevel)
		{
			ChangeQualitySettingsLevel(-1);
		}

		shadowDistance = newShadowDistance;
		PlayerPrefs.SetFloat(PP_SHADOW_DISTANCE, newShadowDistance);
		QualitySettings.shadowDistance = newShadowDistance;
	}

	/// <summary>
	/// Does nothing when the value is unchanged unless isForce is set; presets force it so
	/// listeners of the change event resync.
	/// </summary>
	public void ChangeIsDepthOfFieldEnabled(bool isOn, bool isForce = false, bool isSetLevel = true)
	{
		if (isDepthOfFieldEnabled == isOn && !isForce)
			return;

		if (isSetLevel)
		{
			ChangeQualitySettingsLevel(-1);
		}

		isDepthOfFieldEnabled = isOn;
		PlayerPrefs.SetInt(PP_IS_DEPTH_OF_FIELD_ENABLED, isDepthOfFieldEnabled ? 1 : 0);
		GameEventAggregator.Emit("depthOfFieldChanged");
	}

	public void ChangeIsAmbientOcclusionEnabled(bool isOn, bool isForce = false, bool isSetLevel = true)
	{
		if (isAmbientOcclusionEnabled == isOn && !isForce)
			return;

		if (isSetLevel)
		{
			ChangeQualitySettingsLevel(-1);
		}
		isAmbientOcclusionEnabled = isOn;
		PlayerPrefs.SetInt(PP_IS_AMBIENT_OCCLUSION_ENABLED, isAmbientOcclusionEnabled ? 1 : 0);
		GameEventAggregator.Emit("ambientOcclusionChanged");
	}

	public void ChangeIsVignetteEnabled(bool isOn, bool isForce = false, bool isSetLevel = true)
	{
		if (isVignetteEnabled == isOn && !isForce)
			return;

		if (isSetLevel)
		{
			ChangeQualitySettingsLevel(-1);
		}
		isVignetteEnabled = isOn;
		PlayerPrefs.SetInt(PP_IS_VIGNETTE_ENABLED, isVignetteEnabled ? 1 : 0);
		GameEventAggregator.Emit("vignetteChanged");
	}

	public void ChangeLODBias(float newLODBias, bool isSetLevel = true)
	{
		if (isSetLevel)
		{
			ChangeQualitySettingsLevel(-1);
		}

		lodBias = newLODBias;
		PlayerPrefs.SetFloat(PP_LOD_BIAS, lodBias);
		QualitySettings.lodBias = lodBias;
	}

	/// <summary>
	/// Unlike the other setters, the field is assigned before switching to custom, so the value
	/// stored during that switch is the new one.
	/// </summary>
	public void ChangeVSyncCount(int newVSyncCount, bool isSetLevel = true)
	{
		vsyncCount = newVSyncCount;
		if (isSetLevel)
		{
			ChangeQualitySettingsLevel(-1);
		}
		PlayerPrefs.SetInt(PP_VSYNC_COUNT, vsyncCount);
		QualitySettings.vSyncCount = vsyncCount;
	}

	public void ChangeTickDisplayed(bool newIsTickDisplayed, bool isSetLevel = true)
	{
		isTickDisplayed = newIsTickDisplayed;
		PlayerPrefs.SetInt(PP_TICK_DISPLAY, isTickDisplayed ? 1 : 0);
		GameEventAggregator.Emit("TICK_DISPLAYED_CHANGED", isTickDisplayed);
	}

	/// <summary>
	/// Completing the scenario whose numeric id is 1 turns the option on; this check never turns it
	/// off.
	/// </summary>
	public void CheckFreeRoadPostPlacement()
    {
        if (completedScenarios.Contains(1))
        {
			hasFreeRoadPostPlacement = true;
		}
    }
	/// <summary>
	/// During gameplay the live player's flag is updated too, so the change takes effect without a
	/// restart.
	/// </summary>
	public void ChangeFreeRoadPostPlacement(bool isOn)
	{
		hasFreeRoadPostPlacement = isOn;
		Save();
		if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY)
		{
			Player.me.hasFreeRoadPostPlacement = hasFreeRoadPostPlacement;
		}
	}

	public void ChangeEightSpeed(bool isOn)
    {
		hasEightSpeed = isOn;
		Save();
		if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY)
        {
			CoreManager.instance.SetEightSpeed(hasEightSpeed);
        }
	}

	public void ChangeUITextScale(bool isLarge)
    {
		isUITextScaleLarge = isLarge;
		Save();
		ResourceSingleton<GlobalAssetManager>.Instance.SetTextScale(isLarge);
	}

	public void ChangeUIAspectLockHeight(bool isOn)
	{
		isUIAspectMatchWidth = isOn;
		Save();
		if (UIManager.instance != null)
		{
			UIManager.instance.OnUpdateCanvasScaler();
		}
	}

	public void ChangeEdgePan(bool isOn)
	{
		isEdgePanEnabled = isOn;
		Save();
		GameEventAggregator.Emit("edgePanningChanged", isEdgePanEnabled);
	}

	public void ChangeEdgePanSensitivityFactor(float val)
	{
		edgePanSensitivityFactor = val;
		Save();
		GameEventAggregator.Emit("edgePanningSensitivityChanged", edgePanSensitivityFactor);
	}

	public void ChangeMousePanRotateSwapped(bool isOn)
	{
		isMousePanRotateSwapped = isOn;
		Save();
		GameEventAggregator.Emit("mousePanRotateChanged", isMousePanRotateSwapped);
	}

	public void ChangeMiddleMouseInvertedX(bool isOn)
	{
		isMiddleMouseInvertedX = isOn;
		Save();
		GameEventAggregator.Emit("middleMouseInversionChanged", isMiddleMouseInvertedX, isMiddleMouseInvertedY);
	}

	public void ChangeMiddleMouseInvertedY(bool isOn)
	{
		isMiddleMouseInvertedY = isOn;
		Save();
		GameEventAggregator.Emit("middleMouseInversionChanged", isMiddleMouseInvertedX, isMiddleMouseInvertedY);
	}

	public void ChangeZoomInverted(bool isOn)
	{
		isZoomInverted = isOn;
		Save();
		GameEventAggregator.Emit("zoomInversionChanged", isZoomInverted);
	}

	public void ChangeZoomSensitivityFactor(float val)
	{
		zoomSensitivityFactor = val;
		Save();
		GameEventAggregator.Emit("zoomSensitivityFactorChanged", zoomSensitivityFactor);
	}

	public void ChangeDefaultColour(PlayerColourId playerColourId)
    {
		playerDefaultColour = (int)playerColourId;
		Save();
	}

	public PlayerColourId GetDefaultColour()
    {
        return (PlayerColourId)playerDefaultColour;
	}

	/// <summary>
	/// Steps autoSaveInterval through autoSaveIntervalOptions in direction dir, wrapping at both
	/// ends, and saves. An interval missing from the list is treated as index 0.
	/// </summary>
	public void ChangeAutoSaveInterval(int dir)
	{
		int result = 0;
		for (int i = 0; i < autoSaveIntervalOptions.Count; i++)
		{
			if (autoSaveIntervalOptions[i] == autoSaveInterval)
			{
				result = i;
				break;
			}
		}
		// For example 15 is at index 2, so dir 1 gives 30; from int.MaxValue at index 7, dir 1
		// wraps to index 0 and gives 5.
		result += dir;
		if (result >= autoSaveIntervalOptions.Count)
		{
			result = 0;
		}
		else if (result < 0)
		{
			result = autoSaveIntervalOptions.Count - 1;
		}
		autoSaveInterval = autoSaveIntervalOptions[result];
		Save();
	}

	/// <summary>
	/// Same wrap-around stepping over autoSaveCountOptions: with 10 at index 9, dir 1 gives 1. It
	/// does not call Save itself.
	/// </summary>
	public void ChangeAutoSaveCount(int dir)
	{
		int result = 0;
		for (int i = 0; i < autoSaveCountOptions.Count; i++)
		{
			if (autoSaveCountOptions[i] == autoSaveCount)
			{
				result = i;
				break;
			}
		}
		result += dir;
		if (result >= autoSaveCountOptions.Count)
		{
			result = 0;
		}
		else if (result < 0)
		{
			result = autoSaveCountOptions.Count - 1;
		}
		autoSaveCount = autoSaveCountOptions[result];
	}

	public bool HasAchievement(AchievementID achievementId)
    {
        return achievementHash.Contains(achievementId);
    }

	public void GetAchievements()
    {
		if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam)
		{
			SteamUserStats.GetNumAchievements();
		}
	}

	/// <summary>
	/// HashSet.Add returns false for an achievement already held, so repeats cause no Steam call,
	/// no save and no event.
	/// </summary>
	public void RegisterAchievement(AchievementID achievementId, int gameTick = -1)
	{
		if (achievementHash.Add(achievementId))
		{
			if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam)
			{
				SteamUserStats.SetAchievement(achievementId.ToString());
				SteamUserStats.StoreStats();
			}

			Save();

			GameEventAggregator.Emit("ACHIEVEMENT_ACHIEVED");
		}
	}

	/// <summary>
	/// Clears local achievements and, on Steam, every AchievementID on the account before storing
	/// and saving.
	/// </summary>
	public void ClearAchievements()
	{
		Debug.Log("#ACHIEVEMENTS# ClearAchievements()");
		achievementHash.Clear();

		if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam)
		{
			foreach (AchievementID achievementId in EnumUtil.GetValues<AchievementID>())
			{
				SteamUserStats.ClearAchievement(achievementId.ToString());
			}
			SteamUserStats.StoreStats();
		}
		Save();
	}

	#region MODS

	/// <summary>
	/// Removes selected mod ids that ModManager no longer knows. Removal happens in a second loop
	/// over the shared ReusableData.tempStringHash because the list cannot change while it is
	/// enumerated.
	/// </summary>
	public void VerifyLastSelectedMods()
    {
		ReusableData.tempStringHash.Clear();
		foreach (string str in lastSelectedModIds)
		{
			if (ResourceSingleton<ModManager>.Instance.GetMod(str) == null)
			{
				ReusableData.tempStringHash.Add(str);
			}
		}
		foreach (string remove in ReusableData.tempStringHash)
		{
			lastSelectedModIds.Remove(remove);
		}
	}

	public bool IsModLastSelected(ModEntry modEntry)
    {
		return lastSelectedModIds.Contains(modEntry.GetUniqueId());
	}

	public void ToggleLastSelectedMod(ModEntry modEntry, bool isActive)
	{
		string uid = modEntry.GetUniqueId();
		Debug.LogFormat("ToggleMod - uid: {0}, isActive: {1}", uid, isActive);
		if (isActive)
		{
			if (!lastSelectedModIds.Contains(uid))
			{
				lastSelectedModIds.Add(uid);
			}
		}
		else
		{
			lastSelectedModIds.Remove(uid);
		}
		Save();
	}

	public List<string> GetLastSelectedModIds()
    {
		return lastSelectedModIds;
    }

	public void VerifyLastSelectedCreateMapMods()
	{
		ReusableData.tempStringHash.Clear();
		foreach (string str in lastSelectedCreateMapModIds)
		{
			if (ResourceSingleton<ModManager>.Instance.GetMod(str) == null)
			{
				ReusableData.tempStringHash.Add(str);
			}
		}
		foreach (string remove in ReusableData.tempStringHash)
		{
			lastSelectedCreateMapModIds.Remove(remove);
		}
	}

	/// <summary>
	/// A workshop mod also counts as selected when its map-embedded id is in the list, which is the
	/// id the toggle below stores for workshop mods.
	/// </summary>
	public bool IsModLastSelectedCreateMap(ModEntry modEntry)
	{
		string uid = modEntry.GetUniqueId();
		if (lastSelectedCreateMapModIds.Contains(uid))
        {
			return true;
		}
		if (modEntry.type == ModEntry.Type.Workshop)
		{
			uid = ModEntry.GetScenarioDataUniqueId(modEntry.id, ModEntry.Type.MapEmbedded);
		}
		return lastSelectedCreateMapModIds.Contains(uid);
	}

	/// <summary>
	/// For workshop mods, deselecting removes both the mod's own id and its map-embedded id, while
	/// selecting stores only the map-embedded id.
	/// </summary>
	public void ToggleLastSelectedCreateMapMod(ModEntry modEntry, bool isActive)
	{
		string uid = modEntry.GetUniqueId();
		if (modEntry.type == ModEntry.Type.Workshop)
		{
			if (!isActive)
            {
				lastSelectedCreateMapModIds.Remove(uid);
            }
			uid = ModEntry.GetScenarioDataUniqueId(modEntry.id, ModEntry.Type.MapEmbedded);
		}
		Debug.LogFormat("ToggleMod - uid: {0}, isActive: {1}", uid, isActive);
		if (isActive)
		{
			if (!lastSelectedCreateMapModIds.Contains(uid))
			{
				lastSelectedCreateMapModIds.Add(uid);
			}
		}
		else
		{
			lastSelectedCreateMapModIds.Remove(uid);
		}
		Save();
	}

	public List<string> GetLastSelectedCreateMapModIds()
	{
		return lastSelectedCreateMapModIds;
	}

	public void VerifyLastSelectedMultiplayerMods()
	{
		ReusableData.tempStringHash.Clear();
		foreach (string str in lastSelectedMultiplayerModIds)
		{
			if (ResourceSingleton<ModManager>.Instance.GetMod(str) == null)
			{
				ReusableData.tempStringHash.Add(str);
			}
		}
		foreach (string remove in ReusableData.tempStringHash)
		{
			lastSelectedMultiplayerModIds.Remove(remove);
		}
	}

	/// <summary>
	/// Same as the create-map check, but the alternate id is built with the mod's own Workshop type
	/// instead of MapEmbedded.
	/// </summary>
	public bool IsModLastSelectedMultiplayer(ModEntry modEntry)
	{
		string uid = modEntry.GetUniqueId();
		if (lastSelectedMultiplayerModIds.Contains(uid))
		{
			return true;
		}
		if (modEntry.type == ModEntry.Type.Workshop)
		{
			uid = ModEntry.GetScenarioDataUniqueId(modEntry.id, modEntry.type);
		}
		return lastSelectedMultiplayerModIds.Contains(uid);
	}

	/// <summary>
	/// Multiplayer counterpart of ToggleLastSelectedCreateMapMod, using the Workshop-typed scenario
	/// data id as the stored id.
	/// </summary>
	public void ToggleLastSelectedMultiplayerMod(ModEntry modEntry, bool isActive)
	{
		string uid = modEntry.GetUniqueId();
		if (modEntry.type == ModEntry.Type.Workshop)
		{
			if (!isActive)
			{
				lastSelectedMultiplayerModIds.Remove(uid);
			}
			uid = ModEntry.GetScenarioDataUniqueId(modEntry.id, modEntry.type);
		}
		Debug.LogFormat("ToggleMod - uid: {0}, isActive: {1}", uid, isActive);
		if (isActive)
		{
			if (!lastSelectedMultiplayerModIds.Contains(uid))
			{
				lastSelectedMultiplayerModIds.Add(uid);
			}
		}
		else
		{
			lastSelectedMultiplayerModIds.Remove(uid);
		}
		Save();
	}

	public List<string> GetLastSelectedMultiplayerModIds()
	{
		return lastSelectedMultiplayerModIds;
	}

	#endregion

	#region NEWS

	/// <summary>
	/// Saves only when the latest seen frontier actually changes.
	/// </summary>
	public void RegisterSeenFrontier(string frontierId)
    {
		if (lastSeenLatestFrontier == frontierId)
		{
			return;
		}
		lastSeenLatestFrontier = frontierId;

		Save();
	}

	/// <summary>
	/// Records the current coop campaign bundle version as seen; saves only when it differs.
	/// </summary>
	public void RegisterSeenLatestMultiplayerCoopCampaign()
	{
		if (lastSeenNewMultiplayerBundleCoopCampaignVersion == ResourceSingleton<ProjectRomeSettings>.Instance.lastNewMultiplayerCoopCampaignBundleVersion)
		{
			return;
		}
		lastSeenNewMultiplayerBundleCoopCampaignVersion = ResourceSingleton<ProjectRomeSettings>.Instance.lastNewMultiplayerCoopCampaignBundleVersion;
		Save();
	}

    #endregion

    /// <summary>
    /// False whenever DLC1 is inactive in the settings; the Beta platform always has it, and
    /// otherwise ownership or the force flag grants it.
    /// </summary>
    public bool HasDLC1()
	{
		if (!ResourceSingleton<ProjectRomeSettings>.Instance.IsDLC1Active())
        {
			return false;
        }

		if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Beta)
		{
			return true;
		}

		return hasDLC1 || ResourceSingleton<ProjectRomeSettings>.Instance.isForceDLC;
    }

	/// <summary>
	/// True only when the OST is active in the settings and the install check found it.
	/// </summary>
	public bool HasOST()
	{
		if (!ResourceSingleton<ProjectRomeSettings>.Instance.IsOSTActive())
		{
			return false;
		}

		return hasOST;
	}

	public bool wasLastScenarioCompletedNewColour;

	#region Multiplayer

	public void InviteSteamFriendsToMultiplayer(string password)
    {
		if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType != ProjectRomeSettings.PlatformType.Steam)
		{
			return;
		}
		SteamFriends.ActivateGameOverlayInviteDialogConnectString(password);
    }

    #endregion

    public void ChangeMapEditorHeadquartersOverlay(bool isOn)
    {
        PlayerPrefs.SetInt(PP_MAP_EDITOR_HEADQUARTERS_OVERLAY, isOn ? 1 : 0);
        GameEventAggregator.Emit("MAP_EDITOR_HEADQUARTERS_OVERLAY");
    }

    public bool IsMapEditorHeadquartersOverlayOn()
    {
        return PlayerPrefs.GetInt(PP_MAP_EDITOR_HEADQUARTERS_OVERLAY, 1) == 1;
    }

	/// <summary>
	/// Colours without an unlocking scenario are always available; special colours need their DLC1
	/// scenario completed.
	/// </summary>
	public bool HasUnlockedPlayerColourId(PlayerColourId playerColourId)
    {
		ScenarioID layerColourScenario;
		if (!playerColourScenarioDict.TryGetValue(playerColourId, out layerColourScenario))
        {
			return true;
        }
		return HasCompletedScenario(layerColourScenario);
    }

	/// <summary>
	/// Opens the DLC store page for the running platform; other platform types do nothing.
	/// </summary>
	public void OpenDLC1Link()
    {
		switch (ResourceSingleton<ProjectRomeSettings>.Instance.platformType)
        {
			case ProjectRomeSettings.PlatformType.Steam:
				SteamFriends.ActivateGameOverlayToStore(new AppId_t(2784480U), EOverlayToStoreFlag.k_EOverlayToStoreFlag_AddToCartAndShow);
				break;

			case ProjectRomeSettings.PlatformType.Epic:
				ResourceSingleton<EpicStoreManager>.Instance.OpenDLCCheckout();
				break;

			case ProjectRomeSettings.PlatformType.GOG:
				ResourceSingleton<GOGGalaxyWrapperManager>.Instance.OpenDLC1();
				break;
		}
	}

	public void OpenOSTLink()
    {
		if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam)
		{
			SteamFriends.ActivateGameOverlayToStore(new AppId_t(3576970U), EOverlayToStoreFlag.k_EOverlayToStoreFlag_AddToCartAndShow);
		}
	}

	/// <summary>
	/// Scratch buffer size for the last serialisation attempt, in bytes.
	/// </summary>
	private int lastByteArraySize;

    /// <summary>
    /// Serialises into a scratch buffer that starts at 1 MiB and doubles after each
    /// IndexOutOfRangeException, then copies out exactly the bytes written. An ArgumentException is
    /// logged and ends the attempt as a failure.
    /// </summary>
    private bool TryGetSerialisation(out byte[] resultDataBuffer)
    {
		resultDataBuffer = null;
		lastByteArraySize = 1048576;
		bool isSuccess = false;
		while (!isSuccess && lastByteArraySize < int.MaxValue)
		{
			try
			{
				resizeBuffer = new byte[lastByteArraySize];
				int serialisedBufferLength = Serialise(resizeBuffer, 0);

				resultDataBuffer = new byte[serialisedBufferLength];
				Buffer.BlockCopy(resizeBuffer, 0, resultDataBuffer, 0, serialisedBufferLength);

				isSuccess = true;
			}
			catch (ArgumentException argumentException)
			{
				Debug.LogException(argumentException);
				break;
			}
			catch (IndexOutOfRangeException)
			{
				// For example 1048576 becomes 2097152, then 4194304, until the data fits.
				lastByteArraySize *= 2;
			}
		}
		return isSuccess;
	}

	private byte[] resizeBuffer;
	private byte[] finalDataBuffer;

    /// <summary>
    /// Writes every persisted field in a fixed order and returns the offset after the last byte.
    /// Deserialise reads the same order, so new fields must be appended at the end here and read at
    /// the end there behind a bundle-version check.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(zzz_id, buffer, offset);
		offset = DataEncoder.Encode(steamId.m_SteamID, buffer, offset);
		offset = DataEncoder.Encode(name, buffer, offset);
		offset = DataEncoder.Encode(completedScenarios, buffer, offset);
		offset = DataEncoder.Encode(HotKeys.hotkeyDict, buffer, offset);
		offset = DataEncoder.Encode(ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion, buffer, offset);
		offset = DataEncoder.Encode(isEdgePanEnabled, buffer, offset);
		offset = DataEncoder.Encode(edgePanSensitivityFactor, buffer, offset);
		offset = DataEncoder.Encode(isMiddleMouseInvertedX, buffer, offset);
		offset = DataEncoder.Encode(isMiddleMouseInvertedY, buffer, offset);
		offset = DataEncoder.Encode(zoomSensitivityFactor, buffer, offset);
		offset = DataEncoder.Encode(isMousePanRotateSwapped, buffer, offset);
		offset = DataEncoder.Encode(hasFreeRoadPostPlacement, buffer, offset);
		offset = DataEncoder.Encode(hasSeenOverlayWatchtowerUpgrade, buffer, offset);
		offset = DataEncoder.Encode(hasSeenOverlaySurfaceMineUpgrade, buffer, offset);
		offset = DataEncoder.Encode(hasSeenOverlayShaftMineUnlock, buffer, offset);
		offset = DataEncoder.Encode(hasCheckedMap, buffer, offset);
		offset = DataEncoder.Encode(hasCheckedPriorityLumberjack, buffer, offset);
		offset = DataEncoder.Encode(bestTimesDict, buffer, offset);
		offset = DataEncoder.Encode(autoSaveCount, buffer, offset);
		offset = DataEncoder.Encode(autoSaveInterval, buffer, offset);
		offset = DataEncoder.Encode(id, buffer, offset);
		offset = DataEncoder.Encode(isUIAspectMatchWidth, buffer, offset);
		offset = DataEncoder.Encode(isUITextScaleLarge, buffer, offset);
		offset = DataEncoder.Encode(workshopBestTimesDict, buffer, offset);
		offset = DataEncoder.Encode(hasCheckedMarketPanel, buffer, offset);
		offset = DataEncoder.Encode(playerDefaultColour, buffer, offset);
		offset = DataEncoder.Encode(achievementHash, buffer, offset);
		offset = DataEncoder.Encode(isZoomInverted, buffer, offset);
		offset = DataEncoder.Encode(hasEightSpeed, buffer, offset);
		
		
		offset = DataEncoder.EncodeObj(mapGenerationSettings, buffer, offset);
		offset = DataEncoder.Encode(lastSeenLatestFrontier, buffer, offset);
		offset = DataEncoder.Encode(hasUnlockedAll, buffer, offset);
		offset = DataEncoder.Encode(zzz_activeModHash, buffer, offset);
		offset = DataEncoder.Encode(lastSelectedModIds, buffer, offset);
		offset = DataEncoder.EncodeList(activeGlobalModInstances, buffer, offset);
		offset = DataEncoder.Encode(lastSelectedCreateMapModIds, buffer, offset);
		offset = DataEncoder.Encode(frontierBestTimesDict, buffer, offset);
		offset = DataEncoder.EncodeObj(sandboxGameSettings, buffer, offset);
		offset = DataEncoder.Encode(lastSelectedMultiplayerModIds, buffer, offset);
		// Current bundle and game versions are stamped into the multiplayer settings just before
		// they are written.
		multiplayerGameSettings.bundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;
		multiplayerGameSettings.version = ResourceSingleton<ProjectRomeSettings>.Instance.version;
		offset = DataEncoder.EncodeObj(multiplayerGameSettings, buffer, offset);
		offset = DataEncoder.Encode(lastSeenNewMultiplayerBundleCoopCampaignVersion, buffer, offset);
		offset = DataEncoder.Encode(xmasDecorations, buffer, offset);
		offset = DataEncoder.Encode(pumpkinHarvest, buffer, offset);

		Debug.LogFormat("SAVE: sandboxGameSettings.freeResourceCreation: {0}", sandboxGameSettings.freeResourceCreation);

		return offset;
	}

	/// <summary>
	/// Reads fields in the order Serialise writes them. The file's bundle version decides which
	/// later fields exist; fields newer than the file keep their constructor defaults. For example
	/// a file from bundle 1000 stops after the old mod set, leaving the selected mod lists and
	/// sandbox settings as constructed.
	/// </summary>
	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out zzz_id, buffer, offset);
		offset = DataEncoder.Decode(out ulong ulSteamID, buffer, offset);
		steamId = new CSteamID(ulSteamID);
		offset = DataEncoder.Decode(out name, buffer, offset);
		offset = DataEncoder.Decode(out completedScenarios, buffer, offset);
		Debug.Log("ProjectRomeUser.Decode ------completedScenarios:" + completedScenarios.PrintInlineList());

		offset = DataEncoder.Decode(out HotKeys.hotkeyDict, buffer, offset);

		// The file's bundle version is also made available on CoreManager while the rest of the
		// buffer is decoded.
		offset = DataEncoder.Decode(out int lastSavedBundleVersion, buffer, offset);
		CoreManager.instance.currentDeserialiseBundleVersion = lastSavedBundleVersion;
		Debug.Log("ProjectRomeUser.Decode ------lastSavedBundleVersion:" + lastSavedBundleVersion.ToString());
		offset = DataEncoder.Decode(out isEdgePanEnabled, buffer, offset);
		if (lastSavedBundleVersion >= 361)
        {
			offset = DataEncoder.Decode(out edgePanSensitivityFactor, buffer, offset);
		}
		offset = DataEncoder.Decode(out isMiddleMouseInvertedX, buffer, offset);
		offset = DataEncoder.Decode(out isMiddleMouseInvertedY, buffer, offset);
		if (lastSavedBundleVersion >= 361)
		{
			offset = DataEncoder.Decode(out zoomSensitivityFactor, buffer, offset);
		}
		// Files saved with bundle version 465 carry no mouse pan/rotate flag even though 465 is
		// above 458.
		if (lastSavedBundleVersion >= 458 && lastSavedBundleVersion != 465)
		{
			offset = DataEncoder.Decode(out isMousePanRotateSwapped, buffer, offset);
		}
        if (lastSavedBundleVersion >= 543)
        {
			offset = DataEncoder.Decode(out hasFreeRoadPostPlacement, buffer, offset);
        }
		if (lastSavedBundleVersion >= 344)
		{
			offset = DataEncoder.Decode(out hasSeenOverlayWatchtowerUpgrade, buffer, offset);
			offset = DataEncoder.Decode(out hasSeenOverlaySurfaceMineUpgrade, buffer, offset);
		}
		if (lastSavedBundleVersion >= 345)
		{
			offset = DataEncoder.Decode(out hasSeenOverlayShaftMineUnlock, buffer, offset);
		}
		if (lastSavedBundleVersion >= 401)
		{
			offset = DataEncoder.Decode(out hasCheckedMap, buffer, offset);
			offset = DataEncoder.Decode(out hasCheckedPriorityLumberjack, buffer, offset);
		}
		if (lastSavedBundleVersion >= 405)
		{
			offset = DataEncoder.Decode(out bestTimesDict, buffer, offset);
		}
		if (lastSavedBundleVersion >= 457)
		{
			offset = DataEncoder.Decode(out autoSaveCount, buffer, offset);
			offset = DataEncoder.Decode(out autoSaveInterval, buffer, offset);
		}
		if (lastSavedBundleVersion >= 488)
		{
			offset = DataEncoder.Decode(out id, buffer, offset);
		}
		if (lastSavedBundleVersion >= 559)
		{
			offset = DataEncoder.Decode(out isUIAspectMatchWidth, buffer, offset);
		}
		if (lastSavedBundleVersion >= 636)
		{
			offset = DataEncoder.Decode(out isUITextScaleLarge, buffer, offset);
		}
		if (lastSavedBundleVersion >= 598)
		{
			offset = DataEncoder.Decode(out workshopBestTimesDict, buffer, offset);
		}
		if (lastSavedBundleVersion >= 599)
		{
			offset = DataEncoder.Decode(out hasCheckedMarketPanel, buffer, offset);
		}
		if (lastSavedBundleVersion >= 654)
		{
			offset = DataEncoder.Decode(out playerDefaultColour, buffer, offset);
		}
		if (lastSavedBundleVersion >= 762)
		{
			offset = DataEncoder.Decode(out achievementHash, buffer, offset);
		}
		if (lastSavedBundleVersion >= 799)
		{
			offset = DataEncoder.Decode(out isZoomInverted, buffer, offset);
		}
		if (lastSavedBundleVersion >= 804)
		{
			offset = DataEncoder.Decode(out hasEightSpeed, buffer, offset);
		}
		if (lastSavedBundleVersion >= 847)
		{
			offset = DataEncoder.DecodeObj(out mapGenerationSettings, buffer, offset);
		}
		if (lastSavedBundleVersion >= 884)
		{
			offset = DataEncoder.Decode(out lastSeenLatestFrontier, buffer, offset);
		}
		if (lastSavedBundleVersion >= 947)
		{
			offset = DataEncoder.Decode(out hasUnlockedAll, buffer, offset);
		}
		if (lastSavedBundleVersion >= 1000)
		{
			offset = DataEncoder.Decode(out zzz_activeModHash, buffer, offset);
		}
		if (lastSavedBundleVersion >= 1087)
        {
			offset = DataEncoder.Decode(out lastSelectedModIds, buffer, offset);
		}
		// Migrates the old mod set: when it holds ids and the newer list is empty, the ids move to
		// lastSelectedModIds and the old set is emptied, so the next save writes an empty set.
		if (zzz_activeModHash.Count > 0 && lastSelectedModIds.Count == 0)
        {
			foreach (string toggleId in zzz_activeModHash)
            {
				lastSelectedModIds.Add(toggleId);
			}
			zzz_activeModHash.Clear();
		}
		if (lastSavedBundleVersion >= 1088)
		{
			offset = DataEncoder.DecodeList(out activeGlobalModInstances, buffer, offset);
		}
		if (lastSavedBundleVersion >= 1129)
		{
			offset = DataEncoder.Decode(out lastSelectedCreateMapModIds, buffer, offset);
		}
		if (lastSavedBundleVersion >= 1248)
		{
			offset = DataEncoder.Decode(out frontierBestTimesDict, buffer, offset);
		}
		Debug.LogFormat("lastSavedBundleVersion: {0}", lastSavedBundleVersion);
		if (lastSavedBundleVersion >= 1302)
		{
			offset = DataEncoder.DecodeObj(out sandboxGameSettings, buffer, offset);
			Debug.LogFormat("lastSavedBundleVersion: {0}, sandboxGameSettings.freeResourceCreation: {1}", lastSavedBundleVersion, sandboxGameSettings.freeResourceCreation);
		}
		if (lastSavedBundleVersion >= 1338)
		{
			offset = DataEncoder.Decode(out lastSelectedMultiplayerModIds, buffer, offset);
			offset = DataEncoder.DecodeObj(out multiplayerGameSettings, buffer, offset);
		}
		if (lastSavedBundleVersion >= 1706)
		{
			offset = DataEncoder.Decode(out lastSeenNewMultiplayerBundleCoopCampaignVersion, buffer, offset);
		}
		if (lastSavedBundleVersion >= 1707)
		{
			offset = DataEncoder.Decode(out xmasDecorations, buffer, offset);
			offset = DataEncoder.Decode(out pumpkinHarvest, buffer, offset);
		}

		return offset;
	}

	/// <summary>
	/// Reads a string stored as a 4-byte little-endian length followed by that many UTF-8 bytes,
	/// reversing the length bytes on big-endian hosts.
	/// </summary>
	private string PopulateFromBytes(byte[] buffer)
	{
		int bufferOffset = 0;
		int length = 4;
		byte[] bytes = new byte[length];
		Buffer.BlockCopy(buffer, bufferOffset, bytes, 0, length);
		bufferOffset += length;
		if (!BitConverter.IsLittleEndian)
		{
			Array.Reverse(bytes);
		}
		int num = BitConverter.ToInt32(bytes, 0);
		string result = Encoding.UTF8.GetString(buffer, bufferOffset, num);
		bufferOffset += num;

		return result;
	}

	/// <summary>
	/// Builds the length-prefixed form PopulateFromBytes reads, inside a 16384-byte scratch array,
	/// so the UTF-8 text must fit in 16380 bytes or BlockCopy throws.
	/// </summary>
	private byte[] ConvertToBytes(string targetString)
	{
		byte[] array = new byte[16384];
		int num = 0;
		byte[] array2 = BitConverter.GetBytes(Encoding.UTF8.GetByteCount(targetString));
		if (!BitConverter.IsLittleEndian)
		{
			Array.Reverse(array2);
		}
		byte[] array3 = Encoding.UTF8.GetBytes(targetString);
		if (!BitConverter.IsLittleEndian)
		{
			Array.Reverse(array3);
		}
		Buffer.BlockCopy(array2, 0, array, num, array2.Length);
		num += array2.Length;
		Buffer.BlockCopy(array3, 0, array, num, array3.Length);
		num += array3.Length;
		byte[] array4 = new byte[num];
		Buffer.BlockCopy(array, 0, array4, 0, array4.Length);
		return array4;
	}

	#region OBSOLETE

	/// <summary>
	/// Older JSON form of the profile; password is written by ConvertToJSON but not read back here.
	/// </summary>
	public virtual void PopulateFromJSON(JSONWrapper json)
	{
		id = json.GetString("id", "");
		string tempSteam = json.GetString("steamUId", "");
		if (tempSteam.Length > 0)
		{
			steamId = new CSteamID(ulong.Parse(tempSteam));
		}
		name = json.GetString("name");
		email = json.GetString("email");
		sessionHash = json.GetString("sessionHash");

		completedScenarios.Clear();
		json.Get("completedScenarios", ref completedScenarios);
	}

	/// <summary>
	/// Writes id, Steam id, name, email, password, session hash and completions through
	/// JSONWrapper.
	/// </summary>
	public virtual string ConvertToJSON()
	{
		JSONWrapper gamejoltUserJson = new JSONWrapper();
		gamejoltUserJson.Put("id", id);
		gamejoltUserJson.Put("steamUId", steamId.m_SteamID.ToString());
		gamejoltUserJson.Put("name", name);
		gamejoltUserJson.Put("email", email);
		gamejoltUserJson.Put("password", password);
		gamejoltUserJson.Put("sessionHash", sessionHash);
		gamejoltUserJson.Put("completedScenarios", completedScenarios);

		return gamejoltUserJson.ConvertToJSON();
	}

    #endregion
}
