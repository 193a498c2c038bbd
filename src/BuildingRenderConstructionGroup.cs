/*
 * Serializable group holding a list of construction-stage GameObjects, editable in the Unity
 * inspector.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BuildingRenderConstructionGroup
{
    public List<GameObject> constructionStages;
}
