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

public class ModEntry
{
	[Serializable]
	public class MetaData
	{
		public string title = "";

		public string description = "";

		public string version = "";

		public int versionBundle;
	}
	public enum Type
    {
        Local = 0,
        Workshop = 1,
        Core = 2,
        MapEmbedded = 3,
        Multiplayer = 4
    }

	private class ModTypeBinder : Newtonsoft.Json.Serialization.DefaultSerializationBinder
	{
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

	public Texture2D thumbnail;

	public ulong workshopPublishedFileId;

	public bool isValidBundle;

	public string multiplayerGameId;

	public byte workshopVisibility;

	public List<string> workshopTags = new List<string>
	{
		"Mod"
	};

	public string id;

	private ScriptDomain dom;

	private List<GameObject> instantiatedGameObjects = new List<GameObject>();

	public DateTime lastPublishedDateTime;

	public DateTime lastUpdatedDateTime;

	public void RefreshAll()
	{
		RefreshPublishedState();
		RefreshMeta();
		RefreshThumbnail();
		lastUpdatedDateTime = DateTime.MinValue;
		var text = "";
		if (type == Type.Local)
		{
			var directory = ResourceSingleton<ModManager>.Instance.GetLocalModDirectory();
			text = Path.Combine(directory, id);
		}
		else if (type == Type.Core)
		{
			var directory2 = ResourceSingleton<ModManager>.Instance.GetCoreModDirectory();
			text = Path.Combine(directory2, id);
		}

		if (!string.IsNullOrEmpty(text))
		{
			var files = Directory.GetFiles(text);
			for (var i = 0; i < files.Length; i++)
			{
				var path = files[i];
				if (Path.GetFileName(path) == "PublishedFileId.txt")
				{
					continue;
				}

				var lastWriteTimeUtc = File.GetLastWriteTimeUtc(path);
				if (lastWriteTimeUtc > lastUpdatedDateTime)
				{
					lastUpdatedDateTime = lastWriteTimeUtc;
				}
			}
		}
	}

	public string GetCreatorName()
	{
		if (type != Type.Workshop)
		{
			return "";
		}

		return SteamFriends.GetFriendPersonaName(new CSteamID(ResourceSingleton<WorkshopManager>.Instance.GetDetails(workshopPublishedFileId).m_ulSteamIDOwner));
	}

	public void RefreshPublishedState()
	{
		if (type != Type.Local)
		{
			return;
		}

		var text = Path.Combine(GetDirectory(), "PublishedFileId.txt");
		workshopPublishedFileId = 0uL;
		if (File.Exists(text))
		{
			lastPublishedDateTime = File.GetLastWriteTimeUtc(text);
			ulong.TryParse(File.ReadAllText(text), out workshopPublishedFileId);
		}
	}

	public void RefreshMeta()
	{
		var text = Path.Combine(GetDirectory(), "meta.json");
		if (System.IO.File.Exists(text))
		{
			try
			{
				metaData = JsonUtility.FromJson<MetaData>(System.IO.File.ReadAllText(text));
				return;
			}
			catch (Exception ex)
			{
				Debug.LogErrorFormat("#MOD# Error parsing meta.json in {1}: {0}", ex, GetDirectory());
				return;
			}
		}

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
		using (StreamWriter streamWriter = File.CreateText(text))
		{
			streamWriter.Write(contents);
			streamWriter.Close();
		}

		lastUpdatedDateTime = DateTime.UtcNow;
	}

	public void RefreshThumbnail()
	{
		var directory = GetDirectory();
		var path = Path.Combine(directory, "thumbnail.jpg");
		var path2 = Path.Combine(directory, "thumbnail.png");
		thumbnail = null;
		if (File.Exists(path))
		{
			thumbnail = new Texture2D(2, 2);
			ImageConversion.LoadImage(thumbnail, File.ReadAllBytes(path));
		}
		else if (File.Exists(path2))
		{
			thumbnail = new Texture2D(2, 2);
			ImageConversion.LoadImage(thumbnail, File.ReadAllBytes(path2));
		}
	}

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

	public bool LoadDLL(string filePath)
	{
		dom = ScriptDomain.CreateDomain(GetUniqueId(), true, true, null);
		var flags = ScriptSecurityMode.UseSettings;
		if (!dom.TryLoadAssembly(filePath, out var assembly, flags))
		{
			return false;
		}

		var array = (from x in assembly.SystemAssembly.GetTypes().Where((System.Type x) => x.IsClass).SelectMany((System.Type x) => x.GetMethods())
			where x.GetCustomAttributes(typeof(StaticConstructorOnStartup), inherit: false).FirstOrDefault() != null
			select x).Where((MethodInfo x) => x.IsStatic).ToArray();
		System.Type[] types = assembly.SystemAssembly.GetTypes();
		for (var i = 0; i < types.Length; i++)
		{
			var type = types[i];
			Debug.LogFormat("type1: {0}, NS: {1}", type.FullName, type.Namespace);
		}

		Debug.Log("DLL LOADED - methods:" + array.Length);
		MethodInfo[] array2 = array;
		foreach (var methodInfo in array2)
		{
			methodInfo.Invoke(null, null);
		}

		return true;
	}

	public void UnloadDLL()
	{
		AppDomain.Unload(dom.SandboxDomain);
	}

	public void Unload()
	{
		var num = instantiatedGameObjects.Count;
		while (num-- > 0)
		{
			UnityEngine.Object.Destroy(instantiatedGameObjects[num]);
		}

		instantiatedGameObjects.Clear();
	}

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
					var workshopFolder2 = ResourceSingleton<WorkshopManager>.Instance.GetWorkshopFolder(workshopPublishedFileId);
					return Path.Combine(workshopFolder2, id);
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

