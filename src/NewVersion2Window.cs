/*
 * Shows the previous and new version strings passed in when the window opens. The build type
 * decides which patch notes button is shown: one for public builds, the other for every other
 * build. Closing hands control to CoreManager to open the main menu, and the two link buttons open
 * fixed external pages.
 */
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiroRix.UI;
public class NewVersion2WindowParams : WindowParams {
	public string newVersion;
	public string previousVersion;
}
public class NewVersion2Window : ProjectRomeWindow {
	public TMPro.TextMeshProUGUI previousVersionLbl;
	public TMPro.TextMeshProUGUI newVersionLbl;
	public TMPro.TextMeshProUGUI detailLbl;
	public UnityEngine.GameObject patchNotesBtn;
	public UnityEngine.GameObject discordPatchNotesBtn;
	protected override IEnumerator ProcessOpen (WindowParams parameters) {
		NewVersionWindowParams _parameters = (NewVersionWindowParams) parameters;
		previousVersionLbl.text = _parameters.previousVersion;
		newVersionLbl.text = _parameters.newVersion;
		// The two settings are exact opposites, so exactly one of the two buttons is active.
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
