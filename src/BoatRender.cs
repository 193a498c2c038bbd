/*
 * Places a boat from its locomotor data and shows either its construction or its main group. It
 * also parents stored item renders onto itemHolder and manages a pooled in-world overlay.
 * ProcessChildren binds the child groups by name prefix. OnCreation caches the Boat, lays out
 * stored items, fills default sounds and snaps the transform through InstantRefresh. After that,
 * ProcessEvent reacts to boat events and CustomUpdate moves the boat whenever the POSITION dirty
 * flag is set.
 */
using DarkTonic.MasterAudio;

using UnityEngine;
using System.Collections.Generic;

public class BoatRender : EntityRender
{
    public GameObject    constructionGrp;
    public GameObject    mainGrp;
    public Transform     unitTransformHolder;
    public Transform     itemHolder;
    [Header( "audio" )]
    [SoundGroupAttribute]
    public string boatArrivalBellSFX;
    [SoundGroupAttribute]
    public string boatConstructionCompleteSFX;

    public Transform firstPersonCamTfm;

    private Boat boat;

    /// <summary>
    /// Set by the height updates and used only to build the pitch and roll in InstantRefresh.
    /// </summary>
    private Vector3 targetUp;
    private Vector3 currentPos;
    private Vector3 lastPos;

    /// <summary>
    /// Kept between frames: CustomUpdate overwrites only y, so pitch and roll stay as
    /// InstantRefresh last set them.
    /// </summary>
    private Vector3 eulerRotation;
    
    /// <summary>
    /// Pooled overlay UI; null whenever no overlay is shown.
    /// </summary>
    private InWorldBoatOverlayHolderUI overlayHolder;
    
    public override void ProcessChildren( )
    {
        foreach ( Transform child in transform )
        {
            // Only the text before the first underscore is compared, so "Main" and "Main_Hull"
            // both bind mainGrp. If several children match, the last one wins, and other prefixes
            // are ignored.
            string[] bits = child.name.Split( '_' );

            if ( bits[ 0 ] == "Main" )
                mainGrp = child.gameObject;
            else if ( bits[ 0 ] == "Construction" )
                constructionGrp = child.gameObject;
            else if ( bits[ 0 ] == "UnitHolder" )
                unitTransformHolder = child.transform;
            else if ( bits[ 0 ] == "ResourceHolder" )
                itemHolder = child.transform;
        }
    }

    public override void OnCreation( Entity entity )
    {
        base.OnCreation(entity);

        // entity must be a Boat; every later method reads boat without a null check.
        boat = entity as Boat;
        
        if ( boat.storageData != null )
        {
            // tempItems is a shared list, so it is cleared before filling to drop entries left by
            // earlier users.
            ReusableData.tempItems.Clear( );
            boat.storageData.GetAllStoredItems( ReusableData.tempItems );
            UpdateItems( ReusableData.tempItems );
        }

        if (
            string.IsNullOrEmpty( boatArrivalBellSFX )
            )
        {
            // Blank sound names fall back to AudioManager's defaults, so a prefab may leave them
            // empty.
            boatArrivalBellSFX = AudioManager.instance.boatArrivalBellSFX;
        }
            
        if (
            string.IsNullOrEmpty( boatConstructionCompleteSFX )
            )
        {
            boatConstructionCompleteSFX = AudioManager.instance.boatConstructionCompleteSFX;
        }
        
        // Runs last, so the cached boat and the resolved sounds are in place; isOnCreate also
        // parents the worker unit.
        InstantRefresh( true );
    }

    public override void Reset( )
    {
        if ( overlayHolder != null )
        {
            // The overlay goes back to the pool before the base reset, so a reused render starts
            // without one.
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem( overlayHolder );
        }
        
        overlayHolder = null;

        base.Reset( );
    }

    private void CreateInWorldOverlayUI( )
    {
        overlayHolder = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldBoatOverlayHolderUI>( );

        overlayHolder.Init( boat, this );
        overlayHolder.Activate( GameUI.instance.inWorldOverlayHolder, true );
        
        overlayHolder.Redraw( InWorldBoatOverlayHolderUI.RefreshTypes._ALL );
    }
    
