/*
 * Iron bridge render that shows supports and shows end joins where the neighbouring tracks are
 * bridges. It applies the plain iron material, or, for a temporary bridge, the valid or invalid
 * preview material. OnCreation sets all three, and the bridge events refresh each of them
 * separately.
 */
using UnityEngine;

public class BridgeIronRender : BridgeRender
{
    public MeshRenderer mainMeshRenderer;

    public GameObject   startJoinGrp;
    public GameObject   endJoinGrp;

    [Header( "Support" )]
    public BridgeSupportsRender supportsRender;

    public override void OnCreation( Entity entity )
    {
        base.OnCreation( entity );

        // Runs after base.OnCreation, which caches bridge.
        UpdateSupports( bridge.isSupported );
        UpdateEnds( );
        UpdateValidity( isTemp: false, isValid: true );
    }

    public override void Reset( )
    {
        // Restores the plain iron material before the base reset, so a reused render does not keep
        // a preview material.
        UpdateValidity( isTemp: false, isValid: true );
        base.Reset( );
    }

    private void UpdateEnds( )
    {
        if ( bridge.state == Bridge.State.ACTIVE )
        {
            // Joins show only for an active bridge on a track. The south neighbour drives
            // startJoinGrp and the north neighbour drives endJoinGrp, each shown only when that
            // neighbour's main layer is BRIDGE.
            if ( bridge.occupierData.mainBaseLayer.HasOccupier( out Track track ) == true )
            {
                Track northTrack = track.GetTrackNeighbourByLocalConnection( FloorIntVector2.NORTH );
                Track southTrack = track.GetTrackNeighbourByLocalConnection( FloorIntVector2.SOUTH );

                startJoinGrp.SetActive( southTrack                          != null && southTrack.occupierData.mainBaseLayer.type == FloorTileLayer.Type.BRIDGE );
                endJoinGrp  .SetActive( northTrack                          != null && northTrack.occupierData.mainBaseLayer.type == FloorTileLayer.Type.BRIDGE );
            }
            else
            {
                startJoinGrp.gameObject.SetActive( false );
                endJoinGrp.gameObject.SetActive( false );
            }
        }
        else
        {
            startJoinGrp.gameObject.SetActive( false );
            endJoinGrp.gameObject.SetActive( false );
        }
    }

    private void UpdateSupports( bool isOn )
    {
        // supportsRender is optional.
        if ( supportsRender == null )
            return;

        supportsRender.gameObject.SetActive( isOn );

        if ( isOn )
        {
            // A temporary bridge takes its rotation from tempOccupierData, and a placed bridge
            // from occupierData.
            if ( bridge.state == Bridge.State.TEMPORARY )
            {
                supportsRender.Init( bridge, bridge.tempOccupierData.rotation );
            }
            else
            {
                supportsRender.Init( bridge, bridge.occupierData.rotation );
            }
        }
    }

    private void UpdateValidity( bool isTemp, bool isValid )
    {
        if ( isTemp == false )
        {
            // Passing true includes inactive children, so hidden supports and joins get the
            // material too.
            MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>( true );
            
            foreach ( MeshRenderer meshRenderer in meshRenderers )
            {
                meshRenderer.material = ResourceSingleton< GlobalAssetManager >.Instance.ironBridgeMat;
            }
        }
        else
        {
            MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>( true );
            
            foreach ( MeshRenderer meshRenderer in meshRenderers )
            {
                meshRenderer.material = isValid
                    ? ResourceSingleton< GlobalAssetManager >.Instance.ironBridgeValidMat
                    : ResourceSingleton< GlobalAssetManager >.Instance.ironBridgeInvalidMat;
            }
        }
    }

    public override bool ProcessEvent( EntityEvent entityEvent )
    {
        if ( !base.ProcessEvent( entityEvent ) )
        {
            switch ( entityEvent.type )
            {
                case EntityEvent.Type.BridgeSupportUpdated:
                {
                    // targetInt 1 turns supports on; any other value turns them off.
                    UpdateSupports( entityEvent.targetInt == 1 );
                    return true;
                }

                case EntityEvent.Type.BridgeNeighbourUpdated:
                {
                    UpdateEnds( );
                    return true;
                }

                case EntityEvent.Type.BridgeValidityUpdated:
                {
                    // Non-temporary bridges ignore isValid and always receive the plain iron
                    // material.
                    UpdateValidity( isTemp: bridge.state == Bridge.State.TEMPORARY, isValid: entityEvent.targetInt == 1 );
                    return true;
                }
            }
        }

        return false;
    }
}
