using UnityEngine;

/// <summary>
/// A flat-coloured object: on Awake its renderers get col (or setCol when a subclass chose one).
/// </summary>
public class FlatRenderObject : MonoBehaviour
{
	public Color32 col = new Color32(255, 255, 255, 255);

	protected Color32? setCol;

	public virtual void Awake()
	{
		Color32 colour = setCol ?? col;

		MaterialPropertyBlock block = new MaterialPropertyBlock();
		block.SetColor("_Color", colour);

		foreach (MeshRenderer meshRenderer in GetComponentsInChildren<MeshRenderer>())
		{
			meshRenderer.SetPropertyBlock(block);
		}
	}
}
