using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of reusable objects. Plain items are keyed by their type, sub-asset items by a category
/// and a sub id (registered from GlobalAssetManager, or by mods as custom sub-assets that take
/// precedence). Items come back through ResetItem/ResetItems/ResetSubAssetItem or their own
/// Deactivate.
/// </summary>
public class AssetPoolManager : ResourceSingleton<AssetPoolManager>
{
	/// <summary>
	/// Prefabs of the pooled types; a type without one is built as a bare object with the component.
	/// </summary>
	public List<AssetPoolItem> prefabs = new List<AssetPoolItem>();

	private const string RESOURCES_FOLDER = "AssetPool/";

	private Dictionary<Type, AssetPoolItem> prefabDict = new Dictionary<Type, AssetPoolItem>();
	private Dictionary<Type, Stack<AssetPoolItem>> freeItems = new Dictionary<Type, Stack<AssetPoolItem>>();
	private Dictionary<Type, List<AssetPoolItem>> usedItems = new Dictionary<Type, List<AssetPoolItem>>();

	private Dictionary<long, AssetPoolItem> subAssetPrefabs = new Dictionary<long, AssetPoolItem>();
	private Dictionary<long, AssetPoolItem> customSubAssetPrefabs = new Dictionary<long, AssetPoolItem>();
	private HashSet<int> subAssetCategories = new HashSet<int>();
	private Dictionary<long, Stack<AssetPoolItem>> freeSubAssetItems = new Dictionary<long, Stack<AssetPoolItem>>();
	private List<AssetPoolItem> usedSubAssetItems = new List<AssetPoolItem>();

	private bool hasCreatedCache;

	#region Cache
	public void CreateCache()
	{
		if (hasCreatedCache) return;
		hasCreatedCache = true;

		prefabDict.Clear();
		foreach (AssetPoolItem prefab in prefabs)
		{
			if (prefab != null)
			{
				prefabDict[prefab.GetType()] = prefab;
			}
		}
	}

	private AssetPoolItem GetPrefab<T>() where T : AssetPoolItem
	{
		CreateCache();

		if (!prefabDict.TryGetValue(typeof(T), out AssetPoolItem prefab))
		{
			prefab = Resources.Load<T>(RESOURCES_FOLDER + typeof(T).Name);
			prefabDict[typeof(T)] = prefab;
		}

		return prefab;
	}

	private T CreateItem<T>(AssetPoolItem prefab) where T : AssetPoolItem
	{
		T item;
		if (prefab != null)
		{
			item = (T)Instantiate(prefab, transform);
		}
		else
		{
			item = new GameObject(typeof(T).Name).AddComponent<T>();
			item.transform.SetParent(transform, false);
		}

		item.gameObject.SetActive(false);
		return item;
	}
	#endregion

	#region Items
	public T Get<T>() where T : AssetPoolItem
	{
		Type type = typeof(T);
		T item = null;

		if (freeItems.TryGetValue(type, out Stack<AssetPoolItem> stack))
		{
			while (item == null && stack.Count > 0)
			{
				// Destroyed entries (their parent went away) are skipped.
				item = stack.Pop() as T;
			}
		}

		if (item == null)
		{
			item = CreateItem<T>(GetPrefab<T>());
		}

		item.isInUse = true;
		item.subAssetKey = -1;

		if (!usedItems.TryGetValue(type, out List<AssetPoolItem> used))
		{
			used = new List<AssetPoolItem>();
			usedItems[type] = used;
		}
		used.Add(item);

		return item;
	}

	public void ResetItem<T>(T item) where T : AssetPoolItem
	{
		if (item == null) return;
		item.Deactivate();
		// Deactivate overrides always end in the base one; this covers any that do not.
		ReturnItem(item);
	}

	public void ResetItems<T>() where T : AssetPoolItem
	{
		if (!usedItems.TryGetValue(typeof(T), out List<AssetPoolItem> used)) return;

		AssetPoolItem[] items = used.ToArray();
		for (int i = 0; i < items.Length; i++)
		{
			ResetItem(items[i]);
		}
	}

