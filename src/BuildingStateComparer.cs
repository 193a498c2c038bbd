/*
 * Compares building states by value and hashes each one by its integer value, through one shared
 * static instance.
 */
using System.Collections.Generic;

public class BuildingStateComparer : IEqualityComparer<Building.State>
{
	public static BuildingStateComparer instance = new BuildingStateComparer();

	public bool Equals( Building.State x, Building.State y )
	{
		return x == y;
	}

	public int GetHashCode( Building.State x )
	{
		return (int)x;
	}
}
