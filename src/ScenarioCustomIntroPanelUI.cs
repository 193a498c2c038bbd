using TMPro;

/// <summary>
/// The intro a scenario's author wrote, shown at the start of the scenario until dismissed.
/// </summary>
public class ScenarioCustomIntroPanelUI : BaseMonoBehaviour
{
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI messageLbl;

    public void Init(string title, string message)
    {
        titleLbl.text = title;
        messageLbl.text = message.ParseGameText();
        gameObject.SetActive(true);
    }

    public void ClickClose()
    {
        gameObject.SetActive(false);
    }
}
