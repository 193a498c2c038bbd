/*
 * Shows one bug-report folder as a pooled list row and lets the player load or replay the saves
 * inside it. Init scans the folder's .colonistsgame files and sorts each into one of four slots:
 * main, last load, last autosave or oldest autosave. For each, it reads the metadata for the
 * slot's label and, if present, decodes a matching command file into a list of user commands. A
 * slot field stays null when no file matches, which hides its group and turns its Click handlers
 * into no-ops. Deactivate clears every slot and event before the row returns to the pool, so the
 * next Init starts from empty slots.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MiroRix.UI;
using DarkTonic.MasterAudio;
using I2.Loc;
using TMPro;
using UnityEngine;

public class BugReportRowUI : AssetPoolItem {
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI timestampLbl;
    public GameObject mainGrp;
    public TextMeshProUGUI mainTimestampLbl;
    public GameObject mainGrpContinueReplayGrp;
    public GameObject lastLoadGrp;
    public TextMeshProUGUI lastLoadTimestampLbl;
    public GameObject lastAutosaveGrp;
    public TextMeshProUGUI lastAutosaveTimestampLbl;
    public GameObject oldestAutosaveGrp;
    public TextMeshProUGUI oldestAutosaveTimestampLbl;
    
    [Header("audio")]
    [SoundGroup]
    public string saveGameButtonSFX;
    [SoundGroup]
    public string deleteGameButtonSFX;

    private string bugReportFolder;

    private float lastClick;
    /// <summary>
    /// Main slot: any .colonistsgame whose name matches none of the last-load or autosave patterns;
    /// null until Init finds one.
    /// </summary>
    private SaveGameFile saveGameFile;
    private SaveGameFile lastLoadSaveGameFile;
    private SaveGameFile lastAutosaveSaveGameFile;
    private SaveGameFile oldestAutosaveSaveGameFile;
    
    /// <summary>
    /// Commands decoded from the slot's companion .colonistsucs file; stays null when that file is
    /// absent or its deserialisation throws, and is passed on as is to LoadAndReplayGame.
    /// </summary>
    private List<UserCommand> continueCommands;
    private List<UserCommand> lastLoadCommands;
    private List<UserCommand> lastAutosaveCommands;
    private List<UserCommand> oldestAutosaveCommands;
    
    public event System.Action<SaveGameFile> onSelect;
    public event System.Action<SaveGameFile> onDoubleClick;

    /// <summary>
    /// Expects the slot fields to be null on entry, as a fresh or deactivated row leaves them; Init
    /// itself only sets fields, so slots are cleared solely by Deactivate.
    /// </summary>
    public void Init(DirectoryInfo directoryInfo) {
        titleLbl.text = directoryInfo.Name;
        timestampLbl.text = directoryInfo.LastWriteTime.ToString(CultureInfo.CurrentCulture);
        // Labels are blanked first because pooled rows reuse them; a slot whose metadata cannot be
        // read keeps an empty label.
        mainTimestampLbl.text = "";
        lastLoadTimestampLbl.text = "";
        lastAutosaveTimestampLbl.text = "";
        oldestAutosaveTimestampLbl.text = "";
        
        // Only files directly in the folder are listed; their order matters only when two files
        // map to the same slot, in which case the later one replaces the earlier.
        var saveGameFiles = directoryInfo.GetFiles();
        foreach (var saveGameFile in saveGameFiles) {
            // Ordinal, case-sensitive extension match, so every other file, including the
            // .colonistsucs command files, is skipped here and read only by path below.
            if (string.Equals(saveGameFile.Extension, ".colonistsgame")) {
                var filenameWithoutExtension = Path.GetFileNameWithoutExtension(saveGameFile.Name);
                // Example: a folder "crash1" holding "_last_load.colonistsgame" fills
                // lastLoadSaveGameFile with folder "crash1" and that filename, then reads
                // "last_load_commands.colonistsucs" from the same folder.
                if (string.Equals(filenameWithoutExtension, "_last_load")) {
                    lastLoadSaveGameFile = new SaveGameFile {
                        type = SaveGame.Type.BUG_REPORT,
                        folder = directoryInfo.Name,
                        filename = saveGameFile.Name
                    };

                    // Metadata is looked up by folder name under the user bug-report directory,
                    // while the command file below uses directoryInfo.FullName, so both name the
                    // same folder only when it sits directly in that directory; a null result just
                    // leaves the label empty.
                    var saveGameMeta = ResourceSingleton<SaveGameManager>.Instance.GetSaveGameMeta(lastLoadSaveGameFile.filename, Path.Combine(BugReportManager.GetUserBugReportDirectory(), lastLoadSaveGameFile.folder));
                    if(saveGameMeta != null)
                        lastLoadTimestampLbl.text = saveGameMeta.gameTicks.FormatGameTimeWordy();

                    var commandFileInfoPath = Path.Combine(directoryInfo.FullName, "last_load_commands.colonistsucs");
                    if (File.Exists(commandFileInfoPath)) {
                        var fileStream = File.OpenRead(commandFileInfoPath);
                        // The decompressed bytes go into a buffer shared on the SaveGameManager
                        // instance; they are deserialised from offset 0 straight away, before any
                        // later file in the loop overwrites that buffer.
                        SaveGameManager.Decompress(fileStream, ref ResourceSingleton<SaveGameManager>.Instance.tempUserCommandSetBuffer);
                        fileStream.Close();

                        // Only deserialisation is guarded: on an exception the error is logged and
                        // lastLoadCommands stays null, so the slot can still be loaded but replays
                        // with no commands.
                        try {
                            var userCommandSet = new UserCommandSet();
                            userCommandSet.Deserialise(ResourceSingleton<SaveGameManager>.Instance.tempUserCommandSetBuffer, 0);
                            lastLoadCommands = userCommandSet.commands;
                        }
                        catch (System.Exception e) {
                            Debug.LogError("oh no - e:" + e);
                        }
                    }
                }
                else if (filenameWithoutExtension.Equals("_last_autosave")) {
                    lastAutosaveSaveGameFile = new SaveGameFile {
                        type = SaveGame.Type.BUG_REPORT,
                        folder = directoryInfo.Name,
                        filename = saveGameFile.Name
                    };

                    var saveGameMeta = ResourceSingleton<SaveGameManager>.Instance.GetSaveGameMeta(lastAutosaveSaveGameFile.filename, Path.Combine(BugReportManager.GetUserBugReportDirectory(), lastAutosaveSaveGameFile.folder));
                    if(saveGameMeta != null)
                        lastAutosaveTimestampLbl.text = saveGameMeta.gameTicks.FormatGameTimeWordy();

                    var commandFileInfoPath = Path.Combine(directoryInfo.FullName, "last_autosave_commands.colonistsucs");
                    if (File.Exists(commandFileInfoPath)) {
                        var fileStream = File.OpenRead(commandFileInfoPath);
                        SaveGameManager.Decompress(fileStream, ref ResourceSingleton<SaveGameManager>.Instance.tempUserCommandSetBuffer);
                        fileStream.Close();

                        try {
                            var userCommandSet = new UserCommandSet();
                            userCommandSet.Deserialise(ResourceSingleton<SaveGameManager>.Instance.tempUserCommandSetBuffer, 0);
                            lastAutosaveCommands = userCommandSet.commands;
                        }
                        catch (System.Exception e) {
                            Debug.LogError("oh no - e:" + e);
                        }
                    }
                }
                else if (filenameWithoutExtension.Equals("_oldest_autosave")) {
                    // Oldest-autosave slot, handled with the same steps as the last-load branch
                    // but with its own label, command file and fields.
                    oldestAutosaveSaveGameFile = new SaveGameFile {
                        type = SaveGame.Type.BUG_REPORT,
                        folder = directoryInfo.Name,
                        filename = saveGameFile.Name
                    };

                    var saveGameMeta = ResourceSingleton<SaveGameManager>.Instance.GetSaveGameMeta(oldestAutosaveSaveGameFile.filename, Path.Combine(BugReportManager.GetUserBugReportDirectory(), oldestAutosaveSaveGameFile.folder));
                    if(saveGameMeta != null)
                        oldestAutosaveTimestampLbl.text = saveGameMeta.gameTicks.FormatGameTimeWordy();

                    var commandFileInfoPath = Path.Combine(directoryInfo.FullName, "oldest_autosave_commands.colonistsucs");
                    if (File.Exists(commandFileInfoPath)) {
                        var fileStream = File.OpenRead(commandFileInfoPath);
                        SaveGameManager.Decompress(fileStream, ref ResourceSingleton<SaveGameManager>.Instance.tempUserCommandSetBuffer);
                        fileStream.Close();

                        try {
                            var userCommandSet = new UserCommandSet();
                            userCommandSet.Deserialise(ResourceSingleton<SaveGameManager>.Instance.tempUserCommandSetBuffer, 0);
                            oldestAutosaveCommands = userCommandSet.commands;
                        }
                        catch (System.Exception e) {
                            Debug.LogError("oh no - e:" + e);
                        }
                    }
                }
                else if (filenameWithoutExtension.Contains("autosave")) {
                    lastAutosaveSaveGameFile = new SaveGameFile {
                        type = SaveGame.Type.BUG_REPORT,
                        folder = directoryInfo.Name,
                        filename = saveGameFile.Name
                    };
                    var saveGameMeta = ResourceSingleton<SaveGameManager>.Instance.GetSaveGameMeta(lastAutosaveSaveGameFile.filename, Path.Combine(BugReportManager.GetUserBugReportDirectory(), lastAutosaveSaveGameFile.folder));
                    if(saveGameMeta != null)
                        lastAutosaveTimestampLbl.text = saveGameMeta.gameTicks.FormatGameTimeWordy();
                    
                    var commandFileInfoPath = Path.Combine(directoryInfo.FullName, "last_autosave_commands.colonistsucs");
                    if (File.Exists(commandFileInfoPath)) {
                        var fileStream = File.OpenRead(commandFileInfoPath);
                        SaveGameManager.Decompress(fileStream, ref ResourceSingleton<SaveGameManager>.Instance.tempUserCommandSetBuffer);
                        fileStream.Close();

                        try {
                            var userCommandSet = new UserCommandSet();
                            userCommandSet.Deserialise(ResourceSingleton<SaveGameManager>.Instance.tempUserCommandSetBuffer, 0);
                            lastAutosaveCommands = userCommandSet.commands;
                        }
                        catch (System.Exception e) {
                            Debug.LogError("oh no - e:" + e);
                        }
                    }
                }
                else {
                    this.saveGameFile = new SaveGameFile {
                        type = SaveGame.Type.BUG_REPORT,
                        folder = directoryInfo.Name,
                        filename = saveGameFile.Name
                    };
                    var saveGameMeta = ResourceSingleton<SaveGameManager>.Instance.GetSaveGameMeta(this.saveGameFile.filename, Path.Combine(BugReportManager.GetUserBugReportDirectory(), this.saveGameFile.folder));
                    if(saveGameMeta != null)
                        mainTimestampLbl.text = saveGameMeta.gameTicks.FormatGameTimeWordy();
                    
                    var commandFileInfoPath = Path.Combine(directoryInfo.FullName, "continue_commands.colonistsucs");
                    if (File.Exists(commandFileInfoPath)) {
                        var fileStream = File.OpenRead(commandFileInfoPath);
                        SaveGameManager.Decompress(fileStream, ref ResourceSingleton<SaveGameManager>.Instance.tempUserCommandSetBuffer);
                        fileStream.Close();

                        try {
                            var userCommandSet = new UserCommandSet();
                            userCommandSet.Deserialise(ResourceSingleton<SaveGameManager>.Instance.tempUserCommandSetBuffer, 0);
                            continueCommands = userCommandSet.commands;
                        }
                        catch (System.Exception e) {
                            Debug.LogError("oh no - e:" + e);
                        }
                    }
                }
            }
        }

        // Visibility follows the slot fields: a group is shown only if its file was found, and the
        // continue-replay group only if continue commands decoded successfully.
        mainGrp.SetActive(this.saveGameFile != null);
        mainGrpContinueReplayGrp.SetActive(continueCommands != null);
        lastLoadGrp.SetActive(lastLoadSaveGameFile != null);
        lastAutosaveGrp.SetActive(lastAutosaveSaveGameFile != null);
        oldestAutosaveGrp.SetActive(oldestAutosaveSaveGameFile != null);
    }

    /// <summary>
    /// Clears subscribers and all slots so a pooled row reused for another folder neither fires old
    /// handlers nor shows stale saves; base.Deactivate runs last.
    /// </summary>
    public override void Deactivate() {
        onSelect = null;
        onDoubleClick = null;
        saveGameFile = null;
        lastLoadSaveGameFile = null;
        lastAutosaveSaveGameFile = null;
        oldestAutosaveSaveGameFile = null;
        continueCommands = null;
        lastLoadCommands = null;
        lastAutosaveCommands = null;
        oldestAutosaveCommands = null;
        base.Deactivate();
    }

    /// <summary>
    /// Holding either Alt key skips the confirmation and calls ConfirmDelete at once; otherwise an
    /// alert window calls it only if the player accepts. The delete sound plays in both cases.
    /// </summary>
    private void DoDelete() {
        MasterAudio.PlaySoundAndForget(deleteGameButtonSFX);
        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
        {
            ConfirmDelete();
        }
        else
        {
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams
            {
                message = LocalizationManager.GetTranslation("DeleteSavegameWarning"),
                yesAction = ConfirmDelete
            });
        }
    }

    private void ConfirmDelete() {
    }

    /// <summary>
    /// In gameplay the current game is quit with this save passed along; elsewhere the save is
    /// loaded directly, both with false as the second argument. The three load handlers below
    /// follow the same pattern for their own slots.
    /// </summary>
    public void ClickLoad() {
        if (saveGameFile == null)
            return;

        Debug.LogFormat("saveGameFile--- : {0}", saveGameFile.filename);
        if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY) {
            CoreManager.instance.QuitGame(saveGameFile, false);
        } else {
            CoreManager.instance.LoadGame(saveGameFile, false);
        }
    }

    public void ClickLoadFromLastLoad() {
        if (lastLoadSaveGameFile == null)
            return;
        if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY) {
            CoreManager.instance.QuitGame(lastLoadSaveGameFile, false);
        } else {
            CoreManager.instance.LoadGame(lastLoadSaveGameFile, false);
        }
    }

    public void ClickLoadFromLastAutoSave() {
        if (lastAutosaveSaveGameFile == null)
            return;
        if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY) {
            CoreManager.instance.QuitGame(lastAutosaveSaveGameFile, false);
        } else {
            CoreManager.instance.LoadGame(lastAutosaveSaveGameFile, false);
        }
    }

    public void ClickLoadFromOldestAutoSave() {
        if (oldestAutosaveSaveGameFile == null)
            return;
        if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY) {
            CoreManager.instance.QuitGame(oldestAutosaveSaveGameFile, false);
        } else {
            CoreManager.instance.LoadGame(oldestAutosaveSaveGameFile, false);
        }
    }
    
    /// <summary>
    /// Replays the main save, quitting the running game first when in gameplay.
    /// </summary>
    public void ClickReplay() {
        if (saveGameFile == null)
            return;

        if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY) {
            CoreManager.instance.QuitGameAndReplay(saveGameFile);
        } else {
            CoreManager.instance.ReplayGame(saveGameFile);
        }
    }

    /// <summary>
    /// Unlike plain replay, this and the three replay handlers below act only outside gameplay and
    /// do nothing during it. continueCommands may be null, but Init hides the continue-replay group
    /// in that case.
    /// </summary>
    public void ClickContinueReplay()
    {
        if (saveGameFile == null)
            return;

        if (CoreManager.instance.mode != CoreManager.Mode.GAMEPLAY) {
            CoreManager.instance.LoadAndReplayGame(saveGameFile, continueCommands);
        }
    }
    
    /// <summary>
    /// Hands the last-load save and its decoded commands, possibly null, to LoadAndReplayGame.
    /// </summary>
    public void ClickReplayFromLastLoad() {
        if (lastLoadSaveGameFile == null)
            return;

        if (CoreManager.instance.mode != CoreManager.Mode.GAMEPLAY) {
            CoreManager.instance.LoadAndReplayGame(lastLoadSaveGameFile, lastLoadCommands);
        }
    }
    
    public void ClickReplayFromLastAutoSave() {
        if (lastAutosaveSaveGameFile == null)
            return;

        if (CoreManager.instance.mode != CoreManager.Mode.GAMEPLAY) {
            CoreManager.instance.LoadAndReplayGame(lastAutosaveSaveGameFile, lastAutosaveCommands);
        }
    }
    
    public void ClickReplayFromOldestAutoSave() {
        if (oldestAutosaveSaveGameFile == null)
            return;

        if (CoreManager.instance.mode != CoreManager.Mode.GAMEPLAY) {
            CoreManager.instance.LoadAndReplayGame(oldestAutosaveSaveGameFile, oldestAutosaveCommands);
        }
    }

    /// <summary>
    /// Entry point for the delete button; DoDelete decides between the Alt shortcut and the
    /// confirmation window.
    /// </summary>
    public void ClickDelete() {
        DoDelete();
    }
}
