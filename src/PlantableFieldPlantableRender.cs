/*
 * Pooled crop visual whose sub-groups the field render toggles to choose a variant.
 */
using UnityEngine;

public class PlantableFieldPlantableRender : AssetPoolItem
{
	public GameObject[] subGrps;
}
