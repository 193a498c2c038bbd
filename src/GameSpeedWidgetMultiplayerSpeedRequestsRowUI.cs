/*
 * Shows one player's requested game speed in the multiplayer speed-request list. The local player
 * can agree to another player's request, which sends a speed request for the same index.
 */
using MiroRix.Network;
using I2.Loc;
using TMPro;
using UnityEngine;

public class GameSpeedWidgetMultiplayerSpeedRequestsRowUI : AssetPoolItem
{
    public TextMeshProUGUI nameLbl;
    public GameObject requestLblGrp;
    public TextMeshProUGUI speedLbl;
    public GameObject acceptBtn;

    private int speedIndex;

    public void Init(string playerName, bool isMe, int speedIndex)
    {
        this.speedIndex = speedIndex;

        int gameSpeed = CoreManager.instance.GetGameSpeedFromIndex(speedIndex);
        if (gameSpeed == 0)
        {
            speedLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("MultiplayerSpeed_Pause"), gameSpeed);
        }
        else
        {
            speedLbl.text = ReusableData.FormatString("x{0}", gameSpeed);
        }

        var isSelected = CoreManager.instance.GetGameSpeedIndex() == speedIndex;;
        nameLbl.text = isSelected ? ReusableData.FormatString("{0}:", playerName) : playerName;

        requestLblGrp.SetActive(!isSelected);
        // The agree button appears only on other players' rows whose requested index differs from
        // the current speed index.
        acceptBtn.gameObject.SetActive(!isMe && !isSelected);
    }

    public void ClickAgree()
    {
        GameNetworkManager.instance.SendSpeedRequest(speedIndex, 0);
    }

}
