/// <summary>
/// Info panel of the construction panel shown while a track piece is chosen.
/// </summary>
public class TrackConstructionPanel2UI : BaseMonoBehaviour
{
	public void Open()
	{
		gameObject.SetActive(true);
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
}
