/*
 * Compares PortExpeditionId values directly and hashes each one by its integer value. One shared
 * instance is provided for dictionaries keyed by this enum.
 */
using System.Collections.Generic;

public class PortExpeditionTypeComparer : IEqualityComparer<PortExpeditionId>
{
	public static PortExpeditionTypeComparer instance = new PortExpeditionTypeComparer();

	public bool Equals(PortExpeditionId x, PortExpeditionId y)
	{
		return x == y;
	}

	public int GetHashCode(PortExpeditionId x)
	{
		return (int)x;
	}
}
