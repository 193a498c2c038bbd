/*
 * Pooled one-way signal whose two groups TrackRender switches between awaiting-direction and set.
 */
using UnityEngine;

public class TrackOneWaySignalRender : AssetPoolItem
{
    public GameObject awaitingDirectionGrp;
    public GameObject mainGrp;
}
