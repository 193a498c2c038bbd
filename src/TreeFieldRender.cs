/*
 * Places one pooled tree on each tile of a tree field. A tree's fruit shows only when the field is
 * fully grown and its parent building exists and is no longer under construction. Destruction
 * hooks forward to every tree. State changes and construction completion recompute the fruit.
 * Reset returns every tree to the pool before the base reset.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreeFieldRender : StructureRender
{
	private TreeField field;

	private List<TreeFieldTreeRender> trees = new List<TreeFieldTreeRender>();

	public override void OnCreation(Entity treeField)
	{
		// Trees are created before base.OnCreation because its InstantRefresh can call the
		// destruction hooks, which loop over trees.
		field = treeField as TreeField;
		CreateTrees();
		base.OnCreation(treeField);
		RefreshFruitState();
	}

	public override void Reset()
	{
		int treeIndex = trees.Count;
		while (treeIndex-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetSubAssetItem<TreeFieldTreeRender>(trees[treeIndex]);
		}
		trees.Clear();
		base.Reset();
	}

	protected override void OnStartDestruction(bool isUnderConstruction, bool isStarting)
	{
		base.OnStartDestruction(isUnderConstruction, isStarting);
		foreach (TreeFieldTreeRender tree in trees)
		{
			tree.OnStartDestruction(isStarting);
		}
	}

	protected override void OnCompleteDestruction()
	{
		base.OnCompleteDestruction();
		foreach (TreeFieldTreeRender tree in trees)
		{
			tree.OnCompleteDestruction();
		}
	}

	private void CreateTrees()
	{
		if (field.occupierData == null || field.occupierData.mainBaseLayer == null)
		{
			return;
		}
		GameRender.instance.rndGen = new System.Random(field.occupierData.mainBaseLayer.coord.uid);
		List<FloorTileLayer> additionalBaseLayers = field.occupierData.additionalBaseLayers;
		TreeFieldTreeRenderPositionSpec treeFieldTreePositionSpec = ResourceSingleton<GlobalAssetManager>.Instance.GetTreeFieldTreePositionSpec((int)field.typeId);
		for (int i = 0; i < additionalBaseLayers.Count; i++)
		{
			FloorTileLayer floorTileLayer = additionalBaseLayers[i];
			TreeFieldTreeRender subAssetItem = ResourceSingleton<AssetPoolManager>.Instance.GetSubAssetItem<TreeFieldTreeRender>((int)ResourceSingleton<GlobalAssetManager>.Instance.subAssetTypeDict[typeof(TreeFieldTreeRender)], (int)field.typeId);
			subAssetItem.Activate(GameRender.instance.floorRender.structures);
			// Each tree uses four consecutive seeds, uid*20 + i*4 + 0..3, for scale, x, z and yaw.
			// For uid 3 and tile 1 these are 64, 65, 66 and 67.
			GameRender.instance.xxHash.SetSeed(field.uid * 20 + i * 4);
			// Uniform scale between minScale and maxScale. The default bounds of 1 and 1 give
			// exactly 1.
			subAssetItem.transform.localScale = Vector3.one * GameRender.instance.xxHash.Range(treeFieldTreePositionSpec.minScale, treeFieldTreePositionSpec.maxScale);
			FloorIntVector2 coord = floorTileLayer.coord;
			Vector3 position = default(Vector3);
			GameRender.instance.xxHash.SetSeed(field.uid * 20 + i * 4 + 1);
			// Tile centre plus jitter within ±centreOffsetRange on each axis.
			position.x = coord.x + 0.5f + GameRender.instance.xxHash.Range(-treeFieldTreePositionSpec.centreOffsetRange.x, treeFieldTreePositionSpec.centreOffsetRange.x);
			GameRender.instance.xxHash.SetSeed(field.uid * 20 + i * 4 + 2);
			position.z = coord.y + 0.5f + GameRender.instance.xxHash.Range(-treeFieldTreePositionSpec.centreOffsetRange.y, treeFieldTreePositionSpec.centreOffsetRange.y);
			FloorRender.SetLayerHeight(subAssetItem.transform, position, floorTileLayer);
			GameRender.instance.xxHash.SetSeed(field.uid * 20 + i * 4 + 3);
			subAssetItem.transform.localRotation = Quaternion.Euler(new Vector3(0f, GameRender.instance.xxHash.Range(0, 360)));
			trees.Add(subAssetItem);
		}
	}

	private void RefreshFruitState()
	{
		int treeIndex = trees.Count;
		while (treeIndex-- > 0)
		{
			// Fruit is off whenever the parent building is missing or under construction, whatever
			// the growth.
			trees[treeIndex].fruit.SetActive(field.parentBuilding != null && !field.parentBuilding.IsUnderConstruction() && field.IsFullyGrown());
		}
	}

	protected override void OnEventStateChange()
	{
		// Only the fruit is recomputed on a state change.
		RefreshFruitState();
	}

	public override bool ProcessEvent(EntityEvent entityEvent)
	{
		if (!base.ProcessEvent(entityEvent) && entityEvent.type == EntityEvent.Type.BuildingConstructionCompleted)
		{
			RefreshFruitState();
			return true;
		}
		return false;
	}
}
