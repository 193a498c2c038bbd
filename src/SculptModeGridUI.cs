using UnityEngine.UI;

/// <summary>
/// The sculpt tools of the construction panel, one toggle per sculpt input mode; the hotkey cycles
/// through them.
/// </summary>
public class SculptModeGridUI : BaseMonoBehaviour
{
	public Toggle[] modeTgls;
	public InputManager.InputMode[] modes = new InputManager.InputMode[]
	{
		InputManager.InputMode.SCULPT,
		InputManager.InputMode.SCULPT_WHOLE,
		InputManager.InputMode.SCULPT_CORNER,
		InputManager.InputMode.SCULPT_SIDE_MATCH,
		InputManager.InputMode.SCULPT_RESET,
	};

	private ConstructionPanelUI constructionPanelUI;
	private int currentIndex;
	private bool isExternalSet;

	public void Init(ConstructionPanelUI constructionPanelUI)
	{
		this.constructionPanelUI = constructionPanelUI;
	}

	public void Open()
	{
		gameObject.SetActive(true);
		Select(currentIndex);
	}

	public void CycleMode()
	{
		Select((currentIndex + 1) % modes.Length);
	}

	private void Select(int index)
	{
		currentIndex = index;

		isExternalSet = true;
		if (index < modeTgls.Length)
			modeTgls[index].isOn = true;
		isExternalSet = false;

		InputManager.instance.SwitchInputMode(modes[index]);
	}

	public void ClickMode(int index)
	{
		if (!isExternalSet && index >= 0 && index < modes.Length && modeTgls[index].isOn)
			Select(index);
	}
}
