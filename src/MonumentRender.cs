/*
 * Shows xmasPresentsGrp only when the isXmas setting is true; a render with no group assigned
 * skips this.
 */
using UnityEngine;

public class MonumentRender : BuildingRender {
	// Public Fields

	public GameObject xmasPresentsGrp;

	// Base Methods

	public override void OnCreation(Entity entity) {
		base.OnCreation(entity);
		if (xmasPresentsGrp != null) {
			xmasPresentsGrp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.isXmas);
		}
	}
}
