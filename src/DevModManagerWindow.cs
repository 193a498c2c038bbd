/*
 * Developer mod manager that lists the mods ModManager returns as pooled ModRowUI rows, and can
 * export the default codex. The list is drawn on open and redrawn whenever ModManager raises
 * onModsChanged, an event the window only listens to while enabled.
 */
using System.Collections;
using MiroRix.UI;
using UnityEngine;

public class DevModManagerWindow : ProjectRomeWindow
{
	public Transform contents;
	public GameObject emptyGrp;
	public GameObject exportGrp;
	public GameObject exportedGrp;

	protected override void Enable()
	{
		base.Enable();
		ModManager.onModsChanged += Instance_onModsChanged;
	}

	protected override void Disable()
	{
		base.Disable();
		ModManager.onModsChanged -= Instance_onModsChanged;
	}

	private void Instance_onModsChanged()
	{
		DrawMods();
	}

	private void DoClose()
	{
		WindowManager.instance.OpenWindow<MainMenuWindow>();
	}

	private void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ModRowUI>();
	}

	private void DrawMods()
	{
		ClearRows();
		var mods = ResourceSingleton<ModManager>.Instance.GetMods();
		// The empty placeholder shows only when GetMods returns zero mods; with mods present, one
		// row is drawn for each mod in list order.
		emptyGrp.SetActive(mods.Count == 0);
		for (int i = 0; i < mods.Count; i++)
		{
			var mod = mods[i];
			ModRowUI modRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ModRowUI>();
			modRowUI.Init(mod);
			modRowUI.Activate(contents, true);
		}
	}

	protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
	{
		DrawMods();
		exportGrp.SetActive(true);
		exportedGrp.SetActive(false);
		return base.ProcessOpen(parameters);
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

	/// <summary>
	/// Builds a new Codex, initialises it and writes its defaults to JSON, then swaps the export
	/// group for the exported confirmation; ProcessOpen swaps them back on the next open.
	/// </summary>
	private void DoExportBaseCodex()
	{
		Codex codex = new Codex();
		codex.Init();
		codex.ExportDefaultToJson();
		exportGrp.SetActive(false);
		exportedGrp.SetActive(true);
	}

	public void ClickClose()
	{
		DoClose();
	}

	public void ClickExportBaseCodex()
	{
		DoExportBaseCodex();
	}
}