	/// <summary>
	/// Called from AssetPoolItem.Deactivate: hides the item under the pool and frees it.
	/// </summary>
	internal void ReturnItem(AssetPoolItem item)
	{
		if (item == null || !item.isInUse) return;
		item.isInUse = false;

		if (item.gameObject.activeSelf) item.gameObject.SetActive(false);
		item.transform.SetParent(transform, false);

		if (item.subAssetKey >= 0)
		{
			usedSubAssetItems.Remove(item);
			if (!freeSubAssetItems.TryGetValue(item.subAssetKey, out Stack<AssetPoolItem> subStack))
			{
				subStack = new Stack<AssetPoolItem>();
				freeSubAssetItems[item.subAssetKey] = subStack;
			}
			subStack.Push(item);
			return;
		}

		Type type = item.GetType();
		if (usedItems.TryGetValue(type, out List<AssetPoolItem> used))
		{
			used.Remove(item);
		}

		if (!freeItems.TryGetValue(type, out Stack<AssetPoolItem> stack))
		{
			stack = new Stack<AssetPoolItem>();
			freeItems[type] = stack;
		}
		stack.Push(item);
	}

	/// <summary>
	/// Returns every item in use, plain and sub-asset, to the pool.
	/// </summary>
	public void ResetEverything()
	{
		List<AssetPoolItem> all = new List<AssetPoolItem>();
		foreach (List<AssetPoolItem> used in usedItems.Values)
		{
			all.AddRange(used);
		}
		all.AddRange(usedSubAssetItems);

		for (int i = 0; i < all.Count; i++)
		{
			if (all[i] != null)
			{
				ResetItem(all[i]);
			}
		}

		foreach (List<AssetPoolItem> used in usedItems.Values)
		{
			used.Clear();
		}
		usedSubAssetItems.Clear();
	}
	#endregion

	#region Sub assets
	private static long GetSubAssetKey(int category, int subId)
	{
		return ((long)category << 32) | (uint)subId;
	}

	public void RegisterSubAssetItem(AssetPoolItem prefab, int category, int subId)
	{
		if (prefab == null) return;
		subAssetPrefabs[GetSubAssetKey(category, subId)] = prefab;
		subAssetCategories.Add(category);
	}

	/// <summary>
	/// A mod's object becomes the prefab of this sub-asset in place of the default one until
	/// ClearCustomSubAssets.
	/// </summary>
	public void RegisterCustomSubAssetItem(AssetPoolItem item, int category, int subId)
	{
		if (item == null) return;

		long key = GetSubAssetKey(category, subId);
		if (customSubAssetPrefabs.TryGetValue(key, out AssetPoolItem previous) && previous != null && previous != item)
		{
			Destroy(previous.gameObject);
		}

		item.gameObject.SetActive(false);
		item.transform.SetParent(transform, false);
		customSubAssetPrefabs[key] = item;
		subAssetCategories.Add(category);

		// Pooled copies of the default prefab are not handed out for this key any more.
		DestroyFreeSubAssetItems(key);
	}

	public void ClearCustomSubAssets()
	{
		foreach (KeyValuePair<long, AssetPoolItem> pair in customSubAssetPrefabs)
		{
			DestroyFreeSubAssetItems(pair.Key);
			if (pair.Value != null)
			{
				Destroy(pair.Value.gameObject);
			}
		}
		customSubAssetPrefabs.Clear();

		subAssetCategories.Clear();
		foreach (long key in subAssetPrefabs.Keys)
		{
			subAssetCategories.Add((int)(key >> 32));
		}
	}

	private void DestroyFreeSubAssetItems(long key)
	{
		if (freeSubAssetItems.TryGetValue(key, out Stack<AssetPoolItem> stack))
		{
			while (stack.Count > 0)
			{
				AssetPoolItem item = stack.Pop();
				if (item != null) Destroy(item.gameObject);
			}
		}
	}

	/// <summary>
	/// Null when the category has prefabs but none for this sub id. A category nothing was
	/// registered for (no art in this build) gets a bare item.
	/// </summary>
	public T GetSubAssetItem<T>(int category, int subId) where T : AssetPoolItem
	{
		long key = GetSubAssetKey(category, subId);
		T item = null;

		if (freeSubAssetItems.TryGetValue(key, out Stack<AssetPoolItem> stack))
		{
			while (item == null && stack.Count > 0)
			{
				item = stack.Pop() as T;
			}
		}

		if (item == null)
		{
			if (!customSubAssetPrefabs.TryGetValue(key, out AssetPoolItem prefab) || prefab == null)
			{
				subAssetPrefabs.TryGetValue(key, out prefab);
			}

			if (prefab == null && subAssetCategories.Contains(category))
			{
				return null;
			}

			item = CreateItem<T>(prefab);
		}

		item.isInUse = true;
		item.subAssetKey = key;
		usedSubAssetItems.Add(item);

		return item;
	}

	public void ResetSubAssetItem<T>(T item) where T : AssetPoolItem
	{
		ResetItem(item);
	}
	#endregion
}
