/*
 * Compares victory ids by value and hashes each one as its integer value; the static instance can
 * be shared wherever such a comparer is needed.
 */
using System.Collections.Generic;

public class ScenarioVictoryIDComparer : IEqualityComparer<ScenarioVictoryID>
{
    public static ScenarioVictoryIDComparer instance = new ScenarioVictoryIDComparer();

    public bool Equals(ScenarioVictoryID x, ScenarioVictoryID y)
    {
        return x == y;
    }

    public int GetHashCode(ScenarioVictoryID x)
    {
        return (int)x;
    }
}