    public void ExpandOverlayHolder( )
    {
        if ( overlayHolder == null )
        {
            CreateInWorldOverlayUI( );
        }

        if ( overlayHolder == null )
        {
            return;
        }

        overlayHolder.Expand( );
    }

    public void ContractOverlayHolder( )
    {
        if ( overlayHolder == null )
            return;

        // A force-expanded overlay stays until ToggleForceExpandOverlayHolder(false) releases it.
        if ( overlayHolder.isForceExpand )
            return;

        ResourceSingleton<AssetPoolManager>.Instance.ResetItem( overlayHolder );
        
        overlayHolder = null;
    }

    public void ToggleForceExpandOverlayHolder(
        bool isForceOn
        )
    {
        if ( overlayHolder == null )
        {
            CreateInWorldOverlayUI( );
        }
        
        // The flag is changed before ContractOverlayHolder runs, because that method returns the
        // overlay to the pool only when isForceExpand is false.
        overlayHolder.ToggleForceExpand( isForceOn );

        if ( isForceOn == false )
        {
            ContractOverlayHolder( );
        }
    }

    private void UpdateConstructionHeight( )
    {
        // While under construction, the boat is kept level and its height comes from the yard's
        // average upper layer height.
        currentPos.y = NumberExtensions.ToWorldHeight( boat.constructionBoatYard.occupierData.mainBaseLayer.avgUpperHeight - 1 /*to distribute a bit int the yardr*/);
        targetUp = Vector3.up;
    }

    private void UpdateHeight( )
    {
        // Afloat, both height and up vector are sampled from the boat's current floor layer, so it
        // tilts with that surface.
        currentPos.y = FloorRender.GetLayerHeight( currentPos, boat.boatLocomotorData.currentLayer );
        targetUp = FloorRender.GetLayerNormal( currentPos, boat.boatLocomotorData.currentLayer );
    }

    private void InstantRefresh( bool isOnCreate = false )
    {
        UpdateConstruction( boat.state == Boat.State.UNDER_CONSTRUCTION );
        
                // pos2 holds fixed-point coordinates at 10000 per world unit, with pos2.y mapping
                // to world z; for example, pos2.x = 25000 gives x = 2.5.
                currentPos.x = boat.boatLocomotorData.pos2.x * 0.0001f;
        currentPos.z = boat.boatLocomotorData.pos2.y * 0.0001f;
        
        if ( boat.state == Boat.State.UNDER_CONSTRUCTION )
        {
            UpdateConstructionHeight( );
        }
        else
        {
            UpdateHeight( );
        }

        // LookRotation supplies pitch and roll from the travel direction and surface normal. The
        // yaw is then replaced by the locomotor's rotation, which Quaternion.Euler reads as
        // degrees.
        eulerRotation = Quaternion.LookRotation( boat.boatLocomotorData.direction.ToNormalisedDirection( ), targetUp ).eulerAngles;
        eulerRotation.y = boat.boatLocomotorData.rotation;
        transform.rotation = Quaternion.Euler( eulerRotation );

        // Setting both to the same point means a snap leaves no movement delta behind.
        lastPos = transform.position = currentPos;

        if ( isOnCreate == true )
        {
            // Only on creation is the first worker unit's render parented to unitTransformHolder
            // with zero local offset and rotation. A null unit or a unit with no render is
            // skipped.
            if ( boat.workerUnits.Count > 0 )
            {
                EntityRender unitRender = boat.workerUnits[ 0 ]?.GetRender( );

                if ( unitRender != null )
                {
                    unitRender.transform.SetParent( unitTransformHolder );
                    unitRender.transform.localPosition = Vector3.zero;
                    unitRender.transform.localRotation = Quaternion.identity;
                }
            }
        }
    }

    private void UpdateConstruction( bool isUnderConstruction )
    {
        if ( constructionGrp != null )
        {
            constructionGrp.SetActive( isUnderConstruction );
        }

        // mainGrp must be assigned, while constructionGrp may be absent.
        mainGrp.SetActive( isUnderConstruction == false );
    }

