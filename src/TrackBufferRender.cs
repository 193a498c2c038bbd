/*
 * Pooled item that TrackRender places at each track end lacking a neighbour.
 */
using UnityEngine;

public class TrackBufferRender : AssetPoolItem
{
}
