/*
 * Pooled item type with no members or behaviour of its own.
 */
using UnityEngine;

public class TrackUnconnectionMarkerRender : AssetPoolItem
{
}
