/*
 * Shows the ship of a trade terminal or allied trade terminal: where it sits on the building, its
 * landing and departure animation, particle effects, owner colour and in-world trade overlays.
 * ProcessChildren finds the child transforms, animation and effects by naming convention. One of
 * the two Init overloads then places the ship and binds one data object. InstantRefresh sets a
 * fixed pose for the waiting or landed states, CustomUpdate scrubs the landing clip during landing
 * and departure, and ProcessEvent toggles the ship and effects on sub-action events. Reset stops
 * the effects and clears the bindings so Init can bind again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class TradeTerminalShipRender : BaseMonoBehaviour
{
    //Children
    public Transform actionNotificationTfm;
    public Animation shipAnim;
    public ParticleSystem[] landingParticleEffects;
    public ParticleSystem[] departureParticleEffects;
    /// <summary>
    /// Each entry pairs a mesh renderer with a material index, which UpdateColour tints with the
    /// owner's colour.
    /// </summary>
    public List<UnitMeshRendererMaterialRef> colouredMeshRendererRefs;

    //State
    Building building;
    BuildingTradeTerminalData tradeTerminalData;
    BuildingAlliedTradeTerminalData alliedTradeTerminalData;
    
    //anim
    const string ANIM_SHIP_IDLE = "TradeTerminal_Idle";
    const string ANIM_SHIP_LANDING = "TradeTerminal_Landing";
    const string ANIM_ALLIED_SHIP_LANDING = "AlliedTradeTerminal_Landing";
    protected AnimationState curAnimState;
    /// <summary>
    /// Init sets this to the regular or allied landing clip, and departure reuses the same clip
    /// played backwards.
    /// </summary>
    string landingAnim;
    
    
    #region SUPPORT

    public void ProcessChildren()
    {
        var effectsLanding = new List<ParticleSystem>();
        var effectsDeparture = new List<ParticleSystem>();
        
        // Only direct children are scanned. action_tfm is matched ignoring case, but main_anm must
        // match exactly and carry an Animation. If several children match, the last one wins.
        foreach (Transform child in transform)
        {
            var childNameSplit = child.name.Split('_');

            //action tfms
            if (string.Equals(child.name, "action_tfm", StringComparison.OrdinalIgnoreCase))
            {
                actionNotificationTfm = child;
            }
            
            if (string.Equals(child.name, "main_anm") 
                && child.TryGetComponent(out Animation childShipAnim) 
                && childShipAnim != null)
            {
                shipAnim = childShipAnim;
            }

            // Every ParticleSystem on a child whose name ends in _landing_pfx or _departure_pfx is
            // gathered into that group, ignoring case.
            if (child.name.EndsWith("_landing_pfx", StringComparison.OrdinalIgnoreCase))
            {
                var effects = child.GetComponents<ParticleSystem>();
                if (effects != null)
                {
                    foreach (var effect in effects)
                    {
                        effectsLanding.Add(effect);
                    }
                }
            }
            
            if (child.name.EndsWith("_departure_pfx", StringComparison.OrdinalIgnoreCase))
            {
                var effects = child.GetComponents<ParticleSystem>();
                if (effects != null)
                {
                    foreach (var effect in effects)
                    {
                        effectsDeparture.Add(effect);
                    }
                }
            }
        }

        // The effect arrays are replaced on each call, while actionNotificationTfm and shipAnim
        // keep their previous values when no child matches.
        landingParticleEffects = effectsLanding.ToArray();
        departureParticleEffects = effectsDeparture.ToArray();
    }

    #endregion SUPPORT


    #region CUSTOM

    public void Init(Entity entity, BuildingTradeTerminalData tradeTerminalData)
    {
        this.building = entity as Building;
        this.tradeTerminalData = tradeTerminalData;
        
        //PROCESS POSITION ON GROUND AND ROTATION    
        var buildingInfo = tradeTerminalData.GetInfo<BuildingTradeTerminalDataInfo>();
        
        var floorCoord = buildingInfo.floorCoord;
        var floorCoordOffset = buildingInfo.floorCoordOffset;

        // On a flipped building, both the tile offset and the fine offset are mirrored before use,
        // so the ship lands on the mirrored tile.
        if (building.isFlipped)
            floorCoord.Flip();

        if (building.isFlipped)
            floorCoordOffset.Flip();
        
        var floorTileLayer = building.occupierData.GetAdditionalLayerByOffset(floorCoord);

        // The ship is first snapped onto the chosen floor tile's ground position, then shifted by
        // the fine offset in local space.
        GameRender.instance.floorRender.SetGroundLocationDirect(transform, floorTileLayer);
        transform.localPosition += floorCoordOffset.ToFloorVector3().ToVector3();

        var floorRotation = buildingInfo.floorRotation;
        // Flipping swaps EAST and WEST; any other heading is kept.
        if (building.isFlipped)
        {
            if (floorRotation == FloorIntVector2.EAST)
                floorRotation = FloorIntVector2.WEST;
            else if (floorRotation == FloorIntVector2.WEST)
                floorRotation = FloorIntVector2.EAST;
        }

        transform.localRotation = Quaternion.Euler(new Vector3(0, floorRotation.ConvertToDegrees(), 0));

        this.landingAnim = ANIM_SHIP_LANDING;

        // A TEMPORARY building hides the ship model, though InstantRefresh below may change its
        // visibility again for the waiting or landed states.
        if (entity as Building is { state: Building.State.TEMPORARY })
        {
            shipAnim.gameObject.SetActive(false);
        }
        else
        {
            shipAnim.gameObject.SetActive(true);
        }

        // Only this overload activates the GameObject; the allied overload applies the owner
        // colour instead.
        gameObject.SetActive(true);

        InstantRefresh();
    }

    /// <summary>
    /// Follows the regular Init but binds allied data, uses the allied landing clip, and tints the
    /// ship with the owner's colour.
    /// </summary>
    public void Init(Entity entity, BuildingAlliedTradeTerminalData alliedTradeTerminalData)
    {
        this.building = entity as Building;
        this.alliedTradeTerminalData = alliedTradeTerminalData;
        
        // -- PROCESS POSITION ON GROUND AND ROTATION    
        var buildingInfo = alliedTradeTerminalData.GetInfo<BuildingAlliedTradeTerminalDataInfo>();
        
        var floorCoord = buildingInfo.floorCoord;
        var floorCoordOffset = buildingInfo.floorCoordOffset;

        if (building.isFlipped)
            floorCoord.Flip();

        if (building.isFlipped)
            floorCoordOffset.Flip();
        
        var floorTileLayer = building.occupierData.GetAdditionalLayerByOffset(floorCoord);

        GameRender.instance.floorRender.SetGroundLocationDirect(transform, floorTileLayer);
        transform.localPosition += floorCoordOffset.ToFloorVector3().ToVector3();

        var floorRotation = buildingInfo.floorRotation;
        if (building.isFlipped)
        {
            if (floorRotation == FloorIntVector2.EAST)
                floorRotation = FloorIntVector2.WEST;
            else if (floorRotation == FloorIntVector2.WEST)
                floorRotation = FloorIntVector2.EAST;
        }
        
        transform.localRotation = Quaternion.Euler(new Vector3(0, floorRotation.ConvertToDegrees(), 0));

        this.landingAnim = ANIM_ALLIED_SHIP_LANDING;

        if (entity as Building is { state: Building.State.TEMPORARY })
        {
            shipAnim.gameObject.SetActive(false);
        }
        else
        {
            shipAnim.gameObject.SetActive(true);
        }

        UpdateColour();
        InstantRefresh();
    }

    public void Reset()
    {
        // Effects are stopped and deregistered before the bindings are cleared. Both data fields
        // are nulled, so a later Init of either kind leaves only one set.
        foreach (var effect in landingParticleEffects)
        {
            effect.Stop();
            GameRender.instance.DeregisterParticleEffect(effect);
        }
        
        foreach (var effect in departureParticleEffects)
        {
            effect.Stop();
            GameRender.instance.DeregisterParticleEffect(effect);
        }

        building = null;
        tradeTerminalData = null;
        alliedTradeTerminalData = null;
    }

    public void OnChangeColour(PlayerColourId playerColourId)
    {
        // The passed colour id is not used; the colour is read again from the building's current
        // owner.
        UpdateColour();
    }

    private void UpdateColour()
    {
        // The property block is a shared static on EntityRender, so it is cleared first to drop
        // values left by other renderers. If the owner's colour is missing from the dictionary,
        // the renderers get an empty block.
        EntityRender.propertyBlock.Clear(); 
        
        if (ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.TryGetValue(building.ownerData.owner.colourId, out var sphereCol))
        {
            EntityRender.propertyBlock.SetColor("_Color", sphereCol);
        }

        foreach (var uMMRM in colouredMeshRendererRefs)
        {
            uMMRM.meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, uMMRM.materialIndex);
        }
    }
    
    private void InstantRefresh()
    {
        // Regular data is checked before allied data. Only the waiting and landed states get a
        // fixed pose here; landing and departing are left to CustomUpdate.
        if (tradeTerminalData != null)
        {
            if (tradeTerminalData.shipState == BuildingTradeTerminalData.ShipState.WAITING_FOR_SHIP)
            {
                SetToWaiting();
            }
            else if (tradeTerminalData.shipState == BuildingTradeTerminalData.ShipState.SHIP_LANDED)
            {
                SetToLanded();
            }
        }
        else if (alliedTradeTerminalData != null)
        {
            if (alliedTradeTerminalData.shipState == BuildingAlliedTradeTerminalData.ShipState.WAITING_FOR_SHIP)
            {
                SetToWaiting();
            }
            else if (alliedTradeTerminalData.shipState == BuildingAlliedTradeTerminalData.ShipState.SHIP_LANDED)
            {
                SetToLanded();
            }
        }
    }

    /// <summary>
    /// Waiting poses the idle clip at frame 0 and then hides the ship model.
    /// </summary>
    private void SetToWaiting()
    {
        curAnimState = shipAnim[ANIM_SHIP_IDLE];
        if (curAnimState != null)
        {
            curAnimState.enabled = true;
            curAnimState.weight = 1f;
            curAnimState.normalizedTime = 0f;
            shipAnim.Sample();
            curAnimState.enabled = false;
        }
        
        shipAnim.gameObject.SetActive(false);
    }

    /// <summary>
    /// Landed poses the landing clip at its final frame (normalizedTime 1) and shows the ship.
    /// </summary>
    private void SetToLanded()
    {
        curAnimState = shipAnim[landingAnim];
        if (curAnimState != null)
        {
            curAnimState.enabled = true;
            curAnimState.weight = 1f;
            curAnimState.normalizedTime = 1f;
            shipAnim.Sample();
            curAnimState.enabled = false;
        }
        
        shipAnim.gameObject.SetActive(true);
    }

    public void ProcessEvent(EntityEvent entityEvent)
    {
        switch (entityEvent.type)
        {
            // The sub-action is always read as the regular terminal's SubAction, whichever data is
            // bound.
            case EntityEvent.Type.SpacePortShipAction:
            {
                var subAction = (BuildingTradeTerminalData.SubAction)entityEvent.targetInt;
                switch (subAction)
                {
                    case BuildingTradeTerminalData.SubAction.ShipLandingStarted:
                    {
                        shipAnim.gameObject.SetActive(true);

                        foreach (var effect in landingParticleEffects)
                        {
                            effect.Play();
                            GameRender.instance.RegisterParticleEffect(effect);
                        }
                        break;
                    }
                    // Completion only deregisters the landing effects; they are not stopped here.
                    case BuildingTradeTerminalData.SubAction.ShipLandingCompleted:
                    {
                        shipAnim.gameObject.SetActive(true);

                        foreach (var effect in landingParticleEffects)
                        {
                            GameRender.instance.DeregisterParticleEffect(effect);
                        }
                        break;
                    }

                    case BuildingTradeTerminalData.SubAction.ShipDepartureStarted:
                    {
                        shipAnim.gameObject.SetActive(true);

                        foreach (var effect in departureParticleEffects)
                        {
                            effect.Play();
                            GameRender.instance.RegisterParticleEffect(effect);
                        }
                        break;
                    }
                    // Departure completion hides the ship model and deregisters the departure
                    // effects, again without stopping them.
                    case BuildingTradeTerminalData.SubAction.ShipDepartureCompleted:
                    {
                        shipAnim.gameObject.SetActive(false);

                        foreach (var effect in departureParticleEffects)
                        {
                            GameRender.instance.DeregisterParticleEffect(effect);
                        }
                        break;
                    }

                    default:
                        return;
                }

                break;
            }
            
            case EntityEvent.Type.BuildingItemPurchased:
            {
                var eventData = entityEvent as BuildingItemTradedEvent;
                // Purchase overlays pass 0.5 as the last argument, where sale and supply overlays
                // pass 0; all three appear at actionNotificationTfm.
                GameUI.instance.CreateInWorldItemPurchaseOverlay(eventData.itemTypeId, eventData.price, actionNotificationTfm.transform.position, 0.5f);
            }
                break;
            case EntityEvent.Type.BuildingItemSold:
            {
                var eventData = entityEvent as BuildingItemTradedEvent;
                GameUI.instance.CreateInWorldItemSaleOverlay(eventData.itemTypeId, eventData.price, actionNotificationTfm.transform.position, 0f);
            }
                break;
            case EntityEvent.Type.BuildingTradeTerminalItemSupplied:
            {
                var eventData = entityEvent as BuildingItemSuppliedEvent;
                GameUI.instance.CreateInWorldItemSuppliedOverlay(eventData.itemTypeId, actionNotificationTfm.transform.position, 0f);
            }
                break;
        }
    }
    
    public void CustomUpdate()
    {
        // Progress stays 0 if no data is bound.
        var progressNormalized = 0f;

        if (tradeTerminalData != null)
        {
            progressNormalized = tradeTerminalData.GetProgress();
        }
        else if (alliedTradeTerminalData != null)
        {
            progressNormalized = alliedTradeTerminalData.GetProgress();
        }
        
        // Each property pattern fails on null data, so only the bound data's state is tested.
        if (tradeTerminalData is { shipState: BuildingTradeTerminalData.ShipState.SHIP_LANDING } ||
            alliedTradeTerminalData is { shipState: BuildingAlliedTradeTerminalData.ShipState.SHIP_LANDING })
        {
            curAnimState = shipAnim[landingAnim];
            if (curAnimState != null)
            {
                curAnimState.enabled = true;
                curAnimState.weight = 1f;
                curAnimState.normalizedTime = progressNormalized;
                shipAnim.Sample();
                curAnimState.enabled = false;
            }
        }
        else if (tradeTerminalData is { shipState: BuildingTradeTerminalData.ShipState.SHIP_DEPARTING } ||
                 alliedTradeTerminalData is { shipState: BuildingAlliedTradeTerminalData.ShipState.SHIP_DEPARTING })
        {
            curAnimState = shipAnim[landingAnim];
            if (curAnimState != null)
            {
                curAnimState.enabled = true;
                curAnimState.weight = 1f;
                // Departure runs the landing clip backwards: progress 0.25 gives a normalizedTime
                // of 0.75, so the ship reaches the clip's first frame when progress reaches 1.
                curAnimState.normalizedTime = 1f - progressNormalized;
                shipAnim.Sample();
                curAnimState.enabled = false;
            }
        }
    }

    #endregion CUSTOM
}
