using I2.Loc;
using TMPro;

/// <summary>
/// Panel beside the construction panel that explains the active tool (remove, deconstruct or a
/// sculpt mode).
/// </summary>
public class MiscInfoPanelUI : BaseMonoBehaviour
{
	public enum Mode
	{
		Remove,
		Deconstruct,
		Sculpt_Corner,
		Sculpt_Whole,
		Sculpt_Side_Match,
		Sculpt_Reset,
	}

	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI descLbl;

	public Mode mode { get; private set; }

	public void Open(Mode mode)
	{
		this.mode = mode;

		string key = "MiscInfo_" + mode.ToString();
		if (titleLbl != null) titleLbl.text = LocalizationManager.GetTranslation(key);
		if (descLbl != null) descLbl.text = LocalizationManager.GetTranslation(key + "_Desc");

		gameObject.SetActive(true);
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
}
