/*
 * Passes each support render the bridge's support data with the matching id. Supports with no
 * entry are left as they are.
 */
using System.Collections.Generic;
using UnityEngine;

public class BridgeSupportsRender : MonoBehaviour
{
    private float baseOffsetY = 0.2f;

    public List< BridgeSupportsSupportRender > supports;

    public void Init( Bridge bridge, FloorIntVector2 rotation )
    {
        foreach ( BridgeSupportsSupportRender support in supports )
        {
            BridgeSupport bridgeSupport;
            if ( bridge.bridgeSupportDict.TryGetValue( support.id, out bridgeSupport ) )
            {
                support.Init( bridge, rotation, bridgeSupport );
            }
        }
    }
}
