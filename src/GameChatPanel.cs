/*
 * Shows a draggable chat panel that displays either the connected group or the unconnected group,
 * depending on the network manager's connection state, and hides both while minimised. The button
 * listeners are attached in OnEnable and detached in OnDisable, so they exist only while the panel
 * is enabled.
 */
using MiroRix.Network;
using MiroRix.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class GameChatPanel : DraggablePanel {
    public Button minimiseBtn;
    [Header("Unconnected Info")]
    public GameObject unconnectedGrp;
    public Button makeMultiplayerBtn;
    [Header("Connected Info")]
    public GameObject connectedGrp;

    private bool isMinimised;
    private bool isEnabled;

    protected override void Awake() {
        Refresh();
    }

    private void OnEnable() {
        minimiseBtn.onClick.AddListener(ToggleMinimise);
        makeMultiplayerBtn.onClick.AddListener(MakeMultiplayer);
    }
    
    private void OnDisable() {
        minimiseBtn.onClick.RemoveListener(ToggleMinimise);
        makeMultiplayerBtn.onClick.RemoveListener(MakeMultiplayer);
    }

    /// <summary>
    /// Each click flips the minimised flag and then re-reads the connection state through Refresh.
    /// </summary>
    private void ToggleMinimise() {
        isMinimised = !isMinimised;
        Refresh();
    }

    private void MakeMultiplayer() {
    }

    private void Refresh() {
        // Minimising hides both groups; otherwise isEnabled, whether this game is connected to a
        // multiplayer room, picks which one shows.
        isEnabled = GameNetworkManager.instance.IsConnected();
        connectedGrp.SetActive(!isMinimised && isEnabled);
        unconnectedGrp.SetActive(!isMinimised && !isEnabled);
    }
}
