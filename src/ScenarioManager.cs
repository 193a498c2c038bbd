using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Finds, reads, writes and deletes scenario map files: core maps in the streaming-assets folder,
/// the user's maps under persistentDataPath and subscribed workshop maps in their install folders.
/// A map file is a deflated ScenarioGame whose game data is carried by
/// SaveGameManager.tempGameBuffer.
/// </summary>
public class ScenarioManager : ResourceSingleton<ScenarioManager>
{
	/// <summary>
	/// The map list shown by the scenario manager and save windows.
	/// </summary>
	public enum ViewType
	{
		User,
		Core,
		Core_DLC1,
		Core_Multiplayer,
		Core_Multiplayer_Coop1,
		Core_Multiplayer_DLC1,
	}

	/// <summary>
	/// Core scenario ids named by role.
	/// </summary>
	public static class ScenarioID
	{
		public const global::ScenarioID TUTORIAL = global::ScenarioID.SCENARIO_A;
	}

	public const string SCENARIO_FILE_EXTENSION = ".colonistsmap";
	public const string CORE_SCENARIOS_FOLDER = "Scenarios";
	public const string USER_SCENARIOS_FOLDER = "Scenarios";

	public HashSet<global::ScenarioID> economicScenariosHash = new HashSet<global::ScenarioID>();
	public HashSet<global::ScenarioID> campaignEconomicScenariosHash = new HashSet<global::ScenarioID>();
	public HashSet<global::ScenarioID> campaignMilitaryScenariosHash = new HashSet<global::ScenarioID>();

	private List<ScenarioFile> coreScenarioFiles = new List<ScenarioFile>();
	private List<ScenarioFile> userScenarioFiles = new List<ScenarioFile>();
	private List<ScenarioFile> workshopScenarioFiles = new List<ScenarioFile>();

	/// <summary>
	/// Metadata of the core maps, keyed by their scenario id.
	/// </summary>
	private Dictionary<global::ScenarioID, ScenarioGame> coreScenarioDict = new Dictionary<global::ScenarioID, ScenarioGame>();
	private List<ScenarioGame> coreScenarios = new List<ScenarioGame>();
	private List<ScenarioGame> userScenarios = new List<ScenarioGame>();

	/// <summary>
	/// Fills the campaign sets from the id blocks and reads the lists of every map folder. Core
	/// mission ids with an "_M_" part are the military missions; the others are economic.
	/// </summary>
	public void InitiateScenarios()
	{
		economicScenariosHash.Clear();
		campaignEconomicScenariosHash.Clear();
		campaignMilitaryScenariosHash.Clear();
		foreach (global::ScenarioID scenarioId in Enum.GetValues(typeof(global::ScenarioID)))
		{
			if (scenarioId >= global::ScenarioID._RANDOM || IsCoreMultiplayerScenario(scenarioId))
			{
				continue;
			}
			if (scenarioId.ToString().Contains("_M_"))
			{
				campaignMilitaryScenariosHash.Add(scenarioId);
			}
			else
			{
				campaignEconomicScenariosHash.Add(scenarioId);
				economicScenariosHash.Add(scenarioId);
			}
		}

		RefreshScenarios(ScenarioGame.Type.Core);
		RefreshScenarios(ScenarioGame.Type.User);
		RefreshScenarios(ScenarioGame.Type.Workshop);
		// A map subscribed while the game runs is listed once Steam has installed it.
		WorkshopManager.onInstallEvent += _id => RefreshScenarios(ScenarioGame.Type.Workshop);
	}

	/// <summary>
	/// Rereads the file list of one kind of map from disk (the core kinds share one folder).
	/// </summary>
	public void RefreshScenarios(ScenarioGame.Type type)
	{
		switch (type)
		{
			case ScenarioGame.Type.User:
				userScenarioFiles = ReadScenarioFiles(GetScenarioDirectory(ScenarioGame.Type.User), ScenarioGame.Type.User, 0);
				userScenarios.Clear();
				foreach (var file in userScenarioFiles)
				{
					ScenarioGame scenarioGame = GetScenarioGameMeta(file);
					if (scenarioGame != null)
					{
						userScenarios.Add(scenarioGame);
					}
				}
				break;
			case ScenarioGame.Type.Workshop:
				workshopScenarioFiles.Clear();
				if (WorkshopManager.Instance != null)
				{
					foreach (var installedFile in WorkshopManager.Instance.GetInstalledSubscribedItemDirectories())
					{
						workshopScenarioFiles.AddRange(ReadScenarioFiles(installedFile.directory, ScenarioGame.Type.Workshop, installedFile.publishedFileId));
					}
				}
				break;
			default:
				coreScenarioFiles = ReadScenarioFiles(GetScenarioDirectory(ScenarioGame.Type.Core), ScenarioGame.Type.Core, 0);
				coreScenarios.Clear();
				coreScenarioDict.Clear();
				foreach (var file in coreScenarioFiles)
				{
					ScenarioGame scenarioGame = GetScenarioGameMeta(file);
					if (scenarioGame == null || scenarioGame.scenarioData == null)
					{
						continue;
					}
					// The core kinds share the folder; a core map's kind is that of its scenario id.
					file.type = scenarioGame.type = scenarioGame.scenarioData.scenarioId.GetScenarioGameType();
					coreScenarios.Add(scenarioGame);
					coreScenarioDict[scenarioGame.scenarioData.scenarioId] = scenarioGame;
				}
				break;
		}
	}

