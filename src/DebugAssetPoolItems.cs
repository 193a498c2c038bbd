/*
 * Two empty subclasses of AssetPoolItem, each adding no members of its own.
 */
using UnityEngine;

public class DebugPathfindingPoint : AssetPoolItem
{
    
}

public class DebugSphere : AssetPoolItem
{
    
}
