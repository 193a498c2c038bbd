/*
 * Pairs a list of boat definitions with integer boat ids marked disabled.
 */
using System.Collections.Generic;

public class BoatsOverrideInfo
{
	public List<BoatInfo> boats = new List<BoatInfo>();

	public List<int> disabledBoatIds = new List<int>();
}
