/*
 * Places a bridge on the ground at its layer height with a yaw from its rotation. A temporary
 * bridge uses tempOccupierData and its override height, a placed one uses occupierData and the
 * layer's low height. UpdateState shows constructionGrp only when the bridge is ACTIVE and hides
 * mainGrp only when it is TEMPORARY.
 */
using System.Collections.Generic;
using UnityEngine;

public class BridgeRender : EntityRender
{
    public GameObject constructionGrp;
    public GameObject mainGrp;

    private List<BridgeSegmentRender> segments = new List<BridgeSegmentRender>( );

    protected Bridge bridge;

    public override void OnCreation( Entity entity )
    {
        base.OnCreation( entity );

        bridge = entity as Bridge;

        // OnCreation picks the temporary or placed positioning once, based on the state at
        // creation.
        if ( bridge.state == Bridge.State.TEMPORARY )
        {
            OnTempPositionUpdated( );
        }
        else
        {
            OnPositionUpdated( );
        }
    }

    public override void Reset( )
    {
        base.Reset( );
    }

    protected override void OnPositionUpdated( )
    {
        GameRender.instance.floorRender.SetGroundLocationDirect( transform, bridge.occupierData.mainBaseLayer, bridge.occupierData.mainBaseLayer.lowHeight );

        transform.rotation = Quaternion.Euler( new Vector3( 0, ( float )bridge.occupierData.rotation.ConvertToDegrees( ), 0 ) );
    }

    protected override void OnTempPositionUpdated( )
    {
        GameRender.instance.floorRender.SetGroundLocationDirect( transform, bridge.tempOccupierData.mainBaseLayer, bridge.tempOccupierData.overrideHeight );

        transform.rotation = Quaternion.Euler( new Vector3( 0, ( float )bridge.tempOccupierData.rotation.ConvertToDegrees( ), 0 ) );
    }

    public void UpdateState( )
    {
        constructionGrp.SetActive( ( bridge.state == Bridge.State.ACTIVE ) );
        mainGrp.SetActive( !( bridge.state == Bridge.State.TEMPORARY ) );
    }
}
