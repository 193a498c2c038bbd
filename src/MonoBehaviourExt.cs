using UnityEngine;

public static class MonoBehaviourExt
{
	/// <summary>
	/// Instantiates prefab as a child of the parent behaviour's transform, keeping local values.
	/// </summary>
	public static T CustomInstantiate<T>(MonoBehaviour parent, T prefab) where T : Component
	{
		return Object.Instantiate(prefab, parent.transform, false);
	}
}
