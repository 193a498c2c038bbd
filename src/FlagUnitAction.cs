/*
 * Pooled record that pairs a road-or-building action type with an item, a unit, a building and an
 * override priority. Release clears the references before handing the record back to the cache.
 */
using UnityEngine;

public class FlagUnitAction : ObjectCacheItem
{
	public enum Type
	{
		ROAD,
		BUILDING
	}

	public Type type;
	public Item item;
	public Unit unit;
	public Building building;
	public int overridePriority;

	/// <summary>
	/// Drops entity references so a released record keeps nothing alive; type and overridePriority
	/// keep their old values.
	/// </summary>
	public override void Release()
	{
		this.item = null;
		this.unit = null;
		this.building = null;
		base.Release();
	}

	public override string ToString()
	{
		// Prints "-" when the unit, the item, or the item's destination building is null.
		return ReusableData.FormatString("FlagUnitAction - type:{0}, item:{1}, unit:{2}, overridePriority:{3}, dest: {4}",
			this.type.ToString(),
			this.item,
			this.unit != null ? this.unit.uid.ToString() : "-",
			this.overridePriority,
			this.item != null && this.item.destinationBuilding != null ? ReusableData.FormatString("{0}[isP:{1}]", item.destinationBuilding, item.destinationBuilding.isPrioritised) : "-"
			);
	}
}
