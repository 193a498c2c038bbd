/*
 * Keeps two toggles and the input mode in step with the chosen remove mode. ForceSelect is the
 * single path. It stores the mode, sets both toggles under the isExternalSet guard so their
 * callbacks are ignored, and switches the input manager. Open reapplies the last chosen mode.
 */
using UnityEngine.UI;

/// <summary>
/// The remove tools of the construction panel: instant removal or deconstruction.
/// </summary>
public class RemoveModeGridUI : BaseMonoBehaviour
{
	public Toggle removeTgl;
	public Toggle deconstructTgl;

	private ConstructionPanelUI constructionPanelUI;
	/// <summary>
	/// Remembered across opens; starts at DEFAULT.
	/// </summary>
	private InputRemoveState.RemoveMode currentMode = InputRemoveState.RemoveMode.DEFAULT;
	private bool isExternalSet;

	public void Init(ConstructionPanelUI constructionPanelUI)
	{
		this.constructionPanelUI = constructionPanelUI;
	}

	public void Open()
	{
		gameObject.SetActive(true);
		ForceSelect(currentMode);
	}

	public void ForceSelect(InputRemoveState.RemoveMode removeMode)
	{
		currentMode = removeMode;

		isExternalSet = true;
		removeTgl.isOn = removeMode == InputRemoveState.RemoveMode.DEFAULT;
		deconstructTgl.isOn = removeMode == InputRemoveState.RemoveMode.DECONSTRUCT;
		isExternalSet = false;

		// Any mode other than DECONSTRUCT uses plain remove input.
		InputManager.instance.SwitchInputMode(removeMode == InputRemoveState.RemoveMode.DECONSTRUCT
			? InputManager.InputMode.DECONSTRUCT
			: InputManager.InputMode.REMOVE);
	}

	public void ClickRemove(bool isOn)
	{
		// Off events and toggle changes made by ForceSelect itself are ignored.
		if (isOn && !isExternalSet)
			ForceSelect(InputRemoveState.RemoveMode.DEFAULT);
	}

	public void ClickDeconstruct(bool isOn)
	{
		if (isOn && !isExternalSet)
			ForceSelect(InputRemoveState.RemoveMode.DECONSTRUCT);
	}
}