	private List<ScenarioFile> ReadScenarioFiles(string directory, ScenarioGame.Type type, ulong publishedFileId)
	{
		var files = new List<ScenarioFile>();
		if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
		{
			return files;
		}
		foreach (var fileInfo in new DirectoryInfo(directory).GetFiles("*" + SCENARIO_FILE_EXTENSION))
		{
			files.Add(new ScenarioFile
			{
				filename = fileInfo.Name,
				type = type,
				timestamp = fileInfo.LastWriteTime,
				rootDirectory = directory,
				publishedFileId = publishedFileId,
			});
		}
		return files;
	}

	/// <summary>
	/// Core maps live in the streaming-assets folder, user maps under persistentDataPath.
	/// </summary>
	public string GetScenarioDirectory(ScenarioGame.Type type)
	{
		switch (type)
		{
			case ScenarioGame.Type.User:
			{
				string path = Path.Combine(Application.persistentDataPath, USER_SCENARIOS_FOLDER);
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
				return path;
			}
			case ScenarioGame.Type.Workshop:
				return WorkshopManager.Instance != null ? WorkshopManager.Instance.GetWorkshopFolder(0) : string.Empty;
			default:
				return Path.Combine(Application.streamingAssetsPath, CORE_SCENARIOS_FOLDER);
		}
	}

	public List<ScenarioFile> GetCoreScenarioFiles()
	{
		return new List<ScenarioFile>(coreScenarioFiles);
	}

	public List<ScenarioFile> GetUserScenarioFiles()
	{
		return new List<ScenarioFile>(userScenarioFiles);
	}

	public List<ScenarioFile> GetWorkshopScenarioFiles()
	{
		return new List<ScenarioFile>(workshopScenarioFiles);
	}

	public List<ScenarioGame> GetCoreScenarios()
	{
		return new List<ScenarioGame>(coreScenarios);
	}

	public List<ScenarioGame> GetUserScenarios()
	{
		return new List<ScenarioGame>(userScenarios);
	}

	/// <summary>
	/// Metadata of a core map, or null when no such map is installed.
	/// </summary>
	public ScenarioGame GetCoreScenario(global::ScenarioID scenarioId)
	{
		ScenarioGame scenarioGame;
		coreScenarioDict.TryGetValue(scenarioId, out scenarioGame);
		return scenarioGame;
	}

	public ScenarioGame GetUserScenario(string filename)
	{
		return userScenarios.Find(_s => _s.scenarioFile != null && string.Equals(_s.scenarioFile.filename, filename, StringComparison.OrdinalIgnoreCase));
	}

	public ScenarioFile GetWorkshopScenarioFile(ulong publishedFileId)
	{
		return workshopScenarioFiles.Find(_f => _f.publishedFileId == publishedFileId);
	}

	public ScenarioFile GetWorkshopScenarioFile(string filename)
	{
		return workshopScenarioFiles.Find(_f => string.Equals(_f.filename, filename, StringComparison.OrdinalIgnoreCase));
	}

	public string GetCoreScenarioPath(global::ScenarioID scenarioId)
	{
		ScenarioGame scenarioGame = GetCoreScenario(scenarioId);
		if (scenarioGame == null || scenarioGame.scenarioFile == null)
		{
			return null;
		}
		return Path.Combine(scenarioGame.scenarioFile.rootDirectory, scenarioGame.scenarioFile.filename);
	}

	public string GetUserScenarioPath(string filename)
	{
		return Path.Combine(GetScenarioDirectory(ScenarioGame.Type.User), filename);
	}

	/// <summary>
	/// The mission number within its block: SCENARIO_A is 1, SCENARIO_DLC1_B is 2.
	/// </summary>
	public int GetScenarioIdNumber(global::ScenarioID scenarioId)
	{
		int id = (int)scenarioId;
		int[] blockStarts = { 120, 100, 60, 50, 40, 30, 0 };
		foreach (int blockStart in blockStarts)
		{
			if (id >= blockStart)
			{
				return id - blockStart + 1;
			}
		}
		return id + 1;
	}

