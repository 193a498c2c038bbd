using System.Collections.Generic;

/// <summary>
/// A list handed out from a shared cache; give it back with ReusableData.Release when done.
/// </summary>
public class CachedList<T> : List<T>
{
}
