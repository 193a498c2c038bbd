using UnityEngine.UI;

/// <summary>
/// One input mode button in the map editor's top menu. Dev-only modes show only with dev tools on.
/// </summary>
public class MapEditorInputModeIcon : BaseMonoBehaviour
{
	public Toggle mainTgl;
	public InputManager.InputMode inputMode;
	public bool isDevOnly;

	public void Refresh(bool isActive, bool isDevToolsOn)
	{
		gameObject.SetActive(isActive && (!isDevOnly || isDevToolsOn));
	}
}
