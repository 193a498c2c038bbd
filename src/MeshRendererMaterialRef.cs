/*
 * Serializable pairing of a mesh renderer with one material slot index.
 */
using UnityEngine;

[System.Serializable]
public class MeshRendererMaterialRef {
	public MeshRenderer meshRenderer = null;
	public int materialIndex = 0;
}
