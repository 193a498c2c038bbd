/*
 * Draws one pooled row per player with a colour swatch, a name, diplomacy controls for other
 * players and debug controls that show while DevTools is on. Init binds the player and subscribes
 * to DevTools toggles, and Deactivate unsubscribes and drops the player before the row returns to
 * the pool. Because of this, Init must run before Refresh or any click handler. Diplomacy clicks
 * never change the relationship directly; they record a relationship-change command on behalf of
 * the local player.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MiroRix.UI;

public class PlayersPanelRowUI : AssetPoolItem {
    public RawImage colourInd;
    public Button switchToBtn;
    public TextMeshProUGUI titleLbl;
    [Header("Diplomacy")]
    public GameObject diplomacyPnl;
    public RawImage peaceBackgroundImg;
    public RawImage warBackgroundImg;
    public TextMeshProUGUI diplomacyLbl;
    public Button makePeaceBtn;
    public Button declareWarBtn;
    [Header("Debug")]
    public Button debugBtn;
    public GameObject debugPnl;
    public TextMeshProUGUI debugLbl;

    private Player player;

    private bool isDebugOpen = false;

    /// <summary>
    /// The subscription is added on every Init, so each Init needs a matching Deactivate; otherwise
    /// the handler is registered twice and Refresh runs twice per toggle.
    /// </summary>
    public void Init(Player player) {
        this.player = player;
        Refresh();
        DevTools.onToggled += DevTools_onToggled;
    }

    public override void Deactivate()
    {
        DevTools.onToggled -= DevTools_onToggled;
        player = null;
        base.Deactivate();
    }

    private void DevTools_onToggled(bool isOn) {
        Refresh();
    }

    public void Refresh() {
        Color col;
        // A colour id that is missing from the dictionary leaves the swatch's previous colour,
        // which on a reused row may belong to another player.
        if (ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.TryGetValue(player.colourId, out col)) {
            colourInd.color = col;
        }
        titleLbl.text = player.IsMe() ? "You" : player.name;
        if (player.IsMe()) {
            diplomacyPnl.SetActive(false);
        } else {
            diplomacyPnl.SetActive(true);
            // The status is read from the local player's side. Any status other than WAR is
            // treated as peace, which shows the declare-war button and the peace background.
            PlayerRelationship.Status currentRelStatus = Player.me.GetRelationship(player).status;
            diplomacyLbl.text = currentRelStatus.ToString();
            makePeaceBtn.gameObject.SetActive(currentRelStatus == PlayerRelationship.Status.WAR);
            declareWarBtn.gameObject.SetActive(currentRelStatus != PlayerRelationship.Status.WAR);
            peaceBackgroundImg.gameObject.SetActive(currentRelStatus != PlayerRelationship.Status.WAR);
            warBackgroundImg.gameObject.SetActive(currentRelStatus == PlayerRelationship.Status.WAR);
        }
        switchToBtn.gameObject.SetActive(!player.IsMe());
        // Both the debug button and the debug panel follow the DevTools switch, so this overrides
        // the panel state set by ClickDebug until the next click.
        debugBtn.gameObject.SetActive(ResourceSingleton<DevTools>.Instance.isOn);
        debugPnl.gameObject.SetActive(ResourceSingleton<DevTools>.Instance.isOn);
        if (isDebugOpen) {
            RefreshDebug();
        }
    }

    /// <summary>
    /// While the debug view is open, it is refreshed every frame.
    /// </summary>
    private void Update() {
        if (isDebugOpen) {
            RefreshDebug();
        }
    }

    private void RefreshDebug() {
        var aiScript = player.ai;
    }

    public void ClickSwitchTo() {
        Game.instance.playerManager.ChangeActivePlayer(player);
    }

    public void ClickDebug() {
        isDebugOpen = !isDebugOpen;
        debugPnl.gameObject.SetActive(isDebugOpen);
    }

    public void ClickDeclareWar() {
        // The tutorial lock is checked only when a tutorial manager exists. When the lock is set,
        // an alert opens and no command is recorded.
        if(Game.instance.tutorialManager2 != null && Game.instance.tutorialManager2.isDeclareWarLocked) {
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams { message = "You can't declare war in this scenario." });
            return;
        }
        Game.instance.RecordUserCommand(new ChangePlayerRelationshipUserCommand(Player.me, player, PlayerRelationship.Status.WAR), Player.me);
    }

    public void ClickMakePeace() {
        if(Game.instance.tutorialManager2 != null && Game.instance.tutorialManager2.isMakePeaceLocked) {
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams { message = "You can't make peace in this scenario." });
            return;
        }
        Game.instance.RecordUserCommand(new ChangePlayerRelationshipUserCommand(Player.me, player, PlayerRelationship.Status.PEACE), Player.me);
    }
}