	public bool IsCoreMultiplayerScenario(global::ScenarioID scenarioId)
	{
		return scenarioId >= global::ScenarioID.SCENARIO_MPCOOP1_A && scenarioId < global::ScenarioID._RANDOM;
	}

	/// <summary>
	/// An installed core map answers from its players and teams; otherwise the campaign sets do.
	/// </summary>
	public bool IsMilitaryScenario(global::ScenarioID scenarioId)
	{
		ScenarioGame scenarioGame = GetCoreScenario(scenarioId);
		if (scenarioGame != null && scenarioGame.scenarioData != null)
		{
			return scenarioGame.scenarioData.IsMilitary();
		}
		return campaignMilitaryScenariosHash.Contains(scenarioId);
	}

	public bool IsEconomicScenario(global::ScenarioID scenarioId)
	{
		return economicScenariosHash.Contains(scenarioId);
	}

	/// <summary>
	/// Reads only the header and scenario data of a map, not its game data. Null when the file is
	/// missing, unreadable or from a newer bundle.
	/// </summary>
	public ScenarioGame GetScenarioGameMeta(ScenarioFile file)
	{
		return ReadScenarioGame(file, true);
	}

	public ScenarioGame LoadScenarioGame(ScenarioFile file)
	{
		return ReadScenarioGame(file, false);
	}

	/// <summary>
	/// An empty root directory means the standard folder of the type.
	/// </summary>
	public ScenarioGame LoadScenarioGame(ScenarioGame.Type type, string filename, string rootDirectory)
	{
		var file = new ScenarioFile
		{
			filename = filename,
			type = type,
			rootDirectory = string.IsNullOrEmpty(rootDirectory) ? GetScenarioDirectory(type) : rootDirectory,
		};
		if (!file.filename.EndsWith(SCENARIO_FILE_EXTENSION, StringComparison.OrdinalIgnoreCase) && !File.Exists(Path.Combine(file.rootDirectory, file.filename)))
		{
			file.filename += SCENARIO_FILE_EXTENSION;
		}
		return ReadScenarioGame(file, false);
	}

	public ScenarioGame LoadCoreScenarioGame(global::ScenarioID scenarioId)
	{
		ScenarioGame meta = GetCoreScenario(scenarioId);
		if (meta == null || meta.scenarioFile == null)
		{
			Debug.LogErrorFormat("#SCENARIO# core scenario not installed: {0}", scenarioId);
			return null;
		}
		return LoadScenarioGame(meta.scenarioFile);
	}

	/// <summary>
	/// A full read leaves the game data in SaveGameManager.tempGameBuffer, its length in
	/// lastTempGameBufferLength.
	/// </summary>
	private ScenarioGame ReadScenarioGame(ScenarioFile file, bool isMetaOnly)
	{
		if (file == null)
		{
			return null;
		}
		string path = Path.Combine(file.rootDirectory ?? string.Empty, file.filename ?? string.Empty);
		if (!File.Exists(path))
		{
			Debug.LogErrorFormat("#SCENARIO# missing file: {0}", path);
			return null;
		}

		try
		{
			SaveGameManager saveGameManager = ResourceSingleton<SaveGameManager>.Instance;
			byte[] fileBuffer = ReadFile(path);

			var scenarioGame = new ScenarioGame();
			scenarioGame.isMetaOnly = true;
			int metaEnd = scenarioGame.Deserialise(fileBuffer, 0);
			if (metaEnd < 0)
			{
				Debug.LogErrorFormat("#SCENARIO# map from a newer bundle: {0}", path);
				return null;
			}
			if (!isMetaOnly)
			{
				scenarioGame = new ScenarioGame();
				scenarioGame.isMetaOnly = false;
				int end = scenarioGame.Deserialise(fileBuffer, 0);
				if (scenarioGame.bundleVersion >= 55)
				{
					int headerLength = 1 + DataEncoder.Encode(0, new byte[16], 0);
					saveGameManager.lastTempGameBufferLength = end - metaEnd - headerLength;
				}
				scenarioGame.isMetaOnly = false;
			}
			scenarioGame.type = file.type;
			scenarioGame.filename = file.filename;
			scenarioGame.scenarioFile = file;
			return scenarioGame;
		}
		catch (Exception ex)
		{
			Debug.LogErrorFormat("#SCENARIO# could not read {0}: {1}", path, ex);
			return null;
		}
	}

	private static byte[] ReadFile(string path)
	{
		using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
		using (var deflateStream = new System.IO.Compression.DeflateStream(fileStream, System.IO.Compression.CompressionMode.Decompress))
		using (var memoryStream = new MemoryStream())
		{
			deflateStream.CopyTo(memoryStream);
			return memoryStream.ToArray();
		}
	}

