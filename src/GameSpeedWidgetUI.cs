/*
 * Shows the current game speed and drives the speed up and down buttons. In local games the
 * buttons change the speed directly and record that the player has done so. In networked games
 * they send a request for one index above or below the current index, unless dev tools are on and
 * shift is held, which forces the change. InitGame refreshes, subscribes to speed-changed and
 * speed-request events, and hides the request alert; UnInitGame unsubscribes. Refresh rebuilds the
 * label and sets which buttons can be clicked.
 */
using MiroRix.Network;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameSpeedWidgetUI : BaseMonoBehaviour
{
    public bool hasChangedGameSpeed { get; private set; }

    public Button decBtn;
    public UITooltip2UITriggerChangeGameSpeed decChangeGameSpeedTooltip;
    public Button incBtn;
    public UITooltip2UITriggerChangeGameSpeed incChangeGameSpeedTooltip;

    public TextMeshProUGUI mainLbl;
    public GameObject multiplayerSpeedRequestAlertGrp;

    public void InitGame()
    {
        Refresh();

        GameEventAggregator.Listen(this, "gameSpeedChanged", Refresh);
        GameEventAggregator.Listen(this, "NETWORK_SPEED_REQUESTS_CHANGED", RefreshNetworkSpeedRequests);

        multiplayerSpeedRequestAlertGrp.SetActive(false);

        decChangeGameSpeedTooltip.enabled = Game.instance.networkMode == Game.NetworkMode.LOCAL;
        incChangeGameSpeedTooltip.enabled = Game.instance.networkMode == Game.NetworkMode.LOCAL;
    }

    public void UnInitGame()
    {
        GameEventAggregator.StopListening(this, "gameSpeedChanged");
        GameEventAggregator.StopListening(this, "NETWORK_SPEED_REQUESTS_CHANGED");
    }

    void RefreshNetworkSpeedRequests()
    {
        var dict = GameNetworkManager.instance.GetRequestedSpeeds();

        var areAllSameValue = true;
        var speedIndex = -1;
        // This uses the same agreement check as the request list. The alert shows only once two
        // requests differ, and an empty dictionary keeps it hidden.
        foreach(var kv in dict)
        {
            if (speedIndex == -1)
            {
                speedIndex = kv.Value;
            }
            else if (speedIndex != kv.Value)
            {
                areAllSameValue = false;
                break;
            }
        }

        multiplayerSpeedRequestAlertGrp.SetActive(!areAllSameValue);

        Refresh();
    }

    void Refresh()
    {
        var gameSpeed = CoreManager.instance.GetDisplayGameSpeed();
        if (gameSpeed < 0)
        {
            mainLbl.text = "[STEP]";
        }
        else if (gameSpeed == 0)
        {
            mainLbl.text = LocalizationManager.GetTranslation("GameSpeed_Paused");
        }
        else
        {
            // Speeds below 1 keep one decimal and the rest are rounded: 0.5 shows "x0.5" and 2.6
            // shows "x3".
            mainLbl.text = LocalizationManager.GetTranslation("GameSpeed_Speed") + ": x" + (gameSpeed < 1f ? gameSpeed.ToString("0.0") : Mathf.RoundToInt(gameSpeed).ToString());
        }

        if (Game.instance.networkMode == Game.NetworkMode.NETWORKED)
        {
            // In networked games the limits come from this player's own requested index, not the
            // current speed. At index 0 only increase is available; at the maximum index only
            // decrease is.
            var speedIndex = GameNetworkManager.instance.GetMyRequestedSpeedIndex();
            decBtn.interactable = speedIndex > 0;
            incBtn.interactable = speedIndex < CoreManager.instance.GetMaxGameSpeedIndex();
        }
        else
        {
            // In local games, decrease needs a speed above zero.
            decBtn.interactable = gameSpeed > 0;
            incBtn.interactable = !CoreManager.instance.IsMaxGameSpeed();
        }
    }

    public void ClickIncSpeed()
    {
        if (Game.instance.networkMode == Game.NetworkMode.LOCAL)
        {
            CoreManager.instance.ChangeGameSpeed(1);
            hasChangedGameSpeed = true;
        }
        else if (Game.instance.networkMode == Game.NetworkMode.NETWORKED)
        {
            if (ResourceSingleton<DevTools>.Instance.isOn && ResourceSingleton<DevTools>.Instance.IsShift())
            {
                CoreManager.instance.ChangeGameSpeed(1, true);
            }
            else
            {
                var speedIndex = CoreManager.instance.GetGameSpeedIndex();
                // The request is one step from the current game speed index, not from any pending
                // request. The second argument is 1 here, -1 for a decrease, and 0 when agreeing
                // to another player's request.
                GameNetworkManager.instance.SendSpeedRequest(speedIndex + 1, 1);
            }
        }
    }

    public void ClickDecSpeed()
    {
        if (Game.instance.networkMode == Game.NetworkMode.LOCAL)
        {
            CoreManager.instance.ChangeGameSpeed(-1);
            hasChangedGameSpeed = true;
        }
        else if (Game.instance.networkMode == Game.NetworkMode.NETWORKED)
        {
            if (ResourceSingleton<DevTools>.Instance.isOn && ResourceSingleton<DevTools>.Instance.IsShift())
            {
                CoreManager.instance.ChangeGameSpeed(-1, true);
            }
            else
            {
                var speedIndex = CoreManager.instance.GetGameSpeedIndex();
                GameNetworkManager.instance.SendSpeedRequest(speedIndex - 1, -1);
            }
        }
    }
}
