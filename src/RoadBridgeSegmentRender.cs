/*
 * Renders one road bridge segment: places it from temporary placement data or from committed
 * occupier data, toggles an error group, and hosts a pooled deck sub-asset whose class is chosen
 * by the parent bridge's material. OnCreation positions the segment, sets the error state, adds an
 * in-world overlay for the middle segment of a non-temporary bridge, and then draws the sub-asset.
 * Reset returns the sub-asset and overlay to the AssetPoolManager. Completion and land-route
 * events refresh the sub-asset's construction look and floor overlay.
 */
using UnityEngine;

public class RoadBridgeSegmentRender : EntityRender
{
    public GameObject errorGrp;

    /// <summary>
    /// Pooled overlay UI that is null whenever no overlay is shown. It is created for the middle
    /// segment at creation, or on demand by the expand methods.
    /// </summary>
    public InWorldRoadBridgeSegmentOverlayHolderUI overlayHolder { get; private set; }

    private FloorTileLayer tileLayer;
    /// <summary>
    /// Pooled deck model for this segment; DrawSubAsset replaces it and ClearSubAsset returns it to
    /// the pool.
    /// </summary>
    private RoadBridgeSegmentSubAssetRender subAssetRender;

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        RoadBridgeSegment segment = entity as RoadBridgeSegment;

        if (segment.isTemp)
        {
            OnTempPositionUpdated();
        }
        else
        {
            OnPositionUpdated();
        }

        SetErrorState(segment.tempIsError);

        RoadBridge parentRoadBridge = segment.parentRoadBridge;
        if(parentRoadBridge.state != RoadBridge.State.TEMPORARY)
        {
            // Only the segment that GetMiddleSegment returns gets an overlay, and only once the
            // bridge is no longer TEMPORARY.
            if(parentRoadBridge.GetMiddleSegment() == segment)
            {
                CreateInWorldOverlayUI();
            }
        }

