/*
 * Shows the previous and new version strings from the open parameters. The build type decides
 * which of the two patch notes buttons is visible: the first for public builds, the second
 * otherwise. Closing asks CoreManager to open the main menu, and the link buttons open fixed
 * external pages.
 */
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiroRix.UI;
/// <summary>
/// Callers must open the window with this type, because ProcessOpen casts to it and any other
/// WindowParams type throws on the cast.
/// </summary>
public class NewVersionWindowParams : WindowParams {
	public string newVersion;
	public string previousVersion;
}
public class NewVersionWindow : ProjectRomeWindow {
	public TMPro.TextMeshProUGUI previousVersionLbl;
	public TMPro.TextMeshProUGUI newVersionLbl;
	public UnityEngine.GameObject patchNotesBtn;
	public UnityEngine.GameObject discordPatchNotesBtn;
	protected override IEnumerator ProcessOpen (WindowParams parameters) {
		NewVersionWindowParams _parameters = (NewVersionWindowParams) parameters;
		previousVersionLbl.text = _parameters.previousVersion;
		newVersionLbl.text = _parameters.newVersion;
		patchNotesBtn.gameObject.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.buildType == ProjectRomeSettings.BuildType.Public);
		discordPatchNotesBtn.gameObject.SetActive(!(ResourceSingleton<ProjectRomeSettings>.Instance.buildType == ProjectRomeSettings.BuildType.Public));
		return base.ProcessOpen(parameters);
	}
	public void ClickClose() {
		CoreManager.instance.TryOpenMainMenuWindow();
	}
	public void ClickTrello() {
		Application.OpenURL("https://patchnotes.example/wiki/index.php/Patch_Notes");
	}
	public void ClickDiscord() {
		Application.OpenURL("https://community.example/invite");
	}
}
