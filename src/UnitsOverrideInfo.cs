/*
 * Holds replacement unit definitions plus integer IDs of units to disable.
 */
using System.Collections.Generic;

public class UnitsOverrideInfo
{
	public List<UnitInfo> units = new List<UnitInfo>();

	public List<int> disabledUnitIds = new List<int>();
}
