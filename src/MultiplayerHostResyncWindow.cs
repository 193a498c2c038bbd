/*
 * When the host hits a desync or a player disconnects, this window saves the current game, uploads
 * it, and tears the running game down. It then rebuilds the game from the room's settings and that
 * save, and either waits for the network resync or hands off to the continue-room window.
 * ProcessOpen sets the labels and makes sure the network is up. OnOpenComplete starts the save
 * step that matches the mode. The upload result comes back through the MultiplayerManager event
 * subscribed in Enable, and success chains UnloadGame and then LoadGameCo. The param and
 * saveGameFile fields carry state between these steps, and progressImg advances in fixed steps
 * from 0 to 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using MiroRix.Network;
using MiroRix.UI;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MultiplayerHostResyncWindow : ProjectRomeWindow
{
	/// <summary>
	/// Shows the screenshot taken by SetBackgroundCo and is only activated once that texture has
	/// been assigned.
	/// </summary>
	public RawImage     gameCaptureImg;
	public TextMeshProUGUI titleMessageLbl;
	public TextMeshProUGUI progressMessageLbl;
	public SlicedFilledImage progressImg;
	public GameObject   errorGrp;
	public TextMeshProUGUI errorLbl;

	/// <summary>
	/// Chooses which save gets uploaded and what happens after the reload.
	/// </summary>
	public enum Mode
	{
		Desync,
		PlayerDisconnection,
	}

	/// <summary>
	/// Set in ProcessOpen and read by every later step.
	/// </summary>
	private MultiplayerHostResyncWindowParams param;
	/// <summary>
	/// Built by CreateLastMultiplayerSave or DoBugReportCo, then used both to upload and to read
	/// the same save back in LoadGameCo.
	/// </summary>
	private SaveGameFile saveGameFile;
	
	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		param = parameters as MultiplayerHostResyncWindowParams;

		switch (param.mode)
		{
			case Mode.Desync:
				titleMessageLbl.text = LocalizationManager.GetTranslation("MultiplayerResyncing1");
				break;
			case Mode.PlayerDisconnection:
				titleMessageLbl.text = LocalizationManager.GetTranslation("MultiplayerResyncPlayerDisconnected");
				break;
		}
		
		// If the network isn't initialised, it connects using the region from the current game's
		// settings, then waits frame by frame for the connection and then for the public games
		// list before going on.
		if (!GameNetworkManager.instance.IsConnectionInitialised())
		{
			GameNetworkManager.instance.InitialiseNetwork(Game.instance.multiplayerGameSettings.serverRegion);

			while (!GameNetworkManager.instance.IsConnectionInitialised())
			{
				yield return null;
			}
			
			while (!GameNetworkManager.instance.HasReceivedPublicGames())
			{
				yield return null;
			}
		}

		// For a game that isn't live, every player spec's actorNumber is reset to -1: the team
		// lists are used when any teams exist, otherwise the flat player list.
		if (param != null && !param.isLiveGame)
		{
			if (param.multiplayerGameSettings.teamSpecs.Count > 0)
			{
				foreach (var teamSpec in param.multiplayerGameSettings.teamSpecs)
				{
					foreach (var playerSpec in teamSpec.playerSpecs)
					{
						playerSpec.actorNumber = -1;
					}
				}
			}
			else
			{
				foreach (var playerSpec in param.multiplayerGameSettings.playerSpecs)
				{
					playerSpec.actorNumber = -1;
				}
			}
		}

		if (param.mode == Mode.Desync)
		{
			progressMessageLbl.text = LocalizationManager.GetTranslation("MultiplayerResyncing2");
		}
		else if (param.mode == Mode.PlayerDisconnection)
		{
			progressMessageLbl.text = LocalizationManager.GetTranslation("MultiplayerReinitialising1");
		}
		
		progressImg.fillAmount = 0;
		// The screenshot capture runs on CoreManager alongside the window's open sequence.
		CoreManager.instance.StartCoroutine(SetBackgroundCo());
		
		yield return base.ProcessOpen(parameters);
	}

	protected override void Enable()
	{
		base.Enable();
		// Unsubscribed in Disable, so a window that is no longer enabled doesn't react to upload
		// results.
		ResourceSingleton<MultiplayerManager>.Instance.onUploadMultiplayerNewGameResult += InstanceOnonUploadMultiplayerNewGameResult;
	}

	protected override void Disable()
	{
		base.Disable();
		ResourceSingleton<MultiplayerManager>.Instance.onUploadMultiplayerNewGameResult -= InstanceOnonUploadMultiplayerNewGameResult;
	}

	private IEnumerator SetBackgroundCo()
	{
		// Waits for the capture to finish before reading the last screenshot texture.
		yield return CoreManager.instance.StartCoroutine(ResourceSingleton<MultiplayerManager>.Instance.CaptureGameScreenshotCo());
		
		gameCaptureImg.texture = ResourceSingleton<MultiplayerManager>.Instance.GetLastGameScreenshotTexture();
		gameCaptureImg.gameObject.SetActive(true);
	}
	
	protected override void OnOpenComplete()
	{
		base.OnOpenComplete();

		// The save and upload pipeline starts only once the window has fully opened.
		if (param.mode == Mode.Desync)
		{
			CreateBugReport();
		}
		else if (param.mode == Mode.PlayerDisconnection)
		{
			CreateLastMultiplayerSave();
		}
	}

	private void CreateLastMultiplayerSave()
	{
		progressImg.fillAmount = 0.1f;
		
		saveGameFile = new SaveGameFile()
		{
			type = SaveGame.Type.USER,
			filename = "_last_multiplayer",
		};
		
		// The bare name is what gets written; ".colonistsgame" is appended afterwards, so the
		// record used for upload and reload carries the extension.
		ResourceSingleton<SaveGameManager>.Instance.WriteSaveGame(saveGameFile.filename, false);
		saveGameFile.filename += ".colonistsgame";
		
		UploadHostGame();
	}
	
	private void CreateBugReport()
	{
		progressImg.fillAmount = 0.1f;
		
		CoreManager.instance.StartCoroutine(DoBugReportCo());
	}

	private IEnumerator DoBugReportCo()
	{
		// Registers the desync report with the host's last sync-check data and waits for it. The
		// report's file name plus the extension then becomes the save to upload.
		yield return CoreManager.instance.StartCoroutine(BugReportManager.RegisterDesyncBugCo(true, null, 
		                                                           ResourceSingleton<MultiplayerManager>.Instance.lastHostSyncCheckData));

		saveGameFile = new SaveGameFile()
		{
			type = SaveGame.Type.USER,
			filename = BugReportManager.lastBugReportFilename + ".colonistsgame",
		};
		
		UploadHostGame();
	}
	
	private void UploadHostGame()
	{
		progressImg.fillAmount = 0.2f;
		
		Debug.LogFormat("HostResync.UploadHostGame() - saveGameFile.filename: {0}", saveGameFile.filename);

		// If no request comes back, an error alert is shown whose close opens
		// HostMultiplayerWindow, and the method returns before attaching the progress handler.
		// Completion arrives through the MultiplayerManager event, not through the request.
		var request = ResourceSingleton<MultiplayerManager>.Instance.UploadMultiplayerSaveGame(param.multiplayerGameSettings, saveGameFile);
		if (request == null)
		{
			var wParams = new AlertWindowParams()
			{
				title = "Error",
				closeFunc = delegate()
				{
					WindowManager.instance.OpenWindow<HostMultiplayerWindow>();
				},
			};
					
			WindowManager.instance.OpenWindowOverlay<AlertWindow>(wParams);
			
			return;
		}
		
		request.OnUploadProgress += OnUploadProgress;
		request.Send();
	}

	private void InstanceOnonUploadMultiplayerNewGameResult(MultiplayerManager.MultiplayerResult obj)
	{
		Debug.LogFormat("Upload MultiplayerResult - obj: {0}", obj.wasSuccessful);
		
		// On success the unload and reload chain starts. On failure the error text is shown and
		// closing the alert returns to the main menu.
		if (obj.wasSuccessful)
		{
			OnUploadComplete();
		}
		else
		{
			var wParams = new AlertWindowParams()
			{
				message = obj.error,
				closeFunc = delegate()
				{
					WindowManager.instance.OpenWindow<MainMenuWindow>();
				},
			};

			WindowManager.instance.OpenWindow<AlertWindow>(wParams);
		}
	}
	
	private void OnUploadProgress(HTTPRequest originalRequest, long uploaded, long uploadLength)
	{
		// Maps the upload fraction into the 0.2–0.4 band of the bar; for example 512 of 1024 bytes
		// gives p = 0.5 and a fill of 0.3.
		float p = uploaded / (float)uploadLength;
		progressImg.fillAmount = 0.2f + (p * 0.2f);
	}

	private void OnUploadComplete()
	{
		Debug.LogFormat("HostResync.OnUploadComplete()");
		
		// Tells the network manager before the game is stopped and unloaded.
		GameNetworkManager.instance.OnHostResyncUploadComplete();
		CoreManager.instance.StartCoroutine(UnloadGame());
	}

	/// <summary>
	/// Stops the game and clears custom prefabs and pooled assets. It then unloads the GameRender
	/// scene and the unused assets and forces a GC, yielding frames between steps, and finally
	/// starts LoadGameCo.
	/// </summary>
	private IEnumerator UnloadGame()
	{
		Debug.LogFormat("HostResync.UnloadGame()");
		
		progressImg.fillAmount = 0.4f;
		CoreManager.instance.StopGameForMultiplayerResync();

		Debug.LogFormat("HostResync.UnloadGame() - 0a");
		
		PrefabManager.instance.UnloadCustomPrefabs();
		ResourceSingleton<AssetPoolManager>.Instance.ResetEverything();
		ResourceSingleton<AssetPoolManager>.Instance.ClearCustomSubAssets();

		Debug.LogFormat("HostResync.UnloadGame() - 0b");
		
		yield return null;
		
		Debug.LogFormat("HostResync.UnloadGame() - 1");
		
		progressImg.fillAmount = 0.45f;
		
		var async = SceneManager.UnloadSceneAsync("GameRender");
		
		Debug.LogFormat("HostResync.UnloadGame() - 2");
		
		while (!async.isDone)
		{
			yield return null;
		}
		
		Debug.LogFormat("HostResync.UnloadGame() - 3");
		
		yield return null;
		
		progressImg.fillAmount = 0.5f;
		// Runs only after the scene unload has finished, so the scene's assets are no longer
		// referenced.
		AsyncOperation async2 = Resources.UnloadUnusedAssets();
		
		Debug.LogFormat("HostResync.UnloadGame() - 4");
		
		while (!async2.isDone)
		{
			yield return null;
		}

		Debug.LogFormat("HostResync.UnloadGame() - 5");
		
		yield return null;
		yield return null;
	
		GC.GetTotalMemory(false);
		// Forces a full collection after the resources are released.
		GC.Collect();

		yield return null;
		
		Debug.LogFormat("HostResync.UnloadGame() - FIN");
		CoreManager.instance.StartCoroutine(LoadGameCo());
	}
	
	private IEnumerator LoadGameCo()
	{
		Debug.LogFormat("HostResync.LoadGame()");
		
		progressImg.fillAmount = 0.6f;
		yield return null;

		string settingsBase64;
		// Without a "Settings" room property the coroutine ends here with the bar at 0.6.
		if (!GameNetworkManager.instance.GetRoomProperties().TryGetValue("Settings", out settingsBase64))
		{
			yield break;
		}

		// The room settings are base64-encoded bytes, deserialised from offset 0. It is these
		// settings, not param's, that get passed to the save load below.
		byte[] base64 = Convert.FromBase64String(settingsBase64);
		MultiplayerGameSettings multiplayerGameSettings = new MultiplayerGameSettings();
		multiplayerGameSettings.Deserialise(base64, 0);
		
		// A fresh networked game is created and the save is read from saveGameFile before
		// GameRender is loaded additively.
		CoreManager.instance.CreateGame(Game.Mode.GAME, null, false);
		
		Game.instance.networkMode = Game.NetworkMode.NETWORKED;

		var saveGame = ResourceSingleton<SaveGameManager>.Instance.GetSaveGame(saveGameFile);

		AsyncOperation async = SceneManager.LoadSceneAsync("GameRender", LoadSceneMode.Additive);
		while (!async.isDone)
		{
			yield return null;
		}
	
		Debug.LogFormat("HostResync.LoadGame() - A2");
	
		progressImg.fillAmount = 0.7f;
		
		yield return CoreManager.instance.StartCoroutine(Game.instance.LoadMultiplayerSaveGameCo(multiplayerGameSettings, saveGame));
		
		progressImg.fillAmount = 0.8f;
		
		Debug.LogFormat("HostResync.LoadGame() - FIN");
		
		progressImg.fillAmount = 1;
		progressMessageLbl.text = LocalizationManager.GetTranslation("MPDesyncWaitingForResync");
		
		// Desync forces gameplay ready and closes once the resync is reported complete.
		// Disconnection opens the continue-room window as a live game instead.
		if (param.mode == Mode.Desync)
		{
			CoreManager.instance.ForceGameReady(CoreManager.Mode.GAMEPLAY);
			
			while (!GameNetworkManager.instance.isResyncComplete)
			{
				yield return null;
			}
			
			CloseSelf();
		}
		else if (param.mode == Mode.PlayerDisconnection)
		{
			WindowManager.instance.OpenWindow<ContinueMultiplayerRoomWindow>(new ContinueMultiplayerRoomWindow.Params()
			{
				isLiveGame = true,
			});
		}
	}

	public void ClickReturnToMainMenu()
	{
		WindowManager.instance.OpenWindow<MainMenuWindow>();
	}
}
