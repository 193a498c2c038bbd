/*
 * Builds pooled crop objects for every tile of a plantable field and scales them to the field's
 * growth. CreatePlantables runs on creation and on FieldPlant. It releases the previous crops,
 * then lays a grid on each tile from the type's position spec, using seeded hash offsets so the
 * layout repeats. Crops are kept in a flat list, a transform list and a per-tile dictionary, with
 * vegCount as their count. ClearAllPlantables resets all four together. FieldHarvestTile hides one
 * tile's crops and plays the collect sound there, while CustomUpdate and OnEventStateChange
 * rescale the crops.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// Draws crops on a plantable field. The scale follows growth, and harvested tiles drop to zero
/// scale and are hidden until the next planting.
/// </summary>
public class PlantableFieldRender : StructureRender
{
	private int NUM_EARS_FIELD = 4;

	private PlantableField field;

	[Header("audio")]
	[SoundGroup]
	public string vegFarmerCollectSFX;

	private List<PlantableFieldPlantableRender> plantables = new List<PlantableFieldPlantableRender>();

	/// <summary>
	/// Keyed by tile coord through the ID comparer. Each rebuild replaces a tile's list.
	/// </summary>
	private Dictionary<FloorIntVector2, List<PlantableFieldPlantableRender>> plantablesDict = new Dictionary<FloorIntVector2, List<PlantableFieldPlantableRender>>(FloorIntVector2IDComparer.instance);

	/// <summary>
	/// Matches plantableTransforms.Count after a rebuild, and the rescale loops use it as their
	/// bound.
	/// </summary>
	private int vegCount;

	private List<Transform> plantableTransforms = new List<Transform>();

	/// <summary>
	/// Growth value last applied to the scales. CustomUpdate stores its remapped growth here, while
	/// OnCreation and OnEventStateChange store raw growth.
	/// </summary>
	private float lastGrowth;

	private float offset = 0.2f;

	private List<FloorIntVector2> offsetDirs = new List<FloorIntVector2>
	{
		new FloorIntVector2(-1, -1),
		new FloorIntVector2(1, -1),
		new FloorIntVector2(-1, 1),
		new FloorIntVector2(1, 1)
	};

	public override void OnCreation(Entity vegetableField)
	{
		base.OnCreation(vegetableField);
		field = (vegetableField as PlantableField);
		CreatePlantables();
		float growth = field.GetGrowth();
		// Width and depth scale with growth squared and height scales linearly, so crops get tall
		// before they get wide. Growth 0.5 gives (0.25, 0.5, 0.25).
		float growthSquared = growth * growth;
		Vector3 localScale = new Vector3(growthSquared, growth, growthSquared);
		// At creation every crop gets the raw growth scale, with no per-crop random factor.
		int index = vegCount;
		while (index-- > 0)
		{
			plantableTransforms[index].localScale = localScale;
		}
		lastGrowth = growth;
	}

	public override void Reset()
	{
		ClearAllPlantables();
		base.Reset();
	}

	protected override void OnStartDestruction(bool isUnderConstruction, bool isStarting)
	{
		base.OnStartDestruction(isUnderConstruction, isStarting);
	}

	protected override void OnCompleteDestruction()
	{
		base.OnCompleteDestruction();
	}

	/// <summary>
	/// Hides every crop on the tile and returns the world position of the last one, which is where
	/// the harvest sound plays. An unknown tile, or one with an empty list, returns Vector3.zero.
	/// Hidden crops stay in the lists until the next ClearAllPlantables.
	/// </summary>
	public Vector3 ClearPlantables(FloorIntVector2 coord)
	{
		Vector3 result = Vector3.zero;
		if (plantablesDict.TryGetValue(coord, out var value))
		{
			foreach (PlantableFieldPlantableRender plantable in value)
			{
				// Zero scale as well as inactive, so any later rescale leaves these crops
				// invisible.
				plantable.transform.localScale = Vector3.zero;
				plantable.gameObject.SetActive(value: false);
				result = plantable.transform.position;
			}
		}
		return result;
	}

	private void ClearAllPlantables()
	{
		int index = plantables.Count;
		while (index-- > 0)
		{
			// Returns each crop to the pool as a sub-asset, in reverse order.
			ResourceSingleton<AssetPoolManager>.Instance.ResetSubAssetItem<PlantableFieldPlantableRender>(plantables[index]);
		}
		plantables.Clear();
		plantableTransforms.Clear();
		plantablesDict.Clear();
		vegCount = 0;
	}

	private void CreatePlantables()
	{
		// Clearing comes first, so a field without occupier data ends up with no crops at all.
		ClearAllPlantables();
		if (field.occupierData == null || field.occupierData.mainBaseLayer == null)
		{
			return;
		}
		PlantableFieldPlantableRenderPositionSpec plantableFieldPlantablePositionSpec = ResourceSingleton<GlobalAssetManager>.Instance.GetPlantableFieldPlantablePositionSpec((int)field.typeId);
		List<FloorTileLayer> additionalBaseLayers = field.occupierData.additionalBaseLayers;
		FloorIntVector2 rotation = field.occupierData.rotation;
		for (int i = 0; i < additionalBaseLayers.Count; i++)
		{
			FloorTileLayer floorTileLayer = additionalBaseLayers[i];
			// Shared scratch set, cleared for each tile. It collects the sides whose neighbour is
			// a plantable field of the same building.
			ReusableData.tempDirectionHash.Clear();
			foreach (FloorIntVector2 direction in FloorIntVector2.GetDirections())
			{
				FloorTileLayer landLayer = Game.instance.floorData.GetLandLayer(floorTileLayer.coord + direction);
				if (landLayer != null && landLayer.HasOccupier<PlantableField>(out var occupier) && occupier.parentBuilding == field.parentBuilding)
				{
					ReusableData.tempDirectionHash.Add(direction);
				}
			}
			int cutCorner = -1;
			// Corners are cut only when exactly two sides have same-building neighbours. The pairs
			// N+E, N+W, S+E and S+W map to 1 to 4. Opposite pairs such as N+S leave -1, so no grid
			// cell is skipped.
			if (plantableFieldPlantablePositionSpec.doesCutCorners && ReusableData.tempDirectionHash.Count == 2)
			{
				if (ReusableData.tempDirectionHash.Contains(FloorIntVector2.NORTH) && ReusableData.tempDirectionHash.Contains(FloorIntVector2.EAST))
				{
					cutCorner = 1;
				}
				else if (ReusableData.tempDirectionHash.Contains(FloorIntVector2.NORTH) && ReusableData.tempDirectionHash.Contains(FloorIntVector2.WEST))
				{
					cutCorner = 2;
				}
				else if (ReusableData.tempDirectionHash.Contains(FloorIntVector2.SOUTH) && ReusableData.tempDirectionHash.Contains(FloorIntVector2.EAST))
				{
					cutCorner = 3;
				}
				else if (ReusableData.tempDirectionHash.Contains(FloorIntVector2.SOUTH) && ReusableData.tempDirectionHash.Contains(FloorIntVector2.WEST))
				{
					cutCorner = 4;
				}
			}
			// Replaces any earlier list for this tile. Crops added below go into both this list
			// and the flat lists.
			List<PlantableFieldPlantableRender> tilePlantables = (plantablesDict[floorTileLayer.coord] = new List<PlantableFieldPlantableRender>());
			bool isPumpkinHarvest = ResourceSingleton<ProjectRomeSettings>.Instance.isPumpkinHarvest;
			for (int j = 0; j < plantableFieldPlantablePositionSpec.numPerTile.x; j++)
			{
				for (int k = 0; k < plantableFieldPlantablePositionSpec.numPerTile.y; k++)
				{
					// The cut cell for each case: 1 skips (0,0), 2 skips (last x, 0), 3 skips (0,
					// last y) and 4 skips (last x, last y).
					if (cutCorner == 1 && j == 0 && k == 0)
					{
						continue;
					}
					if (cutCorner == 2 && j == plantableFieldPlantablePositionSpec.numPerTile.x - 1 && k == 0)
					{
						continue;
					}
					if (cutCorner == 3 && j == 0 && k == plantableFieldPlantablePositionSpec.numPerTile.y - 1)
					{
						continue;
					}
					if (cutCorner == 4 && j == plantableFieldPlantablePositionSpec.numPerTile.x - 1 && k == plantableFieldPlantablePositionSpec.numPerTile.y - 1)
					{
						continue;
					}
					PlantableFieldPlantableRender subAssetItem = ResourceSingleton<AssetPoolManager>.Instance.GetSubAssetItem<PlantableFieldPlantableRender>((int)ResourceSingleton<GlobalAssetManager>.Instance.subAssetTypeDict[typeof(PlantableFieldPlantableRender)], (int)field.typeId);
					if (subAssetItem == null)
					{
						// A null from the pool ends only the inner k loop. The next j column still
						// tries to get crops.
						break;
					}
					int plantTypeIndex = field.plantTypeIndex;
					// Vegetable_Farm fields with the pumpkin-harvest setting on always show
					// variant index 3.
					if (field.parentBuilding != null && field.parentBuilding.typeId == BuildingID.Vegetable_Farm && ResourceSingleton<ProjectRomeSettings>.Instance.isPumpkinHarvest)
					{
						plantTypeIndex = 3;
					}
					if (subAssetItem.subGrps != null && subAssetItem.subGrps.Length > 0)
					{
						foreach (GameObject gameObject in subAssetItem.subGrps)
						{
							gameObject.SetActive(value: false);
						}
						// An index beyond the available sub-groups falls back to sub-group 0, so
						// one variant is always shown.
						if (plantTypeIndex < subAssetItem.subGrps.Length)
						{
							subAssetItem.subGrps[plantTypeIndex].SetActive(value: true);
						}
						else
						{
							subAssetItem.subGrps[0].SetActive(value: true);
						}
					}
					subAssetItem.Activate(GameRender.instance.floorRender.structures);
					// After a FieldPlant rebuild, crops stay at zero scale until CustomUpdate or
					// OnEventStateChange rescales them.
					subAssetItem.transform.localScale = Vector3.zero;
					FloorIntVector2 coord = floorTileLayer.coord;
					// The seed is the field uid plus the running crop count, so each crop gets the
					// same jitter and yaw when rebuilt in the same order.
					GameRender.instance.xxHash.SetSeed(field.uid + vegCount);
					Vector3 position = default(Vector3);
					if (plantableFieldPlantablePositionSpec.isContinuous)
					{
						// Continuous layout puts cell centres at (2j+1)/(2n). With n = 2 that is
						// 0.25 and 0.75, before random jitter is added.
						position.x = coord.x + (j * 2 + 1) / (float)(plantableFieldPlantablePositionSpec.numPerTile.x * 2) + GameRender.instance.xxHash.Range(-plantableFieldPlantablePositionSpec.randomOffsetRange.x, plantableFieldPlantablePositionSpec.randomOffsetRange.x);
						// Positions in the lower half of the tile gain centreOffset and those in
						// the upper half lose it. A positive offset therefore pulls crops towards
						// the tile centre.
						if (position.x % 1f < 0.5f)
						{
							// North/south rotation uses centreOffset.x on the x axis; other
							// rotations swap the components.
							position.x += ((rotation == FloorIntVector2.NORTH || rotation == FloorIntVector2.SOUTH) ? plantableFieldPlantablePositionSpec.centreOffset.x : plantableFieldPlantablePositionSpec.centreOffset.y);
						}
						else
						{
							position.x -= ((rotation == FloorIntVector2.NORTH || rotation == FloorIntVector2.SOUTH) ? plantableFieldPlantablePositionSpec.centreOffset.x : plantableFieldPlantablePositionSpec.centreOffset.y);
						}
						position.z = coord.y + (k * 2 + 1) / (float)(plantableFieldPlantablePositionSpec.numPerTile.y * 2) + GameRender.instance.xxHash.Range(-plantableFieldPlantablePositionSpec.randomOffsetRange.y, plantableFieldPlantablePositionSpec.randomOffsetRange.y);
						if (position.z % 1f < 0.5f)
						{
							position.z += ((rotation == FloorIntVector2.NORTH || rotation == FloorIntVector2.SOUTH) ? plantableFieldPlantablePositionSpec.centreOffset.y : plantableFieldPlantablePositionSpec.centreOffset.x);
						}
						else
						{
							position.z -= ((rotation == FloorIntVector2.NORTH || rotation == FloorIntVector2.SOUTH) ? plantableFieldPlantablePositionSpec.centreOffset.y : plantableFieldPlantablePositionSpec.centreOffset.x);
						}
					}
					else
					{
						// Spaced layout divides the tile into n+1 gaps, so n = 2 gives centres at
						// 1/3 and 2/3.
						position.x = coord.x + (j + 1) / (float)(plantableFieldPlantablePositionSpec.numPerTile.x + 1) + GameRender.instance.xxHash.Range(-plantableFieldPlantablePositionSpec.randomOffsetRange.x, plantableFieldPlantablePositionSpec.randomOffsetRange.x);
						position.z = coord.y + (k + 1) / (float)(plantableFieldPlantablePositionSpec.numPerTile.y + 1) + GameRender.instance.xxHash.Range(-plantableFieldPlantablePositionSpec.randomOffsetRange.y, plantableFieldPlantablePositionSpec.randomOffsetRange.y);
					}
					FloorRender.SetLayerHeight(subAssetItem.transform, position, floorTileLayer);
					// Yaw continues drawing from the same seeded hash, so it also repeats across
					// rebuilds.
					subAssetItem.transform.localRotation = Quaternion.Euler(new Vector3(0f, GameRender.instance.xxHash.Range(0, 360)));
					plantables.Add(subAssetItem);
					tilePlantables.Add(subAssetItem);
					plantableTransforms.Add(subAssetItem.transform);
					vegCount++;
				}
			}
		}
	}

	public override bool ProcessEvent(EntityEvent entityEvent)
	{
		if (!base.ProcessEvent(entityEvent))
		{
			switch (entityEvent.type)
			{
			case EntityEvent.Type.FieldPlant:
				CreatePlantables();
				return true;
			case EntityEvent.Type.FieldHarvestTile:
			{
				Vector3 harvestPosition = ClearPlantables((entityEvent as FieldHarvestTileEvent).coord);
				// The sound plays at the hidden crop's position, scaled by the game's audio speed.
				MasterAudio.PlaySound3DAtVector3AndForget(vegFarmerCollectSFX, harvestPosition, 1f, CoreManager.instance.GetAudioGameSpeed());
				return true;
			}
			case EntityEvent.Type.StructureDestructionComplete:
				OnCompleteDestruction();
				return true;
			}
		}
		return false;
	}

	protected override void OnEventStateChange()
	{
		base.OnEventStateChange();
		GameRender.instance.xxHash.SetSeed(field.uid + Game.instance.gameTick);
		int count = plantables.Count;
		float growth = field.GetGrowth();
		float growthSquared = growth * growth;
		Vector3 scale = new Vector3(growthSquared, growth, growthSquared);
		for (int i = 0; i < count; i++)
		{
			Transform transform = plantableTransforms[i];
			// Reseeding with uid + i gives each crop a fixed factor between 0.75 and 1 on every
			// call. For growth 0.5 and factor 0.8 the scale is (0.2, 0.4, 0.2).
			GameRender.instance.xxHash.SetSeed(field.uid + i);
			transform.localScale = scale * GameRender.instance.xxHash.Range(0.75f, 1f);
			transform.localRotation = Quaternion.Euler(new Vector3(0f, GameRender.instance.xxHash.Range(0, 360)));
		}
		lastGrowth = growth;
	}

	public override bool CustomUpdate()
	{
		if (base.CustomUpdate())
		{
			// Maps growth 0..1 onto 0.2..1, so visible crops are at least 20% size. Growth 0.5
			// becomes 0.6.
			float growth = field.GetGrowth() * 0.8f + 0.2f;
			// Rescales only when growth rises by more than 0.002, so falls are ignored. The
			// uniform scale replaces the per-crop factors set in OnEventStateChange.
			if (growth - lastGrowth > 0.002f)
			{
				float growthSquared = growth * growth;
				Vector3 localScale = new Vector3(growthSquared, growth, growthSquared);
				int index = vegCount;
				// Every crop is rescaled; harvested ones stay hidden, as they are inactive until
				// the next planting.
				while (index-- > 0)
				{
					plantableTransforms[index].localScale = localScale;
				}
				lastGrowth = growth;
			}
			return true;
		}
		return false;
	}
}