	/// <summary>
	/// Writes the editor's current scenario and its game to a map file of the given kind, and
	/// returns it. A new file name loses the workshop id unless keepWorkshopId is set.
	/// </summary>
	public ScenarioGame SaveScenarioGame(ScenarioGame.Type type, Game game, string filename, bool keepWorkshopId)
	{
		ScenarioGame scenarioGame = game.editorCurrentScenarioGame;
		string fileName = filename.ToFilename() + SCENARIO_FILE_EXTENSION;

		if (!keepWorkshopId && !string.Equals(scenarioGame.filename, fileName, StringComparison.OrdinalIgnoreCase))
		{
			scenarioGame.workshopPublishedFileId = 0;
		}
		scenarioGame.type = type;
		scenarioGame.filename = fileName;
		// The title is set in the info panel; a map without one is named after its file.
		if (string.IsNullOrEmpty(scenarioGame.title))
		{
			scenarioGame.title = filename;
		}
		scenarioGame.bundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;
		scenarioGame.modifiedTimestamp = DateTime.Now;
		if (scenarioGame.createdTimestamp == default(DateTime))
		{
			scenarioGame.createdTimestamp = scenarioGame.modifiedTimestamp;
		}
		scenarioGame.isVerifiedPlayable = game.VerifyScenarioEditorMap();
		scenarioGame.RefreshBuiltInTags();
		scenarioGame.scenarioFile = new ScenarioFile
		{
			filename = fileName,
			type = type,
			timestamp = scenarioGame.modifiedTimestamp,
			rootDirectory = GetScenarioDirectory(type),
			publishedFileId = scenarioGame.workshopPublishedFileId,
		};

		// The editor game is written straight into the game buffer: its Serialise fills
		// ScenarioGame.scenarioTerrainDataBuffer with the terrain on the way, with the entity uid counter, so a game
		// played on the map gives its new entities uids past those of the map's flora and deposits.
		game.scenarioTerrainData.currentEntityUId = game.currentEntityUId;
		SaveGameManager saveGameManager = ResourceSingleton<SaveGameManager>.Instance;
		saveGameManager.lastTempGameBufferLength = game.GetSerialisation(saveGameManager.tempGameBuffer);

		WriteSave(scenarioGame);
		RefreshScenarios(type);
		return scenarioGame;
	}

	/// <summary>
	/// Writes a map whose game data is the first lastTempGameBufferLength bytes of
	/// SaveGameManager.tempGameBuffer, as left by LoadScenarioGame or SaveScenarioGame.
	/// </summary>
	public void WriteSave(ScenarioGame scenarioGame)
	{
		SaveGameManager saveGameManager = ResourceSingleton<SaveGameManager>.Instance;
		byte[] sharedBuffer = saveGameManager.tempGameBuffer;
		int gameLength = saveGameManager.lastTempGameBufferLength;

		// ScenarioGame writes the whole game buffer, so it gets one of the exact length.
		byte[] gameBuffer = new byte[gameLength];
		Array.Copy(sharedBuffer, gameBuffer, gameLength);
		saveGameManager.tempGameBuffer = gameBuffer;
		try
		{
			byte[] fileBuffer = new byte[gameLength + 16 * 1024 * 1024];
			int length = scenarioGame.GetSerialisation(fileBuffer);

			ScenarioFile file = scenarioGame.scenarioFile;
			string directory = file != null && !string.IsNullOrEmpty(file.rootDirectory) ? file.rootDirectory : GetScenarioDirectory(scenarioGame.type);
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
			string path = Path.Combine(directory, scenarioGame.filename);
			using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				SaveGameManager.Compress(fileBuffer, length, fileStream);
			}
			Debug.LogFormat("#SCENARIO# written: {0} ({1} bytes)", path, length);
		}
		finally
		{
			saveGameManager.tempGameBuffer = sharedBuffer;
		}
	}

	public void DeleteScenario(ScenarioGame scenarioGame)
	{
		if (scenarioGame == null)
		{
			return;
		}
		if (scenarioGame.scenarioFile != null)
		{
			DeleteScenario(scenarioGame.scenarioFile);
		}
		else
		{
			DeleteScenario(new ScenarioFile { filename = scenarioGame.filename, type = scenarioGame.type, rootDirectory = GetScenarioDirectory(scenarioGame.type) });
		}
	}

	public void DeleteScenario(ScenarioFile scenarioFile)
	{
		string directory = string.IsNullOrEmpty(scenarioFile.rootDirectory) ? GetScenarioDirectory(scenarioFile.type) : scenarioFile.rootDirectory;
		string path = Path.Combine(directory, scenarioFile.filename);
		if (File.Exists(path))
		{
			File.Delete(path);
		}
		RefreshScenarios(scenarioFile.type);
	}
}
