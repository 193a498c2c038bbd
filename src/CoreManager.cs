/*
 * Runs the application's top-level lifecycle as one MonoBehaviour reachable through a static
 * instance: startup, the windows shown at launch, creating, starting and tearing down one game at
 * a time, and running that game's ticks each frame at a chosen speed. InitCo loads the local
 * player, starts an online version check and reads frontier definitions before CompleteInit picks
 * the first window. Each Play or Load method destroys any current game, creates a new one and
 * opens a LoadingGameWindow whose close callback calls OnGameReady, which wires rendering, input,
 * camera and audio and may call StartGame. QuitGame overloads store a queued request, stop the
 * game and open an unloading window; a matching PlayQueued or LoadQueued method later consumes
 * that request. Update and LateUpdate do game work only while mode is GAMEPLAY or SCENARIO_EDITOR.
 */
using BestHTTP;
using MiroRix.Network;
using MiroRix.UI;
using MiroRix.Utils;
using DarkTonic.MasterAudio;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CoreManager : BaseMonoBehaviour
{
	/// <summary>
	/// Top-level state read by Update and LateUpdate to decide whether per-frame game work runs; it
	/// is changed only through UpdateMode, which also notifies UIManager.
	/// </summary>
	public enum Mode
	{
		EMPTY,
		MAIN_MENU,
		GAMEPLAY,
		SCENARIO_EDITOR
	}

	/// <summary>
	/// Assigned in Awake and cleared in OnDestroy, so it is null before Awake and after
	/// destruction.
	/// </summary>
	public static CoreManager instance;
	/// <summary>
	/// Set to true at the end of InitCo, after CompleteInit has been called or skipped.
	/// </summary>
	public static bool hasLoaded;
	public Mode mode { get; private set; }

	/// <summary>
	/// Pending requests written by the QuitGame overloads before the game is stopped, and read and
	/// reset by PlayQueuedGame, PlayQueuedLoadGame, PlayQueuedReplayGame and LoadQueuedScenario;
	/// _NO_SCENARIO and null mean nothing is queued.
	/// </summary>
	private ScenarioID queuedScenarioId = ScenarioID._NO_SCENARIO;
	private ScenarioDifficulty queuedScenarioDifficulty;
	private SandboxGameSettings queuedSandboxGameSettings;
	private SaveGameFile queuedLoadGameFile;
	private bool queuedIsForceSandbox;
	private SaveGameFile queuedReplayGame;
	private ScenarioGame queuedScenarioGame;
	private ScenarioFile queuedScenarioFile;


	private Game game;
	/// <summary>
	/// Ticks per frame for each speed index, where index 0 is pause. Awake strips every entry above
	/// 4, leaving {0, 1, 2, 4}, and SetEightSpeed may insert 8 after 4, so the valid index range
	/// changes at runtime.
	/// </summary>
	private List<int> gameSpeeds = new List<int> { 0, 1, 2, 4, 8, 16, 32, 64, 128, 256, 512 };
	/// <summary>
	/// Audio playback rate per speed index, read in parallel with gameSpeeds; it has more entries
	/// than gameSpeeds can hold, and SetGameSpeed falls back to 1.5 for any index past its end.
	/// </summary>
	private List<float> audioGameSpeeds = new List<float> { 1, 1, 1, 1.2f, 1.5f, 1.5f, 1.5f, 1.5f, 1.5f, 1.5f, 1.5f, 1.5f, 1.5f };
	/// <summary>
	/// 0 means paused, a positive value is an index into gameSpeeds, and a negative value set by
	/// DoStep is a count of single ticks Update runs once and then resets to 0.
	/// </summary>
	private int gameSpeedIndex;
	/// <summary>
	/// Speed index to return to when unpausing; its default of 1 makes the first resume run at
	/// normal speed.
	/// </summary>
	private int previousGameSpeedIndex = 1;
	/// <summary>
	/// Cached gameSpeeds[gameSpeedIndex]; Update runs game.CustomUpdate this many times per frame.
	/// </summary>
	private int currentGameSpeed;
	private float currentAudioGameSpeed = 1;
	/// <summary>
	/// When false, SetGameSpeed refuses changes unless DevTools is on; DestroyGame turns it back on
	/// for each new game.
	/// </summary>
	private bool isGameSpeedEnabled = true;

	public static int ticksPerSecond = 60; //60 FPS equivalent, ticks per second is always 60
	private int currentFPS = 60;
	private int framesRendered;
	private float lastFPSMeasureTime;

	/// <summary>
	/// Local game tick minus the server's tick from the last time sync; negative means this client
	/// is behind.
	/// </summary>
	public int currentSyncDiff { get; private set; }

	public SaveGameFile lastLoadSaveGameFile { get; private set; }

	private float lastGameTimeSync;

	public Game.DesignMode tempDesignMode;
	public int tempFogOfWar;
	/// <summary>
	/// Defaults kept next to the temp values so a caller can restore them; none of these fields is
	/// read in this class.
	/// </summary>
	public int defaultFogOfWar = 15;
	public int tempMinFixedPathLength = 4;
	public int tempMaxFixedPathLength = 6;
	public int defaultMinFixedPathLength = 4;
	public int defaultMaxFixedPathLength = 6;
	public bool injectIsChallengeEnabled;
	public bool injectIsBypassingModVerification;

	/// <summary>
	/// Set from outside this class; when non-null, OnGameReady shows ModsChangedWindow instead of
	/// starting the game and clears it.
	/// </summary>
	public List<ModInstance> queuedChangedModInstances;

	public const string DLC_1_MOD_ID = "**Core_DLC_1";
	public const string MP_TEAMS_MOD_ID = "**Core_MP_Teams";
	public const string MP_CORE_MOD_ID = "**Core_MP_Core";

	/// <summary>
	/// Per-entity-type counters, filled with a zero entry for every EntityInfo.Type by InitDebug
	/// before any scene loads.
	/// </summary>
	public static Dictionary<EntityInfo.Type, int> debugEntityCounts = new Dictionary<EntityInfo.Type, int>(new EntityInfoTypeComparer());
	public static Dictionary<EntityInfo.Type, int> debugEntityFinalisedCounts = new Dictionary<EntityInfo.Type, int>(new EntityInfoTypeComparer());

	/// <summary>
	/// PlayerPrefs keys; changing the number suffix makes every stored value read as unset again.
	/// </summary>
	const string HAS_SEEN_EARLY_ACCESS = "hasSeenEarlyAccess3"; //so that can reset for all for game release by changing the number
	const string PP_LAST_VERSION = "ppLastVersion3"; //so that can reset for all for game release by changing the number
	const string PP_LAST_BUNDLE_VERSION = "ppLastBundleVersion3"; //so that can reset for all for game release by changing the number

	/// <summary>
	/// PlayerPrefs keys marking that a promotion window has been shown, so TryOpenMainMenuWindow2
	/// opens each one only once.
	/// </summary>
	const string PP_SEEN_DLC1_PROMO = "ppCoreSeenDLC1Promo_v1";
	const string PP_SEEN_OST_PROMO = "ppCoreSeenOSTPromo_v4";

	[System.Serializable]
	private class LatestVersionResponse
	{
		public int zzz_latest_bundle;
		public string zzz_latest_version;
	}

    /// <summary>
    /// Shape of the version-check JSON parsed by JsonUtility in OnReturnLatestVersion; field names
    /// must match the JSON keys exactly or the values stay at their defaults.
    /// </summary>
    private class LatestVersionResponse2
    {
        public int latest_steam_dev_bundle;
        public string latest_steam_dev_version;
        public int latest_steam_dev_multiplayer_bundle;
        public string latest_steam_dev_multiplayer_version;
        public int latest_steam_prod_bundle;
        public string latest_steam_prod_version;
        public int latest_gog_dev_bundle;
        public string latest_gog_dev_version;
        public int latest_gog_prod_bundle;
        public string latest_gog_prod_version;
		/// <summary>
		/// Published item ids as strings; each is parsed to ulong, and a value that doesn't parse
		/// throws into the catch in OnReturnLatestVersion.
		/// </summary>
		public string[] featured_maps;
		public ServerLatestFrontier latest_frontier;
    }
    
	[System.Serializable]
	private class ServerLatestFrontier
	{
		public string id;
		public int bundle;
		public string version;
	}

	[System.Serializable]
	private class ServerFrontiers
	{
		public int minBundle;
		public ServerFrontier[] frontiers;
	}

	[System.Serializable]
	public class ServerFrontier
	{
		public enum Status
		{
			ACTIVE,
			ENDED,
			FUTURE
		}

		public string id;
		public Status status;

		public MapGenerationSettings settings;
		public ServerFrontierVictoryCondition[] victoryConditions;
		public ServerFrontierVictoryMeasurement[] victoryMeasurements;
		public MarketOverrideInfo marketSettings;
		public TechOverrideInfo techSettings;
		public PlayerOverrideInfo playerSettings;
		public int minBundle;
		public int minVersion;
		public int maxBundle;
		public int maxVersion;
		public BuildingOverrideInfo buildingSettings;
		public bool isTerritoryDisabled;
		public float monumentBoostMultiplier;
		public int tickLimit;
		public string[] modIds;
	}

	[Serializable]
	public class ServerFrontierVictoryCondition
	{
		public enum Type
		{
			Construction,
			Money,
			Storage,
			FulfilMarketContract,
			VictoryPoints,
			BuildLargeSnowbots,
		}

		public Type type;
		public int typeId;
		public int amount;
		public List<ItemStack> itemStacks;
	}

	[Serializable]
	public class ServerFrontierVictoryMeasurement
	{
		public enum Type
		{
			MONEY,
			VictoryPoints
		}

		public Type type;
		public int typeId;
		public int amount;
	}

	private GameRender gameRender;
	private InputManager inputManager;
	private AudioManager audioManager;
	private CameraManager cameraManager;
	private GameUI gameUI;

	/// <summary>
	/// Shader property id resolved once so Update can set the global tick each frame without a
	/// string lookup.
	/// </summary>
	static readonly int gameTickShaderPropertyId = Shader.PropertyToID("_GameTick");

	/// <summary>
	/// frontiers is filled at startup from frontiers_latest.json; archivedFrontiers only when
	/// LoadArchivedFrontiers is called.
	/// </summary>
	List<ServerFrontier> frontiers = new List<ServerFrontier>();
	List<ServerFrontier> archivedFrontiers = new List<ServerFrontier>();

	public event Action onArchiveFrontiersLoaded;
	
	/// <summary>
	/// Set from the version check; stays null until a response parses, so the getters below use ?.
	/// and return null until then.
	/// </summary>
	ServerLatestFrontier latestFrontier;

	public ScenarioCreationSettings scenarioCreationSettings = new ScenarioCreationSettings();
	public System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("en-GB");
	public System.Globalization.CultureInfo debugCultureInfo = new System.Globalization.CultureInfo("fr-FR");

	/// <summary>
	/// Runs on load before any scene object exists, so both debug dictionaries hold a key for every
	/// entity type before anything increments them.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	static void InitDebug()
	{
		foreach (EntityInfo.Type entityType in EnumUtil.GetValues<EntityInfo.Type>())
		{
			debugEntityCounts[entityType] = 0;
			debugEntityFinalisedCounts[entityType] = 0;
		}
	}

	void Awake()
	{
		Debug.Log(string.Format("#Core# Manager[{0}].Awake", GetHashCode()));
		// Later instances overwrite this, so the last Awake wins.
		instance = this;
		
		// #TEMP - forcing even less speeds for now to cut unit counts
		gameSpeeds.RemoveAll((int _speed) => { return _speed > 4; });
		
		Debug.Log("CoreManage.Awake() - Platform:" + Application.platform.ToString());
		Debug.Log("CoreManage.Awake() - Bundle:" + ProjectRomeSettings.Instance.bundleVersion.ToString());
		Debug.Log("CoreManage.Awake() - buildType:" + ProjectRomeSettings.Instance.buildType.ToString());
		Debug.Log("CoreManage.Awake() - platformType:" + ProjectRomeSettings.Instance.platformType.ToString());
		Debug.Log("CoreManage.Awake() - QualitySettings.GetQualityLevel():" + QualitySettings.GetQualityLevel().ToString());
		Debug.Log("CoreManage.Awake() - PRE Screen.fullScreenMode:" + Screen.fullScreenMode.ToString());
		Debug.Log("CoreManage.Awake() - LocalizationManager.CurrentLanguage:" + LocalizationManager.CurrentLanguage);
		Debug.Log("CoreManage.Awake() - LocalizationManager.CurrentLanguageCode:" + LocalizationManager.CurrentLanguageCode);
		Debug.Log("CoreManage.Awake() - LocalizationManager.GetCurrentDeviceLanguage():" + LocalizationManager.GetCurrentDeviceLanguage());
		Debug.Log("--" + DateTime.UtcNow.ToString("f", CultureInfo.InvariantCulture));
		
		// The client time sync in Instance_onClientReceiveGameTimeSync later changes this to
		// adjust game pace.
		Application.targetFrameRate = 60;
	}

	/// <summary>
	/// Started without being awaited by InitCo, so startup continues while the request runs; it
	/// ends at once when offline, or once the response callback sets hasReturnedCheckVersion.
	/// </summary>
	IEnumerator CheckVersionCo()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable) yield break;

		HTTPRequest request = new HTTPRequest(new Uri(ProjectRomeSettings.Instance.GetLatestURL()), OnReturnLatestVersion);
		// A 5-second timeout so a slow server can't keep this coroutine waiting indefinitely.
		request.Timeout = System.TimeSpan.FromSeconds(5);
		request.Send();
		
		while (!hasReturnedCheckVersion) yield return null;
	}

	/// <summary>
	/// Picks the latest bundle number and version string for this build's platform and build type,
	/// flags an update when the local bundle is older, records featured map ids and stores the
	/// latest frontier.
	/// </summary>
	void OnReturnLatestVersion(HTTPRequest request, HTTPResponse response)
	{
		// Set before any checks so the waiting coroutine ends even on a null or failed response.
		hasReturnedCheckVersion = true;

		if (response == null)
		{
			Debug.LogErrorFormat("Server error - request: {0}", request.Uri);
		}
		else
		{
			Debug.LogFormat("OnReturnLatestVersion - response.IsSuccess: {0}, response.StatusCode: {1}", response.IsSuccess, response.StatusCode);

			if (response.IsSuccess)
			{
				if (!string.IsNullOrEmpty(response.DataAsText))
				{
					try
					{
						LatestVersionResponse2 latestVersionResponse = JsonUtility.FromJson<LatestVersionResponse2>(response.DataAsText);

                        // A platform or build type not matched below leaves these at 0 and an
                        // empty string.
                        int latest_bundle = 0;
                        string latest_version = "";

                        switch (ProjectRomeSettings.Instance.platformType) {
                            case ProjectRomeSettings.PlatformType.Steam:
		                        switch (ProjectRomeSettings.Instance.buildType) {
                                    case ProjectRomeSettings.BuildType.Dev:
                                        latest_bundle = latestVersionResponse.latest_steam_dev_bundle;
                                        latest_version = latestVersionResponse.latest_steam_dev_version;
                                        break;
                                    case ProjectRomeSettings.BuildType.Production:
                                        latest_bundle = latestVersionResponse.latest_steam_prod_bundle;
                                        latest_version = latestVersionResponse.latest_steam_prod_version;
                                        break;
                                }
                                break;
                            case ProjectRomeSettings.PlatformType.GOG:
		                        switch (ProjectRomeSettings.Instance.buildType) {
                                    case ProjectRomeSettings.BuildType.Dev:
                                        latest_bundle = latestVersionResponse.latest_gog_dev_bundle;
                                        latest_version = latestVersionResponse.latest_gog_dev_version;
                                        break;
                                    case ProjectRomeSettings.BuildType.Production:
                                        latest_bundle = latestVersionResponse.latest_gog_prod_bundle;
                                        latest_version = latestVersionResponse.latest_gog_prod_version;
                                        break;
                                }
                                break;
                        }
						
                        Debug.LogFormat("LATEST versionBundle: {0}", latest_bundle);
						
						// Example: a local bundle of 250 and a latest bundle of 253 stores the
						// latest version string as an available update; equal or newer local
						// bundles change nothing.
						if (ProjectRomeSettings.Instance.bundleVersion < latest_bundle)
						{
							ProjectRomeSettings.Instance.SetUpdateAvailable(latest_version);
						}

						// Any exception from here on is caught below, and anything already
						// applied, such as the update flag, stays in effect.
						ulong[] featuredMapIds = new ulong[latestVersionResponse.featured_maps.Length];
						for (int i = 0; i < latestVersionResponse.featured_maps.Length; i++) featuredMapIds[i] = ulong.Parse(latestVersionResponse.featured_maps[i]);
						ProjectRomeSettings.Instance.SetFeaturedMapIds(featuredMapIds);

						// check if featured maps on steam
						if (ProjectRomeSettings.Instance.platformType == ProjectRomeSettings.PlatformType.Steam)
						{
							foreach (ulong publishedFileId in featuredMapIds)
							{
								// On Steam each featured id is looked up in the workshop.
								WorkshopManager.Instance.QueryItem(publishedFileId);
							}
						}

						#region Frontiers
						latestFrontier = latestVersionResponse.latest_frontier;
						Debug.LogFormat("LATEST latestFrontier.id: {0}", latestFrontier.id);
						Debug.LogFormat("LATEST latestFrontier.bundle: {0}", latestFrontier.bundle);
						Debug.LogFormat("LATEST latestFrontier.version: {0}", latestFrontier.version);
						#endregion
					}
					catch (Exception)
					{
						Debug.LogError("---couldn't parse response.DataAsText:" + response.DataAsText);
					}
				}
			}
			else
			{
				Debug.Log("---ERROR :" + response.Message);
			}
		}
	}

	/// <summary>
	/// A missing file returns without touching the list, so frontiers stays empty.
	/// </summary>
	void LoadFrontiers()
	{
		string path = Path.Combine(Application.streamingAssetsPath, "Frontiers", "frontiers_latest.json");

		if (!File.Exists(path))
		{
			return;
		}

		string data = File.ReadAllText(path);
		LoadFrontierContent(data, ref frontiers);
	}

	/// <summary>
	/// Public so it is loaded on demand rather than at startup; a missing file leaves
	/// archivedFrontiers unchanged.
	/// </summary>
	public void LoadArchivedFrontiers()
	{
		string path = Path.Combine(Application.streamingAssetsPath, "Frontiers", "frontiers_archive.json");

		if (!File.Exists(path))
		{
			return;
		}

		string data = File.ReadAllText(path);
		LoadFrontierContent(data, ref archivedFrontiers);
	}

	/// <summary>
	/// Replaces the target list's contents with frontiers parsed from JSON, converting each one's
	/// flat victory conditions, measurements and overrides into its MapGenerationSettings.
	/// </summary>
	void LoadFrontierContent(string data, ref List<ServerFrontier> targetFrontierList)
	{
		// Cleared first, so reloading replaces entries rather than duplicating them.
		targetFrontierList.Clear();
		ServerFrontiers serverFrontiers = JsonUtility.FromJson<ServerFrontiers>(data);
		foreach (ServerFrontier serverFrontier in serverFrontiers.frontiers)
		{
			if (serverFrontier.victoryConditions != null)
			{
				foreach (ServerFrontierVictoryCondition serverFrontierVictoryCondition in serverFrontier.victoryConditions)
				{
					if (serverFrontierVictoryCondition.type == ServerFrontierVictoryCondition.Type.Construction)
					{
						// Entries are appended, so anything the JSON already placed in
						// settings.victoryConditions is kept ahead of these.
						serverFrontier.settings.victoryConditions.Add(new ScenarioVictoryConstructBuildingsInfo {
							typeId = ScenarioVictoryID.Construct_Building,
							buildingTypeId = (BuildingID)serverFrontierVictoryCondition.typeId,
							amount = serverFrontierVictoryCondition.amount
						});
					}
					else if (serverFrontierVictoryCondition.type == ServerFrontierVictoryCondition.Type.Money)
					{
						serverFrontier.settings.victoryConditions.Add(new ScenarioVictoryCashMoneyBalanceInfo {
							typeId = ScenarioVictoryID.Cash_Money_Balance,
							targetAmount = serverFrontierVictoryCondition.amount
						});
					}
					else if (serverFrontierVictoryCondition.type == ServerFrontierVictoryCondition.Type.Storage)
					{
						serverFrontier.settings.victoryConditions.Add(new ScenarioVictoryResourceStorageInfo {
							typeId = ScenarioVictoryID.Resource_Storage,
							itemTypeId = (ItemID)serverFrontierVictoryCondition.typeId,
							amount = serverFrontierVictoryCondition.amount
						});
					}
					else if (serverFrontierVictoryCondition.type == ServerFrontierVictoryCondition.Type.FulfilMarketContract)
					{
						serverFrontier.settings.victoryConditions.Add(new ScenarioVictoryFulfilSupplyTaskInfo {
							typeId = ScenarioVictoryID.Fulfil_Supply_Task,
							itemStacks = new List<ItemStack>(serverFrontierVictoryCondition.itemStacks)
						});
					}
					else if (serverFrontierVictoryCondition.type == ServerFrontierVictoryCondition.Type.VictoryPoints)
					{
						serverFrontier.settings.victoryConditions.Add(new ScenarioVictoryVictoryPointsInfo {
							typeId = ScenarioVictoryID.Victory_Points,
							targetAmount = serverFrontierVictoryCondition.amount
						});
					}
					else if (serverFrontierVictoryCondition.type == ServerFrontierVictoryCondition.Type.BuildLargeSnowbots)
					{
						serverFrontier.settings.victoryConditions.Add(new ScenarioVictoryBuildLargeSnowbotsInfo {
							typeId = ScenarioVictoryID.Build_Large_Snowbots,
							amount = serverFrontierVictoryCondition.amount
						});
					}
				}
			}

			if (serverFrontier.victoryMeasurements != null)
			{
				foreach (ServerFrontierVictoryMeasurement serverFrontierVictoryMeasurement in serverFrontier.victoryMeasurements)
				{
					if (serverFrontierVictoryMeasurement.type == ServerFrontierVictoryMeasurement.Type.MONEY)
					{
						serverFrontier.settings.victoryMeasurements.Add(new ScenarioVictoryMeasurementCashMoneyInfo {
							typeId = ScenarioVictoryMeasurementId.CashMoney
						});
					}
					else if (serverFrontierVictoryMeasurement.type == ServerFrontierVictoryMeasurement.Type.VictoryPoints)
					{
						serverFrontier.settings.victoryMeasurements.Add(new ScenarioVictoryMeasurementVictoryPointsInfo {
							typeId = ScenarioVictoryMeasurementId.VictoryPoints
						});
					}
				}
			}

			if (serverFrontier.marketSettings != null)
			{
				// isNull lets the JSON say explicitly that there is no market override; an absent
				// marketSettings leaves settings unchanged.
				if (serverFrontier.marketSettings.isNull)
				{
					serverFrontier.settings.marketOverrideInfo = null;
				}
				else
				{
					serverFrontier.settings.marketOverrideInfo = serverFrontier.marketSettings;
				}
			}

			// Tech and building overrides are copied only when present, while the player override
			// is always assigned, even when null.
			if (serverFrontier.techSettings != null) serverFrontier.settings.techOverrideInfo = serverFrontier.techSettings;
			serverFrontier.settings.playerOverrideInfo = serverFrontier.playerSettings;
			if (serverFrontier.buildingSettings != null) serverFrontier.settings.buildingOverrideInfo = serverFrontier.buildingSettings;
			
			serverFrontier.settings.isTerritoryDisabled = serverFrontier.isTerritoryDisabled;
            serverFrontier.settings.monumentBoostMultiplier = serverFrontier.monumentBoostMultiplier;
            serverFrontier.settings.tickLimit = serverFrontier.tickLimit;
            
            // Appended, not replaced, so any mod ids already in settings are kept.
            if (serverFrontier.modIds != null) serverFrontier.settings.modIds.AddRange(serverFrontier.modIds);
			
			targetFrontierList.Add(serverFrontier);
		}
	}

	void Start()
	{
		StartCoroutine(InitCo());
	}

	[System.NonSerialized] public int currentDeserialiseBundleVersion;
	
	/// <summary>
	/// Default generation parameters, one entry per water, fish, coastal rock and runestone amount
	/// setting plus per-resource multipliers; InitCo and StopGame restore activeMapGenerationSpec
	/// to this object.
	/// </summary>
	public MapGenerationSpec defaultMapGenerationSpec = new MapGenerationSpec
	{
		biomeIds = new List<BiomeId> { BiomeId.Default, BiomeId.Snow, BiomeId.Desert },
		waterAmountTypeHeightDict = new Dictionary<MapGenerationSettings.WaterAmountType, MapGenerationSpec.WaterAmountHeightTypeSpec>
		{
			{ MapGenerationSettings.WaterAmountType.Little, new MapGenerationSpec.WaterAmountHeightTypeSpec { baseHeight = 110, heightRange = 50f } },
			{ MapGenerationSettings.WaterAmountType.Some, new MapGenerationSpec.WaterAmountHeightTypeSpec { baseHeight = 82, heightRange = 50f } },
			{ MapGenerationSettings.WaterAmountType.Lots, new MapGenerationSpec.WaterAmountHeightTypeSpec { baseHeight = 60, heightRange = 60f } }
		},
		fishAmountTypeDict = new Dictionary<MapGenerationSettings.FishAmountType, MapGenerationSpec.FishAmountTypeSpec>
		{
			{ MapGenerationSettings.FishAmountType.None, new MapGenerationSpec.FishAmountTypeSpec {
				shoreLimit = 0, shoreTileMultiplier = 0.025f,
				fishAllocationMinAmount = 0, fishAllocationMaxAmount = 0,
				shoalStartOffsetMinAmount = 0, shoalStartOffsetMaxAmount = 0
			} },
			{ MapGenerationSettings.FishAmountType.Few, new MapGenerationSpec.FishAmountTypeSpec {
				shoreLimit = 10, shoreTileMultiplier = 0.025f,
				fishAllocationMinAmount = 15, fishAllocationMaxAmount = 25,
				shoalStartOffsetMinAmount = 0, shoalStartOffsetMaxAmount = 0, shoalStartOffsetMultiplier = 1f,
				shoalSizeMinAmount = 4, shoalSizeMaxAmount = 8,
				deepSeaWaterContentMinMaxDict = new Dictionary<WaterContentID, MapGenerationIntMinMax>(WaterContentIDComparer.instance)
				{
					{ WaterContentID.DEEP_SEA_ROCK_FISH, new MapGenerationIntMinMax { min = 2, max = 3 } },
					{ WaterContentID.DEEP_SEA_LOBSTER, new MapGenerationIntMinMax { min = 2, max = 3 } }
				}
			} },
			{ MapGenerationSettings.FishAmountType.Medium, new MapGenerationSpec.FishAmountTypeSpec {
				shoreLimit = 50, shoreTileMultiplier = 0.025f,
				fishAllocationMinAmount = 40, fishAllocationMaxAmount = 50,
				shoalStartOffsetMinAmount = 100, shoalStartOffsetMaxAmount = 150, shoalStartOffsetMultiplier = 0.5f,
				shoalSizeMinAmount = 8, shoalSizeMaxAmount = 18,
				deepSeaWaterContentMinMaxDict = new Dictionary<WaterContentID, MapGenerationIntMinMax>(WaterContentIDComparer.instance)
				{
					{ WaterContentID.DEEP_SEA_ROCK_FISH, new MapGenerationIntMinMax { min = 3, max = 5 } },
					{ WaterContentID.DEEP_SEA_LOBSTER, new MapGenerationIntMinMax { min = 3, max = 5 } }
				}
			} },
			{ MapGenerationSettings.FishAmountType.Plenty, new MapGenerationSpec.FishAmountTypeSpec {
				shoreLimit = 50, shoreTileMultiplier = 0.025f,
				fishAllocationMinAmount = 70, fishAllocationMaxAmount = 100,
				shoalStartOffsetMinAmount = 50, shoalStartOffsetMaxAmount = 70, shoalStartOffsetMultiplier = 0.25f,
				shoalSizeMinAmount = 20, shoalSizeMaxAmount = 40,
				deepSeaWaterContentMinMaxDict = new Dictionary<WaterContentID, MapGenerationIntMinMax>(WaterContentIDComparer.instance)
				{
					{ WaterContentID.DEEP_SEA_ROCK_FISH, new MapGenerationIntMinMax { min = 6, max = 8 } },
					{ WaterContentID.DEEP_SEA_LOBSTER, new MapGenerationIntMinMax { min = 6, max = 8 } }
				}
			} }
		},
		coastalRocksAmountTypeDict = new Dictionary<MapGenerationSettings.CoastalRocksAmountType, MapGenerationSpec.CoastalRocksAmountTypeSpec>
		{
			{ MapGenerationSettings.CoastalRocksAmountType.Normal, new MapGenerationSpec.CoastalRocksAmountTypeSpec {
				rocksStartMinAmount = 20, rocksStartMaxAmount = 30,
				rocksOnMinAmount = 20, rocksOnMaxAmount = 50,
				rocksOffMinAmount = 15, rocksOffMaxAmount = 40
			} },
			{ MapGenerationSettings.CoastalRocksAmountType.Little, new MapGenerationSpec.CoastalRocksAmountTypeSpec {
				rocksStartMinAmount = 5, rocksStartMaxAmount = 15,
				rocksOnMinAmount = 10, rocksOnMaxAmount = 25,
				rocksOffMinAmount = 40, rocksOffMaxAmount = 80
			} }
		},
		runestoneAmountTypeDict = new Dictionary<MapGenerationSettings.RunestoneAmountType, MapGenerationSpec.RunestoneAmountTypeSpec>
		{
			{ MapGenerationSettings.RunestoneAmountType.Some, new MapGenerationSpec.RunestoneAmountTypeSpec {
				playableTilesForSmallRunestoneMinAmount = 500, playableTilesForSmallRunestoneMaxAmount = 700,
				playableTilesForLargeRunestoneMinAmount = 1000, playableTilesForLargeRunestoneMaxAmount = 1200
			} },
			{ MapGenerationSettings.RunestoneAmountType.Lots, new MapGenerationSpec.RunestoneAmountTypeSpec {
				playableTilesForSmallRunestoneMinAmount = 300, playableTilesForSmallRunestoneMaxAmount = 400,
				playableTilesForLargeRunestoneMinAmount = 600, playableTilesForLargeRunestoneMaxAmount = 700
			} }
		},
		naturalResourceSpecDict = new Dictionary<NaturalResourceID, MapGenerationSpec.NaturalResourceSpec>(NaturalResourceIDComparer.instance)
		{
			{ NaturalResourceID.STONE, new MapGenerationSpec.NaturalResourceSpec { surfaceMultiplier = 1.5f, shaftMultiplier = 1f } }
		}
	};
	/// <summary>
	/// Spec used while a game is being generated; points to defaultMapGenerationSpec after startup
	/// and after each StopGame.
	/// </summary>
	public MapGenerationSpec activeMapGenerationSpec;

	void OnDestroy()
	{
		Debug.Log(string.Format("#Core# Manager[{0}].OnDestroy", GetHashCode()));
		// Cleared first so other code can no longer reach this manager while it tears down.
		instance = null;

		if (game != null)
		{
			// The render reference is dropped before the game is uninitialised; DestroyGame does
			// the same.
			gameRender = null;
			game.UnInit();
			game = null;
		}
		
		// Static pathfinder, event listener, reusable data and user state outlive this object, so
		// they are reset here for whatever loads next.
		RoutePathfinder.Clear();
		FloorTileLayerPathfinder.Clear();
		TrackPathfinder.Clear();
		GameEventAggregator.ClearAllListeners();
		ReusableData.Reset();
		ProjectRomeUser.Clear();
	}

	~CoreManager()
	{
		Debug.Log(string.Format("#Core# finalise CoreManager[{0}]", GetHashCode()));
	}

	bool hasReturnedCheckVersion;

	/// <summary>
	/// Startup sequence run from Start: the local player must finish loading before the version
	/// check, frontier loading, caches, localisation, saves, mods and number formatting are set up,
	/// then CompleteInit runs only if there is no LoadingManager.
	/// </summary>
	IEnumerator InitCo()
	{
		float mark0 = Time.realtimeSinceStartup;
		
		// Only reads Instance so the asset manager exists at this point; the value is not used
		// afterwards.
		GlobalAssetManager weDontReallyNeedTheReturnRightNowButThereIsALongPauseFirstTimeFormattingPreReqStringsThatIsAnnoyingAtStartUpInARandomlyPredeterminedFrame = GlobalAssetManager.Instance;
		// Supplies a one-line user description built from login name, platform, language code and
		// version, with "Unregistered user" when not logged in.
		SlackPoster.Instance.SetGetUserInfo(() =>
		{
			return ReusableData.FormatString(
				"{0} ({1},{2}) {3}",
				ProjectRomeUser.me.IsLoggedIn() ? ProjectRomeUser.me.name : "Unregistered user",
				Application.platform,
				LocalizationManager.CurrentLanguageCode,
				ProjectRomeSettings.Instance.version);
		});
		
		float mark = Time.realtimeSinceStartup;
		ScenarioManager.Instance.InitiateScenarios();
		Debug.LogFormat("#Core# InitiateScenarios TOOK: {0}", Time.realtimeSinceStartup - mark);
		
		// Awaited, unlike the version check below, because later steps read ProjectRomeUser.me.
		yield return StartCoroutine(ProjectRomeUser.LoadLocalPlayerCo());

		StartCoroutine(CheckVersionCo());
		
		LoadFrontiers();

		AssetPoolManager.Instance.CreateCache();
		GlobalAssetManager.Instance.CreateCache();

		Lexicon.InitLocalization();

		SaveGameManager.Instance.RefreshSaveGames();
		HighScoreManager.Instance.Init();

		if (ProjectRomeSettings.Instance.platformType == ProjectRomeSettings.PlatformType.Steam)
		{
			WorkshopManager.Instance.QueryUserPublishedItems();
		}
		
		ModManager.Instance.Init();

		NumberExtensions.Init();

		// Set after the caches and mods are ready, before any game can be created.
		activeMapGenerationSpec = defaultMapGenerationSpec;

		// One frame passes before the first window is chosen.
		yield return null;

		// When a LoadingManager instance exists, this coroutine does not call CompleteInit.
		if (LoadingManager.instance == null) CompleteInit();

		hasLoaded = true;

		Debug.Log("#Core# Total took: " + (Time.realtimeSinceStartup - mark0));
	}

	/// <summary>
	/// Moves to MAIN_MENU and chooses the first window: an error alert that quits the app, the
	/// early-access notice once on non-production builds, an update alert, or the chain started by
	/// LoadInitialWindow.
	/// </summary>
	public void CompleteInit()
	{
		UpdateMode(Mode.MAIN_MENU);

		Debug.Log("----ProjectRomeUser.me.error:" + ProjectRomeUser.me.error);
		if (ProjectRomeUser.me.error != ProjectRomeUser.ErrorType._None)
		{
			WindowManager.instance.OpenWindow<AlertWindow>(new AlertWindowParams
			{
				title = "Error",
				message = "Couldn't initialise game:\n\n" + ProjectRomeUser.me.error.ToString(),
				okAction = () =>
				{
					Application.Quit();
				}
			});
		}
		else
		{
			// These references are taken only on the success path; DestroyGame, OnGameReady and
			// Update dereference them.
			inputManager = InputManager.instance;
			audioManager = AudioManager.instance;
			
			// The key is set before opening, so the notice appears only on the first launch where
			// it is unset.
			if (PlayerPrefs.GetInt(HAS_SEEN_EARLY_ACCESS, 0) == 0 && ProjectRomeSettings.Instance.buildType != ProjectRomeSettings.BuildType.Production)
			{
				PlayerPrefs.SetInt(HAS_SEEN_EARLY_ACCESS, 1);

				WindowManager.instance.OpenWindow<EarlyAccessWindow>();
			}
			else if (ProjectRomeSettings.Instance.isUpdateAvailable && !ProjectRomeSettings.Instance.isUpdateWindowDisabled)
			{
				string message;
				if (ProjectRomeSettings.Instance.platformType == ProjectRomeSettings.PlatformType.Steam)
				{
					message = ReusableData.FormatString(LocalizationManager.GetTranslation("UpdateAvailable_Steam"), ProjectRomeSettings.Instance.updateVersion);
				}
				else
				{
					message = ReusableData.FormatString(LocalizationManager.GetTranslation("UpdateAvailable_NonSteam"), ProjectRomeSettings.Instance.updateVersion);
				}

				WindowManager.instance.OpenWindow<AlertWindow>(new AlertWindowParams
				{
					message = message,
					closeFunc = () =>
					{
						LoadInitialWindow();
					}
				});
			}
			else
			{
				// Called directly here, LoadInitialWindow reads the stored bundle before the
				// writes below store the current one.
				LoadInitialWindow();
			}
		}

		// Written on every path, including the error one, so the next launch compares against this
		// build.
		PlayerPrefs.SetInt(PP_LAST_BUNDLE_VERSION, ProjectRomeSettings.Instance.bundleVersion);
		PlayerPrefs.SetString(PP_LAST_VERSION, ProjectRomeSettings.Instance.version);
	}

	void LoadInitialWindow()
	{
		// A missing key reads as 222. Example: stored 230 and current 235 opens NewVersionWindow;
		// a missing key or stored 222 goes straight on to the main menu flow.
		int lastBundleVersion = PlayerPrefs.GetInt(PP_LAST_BUNDLE_VERSION, 222);

		if (ProjectRomeSettings.Instance.bundleVersion != lastBundleVersion && lastBundleVersion > 222) //222 = last version when tracking the lastBundleVersion was introduced
		{
			string lastVersion = PlayerPrefs.GetString(PP_LAST_VERSION, "-");

			WindowManager.instance.OpenWindow<NewVersionWindow>(new NewVersionWindowParams
			{
				newVersion = ProjectRomeSettings.Instance.version,
				previousVersion = lastVersion
			});
		}
		else
		{
			TryOpenMainMenuWindow();
		}
	}

	/// <summary>
	/// Dev builds first show an intro alert whose close callback continues the same flow; other
	/// builds continue at once.
	/// </summary>
	public void TryOpenMainMenuWindow()
	{
		if (ProjectRomeSettings.Instance.buildType == ProjectRomeSettings.BuildType.Dev)
		{
			WindowManager.instance.OpenWindow<AlertWindow>(new AlertWindowParams
			{
				message = LocalizationManager.GetTranslation("DevBuildIntro"),
				closeFunc = () =>
				{
					TryOpenMainMenuWindow2();
				}
			});
		}
		else
		{
			TryOpenMainMenuWindow2();
		}
	}

	/// <summary>
	/// Opens the first applicable window in priority order: a username prompt, the DLC promotion,
	/// the soundtrack promotion, else the main menu.
	/// </summary>
	void TryOpenMainMenuWindow2()
	{
		// A missing valid name matters only when the best-times dictionary holds at least one
		// entry.
		if (!ProjectRomeUser.me.HasValidName() && ProjectRomeUser.me.GetBestTimesDict().Count > 0) //has completed scenarios but no score name!
		{
			WindowManager.instance.OpenWindow<SetUsernameWindow>(new SetUsernameWindowParams
			{
				sourceType = SetUsernameWindow.SourceType.MainMenuPrompt
			});
		}
		else if (ProjectRomeSettings.Instance.IsDLC1Active() && !ProjectRomeUser.me.HasDLC1() && !PlayerPrefs.HasKey(PP_SEEN_DLC1_PROMO) && ProjectRomeUser.me.HasCompletedScenario(ScenarioID.SCENARIO_A))
		{
			// Marked and saved before opening, so closing the app with the window still open still
			// counts as seen.
			PlayerPrefs.SetInt(PP_SEEN_DLC1_PROMO, 1);
			PlayerPrefs.Save();
			WindowManager.instance.OpenWindow<DLC1Window>(new WindowParams
			{
				closeFunc = () =>
				{
					WindowManager.instance.OpenWindow<MainMenuWindow>();
				}
			});
		} 
		else if (ProjectRomeSettings.Instance.IsOSTActive() && !ProjectRomeUser.me.HasOST() && !PlayerPrefs.HasKey(PP_SEEN_OST_PROMO) && ProjectRomeUser.me.HasCompletedScenario(ScenarioID.SCENARIO_A))
		{
			PlayerPrefs.SetInt(PP_SEEN_OST_PROMO, 1);
			PlayerPrefs.Save();
			WindowManager.instance.OpenWindow<OSTWindow>(new WindowParams
			{
				closeFunc = () =>
				{
					WindowManager.instance.OpenWindow<MainMenuWindow>();
				}
			});
		}
		else
		{
			WindowManager.instance.OpenWindow<MainMenuWindow>();
		}
	}

	void OnEnable()
	{
	}

	void OnDisable()
	{
	}

	void Application_logMessageReceivedThreaded(string condition, string stackTrace, LogType type)
	{
	}
	
	/// <summary>
	/// Matches game pace to the server by speed index and target frame rate. Example: a diff of 40
	/// gives 60 - 20 = 40 fps at speed 1, -50 gives 85 fps, 100 gives -(-)… 60 - 50 = 10, raised to
	/// the floor of 15.
	/// </summary>
	void Instance_onClientReceiveGameTimeSync(int serverGameTime)
	{
		if (game == null) return;
		currentSyncDiff = game.gameTick - serverGameTime;
		// Reset first so the normal rate holds unless the branch below adjusts it.
		Application.targetFrameRate = ticksPerSecond;
		if (currentSyncDiff < -10 || currentSyncDiff > 10)
		{
			// Far behind the server, it jumps to a faster speed index: below -360 ticks index 4,
			// below -180 index 3, below -90 index 2. isForce lets these through in networked mode.
			if (currentSyncDiff < -360) SetGameSpeed(4, true);
			else if (currentSyncDiff < -180) SetGameSpeed(3, true);
			else if (currentSyncDiff < -90) SetGameSpeed(2, true);
			else {
				// Integer division halves the diff, so -61 adds 30 frames and gives 90.
				int frameRateAdjustment = ticksPerSecond - (currentSyncDiff / 2);
				if (frameRateAdjustment < 15) frameRateAdjustment = 15;
				Application.targetFrameRate = frameRateAdjustment;
				SetGameSpeed(1, true);
			}
		}
		else 
		{
			SetGameSpeed(1, true);
		}
	}

	void UpdateMode(Mode mode)
	{
		this.mode = mode;
		UIManager.instance.OnUpdateMode(mode);
	}

	#region Creating
	/// <summary>
	/// Any existing game is torn down before the new one is made, so only one Game exists through
	/// this manager at a time.
	/// </summary>
	public void CreateGame(Game.Mode mode, GameSettings settings = null, bool shouldClearCoroutines = true)
	{
		Debug.LogFormat("CoreManager.CreateGame()");
		
		DestroyGame(shouldClearCoroutines);

		game = new Game();
		game.OnCreation(mode, settings);
	}

	/// <summary>
	/// Resets speed to paused and re-enables speed changes, then uninitialises every subsystem tied
	/// to the current game before releasing it; does nothing more when no game exists.
	/// </summary>
	void DestroyGame(bool shouldClearCoroutines = true)
	{
		Debug.LogFormat("CoreManager.DestroyGame() - game: {0}", game);
		
		ForceStopGameSpeed();
		isGameSpeedEnabled = true;

		// Stops every coroutine on this component; the multiplayer resync path passes false so its
		// running coroutines survive.
		if (shouldClearCoroutines)  StopAllCoroutines();

		if (game != null)
		{
			if (gameUI != null)  gameUI.UnInitGame();
			if (MapEditorUI.instance != null) MapEditorUI.instance.UnInitGame();
			
			// Called without a null check, so a game can only be destroyed after CompleteInit has
			// set inputManager.
			inputManager.UnInitGame();
			if (cameraManager != null) cameraManager.UnInitGame();
			if (audioManager != null) audioManager.UnInitGame();
			
			if (gameRender != null) gameRender.UnInitGame();
			
			LogReporter.Instance.UnInitGame();
			GlobalAssetManager.Instance.UnInitGame();
			UISettingsManager.Instance.UnInitGame();
			ModManager.Instance.UnInitGame();

			DevTools.UnInitGame();
			MultiplayerManager.Instance.UnInitGame();
			
			gameRender = null;

			game.UnInit();
			game = null;
			
			// Command numbering and reusable data restart with the next game.
			UserCommand.ResetPreparedCount();
			
			ReusableData.Reset();
		}
	}

	/// <summary>
	/// Starts a scenario: creates a game, removes the last-load temp copy so it can't be mistaken
	/// for this game, and opens the loading window, whose close calls OnGameReady for gameplay.
	/// </summary>
	public void PlayScenario(ScenarioGame scenarioGame, ScenarioDifficulty difficulty, bool isScenarioTest, string rootDirectory = "", ulong publishedFileId = 0)
	{
		Debug.Log("PlayScenario - scenarioGame:" + scenarioGame.title + ", difficulty:" + difficulty.ToString() + ", scenarioGame.scenarioData.requiredModIds: "+ scenarioGame.scenarioData.requiredModIds.PrintList());

		CreateGame(Game.Mode.GAME);

		// LoadGame copies the loaded save to this path; every fresh start deletes it.
		string tempPath = Path.Combine(Application.persistentDataPath, "Temp", "_last_load.colonistsgame");
		if (File.Exists(tempPath)) File.Delete(tempPath);
		
		WindowManager.instance.OpenWindow<LoadingGameWindow>(new LoadingGameWindowParams
		{
			scenarioGameFilename = scenarioGame.scenarioFile.filename,
			scenarioGameType = scenarioGame.type,
			difficulty = difficulty,
			isScenarioTest = isScenarioTest,
			scenarioGameRootDirectory = rootDirectory,
			publishedFileId = publishedFileId,
			closeFunc = () =>
			{
				OnGameReady(Mode.GAMEPLAY);
			}
		});
	}

	/// <summary>
	/// Hosts a networked game from settings stored base64-encoded under "Settings" in the room
	/// properties.
	/// </summary>
	public void PlayMultiplayerScenarioHost(ScenarioGame.Type gameType)
	{
		GameSettings gameSettings = null;
		if (gameType == ScenarioGame.Type.Random)
		{
			gameSettings = new GameSettings(); //will get overrided from the FrontierId value sent back from the server
		}

		CreateGame(Game.Mode.GAME, gameSettings);
		
		Game.instance.networkMode = Game.NetworkMode.NETWORKED;

		string settingsString;
		// At this point the game already exists and is networked; a missing property returns
		// without opening a loading window.
		if (!GameNetworkManager.instance.GetRoomProperties().TryGetValue("Settings", out settingsString))
		{
			return;
		}

		byte[] byteArr = Convert.FromBase64String(settingsString);

		MultiplayerGameSettings multiplayerGameSettings = new MultiplayerGameSettings();
		multiplayerGameSettings.Deserialise(byteArr, 0);
		
		// Forced to private whatever the decoded settings say; the client path does the same.
		multiplayerGameSettings.isPrivateGame = true;

		Debug.LogFormat("PlayMultiplayerScenarioHost - multiplayerGameSettings: {0}", multiplayerGameSettings.modIds.PrintList());

		WindowManager.instance.OpenWindow<LoadingGameWindow>(new LoadingGameWindowParams
		{
			multiplayerGameSettings = multiplayerGameSettings,
			isScenarioTest = false,
			closeFunc = () =>
			{
				OnGameReady(Mode.GAMEPLAY);
			}
		});
	}

	/// <summary>
	/// Reads and decodes the room's settings before creating the game, so a missing property
	/// returns without touching the current game.
	/// </summary>
	public void PlayMultiplayerScenarioClient()
	{
		string settingsString;
		if (!GameNetworkManager.instance.GetRoomProperties().TryGetValue("Settings", out settingsString))
		{
			return;
		}

		byte[] byteArr = Convert.FromBase64String(settingsString);

		MultiplayerGameSettings multiplayerGameSettings = new MultiplayerGameSettings();
		multiplayerGameSettings.Deserialise(byteArr, 0);
		
		multiplayerGameSettings.isPrivateGame = true;

		Debug.LogFormat("PlayMultiplayerScenarioClient - multiplayerGameSettings: {0}", multiplayerGameSettings.modIds.PrintList());
		
		CreateGame(Game.Mode.GAME);
		
		Game.instance.networkMode = Game.NetworkMode.NETWORKED;
		
		WindowManager.instance.OpenWindow<LoadingGameWindow>(new LoadingGameWindowParams
		{
			multiplayerGameSettings = multiplayerGameSettings,
			isScenarioTest = false,
			closeFunc = () =>
			{
				OnGameReady(Mode.GAMEPLAY);
			}
		});
	}

	/// <summary>
	/// Hosts a networked game from settings and a save already in hand, without reading room
	/// properties.
	/// </summary>
	public void LoadMultiplayerScenarioHost(MultiplayerGameSettings multiplayerGameSettings, SaveGame saveGame)
	{
		CreateGame(Game.Mode.GAME);
		
		Game.instance.networkMode = Game.NetworkMode.NETWORKED;

		WindowManager.instance.OpenWindow<LoadingGameWindow>(new LoadingGameWindowParams
		{
			multiplayerGameSettings = multiplayerGameSettings,
			saveGame = saveGame,
			closeFunc = () =>
			{
				OnGameReady(Mode.GAMEPLAY);
			}
		});
	}

	/// <summary>
	/// Like the client path below, decodes the room's settings but loads the save held by
	/// MultiplayerManager.
	/// </summary>
	public void LoadMultiplayerSaveGameHost()
	{
		Debug.LogFormat("LoadMultiplayerSaveGameHost - MultiplayerManager.Instance.activeSaveGame: {0}", MultiplayerManager.Instance.activeSaveGame);

		string settingsString;
		if (!GameNetworkManager.instance.GetRoomProperties().TryGetValue("Settings", out settingsString))
		{
			return;
		}

		byte[] byteArr = Convert.FromBase64String(settingsString);

		MultiplayerGameSettings multiplayerGameSettings = new MultiplayerGameSettings();
		multiplayerGameSettings.Deserialise(byteArr, 0);

		CreateGame(Game.Mode.GAME);
		
		Game.instance.networkMode = Game.NetworkMode.NETWORKED;

		WindowManager.instance.OpenWindow<LoadingGameWindow>(new LoadingGameWindowParams
		{
			multiplayerGameSettings = multiplayerGameSettings,
			saveGame = MultiplayerManager.Instance.activeSaveGame,
			closeFunc = () =>
			{
				OnGameReady(Mode.GAMEPLAY);
			}
		});
	}

	public void LoadMultiplayerSaveGameClient()
	{
		Debug.LogFormat("LoadMultiplayerSaveGameClient - MultiplayerManager.Instance.activeSaveGame: {0}", MultiplayerManager.Instance.activeSaveGame);

		string settingsString;
		if (!GameNetworkManager.instance.GetRoomProperties().TryGetValue("Settings", out settingsString))
		{
			return;
		}

		byte[] byteArr = Convert.FromBase64String(settingsString);

		MultiplayerGameSettings multiplayerGameSettings = new MultiplayerGameSettings();
		multiplayerGameSettings.Deserialise(byteArr, 0);

		CreateGame(Game.Mode.GAME);
		
		Game.instance.networkMode = Game.NetworkMode.NETWORKED;

		WindowManager.instance.OpenWindow<LoadingGameWindow>(new LoadingGameWindowParams
		{
			multiplayerGameSettings = multiplayerGameSettings,
			saveGame = MultiplayerManager.Instance.activeSaveGame,
			closeFunc = () =>
			{
				OnGameReady(Mode.GAMEPLAY);
			}
		});
	}

	/// <summary>
	/// From the editor, stops the game, waits for the unloading window, then calls itself again; by
	/// then StopGame has set MAIN_MENU, so the second call reaches the upload window.
	/// </summary>
	public void PlayTestMultiplayer(MultiplayerGameSettings multiplayerGameSettings)
	{
		if (mode == Mode.SCENARIO_EDITOR)
		{
			StopGame();
			WindowManager.instance.OpenWindow<UnloadingGameWindow>(new UnloadingGameWindowParams
			{
				mode = UnloadingGameWindow.Mode.TestScenario,
				closeFunc = () =>
				{
					PlayTestMultiplayer(multiplayerGameSettings);
				}
			});
		}
		else
		{
			WindowManager.instance.OpenWindow<HostMultiplayerUploadingWindow>(new HostMultiplayerUploadingWindowParams
			{
				multiplayerGameSettings = multiplayerGameSettings
			});
		}
	}

	/// <summary>
	/// Same re-entry pattern as PlayTestMultiplayer; the second call creates the game with the
	/// scenario test flag set.
	/// </summary>
	public void PlayTestSandbox(string scenarioFilename, ScenarioGame.Type scenarioGameType, ScenarioDifficulty difficulty, SandboxGameSettings sandboxGameSettings)
	{
		if (mode == Mode.SCENARIO_EDITOR)
		{
			StopGame();
			WindowManager.instance.OpenWindow<UnloadingGameWindow>(new UnloadingGameWindowParams
			{
				mode = UnloadingGameWindow.Mode.TestScenario,
				closeFunc = () =>
				{
					PlayTestSandbox(scenarioFilename, scenarioGameType, difficulty, sandboxGameSettings);
				}
			});
		}
		else
		{
			// Null settings leave the game to take them from the scenario during loading.
			GameSettings gameSettings = null;

			CreateGame(Game.Mode.GAME, gameSettings);

			WindowManager.instance.OpenWindow<LoadingGameWindow>(new LoadingGameWindowParams
			{
				scenarioGameFilename = scenarioFilename,
				scenarioGameType = scenarioGameType,
				difficulty = difficulty,
				sandboxGameSettings = sandboxGameSettings,
				isScenarioTest = true,
				closeFunc = () =>
				{
					OnGameReady(Mode.GAMEPLAY);
				}
			});
		}
	}

	/// <summary>
	/// Starts a sandbox on a core scenario chosen by id; settings with a seed and size are built
	/// only when the sandbox carries map generation settings.
	/// </summary>
	public void PlaySandbox(ScenarioID scenarioId, ScenarioGame.Type scenarioGameType, SandboxGameSettings sandboxGameSettings, ulong publishedFileId = 0)
	{
		Debug.Log("PlaySandbox - scenarioId:" + scenarioId.ToString() + ", scenarioGameType:" + scenarioGameType.ToString() + ", ProjectRomeUser.me.GetActiveMods(): "+ProjectRomeUser.me.GetLastSelectedModIds().PrintList());
		GameSettings gameSettings = null;
		if (sandboxGameSettings.mapGenerationSettings != null)
		{
			gameSettings = new GameSettings{seed = sandboxGameSettings.mapGenerationSettings.seed, terrainSize = sandboxGameSettings.mapGenerationSettings.GetSize()};
		}

		string tempPath = Path.Combine(Application.persistentDataPath, "Temp", "_last_load.colonistsgame");
		if (File.Exists(tempPath)) File.Delete(tempPath);

		CreateGame(Game.Mode.GAME, gameSettings);

		WindowManager.instance.OpenWindow<LoadingGameWindow>(new LoadingGameWindowParams
		{
			scenarioGameType = scenarioGameType,
			sandboxGameSettings = sandboxGameSettings,
			publishedFileId = publishedFileId,
			activeModIds = new List<string>(ProjectRomeUser.me.GetLastSelectedModIds()),
			closeFunc = () =>
			{
				OnGameReady(Mode.GAMEPLAY);
			}
		});
	}

	/// <summary>
	/// Starts a sandbox from a scenario file; unlike the id overload, terrain size comes from
	/// zzz_size rather than GetSize().
	/// </summary>
	public void PlaySandbox(string scenarioFilename, string scenarioRootDirectory, ScenarioGame.Type scenarioGameType, SandboxGameSettings sandboxGameSettings, ulong publishedFileId = 0)
	{

		GameSettings gameSettings = null;
		if (sandboxGameSettings.mapGenerationSettings != null)
		{
			gameSettings = new GameSettings{seed = sandboxGameSettings.mapGenerationSettings.seed, terrainSize = sandboxGameSettings.mapGenerationSettings.zzz_size};
		}

		string tempPath = Path.Combine(Application.persistentDataPath, "Temp", "_last_load.colonistsgame");
		if (File.Exists(tempPath)) File.Delete(tempPath);

		CreateGame(Game.Mode.GAME, gameSettings);

		WindowManager.instance.OpenWindow<LoadingGameWindow>(new LoadingGameWindowParams
		{
			scenarioGameFilename = scenarioFilename,
			scenarioGameRootDirectory = scenarioRootDirectory,
			scenarioGameType = scenarioGameType,
			sandboxGameSettings = sandboxGameSettings,
			publishedFileId = publishedFileId,
			activeModIds = new List<string>(ProjectRomeUser.me.GetLastSelectedModIds()),
			closeFunc = () =>
			{
				OnGameReady(Mode.GAMEPLAY);
			}
		});
	}

	/// <summary>
	/// Starts a generated map; the seed and size always come from mapGenerationSettings, and mods
	/// fall back to the last selected ones when none are passed.
	/// </summary>
	public void PlayRandomGame(MapGenerationSettings mapGenerationSettings, string frontierId, bool isFogOfWar, List<string> activeModIds = null, bool isDLC1Enabled = false)
	{
		Debug.Log("PlayRandomMap");

		GameSettings gameSettings = new GameSettings{seed = mapGenerationSettings.seed, terrainSize = mapGenerationSettings.GetSize()};
		
		string tempPath = Path.Combine(Application.persistentDataPath, "Temp", "_last_load.colonistsgame");
		if (File.Exists(tempPath)) File.Delete(tempPath);

		CreateGame(Game.Mode.GAME, gameSettings);

		WindowManager.instance.OpenWindow<LoadingGameWindow>(new LoadingGameWindowParams
		{
			createGame = game,
			mapGenerationSettings = mapGenerationSettings,
			frontierId = frontierId,
			isFogOfWar = isFogOfWar,
			activeModIds = activeModIds != null ? new List<string>(activeModIds) : new List<string>(ProjectRomeUser.me.GetLastSelectedModIds()),
			isDLC1Enabled = isDLC1Enabled,
			closeFunc = () =>
			{
				OnGameReady(Mode.GAMEPLAY);
			}
		});
	}

	public void LoadGame(SaveGameFile saveGameFile, bool isForceSandbox)
	{
		LoadGame(SaveGameManager.Instance.GetSaveGame(saveGameFile), saveGameFile, isForceSandbox);
	}

	/// <summary>
	/// A missing save shows an alert that returns to the main menu. Network saves go to the hosting
	/// upload window; local saves are copied to the last-load temp path and loaded.
	/// </summary>
	void LoadGame(SaveGame saveGame, SaveGameFile saveGameFile, bool isForceSandbox)
	{
		if (saveGame == null)
		{
			WindowManager.instance.OpenWindow<AlertWindow>(new AlertWindowParams
			{
				message = ReusableData.FormatString("Couldn't find file: {0}", saveGameFile.filename),
				closeFunc = () =>
				{
					WindowManager.instance.OpenWindow<MainMenuWindow>();
				}
			});
		}
		else
		{
			Debug.LogFormat("IS NETWORK: {0}", saveGame.isNetworkGame);
			if(saveGame.isNetworkGame)
			{
				MultiplayerGameSettings multiplayerGameSettings = saveGame.saveGameMeta.multiplayerGameSettings;
				// The local variable and the object passed below are the same object, so these
				// version fields reach the upload window.
				multiplayerGameSettings.bundleVersion = ProjectRomeSettings.Instance.bundleVersion;
				multiplayerGameSettings.version = ProjectRomeSettings.Instance.version;
				multiplayerGameSettings.requiredBundleVersion = ProjectRomeSettings.Instance.lastSupportedMultiplayerBundleVersion;
				multiplayerGameSettings.requiredVersion = ProjectRomeSettings.Instance.lastSupportedMultiplayerVersion;
				
				WindowManager.instance.OpenWindow<HostMultiplayerUploadingSaveGameWindow>(new HostMultiplayerUploadingSaveGameWindowParams
				{
					multiplayerGameSettings = saveGame.saveGameMeta.multiplayerGameSettings,
					filePath = saveGameFile.filename
				});
			}
			else
			{
				lastLoadSaveGameFile = saveGameFile;
				string saveGamePath = SaveGameManager.Instance.GetSaveGamePath(saveGameFile);

				string tempPath = Path.Combine(Application.persistentDataPath, "Temp", "_last_load.colonistsgame");

				// The Temp directory is created when needed; CreateDirectory does nothing when it
				// already exists.
				if (!Directory.Exists(tempPath))
				{
					string directory = Path.GetDirectoryName(tempPath);
					if (directory != null) Directory.CreateDirectory(directory);
				}
				// Overwrites any previous copy, so the temp file always holds the save most
				// recently loaded.
				File.Copy(saveGamePath, tempPath, true);

				CreateGame(Game.Mode.GAME);
				
				WindowManager.instance.OpenWindow<LoadingGameWindow>(new LoadingGameWindowParams
				{
					saveGame = saveGame,
					isForceSandbox = isForceSandbox,
					closeFunc = () =>
					{
						OnGameReady(Mode.GAMEPLAY);
					}
				});
			}
		}
	}

	/// <summary>
	/// Loads a save and replays a given command list over it; unlike the other starts, it leaves
	/// the last-load temp file in place.
	/// </summary>
	public void LoadAndReplayGame(SaveGameFile replayGameFile, List<UserCommand> userCommands)
	{
		SaveGame replayGame = SaveGameManager.Instance.GetSaveGame(replayGameFile);
		if (replayGame == null)
		{
			WindowManager.instance.OpenWindow<AlertWindow>(new AlertWindowParams
			{
				message = ReusableData.FormatString("Couldn't find file: {0}", replayGameFile.filename),
				closeFunc = () =>
				{
					WindowManager.instance.OpenWindow<MainMenuWindow>();
				}
			});
		}
		else
		{
			CreateGame(Game.Mode.GAME);
			
			WindowManager.instance.OpenWindow<LoadingGameWindow>(new LoadingGameWindowParams
			{
				loadAndReplayGame = replayGame,
				loadReplayUserCommands = userCommands,
				closeFunc = () =>
				{
					OnGameReady(Mode.GAMEPLAY);
				}
			});
		}
	}

	public void ReplayGame(SaveGameFile replayGameFile)
	{
		SaveGame replayGame = SaveGameManager.Instance.GetSaveGame(replayGameFile);
		if (replayGame == null)
		{
			WindowManager.instance.OpenWindow<AlertWindow>(new AlertWindowParams
			{
				message = ReusableData.FormatString("Couldn't find file: {0}", replayGameFile.filename),
				closeFunc = () =>
				{
					WindowManager.instance.OpenWindow<MainMenuWindow>();
				}
			});
		}
		else
		{
			string tempPath = Path.Combine(Application.persistentDataPath, "Temp", "_last_load.colonistsgame");
			if (File.Exists(tempPath)) File.Delete(tempPath);

			CreateGame(Game.Mode.GAME);

			WindowManager.instance.OpenWindow<LoadingGameWindow>(new LoadingGameWindowParams
			{
				replayGame = replayGame,
				closeFunc = () =>
				{
					OnGameReady(Mode.GAMEPLAY);
				}
			});
		}
	}

	/// <summary>
	/// Editor games use Game.Mode.MAP_EDITOR and finish in OnGameReady with SCENARIO_EDITOR.
	/// </summary>
	public void CreateNewScenario(GameSettings settings)
	{
		CreateGame(Game.Mode.MAP_EDITOR, settings);

		WindowManager.instance.OpenWindow<LoadingGameWindow>(new LoadingGameWindowParams
		{
			createGame = game,
			activeModIds = new List<string>(ProjectRomeUser.me.GetLastSelectedCreateMapModIds()),
			closeFunc = () =>
			{
				OnGameReady(Mode.SCENARIO_EDITOR);
			}
		});
	}

	public void LoadScenario(ScenarioFile scenarioFile)
	{
		// The file's root directory is passed on so the loader can resolve the scenario relative
		// to it.
		LoadScenario(ScenarioManager.Instance.LoadScenarioGame(scenarioFile), scenarioFile.rootDirectory);
	}

	public void LoadScenario(ScenarioGame scenarioGame, string rootDirectory = "")
	{
		Debug.Log("LoadScenario - scenarioGame:" + scenarioGame?.ToString() + ", scenarioGame.type:");
		CreateGame(Game.Mode.MAP_EDITOR);

		WindowManager.instance.OpenWindow<LoadingGameWindow>(new LoadingGameWindowParams
		{
			scenarioGameFilename = scenarioGame.filename,
			scenarioGameType = scenarioGame.type,
			scenarioGameRootDirectory = rootDirectory,
			closeFunc = () =>
			{
				OnGameReady(Mode.SCENARIO_EDITOR);
			}
		});
	}
	#endregion

	#region Game
	public void ForceGameReady(Mode mode)
	{
		OnGameReady(mode);
	}

	/// <summary>
	/// Runs when loading finishes. If mods changed, it shows that window and stops here; otherwise
	/// it moves to the new mode and initialises UI, assets, rendering, camera, input and audio in
	/// order, then starts gameplay or the editor.
	/// </summary>
	void OnGameReady(Mode mode)
	{
		Debug.LogFormat("TOOK OnGameReady()");

		float mark = Time.realtimeSinceStartup;

		float mark0 = mark;
		
		#region Loading With Modified Files
		if (queuedChangedModInstances != null)
		{
			WindowManager.instance.OpenWindow<ModsChangedWindow>(new ModsChangedWindow.Params
			{
				modInstances = new List<ModInstance>(queuedChangedModInstances)
			});
			
			// Cleared after copying, so the next ready call proceeds normally.
			queuedChangedModInstances = null;
		}
		#endregion
		else
		{
			// Paused until StartGame or the sync logic picks a speed.
			ForceStopGameSpeed();

			UpdateMode(mode);

			gameUI = UIManager.instance.gameUI;

			gameRender = GameRender.instance;
			cameraManager = CameraManager.instance;
			
			mark = Time.realtimeSinceStartup;
			UISettingsManager.Instance.InitGame();
			
			if (mode == Mode.GAMEPLAY)
			{
				GameUI.instance.InitGame(game);
				SaveGameManager.Instance.InitGame();
			}
			else if (mode == Mode.SCENARIO_EDITOR)
			{
				MapEditorUI.instance.InitGame();
			}
			
			MasterAudio.StopPlaylist();
			
			mark = Time.realtimeSinceStartup;
			GlobalAssetManager.Instance.InitGame();
			Debug.LogFormat("TOOK GlobalAssetManager.InitGame: {0}", Time.realtimeSinceStartup - mark);
			
			mark = Time.realtimeSinceStartup;
			gameRender.Init(game);
			Debug.LogFormat("TOOK GameRender.Init: {0}", Time.realtimeSinceStartup - mark);

			// A tick of -1 marks a game never started, which needs its fog of war built before the
			// camera and input are set up.
			if (game.gameTick == -1)
			{
				game.InitAndRefreshFogOfWar();
			}

			cameraManager.InitGame(game);

			inputManager.InitGame(game);
			audioManager.InitGame();

			float beginInitGame = Time.realtimeSinceStartup;
			gameRender.InitGame();
			float endInitGame = Time.realtimeSinceStartup;
			Debug.LogFormat("TOOK - GameRender.InitGame: {0}", endInitGame - beginInitGame);
			
			// Must come after InitGame and before OnPostFirstCustomUpdate.
			gameRender.CustomUpdate(true); //just so GetWorldCameraFrustum() gets calculated before first OnCreate()
			float endFirstFirstCustomUpdate = Time.realtimeSinceStartup;
			Debug.LogFormat("TOOK - GameRender.CustomUpdate: {0}", endFirstFirstCustomUpdate - endInitGame);
			
			gameRender.OnPostFirstCustomUpdate();
			float endSecondFirstFirstCustomUpdate = Time.realtimeSinceStartup;
			Debug.LogFormat("TOOK - GameRender.OnPostFirstCustomUpdate: {0}", endSecondFirstFirstCustomUpdate - endFirstFirstCustomUpdate);

			if (game.networkMode == Game.NetworkMode.NETWORKED && !GameNetworkManager.instance.IsHost())
			{
				// Only non-host clients report setup complete.
				GameNetworkManager.instance.SendClientSetupComplete();
			}

			// Networked games always get the 8x entry, so the sync logic's speed index 4 exists
			// there.
			SetEightSpeed(ProjectRomeUser.me.hasEightSpeed || Game.instance.networkMode == Game.NetworkMode.NETWORKED);

			if (mode == Mode.GAMEPLAY)
			{
				// Loads and replays start at once; new games hide the game UI and wait for a
				// public StartGame call.
				if (game.startMode == Game.StartMode.LOAD || game.playbackMode == Game.PlaybackMode.REPLAY)
				{
					StartGame();
				}
				else
				{
					gameUI.gameObject.SetActive(false);
				}
			}
			else if (mode == Mode.SCENARIO_EDITOR)
			{
				StartMapEditor();
			}
			
			Debug.LogFormat("TOOK - OnGameReady: {0}", Time.realtimeSinceStartup - mark0);
		}
	}

	void StartMapEditor()
	{
		audioManager.OnStartGame();
	}

	/// <summary>
	/// Starts play: a newly created game gets tick 0 and normal speed, or speed index 2 when
	/// networked and not resyncing; a networked load also gets index 2, while a local load stays
	/// paused.
	/// </summary>
	public void StartGame()
	{
		Debug.Log("#CORE# - StartGame()");

		BugReportManager.Clear();

		audioManager.OnStartGame();
		cameraManager.OnStartGame();

		if (game.startMode == Game.StartMode.CREATE)
		{

			// Tick 0 also blocks pausing in SetGameSpeed until the game advances.
			game.gameTick = 0;
			if (game.networkMode == Game.NetworkMode.NETWORKED)
			{
				if(!GameNetworkManager.instance.isResyncInProgress) SetGameSpeed(2, true);
			}
			else
			{
				// on single player games, start the game at normal speed
				// (on multiplayer games, GameNetworkManager.HandleReceiveGameTickSync() will set the ideal speed)
				SetGameSpeed(1);
			}
		}
		else if (game.startMode == Game.StartMode.LOAD)
		{
			if (game.networkMode == Game.NetworkMode.NETWORKED)
			{
				if(!GameNetworkManager.instance.isResyncInProgress) SetGameSpeed(2, true);
			}
		}

		game.OnStartGame();

		// A segment index of -1 means the current tutorial hasn't begun.
		if (game.tutorialManager2 != null && game.tutorialManager2.currentTutorial != null && game.tutorialManager2.currentSegmentIndex == -1)
		{
			game.tutorialManager2.Start();
		}

		if (game.startMode == Game.StartMode.CREATE)
		{
			ScenarioID scenarioId = game.scenarioData.scenarioId;
			string scenarioIntro;
			// The intro is shown only for DLC scenarios with a "ScenarioIntro_<id>" translation;
			// the id is the enum's numeric value.
			if (scenarioId.GetScenarioGameType() == ScenarioGame.Type.Core_DLC1 && LocalizationManager.TryGetTranslation(ReusableData.FormatString<int>("ScenarioIntro_{0}", (int)scenarioId), out scenarioIntro))
			{
				GameUI.instance.ShowScenarioCustomIntro(Lexicon.GetName(scenarioId), scenarioIntro);
			}
		}
		
		if (gameUI != null) gameUI.OnStartGame();
	}

	/// <summary>
	/// Leaves the game entirely: disconnects unless a resync is running, returns to MAIN_MENU,
	/// restores the default generation spec and destroys the game along with this component's
	/// coroutines.
	/// </summary>
	void StopGame()
	{
		Debug.LogFormat("CoreManager.StopGame() - GameNetworkManager.instance.isResyncInProgress: {0}", GameNetworkManager.instance.isResyncInProgress);
		if(GameNetworkManager.instance.IsConnected() && !GameNetworkManager.instance.isResyncInProgress) GameNetworkManager.instance.Disconnect();
		
		UpdateMode(Mode.MAIN_MENU);

		activeMapGenerationSpec = defaultMapGenerationSpec;

		DestroyGame();
	}
	
	// done for multiplayer resyncing for client
	public void StopGameForMultiplayerResync()
	{
		// Unlike StopGame, it neither disconnects nor stops coroutines, so the resync process
		// keeps running.
		UpdateMode(Mode.MAIN_MENU);

		DestroyGame(false);
	}

	public void LoadQueuedScenario()
	{
		// Cleared after the call so the request is used only once.
		if (queuedScenarioFile != null)
		{
			LoadScenario(queuedScenarioFile);
			queuedScenarioFile = null;
		}
	}

	/// <summary>
	/// Consumes at most one queued start in priority order: a core scenario id, then a scenario
	/// game, then sandbox settings.
	/// </summary>
	public void PlayQueuedGame()
	{
		Debug.LogFormat("PlayQueuedScenario() queuedScenarioId: {0}, queuedScenarioDifficulty: {1}, queuedSandboxGameSettings: {2}", queuedScenarioId, queuedScenarioDifficulty, queuedSandboxGameSettings);
		
		if (queuedScenarioId != ScenarioID._NO_SCENARIO)
		{
			PlayScenario(ScenarioManager.Instance.GetCoreScenario(queuedScenarioId), queuedScenarioDifficulty, false);
			queuedScenarioId = ScenarioID._NO_SCENARIO;
		}
		else if (queuedScenarioGame != null)
		{
			PlayScenario(queuedScenarioGame, queuedScenarioDifficulty, false);
			queuedScenarioGame = null;
		}
		else if (queuedSandboxGameSettings != null)
		{
			// Core scenarios are started by id, others by file; the sandbox settings passed are
			// the user's current ones, with the queued object only supplying type, id and file.
			if (queuedSandboxGameSettings.scenarioGameType == ScenarioGame.Type.Core || queuedSandboxGameSettings.scenarioGameType == ScenarioGame.Type.Core_DLC1)
			{
				PlaySandbox(queuedSandboxGameSettings.scenarioId, queuedSandboxGameSettings.scenarioGameType, ProjectRomeUser.me.sandboxGameSettings);
			}
			else
			{
				PlaySandbox(queuedSandboxGameSettings.scenarioFilename, queuedSandboxGameSettings.scenarioRootDirectory, queuedSandboxGameSettings.scenarioGameType, ProjectRomeUser.me.sandboxGameSettings);
			}
			
			queuedSandboxGameSettings = null;
		}
	}

	public void PlayQueuedLoadGame()
	{
		if (queuedLoadGameFile != null)
		{
			LoadGame(queuedLoadGameFile, queuedIsForceSandbox);
			queuedLoadGameFile = null;
			queuedIsForceSandbox = false;
		}
	}

	public void PlayQueuedReplayGame()
	{
		if (queuedReplayGame != null)
		{
			ReplayGame(queuedReplayGame);
			queuedReplayGame = null;
		}
	}

	/// <summary>
	/// Each QuitGame overload stores what to start next before StopGame clears the game, then opens
	/// the unloading window in the matching mode.
	/// </summary>
	public void QuitGame(UnloadingGameWindow.Mode mode = UnloadingGameWindow.Mode.ReturnToMainMenu)
	{
		StopGame();

		WindowManager.instance.OpenWindow<UnloadingGameWindow>(new UnloadingGameWindowParams
		{
			mode = mode
		});
	}

	public void QuitGame(ScenarioGame scenarioGame, ScenarioDifficulty difficulty)
	{
		queuedScenarioGame = scenarioGame;
		queuedScenarioDifficulty = difficulty;

		StopGame();

		WindowManager.instance.OpenWindow<UnloadingGameWindow>(new UnloadingGameWindowParams
		{
			mode = UnloadingGameWindow.Mode.PlayScenario
		});
	}

	public void QuitGame(ScenarioID scenarioId, ScenarioDifficulty difficulty)
	{
		queuedScenarioId = scenarioId;
		queuedScenarioDifficulty = difficulty;

		StopGame();

		WindowManager.instance.OpenWindow<UnloadingGameWindow>(new UnloadingGameWindowParams
		{
			mode = UnloadingGameWindow.Mode.PlayScenario
		});
	}

	public void QuitGame(SandboxGameSettings sandboxGameSettings)
	{
		queuedSandboxGameSettings = sandboxGameSettings;

		StopGame();

		WindowManager.instance.OpenWindow<UnloadingGameWindow>(new UnloadingGameWindowParams
		{
			mode = UnloadingGameWindow.Mode.PlayScenario
		});
	}

	public void QuitGameAndReplay(SaveGameFile saveGameFile)
	{
		queuedReplayGame = saveGameFile;

		StopGame();

		WindowManager.instance.OpenWindow<UnloadingGameWindow>(new UnloadingGameWindowParams
		{
			mode = UnloadingGameWindow.Mode.ReplayGame
		});
	}

	/// <summary>
	/// Wraps a filename as a user save.
	/// </summary>
	public void QuitGame(string filename, bool isForceSandbox)
	{
		QuitGame(new SaveGameFile
		{
			filename = filename,
			type = SaveGame.Type.USER
		}, isForceSandbox);
	}

	public void QuitGame(SaveGameFile saveGameFile, bool isForcedSandbox)
	{
		queuedLoadGameFile = saveGameFile;
		queuedIsForceSandbox = isForcedSandbox;

		StopGame();

		WindowManager.instance.OpenWindow<UnloadingGameWindow>(new UnloadingGameWindowParams
		{
			mode = UnloadingGameWindow.Mode.LoadGame
		});
	}

	public void QuitGameMultiplayerClientResync()
	{
		StopGame();
		
		WindowManager.instance.OpenWindow<UnloadingGameWindow>(new UnloadingGameWindowParams
		{
			mode = UnloadingGameWindow.Mode.MultiplayerResync_Client
		});
	}


	public void QuitGame(ScenarioFile scenarioFile)
	{
		queuedScenarioFile = scenarioFile;

		StopGame();

		WindowManager.instance.OpenWindow<UnloadingGameWindow>(new UnloadingGameWindowParams
		{
			mode = UnloadingGameWindow.Mode.LoadScenario
		});
	}

	public void ReturnFromTestScenario()
	{
		// Read before StopGame tears the game down, so the editor can reopen this scenario once
		// unloading finishes.
		ScenarioGame scenarioGame = Game.instance.currentGameplayScenarioGame;

		StopGame();

		WindowManager.instance.OpenWindow<UnloadingGameWindow>(new UnloadingGameWindowParams
		{
			mode = UnloadingGameWindow.Mode.TestScenario,
			closeFunc = () =>
			{
				LoadScenario(scenarioGame);
			}
		});
	}

	public void ToggleGameSpeedAvailability(bool isOn)
	{
		isGameSpeedEnabled = isOn;
	}

	public bool IsPaused()
	{
		return gameSpeedIndex == 0;
	}

	/// <summary>
	/// Pausing records the current index; unpausing returns to it.
	/// </summary>
	public void TogglePauseGame()
	{
		if (gameSpeedIndex == 0) //pause = 0
		{
			SetGameSpeed(previousGameSpeedIndex);
		}
		else
		{
			previousGameSpeedIndex = gameSpeedIndex;
			SetGameSpeed(0);
		}
	}

	/// <summary>
	/// The speed is remembered only when not already paused, so pausing twice still resumes at the
	/// earlier speed.
	/// </summary>
	public void PauseGame()
	{
		if (gameSpeedIndex != 0)
		{
			previousGameSpeedIndex = gameSpeedIndex;
		}
		SetGameSpeed(0);
	}

	public void ResumeGame()
	{
		SetGameSpeed(previousGameSpeedIndex);
	}

	/// <summary>
	/// Steps the speed index by change; -1 while paused and +1 at the top index are ignored, and
	/// networked games ignore it unless forced.
	/// </summary>
	public void ChangeGameSpeed(int change, bool isForce = false)
	{
		if (game.networkMode == Game.NetworkMode.NETWORKED && !isForce)
		{
			return;
		}
		else
		{
			if (gameSpeedIndex == 0)
			{
				//pause = 0
				if (change == -1)
				{
					return;
				}
			}
			else
			{
				if (gameSpeedIndex == gameSpeeds.Count - 1)
				{
					if (change == 1)
					{
						return;
					}
				}
			}
			// Example with speeds {0, 1, 2, 4}: index 2 plus 1 gives index 3, which runs at 4x.
			SetGameSpeed(gameSpeedIndex + change, isForce);
		}
	}

	/// <summary>
	/// Guards run in order: networked without force, pausing at tick 0, speed changes disabled,
	/// then no change. Only after all pass are the index, speed and audio rate updated and events
	/// emitted.
	/// </summary>
	public void SetGameSpeed(int newSpeedIndex, bool isForce = false)
	{
		if (game.networkMode == Game.NetworkMode.NETWORKED && !isForce)
		{
			return;
		}
		else
		{
			if (newSpeedIndex == 0 && game.gameTick == 0)
			{
				return;
			}

			if (!isGameSpeedEnabled && !DevTools.Instance.isOn) return;

			if (gameSpeedIndex == newSpeedIndex)
			{
				return;
			}

			// Resume is emitted only when leaving pause, and pause only when entering it; moving
			// between two running speeds emits neither.
			if (gameSpeedIndex == 0 && newSpeedIndex > 0) //pause = 0
			{
				GameEventAggregator.Emit("gameResumed");
			}
			else if (newSpeedIndex == 0)
			{
				GameEventAggregator.Emit("gamePaused");
			}

			previousGameSpeedIndex = gameSpeedIndex;
			gameSpeedIndex = newSpeedIndex;

			// Example: index 3 gives speed 4 and an audio rate of 1.2.
			currentGameSpeed = gameSpeeds[gameSpeedIndex];

			if (gameSpeedIndex < audioGameSpeeds.Count)
			{
				currentAudioGameSpeed = audioGameSpeeds[gameSpeedIndex];
			}
			else
			{
				currentAudioGameSpeed = 1.5f;
			}

			if (gameRender != null) gameRender.OnGameSpeedUpdated(currentGameSpeed);

			GameEventAggregator.Emit("gameSpeedChanged");
		}
	}

	/// <summary>
	/// Bypasses SetGameSpeed, so no events or render update, and leaves previousGameSpeedIndex
	/// unchanged.
	/// </summary>
	void ForceStopGameSpeed()
	{
		gameSpeedIndex = 0;
		currentGameSpeed = 0;
	}

	/// <summary>
	/// Inserts 8 right after 4 when absent, turning {0, 1, 2, 4} into {0, 1, 2, 4, 8}; turning it
	/// off removes the first 8.
	/// </summary>
	public void SetEightSpeed(bool isOn)
	{
		if (isOn)
		{
			if (!gameSpeeds.Contains(8))
			{
				for (int i = 0; i < gameSpeeds.Count; i++)
				{
					if (gameSpeeds[i] == 4)
					{
						gameSpeeds.Insert(i + 1, 8);
						break;
					}
				}
			}
		}
		else
		{
			gameSpeeds.Remove(8);
		}
	}

	//-1 indicates the game is frozen (e.g. during a step by step replay)
	public int GetGameSpeed()
	{
		return gameSpeedIndex != -1 ? currentGameSpeed : -1;
	}

	public int GetGameSpeedIndex()
	{
		return gameSpeedIndex;
	}

	public float GetDisplayGameSpeed()
	{
		return gameSpeedIndex != -1 ? currentGameSpeed : -1;
	}

	public int GetGameSpeedFromIndex(int speedIndex)
	{
		return gameSpeeds[speedIndex];
	}

	public float GetAudioGameSpeed()
	{
		return currentAudioGameSpeed;
	}

	public bool IsMaxGameSpeed()
	{
		return gameSpeedIndex == gameSpeeds.Count - 1;
	}

	public int GetMaxGameSpeed()
	{
		return gameSpeeds[gameSpeeds.Count - 1];
	}

	public int GetMaxGameSpeedIndex()
	{
		return gameSpeeds.Count - 1;
	}

	/// <summary>
	/// Update runs count single ticks on the next gameplay frame and then leaves the game paused at
	/// index 0.
	/// </summary>
	public void DoStep(int count = 1)
	{
		gameSpeedIndex = -count;
	}
	#endregion

	#region Frontiers

	public string GetLatestActiveFrontierId()
	{
		return latestFrontier?.id;
	}

	public string GetLatestActiveFrontierVersion()
	{
		return latestFrontier?.version;
	}

	/// <summary>
	/// The live lists are returned, not copies, so callers see later reloads.
	/// </summary>
	public List<ServerFrontier> GetFrontiers()
	{
		return frontiers;
	}

	public List<ServerFrontier> GetArchivedFrontiers()
	{
		return archivedFrontiers;
	}
	
	#endregion

	public void OpenHelp()
	{
		Application.OpenURL("https://www.notion.so/The-Colonists-Help-0f8b20f71a96426490fbfbff5511e3bb");
	}

	public void OpenPatchNotes()
	{
		Application.OpenURL("https://www.notion.so/Patch-Notes-f0b271ceafc34a3a8330adf3034cb18f");
	}

	public void OpenDiscord()
	{
		Application.OpenURL("https://discord.gg/thecolonists");
	}

	public void OpenWiki()
	{
		Application.OpenURL("http://wiki.example/colonists/wiki/index.php/Mods");
	}

	/// <summary>
	/// Installed content is refreshed each time the window regains focus.
	/// </summary>
	void OnApplicationFocus(bool hasFocus)
	{
		if (hasFocus)
		{
			ProjectRomeUser.me.RefreshSteamInstallations();
		}
	}

	public bool IsInGame()
	{
		return mode == Mode.GAMEPLAY;
	}

	public bool IsInScenarioEditor()
	{
		return mode == Mode.SCENARIO_EDITOR;
	}

	public int currentCodexValidation { get; private set; }

	public void SetCodexValidation(int id)
	{
		currentCodexValidation = id;
	}

	public int GetFPS()
	{
		return currentFPS;
	}

	/// <summary>
	/// Per frame in gameplay or the editor: counts frames for the FPS readout, updates input,
	/// advances the game in gameplay, then renders, publishes the tick to shaders and updates
	/// audio.
	/// </summary>
	void Update()
	{
		if (mode != Mode.GAMEPLAY && mode != Mode.SCENARIO_EDITOR) return;
		framesRendered++;
		// Frames are counted over windows of at least one second, so currentFPS is the frame count
		// of the last completed window.
		if (Time.time - lastFPSMeasureTime >= 1f)
		{
			currentFPS = framesRendered;
			framesRendered = 0;
			lastFPSMeasureTime = Time.time;
		}
		inputManager.CustomUpdate();

		if (mode == Mode.GAMEPLAY)
		{
			if (gameSpeedIndex < 0)
			{
				// Step mode: a gameSpeedIndex of -3 runs three single ticks, then pauses.
				for (int i = 0; i < -gameSpeedIndex; i++)
				{
					game.CustomUpdate(1);
				}

				gameSpeedIndex = 0;
			}
			else
			{
				// Each frame at speed s runs s updates, each passed s. Example: at 4x, four calls
				// of CustomUpdate(4); at pause none, while rendering continues.
				for (int i = 0; i < currentGameSpeed; i++)
				{
					game.CustomUpdate(currentGameSpeed);
				}
			}

			// Autosave is checked only for local games.
			if (game.networkMode == Game.NetworkMode.LOCAL)
			{
				SaveGameManager.Instance.CheckAutoSaveGame();
			}
		}
		
		gameRender.CustomUpdate(false);

		// Set every frame, including in the editor, so shaders read the current tick.
		Shader.SetGlobalInt(gameTickShaderPropertyId, game.gameTick);

		audioManager.CustomUpdate();
	}

	/// <summary>
	/// Camera then UI, after every Update has run; skipped outside gameplay and the editor.
	/// </summary>
	void LateUpdate()
	{
		if (mode != Mode.GAMEPLAY && mode != Mode.SCENARIO_EDITOR) return;

		cameraManager.CustomLateUpdate();
		gameUI.CustomLateUpdate();
	}

	[NonSerialized] public int prevVSyncCount = -1;
}