	public void ProcessMapGenerationContent()
	{
		var files = Directory.GetFiles(GetDirectory());
		Array.Sort(files, StringComparer.InvariantCultureIgnoreCase);
		string[] array = files;
		foreach (var text in array)
		{
			var fileName = Path.GetFileName(text);
			var text2 = fileName;

			switch (text2.ToLowerInvariant())
			{
				case "map_generation.json":
					try
					{
						var customOverrides = JsonConvert.DeserializeObject<MapGenerationSpec>(File.ReadAllText(text), new JsonSerializerSettings
						{
							TypeNameHandling = TypeNameHandling.Auto,
							SerializationBinder = new ModTypeBinder()
						});
						CoreManager.instance.activeMapGenerationSpec = customOverrides;
						Debug.LogFormat("#MOD# .... loaded map generation spec");
					}
					catch (Exception ex)
					{
						Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
					}

					break;
				case "translations.csv":
					{
						var text3 = LocalizationManager.Sources[0].Import_CSV(string.Empty, File.ReadAllText(text), eSpreadsheetUpdateMode.Merge, ',');
						Debug.LogFormat("#MOD# .... imported localisation data:" + text3);
						LocalizationManager.LocalizeAll(true);
						break;
					}
			}
		}
	}

	public bool TryLoadTranslationCSV()
	{
		var files = Directory.GetFiles(GetDirectory());
		string[] array = files;
		foreach (var text in array)
		{
			if (Path.GetFileName(text).ToLowerInvariant() == "translations.csv")
			{
				LocalizationManager.Sources[0].Import_CSV(string.Empty, File.ReadAllText(text), eSpreadsheetUpdateMode.Merge, ',');
				return true;
			}
		}

		return false;
	}

	public void ProcessCustomEntityNames(ref Dictionary<string, string> customNameDict)
	{
		var path = Path.Combine(GetDirectory(), "translations.csv");
		if (!File.Exists(path))
		{
			return;
		}

		using (StreamReader streamReader = new StreamReader(path))
		{
			string text;
			while ((text = streamReader.ReadLine()) != null)
			{
				if (!text.StartsWith("Building") && !text.StartsWith("Item") && !text.StartsWith("Tech") && !text.StartsWith("Structure") && !text.StartsWith("Flora"))
				{
					continue;
				}

				var array = text.Split(",");
				if (array.Length >= 4)
				{
					var text2 = array[0];
					if (!text2.EndsWith("_Name") && !text2.EndsWith("_Plural"))
					{
						continue;
					}

					customNameDict[text2] = array[3];
				}
			}
		}
	}

	public void ProcessGameSetup(Game game)
	{
		var files = Directory.GetFiles(GetDirectory());
		Array.Sort(files, StringComparer.InvariantCultureIgnoreCase);
		string[] array = files;
		foreach (var text in array)
		{
			if (Path.GetFileName(text).ToLower() == "players.json")
			{
				try
				{
					var checkInfo = JsonConvert.DeserializeObject<PlayerOverridesInfo>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					game.playerOverridesInfo = checkInfo;
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}
			}
		}
	}

	public void ProcessContent(Codex codex)
	{
		Debug.LogFormat("#MOD# Processing content for mod: {0}", id);
		var unprocessedFilenames = new HashSet<string>();
		var unprocessedFilenames2 = new HashSet<string>();
		ProcessCodexStage1(codex, ref unprocessedFilenames);
		ProcessCodexStage2(ref unprocessedFilenames2);
		codex.GetBuildings();
		var list = new List<string>();
		foreach (var text in unprocessedFilenames)
		{
			if (unprocessedFilenames2.Contains(text))
			{
				list.Add(text);
			}
		}

		list.Sort();
		foreach (var text2 in list)
		{
			Debug.LogErrorFormat("#MOD# Unprocessed file: {0}", text2);
		}
	}

	private void ProcessCodexStage1(Codex codex, ref HashSet<string> unprocessedFilenames)
	{
		var files = Directory.GetFiles(GetDirectory(), "*.*", SearchOption.AllDirectories);
		Array.Sort(files, StringComparer.InvariantCultureIgnoreCase);
		string[] array = files;
		foreach (var text in array)
		{
			var fileName = Path.GetFileName(text);
			var text2 = fileName.ToLower();
			var text3 = Path.GetExtension(text).ToLower();
			if (text2 == "meta.json" || text2 == "publishedfileid.txt" || text2 == "thumbnail.png" || text2 == "thumbnail.jpg" || text2 == "readme.md" || text2 == "readme.txt" || text2 == "players.json")
			{
				continue;
			}

			if (text2 == "animals.json" || text2 == "all_animals.json")
			{
				try
				{
					var checkInfo = JsonConvert.DeserializeObject<AnimalsOverrideInfo>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.ANIMAL, checkInfo.animals);
					codex.RemoveEntityRange(EntityInfo.Type.ANIMAL, checkInfo.disabledAnimalIds);
				}
				catch (Exception ex)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex);
				}

				continue;
			}

