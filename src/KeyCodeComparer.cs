/*
 * Equality comparers for KeyCode and FullScreenMode that compare and hash the enum values as plain
 * ints, each exposing one shared static instance.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Compares KeyCodes for use in Dictionaries without Boxing.
/// </summary>
public class KeyCodeComparer : IEqualityComparer<KeyCode>
{
    public static KeyCodeComparer instance = new KeyCodeComparer();
    public bool Equals(KeyCode x, KeyCode y)
    {
        return x == y;
    }

    public int GetHashCode(KeyCode x)
    {
        // The enum's integer value is its hash, so distinct keys never collide.
        return (int)x;
    }
}

public class FullScreenModeComparer : IEqualityComparer<FullScreenMode>
{
    public static FullScreenModeComparer instance = new FullScreenModeComparer();

    public bool Equals(FullScreenMode x, FullScreenMode y)
    {
        return x == y;
    }

    public int GetHashCode(FullScreenMode x)
    {
        return (int)x;
    }
}
