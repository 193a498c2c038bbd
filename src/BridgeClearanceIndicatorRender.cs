/*
 * Pooled indicator that only holds an inspector-set default group and error group.
 */
using UnityEngine;

public class BridgeClearanceIndicatorRender : AssetPoolItem
{
    public GameObject defaultGrp = null;
    public GameObject errorGrp = null;
}
