/*
 * Equality comparer for EntityInfo.Type that compares values directly and hashes by the enum's int
 * value, shared through instance.
 */
using System.Collections;
using System.Collections.Generic;
using System;

public class EntityInfoTypeComparer : IEqualityComparer<EntityInfo.Type> {
	public bool Equals(EntityInfo.Type x, EntityInfo.Type y)
	{
		return x == y;
	}

	public int GetHashCode(EntityInfo.Type x)
	{
		return (int) x;
	}

	public static EntityInfoTypeComparer instance = new EntityInfoTypeComparer();
}
