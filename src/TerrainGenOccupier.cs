/*
 * Base for things placed on a tile, whose subclasses set typeId in their constructors.
 */
using UnityEngine;

public class TerrainGenOccupier
{
    public EntityInfo.Type typeId;
}
