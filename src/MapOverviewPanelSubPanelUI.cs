/// <summary>
/// One page of the map overview panel (natural resources, water contents, runestones).
/// </summary>
public class MapOverviewPanelSubPanelUI : BaseMonoBehaviour
{
	public virtual void InitGame()
	{
	}

	public virtual void Open()
	{
		gameObject.SetActive(true);
	}

	public virtual void Close()
	{
		gameObject.SetActive(false);
	}

	public virtual void Refresh()
	{
	}

	/// <summary>
	/// The panel's show-all-indicators toggle changed.
	/// </summary>
	public virtual void OnToggleAllIndicators()
	{
	}
}
