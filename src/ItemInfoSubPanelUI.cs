/// <summary>
/// One section of the item info panel.
/// </summary>
public class ItemInfoSubPanelUI : BaseMonoBehaviour
{
	public virtual void Open()
	{
		gameObject.SetActive(true);
	}

	public virtual void Refresh()
	{
	}

	public virtual void Close()
	{
		gameObject.SetActive(false);
	}
}
