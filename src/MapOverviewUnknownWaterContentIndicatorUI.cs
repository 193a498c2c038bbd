/*
 * A pooled marker for an unrevealed water spot or group, placed by the water sub-panel. Init
 * stores the tile and the holder, and CustomUpdate keeps the marker over it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapOverviewUnknownWaterContentIndicatorUI : AssetPoolItem
{
    /* NON-SERIALIZABLE */
    private RectTransform holderTfm;
    private FloorIntVector2 coord;

    /* SERIALIZABLE */
    public RectTransform mainRect;

    /* CUSTOM METHODS */
    public void Init(FloorIntVector2 coord, RectTransform holderTfm)
    {
        this.holderTfm = holderTfm;
        this.coord = coord;
    }

    public void CustomUpdate()
    {
        // The position is a fraction of the holder's size. For example, x = 0.5 in a 600-wide
        // holder puts the marker 300 pixels from the left, and any axis beyond 2% outside hides
        // it.
        Vector3 percentPos = CameraManager.instance.GetPosForWorldObj(coord);

        if (percentPos.x < -0.02f || percentPos.x > 1.02f || percentPos.y < -0.02f || percentPos.y > 1.02f)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }

        mainRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, percentPos.x * holderTfm.rect.width, 0f);
        mainRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, percentPos.y * holderTfm.rect.height, 0f);
    }
}
