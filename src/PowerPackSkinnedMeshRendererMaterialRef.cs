/*
 * Same pairing as the mesh version, but for a skinned mesh renderer.
 */
using UnityEngine;

[System.Serializable]
public class PowerPackSkinnedMeshRendererMaterialRef {
	public SkinnedMeshRenderer skinnedMeshRenderer;
	public int colourMatIndex;
	public int energyMatIndex;
}
