// Stand-in for the Quick Outline asset's component (nothing is rendered): holds how its object would be outlined.
using UnityEngine;

public class Outline : MonoBehaviour
{
	public enum Mode
	{
		OutlineAll,
		OutlineVisible
	}

	[SerializeField] Mode outlineMode;
	[SerializeField] Color outlineColor = Color.white;
	[SerializeField] float outlineWidth = 2f;

	// Set to have the outline's settings taken up again.
	public bool forceUpdate;

	public Mode OutlineMode
	{
		get { return outlineMode; }
		set { outlineMode = value; }
	}

	public Color OutlineColor
	{
		get { return outlineColor; }
		set { outlineColor = value; }
	}

	public float OutlineWidth
	{
		get { return outlineWidth; }
		set { outlineWidth = value; }
	}
}