        DrawSubAsset();
    }

    public override void Reset()
    {
        base.Reset();

        // Hidden here because pooled instances are reused, and OnCreation sets it again from
        // tempIsError.
        errorGrp.SetActive(false);

        ClearSubAsset();

        if(overlayHolder != null)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<InWorldRoadBridgeSegmentOverlayHolderUI>(overlayHolder);
            overlayHolder = null;
        }
    }

    private void CreateInWorldOverlayUI()
    {
        // Takes a pooled holder, binds it to this segment and render, activates it under GameUI's
        // overlay holder and redraws every part.
        overlayHolder = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldRoadBridgeSegmentOverlayHolderUI>();
        overlayHolder.Init(entity as RoadBridgeSegment, this);
        overlayHolder.Activate(GameUI.instance.inWorldOverlayHolder, true);
        overlayHolder.Redraw(InWorldRoadBridgeSegmentOverlayHolderUI.RefreshTypes._ALL);
    }

    public void ExpandOverlayHolder()
    {
        if(overlayHolder == null)
        {
            CreateInWorldOverlayUI();
        }

        if(overlayHolder == null)
        {
            return;
        }

        overlayHolder.Expand();
    }

    public void ContractOverlayHolder()
    {
        // A force-expanded holder stays. Otherwise the holder goes back to the pool, including the
        // middle segment's overlay made at creation.
        if(overlayHolder != null && !overlayHolder.isForceExpand)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<InWorldRoadBridgeSegmentOverlayHolderUI>(overlayHolder);
            overlayHolder = null;
        }
    }

    public void ToggleForceExpandOverlayHolder(bool isForceOn)
    {
        if (overlayHolder == null)
        {
            CreateInWorldOverlayUI();
        }

        overlayHolder.ToggleForceExpand(isForceOn);

        // After force is turned off, contracting pools the holder unless its isForceExpand is
        // still set.
        if (!isForceOn)
        {
            ContractOverlayHolder();
        }
    }

    private void SetErrorState(bool isOn)
    {
        errorGrp.SetActive(isOn);
    }

    protected override void OnPositionUpdated()
    {
        RoadBridgeSegment segment = entity as RoadBridgeSegment;

        // Placed segments sit on the main base layer at that layer's lowHeight and turn about the
        // y axis by the occupier rotation.
        GameRender.instance.floorRender.SetGroundLocationDirect(
            transform,
            segment.occupierData.mainBaseLayer,
            segment.occupierData.mainBaseLayer.lowHeight);

        transform.rotation = Quaternion.Euler(new Vector3(0, segment.occupierData.rotation.ConvertToDegrees(), 0));
    }

    protected override void OnTempPositionUpdated()
    {
        RoadBridgeSegment segment = entity as RoadBridgeSegment;

        GameRender.instance.floorRender.SetGroundLocationDirect(transform, segment.tempLayerResult.coord, segment.tempOverrideHeight);

        transform.rotation = Quaternion.Euler(new Vector3(0, segment.tempRotation.ConvertToDegrees(), 0));
    }

    private void UpdateConstructionState()
    {
        RoadBridgeSegment segment = entity as RoadBridgeSegment;
        // Unlike RefreshSubAsset, this ignores isTemp; it runs on the completion event.
        subAssetRender.SetState(segment.state == RoadBridgeSegment.State.UnderConstruction);
    }

    public override bool ProcessEvent(EntityEvent entityEvent)
    {
        // Only events that the base class does not handle reach the switch below.
        if(!base.ProcessEvent(entityEvent))
        {
            switch(entityEvent.type)
            {
                case EntityEvent.Type.RoadBridgeSegmentCompleted:
                    UpdateConstructionState();
                    return true;
                case EntityEvent.Type.RoadBridgeLandRouteChange:
                    UpdateFloor();
                    return true;
                default:
                    return false;
            }
        }
        return false;
    }

    private void ClearSubAsset()
    {
        if(subAssetRender != null)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<RoadBridgeSegmentSubAssetRender>(subAssetRender);
            subAssetRender = null;
        }
    }

    private void DrawSubAsset()
    {
        // Returns any previous sub-asset to the pool before taking a new one.
        ClearSubAsset();

        RoadBridgeSegment segment = entity as RoadBridgeSegment;

        // Wood, Iron and Steel each map to their own pooled subclass; any other type leaves
        // subAssetRender null and logs an error.
        switch(segment.parentRoadBridge.typeId)
        {
            case RoadBridgeID.Wood:
                subAssetRender = ResourceSingleton<AssetPoolManager>.Instance.Get<WoodenRoadBridgeSegmentSubAssetRender>();
                break;
            case RoadBridgeID.Iron:
                subAssetRender = ResourceSingleton<AssetPoolManager>.Instance.Get<IronRoadBridgeSegmentSubAssetRender>();
                break;
            case RoadBridgeID.Steel:
                subAssetRender = ResourceSingleton<AssetPoolManager>.Instance.Get<SteelRoadBridgeSegmentSubAssetRender>();
                break;
        }

        if(subAssetRender == null)
        {
            Debug.LogErrorFormat("NULL subAssetRender shouldn't happen! entity: {0}", entity);
        }

        // Init must run before SetState and DrawFloor, because it records the direction and end
        // flag that both of them read.
        subAssetRender.Init(segment.isTemp, segment.GetIndex(), segment.GetSegmentIndex(), segment.GetSegmentDirection(), segment.IsEndSegment(), segment.GetBridgeLength());

        subAssetRender.Activate(transform, true);
        RefreshSubAsset();

        UpdateFloor();
    }

    private void RefreshSubAsset()
    {
        RoadBridgeSegment segment = entity as RoadBridgeSegment;

        // Temporary previews always show the finished deck; only placed segments in
        // UnderConstruction show the construction group.
        subAssetRender.SetState(!segment.isTemp && segment.state == RoadBridgeSegment.State.UnderConstruction);
    }

    private void UpdateFloor()
    {
        RoadBridgeSegment segment = entity as RoadBridgeSegment;

        if(segment.isTemp)
        {
            // Temporary segments have no tile layer, so the floor uses the blank overlay and the
            // default rotation.
            subAssetRender.DrawFloor(null, FloorIntVector2.DEFAULT_ROTATION);
        }
        else
        {
            subAssetRender.DrawFloor(segment.occupierData.mainBaseLayer, segment.occupierData.rotation);
        }
    }
}
