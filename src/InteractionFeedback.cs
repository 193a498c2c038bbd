/*
 * Holds a feedback kind and a target entity; Reset clears only the entity.
 */
using UnityEngine;

public class InteractionFeedback
{
	public enum Type
	{
		CanOnlySculptLand,
		TileOccupied,
		SculptingWouldBreakPath,
		NeighbourOccupiedByRockface,
		NeighbourRoadBridgeEntrance
	}

	public Type type;
	public Entity targetEntity;

	public void Reset()
	{
		targetEntity = null;
	}
}
