/*
 * Serializable reference to one material slot and face index.
 */
using System;
using UnityEngine;

[Serializable]
public class UnitSkinnedMeshRendererMaterialRef
{
    public SkinnedMeshRenderer skinnedMeshRenderer;
    public int materialIndex;
    public int faceIndex;
}
