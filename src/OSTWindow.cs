/*
 * Offers the link opened by ProjectRomeUser.OpenOSTLink. Both button groups start hidden; the
 * first is then shown for every platform type except PlatformType.GOG, and the second stays
 * hidden. Opening the link, the close button and right-click all close this window.
 */
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiroRix.UI;
public class OSTWindow : ProjectRomeWindow {
	public UnityEngine.GameObject steamButtonGrp;
	public UnityEngine.GameObject gogButtonGrp;
	protected override IEnumerator ProcessOpen (WindowParams parameters) {
		steamButtonGrp.SetActive(false);
		gogButtonGrp.SetActive(false);
		if ( ResourceSingleton<ProjectRomeSettings>.Instance.platformType != ProjectRomeSettings.PlatformType.GOG) {
			steamButtonGrp.SetActive(true);
		}
		return base.ProcessOpen(parameters);
	}
	void DoClose() {
		CloseSelf();
	}
	protected override void OnRightClick() {
		DoClose();
	}
	public void ClickOpen() {
		ProjectRomeUser.me.OpenOSTLink();
		DoClose();
	}
	public void ClickClose() {
		DoClose();
	}
}
