/*
 * Manages the game's save files. It serialises the running game into large preallocated byte
 * buffers, writes them Deflate-compressed under the persistent data folder, reads them back either
 * whole or meta-only, and keeps in-memory lists of saves sorted newest first. Autosaves rotate
 * through numbered slots. The next slot number is kept across restarts in PlayerPrefs, and a list
 * of used slots records the order in which they were used. Awake must run before any save or load,
 * because every read and write goes through the buffers it allocates, and each new read or write
 * replaces what the previous one left in them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Steamworks;
using I2.Loc;
using MiroRix.UI;

public class SaveGameManager : ResourceSingleton<SaveGameManager>
{
  /// <summary>
  /// Sorted newest first by SortSaveGames. RefreshSaveGames rebuilds it from disk, and AddSaveGame
  /// and DeleteSaveGame keep it current.
  /// </summary>
  private List<SaveGameFile> saveGameFiles = new List<SaveGameFile>();
  /// <summary>
  /// Only AddSaveGame fills this list. RefreshSaveGames clears it without reloading it.
  /// </summary>
  private List<SaveGameFileItem> saveGameFileItems = new List<SaveGameFileItem>();

  private float autoSaveGap = 900f; //15 * 60
  private float lastSaveTime;

  private const string USER_SAVE_GAME_FOLDER = "SaveGames";
  public const string AUTO_SAVE_NAME = "_autosave";
  public const string TEMP_SAVE_NAME = "_temp";
  public const string SUBMIT_SAVE_NAME = "_submit";
  public const string RECOVER_MULTIPLAYER_NAME = "_last_multiplayer";

  public event System.Action<string> onSaveGamesChanged;

  public const string SAVE_FILE_EXTENSION = ".colonistsgame";

  /// <summary>
  /// One-based slot the next autosave uses. It wraps back to 1 after
  /// ProjectRomeUser.me.autoSaveCount.
  /// </summary>
  private int currentAutoSaveId = 1;
  /// <summary>
  /// Ordered from the slot used least recently to the one used most recently, because DoAutoSave
  /// moves a reused slot to the end.
  /// </summary>
  private List<int> usedAutoSaveIds = new List<int>();

  public byte[] tempSaveGameBuffer;
  public byte[] tempSaveGameMetaBuffer;

  public int lastTempSaveGameBufferLength;
  public byte[] tempGameBuffer;
  public byte[] tempUserCommandSetBuffer;
  public byte[] tempMultiplayerSettingsBuffer;
  public byte[] tempMultiplayerUploadBuffer;
  /// <summary>
  /// Starting at -1 makes HasChangedSinceSave true even at tick 0, before any save has been made.
  /// </summary>
  public int lastSaveGameTick = -1;
  public int lastTempGameBufferLength;
  public static int currentDeserialiseBundleVersion;

  public static bool isWeird1164CustomScenarioBug;

  void Awake()
  {
    // These sizes are fixed caps. Decompress never reads past a buffer's length, so a save that
    // inflates to more than 256 MB is cut off at that size.
    tempSaveGameMetaBuffer = new byte[2 * 1024 * 1024];
    tempSaveGameBuffer = new byte[256 * 1024 * 1024];
    tempGameBuffer = new byte[128 * 1024 * 1024];
    tempUserCommandSetBuffer = new byte[8 * 1024 * 1024];
    tempMultiplayerSettingsBuffer = new byte[1 * 1024 * 1024];
    tempMultiplayerUploadBuffer = new byte[4 * 1024 * 1024];
  }

  public void InitGame()
  {
    lastSaveTime = Time.time;

    // Resumes the slot rotation from the last session, so the next autosave goes to the slot after
    // the one last written.
    currentAutoSaveId = PlayerPrefs.GetInt("PP_LAST_AUTO_SAVE_ID", 1);
    usedAutoSaveIds.Clear();
  }

  public void CheckAutoSaveGame()
  {
    // autoSaveInterval is in minutes: with 5, the autosave fires once more than 300 seconds have
    // passed. The timer is reset before DoAutoSave, so a skipped autosave still waits a full
    // interval before the next try.
    if (Time.time - lastSaveTime > 60f * ProjectRomeUser.me.autoSaveInterval)
    {
      lastSaveTime = Time.time;
      DoAutoSave();
    }
  }

  private void DoAutoSave()
  {
    // Replays, games without a scenario and any window state other than NORMAL skip the autosave
    // entirely.
    if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY) { return; }
    if (Game.instance.scenarioData.scenarioId == ScenarioID._NO_SCENARIO) { return; }

    if (WindowManager.instance.state != WindowManager.State.NORMAL) { return; }

    GameMenuWindow.wasPaused = false;
    // Removing and then adding moves a reused slot to the end, so the list never holds duplicates.
    usedAutoSaveIds.Remove(currentAutoSaveId);
    usedAutoSaveIds.Add(currentAutoSaveId);

    Debug.LogFormat("Autosaving... usedAutoSaveIds: {0}", usedAutoSaveIds.PrintInlineList());

    // The slot counter advances only in closeFunc, when the window closes.
    WindowManager.instance.OpenWindow<SavingGameWindow>(new SavingGameWindowParams
    {
      saveName = AUTO_SAVE_NAME + "_" + currentAutoSaveId,
      message = LocalizationManager.GetTranslation("AutoSaving"),
      isAutosave = true,
      closeFunc = () =>
      {
        currentAutoSaveId++;
        // With autoSaveCount 3, slot 3 becomes 4, which exceeds 3 and wraps to 1. The new value is
        // stored for the next session.
        if (currentAutoSaveId > ProjectRomeUser.me.autoSaveCount)
        {
          currentAutoSaveId = 1;
        }
        PlayerPrefs.SetInt("PP_LAST_AUTO_SAVE_ID", currentAutoSaveId);
      }
    });
  }

  public bool TryGetLastAutosave(out string filename)
  {
    filename = null;
    if (usedAutoSaveIds.Count == 0) { return false; }

    // The last entry is the most recently used slot. The prefix makes the name non-empty, so this
    // returns true whenever any slot has been used.
    filename = filename = AUTO_SAVE_NAME + "_" + usedAutoSaveIds[usedAutoSaveIds.Count - 1].ToString();
    return !string.IsNullOrEmpty(filename);
  }

  public bool TryGetOldestAutosave(out string filename)
  {
    filename = null;
    if (usedAutoSaveIds.Count == 0){ return false; }

    filename = AUTO_SAVE_NAME + "_" + usedAutoSaveIds[0].ToString();
    return !string.IsNullOrEmpty(filename);
  }

  public bool WriteSaveGame(string saveName, bool isAutoSave = false)
  {
    UnityEngine.Debug.Log("write save game");
    var saveGame = CreateSaveGame(Game.instance, saveName);

    // Passes the oldest slot used this game, or -1 if no autosave has run yet.
    Game.instance.OnGameSaved(saveGame, isAutoSave, usedAutoSaveIds.Count > 0 ? usedAutoSaveIds[0] : -1);

    // Only the returned number of bytes is compressed, not the whole 256 MB buffer.
    int finalSize = saveGame.GetSerialisation(tempSaveGameBuffer);

    Debug.Log("#SAVE MANAGER# - write save - finalBufferSize:" + finalSize);

    string saveDirectoryPath = Path.Combine(GetUserSaveGameDirectory(), saveGame.name + SAVE_FILE_EXTENSION);

    // Set before the write, so any save attempt, manual or automatic, pushes back the next
    // autosave.
    lastSaveTime = Time.time;

    try
    {
      // FileMode.Create truncates an existing file, so saving under an existing name overwrites
      // it.
      FileStream timestampAndSaveFile = new FileStream(saveDirectoryPath, FileMode.Create, FileAccess.Write);

      Compress(tempSaveGameBuffer, finalSize, timestampAndSaveFile);

      UnityEngine.Debug.LogFormat("   finalBufferSize: {0}", finalSize);
      timestampAndSaveFile.Close();

      // Reached only after a successful write. Any exception while opening, compressing or closing
      // skips the list update and returns false.
      AddSaveGame(saveGame);
    }
    catch (System.Exception e)
    {
      Debug.Log("couldn't save game - e:" + e);
      return false;
    }

    return true;
  }

  public bool HasChangedSinceSave(Game game)
  {
    return game.gameTick > lastSaveGameTick;
  }

  public SaveGame CreateSaveGame(Game game, string name)
  {
    // The game state goes into tempGameBuffer, which is separate from the tempSaveGameBuffer that
    // WriteSaveGame fills next.
    lastTempGameBufferLength = game.GetSerialisation(tempGameBuffer);


    Debug.Log("SAVE GAME OFFSET!!! - lastTempGameBufferLength:" + lastTempGameBufferLength);

    Debug.Log("******************* game.lastLoadGameData:" + game.lastLoadGameData.Length);
    Debug.Log("******************* game.lastSaveGameData:" + game.lastSaveGameData.Length);

    lastSaveGameTick = game.gameTick;
    var screenCap = GameRender.instance.CaptureScreen();

    // The branches are tested in order and the first match wins, so a sandbox game stays Sandbox
    // even if it also has a frontier id. Unless a branch changes them, the type stays Core, with
    // no scenario and no title.
    SaveGameMeta.GameType gameType = SaveGameMeta.GameType.Core;
    ScenarioID scenarioId = ScenarioID._NO_SCENARIO;
    string gameTitle = null;

    if (Game.instance.isSandbox)
    {
      gameType = SaveGameMeta.GameType.Sandbox;
    }
    else if (!string.IsNullOrEmpty(Game.instance.activeFrontierId))
    {
      gameType = SaveGameMeta.GameType.Frontier;
      gameTitle = Game.instance.activeFrontierId;
    }
    else if (Game.instance.isChallengeEnabled)
    {
      gameType = SaveGameMeta.GameType.Challenge;
      scenarioId = Game.instance.scenarioData.scenarioId;
    }
    else if (Game.instance.publishedFileId != 0)
    {
      gameType = SaveGameMeta.GameType.Workshop;

      // The title is set only when WorkshopManager already holds details for the published file.
      if (WorkshopManager.Instance.TryGetDetailExists(Game.instance.publishedFileId, out SteamUGCDetails_t details))
      {
        gameTitle = details.m_rgchTitle;
      }
    }
    else if (Game.instance.scenarioData.scenarioId == ScenarioID._RANDOM)
    {
      gameType = SaveGameMeta.GameType.Random;
    }
    else if (Game.instance.scenarioData.scenarioId != ScenarioID._NO_SCENARIO
        && Game.instance.scenarioData.scenarioId != ScenarioID._UNASSIGNED
        && Game.instance.scenarioData.scenarioId != ScenarioID._WORK_IN_PROGRESS
        && Game.instance.scenarioData.scenarioId != ScenarioID._RANDOM)
    {
      // Scenario ids are split by range: below SCENARIO_DLC1_A is Core, then DLC, then
      // CoopCampaign up to SCENARIO_MP_A; anything from there on falls back to Core.
      if (Game.instance.scenarioData.scenarioId < ScenarioID.SCENARIO_DLC1_A)
      {
        gameType = SaveGameMeta.GameType.Core;
      }
      else if (Game.instance.scenarioData.scenarioId < ScenarioID.SCENARIO_MPCOOP1_A)
      {
        gameType = SaveGameMeta.GameType.DLC;
      }
      else if (Game.instance.scenarioData.scenarioId < ScenarioID.SCENARIO_MP_A)
      {
        gameType = SaveGameMeta.GameType.CoopCampaign;
      }
      else
      {
        gameType = SaveGameMeta.GameType.Core;
      }
      // Every named scenario, whatever its range, keeps its id in the meta.
      scenarioId = Game.instance.scenarioData.scenarioId;
    }
    else
    {
      // Reached for _NO_SCENARIO, _UNASSIGNED and _WORK_IN_PROGRESS when none of the earlier flags
      // apply.
      gameType = SaveGameMeta.GameType.Local;
    }

    // Version, thumbnail, ticks and the network flag go into both the SaveGame and its meta, so a
    // meta-only read can show them. The filename matches the path WriteSaveGame builds.
    return new SaveGame
    {
      bundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion,
      saveGameMeta = new SaveGameMeta
      {
        bundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion,
        version = ResourceSingleton<ProjectRomeSettings>.Instance.version,
        thumbnail = screenCap,
        gameType = gameType,
        gameTitle = gameTitle,
        scenarioId = scenarioId,
        gameTicks = game.gameTick,
        isNetworkGame = game.networkMode == Game.NetworkMode.NETWORKED,
        multiplayerGameSettings = game.multiplayerGameSettings
      },
      thumbnail = screenCap,
      name = name,
      gameTicks = game.gameTick,
      activeModInstances = game.activeModInstances,
      userTimestamp = System.DateTime.Now,
      scenarioData = game.scenarioData,
      filename = name + SAVE_FILE_EXTENSION,
      isNetworkGame = game.networkMode == Game.NetworkMode.NETWORKED
    };
  }

  public bool HasRecentSaveGame()
  {
    return saveGameFiles.Count > 0;
  }

  public SaveGameFile GetMostRecentSaveGameFile()
  {
    if (saveGameFiles.Count == 0) { return null; }

    // Index 0 is the newest save only as of the last RefreshSaveGames or AddSaveGame.
    return saveGameFiles[0];
  }

  public string GetSaveGamePath(SaveGameFile saveGameFile)
  {
    var saveGamePath = "";
    // Other types leave the path empty. File.Exists is false for an empty path, so GetSaveGame
    // returns null.
    switch (saveGameFile.type)
    {
      case SaveGame.Type.USER:
        saveGamePath = Path.Combine(GetUserSaveGameDirectory(), saveGameFile.filename);
        break;
      case SaveGame.Type.BUG_REPORT:
        saveGamePath = Path.Combine(BugReportManager.GetUserBugReportDirectory(), saveGameFile.folder, saveGameFile.filename);
        break;
    }
    return saveGamePath;
  }

  public SaveGame GetSaveGame(SaveGameFile saveGameFile)
  {
    return GetSaveGame(GetSaveGamePath(saveGameFile));
  }

  public SaveGame GetSaveGame(string filePath)
  {
    if (File.Exists(filePath))
    {
      FileInfo fi = new FileInfo(filePath);

      Debug.Log("    A ---tempGameBuffer:" + tempSaveGameBuffer.Length);



      // A decompression error here is outside the try below.
      if (fi.Name.EndsWith(SAVE_FILE_EXTENSION))
      {
        float startTime = Time.realtimeSinceStartup;
        Decompress(fi, ref tempSaveGameBuffer);
      }


      Debug.Log("    B ---  tempGameBuffer:" + tempSaveGameBuffer.Length);

      try
      {
        SaveGame saveGame = new SaveGame();
        // Any deserialisation exception is logged, and the method then returns null.
        int sizee = saveGame.Deserialise(tempSaveGameBuffer, 0);

        Debug.Log("_______end:" + sizee + ",  + tempGameBuffer.Length:" + tempSaveGameBuffer.Length);
        saveGame.filename = fi.Name;
        return saveGame;
      }
      catch (System.Exception e)
      {
        Debug.LogError("oh no - e:" + e);

      }
    }

    return null;
  }

  public SaveGameMeta GetSaveGameMeta(string filename, string path = null)
  {
    string filePath = Path.Combine(path ?? GetUserSaveGameDirectory(), filename);
    if( !File.Exists(filePath) )
    {
      return null;
    }

    FileInfo fi = new FileInfo(filePath);
    
    // Inflates at most 65536 bytes instead of the whole save. Fewer than 16 consumed bytes is
    // treated as unreadable and returns null.
    Decompress(fi, ref tempSaveGameMetaBuffer, 65536);

    SaveGame saveGame = new SaveGame();
    saveGame.isMetaOnly = true;
    if ( saveGame.Deserialise( tempSaveGameMetaBuffer, 0 ) < 16 )
    {
      return null;
    }
    return saveGame.saveGameMeta;
  }

  public void DeleteAllSaveGames()
  {
    // GetUserSaveGameDirectory recreates the folder on its next call. The event carries null
    // instead of a filename, and the in-memory lists stay as they are until RefreshSaveGames runs.
    Directory.Delete( GetUserSaveGameDirectory(), true );
    if( onSaveGamesChanged != null )
      onSaveGamesChanged( null );
  }
  public bool DeleteSaveGame( SaveGameFile saveGameFile )
  {
    if( DeleteSaveGame( saveGameFile.filename ) )
    {
      return true;
    }
    return false;
  }

  public bool DeleteSaveGame( SaveGameFileItem saveGameFileItem )
  {
    if ( DeleteSaveGame(saveGameFileItem.filename ) )
    {
      // File items are pruned only here. The string overload prunes only saveGameFiles.
      saveGameFileItems.Remove(saveGameFileItem);
      return true;
    }
    return false;
  }

  public bool DeleteSaveGame( string filename )
  {
    // Only the user save folder is searched, so a name not found there returns false and changes
    // nothing.
    string filePath = Path.Combine( GetUserSaveGameDirectory(), filename );
    Debug.LogFormat( "DeleteSaveGame - filename: {0}, path: {1}, exists: {2}", filename, filePath, File.Exists(filePath) );
    if ( File.Exists( filePath ) )
    {
      File.Delete( filePath );
      saveGameFiles.RemoveAll( _savefile => _savefile.filename == filename );
      if( onSaveGamesChanged != null )
        onSaveGamesChanged( filename );
      return true;
    }
    return false;
  }

  public string GetUserSaveGameDirectory()
  {
    // The folder is created on demand, so callers always get a path that exists.
    string path = Path.Combine( Application.persistentDataPath, USER_SAVE_GAME_FOLDER );

    if ( !Directory.Exists( path ) )
    {
      Directory.CreateDirectory( path );
    }

    return path;
  }

  public string GetSubmitScoreSavePath()
  {
    return Path.Combine( GetUserSaveGameDirectory(), SUBMIT_SAVE_NAME + SAVE_FILE_EXTENSION );
  }

  public void AddSaveGame( SaveGame saveGame )
  {
    SaveGameFileItem fileItem = SaveGameFileItem.CreateFromSaveGame( SaveGame.Type.USER, saveGame );

    // Walks backwards so that RemoveAt does not shift entries still to be checked. Overwriting a
    // save therefore replaces its entry instead of adding a duplicate.
    int index = saveGameFileItems.Count;
    while ( index-- > 0 )
    {
      if ( saveGameFileItems[index].filename == saveGame.filename )
      {
        saveGameFileItems.RemoveAt( index );
      }
    }

    index = saveGameFiles.Count;
    while ( index-- > 0 )
    {
      if ( saveGameFiles[index].filename == saveGame.filename )
      {
        saveGameFiles.RemoveAt( index );
      }
    }

    // Uses the save's userTimestamp, while RefreshSaveGames uses each file's last write time.
    saveGameFiles.Add( new SaveGameFile
    {
      type = SaveGame.Type.USER,
      filename = saveGame.filename,
      timestamp = saveGame.userTimestamp
    } );

    saveGameFileItems.Add( fileItem );
    
    SortSaveGames();
  }

  public List<SaveGameFile> GetSaveGameFiles()
  {
    return saveGameFiles;
  }

  public SaveGameFile GetSaveGameFile(string filePath)
  {
    return saveGameFiles.Find(_item => _item.filename.Equals(Path.GetFileName(filePath)));
  }

  public void RefreshSaveGames()
  {
    saveGameFiles.Clear();
    saveGameFileItems.Clear();

    DirectoryInfo dir = new DirectoryInfo( GetUserSaveGameDirectory() );

    FileInfo[] info = dir.GetFiles();
    foreach ( FileInfo file in info )
    {
      // FileInfo.Extension includes the dot and == is case-sensitive, so only names ending exactly
      // in ".colonistsgame" are listed.
      if ( file.Extension == SAVE_FILE_EXTENSION )
      {
        saveGameFiles.Add( new SaveGameFile()
        {
          type = SaveGame.Type.USER,
          filename = file.Name,
          timestamp = file.LastWriteTime
        } );
      }
    }

    SortSaveGames();
  }

  void SortSaveGames()
  {
    // Comparing the second item to the first sorts descending: of 10:00 and 11:00, 11:00 comes
    // first.
    saveGameFiles.Sort( ( file1, file2 ) => file2.timestamp.CompareTo( file1.timestamp ) );
    saveGameFileItems.Sort( ( item1, item2 ) => item2.userTimestamp.CompareTo( item1.userTimestamp ) );
  }

  public static void Compress( byte[] data, int length, FileStream fileStream )
  {
    // Disposing the DeflateStream flushes the final compressed block and also disposes the
    // FileStream passed in.
    using ( DeflateStream df = new DeflateStream( fileStream, System.IO.Compression.CompressionLevel.Optimal ) )
    {
      df.Write( data, 0, length );
    }
  }

  public static int Decompress( FileInfo fileInfo, ref byte[] outputBuffer, int customLength = -1)
  {
    using ( FileStream fileStreamIn = fileInfo.Open( FileMode.Open ) )
    {
      using ( DeflateStream df = new DeflateStream( fileStreamIn, CompressionMode.Decompress ) )
      {
        // With throwOnEndOfStream false, ReadAtLeast reads until it has the requested count or the
        // data ends. For example, customLength 65536 on a save that inflates to 10,000 bytes
        // returns 10,000. Without customLength it tries to fill the whole buffer.
        return df.ReadAtLeast( new System.Span<byte>( outputBuffer, 0, customLength == -1 ? outputBuffer.Length : customLength ), customLength == -1 ? outputBuffer.Length : customLength, false );
      }
    }
  }

  public static int Decompress( FileStream fileStream, ref byte[] outputBuffer, int customLength = -1 )
  {
    // The caller's FileStream is disposed along with the DeflateStream.
    using ( DeflateStream df = new DeflateStream( fileStream, CompressionMode.Decompress ) )
    {
      return df.ReadAtLeast( new System.Span<byte>( outputBuffer, 0, customLength == -1 ? outputBuffer.Length : customLength ), customLength == -1 ? outputBuffer.Length : customLength, false );
    }
  }
}
