/*
 * Shows game time and, if the user has turned it on, the raw tick count. When a tick limit is set,
 * Refresh shows the time remaining: in days when at least a day is left, and as a fraction of a
 * day otherwise. Without a limit it shows elapsed time. InitGame subscribes to tick-display
 * changes and applies the user's current setting.
 */
using TMPro;
using UnityEngine;

public class GameTimeWidgetUI : BaseMonoBehaviour
{
    int lastDay = -1;

    [UnityEngine.Serialization.FormerlySerializedAs("remainingLbl")]
    public GameObject remainingGrp;
    public TextMeshProUGUI mainLbl;

    public GameObject tickGrp;
    public TextMeshProUGUI tickLbl;

    bool isTimeLimit;

    public void InitGame()
    {
        GameEventAggregator.Listen<bool>(this, "TICK_DISPLAYED_CHANGED", OnTickDisplayChanged);

        isTimeLimit = Game.instance.gameTickLimit != int.MaxValue;
        remainingGrp.SetActive(isTimeLimit);

        OnTickDisplayChanged(ProjectRomeUser.me.isTickDisplayed);
    }

    void OnTickDisplayChanged(bool isOn)
    {
        tickGrp.SetActive(isOn);
    }

    public void Refresh()
    {
        int ticks = Game.instance.gameTick;

        if (isTimeLimit) {
            int remaining = Game.instance.gameTickLimit - ticks;

            if (remaining >= NumberExtensions.dayTicks) {
                mainLbl.text = remaining.FormatGameTimeRoundedWordy();
            }
            else {
                mainLbl.text = remaining.FormatGameTimeDayFractionWordy();
            }

        }
        else {
            // The elapsed label is rewritten only when the tick's offset within the day differs
            // from the stored value.
            var sinceMidnight = ticks % NumberExtensions.dayTicks;
            if (sinceMidnight != lastDay) {
                mainLbl.text = ticks.FormatGameTimeRoundedWordy();
                lastDay = sinceMidnight;
            }

        }
    }

    public void RefreshTick()
    {
        tickLbl.text = Game.instance.gameTick.ToString();
    }

}
