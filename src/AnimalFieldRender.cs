/*
 * Draws pooled fence posts around the open edges of an animal field's tiles. Creation and a
 * StructureRefresh event both rebuild the posts. A rebuild returns the old posts to the pool, then
 * walks the field's occupied tiles and its temp tiles. Each tile side that does not face another
 * field of the same parent building gets three posts. Reset hands the tracked posts back to the
 * pool before the base reset runs.
 */
using System;
using System.Collections.Generic;

public class AnimalFieldRender : StructureRender
{
	/// <summary>
	/// Every post this render holds from the pool. Only ClearFences empties it, after releasing
	/// each entry.
	/// </summary>
	private List<FieldPostRender> fencePosts = new List<FieldPostRender>();

	private AnimalField animalField;

	public override void OnCreation(Entity field)
	{
		base.OnCreation(field);
		animalField = field as AnimalField;
		RefreshFences();
	}

	public override void Reset()
	{
		ClearFences();
		base.Reset();
	}

	/// <summary>
	/// Empty, so the base ground placement and rotation never run for this render. Posts get world
	/// positions computed per tile instead.
	/// </summary>
	protected override void OnPositionUpdated()
	{
	}

	private void ClearFences()
	{
		int index = fencePosts.Count;
		// Walks backwards, returning each post to the pool, and then drops the references.
		while (index-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem<FieldPostRender>(fencePosts[index]);
		}
		fencePosts.Clear();
	}

	private void RefreshFences()
	{
		CreateFences(isTriggerNeighbours: false);
	}

	protected virtual void CreateFences(bool isTriggerNeighbours = true)
	{
		// Rebuilds only when all of these hold: a parent building exists, there is occupier or
		// temp data, and every data set present has a main base layer. If the guard fails, the
		// posts already placed are left untouched.
		if (!(animalField.parentBuilding == null) && (animalField.occupierData != null || animalField.tempOccupierData != null) && (animalField.occupierData == null || !(animalField.occupierData.mainBaseLayer == null)) && (animalField.tempOccupierData == null || !(animalField.tempOccupierData.mainBaseLayer == null)))
		{
			// Clearing first keeps repeated refreshes from stacking duplicate posts.
			ClearFences();
			if (animalField.occupierData != null)
			{
				for (int i = 0; i < animalField.occupierData.additionalBaseLayers.Count; i++)
				{
					FloorTileLayer floorTileLayer = animalField.occupierData.additionalBaseLayers[i];
					List<FloorTileLayer> neighbours = floorTileLayer.GetNeighbours();
					// GetDirection(0..3) supplies the four sides of the tile.
					for (int j = 0; j < 4; j++)
					{
						FloorIntVector2 direction = FloorIntVector2.GetDirection(j);
						// The entry field's entry tile leaves out the one side facing the parent
						// building's rotation, which leaves a gap in the fence.
						if (!animalField.isEntryField || !(floorTileLayer.coord == animalField.entryFieldCoord) || !(direction == animalField.parentBuilding.occupierData.rotation))
						{
							ParseLayerForFences(floorTileLayer, direction, neighbours);
						}
					}
				}
			}
			// With no temp data, only the fences for the occupied tiles are built.
			if (animalField.tempOccupierData == null)
			{
				return;
			}
			for (int k = 0; k < animalField.tempOccupierData.additionalBaseLayers.Count; k++)
			{
				FloorTileLayer floorTileLayer2 = animalField.tempOccupierData.additionalBaseLayers[k];
				List<FloorTileLayer> neighbours2 = floorTileLayer2.GetNeighbours();
				for (int l = 0; l < 4; l++)
				{
					FloorIntVector2 direction2 = FloorIntVector2.GetDirection(l);
					// Same gap rule as above, but compared against the building's temp rotation.
					if (!animalField.isEntryField || !(floorTileLayer2.coord == animalField.entryFieldCoord) || !(direction2 == animalField.parentBuilding.tempOccupierData.rotation))
					{
						ParseLayerForFences(floorTileLayer2, direction2, neighbours2);
					}
				}
			}
		}
	}

	/// <summary>
	/// An edge stays open unless the neighbour one step along dir holds an AnimalField of the same
	/// parent building. The prepared occupier is checked only when the actual occupier is missing
	/// or is not a custom field.
	/// </summary>
	private void ParseLayerForFences(FloorTileLayer layer, FloorIntVector2 dir, List<FloorTileLayer> neighbours)
	{
		bool isOpenEdge = true;
		for (int index = neighbours.Count - 1; index >= 0; index--)
		{
			FloorTileLayer floorTileLayer = neighbours[index];
			// Only the neighbour whose offset equals dir is relevant.
			if (floorTileLayer.coord - layer.coord != dir)
			{
				continue;
			}
			if (floorTileLayer.occupier != null && floorTileLayer.occupier.Is(Structure.Category.Custom_Field))
			{
				if (floorTileLayer.occupier is AnimalField animalField && animalField.parentBuilding == this.animalField.parentBuilding)
				{
					isOpenEdge = false;
				}
			}
			else if (floorTileLayer.preparedOccupier != null && floorTileLayer.preparedOccupier.Is(Structure.Category.Custom_Field) && floorTileLayer.preparedOccupier is AnimalField preparedAnimalField && preparedAnimalField.parentBuilding == this.animalField.parentBuilding)
			{
				isOpenEdge = false;
			}
		}
		float postSpacing = 0.33f;
		if (!isOpenEdge)
		{
			return;
		}
		// Three posts per open edge, at i = -1, 0 and 1 along the side.
		for (int i = -1; i <= 1; i++)
		{
			// The pool is asked for CowFieldPostRender in every subclass.
			FieldPostRender post = ResourceSingleton<AssetPoolManager>.Instance.Get<CowFieldPostRender>();
			post.Activate(base.transform);
			// Seeding from the tile coord and post index gives each post the same yaw on every
			// rebuild. For coord (2,5) and i = 1 the seed is 2000 + 5 + 7 = 2012.
			GameRender.instance.rndGen = new Random(layer.coord.x * 1000 + layer.coord.y + i * 7);
			int y = GameRender.instance.rndGen.Next(0, 360);
			UnityEngine.Vector3 eulerAngles = post.transform.rotation.eulerAngles;
			eulerAngles.y = y;
			post.transform.rotation = UnityEngine.Quaternion.Euler(eulerAngles);
			float edgeOffsetX = dir.x * postSpacing;
			float edgeOffsetY = dir.y * postSpacing;
			// Example for dir (1,0) and coord (2,5): x is 2.5 + 0.33 = 2.83 for all three posts. z
			// is 5.5 + i*0.33, giving 5.17, 5.5 and 5.83. The posts line up along that side, 0.33
			// from the tile centre.
			UnityEngine.Vector3 position = new UnityEngine.Vector3(layer.coord.x + 0.5f + i * postSpacing * dir.y + edgeOffsetX, 0f, layer.coord.y + 0.5f + i * postSpacing * dir.x + edgeOffsetY);
			position.y = FloorRender.GetLayerHeight(position, layer);
			post.transform.position = position;
			fencePosts.Add(post);
		}
	}

	public override bool ProcessEvent(EntityEvent entityEvent)
	{
		// Rebuilds only for StructureRefresh events that the base did not already handle.
		if (!base.ProcessEvent(entityEvent) && entityEvent.type == EntityEvent.Type.StructureRefresh)
		{
			RefreshFences();
			return true;
		}
		return false;
	}
}
