/*
 * Serializable mesh renderer with separate colour and energy material slot indices.
 */
using UnityEngine;

[System.Serializable]
public class PowerPackMeshRendererMaterialRef {
	public MeshRenderer meshRenderer;
	public int colourMatIndex;
	public int energyMatIndex;
}
