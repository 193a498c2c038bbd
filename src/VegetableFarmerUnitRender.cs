/*
 * Shows the item a vegetable farmer unit is carrying and plays its seeding and harvesting particle
 * effects. The carried item is chosen from one of two arrays of object groups: a global
 * pumpkin-harvest flag picks the array, and the unit's raw material index picks the group within
 * it. Entity events trigger a refresh of the carried item and switch the effects on or off. A
 * running effect is registered with GameRender and deregistered when stopped.
 */
using System;
using UnityEngine;

public class VegetableFarmerUnitRender : UnitRender
{
    [Header("Custom")]
    public GameObject[] defaultFarmedItemGrps;
    public GameObject[] pumpkinFarmedItemGrps;
    public ParticleSystem seedingVFX;
    public ParticleSystem harvestingVFX;

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        RefreshRawMaterials();
    }

    public override void Reset()
    {
        base.Reset();

        foreach (GameObject fruitGrp in defaultFarmedItemGrps)
        {
            fruitGrp.SetActive(false);
        }

        foreach (GameObject fruitGrp in pumpkinFarmedItemGrps)
        {
            fruitGrp.SetActive(false);
        }
    }

    /// <summary>
    /// Hides every group in both arrays, then enables only the selected group, and only while the
    /// unit is carrying. rawMaterialIndex must lie within the chosen array's bounds even when
    /// nothing is carried, because the element is always accessed.
    /// </summary>
    void RefreshRawMaterials()
    {
        foreach (GameObject fruitGrp in defaultFarmedItemGrps)
        {
            fruitGrp.SetActive(false);
        }

        foreach (GameObject fruitGrp in pumpkinFarmedItemGrps)
        {
            fruitGrp.SetActive(false);
        }

        Unit newUnit = entity as Unit;

        if (ResourceSingleton<ProjectRomeSettings>.Instance.isPumpkinHarvest)
        {
            pumpkinFarmedItemGrps[newUnit.rawMaterialIndex].SetActive(newUnit.isCarryingRawMaterial);
        }
        else
        {
            defaultFarmedItemGrps[newUnit.rawMaterialIndex].SetActive(newUnit.isCarryingRawMaterial);
        }

    }

    /// <summary>
    /// Registration and playback are paired, so GameRender only tracks the effect while it is
    /// playing.
    /// </summary>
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

                // A targetInt of 1 turns the effect on; any other value turns it off.
                ToggleSeeding(entityEvent.targetInt == 1);

                break;

            case EntityEvent.Type.UnitFarmerToggleHarvesting:
            
                ToggleHarvest(entityEvent.targetInt == 1);

                break;

        }

        // The seeding and harvesting cases break out to this line, so they return false after
        // acting; only a raw material refresh returns true.
        return false;
    }



}
