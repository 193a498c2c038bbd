/*
 * Pooled row for one player slot in a multiplayer continue lobby. Init draws the slot as active,
 * held by a player or the AI, or as empty. The click handlers report the slot's team and player
 * index through events, which Deactivate clears before reuse.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ContinueMultiplayerRoomPlayerRowUI : AssetPoolItem {
    public Image teamColImg;
    public Image activeBackgroundImg;
    public Image emptyBackgroundImg;
    public Image activeIconImg;
    public Image emptyIconImg;
    public Image activeAIIconImg;

    public Color emptyTextCol;

    public TextMeshProUGUI nameLbl;
    public GameObject hostGrp;
    public GameObject aiActiveGrp;
    public GameObject aiInactiveGrp;
    public int teamIndex { get; private set; }
    public int playerIndex { get; private set; }

    public void Init(int teamIndex, int playerIndex, int actorNumber, string playerName, bool hasPlayer, bool isAI, bool isPlayerHost, bool amIHost, PlayerColourId playerColourId) {
        this.teamIndex = teamIndex;
        this.playerIndex = playerIndex;

        teamColImg.color = playerColourId.ToColour1();

        // A slot counts as active when a player or the AI holds it; exactly one of the three icons
        // is shown: player, AI or empty.
        var active = hasPlayer || isAI;
        nameLbl.color = active ? Color.white : emptyTextCol;
        // Name choice: a present player shows playerName; otherwise an AI slot shows "[AI]";
        // otherwise the label shows the bracketed MPPlayerEmpty translation, or playerName when
        // one is given, in the empty text colour.
        nameLbl.text = hasPlayer ? playerName :
                       isAI ? "[AI]" :
                       string.IsNullOrEmpty(playerName) ? ReusableData.FormatString<string>("[{0}]", LocalizationManager.GetTranslation("MPPlayerEmpty")) : playerName;
        hostGrp.gameObject.SetActive(isPlayerHost);
        activeBackgroundImg.gameObject.SetActive(active);
        emptyBackgroundImg.gameObject.SetActive(!active);
        activeIconImg.gameObject.SetActive(active && !isAI);
        activeAIIconImg.gameObject.SetActive(active && isAI);
        emptyIconImg.gameObject.SetActive(!active);
        // The AI toggle groups start hidden and are hidden again by both AI click handlers.
        aiActiveGrp.SetActive(false);
        aiInactiveGrp.SetActive(false);
    }

    public override void Deactivate() {
        onSetAI = null;
        onUnsetAI = null;
        onSwitchTo = null;
        base.Deactivate();
    }

    public void ClickSetToAI() {
        aiActiveGrp.SetActive(false);
        aiInactiveGrp.SetActive(false);
        onSetAI?.Invoke(teamIndex, playerIndex);
    }

    public void ClickUnsetAI() {
        aiActiveGrp.SetActive(false);
        aiInactiveGrp.SetActive(false);
        onUnsetAI?.Invoke(teamIndex, playerIndex);
    }

    public void ClickSwitchTo() {
        onSwitchTo?.Invoke(teamIndex, playerIndex);
    }

    public event System.Action<int, int> onSetAI;
    public event System.Action<int, int> onUnsetAI;
    public event System.Action<int, int> onSwitchTo;
}
