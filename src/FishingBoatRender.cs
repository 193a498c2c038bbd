/*
 * Shows fish or lobster models for what a fishing boat has caught and for what it is actively
 * processing, and poses its animation by sampling clips. OnCreation sets both visibilities once.
 * The catch and process events refresh them. CustomUpdate samples the unload clip at the boat's
 * unload progress whenever the ANIMATION dirty bit is set. entity must be a FishingBoat.
 */
using System.Collections.Generic;

using UnityEngine;

using I2.Loc;

public class FishingBoatRender : BoatRender
{
    public Animation      anim;
    public AnimationClip  unloadClip;
    public AnimationClip  idleClip;
    protected AnimationState curAnimState;

    public GameObject     fishCatchGrp;
    public GameObject     fishProcessGrp;

    public GameObject     lobsterCatchGrp;
    public GameObject     lobsterProcessGrp;
    
    public override void OnCreation( Entity entity )
    {
        base.OnCreation( entity );
        
        ToggleCatchVisibility();
        ToggleProcessVisibility();
    }

    private void ToggleCatchVisibility()
    {
	    List< ItemStack > stacks = ( entity as FishingBoat ).GetCatchResourceStacks();

	    // Each group shows if any stack holds that type, so both can show at once.
	    bool isFish = stacks.Find( _obj => _obj.itemTypeId == ItemID.FISH ) != null;
	    bool isLobster = stacks.Find( _obj => _obj.itemTypeId == ItemID.LOBSTER ) != null;
	    
	    fishCatchGrp.SetActive( isFish );
	    lobsterCatchGrp.SetActive( isLobster );
    }

    private void ToggleProcessVisibility()
    {
        ItemID processingType = ( entity as FishingBoat ).GetTargetCatchItemTypeId();
        bool isFishing = ( entity as FishingBoat ).IsFishing();
        
        // A process group shows only while the boat is fishing for that type; when it is not
        // fishing, the boat is posed idle.
        fishProcessGrp.SetActive( isFishing && processingType == ItemID.FISH );
        lobsterProcessGrp.SetActive( isFishing && processingType == ItemID.LOBSTER );
        
        if ( !isFishing )
        {
            SetToIdle();
        }
    }


    private void SetToIdle()
    {
        // The idle clip is sampled at time 0 and its state is then disabled, so the pose holds
        // without the clip playing. A missing state leaves the pose unchanged.
        curAnimState = anim[idleClip.name];

        if ( curAnimState != null )
        {
            curAnimState.enabled = true;
            curAnimState.weight = 1f;
            curAnimState.normalizedTime = 0;
            anim.Sample();
            curAnimState.enabled = false;
        }
    }

    public override bool ProcessEvent( EntityEvent entityEvent )
    {
        if ( !base.ProcessEvent( entityEvent ) )
        {
            switch ( entityEvent.type )
            {
                case EntityEvent.Type.FishingBoatToggleCatch:
                    {
                        ToggleCatchVisibility();
                        return true;
                    }
                
                case EntityEvent.Type.FishingBoatProcessChange:
                    {
                        ToggleProcessVisibility();
                        return true;
                    }
            }
        }

        return false;
    }

    public override bool CustomUpdate( )
    {
        if ( base.CustomUpdate( ) )
        {
            if ( ( entity.dirtyTypes & EntityDirtyType.ANIMATION ) == EntityDirtyType.ANIMATION )
            {
                // The pose follows simulation progress rather than playing in real time; a
                // progress of 0.5 gives the mid-clip pose.
                float normalisedTime = ( entity as FishingBoat ).GetUnloadProgress( );
                
                curAnimState = anim[ unloadClip.name ];
				
                if ( curAnimState != null )
                {
                    curAnimState.enabled = true;
                    curAnimState.weight = 1f;
                    curAnimState.normalizedTime = normalisedTime;
                    anim.Sample( );
                    curAnimState.enabled = false;
                }
            }

            return true;
        }

        return false;
    }
}
