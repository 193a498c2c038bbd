/*
 * Shows either the eating or the sitting group of an animal view, picked by a hash seeded with the
 * entity uid.
 */
using UnityEngine;

public class CowRender: AnimalRender {
    [Header("Custom")]
	public GameObject eatingGrp;
	public GameObject sittingGrp;

	public override void OnCreation(Entity entity) {
		base.OnCreation (entity);

		GameRender.instance.xxHash.SetSeed (entity.uid);

		bool mode = GameRender.instance.xxHash.Range (0, 2) == 0;
		eatingGrp.SetActive (!mode);
		sittingGrp.SetActive (mode);
	}
}
