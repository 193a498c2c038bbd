/*
 * Edits one scenario player as a pooled row in the scenario editor: its name and colour, whether a
 * human plays the slot, and the AI's belligerence. Each handler writes straight into the bound
 * ScenarioPlayer, so every edit changes that object directly.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using MiroRix.UI;

public class ScenarioPlayersPanelRowUI : AssetPoolItem {
    public RawImage colourInd;
    public TextMeshProUGUI titleLbl;
    public Toggle isPlayerTgl;
    public GameObject belligerenceGrp;
    public Slider belligerenceSld;

    private ScenarioPlayer scenarioPlayer;

    private bool isDebugOpen = false;

    public void Init(ScenarioPlayer player) {
        scenarioPlayer = player;
        Refresh();
    }

    /// <summary>
    /// The DevTools subscription follows Activate and Deactivate here, not Init as in the in-game
    /// player row.
    /// </summary>
    public override void Activate()
    {
        DevTools.onToggled += DevTools_onToggled;
        base.Activate();
    }

    public override void Deactivate() {
        DevTools.onToggled -= DevTools_onToggled;
        scenarioPlayer = null;
        base.Deactivate();
    }

    private void DevTools_onToggled(bool isOn) {
        Refresh();
    }

    public void Refresh() {
        Color col;
        if (ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.TryGetValue(scenarioPlayer.colourId, out col)) {
            colourInd.color = col;
        }
        titleLbl.text = scenarioPlayer.name;
        isPlayerTgl.isOn = scenarioPlayer.isPlayer;
        belligerenceSld.value = scenarioPlayer.aiConfig.belligerence;
        if (isDebugOpen) {
            RefreshDebug();
        }
    }

    private void Update() {
        if (isDebugOpen) {
            RefreshDebug();
        }
    }

    private void RefreshDebug() {
    }

    /// <summary>
    /// The belligerence controls are shown only for slots that are not marked as player-controlled.
    /// </summary>
    public void ToggleIsPlayer(bool isOn) {
        scenarioPlayer.isPlayer = isOn;
        belligerenceGrp.SetActive(!scenarioPlayer.isPlayer);
    }

    public void OnChangeBelligerence(float val) {
        // The slider gives a float, and Mathf.RoundToInt stores the nearest whole number. For
        // example, 2.6 becomes 3, while 2.5 becomes 2 because halves round to the even number.
        scenarioPlayer.aiConfig.belligerence = Mathf.RoundToInt(val);
    }

    public void ClickStartLocation() {
        // Input is switched into start-position placement first, and the player is then handed to
        // the new state. The cast relies on that switch having made this state current.
        InputManager.instance.SwitchInputMode(InputManager.InputMode.SCENARIO_PLAYER_START_POSITION);
        (InputManager.instance.currentInputState as InputScenarioPlayerStartPositionState).SetPlayer(scenarioPlayer);
    }

    public void ClickRemove() {
        Game.instance.editorCurrentScenarioGame.scenarioData.RemovePlayer(scenarioPlayer);
    }
}
