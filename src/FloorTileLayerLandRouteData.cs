/*
 * Saves and restores the land route state of one floor tile layer. Serialise writes the route
 * type, neighbour status, rotation, speed multiplier, path directions and road uids directly from
 * the layer. Deserialise reads them in the same order into the pp fields. OnPostDeserialise later
 * copies those fields onto the layer and resolves each road uid to a LandRoute through
 * Game.instance.
 */
using System.Collections.Generic;

/// <summary>
/// Saves the land route (path or road) state of its layer: the route type, the drawn neighbour
/// shape, the path directions, the speed multiplier and the land routes running over it. On
/// load the values are handed back to the layer in OnPostDeserialise.
/// </summary>
public class FloorTileLayerLandRouteData : FloorTileLayerDataComponent
{
	/// <summary>
	/// Starts at -1. OnPostDeserialise leaves the layer untouched while this value is negative.
	/// </summary>
	private int ppLandRouteTypeId = -1;

	private int ppNeighbourStatus;

	private int ppNeighbourRotation;

	private float ppSpeedMultiplier = 1f;

	private List<FloorIntVector2> ppPathDirections;

	private List<int> ppRoadUIds;

	public FloorTileLayerLandRouteData()
	{
		this.typeId = FloorTileLayerDataComponent.TypeID.LAND_ROUTE;
	}

	public override void OnPostDeserialise(FloorTileLayer layer)
	{
		base.OnPostDeserialise(layer);
		if (this.ppLandRouteTypeId < 0)
		{
			return;
		}
		layer.landRouteTypeId = (LandRouteID)this.ppLandRouteTypeId;
		layer.landRouteNeighbourStatus = (FloorTileLayer.RoadPathNeighbourStatus)this.ppNeighbourStatus;
		layer.landRouteNeighbourRotation = (FloorDirection)this.ppNeighbourRotation;
		layer.speedMultiplier = this.ppSpeedMultiplier;
		// A null list leaves the layer's existing path set and roads as they are.
		if (this.ppPathDirections != null)
		{
			// The set is rebuilt with FloorIntVector2IDComparer, so duplicate directions in the
			// saved list collapse into one entry.
			layer.pathDirectionHash = new HashSet<FloorIntVector2>(this.ppPathDirections, FloorIntVector2IDComparer.instance);
		}
		if (this.ppRoadUIds != null)
		{
			foreach (int uid in this.ppRoadUIds)
			{
				LandRoute road = Game.instance.GetEntityByUId<LandRoute>(uid);
				// A uid whose entity cannot be found is skipped, and a road already on the layer
				// is not added twice.
				if (road != null && !layer.roads.Contains(road))
				{
					layer.roads.Add(road);
				}
			}
		}
		// The buffered lists are dropped once they have been copied.
		this.ppPathDirections = null;
		this.ppRoadUIds = null;
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode((int)this.layer.landRouteTypeId, buffer, offset);
		offset = DataEncoder.Encode((int)this.layer.landRouteNeighbourStatus, buffer, offset);
		offset = DataEncoder.Encode((int)this.layer.landRouteNeighbourRotation, buffer, offset);
		offset = DataEncoder.Encode(this.layer.speedMultiplier, buffer, offset);
		// The set is copied into a list for EncodeList. A null set is written as an empty list.
		List<FloorIntVector2> pathDirections = new List<FloorIntVector2>();
		if (this.layer.pathDirectionHash != null)
		{
			pathDirections.AddRange(this.layer.pathDirectionHash);
		}
		offset = DataEncoder.EncodeList(pathDirections, buffer, offset);
		List<int> roadUIds = new List<int>();
		foreach (LandRoute road in this.layer.roads)
		{
			roadUIds.Add(road.uid);
		}
		offset = DataEncoder.Encode(roadUIds, buffer, offset);
		return offset;
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// The read order must match Serialise exactly, because each read starts where the previous
		// one stopped.
		offset = DataEncoder.Decode(out this.ppLandRouteTypeId, buffer, offset);
		offset = DataEncoder.Decode(out this.ppNeighbourStatus, buffer, offset);
		offset = DataEncoder.Decode(out this.ppNeighbourRotation, buffer, offset);
		offset = DataEncoder.Decode(out this.ppSpeedMultiplier, buffer, offset);
		offset = DataEncoder.DecodeList(out this.ppPathDirections, buffer, offset);
		offset = DataEncoder.Decode(out this.ppRoadUIds, buffer, offset);
		return offset;
	}
}
