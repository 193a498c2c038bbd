/*
 * Reuses objects in three ways. An obsolete cache pre-builds instances in a queue, hands them out,
 * and takes every one back on Reset. A base item returns itself to whichever pool it was given
 * through SetPool. A registry resets every cache it holds.
 */
using System;
using System.Collections.Generic;


[Obsolete]
public class ObjectCache<T> where T : ObjectCacheItem
{
	private Queue<T> availableObjects;
	private List<T> takenObjects;

	public ObjectCache(int amount)
	{
		availableObjects = new Queue<T>(amount);
		takenObjects = new List<T>(amount);

		int count = amount;
		while (count-- > 0)
		{//enqueue all the available objects
			availableObjects.Enqueue(Activator.CreateInstance<T>());
		}
	}

	private T GetObject()
	{
		try
		{
			// Dequeue throws on an empty queue, and the catch builds a fresh instance, so the
			// cache grows on demand.
			T t = availableObjects.Dequeue();

			takenObjects.Add(t);

			return t;
		}
		catch
		{
			T t = Activator.CreateInstance<T>();

			takenObjects.Add(t);

			return t;
		}
	}

	public void Reset()
	{
		// Returns every taken object to the queue, last taken first, then forgets them.
		int count = takenObjects.Count;

		while (count-- > 0)
		{
			availableObjects.Enqueue(takenObjects[count]);
		}
		takenObjects.Clear();
	}
}

public class ObjectCacheItem
{
	private IObjectPoolManager pool;
	public void SetPool(IObjectPoolManager pool)
	{
		this.pool = pool;
	}

	public virtual void Release()
	{
		// SetPool must have run first; SafeRelease is the variant that does nothing when no pool
		// is set.
		pool.Release(this);
	}

	public void SafeRelease() 
	{
		if (pool == null)
			return;
		
		pool.Release(this);
	}
}

public static class ObjectCacheManager
{
	private static Dictionary<Type, IObjectCache> dict = new Dictionary<Type, IObjectCache>();

	public static void ResetAll()
	{
		foreach (var VARIABLE in dict)
		{
			VARIABLE.Value.Reset();
		}
	}
}
