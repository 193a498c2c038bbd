using TMPro;

/// <summary>
/// Dev tools read-out of the raw game tick and the time it stands for.
/// </summary>
public class DebugGameTimeWidget : BaseMonoBehaviour
{
    public TextMeshProUGUI tickLbl;
    public TextMeshProUGUI timeLbl;

    public void Refresh()
    {
        if (Game.instance == null)
        {
            return;
        }

        int ticks = Game.instance.gameTick;
        tickLbl.text = ticks.ToString();
        timeLbl.text = ticks.FormatGameTimeDayFractionWordy();
    }
}
