/*
 * Shows either the sheep's eating or its sitting group, picked by a hash seeded with the entity
 * uid.
 */
using UnityEngine;

public class SheepRender: AnimalRender {
    [Header("Custom")]
	public GameObject sheepEatingGrp;
	public GameObject sheepSittingGrp;

	public override void OnCreation(Entity entity) {
		base.OnCreation (entity);

		GameRender.instance.xxHash.SetSeed (entity.uid);

		bool mode = GameRender.instance.xxHash.Range (0, 2) == 0;
		sheepEatingGrp.SetActive (!mode);
		sheepSittingGrp.SetActive (mode);
	}
}
