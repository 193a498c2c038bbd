using UnityEngine;

/// <summary>
/// An object handed out by AssetPoolManager. Activate shows it (optionally under a new parent);
/// Deactivate hides it and gives it back to the pool it came from.
/// </summary>
public class AssetPoolItem : BaseMonoBehaviour
{
	// Pool bookkeeping, set by AssetPoolManager.
	internal bool isInUse;
	internal long subAssetKey = -1;
	internal bool isCustomSubAsset;

	/// <summary>
	/// Small formatting helper for row texts.
	/// </summary>
	protected static class ltext
	{
		public static string FormatString(string format, params object[] args)
		{
			return string.Format(format, args);
		}
	}

	/// <summary>
	/// Moves the item under parent (keeping its local values) and activates it. With
	/// resetTransform the local position, rotation and scale go back to their defaults.
	/// </summary>
	public void Activate(Transform parent, bool resetTransform = false)
	{
		transform.SetParent(parent, false);

		if (resetTransform)
		{
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
		}

		Activate();
	}

	public virtual void Activate()
	{
		gameObject.SetActive(true);
	}

	public virtual void Deactivate()
	{
		gameObject.SetActive(false);
		ResourceSingleton<AssetPoolManager>.Instance.ReturnItem(this);
	}
}
