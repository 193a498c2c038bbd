/*
 * A pooled map marker for one natural resource site, either a surface resource group or a mountain
 * mine. Each frame it is positioned from its world coordinate, and it is labelled with the amount
 * the site holds. Init sets the icon and draws the first label. Refresh picks the label based on
 * which source was given, and Deactivate drops both references when the item goes back to the
 * pool.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapOverviewNaturalResourceIndicatorUI : AssetPoolItem {

    public RectTransform mainRect;
    public Image iconImg;
    public Image circleImg;
    public TextMeshProUGUI amountLbl;
    public Image infinityImg;

    private RectTransform holderTfm;
    private MountainNaturalResourceMine mountainNaturalResourceMine;
    private NaturalResourceGroup naturalResourceGroup;

    private NaturalResourceID naturalResourceTypeId;
    private FloorIntVector2 coord;

    /// <summary>
    /// Refresh chooses what to display based on whether naturalResourceGroup or
    /// mountainNaturalResourceMine is non-null.
    /// </summary>
    public void Init(NaturalResourceID naturalResourceTypeId, NaturalResourceGroup naturalResourceGroup, MountainNaturalResourceMine mountainNaturalResourceMine, FloorIntVector2 coord, RectTransform holderTfm) {
        this.naturalResourceTypeId = naturalResourceTypeId;
        this.naturalResourceGroup = naturalResourceGroup;
        this.mountainNaturalResourceMine = mountainNaturalResourceMine;
        
        this.holderTfm = holderTfm;
        this.coord = coord;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(naturalResourceTypeId);

        infinityImg.color = circleImg.color = Color.white;

        Refresh();
    }

    public override void Activate() {
        base.Activate();
    }

    public override void Deactivate() {
        this.naturalResourceGroup = null;
        this.mountainNaturalResourceMine = null;
        
        base.Deactivate();
    }

    public void CustomUpdate() {
        var point = CameraManager.instance.GetPosForWorldObj(coord);
        // A margin of 0.02 keeps markers visible just past the holder's edge: a point at x = 1.01
        // still shows, while one at 1.05 is hidden.
        if (point.x < -0.02f || point.x > 1.02f || point.y < -0.02f || point.y > 1.02f) {
            this.gameObject.SetActive(false);
        } else {
            this.gameObject.SetActive(true);
        }
        mainRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, point.x * holderTfm.rect.width, 0f);
        mainRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, point.y * holderTfm.rect.height, 0f);
    }

    public void Refresh() {
        // A hidden resource shows a question mark whatever its source.
        if (this.naturalResourceTypeId == NaturalResourceID._HIDDEN) {
            this.infinityImg.gameObject.SetActive(false);
            this.amountLbl.gameObject.SetActive(true);
            this.amountLbl.text = "?";
        } else if (this.naturalResourceGroup != null) {
            this.amountLbl.gameObject.SetActive(true);
            this.infinityImg.gameObject.SetActive(false);
            // In game mode the label shows only what the local player can see; in the map editor
            // it shows the full amount. In any other mode the label keeps its previous text.
            if (Game.instance.mode == Game.Mode.GAME) {
                this.amountLbl.text = this.naturalResourceGroup.GetVisibleAmount(Player.me).ToString();
            } else if (Game.instance.mode == Game.Mode.MAP_EDITOR) {
                this.amountLbl.text = this.naturalResourceGroup.GetTotalAmount().ToString();
            }
        } else if (this.mountainNaturalResourceMine != null) {
            this.amountLbl.gameObject.SetActive(false);
            this.infinityImg.gameObject.SetActive(true);
        }
    }
}
