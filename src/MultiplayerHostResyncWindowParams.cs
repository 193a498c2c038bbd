/*
 * Parameters for opening the host resync window: its mode, whether the game is live, and the
 * multiplayer settings.
 */
using MiroRix.Network;
using MiroRix.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MultiplayerHostResyncWindowParams : WindowParams
{
    public MultiplayerHostResyncWindow.Mode mode;
    public bool isLiveGame;

    public MultiplayerGameSettings multiplayerGameSettings;
}
