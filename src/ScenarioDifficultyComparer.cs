/*
 * Equality comparer for ScenarioDifficulty: equal by ==, hashed by the value cast to byte.
 */
using System.Collections.Generic;

public class ScenarioDifficultyComparer : IEqualityComparer<ScenarioDifficulty> {
    public static ScenarioDifficultyComparer instance = new ScenarioDifficultyComparer();

    public bool Equals(ScenarioDifficulty x, ScenarioDifficulty y) {
        return x == y;
    }

    public int GetHashCode(ScenarioDifficulty obj) {
        return (byte)obj;
    }
}
