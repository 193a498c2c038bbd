using UnityEngine.UI;

/// <summary>
/// Map editor panel for the scenario's market: whether it is enabled.
/// </summary>
public class MapEditorMarketPanelUI : BaseMonoBehaviour
{
	public Toggle marketEnabledTgl;

	private bool isExternalSet;

	public void Activate()
	{
		isExternalSet = true;
		marketEnabledTgl.isOn = Game.instance.editorCurrentScenarioGame.scenarioData.isMarketEnabled;
		isExternalSet = false;

		gameObject.SetActive(true);
	}

	public void OnToggleMarketEnabled(bool isOn)
	{
		if (!isExternalSet)
			Game.instance.editorCurrentScenarioGame.scenarioData.isMarketEnabled = isOn;
	}
}
