/*
 * Promotional window for the first DLC that shows the store button group for the platform this
 * build targets; its open button calls the user profile's DLC link and then closes.
 */
using System.Collections;
using UnityEngine;
using MiroRix.UI;

public class DLC1Window : ProjectRomeWindow
{
	public GameObject steamButtonGrp;
	public GameObject epicButtonGrp;
	public GameObject gogButtonGrp;

	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		steamButtonGrp.SetActive(false);
		epicButtonGrp.SetActive(false);
		gogButtonGrp.SetActive(false);
		// All three groups are hidden first so that exactly one ends up active: Epic and GOG get
		// their own group, and any other platform type falls back to the Steam group.
		switch (ResourceSingleton<ProjectRomeSettings>.Instance.platformType)
		{
			case ProjectRomeSettings.PlatformType.Epic:
				epicButtonGrp.SetActive(true);
				break;
			case ProjectRomeSettings.PlatformType.GOG:
				gogButtonGrp.SetActive(true);
				break;
			default:
				steamButtonGrp.SetActive(true);
				break;
		}
		return base.ProcessOpen(parameters);
	}

	private void DoClose()
	{
		CloseSelf();
	}

	protected override void OnRightClick()
	{
		DoClose();
	}

	public void ClickOpen()
	{
		ProjectRomeUser.me.OpenDLC1Link();
		DoClose();
	}

	public void ClickClose()
	{
		DoClose();
	}
}
