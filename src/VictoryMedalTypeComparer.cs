/*
 * Equality comparer for VictoryMedalType: values match with == and hash to their integer value,
 * and one static instance is shared.
 */
using System.Collections.Generic;

public class VictoryMedalTypeComparer : IEqualityComparer<VictoryMedalType>
{
	public bool Equals(VictoryMedalType x, VictoryMedalType y)
	{
		return x == y;
	}

	public int GetHashCode(VictoryMedalType x)
	{
		return (int)x;
	}

	public static VictoryMedalTypeComparer instance = new VictoryMedalTypeComparer();
}
