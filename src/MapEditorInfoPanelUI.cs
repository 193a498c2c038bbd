using TMPro;

/// <summary>
/// Map editor panel for the scenario's title and description.
/// </summary>
public class MapEditorInfoPanelUI : BaseMonoBehaviour
{
	public TMP_InputField titleIpt;
	public TMP_InputField descriptionIpt;

	public void Activate()
	{
		ScenarioGame scenarioGame = Game.instance.editorCurrentScenarioGame;
		titleIpt.text = scenarioGame.title;
		descriptionIpt.text = scenarioGame.description;

		gameObject.SetActive(true);
	}

	public void OnTitleEndEdit(string title)
	{
		Game.instance.editorCurrentScenarioGame.title = title;
	}

	public void OnDescriptionEndEdit(string description)
	{
		Game.instance.editorCurrentScenarioGame.description = description;
	}
}
