/*
 * Shows the player's used and total storage as labels plus a bar whose height grows with the used
 * share.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GlobalStorageBarUI : BaseMonoBehaviour {
    public TextMeshProUGUI totalLbl;
    public TextMeshProUGUI amountLbl;
    public RawImage barImg;

    private float maxHeight = 120f;

    public void Refresh() {
        float fillPercentage = Player.me.usedStorage / (float)Player.me.totalStorage;

        totalLbl.text = Player.me.totalStorage.ToString();
        amountLbl.text = Player.me.usedStorage.ToString();

        Vector2 size = barImg.rectTransform.sizeDelta;
        // Only the height changes: 30 of 120 used gives 0.25, so the bar is 30 high.
        size.y = maxHeight * fillPercentage;
        barImg.rectTransform.sizeDelta = size;
    }
}
