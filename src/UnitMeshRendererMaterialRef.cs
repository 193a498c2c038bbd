/*
 * Serializable link from a MeshRenderer to one material slot index and a face index.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class UnitMeshRendererMaterialRef
{
	public MeshRenderer meshRenderer;
	public int materialIndex;
	public int faceIndex;
}
