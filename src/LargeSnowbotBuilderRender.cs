/*
 * Copies the forestry render's tree selection: the tree id comes from forestry production data, or
 * is cypress while TEMPORARY, and BuildingChangeFlora events go to OnChangeTree, whose empty body
 * leaves the model unchanged.
 */
using UnityEngine;

public class LargeSnowbotBuilderRender : BuildingRender {

	// Base Methods

	public override void OnCreation(Entity entity) {
		base.OnCreation(entity);
		if (building.state != Building.State.TEMPORARY) {

			BuildingProductionForestryData bpfd = building.productionData as BuildingProductionForestryData;
			OnChangeTree(bpfd.currentTreeTypeId);
		} else {
			OnChangeTree(FloraID.CYPRESS_TREE);
		}
	}

	private void OnChangeTree(FloraID treeTypeId) {
	}

	public override bool ProcessEvent(EntityEvent entityEvent) {
		if (!base.ProcessEvent(entityEvent)) {
			switch (entityEvent.type) {
			case EntityEvent.Type.BuildingChangeFlora:
				OnChangeTree((FloraID)entityEvent.targetInt);
				return true;
			}
		}
		return false;
	}
}
