/*
 * Shows a label over the tile of an AI potential farm target, listing four process counts. Init
 * places the label on the target's own layer and fills in the text once. CustomUpdate reapplies
 * that point, and Activate and Deactivate add and remove the overlay in GameUI's active list.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldAICoordTargetPotentialFarmLocationOverlayUI : InWorldOverlayUI
{
    private Player player;
    private AI2PotentialFarmTarget potentialFarmTarget;
    private Vector3 myPos;

    public TMPro.TextMeshProUGUI processCountTxt;
    public void Init(Player player, AI2PotentialFarmTarget potentialFarmTarget)
    {

        this.player = player;
        this.potentialFarmTarget = potentialFarmTarget;

        myPos.x = potentialFarmTarget.layer.coord.x + 0.5f;
        myPos.z = potentialFarmTarget.layer.coord.y + 0.5f;
        myPos.y = FloorRender.GetLayerHeight(myPos, potentialFarmTarget.layer);

        // The counts appear in the order sheep, orchard, cow, wheat, for example "3|0|1|2". Each
        // of the four types is looked up directly with no fallback, so the dictionary must hold
        // all four.
        processCountTxt.text = ReusableData.FormatString(
            "{0}|{1}|{2}|{3}",
            potentialFarmTarget.processCountDict[AI2BuildingPlacementSpec.Type.Sheep_Farm].ToString(),
            potentialFarmTarget.processCountDict[AI2BuildingPlacementSpec.Type.Orchard].ToString(),
            potentialFarmTarget.processCountDict[AI2BuildingPlacementSpec.Type.Cow_Farm].ToString(),
            potentialFarmTarget.processCountDict[AI2BuildingPlacementSpec.Type.Wheat_Farm].ToString());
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
        this.player = null;
        this.potentialFarmTarget = null;
        GameUI.instance.RemoveActiveInWorldOverlay(this);
        base.Deactivate();
    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();
        SetPosition(myPos);
    }
    #endregion
}
