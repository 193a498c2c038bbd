/// <summary>
/// Map editor panel shown while the remove brush clears entities.
/// </summary>
public class MapEditorRemoveBrushPanelUI : BaseMonoBehaviour
{
	public void Activate()
	{
		gameObject.SetActive(true);
	}
}
