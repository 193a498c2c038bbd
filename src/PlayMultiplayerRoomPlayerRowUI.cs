/*
 * Drives one player slot row in a multiplayer room list. Init stores the slot's team and player
 * indices and sets the name, colour, backgrounds, icons, host marker and AI controls from the slot
 * state. The Click methods raise events carrying those two indices so the owning screen can act on
 * the slot. Deactivate drops every subscriber before the row goes back to its pool, so handlers
 * from one use do not fire in the next.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayMultiplayerRoomPlayerRowUI : AssetPoolItem  {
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
    public GameObject switchToBtn;

    public int teamIndex { get; private set; }
    public int playerIndex { get; private set; }

    private bool hasPlayer;

    public event System.Action<int, int> onSetAI;
    public event System.Action<int, int> onUnsetAI;
    public event System.Action<int, int> onSwitchTo;

    public void Init(int teamIndex, int playerIndex, string playerName, bool hasPlayer, bool isAI, bool isHostPlayer, bool amIHost, PlayerColourId playerColourId, ScenarioID scenarioId) {
        this.teamIndex = teamIndex;
        this.playerIndex = playerIndex;
        this.hasPlayer = hasPlayer;

        teamColImg.color = playerColourId.ToColour1();

        bool isCoop = scenarioId.GetScenarioGameType() == ScenarioGame.Type.Core_Multiplayer_Coop1;
        // A slot counts as filled when either a person or an AI holds it; only fully empty slots
        // get the empty background, icon and text colour.
        bool isActive = hasPlayer || isAI;

        nameLbl.color = hasPlayer || isAI ? Color.white : emptyTextCol;
        // Name priority: a real player's name, then the literal AI tag, then the given name if
        // any, and otherwise the translated empty label in brackets.
        nameLbl.text = hasPlayer ? playerName : (isAI ? "[AI]" : (string.IsNullOrEmpty(playerName) ? ReusableData.FormatString("[{0}]", I2.Loc.LocalizationManager.GetTranslation("MPPlayerEmpty")) : playerName));
        hostGrp.gameObject.SetActive(isHostPlayer);
        activeBackgroundImg.gameObject.SetActive(isActive);
        emptyBackgroundImg.gameObject.SetActive(!isActive);
        activeIconImg.gameObject.SetActive(isActive && !isAI);
        activeAIIconImg.gameObject.SetActive(isActive && isAI);
        emptyIconImg.gameObject.SetActive(!isActive);

        // The AI toggles appear only for the local host, on a slot without a human, and never in
        // the coop type; which of the two shows depends on whether AI already holds the slot.
        aiActiveGrp.SetActive(amIHost && !hasPlayer && isAI && !isCoop);
        aiInactiveGrp.SetActive(amIHost && !hasPlayer && !isAI && !isCoop);
        switchToBtn.gameObject.SetActive(!hasPlayer && !isAI);
    }
    public override void Deactivate() {
        onSetAI = null;
        onUnsetAI = null;
        onSwitchTo = null;
        
        base.Deactivate();
    }

    public void ClickSetToAI() {
        // Both AI toggles are hidden at once, so neither can be pressed again until the row is
        // initialised again.
        aiActiveGrp.SetActive(false);
        aiInactiveGrp.SetActive(false);
        
        if(onSetAI != null) {
            onSetAI(teamIndex, playerIndex);
        }
    }
    public void ClickUnsetAI() {
        aiActiveGrp.SetActive(false);
        aiInactiveGrp.SetActive(false);
        
        if (onUnsetAI != null) {
            onUnsetAI(teamIndex, playerIndex);
        }
    }
    public void ClickSwitchTo() {
        if(onSwitchTo != null) {
            onSwitchTo(teamIndex, playerIndex);
        }
    }

}
