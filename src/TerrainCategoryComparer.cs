/*
 * Compares TerrainCategory values directly and hashes each one by its integer value; one shared
 * static instance is provided.
 */
using System.Collections.Generic;

public class TerrainCategoryComparer : IEqualityComparer<TerrainCategory>
{
    public static readonly TerrainCategoryComparer instance = new TerrainCategoryComparer();

    public bool Equals(TerrainCategory x, TerrainCategory y)
    {
        return x == y;
    }

    public int GetHashCode(TerrainCategory x)
    {
        return (int)x;
    }
}
