/*
 * Pooled item type with no members of its own.
 */
using UnityEngine;

public class BridgeSegmentRender : AssetPoolItem
{
}
