/*
 * Builds the list of available mods from three sources: core folders under streaming assets, local
 * folders under persistent data, and installed Workshop subscriptions. It keeps them in three
 * lists that RefreshMods clears and refills. Init does a first refresh and hooks Workshop
 * subscribe, unsubscribe and install events so each one triggers another refresh. GetMod turns a
 * scenario id into one entry by type, building map-embedded and multiplayer entries fresh from
 * disk instead of caching them. ProcessCodexMods resolves each active id, records a ModInstance,
 * then loads the mod into the game and codex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Manages all loaded mods.
/// </summary>
public class ModManager : ResourceSingleton<ModManager> {
    /// <summary>
    /// Passed to GetMod, where any value other than None sends every non-core id to the per-game
    /// multiplayer folder.
    /// </summary>
    public enum MultiplayerMode {
        None,
        Host,
        Client
    }
    
    /// <summary>
    /// Both folder names are the same, but the local one is resolved under persistentDataPath and
    /// the core one under streamingAssetsPath.
    /// </summary>
    const string LOCAL_MODS_FOLDER = "Mods";
    const string CORE_MODS_FOLDER = "Mods";

    /// <summary>
    /// The getters return these same list instances, so a caller holding one sees it cleared and
    /// refilled on every RefreshMods.
    /// </summary>
    List<ModEntry> coreModEntries = new List<ModEntry>();
    List<ModEntry> localModEntries = new List<ModEntry>();
    List<ModEntry> workshopModEntries = new List<ModEntry>();

    public static event Action onModsChanged;
    
    /// <summary>
    /// Refreshes before subscribing, so the lists are filled even if no Workshop event ever fires.
    /// </summary>
    public void Init() {
        RefreshMods();
        WorkshopManager.onSubscribeEvent += WorkshopManagerOnonSubscribeEvent;
        // Unsubscribing shares the subscribe handler because both cases just rebuild every list.
        WorkshopManager.onUnsubscribeEvent += WorkshopManagerOnonSubscribeEvent;
        WorkshopManager.onInstallEvent += WorkshopManagerOnonInstallEvent;
    }

    void WorkshopManagerOnonSubscribeEvent(ulong id) {
        RefreshMods();
    }
    void WorkshopManagerOnonInstallEvent(ulong id) {
        RefreshMods();
    }
    
    /// <summary>
    /// Puts the name list and the lexicon back to their base contents, undoing any list swapped in
    /// through NameGenerator.SetNameList.
    /// </summary>
    public void UnInitGame() {
        ResourceSingleton<NameGenerator>.Instance.ResetToBaseNames();
        Lexicon.ResetToBase();
    }

    public List<ModEntry> GetCoreMods() {
        return coreModEntries;
    }
    
    #region Loading
    public string GetCoreModDirectory() {
        return Path.Combine(Application.streamingAssetsPath, CORE_MODS_FOLDER);
    }
    /// <summary>
    /// Creates the folder on first use, so RefreshMods can list its subdirectories even on a fresh
    /// install.
    /// </summary>
    public string GetLocalModDirectory() {
        string path = Path.Combine(Application.persistentDataPath, LOCAL_MODS_FOLDER);

        if (!Directory.Exists(path)) {
            Directory.CreateDirectory(path);
        }
        
        return path;
    }

    public List<ModEntry> GetMods() {
        return localModEntries;
    }

    public List<ModEntry> GetWorkshopMods() {
        return workshopModEntries;
    }

    /// <summary>
    /// Core ids always resolve as core, whatever the multiplayer mode. Any other id resolves by its
    /// own type when mode is None, and as Multiplayer otherwise. Example: a local-type id with mode
    /// Host goes to GetMultiplayerMod and not the local list. Local lookup uses the full id, while
    /// the other branches strip it with GetIdFromScenarioDataUniqueId. An unmatched type returns
    /// null.
    /// </summary>
    public ModEntry GetMod(string id, ulong publishedFileId = 0, MultiplayerMode multiplayerMode = MultiplayerMode.None, string multiplayerGameId = "") {
        ModEntry.Type type;
        
        if (ModEntry.GetTypeFromScenarioDataUniqueId(id) != ModEntry.Type.Core) {          // CORE mods can always be found from the ScenarioData unique id
            type = multiplayerMode == MultiplayerMode.None ? ModEntry.GetTypeFromScenarioDataUniqueId(id) : ModEntry.Type.Multiplayer;
        } else {
            type = ModEntry.Type.Core;
        }

        switch (type) {
            case ModEntry.Type.Local:
                return GetLocalMod(id);
            case ModEntry.Type.Core:
                return GetCoreMod(ModEntry.GetIdFromScenarioDataUniqueId(id));
            case ModEntry.Type.MapEmbedded:
                return GetMapEmbeddedMod(ModEntry.GetIdFromScenarioDataUniqueId(id), publishedFileId);
            case ModEntry.Type.Workshop:
                return GetWorkshopMod(ModEntry.GetIdFromScenarioDataUniqueId(id));
            case ModEntry.Type.Multiplayer:
                return GetMultiplayerMod(multiplayerMode, id, multiplayerGameId);
        }
        return null;
    }

    /// <summary>
    /// List.Find returns null when no entry matches and the first match when ids repeat; the same
    /// holds for the local and workshop lookups.
    /// </summary>
    public ModEntry GetCoreMod(string id) {
        return coreModEntries.Find(_entry => { return _entry.id == id; });
    }
    
    public ModEntry GetLocalMod(string id) {
        return localModEntries.Find(_entry => { return _entry.id == id; });
    }

    /// <summary>
    /// Can only get ModEntries that are actually available. The mod id of an embedded ModEntry is different than the mod id actually loaded in DataManager.
    /// This function is used to extract the actual mod id.
    /// </summary>
    public ModEntry GetMapEmbeddedMod(string id, ulong workshopId) {
        // With no Workshop id, the embedded mod is looked up by plain id among local mods.
        if (workshopId == 0UL) {
            return localModEntries.Find(_entry => { return _entry.id == id; });
        } else {
            // Otherwise the folder is the given id with a "__EM_" prefix inside that Workshop
            // item's folder, and the returned entry is new on each call and never added to a list.
            string embeddedId = ReusableData.FormatString("__EM_{0}", id);
            string path = Path.Combine(ResourceSingleton<WorkshopManager>.Instance.GetWorkshopFolder(workshopId), embeddedId);

            Debug.LogFormat("GetMapEmbeddedMod() - modPath: {0}", path);
            
            if (Directory.Exists(path)) {
                var entry = new ModEntry {
                    type = ModEntry.Type.MapEmbedded,
                    id = embeddedId,
                    workshopPublishedFileId = workshopId
                };
                entry.RefreshAll();
                return entry;
            } else {
                return null;
            }
        }
    }

    public ModEntry GetWorkshopMod(string id) {
        
        return workshopModEntries.Find(_entry => {
            return _entry.id == id;
        });
    }

    public ModEntry GetMultiplayerMod(MultiplayerMode multiplayerMode, string modId, string multiplayerGameId) {
        // The folder name is the stripped id, but the entry keeps the full modId; ProcessCodexMods
        // strips it again for the ModInstance id.
        string folderId = ModEntry.GetIdFromScenarioDataUniqueId(modId);
        
        Debug.LogFormat("modId: {0}, folderId: {1}, multiplayerGameId: {2}", modId, folderId, multiplayerGameId);
        // The path is <multiplayer folder>/<game id>/mods/<stripped id>, and null is returned when
        // it does not exist.
        string path = Path.Combine(ResourceSingleton<MultiplayerManager>.Instance.GetFolder(), multiplayerGameId, "mods", folderId);
        
        Debug.LogFormat("modPath: {0}", path);
            
        if (Directory.Exists(path)) {
            var entry = new ModEntry {
                type = ModEntry.Type.Multiplayer,
                id = modId,
                multiplayerGameId = multiplayerGameId
            };
            entry.RefreshAll();
            return entry;
        } else {
            return null;
        }

    }

    public void RefreshMods() {
        // All three lists are emptied first, so folders removed from disk drop out on the next
        // refresh.
        coreModEntries.Clear();
        localModEntries.Clear();
        workshopModEntries.Clear();
        
        string coreModPath = GetCoreModDirectory();
        var coreModDi = new DirectoryInfo(coreModPath);
        var coreModDirectories = coreModDi.GetDirectories();
        
        foreach (DirectoryInfo dirInfo in coreModDirectories) {
            var mod = LoadMod(ModEntry.Type.Core, dirInfo);
            // Core and Workshop entries are stamped with the folder's write time. Local entries
            // are not stamped here, so their sort key is whatever the entry holds after
            // RefreshAll.
            mod.lastUpdatedDateTime = dirInfo.LastWriteTimeUtc;
            coreModEntries.Add(mod);
        }
        
        string localModPath = GetLocalModDirectory();
        var localModDi = new DirectoryInfo(localModPath);
        var localModDirectories = localModDi.GetDirectories();
        
        foreach (DirectoryInfo dirInfo in localModDirectories) {
            localModEntries.Add(LoadMod(ModEntry.Type.Local, dirInfo));
        }
        SortLocalMods();

        
        // Only installed subscriptions are scanned, and items whose folder is missing are skipped.
        foreach (WorkshopManager.InstalledFile instFile in ResourceSingleton<WorkshopManager>.Instance.GetInstalledSubscribedItemDirectories()) {
            var dirInfo = new DirectoryInfo(instFile.directory);
            if (dirInfo.Exists) {
                // A top-level file with the .colonistsmap extension marks the item as a map, and
                // it is left out. Subfolders are not searched.
                bool hasMapEmbeddedMods = true;
                // Determine whether this is a map folder and ignore it.
                foreach (FileInfo file in dirInfo.GetFiles()) {
                    if (Path.GetExtension(file.Name) == ".colonistsmap") {
                        hasMapEmbeddedMods = false;
                        break;
                    }
                }
                if (hasMapEmbeddedMods) {
                    var mod = LoadMod(ModEntry.Type.Workshop, new DirectoryInfo(instFile.directory));
                    mod.lastUpdatedDateTime = dirInfo.LastWriteTimeUtc;
                    workshopModEntries.Add(mod);
                }
            }
        }
        SortWorkshopMods();
    }

    void SortLocalMods() {
        // Comparing file2 to file1 sorts newest first: entries stamped 10:00 and 12:00 end up with
        // 12:00 first.
        localModEntries.Sort(delegate(ModEntry file1, ModEntry file2) { return file2.lastUpdatedDateTime.CompareTo(file1.lastUpdatedDateTime); });
    }

    /// <summary>
    /// The folder name becomes the id. For Workshop mods it is also parsed as the published file
    /// id, e.g. folder "123456" gives 123456, and UInt64.Parse throws on a non-numeric name. Other
    /// types get 0.
    /// </summary>
    ModEntry LoadMod(ModEntry.Type modType, DirectoryInfo dirInfo) {
        var mod = new ModEntry {
            type = modType,
            id = dirInfo.Name,
            workshopPublishedFileId = modType == ModEntry.Type.Workshop ? UInt64.Parse(dirInfo.Name) : 0
        };
        mod.RefreshAll();

        return mod;
    }

    void SortWorkshopMods() {
        workshopModEntries.Sort(delegate(ModEntry file1, ModEntry file2) { return file2.lastUpdatedDateTime.CompareTo(file1.lastUpdatedDateTime); });
    }
    #endregion

    public void ProcessCodexMods(Game game, Codex codex, List<string> activeModIds, ref List<ModInstance> modInstances, ulong publishedFileId) {
        
        // Unloads every asset bundle and the objects loaded from them before any mod loads its
        // bundles.
        AssetBundle.UnloadAllAssetBundles(true);
        
        Debug.LogFormat("ProcessCodexMods() activeModIds: {0}, publishedFileId: {1}", activeModIds.PrintList(), publishedFileId);
        foreach(var modId in activeModIds) {
            Debug.LogFormat("ProcessCodexMods - modRequired: {0}", modId);
            // Mode comes from the global Game.instance, not the game argument: networked gives
            // Host or Client by IsHost, otherwise None. The game id is empty when there are no
            // multiplayer settings.
            ModEntry modEntry = GetMod(modId, publishedFileId, Game.instance.networkMode == Game.NetworkMode.NETWORKED ? MiroRix.Network.GameNetworkManager.instance.IsHost() ? MultiplayerMode.Host : MultiplayerMode.Client : MultiplayerMode.None, Game.instance.multiplayerGameSettings != null ? Game.instance.multiplayerGameSettings.gameId : "");
            
            Debug.LogFormat("ProcessCodexMods - mod: {0}", modEntry);
            // A missing mod is logged and skipped; no ModInstance is added and the remaining ids
            // still load.
            if (modEntry == null) {
                Debug.LogErrorFormat("Mod not found: {0}", modId);
            } else {
                // The ModInstance is added before Load runs. Multiplayer entries record the
                // stripped id, and every other type records GetUniqueId.
                modInstances.Add(new ModInstance(){id = modEntry.type == ModEntry.Type.Multiplayer ? ModEntry.GetIdFromScenarioDataUniqueId(modEntry.id) : modEntry.GetUniqueId(),
                                                   name = modEntry.metaData.title,
                                                   creator = modEntry.GetCreatorName(),
                                                   version = modEntry.metaData.version,
                                                   versionBundle = modEntry.metaData.versionBundle});
                Debug.LogFormat("  modInstances: {0}", modInstances.PrintList());

                // Loading, game setup and codex content run in this order for each mod, in the
                // order of activeModIds.
                modEntry.Load();
                modEntry.ProcessGameSetup(game);
                modEntry.ProcessContent(codex);
            }
        }
    }
}
