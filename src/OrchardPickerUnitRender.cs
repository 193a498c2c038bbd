/*
 * Shows an orchard picker whose apples model matches whether the unit carries raw material. This
 * is checked on creation and on each raw-material toggle event, and Reset hides the apples.
 */
using System;
using UnityEngine;

public class OrchardPickerUnitRender : UnitRender {

    [Header("Custom")]
    public GameObject apples;

    public override void OnCreation(Entity entity) {
        base.OnCreation(entity);

        RefreshRawMaterials();
    }

    public override void Reset() {
        base.Reset();

        apples.SetActive(false);
    }
    
    private void RefreshRawMaterials() {
        bool isCarryingRawMaterial = (entity as OrchardPickerUnit).isCarryingRawMaterial;

        apples.SetActive(isCarryingRawMaterial);
    }
    
    #region Events
    public override bool ProcessEvent(EntityEvent entityEvent) {
        if (!base.ProcessEvent(entityEvent)) {
            // Returns true only for the toggle event that the base left unhandled.
            if (entityEvent.type == EntityEvent.Type.UnitToggleRawMaterial) {
                RefreshRawMaterials();
                return true;
            }
        }

        return false;
    }
    #endregion
}
