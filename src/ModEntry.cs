/*
 * Represents one installed mod and loads its folder into the running game. The folder is found
 * from the mod's kind and id. The Refresh methods read meta.json, the thumbnail and the
 * published-file marker, so edit and publish times can be compared. Load runs startup methods from
 * any DLLs, and ProcessGameSetup and ProcessMapGenerationContent each read single named files.
 * ProcessContent makes two passes over every file: the first loads JSON and CSV data into the
 * codex and shared managers, and the second loads images and asset bundles into icon, texture and
 * prefab registries. Objects instantiated from bundles are kept in a list so Unload can destroy
 * them, and static helpers convert between a plain id and a prefixed scenario id that records the
 * mod kind.
 */
using I2.Loc;
using Newtonsoft.Json;
using RoslynCSharp;
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.Experimental.Rendering;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

/// <summary>
/// type and id must be set before any method that reaches GetDirectory, since every path is built
/// from them; for Workshop and MapEmbedded entries workshopPublishedFileId also picks the folder,
/// and for Multiplayer entries multiplayerGameId does.
/// </summary>
public class ModEntry
{
	/// <summary>
	/// Read from meta.json with Unity's JsonUtility, which fills public fields by name, and written
	/// with Json.NET when the file is missing.
	/// </summary>
	[Serializable]
	public class MetaData
	{
		public string title = "";

		public string description = "";

		public string version = "";

		/// <summary>
		/// versionBundle and version are copied into the workshop metadata string by
		/// GenerateWorkshopMetadata.
		/// </summary>
		public int versionBundle;
	}
	/// <summary>
	/// Picks where the mod's folder lives in GetDirectory and which prefix its scenario id carries;
	/// an id with no known prefix maps back to Local.
	/// </summary>
	public enum Type
    {
        Local = 0,
        Workshop = 1,
        Core = 2,
        MapEmbedded = 3,
        Multiplayer = 4
    }

	/// <summary>
	/// Used as the SerializationBinder whenever mod JSON is read with TypeNameHandling.Auto, where
	/// a file may name the concrete type of a field in a $type property.
	/// </summary>
	private class ModTypeBinder : Newtonsoft.Json.Serialization.DefaultSerializationBinder
	{
		/// <summary>
		/// Resolves the name through the default binder first, then throws unless the result exists
		/// and is defined in the same assembly as ModEntry, so a $type pointing into any other
		/// assembly fails the whole file; every caller catches that and logs it.
		/// </summary>
		public override System.Type BindToType(string assemblyName, string typeName)
		{
			var boundType = base.BindToType(assemblyName, typeName);
			if (boundType == null || boundType.Assembly != typeof(ModEntry).Assembly)
			{
				throw new JsonSerializationException("Type not allowed in mod data: " + typeName);
			}

			return boundType;
		}
	}

	public Type type;

	public MetaData metaData;

	/// <summary>
	/// Null when the folder has neither thumbnail.jpg nor thumbnail.png; set by RefreshThumbnail.
	/// </summary>
	public Texture2D thumbnail;

	/// <summary>
	/// Zero means not published, as IsPublished reads it; for Workshop and MapEmbedded entries it
	/// also selects the folder in GetDirectory.
	/// </summary>
	public ulong workshopPublishedFileId;

	public bool isValidBundle;

	/// <summary>
	/// Used only for Multiplayer entries, as the per-game subfolder under the multiplayer folder.
	/// </summary>
	public string multiplayerGameId;

	public byte workshopVisibility;

	/// <summary>
	/// Starts with the single tag "Mod".
	/// </summary>
	public List<string> workshopTags = new List<string>
	{
		"Mod"
	};

	/// <summary>
	/// For Local and Core mods this is the folder name; for Multiplayer entries it may carry a
	/// scenario-id prefix, which GetDirectory strips.
	/// </summary>
	public string id;

	/// <summary>
	/// Script domain created by LoadDLL; each call replaces it, so UnloadDLL acts on the domain of
	/// the last DLL loaded.
	/// </summary>
	private ScriptDomain dom;

	/// <summary>
	/// Every object instantiated from this mod's asset bundles, kept so Unload can destroy them;
	/// ProcessCodexStage2 also deactivates and moves the whole list after each bundle it loads.
	/// </summary>
	private List<GameObject> instantiatedGameObjects = new List<GameObject>();

	/// <summary>
	/// Write time of PublishedFileId.txt, set by RefreshPublishedState.
	/// </summary>
	public DateTime lastPublishedDateTime;

	/// <summary>
	/// Newest write time among the mod's files, compared with lastPublishedDateTime in
	/// HasUnpublishedChanges.
	/// </summary>
	public DateTime lastUpdatedDateTime;

	/// <summary>
	/// Order matters: RefreshMeta may create meta.json and set lastUpdatedDateTime to now, but the
	/// value is then reset to MinValue and rebuilt from file times, so a freshly written meta.json
	/// counts through its own write time.
	/// </summary>
	public void RefreshAll()
	{
		RefreshPublishedState();
		RefreshMeta();
		RefreshThumbnail();
		lastUpdatedDateTime = DateTime.MinValue;
		// Only Local and Core mods get a directory here; for other kinds the string stays empty,
		// the scan is skipped and lastUpdatedDateTime stays MinValue, so HasUnpublishedChanges
		// returns false for them.
		var modDirectory = "";
		if (type == Type.Local)
		{
			var localModDirectory = ResourceSingleton<ModManager>.Instance.GetLocalModDirectory();
			modDirectory = Path.Combine(localModDirectory, id);
		}
		else if (type == Type.Core)
		{
			var coreModDirectory = ResourceSingleton<ModManager>.Instance.GetCoreModDirectory();
			modDirectory = Path.Combine(coreModDirectory, id);
		}

		if (!string.IsNullOrEmpty(modDirectory))
		{
			// Only top-level files count; files in subfolders never move the timestamp.
			var files = Directory.GetFiles(modDirectory);
			for (var i = 0; i < files.Length; i++)
			{
				var path = files[i];
				// Excluded because lastPublishedDateTime is taken from this file's write time;
				// counting it here too would make any rewrite of it look like an unpublished
				// change.
				if (Path.GetFileName(path) == "PublishedFileId.txt")
				{
					continue;
				}

				// Example: files written at 10:00 and 10:05 UTC give 10:05; if PublishedFileId.txt
				// is dated 10:03, HasUnpublishedChanges then returns true.
				var lastWriteTimeUtc = File.GetLastWriteTimeUtc(path);
				if (lastWriteTimeUtc > lastUpdatedDateTime)
				{
					lastUpdatedDateTime = lastWriteTimeUtc;
				}
			}
		}
	}

	/// <summary>
	/// Returns an empty string for every kind except Workshop; otherwise the owner id from the
	/// WorkshopManager details for workshopPublishedFileId is wrapped in a CSteamID and resolved to
	/// a persona name through SteamFriends.
	/// </summary>
	public string GetCreatorName()
	{
		if (type != Type.Workshop)
		{
			return "";
		}

		return SteamFriends.GetFriendPersonaName(new CSteamID(ResourceSingleton<WorkshopManager>.Instance.GetDetails(workshopPublishedFileId).m_ulSteamIDOwner));
	}

	/// <summary>
	/// Only Local mods keep a PublishedFileId.txt; other kinds return at once with their published
	/// id untouched.
	/// </summary>
	public void RefreshPublishedState()
	{
		if (type != Type.Local)
		{
			return;
		}

		var publishedFileIdPath = Path.Combine(GetDirectory(), "PublishedFileId.txt");
		// Reset first so a missing file reads as unpublished; ulong.TryParse also writes 0 when
		// the text is not a number, such as an empty file or stray text.
		workshopPublishedFileId = 0uL;
		if (File.Exists(publishedFileIdPath))
		{
			// lastPublishedDateTime is only updated when the file exists.
			lastPublishedDateTime = File.GetLastWriteTimeUtc(publishedFileIdPath);
			ulong.TryParse(File.ReadAllText(publishedFileIdPath), out workshopPublishedFileId);
		}
	}

