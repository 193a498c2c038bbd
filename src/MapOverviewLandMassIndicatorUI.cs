/*
 * A pooled map marker for one land mass; each frame it is pinned to the position of its world
 * coordinate inside the indicator holder.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapOverviewLandMassIndicatorUI : AssetPoolItem {

    public RectTransform mainRect;
    public Image iconImg;
    public Image circleImg;

    private RectTransform holderTfm;
    private FloorIntVector2 coord;

    public void Init(FloorIntVector2 coord, RectTransform holderTfm) {
        this.holderTfm = holderTfm;
        this.coord = coord;
    }

    /// <summary>
    /// GetPosForWorldObj gives a point scaled to the holder, from 0 to 1 on each axis. Outside that
    /// range the marker is hidden but still positioned. For example, (0.25, 0.5) in an 800×600
    /// holder gives insets of 200 from the left and 300 from the bottom.
    /// </summary>
    public void CustomUpdate() {
        var point = CameraManager.instance.GetPosForWorldObj(coord);
        if (point.x < 0 || point.x > 1 || point.y < 0 || point.y > 1) {
            this.gameObject.SetActive(false);
        } else {
            this.gameObject.SetActive(true);
        }
        mainRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, point.x * holderTfm.rect.width, 0f);
        mainRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, point.y * holderTfm.rect.height, 0f);
    }
}
