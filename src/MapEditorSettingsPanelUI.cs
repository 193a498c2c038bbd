/*
 * Mirrors four rule flags of the editor's current scenario in toggles and writes user changes back
 * to it. Activate copies the flags into the toggles under the isExternalSet guard, so the
 * callbacks fired by that copy neither write the same values back nor refresh the scenario panel.
 */
using UnityEngine.UI;

/// <summary>
/// Map editor panel for the scenario's game rules: territory, market, fog of war and whether it is
/// made for multiplayer.
/// </summary>
public class MapEditorSettingsPanelUI : BaseMonoBehaviour
{
	public Toggle territoryTgl;
	public Toggle marketTgl;
	public Toggle fogOfWarTgl;
	public Toggle multiplayerTgl;

	/// <summary>
	/// True only while Activate sets the toggles from the scenario data.
	/// </summary>
	private bool isExternalSet;

	public void Activate()
	{
		ScenarioData scenarioData = Game.instance.editorCurrentScenarioGame.scenarioData;

		isExternalSet = true;
		territoryTgl.isOn = scenarioData.isTerritoryEnabled;
		marketTgl.isOn = scenarioData.isMarketEnabled;
		fogOfWarTgl.isOn = scenarioData.isFogOfWarEnabled;
		multiplayerTgl.isOn = scenarioData.isDesignedForMultiplayer;
		isExternalSet = false;

		gameObject.SetActive(true);
	}

	public void OnToggleTerritory(bool isOn)
	{
		if (!isExternalSet)
			Game.instance.editorCurrentScenarioGame.scenarioData.isTerritoryEnabled = isOn;
	}

	public void OnToggleMarket(bool isOn)
	{
		if (!isExternalSet)
		{
			Game.instance.editorCurrentScenarioGame.scenarioData.isMarketEnabled = isOn;
			// Market is the only flag whose change also refreshes the scenario panel toggles in
			// the editor UI.
			MapEditorUI.instance.RefreshScenarioPanelToggles();
		}
	}

	public void OnToggleFogOfWar(bool isOn)
	{
		if (!isExternalSet)
			Game.instance.editorCurrentScenarioGame.scenarioData.isFogOfWarEnabled = isOn;
	}

	public void OnToggleMultiplayer(bool isOn)
	{
		if (!isExternalSet)
			Game.instance.editorCurrentScenarioGame.scenarioData.isDesignedForMultiplayer = isOn;
	}
}
