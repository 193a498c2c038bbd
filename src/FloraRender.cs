/*
 * Base render for flora entities. It places the object on its floor layer with a per-entity height
 * jitter, orients it either along the layer normal or upright, and can add an extra spin. It
 * scales the object by scale × growth progress × scaleFactor, both on position updates and every
 * CustomUpdate. It also pools the selectable indicator overlay and applies colour and light
 * through the shared property block. OnCreation runs base creation first, then OnEventStateChange
 * and then OnPositionUpdated, so subclass overrides of these run after base setup.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class FloraRender : EntityRender
{

    /// <summary>
    /// Multiplies flora.scale and growth progress in OnPositionUpdated and CustomUpdate.
    /// </summary>
    public float scaleFactor = 1f; //in the prefab, sometimes a tree may require extra scaling/shrinking
    public List<MeshRenderer> meshRenderers;
    public Transform mainSubTfm;

    private InWorldSelectableIndicatorOverlayUI selectableIndicatorOverlayUI;

    #region Main
    /// <summary>
    /// Iterating a Transform visits only its direct children. The name match ignores case, the last
    /// matching child wins, and when no child matches, mainSubTfm keeps its current value.
    /// </summary>
    public override void ProcessChildren()
    {
        foreach (Transform item in transform)
        {
            if (item.name.ToLower() == "main")
            {
                mainSubTfm = item;
            }
        }
    }
    public override void OnCreation(Entity entity)
    {
        Flora flora = entity as Flora;

        // In the map editor, environment flora have their colliders removed and move to the
        // Default layer before base creation runs.
        if (Game.instance.mode == Game.Mode.MAP_EDITOR && flora.GetInfo().occupierType == FloorTileLayer.OccupierType.ENVIRONMENT)
        {
            RemoveColliders();
            gameObject.layer = LayerMask.NameToLayer("Default");
        }

        base.OnCreation(entity);

        // Temporary placements disable only the collider on this object, not colliders on
        // children. Other flora take their fog opacity from the render of their floor tile layer.
        if (flora.state == Flora.State.TEMPORARY)
        {
            Collider collider = GetComponent<Collider>();
            if (collider != null)
            {
                collider.enabled = false;
            }
        }
        else
        {
            OnFogOfWarUpdated(GameRender.instance.floorRender.GetFloorTileLayerRender(flora.occupierData.mainBaseLayer).entityOpacityType);
        }

        OnEventStateChange();
        OnPositionUpdated();
    }

    public override void Reset()
    {
        base.Reset();

        // Re-enables the root collider that OnCreation disables for temporary flora.
        Collider collider = GetComponent<Collider>();
        if (collider != null)
        {
            collider.enabled = true;
        }

        // Returns the overlay to the asset pool and drops the reference, so a later
        // OnSelectableUpdated creates a fresh one.
        if (selectableIndicatorOverlayUI != null)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(selectableIndicatorOverlayUI);
            selectableIndicatorOverlayUI = null;
        }
    }
    #endregion Main

    protected virtual void RemoveColliders()
    {
        // GetComponentsInChildren also returns this object's own colliders. Destroy takes effect
        // at the end of the frame.
        Collider[] colliders = GetComponentsInChildren<Collider>();
        int i = colliders.Length;
        while (i-- > 0) Destroy(colliders[i]);
    }

    #region Position Rotation Transform
    protected override void OnPositionUpdated()
    {
        Flora flora = (entity as Flora);

        // Flora that has no occupier data or no main base layer is left where it is.
        if (flora.occupierData == null || flora.occupierData.mainBaseLayer == null)
        {
            return;
        }

        Vector3 worldPosition = flora.GetWorldPosition();
        // Shifts by half a unit on x and z before the layer height is applied; for example, (3, y,
        // 7) becomes (3.5, y, 7.5).
        worldPosition.x += 0.5f;
        worldPosition.z += 0.5f;
        FloorRender.SetLayerHeight(transform, worldPosition, flora.occupierData.mainBaseLayer);

        //Height
        worldPosition = transform.position;

        //TEST
        GameRender.instance.xxHash.SetSeed(entity.uid);
        // Seeding with the uid makes the offset repeat for the same entity on every update. The
        // height adds subPosition.z × 0.1 plus an offset drawn between 0 and -0.1; for example, z
        // = 2 with offset -0.05 gives +0.15.
        float offSetHeight = GameRender.instance.xxHash.Range(0f, -0.1f);
        worldPosition.y += (flora.subPosition.z * 0.1f) + offSetHeight;
        transform.position = worldPosition;

        //Get direction
        transform.rotation = Quaternion.Euler(new Vector3(0f, (float)flora.occupierData.rotation.ConvertToDegrees(), 0f));

        //Up / Down
        if (flora.GetInfo().isPerpendicular)
        {
            // Perpendicular flora tilt to the layer normal; the other branch keeps the current
            // heading but forces world up.
            FloorRender.SetLayerNormal(transform, flora.occupierData.mainBaseLayer);
        }
        else
        {
            transform.rotation = Quaternion.LookRotation(transform.forward, Vector3.up);
        }

        //360 rotation
        if (flora.GetInfo().can360Rotate)
        {
            // The spin is applied to the main child when there is one, otherwise to this
            // transform. The child's world rotation is reset to identity first, so the spin does
            // not build up across updates, and the child ignores the parent's tilt. The multiply
            // and the Rotate call each turn about up by subRotation, so 30 degrees gives 60
            // degrees in total.
            Transform subTfmOperate = (mainSubTfm != null ? mainSubTfm : transform);

            if (mainSubTfm != null) { mainSubTfm.rotation = Quaternion.identity; }

            subTfmOperate.rotation *= Quaternion.AngleAxis(flora.subRotation, Vector3.up);
            subTfmOperate.Rotate(subTfmOperate.up, flora.subRotation, Space.World);
        }

        //Set scale
        float newScale = flora.scale * flora.GetGrowthProgress() * scaleFactor;
        // For example, scale 1.2 with growth 0.5 and scaleFactor 1 gives a uniform localScale of
        // 0.6.
        transform.localScale = new Vector3(newScale, newScale, newScale);
    }

    #endregion Position Rotation Transform

    #region Style
    protected override void OnSelectableUpdated(int infoInt)
    {
        // Any positive value creates the overlay once, with the variant flag set when the value is
        // 2; zero or a negative value returns the overlay to the pool.
        if (infoInt > 0)
        {
            if (selectableIndicatorOverlayUI == null)
            {
                selectableIndicatorOverlayUI = GameUI.instance.CreateInWorldSelectableIndicator(GetInWorldOverlayPosition(), infoInt == 2);
            }
        }
        else
        {
            if (selectableIndicatorOverlayUI != null)
            {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem(selectableIndicatorOverlayUI);
                selectableIndicatorOverlayUI = null;
            }
        }
    }

    protected override void OnSelectableHover(bool isHover)
    {
        if (selectableIndicatorOverlayUI != null)
        {
            selectableIndicatorOverlayUI.ChangeHover(isHover);
        }

        // The hover outline toggles even when no indicator overlay exists.
        ToggleOutline(isHover, EntityRender.OutlineMode.GAME_SELECT_HOVER);
    }
    #endregion Style

    #region Environment
    public override bool ApplyDarkness(float factor)
    {
        if (base.ApplyDarkness(factor) == false)
        {
            return false;
        }

        // Cleared so that only the flora colour and the light factor reach meshRenderers.
        propertyBlock.Clear();

        propertyBlock.SetColor("_Color", (entity as Flora).colour);

        propertyBlock.SetFloat("_LightFactor", factor);

        int i = meshRenderers.Count;
        while (i-- > 0) meshRenderers[i].SetPropertyBlock(propertyBlock);

        return true;
    }
    #endregion Environment

    #region Loop
    public override bool CustomUpdate()
    {
        // Stops when the base update declines. The scale is recomputed every update so growth
        // progress shows as it changes.
        if (!base.CustomUpdate())
        {
            return false;
        }

        //Scale update
        float growthScale = (entity as Flora).scale * (entity as Flora).GetGrowthProgress() * scaleFactor;

        //Set scale
        transform.localScale = new Vector3(growthScale, growthScale, growthScale);

        return true;
    }
    #endregion Loop
}
