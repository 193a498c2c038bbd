/*
 * Draws a stack of coloured circles over a tile, one for each distinct kind of reservation the AI
 * holds on it, and sizes a background to fit them. Init fixes the world point on the tile's land
 * layer and calls DrawEntries once. DrawEntries hides every circle, skips repeated entry types
 * using a shared hash set from ReusableData, and hands each new type's colour to DrawCircle.
 * DrawCircle fills the next image in circleImgs. CustomUpdate reapplies the fixed point, and
 * Activate and Deactivate register the overlay with GameUI.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldAICoordReservationOverlayUI : InWorldOverlayUI
{
    private Player player;
    private AI2CoordReservation coordReservation;
    private Vector3 myPos;
    /// <summary>
    /// Number of circles drawn so far in the current DrawEntries pass, which is also the index of
    /// the next image DrawCircle takes from circleImgs.
    /// </summary>
    private int currentCircleCount;

    /// <summary>
    /// DrawCircle indexes this list by currentCircleCount, so it needs one image for each distinct
    /// type that can be drawn; the switch below can draw up to seven.
    /// </summary>
    public List<Image> circleImgs = new List<Image>();

    /// <summary>
    /// Base size and per-circle step that DrawEntries uses to size the background.
    /// </summary>
    private int startRadius = 20;
    private int radiusInc = 10;

    public Image backgroundImg;
    public GameObject roadPathInnerCircleGrp;

    public Color fishingHutCol;
    public Color mountainMineCol;
    public Color sheepFarmCol;
    public Color orchardCol;
    public Color wheatFarmCol;
    public Color cowFarmCol;
    public Color roadPathCol;
    public Color treePlantingCol;

    public void Init(Player player, AI2CoordReservation coordReservation)
    {

        this.player = player;
        this.coordReservation = coordReservation;

        myPos.x = coordReservation.coord.x + 0.5f;
        myPos.z = coordReservation.coord.y + 0.5f;
        // The height is read from the land layer at the reserved coord.
        FloorTileLayer layer = Game.instance.floorData.GetLandLayer(coordReservation.coord);
        myPos.y = FloorRender.GetLayerHeight(myPos, layer);

        DrawEntries();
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
        this.coordReservation = null;
        GameUI.instance.RemoveActiveInWorldOverlay(this);
        base.Deactivate();
    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();
        SetPosition(myPos);
    }
    #endregion

    #region Reservation ==================================
    private void DrawEntries()
    {
        // Every circle is hidden and the count reset, so a redraw starts from an empty stack.
        currentCircleCount = 0;
        foreach (var item in circleImgs)
        {
            item.gameObject.SetActive(false);
        }
        // The inner road-path group shows whenever the road path is not blocked, whatever the
        // number of circles.
        roadPathInnerCircleGrp.SetActive(!coordReservation.isRoadPathBlocked);



        // The set is shared through ReusableData, so it is cleared before use. Add returns false
        // for a type already seen. For example, entries Orchard, Orchard, Cow_Farm draw two
        // circles, orchard first and cow second.
        ReusableData.tempCoordReservationOverlayHash.Clear();

        int numEntries = coordReservation.entries.Count;
        for (int i = 0; i < numEntries; i++)
        {
            var entry = coordReservation.entries[i];

            switch (entry.type)
            {
                case AI2CoordReservationEntry.Type.Fishing_Hut:
                    if (ReusableData.tempCoordReservationOverlayHash.Add(entry.type))
                    {
                        DrawCircle(fishingHutCol);
                    }
                    break;
                case AI2CoordReservationEntry.Type.Mountain_Mine:
                    if (ReusableData.tempCoordReservationOverlayHash.Add(entry.type))
                    {
                        DrawCircle(mountainMineCol);
                    }
                    break;
                case AI2CoordReservationEntry.Type.Tree_Planting:
                    if (ReusableData.tempCoordReservationOverlayHash.Add(entry.type))
                    {
                        DrawCircle(treePlantingCol);
                    }
                    break;
                case AI2CoordReservationEntry.Type.Sheep_Farm:
                    if (ReusableData.tempCoordReservationOverlayHash.Add(entry.type))
                    {
                        DrawCircle(sheepFarmCol);
                    }
                    break;
                case AI2CoordReservationEntry.Type.Orchard:
                    if (ReusableData.tempCoordReservationOverlayHash.Add(entry.type))
                    {
                        DrawCircle(orchardCol);
                    }
                    break;
                case AI2CoordReservationEntry.Type.Wheat_Farm:
                    if (ReusableData.tempCoordReservationOverlayHash.Add(entry.type))
                    {
                        DrawCircle(wheatFarmCol);
                    }
                    break;
                case AI2CoordReservationEntry.Type.Cow_Farm:
                    if (ReusableData.tempCoordReservationOverlayHash.Add(entry.type))
                    {
                        DrawCircle(cowFarmCol);
                    }
                    break;
                // Any other entry type draws no circle.
                default:
                    break;
            }
        }

        // Width and height get the same value. Example: two circles give 20 + 2*10 + 4 = 44, and
        // no circles give 24.
        int radius = startRadius + (currentCircleCount * radiusInc) + 4; // pad it a bit
        backgroundImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, radius);
        backgroundImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, radius);
    }

    private void DrawCircle(Color col)
    {
        int radius = startRadius + (currentCircleCount * radiusInc);
        // Images are taken in list order, so circles appear in the order each type first shows up
        // in the entries.
        var img = circleImgs[currentCircleCount];
        img.gameObject.SetActive(true);
        img.color = col;
        currentCircleCount++;
    }
    #endregion
}
