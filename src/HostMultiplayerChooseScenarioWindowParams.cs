/*
 * Window parameters that carry a MultiplayerGameSettings object to the window being opened.
 */
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


//CHILD////////////////////////////////////////////////////
public class HostMultiplayerChooseScenarioWindowParams : WindowParams {
    public MultiplayerGameSettings multiplayerGameSettings;
}
