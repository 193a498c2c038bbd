/*
 * Lists save games for replay, drawing rows in pages of up to DRAW_INTERVAL and loading missing
 * row metadata one row per frame through a coroutine. totalCount is taken from the save list on
 * the first draw only and goes down when a single save is reported removed. Choosing a row sets a
 * close action that replays the save, quitting the current game first during gameplay, and then
 * closes the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiroRix.UI;
using UnityEngine;

public class ReplayGameWindow : ProjectRomeWindow
{
	public Transform rowHolderTfm;
	public GameObject emptyGrp;

	private List<SaveGameRowUI> rows = new List<SaveGameRowUI>();
	private Queue<SaveGameRowUI> queuedMetaRows = new Queue<SaveGameRowUI>(); // Rows we need to load meta

	/// <summary>
	/// -1 means not yet counted; only the first DrawSaveGames call sets it.
	/// </summary>
	private int totalCount = -1;

	private const int DRAW_INTERVAL = 50;

	#region LifeCycle

	protected override void Enable()
	{
		base.Enable();
		ResourceSingleton<SaveGameManager>.Instance.onSaveGamesChanged += SaveGame_onSaveGamesChanged;
	}

	protected override void Disable()
	{
		base.Disable();
		ResourceSingleton<SaveGameManager>.Instance.onSaveGamesChanged -= SaveGame_onSaveGamesChanged;
	}

	#endregion

	#region Functions

	void DoClose()
	{
		if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY)
			WindowManager.instance.OpenWindow<GameMenuWindow>();
		else
			WindowManager.instance.OpenWindow<MainMenuWindow>();
	}

	void SaveGame_onSaveGamesChanged(string filename)
	{
		// A null filename draws the next page. A filename removes the first matching row found
		// from the end, returns it to the pool and lowers totalCount, and does nothing if no row
		// matches.
		if (filename == null)
		{
			DrawSaveGames();
		}
		else
		{
			int a = rows.Count;
			while (a-- > 0)
			{
				if (string.Equals(rows[a].saveGameFile.filename, filename))
				{
					ResourceSingleton<AssetPoolManager>.Instance.ResetItem<SaveGameRowUI>(rows[a]);
					rows.RemoveAt(a);
					totalCount--;

					return;
				}
			}
		}
	}

	private void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<SaveGameRowUI>();
		rows.Clear();
		queuedMetaRows.Clear();
	}

	private void DrawSaveGames()
	{
		List<SaveGameFile> saveGameFiles = ResourceSingleton<SaveGameManager>.Instance.GetSaveGameFiles();

		if (totalCount == -1)
		{
			totalCount = saveGameFiles.Count;
		}

		emptyGrp.SetActive(totalCount == 0);

		int offset = rows.Count;
		// Draws the next slice after the rows already shown; for example, 120 saves give 50 rows,
		// then 50, then 20.
		int count = Mathf.Min(DRAW_INTERVAL, totalCount - rows.Count);
		for (int a = offset; a < offset + count; a++)
		{
			SaveGameFile saveGameFile = saveGameFiles[a];
			SaveGameRowUI saveGameRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<SaveGameRowUI>();
			// Rows whose Init reports no metadata are queued for ProcessMetasCo.
			bool hasMeta = saveGameRowUI.Init(SaveGameRowUI.Mode.Replay, saveGameFile, true, a, false);

			saveGameRowUI.onClickAction += Row_onClick;
			saveGameRowUI.Activate(rowHolderTfm, true);
			rows.Add(saveGameRowUI);

			if (!hasMeta)
				queuedMetaRows.Enqueue(saveGameRowUI);
		}

		CoreManager.instance.StopCoroutine(ProcessMetasCo());
		CoreManager.instance.StartCoroutine(ProcessMetasCo());
	}

	void DrawMoreSaves()
	{
		if (rows.Count < totalCount)
			DrawSaveGames();
	}

	#region Callbacks

	private void Row_onClick(SaveGameFile saveGameFile)
	{
		// The replay runs from the close action, after the window has finished closing.
		SetCloseFunc(() => 
		{
			if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY)
				CoreManager.instance.QuitGameAndReplay(saveGameFile);
			else
				CoreManager.instance.ReplayGame(saveGameFile);
		});
		
		CloseSelf();
	}

	#endregion

	#endregion

	/// <summary>
	/// Loads one queued row's metadata per frame, so a large page is spread across frames instead
	/// of stalling one.
	/// </summary>
	private IEnumerator ProcessMetasCo()
	{
		while (queuedMetaRows.Count > 0)
		{
			queuedMetaRows.Dequeue().LoadMeta();
			yield return null;
		}
	}

	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		DrawSaveGames();
		return base.ProcessOpen(parameters);
	}

	protected override IEnumerator ProcessClose()
	{
		CoreManager.instance.StopCoroutine(ProcessMetasCo());

		return base.ProcessClose();
	}

	public override void FinaliseDestroy()
	{
		ClearRows();

		base.FinaliseDestroy();
	}

	protected override void OnRightClick()
	{
		DoClose();
	}

	#region Clicks

	public void ClickClose()
	{
		DoClose();
	}
	#endregion
}
