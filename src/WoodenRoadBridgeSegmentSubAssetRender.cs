/*
 * Wooden bridge deck that adds nothing to the inherited sub-asset behaviour.
 */
using UnityEngine;

public class WoodenRoadBridgeSegmentSubAssetRender : RoadBridgeSegmentSubAssetRender
{
}
