/*
 * Edits pending display settings (resolution, full-screen mode and cursor confinement) without
 * applying them. ProcessOpen takes these values from VisualSettingsWindowParams when given,
 * otherwise from the live Screen and Cursor state. Refresh shows them and enables Apply only when
 * something differs from what is live. Resolution and full-screen mode are picked in separate
 * windows that receive the other pending values, while the cursor flag toggles in place. Apply
 * closes this window and hands all pending values to ResolutionVerifyWindow; Back or right click
 * returns to OptionsWindow and drops them.
 */
using System.Collections;
using MiroRix.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class VisualSettingsWindow : ProjectRomeWindow
{
	public TMPro.TextMeshProUGUI resolutionButtonLbl;

	public TMPro.TextMeshProUGUI fullScreenButtonLbl;

	public TMPro.TextMeshProUGUI cursorConstrainedLbl;

	public Button applyBtn;

	public TMPro.TextMeshProUGUI applyButtonLbl;

	/// <summary>
	/// Pending values only; nothing in this window changes the screen or cursor itself.
	/// </summary>
	private Resolution currentResolution;

	private FullScreenMode currentFullScreenMode;

	private bool isCursorConstrained;

	private void DoBack()
	{
		WindowManager.instance.OpenWindow<OptionsWindow>();
	}

	protected override void OnRightClick()
	{
		DoBack();
	}

	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		if (parameters is VisualSettingsWindowParams)
		{
			currentResolution = (parameters as VisualSettingsWindowParams).resolution;
			currentFullScreenMode = (parameters as VisualSettingsWindowParams).fullScreenMode;
			Debug.Log("--A refreshRate:" + currentResolution.refreshRate + ", Screen.currentResolution.refreshRate:" + Screen.currentResolution.refreshRate);
			Debug.Log("--A:" + currentFullScreenMode);
			isCursorConstrained = (parameters as VisualSettingsWindowParams).isCursorConstrained;
		}
		else
		{
			// Built from Screen.width and Screen.height, the current window size, plus the display
			// refresh rate.
			currentResolution = new Resolution
			{
				width = Screen.width,
				height = Screen.height,
				refreshRate = Screen.currentResolution.refreshRate
			};
			currentFullScreenMode = Screen.fullScreenMode;
			Debug.Log("--B:" + currentFullScreenMode);
			// Only Confined counts as constrained; Locked and None both read as off.
			isCursorConstrained = Cursor.lockState == CursorLockMode.Confined;
		}
		Refresh();
		return base.ProcessOpen(parameters);
	}

	private void Refresh()
	{
		resolutionButtonLbl.text = ReusableData.FormatString("{0}x{1} @{2}Hz", currentResolution.width, currentResolution.height, currentResolution.refreshRate);
		fullScreenButtonLbl.text = Lexicon.GetName(currentFullScreenMode);
		cursorConstrainedLbl.text = LocalizationManager.GetTranslation("CursorConstrained") + ": " + (isCursorConstrained ? LocalizationManager.GetTranslation("On") : LocalizationManager.GetTranslation("Off"));
		Debug.Log("currentResolution.width:" + currentResolution.width + ", Screen.currentResolution.width:" + Screen.width);
		Debug.Log("currentResolution.height:" + currentResolution.height + ", Screen.currentResolution.height:" + Screen.height);
		Debug.Log("currentFullScreenMode:" + currentFullScreenMode + ", Screen.fullScreenMode:" + Screen.fullScreenMode);
		Debug.Log("currentResolution.refreshRate:" + currentResolution.refreshRate + ", Screen.currentResolution.refreshRate:" + Screen.currentResolution.refreshRate);
		Debug.Log("isCursorConstrained:" + isCursorConstrained + ", Cursor.lockState:" + Cursor.lockState);
		// Example: pending 1920x1080@60 matches the screen and mode, constrained is true and
		// lockState is Confined, so Apply is disabled. Toggling the cursor flag off makes the last
		// clause true and enables it. A Locked cursor satisfies neither cursor clause.
		applyBtn.interactable = currentResolution.width != Screen.width || currentResolution.height != Screen.height || currentFullScreenMode != Screen.fullScreenMode || currentResolution.refreshRate != Screen.currentResolution.refreshRate || (isCursorConstrained && Cursor.lockState == CursorLockMode.None) || (!isCursorConstrained && Cursor.lockState == CursorLockMode.Confined);
		applyButtonLbl.color = applyBtn.interactable ? Color.white : Color.gray;
	}

	private void ToggleCursorConstrained()
	{
		isCursorConstrained = !isCursorConstrained;
		Refresh();
	}

	public void ClickResolution()
	{
		// The pending resolution is not passed here because it is the value being chosen; the
		// other two pending values are.
		WindowManager.instance.OpenWindow<ChooseResolutionWindow>(new ChooseResolutionWindowParams
		{
			fullScreenMode = currentFullScreenMode,
			isCursorConstrained = isCursorConstrained
		});
	}

	public void ClickFullScreen()
	{
		WindowManager.instance.OpenWindow<ChooseFullScreenModeWindow>(new ChooseFullScreenModeWindowParams
		{
			resolution = currentResolution,
			isCursorConstrained = isCursorConstrained
		});
	}

	public void ClickCursorConstrained()
	{
		ToggleCursorConstrained();
	}

	public void ClickApply()
	{
		SetCloseFunc(delegate
		{
			WindowManager.instance.OpenWindow<ResolutionVerifyWindow>(new ResolutionVerifyWindowParams
			{
				fullScreenMode = currentFullScreenMode,
				newResolution = currentResolution,
				isCursorConstrained = isCursorConstrained
			});
		});
		CloseSelf();
	}

	public void ClickBack()
	{
		DoBack();
	}
}
