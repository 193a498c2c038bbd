/*
 * Carries the multiplayer game settings handed to the uploading window when it opens.
 */
using MiroRix.UI;
using UnityEngine;
using I2.Loc;
using MiroRix.Network;
using TMPro;
using Debug = UnityEngine.Debug;
using Steamworks;

public class HostMultiplayerUploadingWindowParams : WindowParams
{
    public MultiplayerGameSettings multiplayerGameSettings;
}
