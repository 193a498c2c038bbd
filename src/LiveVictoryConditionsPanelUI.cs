using TMPro;

/// <summary>
/// Small always-visible note of how many victory conditions the current game has; hidden in a game
/// without any.
/// </summary>
public class LiveVictoryConditionsPanelUI : BaseMonoBehaviour
{
    public TextMeshProUGUI countLbl;

    public void InitGame()
    {
        int count = Game.instance.victoryData != null ? Game.instance.victoryData.victoryConditions.Count : 0;

        gameObject.SetActive(count > 0);
        countLbl.text = count.ToString();
    }

    public void ClickOpen()
    {
        GameUI.instance.OpenTopLeftPanel(GameUI.instance.gameScenarioPanel);
    }
}
