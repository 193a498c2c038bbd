/*
 * Holds one candidate route, made of its chain of connections, destination building, optional item
 * demand and travel cost, and folds several ranking factors into one integer priority plus a
 * tie-breaking subPriority so results can sit in a single priority queue. Callers set
 * destinationBuilding, cost and optionally itemDemandBase before calling CalculatePriority. Reset
 * clears every field so the object can be reused.
 */
using System.Collections.Generic;
using UnityEngine;


public class RoutePathfinderResult
{
	public List<TransportConnection> solution = new List<TransportConnection>();
	
	public ItemDemandBase itemDemandBase; // opt
	public Building destinationBuilding;
	public int cost;
	public int priority; // We want to settle on a single number compared to multiple so we can use a Priority queue
	public int subPriority; // This is to order cases where the priorities are equal e.g. for items
	
	/// <summary>
	/// Builds the priority from tiers weighted so a higher tier normally outweighs the lower ones:
	/// the player's prioritised building adds 100,000,000, then demand urgency in steps of
	/// 16,000,000, then source-type priority in steps of 1,000,000, then building-level terms in
	/// the thousands, and finally a cost term. For example, a cost of 10,000 adds 800 - floor(20) =
	/// 780. destinationBuilding must be non-null.
	/// </summary>
	public void CalculatePriority(Item item)
	{
		this.priority = 0;
		
		Player owner = this.destinationBuilding.ownerData.owner;
		
		if (owner.prioritisedBuildingDict.TryGetValue(this.destinationBuilding.typeId, out Building prioritisedDestinationBuilding) &&
			prioritisedDestinationBuilding == this.destinationBuilding  
			)
		{
			this.priority = 100_000_000;
		}
		
		if (this.itemDemandBase != null)
		{
			this.priority += (int)this.itemDemandBase.urgency * 16_000_000;
			
			int itemConsumptionSourceTypePriority = owner.GetItemConsumptionSourceTypePriority(item.typeId, this.itemDemandBase.sourceType);
			this.priority += (15 - itemConsumptionSourceTypePriority) * 1_000_000;
			
			// Construction
			if (this.itemDemandBase.sourceType == ItemDemandBase.SourceType.Construction)
			{
				// Construction demand ranks by the owner's per-building-type construction
				// priority, so a dictionary value of 5 adds 11,000 + 250 * 1,000 = 261,000.
				this.priority += 11000 + (255 - owner.buildingConstructionPriorityDict[this.destinationBuilding.typeId]) * 1000;
			}
			// other
			else
			{
				int itemConsumptionSourceTypeBuildingTypePriority = owner.GetItemConsumptionSourceTypeBuildingTypePriority(
					item.typeId,
					this.itemDemandBase.sourceType,
					this.destinationBuilding.typeId
					);
				this.priority += (11 - itemConsumptionSourceTypeBuildingTypePriority) * 1_000;
				
				this.priority += 900 - this.destinationBuilding.GetIncomingStoragePriority(item.typeId);
			}
			
			// Equal priorities are ordered by when the demand was created; without a demand the
			// item's uid breaks the tie instead.
			this.subPriority = this.itemDemandBase.createdTick;
		}
		else
		{
			this.subPriority = item.uid;
		}
		
		// Cost - unlikely to be this much.
		this.priority += (800 - Mathf.FloorToInt(this.cost / 500.0f));
	}

	public void Reset()
	{
		this.solution.Clear();
		this.itemDemandBase = null;
		this.destinationBuilding = null;
		this.cost = 0;
		this.priority = 0;
		this.subPriority = 0;
	}
	
	public override string ToString()
	{
		return ReusableData.FormatString($"Dest:{{0}}, Priority:{{1}}, Cost:{{2}}, itemDemand:{{3}}, solution:{{4}}",
			destinationBuilding.ToString(), 
			priority,
			cost,
			this.itemDemandBase != null ? this.itemDemandBase.ToString() : "-",
			this.solution.PrintInlineList()
			);
	}
}
