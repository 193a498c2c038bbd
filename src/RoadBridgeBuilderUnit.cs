/*
 * Unit subclass that holds a list of carried items. Saving writes the items as entities. Loading
 * reads their uids into a pending array, and OnPostDeserialise then resolves each uid to an Item
 * through the game and appends it to carryingResources.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class RoadBridgeBuilderUnit : Unit
{
	public List<Item> carryingResources = new List<Item>();

	int[] ppCarryingResourceUIds;

	public override void OnPostDeserialise()
	{
		base.OnPostDeserialise();

		// The array stays null if no uids were decoded; resolved items are appended, so existing
		// entries remain.
		if (this.ppCarryingResourceUIds != null)
		{
			foreach (int unitId in this.ppCarryingResourceUIds)
			{
				carryingResources.Add(Game.instance.GetEntityByUId<Item>(unitId));
			}
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeEntities(this.carryingResources, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeEntities(out ppCarryingResourceUIds, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}
