/*
 * Builds bug reports as zip archives in a BugReports folder, uploads them with BestHTTP, and
 * fetches stored report games for inspection. A report starts from RegisterBug, QueueRegisterBug,
 * RegisterOngoingReplayBug or RegisterDesyncBugCo. The interactive paths pause the game and open a
 * saving window whose close callback zips the files. The desync path writes the save itself, zips,
 * uploads and deletes the save. ZipBugReportFiles gathers the save, the log, recent saves and the
 * command sets that WriteUserCommandSet writes into the Temp folder, then deletes the copies it
 * made. The static flags isQueueing and hasAutoRegisteredBug hold back repeat reports, and Clear
 * resets the second.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Globalization;
using MiroRix.Utils;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using MiroRix.UI;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using BestHTTP;

public class BugReportManager {

	/// <summary>
	/// Set only by RegisterDesyncBugCo, to the base name of the save it writes and zips.
	/// </summary>
	public static string lastBugReportFilename = "";

	/// <summary>
	/// JsonUtility cannot parse a bare JSON array, so the server list is read through this wrapper,
	/// and the field name results must match the JSON key.
	/// </summary>
	[Serializable]
	public class BugReportResult
	{
		public BugReport[] results;
	}

	/// <summary>
	/// Filled by LoadBugReportGames once its request finishes; it stays null until then.
	/// </summary>
	public static BugReportResult bugReportResults;
	/// <summary>
	/// Replaced by each successful DownloadBugReportGameCo; a failed download leaves the previous
	/// value.
	/// </summary>
	public static SaveGame lastBugReportLoaded;

	private const string USER_BUG_REPORT_FOLDER = "BugReports";
	public const string TEMP_FOLDER = "Temp";
	/// <summary>
	/// Base names of the temporary save copies and command sets that ZipBugReportFiles adds to a
	/// report.
	/// </summary>
	public const string LAST_LOAD_FILENAME = "_last_load";
	public const string LAST_AUTOSAVE_FILENAME = "_last_autosave";
	public const string OLDEST_AUTOSAVE_FILENAME = "_oldest_autosave";

	public const string LAST_LOAD_COMMANDSET_FILENAME = "last_load_commands";
	public const string LAST_AUTOSAVE_COMMANDSET_FILENAME = "last_autosave_commands";
	public const string OLDEST_AUTOSAVE_COMMANDSET_FILENAME = "oldest_autosave_commands";

	public const string CONTINUE_COMMANDSET_FILENAME = "continue_commands";

	public const string USERCOMMAND_SET_EXTENSION = ".colonistsucs";

	static string uploadURI = "https://www.bugreports.example/colonists/upload_bug_report.php";


	/// <summary>
	/// Sends the whole zip as one multipart POST, with the report name in the GameID field. The
	/// file is read into memory before Send, so the zip can be changed afterwards, and the reply
	/// arrives later in OnReturnSubmitRequest.
	/// </summary>
	public static void UploadBugReport(string name, string zipFilePath) {


		HTTPRequest request = new HTTPRequest(new Uri(uploadURI), HTTPMethods.Post, (retRequest, retResponse) => {
				OnReturnSubmitRequest( retRequest, retResponse, null );
		});            
		
		request.FormUsage = BestHTTP.Forms.HTTPFormUsage.Multipart;
		request.AddBinaryData("ZipData", File.ReadAllBytes(zipFilePath));
		request.AddField("GameID", name);

		request.Send();
	}

	/// <summary>
	/// Only logs the reply; the body is printed just for an HTTP 200, and a null response or
	/// another status is logged as the response object alone.
	/// </summary>
	protected static void OnReturnSubmitRequest(HTTPRequest retRequest, HTTPResponse retResponse, Action<ServerResponse> responseFunc) {
		Debug.Log("OnReturnSubmitRequest ---retResponse:" + retResponse);
		
		if (retResponse != null && retResponse.StatusCode == 200) {
			Debug.Log("OnReturnSubmitRequest - retResponse.DataAsText:" + retResponse.DataAsText);
		}
	}

	/// <summary>
	/// Coroutine that waits for the request and then parses whatever text arrived into
	/// bugReportResults.
	/// </summary>
	public static IEnumerator LoadBugReportGames() {
		WWW www = new WWW("http://www.gamedata.example/get_game_datas.php");
		yield return www;

		bugReportResults = JsonUtility.FromJson<BugReportResult> (www.text);
	}

	public static IEnumerator DownloadBugReportGameCo(string filename) {
		
		string url = "http://www.gamedata.example/game_data/" + filename;
		// Escaping lets file names with spaces or similar characters form a valid URL.
		WWW www = new WWW( Uri.EscapeUriString(url));
		Debug.Log(www.url);
		yield return www;

		if ( www.error == null ) {
			// Deserialisation works on its own copy of the downloaded bytes, read from offset 0.
			byte[] data = new byte[www.bytes.Length];
			Buffer.BlockCopy( www.bytes, 0, data, 0, www.bytes.Length );

			lastBugReportLoaded = new SaveGame();
			lastBugReportLoaded.Deserialise( data, 0 );

		} else {
			Debug.Log("---error:" + www.error);
		}
	}

	/// <summary>
	/// macOS and Linux players use Player.log; every other platform gets output_log.txt.
	/// </summary>
	private static string GetPlatformLogFile() {
		if ( Application.platform == RuntimePlatform.OSXPlayer ) {
			return "Player.log";
		} else if ( Application.platform == RuntimePlatform.LinuxPlayer ) {
			return "Player.log";
		} else {
			return "output_log.txt";
		}
	}

	/// <summary>
	/// Gathers the report files, zips them and returns the zip path. Candidate paths are collected
	/// first and missing ones are pruned later, so a branch may add a path that was never written.
	/// The three command sets (since last load, since last autosave, since oldest autosave) sit
	/// next to the save they replay from. gameTryingToLoad must not be null.
	/// </summary>
	private static String ZipBugReportFiles(string bugReportFileName, bool isManual, string gameTryingToLoad = "", SyncCheckData clientSyncCheckData = null, SyncCheckData hostSyncCheckData = null) {

		// Add Main Save Game File and Logs
		List<String> paths = new List<String> {
			Path.Combine(ResourceSingleton<SaveGameManager>.Instance.GetUserSaveGameDirectory(), bugReportFileName + ".colonistsgame"),
			ResourceSingleton<LogReporter>.Instance.GetLogFilePath(),

		};

		// Add Most Recently Loaded Save Game
		string lastLoadSaveGamePath = Path.Combine(Application.persistentDataPath, TEMP_FOLDER, "_last_load.colonistsgame");
		// Makes sure the Temp folder exists before the last-load save is looked up in it.
		if (!Directory.Exists(lastLoadSaveGamePath)) {
			string lastLoadSaveGamePathDir = Path.GetDirectoryName(lastLoadSaveGamePath);
			if (lastLoadSaveGamePathDir != null) {
				Directory.CreateDirectory(lastLoadSaveGamePathDir);
			}
		}

		// The since-last-load command set is written only when the last-load save exists, so the
		// two always travel together.
		if (System.IO.File.Exists(lastLoadSaveGamePath)) {
			paths.Add(lastLoadSaveGamePath);

			string lastLoadSaveGameCommandSetPath;
			if (WriteUserCommandSet(LAST_LOAD_COMMANDSET_FILENAME, Game.instance.sinceLastLoadProcessedUserCommands, out lastLoadSaveGameCommandSetPath)) {
				paths.Add(lastLoadSaveGameCommandSetPath);
			}
		}

		// Add Last Autosave
		List<String> tempFilePaths = new List<String>();
		string autosaveFileName;
		// The autosave is copied under a fixed name, so the archive holds it as _last_autosave
		// regardless of its real name; the copy is later deleted as a temporary file.
		if (ResourceSingleton<SaveGameManager>.Instance.TryGetLastAutosave(out autosaveFileName)) {
			string autosaveFilePath = Path.Combine(ResourceSingleton<SaveGameManager>.Instance.GetUserSaveGameDirectory(), autosaveFileName + ".colonistsgame");
			string lastAutosaveTempFilePath = Path.Combine(ResourceSingleton<SaveGameManager>.Instance.GetUserSaveGameDirectory(), LAST_AUTOSAVE_FILENAME + ".colonistsgame");
			// File.Copy overwrites any copy from an earlier report that is still
			// present, for example after a failed delete.
			System.IO.File.Copy(autosaveFilePath, lastAutosaveTempFilePath, true);
			tempFilePaths.Add(lastAutosaveTempFilePath);
			paths.Add(lastAutosaveTempFilePath);

			string lastAutosaveCommandSetPath;
			if (WriteUserCommandSet(LAST_AUTOSAVE_COMMANDSET_FILENAME, Game.instance.sinceLastAutoSaveProcessedUserCommands, out lastAutosaveCommandSetPath)) {
				paths.Add(lastAutosaveCommandSetPath);
			}
		}

		// Add Oldest Autosave
		string oldestAutosaveFileName;
		// Same as the last-autosave step, for the oldest autosave under the name _oldest_autosave.
		if (ResourceSingleton<SaveGameManager>.Instance.TryGetOldestAutosave(out oldestAutosaveFileName)) {
			string oldestAutosaveFilePath = Path.Combine(ResourceSingleton<SaveGameManager>.Instance.GetUserSaveGameDirectory(), oldestAutosaveFileName + ".colonistsgame");
			string oldestAutosaveTempFilePath = Path.Combine(ResourceSingleton<SaveGameManager>.Instance.GetUserSaveGameDirectory(), OLDEST_AUTOSAVE_FILENAME + ".colonistsgame");
			System.IO.File.Copy(oldestAutosaveFilePath, oldestAutosaveTempFilePath, true);
			tempFilePaths.Add(oldestAutosaveTempFilePath);
			paths.Add(oldestAutosaveTempFilePath);

			string oldestAutosaveCommandSetPath;
			if (WriteUserCommandSet(OLDEST_AUTOSAVE_COMMANDSET_FILENAME, Game.instance.sinceOldestAutoSaveProcessedUserCommands, out oldestAutosaveCommandSetPath)) {
				paths.Add(oldestAutosaveCommandSetPath);
			}
		}


		// Each desync dump is written at the current game tick and is deleted once the archive is
		// made.
		if (clientSyncCheckData != null) {
			string outFilePath = System.IO.Path.Combine(Application.persistentDataPath, "mp_client_desync.txt");
			ResourceSingleton<MultiplayerManager>.Instance.WriteSyncDataOutput(outFilePath, Game.instance.gameTick, clientSyncCheckData);
			tempFilePaths.Add(outFilePath);
			paths.Add(outFilePath);
		}

		if (hostSyncCheckData != null) {
			string outFilePath = System.IO.Path.Combine(Application.persistentDataPath, "mp_host_desync.txt");
			ResourceSingleton<MultiplayerManager>.Instance.WriteSyncDataOutput(outFilePath, Game.instance.gameTick, hostSyncCheckData);
			tempFilePaths.Add(outFilePath);
			paths.Add(outFilePath);
		}

		if (clientSyncCheckData != null || hostSyncCheckData != null) {
			// The floor debug entries are refreshed first, so the dump written below reflects the
			// current tiles. It is included whenever either side's sync data is given.
			Player.me.PopulateDebugFloorTileLayerEntries();
			string outFilePath = System.IO.Path.Combine(Application.persistentDataPath, "mp_floordebug.txt");
			ResourceSingleton<MultiplayerManager>.Instance.WritePlayerFloorDebugOutput(outFilePath, Player.me.debugFloorTileLayerEntries);
			tempFilePaths.Add(outFilePath);
			paths.Add(outFilePath);
		}

		// Remove any that don't exist!
		for (int i = paths.Count; i-- > 0; ) {
			// The loop walks backwards so that RemoveAt never shifts an index still to be visited.
			if (!File.Exists(paths[i])) {
				paths.RemoveAt(i);
			}
		}
		// Add game trying to load if it exists!
		if (gameTryingToLoad.Length > 0 && System.IO.File.Exists(gameTryingToLoad)) {
			// This file is added after pruning because it has its own existence check, and it is
			// not deleted afterwards.
			paths.Add(gameTryingToLoad);
		}

		// ZIP UP!
		string path = Path.Combine( GetUserBugReportDirectory(), bugReportFileName + "_" + Game.instance.currentBundleVersion.ToString() + (isManual ? "_m" : "_a") + ".zip");
		ZipUtil.Zip(path, "", paths.ToArray());


		// Delete Temporary Saves To Compress
		foreach (String filePath in tempFilePaths) {
			// Only the autosave copies and the desync text files are removed; the command sets
			// stay in the Temp folder and are overwritten by the next report.
			if (System.IO.File.Exists(filePath)) {
				File.Delete(filePath);
			}
		}

		return path;
	}

	/// <summary>
	/// Starts a delayed report unless one is already waiting, so a burst of exceptions yields one
	/// report. Calls made while a report is queued are dropped.
	/// </summary>
	public static void QueueRegisterBug(Exception e = null, bool isManual = false, string loadGame = "") {
		if (isQueueing) return;

		isQueueing = true;
		CoreManager.instance.StartCoroutine(QueueRegisterBugCo(e, isManual, loadGame));
	}

	static bool isQueueing = false;
	private static IEnumerator QueueRegisterBugCo(Exception e = null, bool isManual = false, string loadGame = "") {
		// A frame and then one second pass before the report starts, so other errors in the same
		// burst hit the isQueueing guard.
		yield return null;
		yield return new WaitForSeconds(1f);

		// The argument order differs from RegisterBugCo's signature, which takes isManual first.
		CoreManager.instance.StartCoroutine( RegisterBugCo(isManual, e, loadGame) );
		// The flag clears as soon as the report coroutine starts, not when it finishes.
		isQueueing = false;
	}

	public static void RegisterOngoingReplayBug() {
		CoreManager.instance.StartCoroutine( RegisterOngoingReplayBugCo() );
	}

	/// <summary>
	/// Does nothing unless the game is in replay mode. The report gets the manual window and a
	/// command set of the commands still to come.
	/// </summary>
	private static IEnumerator RegisterOngoingReplayBugCo() {
		if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY) {


			CoreManager.instance.PauseGame();
			// format name
			string name = Player.me.name;
			// Keeps only letters, digits, spaces and hyphens, so Bob_#1 becomes Bob1 and the name
			// is usable in a file name.
			name = new Regex("[^a-zA-Z0-9 -]").Replace(name, "");

			string bugReportFilename;
			bugReportFilename = "REPLAY_" + name + "_" + System.DateTime.UtcNow.ToString ("yyyy-MM-dd_H-mm-ss", System.Globalization.CultureInfo.InvariantCulture);

			WindowManager.instance.OpenWindow<SavingGameWindow> (new SavingGameWindowParams () {
				saveName = bugReportFilename,
				message = LocalizationManager.GetTranslation ("GenBugReport", true, 0, true, false, null, null),
				closeFunc = () => {
					// Runs when the saving window closes; if the save named bugReportFilename is
					// absent then, the pruning step drops it.
					string fileName = ZipOngoingReplayBugReportFiles (bugReportFilename);

					WindowManager.instance.OpenWindow<BugCaughtWindow> (new BugCaughtWindowParams () {
						type = BugCaughtWindowParams.Type.MANUAL,
						fileName = fileName,
						message = ""
					});
				}
			});
		}
		yield break;
	}

	private static String ZipOngoingReplayBugReportFiles(string bugReportFileName) {
		// Fixed to true, so replay archives always carry the _m suffix.
		bool isManual = true;

		// Add Main Save Game File and Logs
		List<String> paths = new List<String> {
			Path.Combine(ResourceSingleton<SaveGameManager>.Instance.GetUserSaveGameDirectory(), bugReportFileName + ".colonistsgame"),
			Path.Combine(Application.persistentDataPath, "custom_log.txt")
		};

		// Add Future Commands
		List<UserCommand> userCommands = new List<UserCommand>();
		// Gathers the commands not yet played back, which are then written as the continue command
		// set.
		Game.instance.GetFutureCommands( ref userCommands );

		string continueCommandSetPath;
		if (WriteUserCommandSet(CONTINUE_COMMANDSET_FILENAME, userCommands, out continueCommandSetPath)) {
			paths.Add(continueCommandSetPath);
		}

		// Remove any that don't exist!
		for (int i = paths.Count; i-- > 0; ) {
			if (!File.Exists(paths[i])) {
				paths.RemoveAt(i);
			}
		}

		// ZIP UP!
		string path = Path.Combine( GetUserBugReportDirectory(), bugReportFileName + "_" + Game.instance.currentBundleVersion.ToString() + (isManual ? "_m" : "_a") + ".zip");
		ZipUtil.Zip(path, "", paths.ToArray());

		return path;
	}

	/// <summary>
	/// Builds and uploads a desync report without any window, bypassing the DEBUG-build and
	/// once-per-session gates of RegisterBugCo. If the save fails, the report is abandoned.
	/// </summary>
	public static IEnumerator RegisterDesyncBugCo(bool isHost, SyncCheckData clientSyncCheckData, SyncCheckData hostSyncCheckData) {
		// The name carries HOST_ or CLIENT_ and a UTC timestamp in invariant culture, so it does
		// not depend on locale.
		lastBugReportFilename = "GAME_DESYNC_" + (isHost ? "HOST_" : "CLIENT_") + Player.me.name + "_" + System.DateTime.UtcNow.ToString ("yyyy-MM-dd_H-mm-ss", System.Globalization.CultureInfo.InvariantCulture);

		// Save the game!
		try {
			ResourceSingleton<SaveGameManager>.Instance.WriteSaveGame(lastBugReportFilename, false);
			// Runs right after the save is written, so the memory used while writing it can be
			// freed.
			GC.Collect();
		} catch (Exception ex) {
			Debug.LogException(ex);
			yield break;
		}

		// isManual false gives the archive the _a suffix; the save is deleted after upload, since
		// UploadBugReport has already read the zip bytes.
		string fileName = ZipBugReportFiles (lastBugReportFilename, false, "", clientSyncCheckData, hostSyncCheckData);
		UploadBugReport (lastBugReportFilename, fileName);

		// Cleanup
		ResourceSingleton<SaveGameManager>.Instance.DeleteSaveGame(lastBugReportFilename);
	}

	/// <summary>
	/// Starts the report at once, unlike QueueRegisterBug, which delays and collapses repeated
	/// calls.
	/// </summary>
	public static void RegisterBug(Exception e = null, bool isManual = false, string loadGame = "") {
		CoreManager.instance.StartCoroutine( RegisterBugCo(isManual, e, loadGame) );
	}

	/// <summary>
	/// Decides whether to report and how. In DEFAULT playback, a manual report always proceeds,
	/// while automatic ones are limited to one until Clear. In REPLAY playback, it only pauses and
	/// logs. Any other mode does nothing.
	/// </summary>
	private static IEnumerator RegisterBugCo(bool isManual = false, Exception e = null, string loadGame = "") {
		string bugReportFilename;

		// Automatic reports are skipped entirely in DEBUG builds; manual ones still run.
		if(!isManual && ResourceSingleton<ProjectRomeSettings>.Instance.buildType == ProjectRomeSettings.BuildType.DEBUG) {
			yield break;
		}

		if ( (!hasAutoRegisteredBug || isManual) && Game.instance.playbackMode == Game.PlaybackMode.DEFAULT) {
			// Only automatic reports set the flag, so manual reports never block a later automatic
			// one.
			if (!isManual) hasAutoRegisteredBug = true;
			CoreManager.instance.PauseGame();

			if (e != null) {				
				Debug.LogException(e);
				Debug.LogFormat("[{0}]]---caught error!", Game.instance.gameTick);
				// The exception is also written through LogReporter, whose log file is zipped into
				// the report.
				ResourceSingleton<MiroRix.Utils.LogReporter>.Instance.ManualLog(e.Message, e.StackTrace, LogType.Exception);
			} else {
				Debug.LogFormat("[{0}]]---logging manual bug report!", Game.instance.gameTick);
			}

			string name = Player.me.name;
			
			bugReportFilename = "GAME_" + name + "_" + System.DateTime.UtcNow.ToString ("yyyy-MM-dd_H-mm-ss", System.Globalization.CultureInfo.InvariantCulture);

			WindowManager.instance.OpenWindow<SavingGameWindow> (new SavingGameWindowParams () {
				saveName = bugReportFilename,
				message = LocalizationManager.GetTranslation ("GenBugReport", true, 0, true, false, null, null),
				closeFunc = () => {
					// Zipping waits for the saving window to close; the window type and message
					// then depend on whether an exception was given.
					string fileName = ZipBugReportFiles (bugReportFilename, isManual, loadGame);

					WindowManager.instance.OpenWindow<BugCaughtWindow> (new BugCaughtWindowParams () {
						type = (e != null ? BugCaughtWindowParams.Type.AUTO : BugCaughtWindowParams.Type.MANUAL),
						fileName = fileName,
						message = e != null ? e.Message + "\n\n" + e.StackTrace : ""
					});
				}
			});
		} else if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY) {
			CoreManager.instance.PauseGame();
			if (e != null) {				
				Debug.LogException(e);
				Debug.LogFormat("[{0}]]---caught error!", Game.instance.gameTick);
			}
		}
	}

	/// <summary>
	/// Creates the folder on first use, so callers can write into the returned path directly.
	/// </summary>
	public static string GetUserBugReportDirectory() {
		string path = Path.Combine( Application.persistentDataPath, USER_BUG_REPORT_FOLDER);

		if(!Directory.Exists(path)) {
			Directory.CreateDirectory(path);
		}

		return path;
	}

	private static string GetTempDirectory() {
		string path = Path.Combine( Application.persistentDataPath, TEMP_FOLDER);

		if(!Directory.Exists(path)) {
			Directory.CreateDirectory(path);
		}

		return path;
	}

	public static void Clear() {
		hasAutoRegisteredBug = false;
	}

	/// <summary>
	/// Limits automatic reports to one per session until Clear runs.
	/// </summary>
	static bool hasAutoRegisteredBug = false;

	/// <summary>
	/// Serialises the commands with the bundle version into the shared buffer of SaveGameManager,
	/// then compresses that many bytes into Temp/&lt;filename&gt;.colonistsucs. FileMode.Create
	/// overwrites any earlier file. Returns false on an I/O failure; filePath is set either way, so
	/// callers add it only when the result is true.
	/// </summary>
	private static bool WriteUserCommandSet(string filename, List<UserCommand> commands, out string filePath) {
		filePath = "";
		UserCommandSet userCommandSet = new UserCommandSet {
			bundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion,
			commands = commands
		};
		// The returned size bounds the valid bytes in the reused buffer; anything past it is left
		// from earlier use.
		int decompressedSize = userCommandSet.GetSerialisation (ResourceSingleton<SaveGameManager>.Instance.tempUserCommandSetBuffer);


		filePath = Path.Combine(GetTempDirectory(), filename + USERCOMMAND_SET_EXTENSION);

		try {
			FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
			SaveGameManager.Compress (ResourceSingleton<SaveGameManager>.Instance.tempUserCommandSetBuffer, decompressedSize, fs);
			fs.Close();

			return true;
		} catch (Exception e) {
			Debug.Log("couldn't save game - e:" + e);
			return false;
		}
	}
}
