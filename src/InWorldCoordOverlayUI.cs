/*
 * Marks a player-chosen map coord with a coloured label that shows either the coordinate or a
 * digit from 1 to 9. Init stores the entry, then sets the text, colour and position.
 * UpdateDisplayProperties and RefreshPosition are public so callers can run them again when the
 * entry changes. Nothing here moves the label on each update.
 */
using UnityEngine;
using UnityEngine.UI;

public class InWorldCoordOverlayUI : InWorldOverlayUI
{
    private Track track;
    private PlayerFixedOverlayCoordEntry coordEntry;

    public Image backgroundImg;
    public TMPro.TextMeshProUGUI coordLbl;

    public void Init(PlayerFixedOverlayCoordEntry coordEntry)
    {
        this.coordEntry = coordEntry;
        UpdateDisplayProperties();
        RefreshPosition();
    }

    public void UpdateDisplayProperties()
    {

        // A display type not listed here leaves the label's current text unchanged.
        coordLbl.text = coordEntry.displayType switch
        {
            PlayerFixedOverlayCoordEntry.DisplayType.Coord => coordEntry.coord.ToString(),
            PlayerFixedOverlayCoordEntry.DisplayType.Number1 => "1",
            PlayerFixedOverlayCoordEntry.DisplayType.Number2 => "2",
            PlayerFixedOverlayCoordEntry.DisplayType.Number3 => "3",
            PlayerFixedOverlayCoordEntry.DisplayType.Number4 => "4",
            PlayerFixedOverlayCoordEntry.DisplayType.Number5 => "5",
            PlayerFixedOverlayCoordEntry.DisplayType.Number6 => "6",
            PlayerFixedOverlayCoordEntry.DisplayType.Number7 => "7",
            PlayerFixedOverlayCoordEntry.DisplayType.Number8 => "8",
            PlayerFixedOverlayCoordEntry.DisplayType.Number9 => "9",
            _ => coordLbl.text,
        };

        Color32 col = coordEntry.GetColour();
        backgroundImg.color = col;
    }

    public void RefreshPosition()
    {
        FloorTileLayer layer = Game.instance.floorData.GetTopCoreLayer(coordEntry.coord);
        // The label sits on the ground of the coord's top core layer, at that layer's average
        // upper height.
        SetPosition(GameRender.instance.floorRender.GetGroundLocation(layer, layer.avgUpperHeight));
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
        GameUI.instance.RemoveActiveInWorldOverlay(this);
        track = null;
        // The entry reference is dropped, so Init must supply a new one before either refresh
        // method runs again.
        coordEntry = null;
        base.Deactivate();
    }
    #endregion

}