	/// <summary>
	/// If meta.json exists it is parsed and the method returns whether parsing worked or not; a
	/// parse exception is logged with the folder, and metaData keeps its earlier value.
	/// </summary>
	public void RefreshMeta()
	{
		var metaPath = Path.Combine(GetDirectory(), "meta.json");
		if (System.IO.File.Exists(metaPath))
		{
			try
			{
				metaData = JsonUtility.FromJson<MetaData>(System.IO.File.ReadAllText(metaPath));
				return;
			}
			catch (Exception ex)
			{
				Debug.LogErrorFormat("#MOD# Error parsing meta.json in {1}: {0}", ex, GetDirectory());
				return;
			}
		}

		// Only reached when meta.json is missing: a default record titled after the folder name is
		// written out as indented JSON.
		var settings = new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore
		};
		metaData = new MetaData
		{
			title = new DirectoryInfo(GetDirectory()).Name,
			description = "<add your mod description here>",
			version = "1.0",
			versionBundle = 1
		};
		var contents = JsonConvert.SerializeObject(metaData, Formatting.Indented, settings);
		using (StreamWriter streamWriter = File.CreateText(metaPath))
		{
			streamWriter.Write(contents);
			streamWriter.Close();
		}

		// Marks the mod as changed since its last publish; RefreshAll overwrites this value
		// afterwards from the file times.
		lastUpdatedDateTime = DateTime.UtcNow;
	}

	/// <summary>
	/// thumbnail.jpg wins over thumbnail.png when both exist; with neither, thumbnail is left null.
	/// </summary>
	public void RefreshThumbnail()
	{
		var directory = GetDirectory();
		var jpgPath = Path.Combine(directory, "thumbnail.jpg");
		var pngPath = Path.Combine(directory, "thumbnail.png");
		thumbnail = null;
		if (File.Exists(jpgPath))
		{
			// The 2x2 size is a placeholder; LoadImage resizes the texture to the image's real
			// size.
			thumbnail = new Texture2D(2, 2);
			ImageConversion.LoadImage(thumbnail, File.ReadAllBytes(jpgPath));
		}
		else if (File.Exists(pngPath))
		{
			thumbnail = new Texture2D(2, 2);
			ImageConversion.LoadImage(thumbnail, File.ReadAllBytes(pngPath));
		}
	}

	/// <summary>
	/// Loads every .dll directly in the mod folder, not in subfolders, with the extension matched
	/// case-insensitively; files are taken in Directory.GetFiles order, unsorted. Always returns 0.
	/// </summary>
	public int Load()
	{
		var files = Directory.GetFiles(GetDirectory());
		Debug.LogFormat("GetDirectory(): {0}", GetDirectory());
		Debug.LogFormat("files: {0}", files.Length);
		for (var i = 0; i < files.Length; i++)
		{
			var path = files[i];
			if (Path.GetExtension(path).ToLowerInvariant() == ".dll")
			{
				Debug.Log("#MOD DLL# " + id + " loading... " + path);
				// Each DLL is wrapped on its own, so a failure to load one, or an exception thrown
				// by its startup methods, is logged and the next DLL is still tried.
				try
				{
					LoadDLL(path);
				}
				catch (Exception ex)
				{
					Debug.LogError("Exception:" + ex.Message);
				}
			}
		}

		return 0;
	}

	/// <summary>
	/// Creates a fresh script domain named by GetUniqueId, loads the assembly under the
	/// settings-driven security mode, then runs its startup hooks; returns false without running
	/// anything if the load is refused.
	/// </summary>
	public bool LoadDLL(string filePath)
	{
		dom = ScriptDomain.CreateDomain(GetUniqueId(), true, true, null);
		var flags = ScriptSecurityMode.UseSettings;
		if (!dom.TryLoadAssembly(filePath, out var assembly, flags))
		{
			return false;
		}

		// Startup hooks are public methods, since GetMethods returns only public ones, declared on
		// class types, static, and carrying StaticConstructorOnStartup directly. Invoke passes no
		// arguments, so a hook with parameters throws TargetParameterCountException, and an
		// exception inside a hook arrives wrapped in TargetInvocationException; either reaches
		// Load's catch and skips the remaining hooks of that DLL.
		var startupMethods = (from x in assembly.SystemAssembly.GetTypes().Where((System.Type x) => x.IsClass).SelectMany((System.Type x) => x.GetMethods())
			where x.GetCustomAttributes(typeof(StaticConstructorOnStartup), inherit: false).FirstOrDefault() != null
			select x).Where((MethodInfo x) => x.IsStatic).ToArray();
		// Logs each type's full name and namespace.
		System.Type[] types = assembly.SystemAssembly.GetTypes();
		for (var i = 0; i < types.Length; i++)
		{
			var type = types[i];
			Debug.LogFormat("type1: {0}, NS: {1}", type.FullName, type.Namespace);
		}

		Debug.Log("DLL LOADED - methods:" + startupMethods.Length);
		// Hooks run in the order reflection returned them, which is not a defined order.
		foreach (var methodInfo in startupMethods)
		{
			methodInfo.Invoke(null, null);
		}

		return true;
	}

	/// <summary>
	/// Requires LoadDLL to have created dom first; otherwise dom is null and this throws.
	/// </summary>
	public void UnloadDLL()
	{
		AppDomain.Unload(dom.SandboxDomain);
	}

	/// <summary>
	/// Walks the list from the end so objects are destroyed in reverse creation order, then empties
	/// it; Object.Destroy takes effect at the end of the frame, not at once.
	/// </summary>
	public void Unload()
	{
		var index = instantiatedGameObjects.Count;
		while (index-- > 0)
		{
			UnityEngine.Object.Destroy(instantiatedGameObjects[index]);
		}

		instantiatedGameObjects.Clear();
	}

	/// <summary>
	/// Local and Core use a subfolder named id under the manager's folder; Workshop uses the
	/// workshop item folder itself, while MapEmbedded uses a subfolder named id inside it.
	/// Multiplayer resolves folder/multiplayerGameId/mods/id with the prefix stripped, e.g. id
	/// "**Core_abc" gives ".../mods/abc". Any other kind gives an empty string.
	/// </summary>
	public string GetDirectory()
	{
		switch (type)
		{
			case Type.Local:
				{
					var localModDirectory = ResourceSingleton<ModManager>.Instance.GetLocalModDirectory();
					return Path.Combine(localModDirectory, id);
				}
			case Type.Core:
				{
					var coreModDirectory = ResourceSingleton<ModManager>.Instance.GetCoreModDirectory();
					return Path.Combine(coreModDirectory, id);
				}
			case Type.Workshop:
				{
					var workshopFolder = ResourceSingleton<WorkshopManager>.Instance.GetWorkshopFolder(workshopPublishedFileId);
					return workshopFolder;
				}
			case Type.MapEmbedded:
				{
					var workshopFolder = ResourceSingleton<WorkshopManager>.Instance.GetWorkshopFolder(workshopPublishedFileId);
					return Path.Combine(workshopFolder, id);
				}
			case Type.Multiplayer:
				{
					var folder = ResourceSingleton<MultiplayerManager>.Instance.GetFolder();
					return Path.Combine(folder, multiplayerGameId, "mods", GetIdFromScenarioDataUniqueId(id));
				}
			default:
				return "";
		}
	}

	/// <summary>
	/// Handles only map_generation.json and translations.csv at the top of the folder; names are
	/// matched case-insensitively and other files are ignored.
	/// </summary>
	public void ProcessMapGenerationContent()
	{
		var files = Directory.GetFiles(GetDirectory());
		// Sorted case-insensitively so the processing order does not depend on the file system.
		Array.Sort(files, StringComparer.InvariantCultureIgnoreCase);
		foreach (var filePath in files)
		{
			var fileName = Path.GetFileName(filePath);

			switch (fileName.ToLowerInvariant())
			{
				case "map_generation.json":
					try
					{
						// The binder limits $type names in the file to this assembly's types; on
						// any failure the error is logged and the previous active spec stays.
						var mapGenerationSpec = JsonConvert.DeserializeObject<MapGenerationSpec>(File.ReadAllText(filePath), new JsonSerializerSettings
						{
							TypeNameHandling = TypeNameHandling.Auto,
							SerializationBinder = new ModTypeBinder()
						});
						CoreManager.instance.activeMapGenerationSpec = mapGenerationSpec;
						Debug.LogFormat("#MOD# .... loaded map generation spec");
					}
					catch (Exception ex)
					{
						Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
					}

					break;
				case "translations.csv":
					{
						// Merges the CSV into the first localisation source with an empty category
						// and a comma separator, then re-localises everything so texts already on
						// screen pick up the new terms.
						var importResult = LocalizationManager.Sources[0].Import_CSV(string.Empty, File.ReadAllText(filePath), eSpreadsheetUpdateMode.Merge, ',');
						Debug.LogFormat("#MOD# .... imported localisation data:" + importResult);
						LocalizationManager.LocalizeAll(true);
						break;
					}
			}
		}
	}

	/// <summary>
	/// Imports only the first translations.csv found in the top folder, in unsorted directory
	/// order, and returns true when one was imported; unlike ProcessContent it does not call
	/// LocalizeAll, so on-screen texts are not refreshed here.
	/// </summary>
	public bool TryLoadTranslationCSV()
	{
		var files = Directory.GetFiles(GetDirectory());
		foreach (var filePath in files)
		{
			if (Path.GetFileName(filePath).ToLowerInvariant() == "translations.csv")
			{
				LocalizationManager.Sources[0].Import_CSV(string.Empty, File.ReadAllText(filePath), eSpreadsheetUpdateMode.Merge, ',');
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Reads translations.csv line by line and copies entity name terms into customNameDict,
	/// overwriting existing keys, so a later line with the same key wins.
	/// </summary>
	public void ProcessCustomEntityNames(ref Dictionary<string, string> customNameDict)
	{
		var path = Path.Combine(GetDirectory(), "translations.csv");
		if (!File.Exists(path))
		{
			return;
		}

		using (StreamReader streamReader = new StreamReader(path))
		{
			string line;
			while ((line = streamReader.ReadLine()) != null)
			{
				// Only terms whose key starts with one of these five prefixes are kept; the match
				// is case-sensitive, so a line starting "building" is skipped.
				if (!line.StartsWith("Building") && !line.StartsWith("Item") && !line.StartsWith("Tech") && !line.StartsWith("Structure") && !line.StartsWith("Flora"))
				{
					continue;
				}

				// Columns are split on every comma with no CSV quoting rules, and the fourth
				// column is taken as the name. Example: "Building_5_Name,Text,,Sawmill" stores
				// "Sawmill" under "Building_5_Name"; a key ending "_Desc" fails the suffix test,
				// and a line with fewer than four columns is skipped.
				var columns = line.Split(",");
				if (columns.Length >= 4)
				{
					var termKey = columns[0];
					if (!termKey.EndsWith("_Name") && !termKey.EndsWith("_Plural"))
					{
						continue;
					}

					customNameDict[termKey] = columns[3];
				}
			}
		}
	}

	/// <summary>
	/// Only players.json in the top folder is read; if it fails to parse, the error is logged and
	/// game.playerOverridesInfo is left as it was.
	/// </summary>
	public void ProcessGameSetup(Game game)
	{
		var files = Directory.GetFiles(GetDirectory());
		Array.Sort(files, StringComparer.InvariantCultureIgnoreCase);
		foreach (var filePath in files)
		{
			if (Path.GetFileName(filePath).ToLower() == "players.json")
			{
				try
				{
					var playerOverridesInfo = JsonConvert.DeserializeObject<PlayerOverridesInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					game.playerOverridesInfo = playerOverridesInfo;
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}
			}
		}
	}

	/// <summary>
	/// Runs the data pass and then the asset pass over the same files, each collecting names it
	/// could not use. A name is logged only if both passes left it: "building_3.png" is unhandled
	/// by stage 1 but used by stage 2, so it is not reported, while "notes.docx" lands in both sets
	/// and is logged. Files stage 1 skips on purpose, such as meta.json and readme files, never
	/// enter its set, so they are never logged.
	/// </summary>
	public void ProcessContent(Codex codex)
	{
		Debug.LogFormat("#MOD# Processing content for mod: {0}", id);
		var stage1UnprocessedFilenames = new HashSet<string>();
		var stage2UnprocessedFilenames = new HashSet<string>();
		ProcessCodexStage1(codex, ref stage1UnprocessedFilenames);
		ProcessCodexStage2(ref stage2UnprocessedFilenames);
		codex.GetBuildings();
		var unprocessedByBoth = new List<string>();
		foreach (var fileName in stage1UnprocessedFilenames)
		{
			if (stage2UnprocessedFilenames.Contains(fileName))
			{
				unprocessedByBoth.Add(fileName);
			}
		}

		// Sorted so the error log lists names in a stable order.
		unprocessedByBoth.Sort();
		foreach (var fileName in unprocessedByBoth)
		{
			Debug.LogErrorFormat("#MOD# Unprocessed file: {0}", fileName);
		}
	}

	/// <summary>
	/// Walks every file under the mod folder, subfolders included, in case-insensitive path order,
	/// and dispatches on the lower-cased file name alone, so the same name in two subfolders is
	/// processed twice. Each file is parsed in its own try block, so one bad file is logged and the
	/// walk goes on.
	/// </summary>
	private void ProcessCodexStage1(Codex codex, ref HashSet<string> unprocessedFilenames)
	{
		var files = Directory.GetFiles(GetDirectory(), "*.*", SearchOption.AllDirectories);
		// Sorting also fixes the order of overrides within a folder: "all_buildings.json" is
		// applied before "buildings.json".
		Array.Sort(files, StringComparer.InvariantCultureIgnoreCase);
		foreach (var filePath in files)
		{
			var fileName = Path.GetFileName(filePath);
			var lowerFileName = fileName.ToLower();
			var extension = Path.GetExtension(filePath).ToLower();
			// Files read elsewhere or kept only for information are skipped without being marked
			// unprocessed.
			if (lowerFileName == "meta.json" || lowerFileName == "publishedfileid.txt" || lowerFileName == "thumbnail.png" || lowerFileName == "thumbnail.jpg" || lowerFileName == "readme.md" || lowerFileName == "readme.txt" || lowerFileName == "players.json")
			{
				continue;
			}

			// Each collection file adds its entries to the codex first and applies its list of
			// disabled ids afterwards.
			if (lowerFileName == "animals.json" || lowerFileName == "all_animals.json")
			{
				try
				{
					var animalsOverrideInfo = JsonConvert.DeserializeObject<AnimalsOverrideInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.ANIMAL, animalsOverrideInfo.animals);
					codex.RemoveEntityRange(EntityInfo.Type.ANIMAL, animalsOverrideInfo.disabledAnimalIds);
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "boats.json" || lowerFileName == "all_boats.json")
			{
				try
				{
					var boatsOverrideInfo = JsonConvert.DeserializeObject<BoatsOverrideInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.BOAT, boatsOverrideInfo.boats);
					codex.RemoveEntityRange(EntityInfo.Type.BOAT, boatsOverrideInfo.disabledBoatIds);
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "trains.json" || lowerFileName == "all_trains.json")
			{
				try
				{
					var trainsOverrideInfo = JsonConvert.DeserializeObject<TrainsOverrideInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.TRAIN, trainsOverrideInfo.trains);
					codex.RemoveEntityRange(EntityInfo.Type.TRAIN, trainsOverrideInfo.disabledTrainIds);
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "resources.json" || lowerFileName == "all_resources.json")
			{
				try
				{

					var resourcesOverrideInfo = JsonConvert.DeserializeObject<ResourcesOverrideInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.RESOURCE, resourcesOverrideInfo.resources);
					codex.RemoveEntityRange(EntityInfo.Type.RESOURCE, resourcesOverrideInfo.disabledResourceIds);
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "units.json" || lowerFileName == "all_units.json")
			{
				try
				{
					var unitsOverrideInfo = JsonConvert.DeserializeObject<UnitsOverrideInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.UNIT, unitsOverrideInfo.units);
					codex.RemoveEntityRange(EntityInfo.Type.UNIT, unitsOverrideInfo.disabledUnitIds);
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "natural_resources.json" || lowerFileName == "all_naturalresources.json")
			{
				try
				{
					Debug.Log("  PRE  codex.natres:" + codex.GetNaturalResources().PrintList());
					// This file is parsed with default Json.NET settings, without the binder, and
					// the natural resource list is logged before and after the change.
					var naturalResourcesOverrideInfo = JsonConvert.DeserializeObject<NaturalResourcesOverrideInfo>(File.ReadAllText(filePath));
					codex.AddEntityRange(EntityInfo.Type.NATURAL_RESOURCE, naturalResourcesOverrideInfo.naturalResources);
					codex.RemoveEntityRange(EntityInfo.Type.NATURAL_RESOURCE, naturalResourcesOverrideInfo.disabledNaturalResourceIds);

					Debug.Log("  POST  codex.natres:" + codex.GetNaturalResources().PrintList());
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}
				continue;
			}

			if (lowerFileName == "techs.json" || lowerFileName == "all_techs.json")
			{
				try
				{
					var techsOverrideInfo = JsonConvert.DeserializeObject<TechsOverrideInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					// Techs use the codex's tech methods rather than entity ranges; preresearched
					// ids are added between the additions and the removals.
					codex.AddTechRange(techsOverrideInfo.techs);
					codex.AddPreresearchedTechIds(techsOverrideInfo.preresearchedTechIds);
					codex.RemoveTechRange(techsOverrideInfo.disabledTechIds);
					Debug.Log("  POST  techsInfo:" + techsOverrideInfo.techs.PrintList());
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "buildings.json" || lowerFileName == "all_buildings.json")
			{
				try
				{
					var buildingsOverrideInfo = JsonConvert.DeserializeObject<BuildingsOverrideInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.BUILDING, buildingsOverrideInfo.buildings);
					codex.RemoveEntityRange(EntityInfo.Type.BUILDING, buildingsOverrideInfo.disabledBuildingIds);
					// Marks listed buildings available after the additions and removals; the id is
					// cast to byte, which keeps only its low eight bits, and ids not found in the
					// codex are passed over.
					foreach (var type in buildingsOverrideInfo.enabledBuildingIds)
					{
						if (codex.TryGetByTypeId<BuildingInfo>(EntityInfo.Type.BUILDING, (byte)type, out var info))
						{
							info.isAvailable = true;
						}
					}
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "structures.json" || lowerFileName == "all_structures.json")
			{
				try
				{
					var structuresOverrideInfo = JsonConvert.DeserializeObject<StructuresOverrideInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.STRUCTURE, structuresOverrideInfo.structures);
					codex.RemoveEntityRange(EntityInfo.Type.STRUCTURE, structuresOverrideInfo.disabledStructureIds);
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "flora.json" || lowerFileName == "all_flora.json")
			{
				try
				{
					var floraOverrideInfo = JsonConvert.DeserializeObject<FloraOverrideInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.FLORA, floraOverrideInfo.flora);
					codex.RemoveEntityRange(EntityInfo.Type.FLORA, floraOverrideInfo.disabledFloraIds);
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "projectiles.json" || lowerFileName == "all_projectiles.json")
			{
				try
				{
					var projectilesOverrideInfo = JsonConvert.DeserializeObject<ProjectilesOverrideInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.PROJECTILE, projectilesOverrideInfo.projectiles);
					codex.RemoveEntityRange(EntityInfo.Type.PROJECTILE, projectilesOverrideInfo.disabledProjectileIds);
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			// Land routes, bridges and road bridges are only added; these files carry no disabled
			// list.
			if (lowerFileName == "land_routes.json" || lowerFileName == "all_landroutes.json")
			{
				try
				{
					var landRoutesOverrideInfo = JsonConvert.DeserializeObject<LandRoutesOverrideInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.LAND_ROUTE, landRoutesOverrideInfo.landRoutes);
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "bridges.json" || lowerFileName == "all_bridges.json")
			{
				try
				{
					var bridgesOverrideInfo = JsonConvert.DeserializeObject<BridgesOverrideInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.BRIDGE, bridgesOverrideInfo.bridges);
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "roadbridges.json" || lowerFileName == "all_roadbridges.json")
			{
				try
				{
					var roadBridgesOverrideInfo = JsonConvert.DeserializeObject<RoadBridgesOverrideInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.ROAD_BRIDGE, roadBridgesOverrideInfo.roadBridges);
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			// The market, expeditions, global, terrain and player files each replace a whole codex
			// section and are parsed with default Json.NET settings; with several such files, the
			// last in sort order wins.
			if (lowerFileName == "market.json")
			{
				try
				{
					var marketInfo = JsonConvert.DeserializeObject<MarketInfo>(File.ReadAllText(filePath));
					codex.marketInfo = marketInfo;
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "expeditions.json")
			{
				try
				{
					var portExpeditionsInfo = JsonConvert.DeserializeObject<PortExpeditionsInfo>(File.ReadAllText(filePath));
					codex.portExpeditionsInfo = portExpeditionsInfo;
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "global.json")
			{
				try
				{
					var globalInfo = JsonConvert.DeserializeObject<GlobalInfo>(File.ReadAllText(filePath));
					codex.globalInfo = globalInfo;
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "terrain.json")
			{
				try
				{
					var terrainInfo = JsonConvert.DeserializeObject<TerrainInfo>(File.ReadAllText(filePath));
					codex.terrainInfo = terrainInfo;
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "player.json")
			{
				try
				{
					var playerInfo = JsonConvert.DeserializeObject<PlayerInfo>(File.ReadAllText(filePath));
					codex.playerInfo = playerInfo;
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			// Same handling as in ProcessMapGenerationContent.
			if (lowerFileName == "map_generation.json")
			{
				try
				{
					var mapGenerationSpec = JsonConvert.DeserializeObject<MapGenerationSpec>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					CoreManager.instance.activeMapGenerationSpec = mapGenerationSpec;
					Debug.LogFormat("#MOD# .... loaded map generation spec");
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "ui.json")
			{
				try
				{
					var uiOverrideInfo = JsonConvert.DeserializeObject<UIOverrideInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					// Each ui.json section is applied only when present. Building weightings are
					// appended, so several mods add up, while the other sections replace earlier
					// values.
					var constructionGridBuildingIds = uiOverrideInfo.constructionGridBuildingIds;
					if (constructionGridBuildingIds != null)
					{
						ConstructionBuildingGridUI.SetCustomBuildings(constructionGridBuildingIds);
					}

					if (uiOverrideInfo.buildCategorySpec != null)
					{
						ResourceSingleton<UISettingsManager>.Instance.customGlobalBuildCategorySpec = uiOverrideInfo.buildCategorySpec;
					}

					if (uiOverrideInfo.globalStorageUISpec != null)
					{
						ResourceSingleton<UISettingsManager>.Instance.customGlobalStorageUISpec = uiOverrideInfo.globalStorageUISpec;
					}

					if (uiOverrideInfo.buildingWeightingsSpec != null)
					{
						ResourceSingleton<UISettingsManager>.Instance.customBuildingWeightingsSpecs.Add(uiOverrideInfo.buildingWeightingsSpec);
					}

					// This flag can only be switched on here; a false value leaves the setting as
					// it was.
					if (uiOverrideInfo.isRailTunnelsEnabled)
					{
						ResourceSingleton<UISettingsManager>.Instance.customIsRailTunnelsEnabled = true;
					}

					var techCategoryOrderIds = uiOverrideInfo.techCategoryOrderIds;
					if (techCategoryOrderIds != null)
					{
						TechResearchOverview2PanelUI.SetTechCategoryOrder(techCategoryOrderIds);
					}
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (lowerFileName == "render.json")
			{
				try
				{
					var renderOverrideInfo = JsonConvert.DeserializeObject<RenderOverrideInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					// Render lists in GlobalAssetManager are created on first use and then
					// appended to, so specs from several mods accumulate; the two field render
					// dictionaries are replaced whole.
					var structureDynamicFloorSpecs = renderOverrideInfo.structureDynamicFloorSpecs;
					if (structureDynamicFloorSpecs != null)
					{
						foreach (var structureDynamicSpec in structureDynamicFloorSpecs)
						{
							if (ResourceSingleton<GlobalAssetManager>.Instance.customStructureDynamicSpecs == null)
							{
								ResourceSingleton<GlobalAssetManager>.Instance.customStructureDynamicSpecs = new List<GlobalAssetManager.StructureDynamicSpec>();
							}

							ResourceSingleton<GlobalAssetManager>.Instance.customStructureDynamicSpecs.Add(structureDynamicSpec);
						}
					}

					var treeFieldRenderSpecDict = renderOverrideInfo.treeFieldRenderSpecDict;
					if (treeFieldRenderSpecDict != null)
					{
						ResourceSingleton<GlobalAssetManager>.Instance.customTreeFieldRenderScaleRangeDict = treeFieldRenderSpecDict;
					}

					var plantableFieldRenderSpecDict = renderOverrideInfo.plantableFieldRenderSpecDict;
					if (plantableFieldRenderSpecDict != null)
					{
						ResourceSingleton<GlobalAssetManager>.Instance.customPlantableFieldRenderScaleRangeDict = plantableFieldRenderSpecDict;
					}

					var terrainTypeColorsSpecs = renderOverrideInfo.terrainTypeColorsSpecs;
					if (terrainTypeColorsSpecs != null)
					{
						foreach (var terrainTypeColorsSpec in terrainTypeColorsSpecs)
						{
							if (ResourceSingleton<GlobalAssetManager>.Instance.customTerrainTypeColourRefs == null)
							{
								ResourceSingleton<GlobalAssetManager>.Instance.customTerrainTypeColourRefs = new List<GlobalAssetManager.TerrainTypeColourRef>();
							}

							// Colours arrive as strings and are converted with ToColor; detail id
							// lists are copied into new lists.
							ResourceSingleton<GlobalAssetManager>.Instance.customTerrainTypeColourRefs.Add(new GlobalAssetManager.TerrainTypeColourRef
							{
								terrainId = terrainTypeColorsSpec.terrainId,
								color = terrainTypeColorsSpec.color.ToColor()
							});
						}
					}

					var terrainTypeDetailSpecs = renderOverrideInfo.terrainTypeDetailSpecs;
					if (terrainTypeDetailSpecs != null)
					{
						foreach (var terrainTypeDetailSpec in terrainTypeDetailSpecs)
						{
							if (ResourceSingleton<GlobalAssetManager>.Instance.customTerrainTypeDetailSpecs == null)
							{
								ResourceSingleton<GlobalAssetManager>.Instance.customTerrainTypeDetailSpecs = new List<GlobalAssetManager.TerrainTypeDetailSpec>();
							}

							ResourceSingleton<GlobalAssetManager>.Instance.customTerrainTypeDetailSpecs.Add(new GlobalAssetManager.TerrainTypeDetailSpec
							{
								terrainId = terrainTypeDetailSpec.terrainId,
								frequency = terrainTypeDetailSpec.frequency,
								detailIds = new List<TerrainDetailId>(terrainTypeDetailSpec.detailIds)
							});
						}
					}

					var floorColliderUnitIdSpecs = renderOverrideInfo.floorColliderUnitIdSpecs;
					if (floorColliderUnitIdSpecs != null)
					{
						foreach (var floorColliderUnitIdSpec in floorColliderUnitIdSpecs)
						{
							if (ResourceSingleton<GlobalAssetManager>.Instance.customFloorColliderUnitIdSpecs == null)
							{
								ResourceSingleton<GlobalAssetManager>.Instance.customFloorColliderUnitIdSpecs = new List<GlobalAssetManager.UnitIdFloorColliderSpec>();
							}

							ResourceSingleton<GlobalAssetManager>.Instance.customFloorColliderUnitIdSpecs.Add(floorColliderUnitIdSpec);
						}
					}

					var floorColliderUtilityUnitSpecificBuildingIdSpecs = renderOverrideInfo.floorColliderUtilityUnitSpecificBuildingIdSpecs;
					if (floorColliderUtilityUnitSpecificBuildingIdSpecs != null)
					{
						foreach (var floorColliderUtilityUnitSpecificBuildingIdSpec in floorColliderUtilityUnitSpecificBuildingIdSpecs)
						{
							if (ResourceSingleton<GlobalAssetManager>.Instance.customFloorColliderUtilityUnitSpecificBuildingIdSpecs == null)
							{
								ResourceSingleton<GlobalAssetManager>.Instance.customFloorColliderUtilityUnitSpecificBuildingIdSpecs = new List<GlobalAssetManager.BuildingIdUtilityUnitFloorColliderSpec>();
							}

							ResourceSingleton<GlobalAssetManager>.Instance.customFloorColliderUtilityUnitSpecificBuildingIdSpecs.Add(floorColliderUtilityUnitSpecificBuildingIdSpec);
						}
					}

					// Assigned even when the file leaves it out, so whatever the parsed object
					// holds overwrites any earlier setting; the foam colour is set only for a
					// non-empty string.
					ResourceSingleton<GlobalAssetManager>.Instance.customTerrainDetailDarkness = renderOverrideInfo.detailDarkness;
					if (!string.IsNullOrEmpty(renderOverrideInfo.waterFoamColor))
					{
						ResourceSingleton<GlobalAssetManager>.Instance.customWaterFoamColor = renderOverrideInfo.waterFoamColor.ToColor();
					}
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			// Unlike the JSON entries, this import and the bot name list have no try block, so an
			// exception here leaves ProcessCodexStage1 and ends the walk.
			if (lowerFileName == "translations.csv")
			{
				var importResult = LocalizationManager.Sources[0].Import_CSV(string.Empty, File.ReadAllText(filePath), eSpreadsheetUpdateMode.Merge, ',');
				Debug.Log("#MOD# .... result:" + importResult);
				LocalizationManager.LocalizeAll(true);
				continue;
			}

			if (lowerFileName == "bot_names.txt")
			{
				// Every line, blank ones included, becomes the bot name list, replacing any
				// earlier one.
				var lines = File.ReadAllLines(filePath);
				ResourceSingleton<NameGenerator>.Instance.SetNameList(lines);
				continue;
			}

			// Files not matched by name are dispatched by extension: .meta and .cs are skipped
			// silently, .json goes by the part before the first underscore, and anything else is
			// marked unprocessed for stage 2 to try.
			switch (extension)
			{
				case ".meta":
				case ".cs":
					continue;
				case ".json":
					// Single-entity files are named kind_anything.json, e.g. "building_42.json"
					// gives "building" and adds one BuildingInfo; "land_x.json" gives "land",
					// matches nothing and is marked unprocessed. Names caught above, like
					// "all_buildings.json", never reach this switch.
					switch (lowerFileName.Split('_')[0])
					{
						case "animal":
							try
							{
								// Each file holds exactly one entity; a parse or add failure is
								// logged and the walk continues.
								var info = JsonConvert.DeserializeObject<AnimalInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.ANIMAL, info);
							}
							catch (Exception ex)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
							}
							continue;
						case "boat":
							try
							{
								var info = JsonConvert.DeserializeObject<BoatInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.BOAT, info);
							}
							catch (Exception ex)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
							}
							continue;
						case "bridge":
							try
							{
								var info = JsonConvert.DeserializeObject<BridgeInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.BRIDGE, info);
							}
							catch (Exception ex)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
							}
							continue;
						case "building":
							try
							{
								var info = JsonConvert.DeserializeObject<BuildingInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.BUILDING, info);
							}
							catch (Exception ex)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
							}
							continue;
						case "flora":
							try
							{
								var info = JsonConvert.DeserializeObject<FloraInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.FLORA, info);
							}
							catch (Exception ex)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
							}
							continue;
						case "landroute":
							try
							{
								var info = JsonConvert.DeserializeObject<LandRouteInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.LAND_ROUTE, info);
							}
							catch (Exception ex)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
							}
							continue;
						case "naturalresource":
							try
							{
								var info = JsonConvert.DeserializeObject<NaturalResourceInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.NATURAL_RESOURCE, info);
							}
							catch (Exception ex)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
							}
							continue;
						case "projectile":
							try
							{
								var info = JsonConvert.DeserializeObject<ProjectileInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.PROJECTILE, info);
							}
							catch (Exception ex)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
							}
							continue;
						case "resource":
							try
							{
								var info = JsonConvert.DeserializeObject<ResourceInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.RESOURCE, info);
							}
							catch (Exception ex)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
							}
							continue;
						case "roadbridge":
							try
							{
								var info = JsonConvert.DeserializeObject<RoadBridgeInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.ROAD_BRIDGE, info);
							}
							catch (Exception ex)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
							}
							continue;
						case "structure":
							try
							{
								var info = JsonConvert.DeserializeObject<StructureInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.STRUCTURE, info);
							}
							catch (Exception ex)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
							}
							continue;
						// Techs go through AddTech instead of AddEntity.
						case "tech":
							try
							{
								var info = JsonConvert.DeserializeObject<TechInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddTech(info);
							}
							catch (Exception ex)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
							}
							continue;
						case "train":
							try
							{
								var info = JsonConvert.DeserializeObject<TrainInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.TRAIN, info);
							}
							catch (Exception ex)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
							}
							continue;
						case "unit":
							try
							{
								var info = JsonConvert.DeserializeObject<UnitInfo>(File.ReadAllText(filePath), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.UNIT, info);
							}
							catch (Exception ex)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
							}
							continue;
						default:
							{
								unprocessedFilenames.Add(lowerFileName);
								continue;
							}
					}
				default:
					{
						unprocessedFilenames.Add(lowerFileName);
						continue;
					}
			}
		}
	}

	/// <summary>
	/// Second pass over the same sorted file list, handling images and asset bundles; .bundle and
	/// .dll files are skipped, and any extension not listed is marked unprocessed.
	/// </summary>
	private void ProcessCodexStage2(ref HashSet<string> unprocessedFilenames2)
	{
		var files = Directory.GetFiles(GetDirectory(), "*.*", SearchOption.AllDirectories);
		Array.Sort(files, StringComparer.InvariantCultureIgnoreCase);
		foreach (var filePath in files)
		{
			// Lower-cased with the invariant culture so the result matches stage 1's names for the
			// intersection in ProcessContent.
			var lowerFileName = Path.GetFileName(filePath).ToLowerInvariant();
			var extension = Path.GetExtension(filePath).ToLowerInvariant();
			switch (extension)
			{
				case ".bundle":
				case ".dll":
					continue;
				case ".png":
					{
						// Images are named prefix_id with optional extra parts; a name without an
						// underscore, such as thumbnail.png, is skipped without being marked
						// unprocessed.
						var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
						var nameParts = fileNameWithoutExtension.Split('_');
						if (nameParts.Length <= 1)
						{
							continue;
						}

						// Icons load into an sRGB texture without mipmaps; the floor and terrain
						// cases below decode the file again into their own RGBA32 textures.
						var texture2D = new Texture2D(2, 2, GraphicsFormat.R8G8B8A8_SRGB, 0, TextureCreationFlags.None);
						ImageConversion.LoadImage(texture2D, File.ReadAllBytes(filePath));
						var sprite = Sprite.Create(texture2D, new Rect(0f, 0f, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
						sprite.name = fileNameWithoutExtension;
						// The prefix is matched case-insensitively, but the Replace calls that
						// shorten sprite names are case-sensitive, so "NaturalResource_7" keeps
						// its name while "naturalresource_7" becomes "natu_7". A non-numeric id
						// part is logged and the image skipped.
						switch (nameParts[0].ToLowerInvariant())
						{
							case "naturalresource":
							case "natu":
								sprite.name = sprite.name.Replace("naturalresource", "natu");
								if (int.TryParse(nameParts[1], out var naturalResourceId))
								{
									IconManager.instance.AddSpriteIcon((NaturalResourceID)naturalResourceId, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "resource":
							case "item":
								// Replace changes every occurrence, so "resource_12" becomes
								// "item_12".
								sprite.name = sprite.name.Replace("resource", "item");
								if (int.TryParse(nameParts[1], out var itemId))
								{
									IconManager.instance.AddSpriteIcon((ItemID)itemId, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "resourcecategory":
							case "itemcategory":
							case "cate":
								sprite.name = sprite.name.Replace("resourcecategory", "cate");
								if (int.TryParse(nameParts[1], out var itemCategoryId))
								{
									IconManager.instance.AddSpriteIcon((Item.Category)itemCategoryId, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "tech":
								if (int.TryParse(nameParts[1], out var techId))
								{
									IconManager.instance.AddSpriteIcon((TechID)techId, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "flora":
							case "flor":
								sprite.name = sprite.name.Replace("flora", "flor");
								if (int.TryParse(nameParts[1], out var floraId))
								{
									IconManager.instance.AddSpriteIcon((FloraID)floraId, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "animal":
							case "anim":
								sprite.name = sprite.name.Replace("animal", "anim");
								if (int.TryParse(nameParts[1], out var animalId))
								{
									IconManager.instance.AddSpriteIcon((AnimalID)animalId, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "watercontent":
							case "wate":
								sprite.name = sprite.name.Replace("watercontent", "wate");
								if (int.TryParse(nameParts[1], out var waterContentId))
								{
									IconManager.instance.AddSpriteIcon((WaterContentID)waterContentId, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "boat":
								if (int.TryParse(nameParts[1], out var boatId))
								{
									IconManager.instance.AddSpriteIcon((BoatID)boatId, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "building":
								if (int.TryParse(nameParts[1], out var buildingId))
								{
									// The optional third part sets the age and is case-sensitive:
									// "building_15_L3" registers level 3, while a missing,
									// lower-case or unknown suffix falls back to level 1.
									Age age = Age.LEVEL_1;
									switch (nameParts.Length > 2 ? nameParts[2] : "")
									{
										case "L1":
											age = Age.LEVEL_1;
											break;
										case "L2":
											age = Age.LEVEL_2;
											break;
										case "L3":
											age = Age.LEVEL_3;
											break;
										case "L4":
											age = Age.LEVEL_4;
											break;
										case "L5":
											age = Age.LEVEL_5;
											break;
									}

									IconManager.instance.AddSpriteIcon((BuildingID)buildingId, age, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "misccategory":
							case "misc":
								sprite.name = sprite.name.Replace("misccategory", "misc");
								if (int.TryParse(nameParts[1], out var miscCategoryId))
								{
									IconManager.instance.AddSpriteIcon((Game.MiscellaneousCategory)miscCategoryId, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "buildcategory":
								if (int.TryParse(nameParts[1], out var buildCategoryId))
								{
									IconManager.instance.AddSpriteIcon((ConstructionPanelUI.BuildCategory)buildCategoryId, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "landroute":
							case "land":
								sprite.name = sprite.name.Replace("landroute", "land");
								if (int.TryParse(nameParts[1], out var landRouteId))
								{
									IconManager.instance.AddSpriteIcon((LandRouteID)landRouteId, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "landroutefloor":
								if (int.TryParse(nameParts[1], out var landRouteFloorId))
								{
									var landRouteTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
									ImageConversion.LoadImage(landRouteTexture, File.ReadAllBytes(filePath));
									var width = landRouteTexture.width;
									var height = landRouteTexture.height;
									// The image must be exactly 1768 by 272 pixels or it is
									// rejected with an error. One image serves two land route ids:
									// "landroutefloor_4" sets the path id to 4 and the road id to
									// 5.
									if (width != 1768 || height != 272)
									{
										Debug.LogErrorFormat("#MOD# Land Route textures need to be 1768x272");
									}
									else
									{
										var globalAssetManager = ResourceSingleton<GlobalAssetManager>.Instance;
										if (globalAssetManager.customLandRouteTextureRefs == null)
										{
											globalAssetManager.customLandRouteTextureRefs = new List<GlobalAssetManager.LandRouteTextureRef>();
										}

										ResourceSingleton<GlobalAssetManager>.Instance.customLandRouteTextureRefs.Add(new GlobalAssetManager.LandRouteTextureRef
										{
											texture = landRouteTexture,
											pathLandRouteId = (LandRouteID)landRouteFloorId,
											roadLandRouteId = (LandRouteID)(landRouteFloorId + 1)
										});
									}
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "buildingfloor":
								if (int.TryParse(nameParts[1], out var floorBuildingId))
								{
									// Same age suffix rule as the building icons above.
									Age floorAge = Age.LEVEL_1;
									switch (nameParts.Length > 2 ? nameParts[2] : "")
									{
										case "L1":
											floorAge = Age.LEVEL_1;
											break;
										case "L2":
											floorAge = Age.LEVEL_2;
											break;
										case "L3":
											floorAge = Age.LEVEL_3;
											break;
										case "L4":
											floorAge = Age.LEVEL_4;
											break;
										case "L5":
											floorAge = Age.LEVEL_5;
											break;
									}

									var buildingFloorTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
									ImageConversion.LoadImage(buildingFloorTexture, File.ReadAllBytes(filePath));
									var globalAssetManager = ResourceSingleton<GlobalAssetManager>.Instance;
									if (globalAssetManager.customBuildingTextureRefs == null)
									{
										globalAssetManager.customBuildingTextureRefs = new List<GlobalAssetManager.BuildingTextureRef>();
									}

									ResourceSingleton<GlobalAssetManager>.Instance.customBuildingTextureRefs.Add(new GlobalAssetManager.BuildingTextureRef
									{
										texture = buildingFloorTexture,
										buildingAge = new BuildingAge((BuildingID)floorBuildingId, floorAge)
									});
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "dynamicfloor":
								if (int.TryParse(nameParts[1], out var floorTypeId))
								{
									var dynamicFloorTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
									ImageConversion.LoadImage(dynamicFloorTexture, File.ReadAllBytes(filePath));
									var globalAssetManager = ResourceSingleton<GlobalAssetManager>.Instance;
									if (globalAssetManager.customDynamicFloorTextureRefs == null)
									{
										globalAssetManager.customDynamicFloorTextureRefs = new List<GlobalAssetManager.DynamicFloorTextureRef>();
									}

									ResourceSingleton<GlobalAssetManager>.Instance.customDynamicFloorTextureRefs.Add(new GlobalAssetManager.DynamicFloorTextureRef
									{
										dynamicFloorId = (DynamicFloorId)floorTypeId,
										texture = dynamicFloorTexture
									});
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "structurefloor":
								if (int.TryParse(nameParts[1], out var floorStructureId))
								{
									var structureFloorTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
									ImageConversion.LoadImage(structureFloorTexture, File.ReadAllBytes(filePath));
									var globalAssetManager = ResourceSingleton<GlobalAssetManager>.Instance;
									if (globalAssetManager.customStructureTextureRefs == null)
									{
										globalAssetManager.customStructureTextureRefs = new List<GlobalAssetManager.StructureTextureRef>();
									}

									ResourceSingleton<GlobalAssetManager>.Instance.customStructureTextureRefs.Add(new GlobalAssetManager.StructureTextureRef
									{
										structureId = (StructureID)floorStructureId,
										texture = structureFloorTexture
									});
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "trackfloor":
								if (int.TryParse(nameParts[1], out var floorTrackId))
								{
									var trackFloorTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
									ImageConversion.LoadImage(trackFloorTexture, File.ReadAllBytes(filePath));
									var globalAssetManager = ResourceSingleton<GlobalAssetManager>.Instance;
									if (globalAssetManager.customTrackTextureRefs == null)
									{
										globalAssetManager.customTrackTextureRefs = new List<GlobalAssetManager.TrackTextureRef>();
									}

									ResourceSingleton<GlobalAssetManager>.Instance.customTrackTextureRefs.Add(new GlobalAssetManager.TrackTextureRef
									{
										trackId = (TrackID)floorTrackId,
										texture = trackFloorTexture
									});
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "terraindetail":
								if (int.TryParse(nameParts[1], out var terrainDetailId))
								{
									var detailTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
									ImageConversion.LoadImage(detailTexture, File.ReadAllBytes(filePath));
									var globalAssetManager = ResourceSingleton<GlobalAssetManager>.Instance;
									if (globalAssetManager.customTerrainDetailTextureRefs == null)
									{
										globalAssetManager.customTerrainDetailTextureRefs = new List<GlobalAssetManager.TerrainDetailTextureRef>();
									}

									ResourceSingleton<GlobalAssetManager>.Instance.customTerrainDetailTextureRefs.Add(new GlobalAssetManager.TerrainDetailTextureRef
									{
										detailId = (TerrainDetailId)terrainDetailId,
										texture = detailTexture
									});
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "terrainoverlay":
								if (int.TryParse(nameParts[1], out var terrainOverlayId))
								{
									var overlayTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
									ImageConversion.LoadImage(overlayTexture, File.ReadAllBytes(filePath));
									var globalAssetManager = ResourceSingleton<GlobalAssetManager>.Instance;
									if (globalAssetManager.customTerrainOverlayTextureRefs == null)
									{
										globalAssetManager.customTerrainOverlayTextureRefs = new List<GlobalAssetManager.TerrainOverlayTextureRef>();
									}

									ResourceSingleton<GlobalAssetManager>.Instance.customTerrainOverlayTextureRefs.Add(new GlobalAssetManager.TerrainOverlayTextureRef
									{
										overlayId = (TerrainOverlayId)terrainOverlayId,
										texture = overlayTexture
									});
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							case "globalstoragecategory":
								if (int.TryParse(nameParts[1], out var storageCategoryId))
								{
									IconManager.instance.AddSpriteIcon((GlobalStorageCategoryIconUI.Category)storageCategoryId, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", nameParts[1], fileNameWithoutExtension);
								}

								break;
							// Names with an unknown prefix fall through to exact whole-name
							// matches; these three names contain an underscore, so they only get
							// here through this branch. The match is case-sensitive, and other
							// names are ignored without being marked unprocessed.
							default:
								switch (fileNameWithoutExtension)
								{
									case "bot_material_main":
										{
											var botColourTexture = new Texture2D(2, 2);
											ImageConversion.LoadImage(botColourTexture, File.ReadAllBytes(filePath));
											ResourceSingleton<GlobalAssetManager>.Instance.customBotColourTxr = botColourTexture;
											break;
										}
									case "bot_material_ramp":
										{
											var botRampTexture = new Texture2D(2, 2);
											ImageConversion.LoadImage(botRampTexture, File.ReadAllBytes(filePath));
											ResourceSingleton<GlobalAssetManager>.Instance.customBotRampTxr = botRampTexture;
											break;
										}
									case "water_ramp":
										{
											var waterRampTexture = new Texture2D(2, 2);
											ImageConversion.LoadImage(waterRampTexture, File.ReadAllBytes(filePath));
											ResourceSingleton<GlobalAssetManager>.Instance.customWaterRamp = waterRampTexture;
											break;
										}
								}

								break;
						}

						// Every image that gets this far counts as handled, whatever its prefix.
						continue;
					}
				case ".assetbundle":
					{
						// Returns null when the file cannot be read as a bundle; that case is
						// logged and the file still counts as handled.
						var assetBundle = AssetBundle.LoadFromFile(filePath);
						if (assetBundle == null)
						{
							Debug.LogErrorFormat("#MOD# Failed to load AssetBundle! - file:{0}", filePath);
						}
						else
						{
							var gameObjects = assetBundle.LoadAllAssets<GameObject>();
							foreach (var gameObject in gameObjects)
							{
								// Object names follow prefix_id: a numeric second part makes an
								// entity prefab, e.g. "building_12" is copied and registered as
								// building 12; a non-numeric second part is used only when the
								// prefix is exactly "subasset".
								var nameParts = gameObject.name.Split('_');
								if (nameParts.Length <= 1)
								{
									continue;
								}

								if (int.TryParse(nameParts[1], out var typeId))
								{
									var entityType = EntityInfo.Type._NONE;
									// Unknown prefixes are logged and leave entityType at _NONE,
									// so nothing is registered for them.
									switch (nameParts[0].ToLowerInvariant())
									{
										case "animal":
											entityType = EntityInfo.Type.ANIMAL;
											break;
										case "resource":
											entityType = EntityInfo.Type.RESOURCE;
											break;
										case "building":
											entityType = EntityInfo.Type.BUILDING;
											break;
										case "boat":
											entityType = EntityInfo.Type.BOAT;
											break;
										case "structure":
											entityType = EntityInfo.Type.STRUCTURE;
											break;
										case "flora":
											entityType = EntityInfo.Type.FLORA;
											break;
										case "projectile":
											entityType = EntityInfo.Type.PROJECTILE;
											break;
										case "naturalresource":
											entityType = EntityInfo.Type.NATURAL_RESOURCE;
											break;
										case "tradeterminal":
											{
												// Trade terminals go into their own registry by
												// building id; entityType stays _NONE, so the
												// generic registration below is skipped.
												var tradeTerminalObject = UnityEngine.Object.Instantiate(gameObject);
												PrefabManager.instance.AddTradeTerminalPrefab((BuildingID)typeId, tradeTerminalObject, isCustom: true);
												instantiatedGameObjects.Add(tradeTerminalObject);
												break;
											}
										default:
											Debug.LogErrorFormat("#MOD# Unknown GameObject: {0} found in {1}", nameParts[0].ToLowerInvariant(), filePath);
											break;
									}

									if (entityType != EntityInfo.Type._NONE)
									{
										// The bundle's object is instantiated and the copy is
										// registered and tracked, so Unload can destroy it later.
										var prefabObject = UnityEngine.Object.Instantiate(gameObject);
										PrefabManager.instance.AddPrefab(entityType, typeId, prefabObject, isCustom: true);
										instantiatedGameObjects.Add(prefabObject);
										Debug.LogFormat("#MOD# Successfully added GameObject: {0}", gameObject.name);
									}

									continue;
								}

								if (!(nameParts[0] == "subasset"))
								{
									continue;
								}

								// Sub-asset names are subasset_kind_n, with a fourth part for
								// natural resources and mountain mines; n stays 0 when not
								// numeric. The third part must exist, and for those two kinds the
								// fourth too, or indexing throws.
								var result21 = 0;
								int.TryParse(nameParts[2], out result21);
								switch (nameParts[1])
								{
									case "treefieldtree":
										{
											var subAssetObject = UnityEngine.Object.Instantiate(gameObject);
											// The render component is reused if the prefab has one
											// and added otherwise; tree and plantable sub-assets
											// take their type key from subAssetTypeDict by
											// component type.
											var treeFieldTreeRender = subAssetObject.GetComponent<TreeFieldTreeRender>();
											if (treeFieldTreeRender == null)
											{
												treeFieldTreeRender = subAssetObject.AddComponent<TreeFieldTreeRender>();
											}

											treeFieldTreeRender.ProcessSubObjects();
											ResourceSingleton<AssetPoolManager>.Instance.RegisterCustomSubAssetItem(treeFieldTreeRender, (int)ResourceSingleton<GlobalAssetManager>.Instance.subAssetTypeDict[treeFieldTreeRender.GetType()], result21);
											instantiatedGameObjects.Add(subAssetObject);
											break;
										}
									case "plantablefieldplantable":
										{
											var subAssetObject = UnityEngine.Object.Instantiate(gameObject);
											var plantableFieldPlantableRender = subAssetObject.GetComponent<PlantableFieldPlantableRender>();
											if (plantableFieldPlantableRender == null)
											{
												plantableFieldPlantableRender = subAssetObject.AddComponent<PlantableFieldPlantableRender>();
											}

											ResourceSingleton<AssetPoolManager>.Instance.RegisterCustomSubAssetItem(plantableFieldPlantableRender, (int)ResourceSingleton<GlobalAssetManager>.Instance.subAssetTypeDict[plantableFieldPlantableRender.GetType()], result21);
											instantiatedGameObjects.Add(subAssetObject);
											break;
										}
									case "naturalresource":
										{
											var subAssetObject = UnityEngine.Object.Instantiate(gameObject);
											var naturalResourceSubRender = subAssetObject.GetComponent<NaturalResourceSubRender>();
											if (naturalResourceSubRender == null)
											{
												naturalResourceSubRender = subAssetObject.AddComponent<NaturalResourceSubRender>();
											}

											int.TryParse(nameParts[3], out var subId);
											// The key is 50 plus n, e.g.
											// "subasset_naturalresource_2_5" registers under key
											// 52 with sub id 5.
											ResourceSingleton<AssetPoolManager>.Instance.RegisterCustomSubAssetItem(naturalResourceSubRender, 50 + result21, subId);
											instantiatedGameObjects.Add(subAssetObject);
											break;
										}
									case "mountainmine":
										{
											var subAssetObject = UnityEngine.Object.Instantiate(gameObject);
											var naturalResourceMountainMineSubRender = subAssetObject.GetComponent<NaturalResourceMountainMineSubRender>();
											if (naturalResourceMountainMineSubRender == null)
											{
												naturalResourceMountainMineSubRender = subAssetObject.AddComponent<NaturalResourceMountainMineSubRender>();
											}

											int.TryParse(nameParts[3], out var subId);
											// As above with 100 plus n, e.g.
											// "subasset_mountainmine_3_1" uses key 103 and sub id
											// 1.
											ResourceSingleton<AssetPoolManager>.Instance.RegisterCustomSubAssetItem(naturalResourceMountainMineSubRender, 100 + result21, subId);
											instantiatedGameObjects.Add(subAssetObject);
											break;
										}
								}
							}

							// Unload(false) releases the bundle but keeps the loaded objects and
							// their copies alive.
							assetBundle.Unload(false);
							// Every tracked copy, including ones from earlier bundles, is hidden
							// and moved to -10000 on each axis; the null test skips entries
							// already destroyed, which Unity reports as equal to null.
							foreach (var instantiatedGameObject in instantiatedGameObjects)
							{
								if (!(instantiatedGameObject == null))
								{
									instantiatedGameObject.SetActive(false);
									instantiatedGameObject.transform.position = new Vector3(-10000f, -10000f, -10000f);
								}
							}
						}
					}
					continue;
			}

			// Reached only by extensions with no case above.
			unprocessedFilenames2.Add(lowerFileName);
		}
	}

	/// <summary>
	/// Completion callback for an Addressables catalog load. It logs the status and every key of
	/// the resulting locator, then starts an asynchronous GameObject load for each location of the
	/// key "item_100" and logs each result when it completes. Finally it lists every registered
	/// resource locator. Result is read directly, so it must be non-null.
	/// </summary>
	private void PrefabHandleOnCompleted(AsyncOperationHandle<IResourceLocator> obj)
	{
		Debug.Log("PrefabHandleOnCompleted - obj.Status:" + obj.Status);
		Debug.Log("PrefabHandleOnCompleted - obj.Result:" + obj.Result);
		foreach (var resultKey in obj.Result.Keys)
		{
			Debug.Log("---- resultKey:" + resultKey);
		}

		if (obj.Result.Locate("item_100", typeof(GameObject), out var locations))
		{
			foreach (var location in locations)
			{
				Debug.Log("FOUND item_100 - location:" + location);
				var assetHandle = Addressables.LoadAssetAsync<GameObject>(location);
				assetHandle.Completed += delegate (AsyncOperationHandle<GameObject> handle)
				{
					Debug.Log("item_100  ---handle.Result:" + handle.Result);
				};
			}
		}

		foreach (var resourceLocator in Addressables.ResourceLocators)
		{
			Debug.Log("------- resourceLocator[" + resourceLocator.LocatorId + "]:" + resourceLocator);
		}
	}

	/// <summary>
	/// Infers the kind from the prefix, then applies it: "__EM_x" is MapEmbedded and comes back
	/// unchanged, while an id with no known prefix is Local and also comes back unchanged.
	/// </summary>
	public static string GetScenarioDataUniqueId(string id)
	{
		return GetScenarioDataUniqueId(id, GetTypeFromScenarioDataUniqueId(id));
	}

	/// <summary>
	/// Workshop and Core ids are always prefixed, MapEmbedded and Multiplayer ids only when the
	/// prefix is not there yet, and Local ids are returned as given. Example: ("123", Workshop)
	/// gives "**WS_123".
	/// </summary>
	public static string GetScenarioDataUniqueId(string id, Type type)
	{
		if (type == Type.Workshop)
		{
			return ReusableData.FormatString("**WS_{0}", id);
		}

		if (type == Type.Core)
		{
			return ReusableData.FormatString("**Core_{0}", id);
		}

		if (type == Type.MapEmbedded && !id.StartsWith("__EM_"))
		{
			return ReusableData.FormatString("__EM_{0}", id);
		}

		if (type == Type.Multiplayer && !id.StartsWith("__MP_"))
		{
			return ReusableData.FormatString("__MP_{0}", id);
		}

		return id;
	}

	/// <summary>
	/// Prefixes are tested in this order and matched case-sensitively; anything else counts as
	/// Local.
	/// </summary>
	public static Type GetTypeFromScenarioDataUniqueId(string checkId)
	{
		if (checkId.StartsWith("**WS_"))
		{
			return Type.Workshop;
		}

		if (checkId.StartsWith("**Core_"))
		{
			return Type.Core;
		}

		if (checkId.StartsWith("__EM_"))
		{
			return Type.MapEmbedded;
		}

		if (checkId.StartsWith("__MP_"))
		{
			return Type.Multiplayer;
		}

		return Type.Local;
	}

	/// <summary>
	/// Removes the five-character "**WS_" or "__EM_" prefix or the seven-character "**Core_"
	/// prefix, e.g. "**Core_abc" gives "abc"; any other id is returned unchanged.
	/// </summary>
	public static string GetIdFromScenarioDataUniqueId(string checkId)
	{
		if (checkId.StartsWith("**WS_"))
		{
			return checkId.Substring(5);
		}

		if (checkId.StartsWith("**Core_"))
		{
			return checkId.Substring(7);
		}

		if (checkId.StartsWith("__EM_"))
		{
			return checkId.Substring(5);
		}

		return checkId;
	}

	/// <summary>
	/// Combines this entry's id and kind; LoadDLL uses the result to name the script domain.
	/// </summary>
	public string GetUniqueId()
	{
		return GetScenarioDataUniqueId(id, type);
	}

	public bool IsPublished()
	{
		// Reads 0 after RefreshPublishedState finds no file or unparsable text, and after
		// OnUnpublish.
		return workshopPublishedFileId != 0;
	}

	/// <summary>
	/// Both times start at DateTime.MinValue, so a mod that was never refreshed reports no changes.
	/// </summary>
	public bool HasUnpublishedChanges()
	{
		return lastUpdatedDateTime > lastPublishedDateTime;
	}

	/// <summary>
	/// Clears the published id in memory and deletes PublishedFileId.txt from the local mod folder,
	/// whatever the entry's kind; a later RefreshPublishedState then also reads 0.
	/// </summary>
	public void OnUnpublish()
	{
		workshopPublishedFileId = 0uL;
		var path = Path.Combine(ResourceSingleton<ModManager>.Instance.GetLocalModDirectory(), id);
		var path2 = Path.Combine(path, "PublishedFileId.txt");
		if (File.Exists(path2))
		{
			File.Delete(path2);
		}
	}

	/// <summary>
	/// Needs metaData loaded by RefreshMeta first; pairs the game's bundle version with the mod's
	/// version and versionBundle before encoding them into one string.
	/// </summary>
	public string GenerateWorkshopMetadata()
	{
		var modWorkshopMetaData = new ModWorkshopMetaData
		{
			gameBundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion,
			versionBundle = metaData.versionBundle,
			version = metaData.version
		};
		return modWorkshopMetaData.EncodeToStr();
	}
}