			if (text2 == "boats.json" || text2 == "all_boats.json")
			{
				try
				{
					var customOverrides = JsonConvert.DeserializeObject<BoatsOverrideInfo>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.BOAT, customOverrides.boats);
					codex.RemoveEntityRange(EntityInfo.Type.BOAT, customOverrides.disabledBoatIds);
				}
				catch (Exception ex2)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex2);
				}

				continue;
			}

			if (text2 == "trains.json" || text2 == "all_trains.json")
			{
				try
				{
					var customOverrides2 = JsonConvert.DeserializeObject<TrainsOverrideInfo>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.TRAIN, customOverrides2.trains);
					codex.RemoveEntityRange(EntityInfo.Type.TRAIN, customOverrides2.disabledTrainIds);
				}
				catch (Exception ex3)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex3);
				}

				continue;
			}

			if (text2 == "resources.json" || text2 == "all_resources.json")
			{
				try
				{

					var customOverrides3 = JsonConvert.DeserializeObject<ResourcesOverrideInfo>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.RESOURCE, customOverrides3.resources);
					codex.RemoveEntityRange(EntityInfo.Type.RESOURCE, customOverrides3.disabledResourceIds);
				}
				catch (Exception ex4)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex4);
				}

				continue;
			}

			if (text2 == "units.json" || text2 == "all_units.json")
			{
				try
				{
					var checkInfo2 = JsonConvert.DeserializeObject<UnitsOverrideInfo>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.UNIT, checkInfo2.units);
					codex.RemoveEntityRange(EntityInfo.Type.UNIT, checkInfo2.disabledUnitIds);
				}
				catch (Exception ex5)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex5);
				}

				continue;
			}

			if (text2 == "natural_resources.json" || text2 == "all_naturalresources.json")
			{
				try
				{
					Debug.Log("  PRE  codex.natres:" + codex.GetNaturalResources().PrintList());
					var customOverrides4 = JsonConvert.DeserializeObject<NaturalResourcesOverrideInfo>(File.ReadAllText(text));
					codex.AddEntityRange(EntityInfo.Type.NATURAL_RESOURCE, customOverrides4.naturalResources);
					codex.RemoveEntityRange(EntityInfo.Type.NATURAL_RESOURCE, customOverrides4.disabledNaturalResourceIds);

					Debug.Log("  POST  codex.natres:" + codex.GetNaturalResources().PrintList());
				}
				catch (Exception ex6)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex6);
				}
				continue;
			}

			if (text2 == "techs.json" || text2 == "all_techs.json")
			{
				try
				{
					var techsOverrideInfo = JsonConvert.DeserializeObject<TechsOverrideInfo>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddTechRange(techsOverrideInfo.techs);
					codex.AddPreresearchedTechIds(techsOverrideInfo.preresearchedTechIds);
					codex.RemoveTechRange(techsOverrideInfo.disabledTechIds);
					Debug.Log("  POST  techsInfo:" + techsOverrideInfo.techs.PrintList());
				}
				catch (Exception ex7)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex7);
				}

				continue;
			}

			if (text2 == "buildings.json" || text2 == "all_buildings.json")
			{
				try
				{
					var checkInfo3 = JsonConvert.DeserializeObject<BuildingsOverrideInfo>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.BUILDING, checkInfo3.buildings);
					codex.RemoveEntityRange(EntityInfo.Type.BUILDING, checkInfo3.disabledBuildingIds);
					foreach (var type in checkInfo3.enabledBuildingIds)
					{
						if (codex.TryGetByTypeId<BuildingInfo>(EntityInfo.Type.BUILDING, (byte)type, out var info))
						{
							info.isAvailable = true;
						}
					}
				}
				catch (Exception ex8)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex8);
				}

				continue;
			}

			if (text2 == "structures.json" || text2 == "all_structures.json")
			{
				try
				{
					var structuresOverrideInfo = JsonConvert.DeserializeObject<StructuresOverrideInfo>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.STRUCTURE, structuresOverrideInfo.structures);
					codex.RemoveEntityRange(EntityInfo.Type.STRUCTURE, structuresOverrideInfo.disabledStructureIds);
				}
				catch (Exception ex9)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex9);
				}

				continue;
			}

			if (text2 == "flora.json" || text2 == "all_flora.json")
			{
				try
				{
					var floraOverrideInfo = JsonConvert.DeserializeObject<FloraOverrideInfo>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.FLORA, floraOverrideInfo.flora);
					codex.RemoveEntityRange(EntityInfo.Type.FLORA, floraOverrideInfo.disabledFloraIds);
				}
				catch (Exception ex10)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex10);
				}

				continue;
			}

			if (text2 == "projectiles.json" || text2 == "all_projectiles.json")
			{
				try
				{
					var projectilesOverrideInfo = JsonConvert.DeserializeObject<ProjectilesOverrideInfo>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.PROJECTILE, projectilesOverrideInfo.projectiles);
					codex.RemoveEntityRange(EntityInfo.Type.PROJECTILE, projectilesOverrideInfo.disabledProjectileIds);
				}
				catch (Exception ex11)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex11);
				}

				continue;
			}

			if (text2 == "land_routes.json" || text2 == "all_landroutes.json")
			{
				try
				{
					var landRoutesOverrideInfo = JsonConvert.DeserializeObject<LandRoutesOverrideInfo>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.LAND_ROUTE, landRoutesOverrideInfo.landRoutes);
				}
				catch (Exception ex12)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex12);
				}

				continue;
			}

			if (text2 == "bridges.json" || text2 == "all_bridges.json")
			{
				try
				{
					var bridgesOverrideInfo = JsonConvert.DeserializeObject<BridgesOverrideInfo>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.BRIDGE, bridgesOverrideInfo.bridges);
				}
				catch (Exception ex13)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex13);
				}

				continue;
			}

			if (text2 == "roadbridges.json" || text2 == "all_roadbridges.json")
			{
				try
				{
					var roadBridgesOverrideInfo = JsonConvert.DeserializeObject<RoadBridgesOverrideInfo>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					codex.AddEntityRange(EntityInfo.Type.ROAD_BRIDGE, roadBridgesOverrideInfo.roadBridges);
				}
				catch (Exception ex14)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex14);
				}

				continue;
			}

			if (text2 == "market.json")
			{
				try
				{
					var marketInfo = JsonConvert.DeserializeObject<MarketInfo>(File.ReadAllText(text));
					codex.marketInfo = marketInfo;
				}
				catch (Exception ex15)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex15);
				}

				continue;
			}

			if (text2 == "expeditions.json")
			{
				try
				{
					var portExpeditionsInfo = JsonConvert.DeserializeObject<PortExpeditionsInfo>(File.ReadAllText(text));
					codex.portExpeditionsInfo = portExpeditionsInfo;
				}
				catch (Exception ex16)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex16);
				}

				continue;
			}

			if (text2 == "global.json")
			{
				try
				{
					var globalInfo = JsonConvert.DeserializeObject<GlobalInfo>(File.ReadAllText(text));
					codex.globalInfo = globalInfo;
				}
				catch (Exception ex17)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex17);
				}

				continue;
			}

			if (text2 == "terrain.json")
			{
				try
				{
					var terrainInfo = JsonConvert.DeserializeObject<TerrainInfo>(File.ReadAllText(text));
					codex.terrainInfo = terrainInfo;
				}
				catch (Exception ex18)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex18);
				}

				continue;
			}

			if (text2 == "player.json")
			{
				try
				{
					var playerInfo = JsonConvert.DeserializeObject<PlayerInfo>(File.ReadAllText(text));
					codex.playerInfo = playerInfo;
				}
				catch (Exception ex19)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex19);
				}

				continue;
			}

			if (text2 == "map_generation.json")
			{
				try
				{
					var customOverrides5 = JsonConvert.DeserializeObject<MapGenerationSpec>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					CoreManager.instance.activeMapGenerationSpec = customOverrides5;
					Debug.LogFormat("#MOD# .... loaded map generation spec");
				}
				catch (Exception ex20)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex20);
				}

				continue;
			}

			if (text2 == "ui.json")
			{
				try
				{
					var customOverrides6 = JsonConvert.DeserializeObject<UIOverrideInfo>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					var constructionGridBuildingIds = customOverrides6.constructionGridBuildingIds;
					if (constructionGridBuildingIds != null)
					{
						ConstructionBuildingGridUI.SetCustomBuildings(constructionGridBuildingIds);
					}

					if (customOverrides6.buildCategorySpec != null)
					{
						ResourceSingleton<UISettingsManager>.Instance.customGlobalBuildCategorySpec = customOverrides6.buildCategorySpec;
					}

					if (customOverrides6.globalStorageUISpec != null)
					{
						ResourceSingleton<UISettingsManager>.Instance.customGlobalStorageUISpec = customOverrides6.globalStorageUISpec;
					}

					if (customOverrides6.buildingWeightingsSpec != null)
					{
						ResourceSingleton<UISettingsManager>.Instance.customBuildingWeightingsSpecs.Add(customOverrides6.buildingWeightingsSpec);
					}

					if (customOverrides6.isRailTunnelsEnabled)
					{
						ResourceSingleton<UISettingsManager>.Instance.customIsRailTunnelsEnabled = true;
					}

					var techCategoryOrderIds = customOverrides6.techCategoryOrderIds;
					if (techCategoryOrderIds != null)
					{
						TechResearchOverview2PanelUI.SetTechCategoryOrder(techCategoryOrderIds);
					}
				}
				catch (Exception ex21)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex21);
				}

				continue;
			}

			if (text2 == "render.json")
			{
				try
				{
					var customOverrides7 = JsonConvert.DeserializeObject<RenderOverrideInfo>(File.ReadAllText(text), new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Auto,
						SerializationBinder = new ModTypeBinder()
					});
					var structureDynamicFloorSpecs = customOverrides7.structureDynamicFloorSpecs;
					if (structureDynamicFloorSpecs != null)
					{
						foreach (var item in structureDynamicFloorSpecs)
						{
							if (ResourceSingleton<GlobalAssetManager>.Instance.customStructureDynamicSpecs == null)
							{
								ResourceSingleton<GlobalAssetManager>.Instance.customStructureDynamicSpecs = new List<GlobalAssetManager.StructureDynamicSpec>();
							}

							ResourceSingleton<GlobalAssetManager>.Instance.customStructureDynamicSpecs.Add(item);
						}
					}

					var treeFieldRenderSpecDict = customOverrides7.treeFieldRenderSpecDict;
					if (treeFieldRenderSpecDict != null)
					{
						ResourceSingleton<GlobalAssetManager>.Instance.customTreeFieldRenderScaleRangeDict = treeFieldRenderSpecDict;
					}

					var plantableFieldRenderSpecDict = customOverrides7.plantableFieldRenderSpecDict;
					if (plantableFieldRenderSpecDict != null)
					{
						ResourceSingleton<GlobalAssetManager>.Instance.customPlantableFieldRenderScaleRangeDict = plantableFieldRenderSpecDict;
					}

					var terrainTypeColorsSpecs = customOverrides7.terrainTypeColorsSpecs;
					if (terrainTypeColorsSpecs != null)
					{
						foreach (var item2 in terrainTypeColorsSpecs)
						{
							if (ResourceSingleton<GlobalAssetManager>.Instance.customTerrainTypeColourRefs == null)
							{
								ResourceSingleton<GlobalAssetManager>.Instance.customTerrainTypeColourRefs = new List<GlobalAssetManager.TerrainTypeColourRef>();
							}

							ResourceSingleton<GlobalAssetManager>.Instance.customTerrainTypeColourRefs.Add(new GlobalAssetManager.TerrainTypeColourRef
							{
								terrainId = item2.terrainId,
								color = item2.color.ToColor()
							});
						}
					}

					var terrainTypeDetailSpecs = customOverrides7.terrainTypeDetailSpecs;
					if (terrainTypeDetailSpecs != null)
					{
						foreach (var item3 in terrainTypeDetailSpecs)
						{
							if (ResourceSingleton<GlobalAssetManager>.Instance.customTerrainTypeDetailSpecs == null)
							{
								ResourceSingleton<GlobalAssetManager>.Instance.customTerrainTypeDetailSpecs = new List<GlobalAssetManager.TerrainTypeDetailSpec>();
							}

							ResourceSingleton<GlobalAssetManager>.Instance.customTerrainTypeDetailSpecs.Add(new GlobalAssetManager.TerrainTypeDetailSpec
							{
								terrainId = item3.terrainId,
								frequency = item3.frequency,
								detailIds = new List<TerrainDetailId>(item3.detailIds)
							});
						}
					}

					var floorColliderUnitIdSpecs = customOverrides7.floorColliderUnitIdSpecs;
					if (floorColliderUnitIdSpecs != null)
					{
						foreach (var item4 in floorColliderUnitIdSpecs)
						{
							if (ResourceSingleton<GlobalAssetManager>.Instance.customFloorColliderUnitIdSpecs == null)
							{
								ResourceSingleton<GlobalAssetManager>.Instance.customFloorColliderUnitIdSpecs = new List<GlobalAssetManager.UnitIdFloorColliderSpec>();
							}

							ResourceSingleton<GlobalAssetManager>.Instance.customFloorColliderUnitIdSpecs.Add(item4);
						}
					}

					var floorColliderUtilityUnitSpecificBuildingIdSpecs = customOverrides7.floorColliderUtilityUnitSpecificBuildingIdSpecs;
					if (floorColliderUtilityUnitSpecificBuildingIdSpecs != null)
					{
						foreach (var item5 in floorColliderUtilityUnitSpecificBuildingIdSpecs)
						{
							if (ResourceSingleton<GlobalAssetManager>.Instance.customFloorColliderUtilityUnitSpecificBuildingIdSpecs == null)
							{
								ResourceSingleton<GlobalAssetManager>.Instance.customFloorColliderUtilityUnitSpecificBuildingIdSpecs = new List<GlobalAssetManager.BuildingIdUtilityUnitFloorColliderSpec>();
							}

							ResourceSingleton<GlobalAssetManager>.Instance.customFloorColliderUtilityUnitSpecificBuildingIdSpecs.Add(item5);
						}
					}

					ResourceSingleton<GlobalAssetManager>.Instance.customTerrainDetailDarkness = customOverrides7.detailDarkness;
					if (!string.IsNullOrEmpty(customOverrides7.waterFoamColor))
					{
						ResourceSingleton<GlobalAssetManager>.Instance.customWaterFoamColor = customOverrides7.waterFoamColor.ToColor();
					}
				}
				catch (Exception ex22)
				{
					Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex22);
				}

				continue;
			}

			if (text2 == "translations.csv")
			{
				var text4 = LocalizationManager.Sources[0].Import_CSV(string.Empty, File.ReadAllText(text), eSpreadsheetUpdateMode.Merge, ',');
				Debug.Log("#MOD# .... result:" + text4);
				LocalizationManager.LocalizeAll(true);
				continue;
			}

			if (text2 == "bot_names.txt")
			{
				var lines = File.ReadAllLines(text);
				ResourceSingleton<NameGenerator>.Instance.SetNameList(lines);
				continue;
			}

			switch (text3)
			{
				case ".meta":
				case ".cs":
					continue;
				case ".json":
					switch (text2.Split('_')[0])
					{
						case "animal":
							try
							{
								var info = JsonConvert.DeserializeObject<AnimalInfo>(File.ReadAllText(text), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.ANIMAL, info);
							}
							catch (Exception ex23)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex23);
							}
							continue;
						case "boat":
							try
							{
								var info12 = JsonConvert.DeserializeObject<BoatInfo>(File.ReadAllText(text), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.BOAT, info12);
							}
							catch (Exception ex34)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex34);
							}
							continue;
						case "bridge":
							try
							{
								var info13 = JsonConvert.DeserializeObject<BridgeInfo>(File.ReadAllText(text), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.BRIDGE, info13);
							}
							catch (Exception ex35)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex35);
							}
							continue;
						case "building":
							try
							{
								var info11 = JsonConvert.DeserializeObject<BuildingInfo>(File.ReadAllText(text), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.BUILDING, info11);
							}
							catch (Exception ex33)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex33);
							}
							continue;
						case "flora":
							try
							{
								var info14 = JsonConvert.DeserializeObject<FloraInfo>(File.ReadAllText(text), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.FLORA, info14);
							}
							catch (Exception ex36)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex36);
							}
							continue;
						case "landroute":
							try
							{
								var info6 = JsonConvert.DeserializeObject<LandRouteInfo>(File.ReadAllText(text), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.LAND_ROUTE, info6);
							}
							catch (Exception ex28)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex28);
							}
							continue;
						case "naturalresource":
							try
							{
								var info9 = JsonConvert.DeserializeObject<NaturalResourceInfo>(File.ReadAllText(text), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.NATURAL_RESOURCE, info9);
							}
							catch (Exception ex31)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex31);
							}
							continue;
						case "projectile":
							try
							{
								var info8 = JsonConvert.DeserializeObject<ProjectileInfo>(File.ReadAllText(text), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.PROJECTILE, info8);
							}
							catch (Exception ex30)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex30);
							}
							continue;
						case "resource":
							try
							{
								var info5 = JsonConvert.DeserializeObject<ResourceInfo>(File.ReadAllText(text), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.RESOURCE, info5);
							}
							catch (Exception ex27)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex27);
							}
							continue;
						case "roadbridge":
							try
							{
								var info7 = JsonConvert.DeserializeObject<RoadBridgeInfo>(File.ReadAllText(text), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.ROAD_BRIDGE, info7);
							}
							catch (Exception ex29)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex29);
							}
							continue;
						case "structure":
							try
							{
								var info3 = JsonConvert.DeserializeObject<StructureInfo>(File.ReadAllText(text), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.STRUCTURE, info3);
							}
							catch (Exception ex25)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex25);
							}
							continue;
						case "tech":
							try
							{
								var info4 = JsonConvert.DeserializeObject<TechInfo>(File.ReadAllText(text), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddTech(info4);
							}
							catch (Exception ex26)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex26);
							}
							continue;
						case "train":
							try
							{
								var info2 = JsonConvert.DeserializeObject<TrainInfo>(File.ReadAllText(text), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.TRAIN, info2);
							}
							catch (Exception ex24)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex24);
							}
							continue;
						case "unit":
							try
							{
								var info10 = JsonConvert.DeserializeObject<UnitInfo>(File.ReadAllText(text), new JsonSerializerSettings
								{
									TypeNameHandling = TypeNameHandling.Auto,
									SerializationBinder = new ModTypeBinder()
								});
								codex.AddEntity(EntityInfo.Type.UNIT, info10);
							}
							catch (Exception ex32)
							{
								Debug.LogErrorFormat("#MOD# ***** Processing failed: {0}", ex32);
							}
							continue;
						default:
							{
								var item8 = text2;
								unprocessedFilenames.Add(item8);
								continue;
							}
					}
				default:
					{
						var item6 = text2;
						unprocessedFilenames.Add(item6);
						continue;
					}
			}
		}
	}

	private void ProcessCodexStage2(ref HashSet<string> unprocessedFilenames2)
	{
		var files = Directory.GetFiles(GetDirectory(), "*.*", SearchOption.AllDirectories);
		Array.Sort(files, StringComparer.InvariantCultureIgnoreCase);
		string[] array = files;
		foreach (var text in array)
		{
			var text2 = Path.GetFileName(text).ToLowerInvariant();
			var extension = Path.GetExtension(text).ToLowerInvariant();
			switch (extension)
			{
				case ".bundle":
				case ".dll":
					continue;
				case ".png":
					{
						var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(text);
						var array2 = fileNameWithoutExtension.Split('_');
						if (array2.Length <= 1)
						{
							continue;
						}

						var texture2D = new Texture2D(2, 2, GraphicsFormat.R8G8B8A8_SRGB, 0, TextureCreationFlags.None);
						ImageConversion.LoadImage(texture2D, File.ReadAllBytes(text));
						var sprite = Sprite.Create(texture2D, new Rect(0f, 0f, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
						sprite.name = fileNameWithoutExtension;
						switch (array2[0].ToLowerInvariant())
						{
							case "naturalresource":
							case "natu":
								sprite.name = sprite.name.Replace("naturalresource", "natu");
								if (int.TryParse(array2[1], out var result))
								{
									IconManager.instance.AddSpriteIcon((NaturalResourceID)result, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "resource":
							case "item":
								sprite.name = sprite.name.Replace("resource", "item");
								if (int.TryParse(array2[1], out var result2))
								{
									IconManager.instance.AddSpriteIcon((ItemID)result2, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "resourcecategory":
							case "itemcategory":
							case "cate":
								sprite.name = sprite.name.Replace("resourcecategory", "cate");
								if (int.TryParse(array2[1], out var result3))
								{
									IconManager.instance.AddSpriteIcon((Item.Category)result3, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "tech":
								if (int.TryParse(array2[1], out var result4))
								{
									IconManager.instance.AddSpriteIcon((TechID)result4, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "flora":
							case "flor":
								sprite.name = sprite.name.Replace("flora", "flor");
								if (int.TryParse(array2[1], out var result5))
								{
									IconManager.instance.AddSpriteIcon((FloraID)result5, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "animal":
							case "anim":
								sprite.name = sprite.name.Replace("animal", "anim");
								if (int.TryParse(array2[1], out var result6))
								{
									IconManager.instance.AddSpriteIcon((AnimalID)result6, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "watercontent":
							case "wate":
								sprite.name = sprite.name.Replace("watercontent", "wate");
								if (int.TryParse(array2[1], out var result7))
								{
									IconManager.instance.AddSpriteIcon((WaterContentID)result7, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "boat":
								if (int.TryParse(array2[1], out var result8))
								{
									IconManager.instance.AddSpriteIcon((BoatID)result8, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "building":
								if (int.TryParse(array2[1], out var result9))
								{
									Age age = Age.LEVEL_1;
									switch (array2.Length > 2 ? array2[2] : "")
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

									IconManager.instance.AddSpriteIcon((BuildingID)result9, age, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "misccategory":
							case "misc":
								sprite.name = sprite.name.Replace("misccategory", "misc");
								if (int.TryParse(array2[1], out var result10))
								{
									IconManager.instance.AddSpriteIcon((Game.MiscellaneousCategory)result10, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "buildcategory":
								if (int.TryParse(array2[1], out var result11))
								{
									IconManager.instance.AddSpriteIcon((ConstructionPanelUI.BuildCategory)result11, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "landroute":
							case "land":
								sprite.name = sprite.name.Replace("landroute", "land");
								if (int.TryParse(array2[1], out var result12))
								{
									IconManager.instance.AddSpriteIcon((LandRouteID)result12, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "landroutefloor":
								if (int.TryParse(array2[1], out var result13))
								{
									var texture2D2 = new Texture2D(2, 2, TextureFormat.RGBA32, false);
									ImageConversion.LoadImage(texture2D2, File.ReadAllBytes(text));
									var width = texture2D2.width;
									var height = texture2D2.height;
									if (width != 1768 || height != 272)
									{
										Debug.LogErrorFormat("#MOD# Land Route textures need to be 1768x272");
									}
									else
									{
										var obj = ResourceSingleton<GlobalAssetManager>.Instance;
										if (obj.customLandRouteTextureRefs == null)
										{
											obj.customLandRouteTextureRefs = new List<GlobalAssetManager.LandRouteTextureRef>();
										}

										ResourceSingleton<GlobalAssetManager>.Instance.customLandRouteTextureRefs.Add(new GlobalAssetManager.LandRouteTextureRef
										{
											texture = texture2D2,
											pathLandRouteId = (LandRouteID)result13,
											roadLandRouteId = (LandRouteID)(result13 + 1)
										});
									}
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "buildingfloor":
								if (int.TryParse(array2[1], out var result14))
								{
									Age age2 = Age.LEVEL_1;
									switch (array2.Length > 2 ? array2[2] : "")
									{
										case "L1":
											age2 = Age.LEVEL_1;
											break;
										case "L2":
											age2 = Age.LEVEL_2;
											break;
										case "L3":
											age2 = Age.LEVEL_3;
											break;
										case "L4":
											age2 = Age.LEVEL_4;
											break;
										case "L5":
											age2 = Age.LEVEL_5;
											break;
									}

									var texture2D3 = new Texture2D(2, 2, TextureFormat.RGBA32, false);
									ImageConversion.LoadImage(texture2D3, File.ReadAllBytes(text));
									var obj = ResourceSingleton<GlobalAssetManager>.Instance;
									if (obj.customBuildingTextureRefs == null)
									{
										obj.customBuildingTextureRefs = new List<GlobalAssetManager.BuildingTextureRef>();
									}

									ResourceSingleton<GlobalAssetManager>.Instance.customBuildingTextureRefs.Add(new GlobalAssetManager.BuildingTextureRef
									{
										texture = texture2D3,
										buildingAge = new BuildingAge((BuildingID)result14, age2)
									});
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "dynamicfloor":
								if (int.TryParse(array2[1], out var result15))
								{
									var texture2D4 = new Texture2D(2, 2, TextureFormat.RGBA32, false);
									ImageConversion.LoadImage(texture2D4, File.ReadAllBytes(text));
									var obj = ResourceSingleton<GlobalAssetManager>.Instance;
									if (obj.customDynamicFloorTextureRefs == null)
									{
										obj.customDynamicFloorTextureRefs = new List<GlobalAssetManager.DynamicFloorTextureRef>();
									}

									ResourceSingleton<GlobalAssetManager>.Instance.customDynamicFloorTextureRefs.Add(new GlobalAssetManager.DynamicFloorTextureRef
									{
										dynamicFloorId = (DynamicFloorId)result15,
										texture = texture2D4
									});
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "structurefloor":
								if (int.TryParse(array2[1], out var result16))
								{
									var texture2D5 = new Texture2D(2, 2, TextureFormat.RGBA32, false);
									ImageConversion.LoadImage(texture2D5, File.ReadAllBytes(text));
									var obj = ResourceSingleton<GlobalAssetManager>.Instance;
									if (obj.customStructureTextureRefs == null)
									{
										obj.customStructureTextureRefs = new List<GlobalAssetManager.StructureTextureRef>();
									}

									ResourceSingleton<GlobalAssetManager>.Instance.customStructureTextureRefs.Add(new GlobalAssetManager.StructureTextureRef
									{
										structureId = (StructureID)result16,
										texture = texture2D5
									});
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "trackfloor":
								if (int.TryParse(array2[1], out var result17))
								{
									var texture2D6 = new Texture2D(2, 2, TextureFormat.RGBA32, false);
									ImageConversion.LoadImage(texture2D6, File.ReadAllBytes(text));
									var obj = ResourceSingleton<GlobalAssetManager>.Instance;
									if (obj.customTrackTextureRefs == null)
									{
										obj.customTrackTextureRefs = new List<GlobalAssetManager.TrackTextureRef>();
									}

									ResourceSingleton<GlobalAssetManager>.Instance.customTrackTextureRefs.Add(new GlobalAssetManager.TrackTextureRef
									{
										trackId = (TrackID)result17,
										texture = texture2D6
									});
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "terraindetail":
								if (int.TryParse(array2[1], out var result18))
								{
									var texture2D7 = new Texture2D(2, 2, TextureFormat.RGBA32, false);
									ImageConversion.LoadImage(texture2D7, File.ReadAllBytes(text));
									var obj = ResourceSingleton<GlobalAssetManager>.Instance;
									if (obj.customTerrainDetailTextureRefs == null)
									{
										obj.customTerrainDetailTextureRefs = new List<GlobalAssetManager.TerrainDetailTextureRef>();
									}

									ResourceSingleton<GlobalAssetManager>.Instance.customTerrainDetailTextureRefs.Add(new GlobalAssetManager.TerrainDetailTextureRef
									{
										detailId = (TerrainDetailId)result18,
										texture = texture2D7
									});
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "terrainoverlay":
								if (int.TryParse(array2[1], out var result19))
								{
									var texture2D8 = new Texture2D(2, 2, TextureFormat.RGBA32, false);
									ImageConversion.LoadImage(texture2D8, File.ReadAllBytes(text));
									var obj = ResourceSingleton<GlobalAssetManager>.Instance;
									if (obj.customTerrainOverlayTextureRefs == null)
									{
										obj.customTerrainOverlayTextureRefs = new List<GlobalAssetManager.TerrainOverlayTextureRef>();
									}

									ResourceSingleton<GlobalAssetManager>.Instance.customTerrainOverlayTextureRefs.Add(new GlobalAssetManager.TerrainOverlayTextureRef
									{
										overlayId = (TerrainOverlayId)result19,
										texture = texture2D8
									});
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							case "globalstoragecategory":
								if (int.TryParse(array2[1], out var result20))
								{
									IconManager.instance.AddSpriteIcon((GlobalStorageCategoryIconUI.Category)result20, sprite);
								}
								else
								{
									Debug.LogErrorFormat("#MOD# ERROR - unable to parse '{0}' as integer ID for file: {1}", array2[1], fileNameWithoutExtension);
								}

								break;
							default:
								switch (fileNameWithoutExtension)
								{
									case "bot_material_main":
										{
											var texture2D7 = new Texture2D(2, 2);
											ImageConversion.LoadImage(texture2D7, File.ReadAllBytes(text));
											ResourceSingleton<GlobalAssetManager>.Instance.customBotColourTxr = texture2D7;
											break;
										}
									case "bot_material_ramp":
										{
											var texture2D2 = new Texture2D(2, 2);
											ImageConversion.LoadImage(texture2D2, File.ReadAllBytes(text));
											ResourceSingleton<GlobalAssetManager>.Instance.customBotRampTxr = texture2D2;
											break;
										}
									case "water_ramp":
										{
											var texture2D2 = new Texture2D(2, 2);
											ImageConversion.LoadImage(texture2D2, File.ReadAllBytes(text));
											ResourceSingleton<GlobalAssetManager>.Instance.customWaterRamp = texture2D2;
											break;
										}
								}

								break;
						}

						continue;
					}
				case ".assetbundle":
					{
						var assetBundle = AssetBundle.LoadFromFile(text);
						if (assetBundle == null)
						{
							Debug.LogErrorFormat("#MOD# Failed to load AssetBundle! - file:{0}", text);
						}
						else
						{
							var array2 = assetBundle.LoadAllAssets<GameObject>();
							foreach (var gameObject in array2)
							{
								var array3 = gameObject.name.Split('_');
								if (array3.Length <= 1)
								{
									continue;
								}

								if (int.TryParse(array3[1], out var type))
								{
									var type2 = EntityInfo.Type._NONE;
									switch (array3[0].ToLowerInvariant())
									{
										case "animal":
											type2 = EntityInfo.Type.ANIMAL;
											break;
										case "resource":
											type2 = EntityInfo.Type.RESOURCE;
											break;
										case "building":
											type2 = EntityInfo.Type.BUILDING;
											break;
										case "boat":
											type2 = EntityInfo.Type.BOAT;
											break;
										case "structure":
											type2 = EntityInfo.Type.STRUCTURE;
											break;
										case "flora":
											type2 = EntityInfo.Type.FLORA;
											break;
										case "projectile":
											type2 = EntityInfo.Type.PROJECTILE;
											break;
										case "naturalresource":
											type2 = EntityInfo.Type.NATURAL_RESOURCE;
											break;
										case "tradeterminal":
											{
												var gameObject2 = UnityEngine.Object.Instantiate(gameObject);
												PrefabManager.instance.AddTradeTerminalPrefab((BuildingID)type, gameObject2, isCustom: true);
												instantiatedGameObjects.Add(gameObject2);
												break;
											}
										default:
											Debug.LogErrorFormat("#MOD# Unknown GameObject: {0} found in {1}", array3[0].ToLowerInvariant(), text);
											break;
									}

									if (type2 != EntityInfo.Type._NONE)
									{
										var gameObject3 = UnityEngine.Object.Instantiate(gameObject);
										PrefabManager.instance.AddPrefab(type2, type, gameObject3, isCustom: true);
										instantiatedGameObjects.Add(gameObject3);
										Debug.LogFormat("#MOD# Successfully added GameObject: {0}", gameObject.name);
									}

									continue;
								}

								if (!(array3[0] == "subasset"))
								{
									continue;
								}

								var result21 = 0;
								int.TryParse(array3[2], out result21);
								switch (array3[1])
								{
									case "treefieldtree":
										{
											var gameObject4 = UnityEngine.Object.Instantiate(gameObject);
											var treeFieldTreeRender = gameObject4.GetComponent<TreeFieldTreeRender>();
											if (treeFieldTreeRender == null)
											{
												treeFieldTreeRender = gameObject4.AddComponent<TreeFieldTreeRender>();
											}

											treeFieldTreeRender.ProcessSubObjects();
											ResourceSingleton<AssetPoolManager>.Instance.RegisterCustomSubAssetItem(treeFieldTreeRender, (int)ResourceSingleton<GlobalAssetManager>.Instance.subAssetTypeDict[treeFieldTreeRender.GetType()], result21);
											instantiatedGameObjects.Add(gameObject4);
											break;
										}
									case "plantablefieldplantable":
										{
											var gameObject4 = UnityEngine.Object.Instantiate(gameObject);
											var plantableFieldPlantableRender = gameObject4.GetComponent<PlantableFieldPlantableRender>();
											if (plantableFieldPlantableRender == null)
											{
												plantableFieldPlantableRender = gameObject4.AddComponent<PlantableFieldPlantableRender>();
											}

											ResourceSingleton<AssetPoolManager>.Instance.RegisterCustomSubAssetItem(plantableFieldPlantableRender, (int)ResourceSingleton<GlobalAssetManager>.Instance.subAssetTypeDict[plantableFieldPlantableRender.GetType()], result21);
											instantiatedGameObjects.Add(gameObject4);
											break;
										}
									case "naturalresource":
										{
											var gameObject4 = UnityEngine.Object.Instantiate(gameObject);
											var naturalResourceSubRender = gameObject4.GetComponent<NaturalResourceSubRender>();
											if (naturalResourceSubRender == null)
											{
												naturalResourceSubRender = gameObject4.AddComponent<NaturalResourceSubRender>();
											}

											int.TryParse(array3[3], out var result22);
											ResourceSingleton<AssetPoolManager>.Instance.RegisterCustomSubAssetItem(naturalResourceSubRender, 50 + result21, result22);
											instantiatedGameObjects.Add(gameObject4);
											break;
										}
									case "mountainmine":
										{
											var gameObject4 = UnityEngine.Object.Instantiate(gameObject);
											var naturalResourceMountainMineSubRender = gameObject4.GetComponent<NaturalResourceMountainMineSubRender>();
											if (naturalResourceMountainMineSubRender == null)
											{
												naturalResourceMountainMineSubRender = gameObject4.AddComponent<NaturalResourceMountainMineSubRender>();
											}

											int.TryParse(array3[3], out var result23);
											ResourceSingleton<AssetPoolManager>.Instance.RegisterCustomSubAssetItem(naturalResourceMountainMineSubRender, 100 + result21, result23);
											instantiatedGameObjects.Add(gameObject4);
											break;
										}
								}
							}

							assetBundle.Unload(false);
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

			var item = text2;
			unprocessedFilenames2.Add(item);
		}
	}

	private void PrefabHandleOnCompleted(AsyncOperationHandle<IResourceLocator> obj)
	{
		Debug.Log("PrefabHandleOnCompleted - obj.Status:" + obj.Status);
		Debug.Log("PrefabHandleOnCompleted - obj.Result:" + obj.Result);
		foreach (var item in obj.Result.Keys)
		{
			Debug.Log("---- resultKey:" + item);
		}

		if (obj.Result.Locate("item_100", typeof(GameObject), out var locations))
		{
			foreach (var item2 in locations)
			{
				Debug.Log("FOUND item_100 - location:" + item2);
				var assetHandle = Addressables.LoadAssetAsync<GameObject>(item2);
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

	public static string GetScenarioDataUniqueId(string id)
	{
		return GetScenarioDataUniqueId(id, GetTypeFromScenarioDataUniqueId(id));
	}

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

	public string GetUniqueId()
	{
		return GetScenarioDataUniqueId(id, type);
	}

	public bool IsPublished()
	{
		return workshopPublishedFileId != 0;
	}

	public bool HasUnpublishedChanges()
	{
		return lastUpdatedDateTime > lastPublishedDateTime;
	}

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
