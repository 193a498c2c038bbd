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

	/// <summary>
	/// Instantiates prefab, as a child of the caller's transform when underParent is set (callers
	/// that reparent the copy themselves pass false).
	/// </summary>
	public static T CustomInstantiate<T>(this MonoBehaviour parent, T prefab, bool underParent) where T : Object
	{
		return underParent ? Object.Instantiate(prefab, parent.transform, false) : Object.Instantiate(prefab);
	}

	/// <summary>
	/// Starts routine on the caller and returns a handle that keeps its last yielded T (or its
	/// failure) in Value.
	/// </summary>
	public static Coroutine<T> StartCoroutine<T>(this MonoBehaviour owner, System.Collections.IEnumerator routine)
	{
		return new Coroutine<T>(owner, routine);
	}
}
