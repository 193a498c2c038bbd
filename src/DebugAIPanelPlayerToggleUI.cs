/*
 * Player selector toggle for a debug panel, coloured by the player's primary colour; it reports
 * the player's id through onSelect when switched on.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugAIPanelPlayerToggleUI : MonoBehaviour {
    public Toggle mainTgl;
    public Image backgroundImg;
    public Image onImg;
    public TextMeshProUGUI titleLbl;

    byte playerId;

    public event Action<byte> onSelect;

    public void Init(Player player, bool isSelected) {
        playerId = player.gameId;

        Color playerCol;
        if (ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.TryGetValue(player.colourId, out playerCol)) {
            onImg.color = playerCol;
            // The background is the colour scaled to 40%, which also scales its alpha. A colour
            // with no dictionary entry leaves both images unchanged.
            backgroundImg.color = playerCol * 0.4f;
        }
        // Labels count from one, so game id 0 reads "P1".
        titleLbl.text = ReusableData.FormatString("P{0}", playerId + 1);

        // Sets the state without notification, so Init does not trigger ClickToggle.
        mainTgl.SetIsOnWithoutNotify(isSelected);
    }

    public void UnInit() {
        onSelect = null;
    }

    public void ClickToggle(bool isOn) {
        if (!isOn)
            return;
        onSelect?.Invoke(playerId);
    }
}
