/// <summary>
/// Map editor panel shown while painting runestones.
/// </summary>
public class MapEditorRunestonePanelUI : BaseMonoBehaviour
{
	public void Activate()
	{
		gameObject.SetActive(true);
	}
}
