/*
 * Drives the ship model of an allied trade terminal from the terminal's ship state.
 * ProcessChildren finds, by name, the notification anchor, the ship Animation and the landing and
 * departure particle systems among the direct children. Init then places and turns the renderer
 * from the terminal info and the building's flip, and snaps the ship to its resting pose.
 * ProcessEvent turns ship sub-actions into visibility and particle changes, and trade events into
 * in-world overlays, while CustomUpdate scrubs the landing clip by progress. shipAnim and the
 * particle arrays must be set before Init, and Reset clears the building data, so Init must run
 * again before CustomUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class AlliedTradeTerminalShipRender : BaseMonoBehaviour
{
    public Transform actionNotificationTfm;
    public Animation shipAnim;
    public ParticleSystem[] landingParticleEffects;
    public ParticleSystem[] departureParticleEffects;

    private const string ANIM_SHIP_IDLE = "TradeTerminal_Idle";
    private const string ANIM_SHIP_LANDING = "TradeTerminal_Landing";

    private Building building;
    private BuildingAlliedTradeTerminalData alliedTradeTerminalData;

    protected AnimationState curAnimState;

	/// <summary>
	/// Looks only at direct children, since iterating a Transform yields its immediate children.
	/// One child can match several rules. For the single-valued fields the last matching child
	/// wins, and the particle arrays are rebuilt from scratch on each call.
	/// </summary>
	public void ProcessChildren()
    {
        List<ParticleSystem> landingPrts = new List<ParticleSystem>();
        List<ParticleSystem> departurePrts = new List<ParticleSystem>();
        foreach (Transform child in transform)
        {
            // Matched ignoring case, so "Action_Tfm" is also accepted.
            if (String.Equals(child.name, "action_tfm", StringComparison.OrdinalIgnoreCase))
            {
                actionNotificationTfm = child;
            }
            Animation anim;
            // Unlike the other rules this is an exact, case-sensitive match, and the child must
            // carry an Animation component.
            if (String.Equals(child.name, "main_anm") &&
                child.TryGetComponent(out anim) &&
                anim != null)
            {
                shipAnim = anim;
            }
            if (child.name.EndsWith("_landing_pfx", StringComparison.OrdinalIgnoreCase))
            {
                // Collects only the particle systems on the child itself, not those on its
                // descendants.
                ParticleSystem[] prts = child.GetComponents<ParticleSystem>();
                if (prts != null)
                {
                    foreach (var prt in prts)
                    {
                        landingPrts.Add(prt);
                    }
                }
            }
            if (child.name.EndsWith("_departure_pfx", StringComparison.OrdinalIgnoreCase))
            {
                ParticleSystem[] prts = child.GetComponents<ParticleSystem>();
                if (prts != null)
                {
                    foreach (var prt in prts)
                    {
                        departurePrts.Add(prt);
                    }
                }
            }
        }

        // If no child matched, the arrays end up empty rather than null, so the loops in Reset and
        // ProcessEvent do nothing.
        landingParticleEffects = landingPrts.ToArray();
        departureParticleEffects = departurePrts.ToArray();
    }

    /// <summary>
    /// entity must be a Building. Otherwise the as-cast gives null and the isFlipped read throws.
    /// </summary>
    public void Init(Entity entity, BuildingAlliedTradeTerminalData alliedTradeTerminalData)
    {
        building = entity as Building;
        this.alliedTradeTerminalData = alliedTradeTerminalData;
        BuildingTradeTerminalDataInfo info = alliedTradeTerminalData.GetInfo<BuildingTradeTerminalDataInfo>();
        var floorCoord = info.floorCoord;
        var floorCoordOffset = info.floorCoordOffset;
        // When the building is flipped, both the floor coordinate (which picks the additional
        // layer) and the positional offset are mirrored, so the ship stays over the same spot of
        // the mirrored footprint.
        if (building.isFlipped)
        {
            floorCoord.Flip();
        }
        if (building.isFlipped)
        {
            floorCoordOffset.Flip();
        }
        var additionalLayer = building.occupierData.GetAdditionalLayerByOffset(floorCoord);
        GameRender.instance.floorRender.SetGroundLocationDirect(transform, additionalLayer);
        // Added after the ground placement, so the offset is relative to the chosen layer's ground
        // location.
        transform.localPosition += floorCoordOffset.ToFloorVector3().ToVector3();

        FloorIntVector2 rotation = info.floorRotation;
        // Flipping mirrors east and west only. North and south facings are kept.
        if (building.isFlipped)
        {
            if (rotation == FloorIntVector2.EAST)
            {
                rotation = FloorIntVector2.WEST;
            }
            else if (rotation == FloorIntVector2.WEST)
            {
                rotation = FloorIntVector2.EAST;
            }
        }
        // Yaw only, around the vertical axis.
        transform.localRotation = Quaternion.Euler(new Vector3(0, rotation.ConvertToDegrees(), 0));

        // Temporary (placement preview) buildings hide the ship. InstantRefresh runs next and may
        // change visibility again for the waiting and landed states.
        if ((entity as Building).state == Building.State.TEMPORARY)
        {
            shipAnim.gameObject.SetActive(false);
        } else {
            shipAnim.gameObject.SetActive(true);
        }

        InstantRefresh();
    }

    /// <summary>
    /// Stops and deregisters every particle system in both lists, then drops the data references.
    /// </summary>
    public void Reset()
    {
        foreach (var prt in landingParticleEffects)
        {
            prt.Stop();
            GameRender.instance.DeregisterParticleEffect(prt);
        }
        foreach (var prt in departureParticleEffects)
        {
            prt.Stop();
            GameRender.instance.DeregisterParticleEffect(prt);
        }
        
        building = null;
        alliedTradeTerminalData = null;
    }

    /// <summary>
    /// Only the two resting states are snapped here. For landing and departing, the pose is left to
    /// CustomUpdate, which samples every frame.
    /// </summary>
    private void InstantRefresh()
    {
        if (alliedTradeTerminalData.shipState == BuildingAlliedTradeTerminalData.ShipState.WAITING_FOR_SHIP)
        {
            SetToWaiting();
        } else if (alliedTradeTerminalData.shipState == BuildingAlliedTradeTerminalData.ShipState.SHIP_LANDED)
        {
            SetToLanded();
        }
    }

    private void SetToWaiting()
    {
        // Pose by sampling: enable the state at full weight, set the time, Sample to apply that
        // frame, then disable it so the Animation does not advance it on its own. The indexer
        // returns null when the Animation has no state of that name, and then the pose is skipped.
        curAnimState = shipAnim[ANIM_SHIP_IDLE];
        if (curAnimState != null)
        {
            curAnimState.enabled = true;
            curAnimState.weight = 1f;
            curAnimState.normalizedTime = 0;
            shipAnim.Sample();
            curAnimState.enabled = false;
        }

        // While waiting there is no ship, so the model is hidden after posing.
        shipAnim.gameObject.SetActive(false);
    }

    private void SetToLanded()
    {
        curAnimState = shipAnim[ANIM_SHIP_LANDING];
        if (curAnimState != null)
        {
            curAnimState.enabled = true;
            curAnimState.weight = 1f;
            // Time 1 is the last frame of the landing clip, which is the parked pose.
            curAnimState.normalizedTime = 1f;
            shipAnim.Sample();
            curAnimState.enabled = false;
        }

        shipAnim.gameObject.SetActive(true);
    }

	/// <summary>
	/// For ship actions, targetInt carries the sub-action as an integer. Both landing sub-actions
	/// and departure start show the ship. Departure completion hides it.
	/// </summary>
	public void ProcessEvent(EntityEvent entityEvent)
	{
        switch (entityEvent.type)
        {
            case EntityEvent.Type.SpacePortShipAction:
                var subAction = (BuildingTradeTerminalData.SubAction)entityEvent.targetInt;
                switch (subAction)
                {
                    case BuildingTradeTerminalData.SubAction.ShipLandingStarted:
                        shipAnim.gameObject.SetActive(true);
                        foreach (var prt in landingParticleEffects)
                        {
                            prt.Play();
                            GameRender.instance.RegisterParticleEffect(prt);
                        }
                        break;
                    // Landing completion only deregisters the landing particles from GameRender.
                    // They are stopped in Reset.
                    case BuildingTradeTerminalData.SubAction.ShipLandingCompleted:
                        shipAnim.gameObject.SetActive(true);
                        foreach (var prt in landingParticleEffects)
                        {
                            GameRender.instance.DeregisterParticleEffect(prt);
                        }
                        break;
                    case BuildingTradeTerminalData.SubAction.ShipDepartureStarted:
                        shipAnim.gameObject.SetActive(true);
                        foreach (var prt in departureParticleEffects)
                        {
                            prt.Play();
                            GameRender.instance.RegisterParticleEffect(prt);
                        }
                        break;
                    case BuildingTradeTerminalData.SubAction.ShipDepartureCompleted:
                        shipAnim.gameObject.SetActive(false);
                        foreach (var prt in departureParticleEffects)
                        {
                            GameRender.instance.DeregisterParticleEffect(prt);
                        }
                        break;
                }
                break;

            // Both trade events must be BuildingItemTradedEvent, since the as-cast is used without
            // a null check. A contribution shows a sale overlay, and a withdrawal shows a purchase
            // overlay. Both appear at the notification anchor's world position.
            case EntityEvent.Type.BuildingItemContributed:
                    var tradeContributedEvent = entityEvent as BuildingItemTradedEvent;
                    GameUI.instance.CreateInWorldItemSaleOverlay(tradeContributedEvent.itemTypeId, tradeContributedEvent.price, actionNotificationTfm.transform.position, 0);
                break;

            case EntityEvent.Type.BuildingItemWithdrawn:
                    var tradeWithdrawnEvent = entityEvent as BuildingItemTradedEvent;
                    GameUI.instance.CreateInWorldItemPurchaseOverlay(tradeWithdrawnEvent.itemTypeId, tradeWithdrawnEvent.price, actionNotificationTfm.transform.position, 0.5f);
                break;
        }
    }

    /// <summary>
    /// Reads progress every call but uses it only while landing or departing. Departure plays the
    /// landing clip backwards: for example, progress 0.25 samples the clip at 0.75. Other states
    /// leave the pose alone.
    /// </summary>
    public void CustomUpdate()
	{
		float landingProgress = alliedTradeTerminalData.GetProgress();
        if (alliedTradeTerminalData.shipState == BuildingAlliedTradeTerminalData.ShipState.SHIP_LANDING)
        {
            curAnimState = shipAnim[ANIM_SHIP_LANDING];
            if (curAnimState != null)
            {
                curAnimState.enabled = true;
                curAnimState.weight = 1f;
                curAnimState.normalizedTime = landingProgress;
                shipAnim.Sample();
                curAnimState.enabled = false;
            }
        } else if (alliedTradeTerminalData.shipState == BuildingAlliedTradeTerminalData.ShipState.SHIP_DEPARTING)
        {
            curAnimState = shipAnim[ANIM_SHIP_LANDING];
            if (curAnimState != null)
            {
                curAnimState.enabled = true;
                curAnimState.weight = 1f;
                curAnimState.normalizedTime = 1 - landingProgress;
                shipAnim.Sample();
                curAnimState.enabled = false;
            }
        }
	}
}
