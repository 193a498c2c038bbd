/*
 * Declares a BuildingInfo subclass whose load-time hook has an empty body.
 */
using UnityEngine;

public class LargeTrainStationInfo : BuildingInfo
{
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
    }
}
