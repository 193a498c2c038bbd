/*
 * Shows a number label over one map tile for an AI military expansion target. Init works out a
 * fixed world point on the tile and sets the label's text and font size from the target's
 * weighting. CustomUpdate reapplies that point on each update. Activate and Deactivate add and
 * remove the overlay in GameUI's active in-world overlay list, and a pointer press logs the
 * target.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldAICoordMilitaryExpansionTargetOverlayUI : InWorldOverlayUI, IPointerDownHandler
{
    private Player player;
    private AI2MilitaryExpansionTarget expansionTarget;
    private Vector3 myPos;

    public void Init(Player player, AI2MilitaryExpansionTarget expansionTarget)
    {

        this.player = player;
        this.expansionTarget = expansionTarget;

        // Tile coord x and y map to world x and z, and the 0.5 offset centres the point on the
        // tile; the height comes from the tile's top layer.
        myPos.x = expansionTarget.coord.x + 0.5f;
        myPos.z = expansionTarget.coord.y + 0.5f;
        myPos.y = FloorRender.GetLayerHeight(myPos, Game.instance.floorData.GetTopLayer(expansionTarget.coord));

        mainLbl.text = expansionTarget.weighting.ToString();
        // Example: a weighting of 2500 gives rel 0.5, so the font size lands halfway between min
        // and max. A weighting of 5000 or more caps at maxFontSize, and a negative weighting
        // clamps to minFontSize.
        float rel = Mathf.Clamp01(expansionTarget.weighting / 5000f);
        mainLbl.fontSize = minFontSize + ((maxFontSize - minFontSize) * rel);
    }



    #region Signals ==================================
    #endregion

    #region Loop ==================================

    public override void Activate()
    {
        GameUI.instance.AddActiveInWorldOverlay(this);
        base.Activate();
    }
    public override void Deactivate()
    {
        // Only the references are dropped here; myPos keeps its value until the next Init.
        this.player = null;
        this.expansionTarget = null;
        GameUI.instance.RemoveActiveInWorldOverlay(this);
        base.Deactivate();
    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();
        // myPos does not change after Init, so this reapplies the same world point on each update.
        SetPosition(myPos);
    }
    #endregion


    #region Input ==================================
    public void OnPointerDown(PointerEventData eventData)
    {
        Debug.Log(expansionTarget);
    }
    #endregion

    public float minFontSize;
    public float maxFontSize;
    public Image backgroundImg;
    public TMPro.TextMeshProUGUI mainLbl;
}
