/*
 * A pooled UI item that exposes an icon image and a title label for a building.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildingIconUI : AssetPoolItem {
    public Image iconImg;
    public TextMeshProUGUI titleLbl;

    public void Init(BuildingID buildingId) {

    }
}
