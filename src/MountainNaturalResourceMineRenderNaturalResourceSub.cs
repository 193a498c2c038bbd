/*
 * Serializable pairing of a natural-resource id with a list of game objects, editable in the Unity
 * inspector.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MountainNaturalResourceMineRenderNaturalResourceSub
{
    public NaturalResourceID naturalResourceTypeId;
    public List<GameObject> gameObjs;
}
