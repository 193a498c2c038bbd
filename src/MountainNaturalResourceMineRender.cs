/*
 * Mountain render for a natural-resource mine. It fetches two pooled sub-renders for the mine's
 * resource type: the unmined one is parented under defaultGrp and the mined one under buildingGrp.
 * Only one of the two groups is shown, depending on whether a mine building is attached. Entity
 * events refresh the sub-renders or switch the groups, and Reset returns both sub-renders to the
 * pool.
 */
using System;
using UnityEngine;

public class MountainNaturalResourceMineRender : MountainRender
{

    [Header("Mountain Mine Custom")]
    public GameObject defaultGrp;
    public GameObject buildingGrp;

    public GameObject invalidGrp;

    private NaturalResourceMountainMineSubRender unminedNaturalResourceRender;
    private NaturalResourceMountainMineSubRender minedNaturalResourceRender;

    public MountainNaturalResourceMine mountainNaturalResourceMine { get; private set; }

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        // Assigned only after base creation; no override in this class reads it while
        // base.OnCreation runs.
        mountainNaturalResourceMine = entity as MountainNaturalResourceMine;

        RefreshNaturalResource();

        OnUpdateBuildingAttached(mountainNaturalResourceMine.HasMountainMine());

        OnUpdateInvalidPlacement(false);
    }

    public override void Reset()
    {
        base.Reset();

        if (unminedNaturalResourceRender != null)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetSubAssetItem(unminedNaturalResourceRender);
            unminedNaturalResourceRender = null;
        }

        if (minedNaturalResourceRender != null)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetSubAssetItem(minedNaturalResourceRender);
            minedNaturalResourceRender = null;
        }
    }

    /// <summary>
    /// Does nothing, so the mine keeps its colliders even in the map editor, where FloraRender
    /// would otherwise destroy them.
    /// </summary>
    protected override void RemoveColliders()
    {
        return;
    }
    #region Buildings
    private void RefreshNaturalResource()
    {
        // Previous sub-renders go back to the pool before new ones are fetched; the fields are
        // overwritten just below.
        if (unminedNaturalResourceRender != null)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetSubAssetItem(unminedNaturalResourceRender);
        }

        if (minedNaturalResourceRender != null)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetSubAssetItem(minedNaturalResourceRender);
        }

        // The pool key is 100 plus the resource type id, with variant 100 for unmined and 101 for
        // mined; type id 3 gives key 103. A null result leaves that slot empty.
        unminedNaturalResourceRender = ResourceSingleton<AssetPoolManager>.Instance.GetSubAssetItem<NaturalResourceMountainMineSubRender>(100 + (int)mountainNaturalResourceMine.naturalResourceTypeId, 100);
        if (unminedNaturalResourceRender != null)
        {
            unminedNaturalResourceRender.Activate(defaultGrp.transform, true);
        }

        minedNaturalResourceRender = ResourceSingleton<AssetPoolManager>.Instance.GetSubAssetItem<NaturalResourceMountainMineSubRender>(100 + (int)mountainNaturalResourceMine.naturalResourceTypeId, 101);
        if (minedNaturalResourceRender != null)
        {
            minedNaturalResourceRender.Activate(buildingGrp.transform, true);
        }
    }
    #endregion Buildings
    #region Events
    private void OnUpdateInvalidPlacement(bool isInvalid)
    {
    }

    private void OnUpdateBuildingAttached(bool hasBuilding)
    {
        // Exactly one of the two groups is visible at any time.
        defaultGrp.SetActive(!hasBuilding);
        buildingGrp.SetActive(hasBuilding);
    }

    public override bool ProcessEvent(EntityEvent entityEvent)
    {
        if (!base.ProcessEvent(entityEvent))
        {
            switch (entityEvent.type)
            {
                case EntityEvent.Type.NaturalResourceMineNaturalResourceTypeChange: RefreshNaturalResource(); return true;
                // A targetInt of 1 means a building is attached; any other value counts as
                // detached.
                case EntityEvent.Type.NaturalResourceMineBuildingChanged: OnUpdateBuildingAttached(entityEvent.targetInt == 1); return true;
                case EntityEvent.Type.NaturalResourceMineValidityChange: OnUpdateInvalidPlacement(entityEvent.targetInt == 1); return true;
            }
        }

        return false;
    }
    #endregion Events
}
