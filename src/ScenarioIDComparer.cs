/*
 * Equality comparer for ScenarioID: equal by ==, hashed by its integer value.
 */
using System.Collections.Generic;

public class ScenarioIDComparer : IEqualityComparer<ScenarioID> {
    public static ScenarioIDComparer instance = new ScenarioIDComparer();

    public bool Equals(ScenarioID x, ScenarioID y) {
        return x == y;
    }

    public int GetHashCode(ScenarioID obj) {
        return (int)obj;
    }
}
