using TMPro;

/// <summary>
/// Map editor panel for the scenario's title, description and thumbnail.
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

	/// <summary>
	/// The map's thumbnail is taken from the camera's current view.
	/// </summary>
	public void ClickCaptureThumbnail()
	{
		StartCoroutine(GameRender.instance.CaptureScenarioThumbnailCo());
	}
}
