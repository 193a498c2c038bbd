/*
 * Tears down a running game, then routes the player onward according to the requested Mode.
 * ProcessOpen stores the params and shows either the resync panel or the default panel. Once the
 * open animation finishes, OnOpenComplete starts UnloadGame. It frees custom prefabs and pooled
 * assets, unloads the GameRender scene, releases unused assets and forces a collection. Only after
 * that cleanup does it open a menu window, or close itself with a CoreManager call queued to run
 * on close.
 */
using System;
using System.Collections;
using MiroRix.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UnloadingGameWindow : ProjectRomeWindow
{
	/// <summary>
	/// Chosen by the caller through UnloadingGameWindowParams. Each value has its own case at the
	/// end of UnloadGame, and only the two resync values switch the window to the resyncing panel.
	/// </summary>
	public enum Mode
	{
		ReturnToMainMenu,
		TestScenario,
		PlayScenario,
		LoadGame,
		ReplayGame,
		ReturnToCampaignScenariosMenu,
		LoadScenario,
		ReturnToCustomMaps,
		MultiplayerResync_Host,
		MultiplayerResync_Client,
		ReturnToDLC1ScenariosMenu,
		ReturnToMultiplayerCoop1ScenariosMenu
	}

	public GameObject defaultGrp;

	public GameObject resyncingGrp;

	private UnloadingGameWindowParams param;

	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		param = parameters as UnloadingGameWindowParams;
		// A missing or wrong-typed params object counts as a non-resync unload, so the default
		// panel is shown.
		bool isResync = param != null && (param.mode == Mode.MultiplayerResync_Host || param.mode == Mode.MultiplayerResync_Client);
		defaultGrp.SetActive(!isResync);
		resyncingGrp.SetActive(isResync);
		return base.ProcessOpen(parameters);
	}

	private IEnumerator UnloadGame()
	{
		yield return new WaitForSeconds(0.1f);
		_ = Time.realtimeSinceStartup;
		PrefabManager.instance.UnloadCustomPrefabs();
		ResourceSingleton<AssetPoolManager>.Instance.ResetEverything();
		ResourceSingleton<AssetPoolManager>.Instance.ClearCustomSubAssets();
		yield return null;
		// Assets referenced only by this scene stay loaded until the scene is gone, so
		// UnloadUnusedAssets runs only after this operation finishes.
		AsyncOperation unloadOp = SceneManager.UnloadSceneAsync("GameRender");
		while (!unloadOp.isDone)
		{
			yield return null;
		}
		yield return null;
		AsyncOperation async = Resources.UnloadUnusedAssets();
		while (!async.isDone)
		{
			yield return null;
		}
		yield return null;
		yield return null;
		// Managed-heap delta around a forced collection; a negative logged value is the number of
		// bytes freed.
		long gcStart = GC.GetTotalMemory(forceFullCollection: false);
		GC.Collect();
		yield return null;
		Debug.Log("#unload# - gc:" + (GC.GetTotalMemory(forceFullCollection: false) - gcStart));
		switch (param.mode)
		{
		case Mode.ReturnToMainMenu:
			WindowManager.instance.OpenWindow<MainMenuWindow>();
			break;
		case Mode.ReturnToCampaignScenariosMenu:
			WindowManager.instance.OpenWindow<PlayScenario3Window>();
			break;
		case Mode.ReturnToDLC1ScenariosMenu:
			WindowManager.instance.OpenWindow<PlayScenario3Window>(new PlayScenario3Window.PlayScenario3WindowParams
			{
				mode = PlayScenario3Window.Mode.DLC1
			});
			break;
		case Mode.ReturnToMultiplayerCoop1ScenariosMenu:
			WindowManager.instance.OpenWindow<PlayScenario3Window>(new PlayScenario3Window.PlayScenario3WindowParams
			{
				mode = PlayScenario3Window.Mode.MPCoop1
			});
			break;
		case Mode.ReturnToCustomMaps:
			WindowManager.instance.OpenWindow<ScenarioBrowserWindow>();
			break;
		case Mode.TestScenario:
			CloseSelf();
			break;
		case Mode.PlayScenario:
			// The CoreManager call is registered as the close callback, so the queued game starts
			// only after this window has closed.
			SetCloseFunc(delegate
			{
				CoreManager.instance.PlayQueuedGame();
			});
			CloseSelf();
			break;
		case Mode.LoadGame:
			SetCloseFunc(delegate
			{
				CoreManager.instance.PlayQueuedLoadGame();
			});
			CloseSelf();
			break;
		case Mode.ReplayGame:
			SetCloseFunc(delegate
			{
				CoreManager.instance.PlayQueuedReplayGame();
			});
			CloseSelf();
			break;
		case Mode.LoadScenario:
			SetCloseFunc(delegate
			{
				CoreManager.instance.LoadQueuedScenario();
			});
			CloseSelf();
			break;
		case Mode.MultiplayerResync_Host:
			SetCloseFunc(delegate
			{
				CoreManager.instance.LoadMultiplayerSaveGameHost();
			});
			CloseSelf();
			break;
		case Mode.MultiplayerResync_Client:
			SetCloseFunc(delegate
			{
				CoreManager.instance.LoadMultiplayerSaveGameClient();
			});
			CloseSelf();
			break;
		}
	}

	protected override void OnOpenComplete()
	{
		base.OnOpenComplete();
		StartCoroutine(UnloadGame());
	}
}
