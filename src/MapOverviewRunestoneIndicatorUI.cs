/*
 * A pooled map marker for a runestone flora type that follows the camera. Init stores the type,
 * the runestone and the tile, and sets the icon. CustomUpdate repositions the marker each frame,
 * and Refresh sets its label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapOverviewRunestoneIndicatorUI : AssetPoolItem
{
    /* NON-SERIALIZABLE */
    private RectTransform holderTfm;
    private Runestone runestone;
    private FloraID floraTypeId;
    private FloorIntVector2 coord;

    /* SERIALIZABLE */
    public RectTransform mainRect;
    public Image iconImg;
    public Image circleImg;
    public TextMeshProUGUI amountLbl;
    public Image infinityImg;

    /* CUSTOM METHODS */
    public void Init(FloraID floraTypeId, Runestone runestone, FloorIntVector2 coord, RectTransform holderTfm)
    {
        this.floraTypeId = floraTypeId;
        this.runestone = runestone;
        this.holderTfm = holderTfm;
        this.coord = coord;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(floraTypeId);
        infinityImg.color = circleImg.color = Color.white;
        Refresh();
    }

    public override void Activate()
    {
        base.Activate();
    }

    public override void Deactivate()
    {
        // The reference is dropped so the pooled item no longer holds the runestone after it is
        // returned.
        runestone = null;
        base.Deactivate();
    }

    public void CustomUpdate()
    {
        // The result is used as a fraction of the holder's size. The marker hides when more than
        // 2% outside any edge, but it is still placed while hidden.
        Vector3 percentPos = CameraManager.instance.GetPosForWorldObj(coord);

        if (percentPos.x < -0.02f || percentPos.x > 1.02f || percentPos.y < -0.02f || percentPos.y > 1.02f)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }

        // The marker is pinned as a zero-size rect at left and bottom insets. For example, x =
        // 0.25 in an 800-wide holder sets a 200-pixel left inset.
        mainRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, percentPos.x * holderTfm.rect.width, 0f);
        mainRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, percentPos.y * holderTfm.rect.height, 0f);
    }

    public void Refresh()
    {
        // _HIDDEN shows "?" and stops. With a runestone set, the label and the infinity image are
        // hidden. Otherwise they keep whatever state they had.
        if (floraTypeId == FloraID._HIDDEN)
        {
            infinityImg.gameObject.SetActive(false);
            amountLbl.gameObject.SetActive(true);
            amountLbl.text = "?";

            return;
        }

        if (runestone != null)
        {
            amountLbl.gameObject.SetActive(false);
            infinityImg.gameObject.SetActive(false);
        }
    }
}
