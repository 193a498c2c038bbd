/*
 * Shows one of four tree models on the forestry building and tints it through the shared
 * EntityRender.propertyBlock. OnCreation takes the first tree from the building's forestry
 * production data, or uses cypress while the building is TEMPORARY. ProcessEvent switches the tree
 * whenever a BuildingChangeFlora event arrives. Both paths end in OnChangeTree, which hides every
 * group, resets the property block, then enables the chosen group and pushes the block to that
 * group's trunk and foliage renderers.
 */
using System.Collections.Generic;
using UnityEngine;


public class ForestryRender : BuildingRender {
	// Public Fields

	[Header("Forestry - Cypress")]
	public GameObject cypressGrp;
	/// <summary>
	/// Trunk renderers get the block without a colour, while each foliage renderer gets its own
	/// _Color; the same pair of lists repeats for each species below.
	/// </summary>
	public List<MeshRenderer> cypressTrunkMeshRenderers;
	public List<MeshRenderer> cypressFoliageMeshRenderers;
	/// <summary>
	/// Material slot passed to SetPropertyBlock, so the override reaches only that material on a
	/// renderer with several materials.
	/// </summary>
	public int cypressFoliageMatIndex;
	public int cypressTrunkMatIndex;

	[Header("Forestry - Fir")]
	public GameObject firGrp;
	public List<MeshRenderer> firTrunkMeshRenderers;
	public List<MeshRenderer> firFoliageMeshRenderers;
	public int firFoliageMatIndex;
	public int firTrunkMatIndex;

	[Header("Forestry - Cactus")]
	public GameObject cactusGrp;
	public List<MeshRenderer> cactusTrunkMeshRenderers;
	public List<MeshRenderer> cactusFoliageMeshRenderers;
	public int cactusFoliageMatIndex;
	public int cactusTrunkMatIndex;

	[Header("Forestry - Gum")]
	public GameObject gumGrp;
	public List<MeshRenderer> gumTrunkMeshRenderers;
	public List<MeshRenderer> gumFoliageMeshRenderers;
	public int gumFoliageMatIndex;
	public int gumTrunkMatIndex;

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
		// All four groups are hidden first, so only the group of the matched case ends up visible;
		// the banana and coconut ids reach an empty case and leave every group hidden.
		cypressGrp.SetActive(false);
		firGrp.SetActive(false);
		cactusGrp.SetActive(false);
		gumGrp.SetActive(false);

		// The block is static and shared, so it is cleared to drop values left by the previous
		// caller.
		EntityRender.propertyBlock.Clear();
		EntityRender.propertyBlock.SetFloat("_EnvFactor", 0f);
		EntityRender.propertyBlock.SetFloat("_LightFactor", 1f);

		// Counts foliage renderers within the chosen group so each one gets a different colour
		// argument: with uid 40 and three renderers the calls receive 40, 41 and 42.
		int offsetI = 0;

		switch (treeTypeId) {
		case FloraID.CYPRESS_TREE: {
				cypressGrp.SetActive(true);
				// Trunks are written before _Color is set, so they carry only the env and light
				// factors; doing them after the foliage would give them the last foliage colour.
				foreach (MeshRenderer meshRenderer in cypressTrunkMeshRenderers) {
					meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, cypressTrunkMatIndex);
				}
				foreach (MeshRenderer meshRenderer in cypressFoliageMeshRenderers) {
					Color32 colour = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(building.uid + offsetI);
					EntityRender.propertyBlock.SetColor("_Color", colour);
					// Each renderer is written straight after its SetColor, so it keeps its own
					// colour even though the block is reused for the next one.
					meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, cypressFoliageMatIndex);
					offsetI++;
				}
			}
			break;
		case FloraID.FIR_TREE: {
				firGrp.SetActive(true);

				foreach (MeshRenderer meshRenderer in firTrunkMeshRenderers) {
					meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, firTrunkMatIndex);
				}
				foreach (MeshRenderer meshRenderer in firFoliageMeshRenderers) {
					Color32 colour = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(building.uid + offsetI);
					EntityRender.propertyBlock.SetColor("_Color", colour);
					meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, firFoliageMatIndex);
					offsetI++;
				}
			}
			break;
		case FloraID.CACTUS_TREE: {
				cactusGrp.SetActive(true);
				foreach (MeshRenderer meshRenderer in cactusTrunkMeshRenderers) {
					meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, cactusTrunkMatIndex);
				}
				foreach (MeshRenderer meshRenderer in cactusFoliageMeshRenderers) {
					Color32 colour = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(building.uid + offsetI);
					EntityRender.propertyBlock.SetColor("_Color", colour);
					meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, cactusFoliageMatIndex);
					offsetI++;
				}
			}
			break;
		case FloraID.PALM_TREE: {
				// The PALM_TREE id shows the gum group.
				gumGrp.SetActive(true);
				foreach (MeshRenderer meshRenderer in gumTrunkMeshRenderers) {
					meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, gumTrunkMatIndex);
				}
				foreach (MeshRenderer meshRenderer in gumFoliageMeshRenderers) {
					Color32 colour = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(building.uid + offsetI);
					EntityRender.propertyBlock.SetColor("_Color", colour);
					meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, gumFoliageMatIndex);
					offsetI++;
				}
			}
			break;
		case FloraID.zzz_BANANA_TREE:
		case FloraID.zzz_COCONUT_TREE: {
			}
			break;
		}
	}

	public override bool ProcessEvent(EntityEvent entityEvent) {
		if (!base.ProcessEvent(entityEvent)) {
			switch (entityEvent.type) {
			case EntityEvent.Type.BuildingChangeFlora:
				// The event carries the FloraID as an integer in targetInt.
				OnChangeTree((FloraID)entityEvent.targetInt);
				return true;
			}
		}
		return false;
	}
}
