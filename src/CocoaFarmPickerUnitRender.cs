/*
 * Shows the pods object while the unit's isCarryingRawMaterial flag is set. It is refreshed on
 * creation and on each UnitToggleRawMaterial event, and Reset hides it.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class CocoaFarmPickerUnitRender : UnitRender {
	[Header("Custom")]
	public GameObject pods;
    public override void OnCreation(Entity entity) {
        base.OnCreation(entity);
        RefreshRawMaterials();
    }

    public override void Reset() {
	    base.Reset();
	    pods.SetActive(false);
    }

    private void RefreshRawMaterials() {
	    // The as cast yields null for an entity that is not a CocoaFarmPickerUnit, and the member
	    // access then throws.
	    bool isOn = (entity as CocoaFarmPickerUnit).isCarryingRawMaterial;
	    Debug.LogFormat("CocoaFarmPickerUnitRender.RefreshRawMaterials - isOn: {0}", isOn);
	    pods.SetActive(isOn);
    }

    public override bool ProcessEvent(EntityEvent entityEvent) {
        if (!base.ProcessEvent(entityEvent)) {
            switch (entityEvent.type) {
                case EntityEvent.Type.UnitToggleRawMaterial:
                    RefreshRawMaterials();
                    return true;
            }
        }
        return false;
    }
}
