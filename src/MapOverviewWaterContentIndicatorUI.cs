/*
 * A pooled map marker for known water content, built either for a whole group (at its centre) or
 * for a single spot. Init stores the data and sets the icon, CustomUpdate keeps the marker over
 * the map each frame, and Refresh sets the label visibility.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapOverviewWaterContentIndicatorUI : AssetPoolItem
{
    /* NON-SERIALIZABLE */
    private RectTransform holderTfm;
    private WaterContent waterContent;
    private WaterContentGroup waterContentGroup;
    private WaterContentID waterContentTypeId;
    private FloorIntVector2 coord;

    /* SERIALIZABLE */
    public RectTransform mainRect;
    public Image iconImg;
    public Image circleImg;
    public TextMeshProUGUI amountLbl;
    public Image infinityImg;

    /* CUSTOM METHODS */
    public void Init(WaterContentID waterContentTypeId, WaterContentGroup waterContentGroup, WaterContent waterContent, FloorIntVector2 coord, RectTransform holderTfm)
    {
        this.waterContentTypeId = waterContentTypeId;
        this.waterContentGroup = waterContentGroup;
        this.waterContent = waterContent;
        this.holderTfm = holderTfm;
        this.coord = coord;


        // The icon comes from the type alone, and both images are reset to white on every Init.
        iconImg.sprite = IconManager.instance.GetSpriteIcon(waterContentTypeId);
        infinityImg.color = circleImg.color = Color.white;
        Refresh();
    }

    public override void Activate()
    {
        base.Activate();
    }

    public override void Deactivate()
    {
        // Only the spot reference is dropped when the marker returns to the pool.
        waterContent = null;
        base.Deactivate();
    }

    public void CustomUpdate()
    {
        // The position is used as a fraction of the holder's size, with a 2% margin before the
        // marker hides. For example, y = 0.5 in a 400-high holder gives a 200-pixel bottom inset.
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

    public void Refresh()
    {
        // _HIDDEN shows "?" and stops. A group or a spot hides both the label and the infinity
        // image. With neither set, they keep their previous state.
        if (waterContentTypeId == WaterContentID._HIDDEN)
        {
            infinityImg.gameObject.SetActive(false);
            amountLbl.gameObject.SetActive(true);
            amountLbl.text = "?";

            return;
        }

        if (waterContentGroup != null)
        {
            amountLbl.gameObject.SetActive(false);
            infinityImg.gameObject.SetActive(false);
        }

        if (waterContent != null)
        {
            amountLbl.gameObject.SetActive(false);
            infinityImg.gameObject.SetActive(false);
        }
    }
}
