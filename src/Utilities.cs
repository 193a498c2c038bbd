/*
 * Static registry of utility definitions, and Get returns the live shared list.
 */
using System.Collections.Generic;

public class Utilities
{
	public static List<UtilityInfo> utilities = new List<UtilityInfo>();

	public static List<UtilityInfo> Get()
	{
		return Utilities.utilities;
	}
}
