using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Build settings: version numbers, platform, build type, feature switches and the address of the
/// game's own server. The values are those of the store build.
/// </summary>
public class ProjectRomeSettings : ResourceSingleton<ProjectRomeSettings>
{
	public enum PlatformType
	{
		Steam,
		GOG,
		Epic,
		Dev,
		Beta,
	}

	public enum BuildType
	{
		Dev,
		Production,
		Release,
		Public,
		Freeware,
		Editor,
		DEMO,
		DEBUG,
		FINAL_CHEAT,
		GALAXY,
	}

	[Header("Version")]
	public int bundleVersion = 1737;
	public string version = "1.737";
	public int apiVersion = 1;
	public int lastSupportedReplayVersion = 1737;
	public int lastSupportedMultiplayerBundleVersion = 1737;
	public string lastSupportedMultiplayerVersion = "1.737";
	public int lastNewMultiplayerCoopCampaignBundleVersion = 1737;
	public int currentModWorkshopMetadataVersion = 1;

	[Header("Build")]
	public PlatformType platformType = PlatformType.Steam;
	public BuildType buildType = BuildType.Release;

	[Header("Features")]
	public bool isDLC1Active = true;
	public bool isOSTActive = true;
	/// <summary>
	/// Grants DLC1 to everyone when set; off in the store build.
	/// </summary>
	public bool isForceDLC = false;
	public bool isMultiplayerEnabled = true;
	public bool isMPCoop1Preview = false;
	public bool isXmas = false;
	public bool isPumpkinHarvest = false;
	public bool isUpdateWindowDisabled = false;

	[Header("Server")]
	/// <summary>
	/// Base address of the game's server. The environment variable, then the file in the data
	/// folder, override it.
	/// </summary>
	public string serverBaseURL = "http://127.0.0.1:8090/";

	private const string SERVER_URL_ENV = "PROJECT_ROME_SERVER_URL";
	private const string SERVER_URL_FILE = "server_url.txt";

	public bool isUpdateAvailable { get; private set; }
	public string updateVersion { get; private set; }
	public ulong[] featuredWorkshopMapIds { get; private set; }

	public bool IsDLC1Active()
	{
		return isDLC1Active;
	}

	public bool IsOSTActive()
	{
		return isOSTActive;
	}

	public void SetUpdateAvailable(string newVersion)
	{
		isUpdateAvailable = true;
		updateVersion = newVersion;
	}

	public void SetFeaturedMapIds(ulong[] mapIds)
	{
		featuredWorkshopMapIds = mapIds;
	}

	public string GetServerBaseURL()
	{
		string url = Environment.GetEnvironmentVariable(SERVER_URL_ENV);

		if (string.IsNullOrEmpty(url))
		{
			string path = Path.Combine(Application.streamingAssetsPath, SERVER_URL_FILE);
			if (File.Exists(path))
			{
				url = File.ReadAllText(path).Trim();
			}
		}

		if (string.IsNullOrEmpty(url))
		{
			url = serverBaseURL;
		}

		return url.EndsWith("/") ? url : url + "/";
	}

	/// <summary>
	/// Address of the latest-version check (bundle numbers per platform and featured maps).
	/// </summary>
	public string GetLatestURL()
	{
		return GetServerBaseURL() + "latest?platform=" + platformType.ToString() + "&build=" + buildType.ToString() + "&v=" + apiVersion;
	}
}
