/*
 * Sets one bridge support leg: the base drops to the layer below, and the middle piece stretches
 * to fill the gap. Init can run repeatedly because it starts from the stored original base
 * position.
 */
using System;
using UnityEngine;

[Serializable]
public class BridgeSupportsSupportRender
{
    private const float baseOffsetY = 0.2f;

    public int        id;

    public GameObject legMiddleGrp;
    public GameObject legBaseGrp;

    private Vector3   legBasePose;

    private bool      hasSet;

    public void Init( Bridge bridge, FloorIntVector2 bridgeRotation, BridgeSupport bridgeSupport )
    {
        // The first call records the prefab's base position. Later calls restore it first, so
        // repeated Init calls do not build on each other.
        if ( !hasSet )
        {
            legBasePose = legBaseGrp.transform.localPosition;
            hasSet      = true;
        }
        legBaseGrp.transform.localPosition = legBasePose;

        Vector3 pos = legBaseGrp.transform.localPosition;

        //if support is ona  corner then get the corner height
        float layerHeight;
        float belowLayerHeight;
        
        int cornerIndex = bridgeSupport.cornerIndex;
        // A cornerIndex of -1 means the support is not on a corner. Otherwise the index is
        // advanced by the bridge rotation, and an overrideHeight above 0 replaces the upper corner
        // height.
        if ( cornerIndex > -1 )
        {
            cornerIndex = FloorIntVector2.AdvanceCornerIndex( cornerIndex, bridgeRotation.ToRotationInt( ) );

            layerHeight = bridgeSupport.overrideHeight > 0 ?
                            bridgeSupport.overrideHeight :
                            bridgeSupport.layer.upperHeightData[ cornerIndex ] * FloorTileLayerRender.HEIGHT_SCALE;
            belowLayerHeight = bridgeSupport.belowLayer.upperHeightData[ cornerIndex ] * FloorTileLayerRender.HEIGHT_SCALE;
        }
        else
        {
            // The offset is rotated about the tile centre (0.5, 0.5) and then added to the layer
            // coord to get world x and z.
            FloorVector2 offsetPos = FloorVector2.Rotate( new FloorVector2( bridgeSupport.offsetPos.x - 0.5f, bridgeSupport.offsetPos.y - 0.5f ), bridgeRotation );
            offsetPos.x += 0.5f;
            offsetPos.y += 0.5f;

            Vector3 worldOffsetPos = new Vector3( offsetPos.x + bridgeSupport.layer.coord.x, 0, offsetPos.y + bridgeSupport.layer.coord.y );
            layerHeight      = FloorRender.GetLayerHeight( worldOffsetPos, bridgeSupport.layer );
            belowLayerHeight = FloorRender.GetLayerHeight( worldOffsetPos, bridgeSupport.belowLayer );
        }

        // The drop is below minus upper plus 0.2, capped at -0.65. For example, layer 2 over
        // ground 0 gives -1.8, while layer 0.5 over 0.3 gives 0 and is capped to -0.65.
        float heightDiff = belowLayerHeight - layerHeight + baseOffsetY;
        
        const float clampOffset = -0.65f;

        if ( heightDiff > clampOffset )
        {
            heightDiff = clampOffset;
        }

        pos.y = heightDiff;
        legBaseGrp.transform.localPosition = pos;
        // Y scale is 4 - heightDiff: -1.8 gives 5.8, and the cap gives a minimum of 4.65.
        legMiddleGrp.transform.localScale = new Vector3( 1f, 1f - heightDiff + 3f, 1f );
    }
}
