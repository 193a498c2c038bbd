/*
 * Shows the item a wheat farmer unit is carrying and plays its seeding and harvesting particle
 * effects. If the unit carries a specific item type, a copy of that item's prefab is instantiated
 * under rawMaterialHolder and kept in rawMaterial; otherwise a default group is shown. When the
 * unit stops carrying, the group is hidden and the copy is destroyed, and Reset does the same.
 * Entity events trigger a refresh and switch the effects, each of which is registered with
 * GameRender while it plays.
 */
using System;
using UnityEngine;

public class WheatFarmerUnitRender : UnitRender
{
    [Header("Custom")]
    public Transform rawMaterialHolder;
    public GameObject defaultRawMaterialGrp;
    public ParticleSystem seedingVFX;
    public ParticleSystem harvestingVFX;

    /// <summary>
    /// Holds the instantiated copy of the carried item's prefab, so it can be destroyed later.
    /// </summary>
    private GameObject rawMaterial;

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);
        RefreshRawMaterials();
    }

    public override void Reset()
    {
        base.Reset();

        if (defaultRawMaterialGrp != null)
        {
            defaultRawMaterialGrp.SetActive(false);
        }

        if (rawMaterial != null)
        {
            Destroy(rawMaterial.gameObject);
        }
    }

    private void ToggleSeeding(bool isOn)
    {
        if (isOn)
        {
            GameRender.instance.RegisterParticleEffect(seedingVFX);
            seedingVFX.Play();
        }
        else
        {
            GameRender.instance.DeregisterParticleEffect(seedingVFX);
            seedingVFX.Stop();
        }
    }

    private void ToggleHarvest(bool isOn)
    {
        if (isOn)
        {
            GameRender.instance.RegisterParticleEffect(harvestingVFX);
            harvestingVFX.Play();
        }
        else
        {
            GameRender.instance.DeregisterParticleEffect(harvestingVFX);
            harvestingVFX.Stop();
        }
    }

    /// <summary>
    /// Has three outcomes: carrying a specific item spawns its prefab, carrying with no item type
    /// shows the default group, and not carrying removes both.
    /// </summary>
    void RefreshRawMaterials()
    {
        Unit newUnit = entity as Unit;

        if (newUnit.isCarryingRawMaterial)
        {
            // An item type of _NONE means there is no prefab to spawn, so the default group stands
            // in for the carried item.
            if (unit.carryingRawMaterialItemTypeId != ItemID._NONE)
            {
                GameObject prefab = PrefabManager.instance.GetPrefab(unit.carryingRawMaterialItemTypeId).gameObject;
                if (prefab == null)
                {
                    return;
                }

                // After parenting the copy, its local position and rotation are zeroed, which
                // snaps it to the holder's origin whatever its world pose was.
                rawMaterial = Instantiate(prefab, rawMaterialHolder, true);
                rawMaterial.transform.localPosition = Vector3.zero;
                rawMaterial.transform.localRotation = Quaternion.identity;
                
            }
            else
            {
                if (defaultRawMaterialGrp != null)
                {
                    defaultRawMaterialGrp.SetActive(true);
                }
            }
        }
        else
        {
            if (defaultRawMaterialGrp != null)
            {
                defaultRawMaterialGrp.SetActive(false);
            }

            if (rawMaterial != null)
            {
                Destroy(rawMaterial.gameObject);
            }
        }
    }

    public override bool ProcessEvent(EntityEvent entityEvent)
    {
        if (base.ProcessEvent(entityEvent))
            return true;

        switch (entityEvent.type)
        {
            case EntityEvent.Type.UnitToggleRawMaterial:
                RefreshRawMaterials();
                return true;

            case EntityEvent.Type.UnitFarmerToggleSeeding:

                // A targetInt of 1 starts the seeding effect; any other value stops it.
                ToggleSeeding(entityEvent.targetInt == 1);

                break;

            case EntityEvent.Type.UnitFarmerToggleHarvesting:
            
                ToggleHarvest(entityEvent.targetInt == 1);

                break;

        }

        // Only UnitToggleRawMaterial reports true. The seeding and harvesting cases act and then
        // fall through to here.
        return false;
    }



}