    public override bool ProcessEvent( EntityEvent entityEvent )
    {
        // The base class gets each event first. The boat cases run only for events it did not
        // handle, and return true when they consume one.
        if ( !base.ProcessEvent( entityEvent ) )
        {
            switch ( entityEvent.type )
            {
                case EntityEvent.Type.BoatConstructionStarted:
                {
                    UpdateConstruction( isUnderConstruction: true );
                    return true;
                }

                case EntityEvent.Type.BoatConstructionCompleted:
                {
                    // Plays at volume 1 and passes CoreManager's audio game speed as the last
                    // argument.
                    MasterAudio.PlaySound3DAtTransformAndForget( boatConstructionCompleteSFX, transform, 1f, CoreManager.instance.GetAudioGameSpeed( ) );
                    UpdateConstruction( isUnderConstruction: false );
                    return true;
                }

                case EntityEvent.Type.BoatDockAtPort:
                {
                    MasterAudio.PlaySound3DAtTransformAndForget( boatArrivalBellSFX, transform, 1f, CoreManager.instance.GetAudioGameSpeed( ) );
                    // Docking snaps the transform to the locomotor state. It does not reparent the
                    // unit, because isOnCreate is false.
                    InstantRefresh( );
                    return true;
                }
                
                case EntityEvent.Type.BoatAddUnit:
                    {
                        // Consumed with no visual change.
                        return true;
                    }
                
                case EntityEvent.Type.BoatItemAddedToStorage:
                    {
                        // A live add keeps the item's current rotation.
                        UpdateItem( ( entityEvent as BoatItemAddedToStorageEvent ).item, ( entityEvent as BoatItemAddedToStorageEvent ).itemStorageLocation, true );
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
            // Position, height and yaw refresh only when the POSITION dirty bit is set.
            if ( ( entity.dirtyTypes & EntityDirtyType.POSITION ) == EntityDirtyType.POSITION )
            {
                currentPos.x = boat.boatLocomotorData.pos2.x * 0.0001f;
                currentPos.z = boat.boatLocomotorData.pos2.y * 0.0001f;
                UpdateHeight( );

                eulerRotation.y = boat.boatLocomotorData.rotation;
                transform.rotation = Quaternion.Euler( eulerRotation );

                // lastPos takes the old position just before the new one is applied.
                lastPos = transform.position;
                transform.position = currentPos;
            }

            return true;
        }

        return false;
    }

    public static void ResolveItem( BoatRender boatRender, EntityRender itemRender, ItemStorageLocation itemStorageLocation, bool isLiveAdd )
    {
        // Parents the item under itemHolder and places it at the local position that
        // GetStoragePosition gives for its storage location.
        itemRender.transform.SetParent( boatRender.itemHolder );
        
        itemRender.transform.localPosition = ItemRender.GetStoragePosition( itemStorageLocation, false, Space.Self, itemRender.entity as Item );

        //remove rotation so they are all nicely displayed
        if ( !isLiveAdd )
        {
            // Zeroes pitch and roll and snaps yaw to the nearest multiple of 90. For example, 130
            // has remainder 40 and becomes 90, 140 has remainder 50 and becomes 180, and 315 has
            // remainder 45 and becomes 360.
            Vector3 euler = itemRender.transform.localRotation.eulerAngles;

            euler.x = 0f;
            var remainder = euler.y % 90f;
            if ( remainder < 45f )
            {
                euler.y -= remainder;
            }
            else
            {
                euler.y += 90f - remainder;
            }
            euler.z = 0f;
            
            itemRender.transform.localRotation = Quaternion.Euler( euler );
        }
    }
    
    public override Vector3 GetTransformPoint( Vector3 pos )
    {
        // Points are resolved relative to itemHolder, not the boat root.
        return itemHolder.TransformPoint( pos );
    }

    private void UpdateItems( List<Item> dirtyItems )
    {
	    for ( int i = 0, iMax = dirtyItems.Count; i < iMax; ++i )
	    {
            // On load, each item uses its own currentStorageLocation and is laid out as a non-live
            // add.
            UpdateItem( dirtyItems[ i ], dirtyItems[ i ].currentStorageLocation, false );
	    }
    }

    private void UpdateItem( Item item, ItemStorageLocation storageLocation, bool isLiveAdd )
    {
        // A null item, or an item without a render, is skipped.
        EntityRender itemRender = item?.GetRender( );

        if ( itemRender == null )
        {
            return;
        }

        ResolveItem( this, itemRender, storageLocation, isLiveAdd );
    }
}
