/*
 * Tracks progress toward one Cost by recording how much of its quantity has been gathered, with
 * static helpers that total, clone and format lists of these. amountNeeded and GetCompleteFactor
 * derive the remaining and completed portions from cost.quantity and currentAmount. Serialise
 * writes the cost followed by currentAmount, and Deserialise reads them back in that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RunningCost : ISerialisable
{
	public int amountNeeded
	{
		get
		{
			// With a quantity of 10 and currentAmount 4 this gives 6.
			return this.cost.quantity - this.currentAmount;
		}
	}

	public RunningCost Clone()
	{
		// The cost is cloned as well, so the copy's progress and cost can change without touching
		// the original.
		return new RunningCost
		{
			cost = this.cost.Clone(),
			currentAmount = this.currentAmount
		};
	}

	public static int GetTotalAmount(List<RunningCost> costs)
	{
		int total = 0;
		int index = costs.Count;
		while (index-- > 0)
		{
			total += costs[index].cost.quantity;
		}
		return total;
	}

	public static int GetTotalAmountNeeded(List<RunningCost> costs)
	{
		int total = 0;
		int index = costs.Count;
		while (index-- > 0)
		{
			total += costs[index].amountNeeded;
		}
		return total;
	}

	public static List<RunningCost> Clone(List<RunningCost> originals)
	{
		List<RunningCost> clones = new List<RunningCost>();
		int count = originals.Count;
		for (int i = 0; i < count; i++)
		{
			clones.Add(originals[i].Clone());
		}
		return clones;
	}

	public static float GetCompleteFactor(List<RunningCost> runningCosts)
	{
		int totalQuantity = 0;
		int totalCurrentAmount = 0;
		int index = runningCosts.Count;
		while (index-- > 0)
		{
			totalCurrentAmount += runningCosts[index].currentAmount;
			totalQuantity += runningCosts[index].cost.quantity;
		}
		// Pools all entries before dividing: 3 of 4 and 1 of 6 give 4/10 = 0.4; an empty list
		// gives 0/0, which is NaN in float division.
		return totalCurrentAmount / (float)totalQuantity;
	}

	public static string GetTextForTotals(List<RunningCost> runningCosts)
	{
		string text = "";
		for (int i = 0; i < runningCosts.Count; i++)
		{
			if (i > 0)
			{
				text += ", ";
			}
			Cost cost = runningCosts[i].cost;
			// Only ITEM costs contribute a quantity and a name to the text.
			if (cost.type == Cost.Type.ITEM)
			{
				text += cost.quantity.ToString() + " " + cost.itemTypeId.ToName();
			}
		}
		return text;
	}

	public override string ToString()
	{
		return string.Format("RunningCost:{0},currentAmount:{1}", this.cost, this.currentAmount);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = this.cost.Serialise(buffer, offset);
		return DataEncoder.Encode(this.currentAmount, buffer, offset);
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		// A new Cost is created before reading so the loaded data does not write into a Cost
		// shared with another object.
		this.cost = new Cost();
		offset = this.cost.Deserialise(buffer, offset);
		return DataEncoder.Decode(out this.currentAmount, buffer, offset);
	}

	public Cost cost;

	public int currentAmount;
}
