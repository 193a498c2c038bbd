/*
 * Routes string-named events from any caller to handlers registered by Unity objects. Each
 * registration keeps a weak reference to the registering object and a strong reference to its
 * handler, and entries whose object is collected or destroyed are pruned on each emit, on each
 * scene load and on demand. Emit calls handlers newest first, matching each delegate's type
 * against the arguments and dropping trailing arguments when needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameEventAggregator
{
	private class WeakListener
	{
		public readonly WeakReference Listener;

		public readonly object Handler;

		public bool IsAlive
		{
			get
			{
				// Unity's overloaded comparison treats a destroyed object as null, so an object
				// destroyed but not yet collected counts as dead.
				return Listener.IsAlive && Listener.Target as UnityEngine.Object != null;
			}
		}

		public WeakListener(UnityEngine.Object listener, object handler)
		{
			Listener = new WeakReference(listener);
			Handler = handler;
		}
	}

	private static Dictionary<string, List<WeakListener>> _listeners;

	static GameEventAggregator()
	{
		_listeners = new Dictionary<string, List<WeakListener>>(128);
		SceneManager.sceneLoaded += SceneLoaded;
	}

	private static void SceneLoaded(Scene arg0, LoadSceneMode arg1)
	{
		FlushStaleListeners();
	}

	public static void ClearAllListeners()
	{
		_listeners.Clear();
	}

	public static void FlushStaleListeners()
	{
		// Keys are copied first because removing an entry while enumerating the dictionary would
		// throw.
		foreach (string eventName in _listeners.Keys.ToArray())
		{
			List<WeakListener> list = _listeners[eventName];
			list.RemoveAll((WeakListener l) => !l.IsAlive);
			if (list.Count == 0)
			{
				_listeners.Remove(eventName);
			}
		}
	}

	public static void Emit(string eventName)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners != null)
		{
			// Walks from the end, so the most recently registered handler runs first.
			int i = liveListeners.Count;
			while (i-- > 0)
			{
				CallListener(liveListeners[i]);
			}
		}
	}

	public static void Emit<T>(string eventName, T param0)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners != null)
		{
			int i = liveListeners.Count;
			while (i-- > 0)
			{
				CallListener(liveListeners[i], param0);
			}
		}
	}

	public static void Emit<T, U>(string eventName, T param0, U param1)
	{
		List<WeakListener> liveListeners = GetLiveListeners(eventName);
		if (liveListeners != null)
		{
			int i = liveListeners.Count;
			while (i-- > 0)
			{
				CallListener(liveListeners[i], param0, param1);
			}
		}
	}

	/// <summary>
	/// Tries the two-argument delegate, then falls back to one argument and then none.
	/// </summary>
	private static void CallListener<T, U>(WeakListener listener, T param0, U param1)
	{
		Action<T, U> action = listener.Handler as Action<T, U>;
		if (action != null)
		{
			action(param0, param1);
		}
		else
		{
			CallListener(listener, param0);
		}
	}

	/// <summary>
	/// Types must match the generic argument inferred at Emit, so Emit("x", 5) gives T as int and
	/// an Action&lt;long&gt; handler fails here and in the no-argument check, which logs a warning.
	/// </summary>
	private static void CallListener<T>(WeakListener listener, T param0)
	{
		Action<T> action = listener.Handler as Action<T>;
		if (action != null)
		{
			action(param0);
		}
		else
		{
			CallListener(listener);
		}
	}

	private static void CallListener(WeakListener listener)
	{
		Action action = listener.Handler as Action;
		if (action != null)
		{
			action();
		}
		else
		{
			Debug.LogWarningFormat("Handler for event was of unexpected type. Listener is '{0}'", listener.Listener.Target);
		}
	}

	/// <summary>
	/// Prunes dead entries in place and returns the stored list itself, or null when the name was
	/// never registered; an emptied list keeps its key.
	/// </summary>
	private static List<WeakListener> GetLiveListeners(string eventName)
	{
		if (!_listeners.ContainsKey(eventName))
		{
			return null;
		}
		List<WeakListener> list = _listeners[eventName];
		for (int i = list.Count - 1; i >= 0; i--)
		{
			if (!list[i].IsAlive)
			{
				list.RemoveAt(i);
			}
		}
		return list;
	}

	public static void Listen(this UnityEngine.Object listener, string eventName, Action handler)
	{
		AddListener(eventName, listener, handler);
	}

	public static void Listen<T>(this UnityEngine.Object listener, string eventName, Action<T> handler)
	{
		AddListener(eventName, listener, handler);
	}

	public static void Listen<T, U>(this UnityEngine.Object listener, string eventName, Action<T, U> handler)
	{
		AddListener(eventName, listener, handler);
	}

	private static void AddListener(string eventName, UnityEngine.Object listener, object handler)
	{
		if (!_listeners.ContainsKey(eventName))
		{
			_listeners[eventName] = new List<WeakListener>(16);
		}
		// No duplicate check: registering the same listener and handler twice makes it run twice
		// per emit.
		_listeners[eventName].Add(new WeakListener(listener, handler));
	}

	public static void StopListening(this UnityEngine.Object listener, string eventName)
	{
		List<WeakListener> listeners;
		if (_listeners.TryGetValue(eventName, out listeners))
		{
			// Removes every handler this object registered for the event, whatever its delegate
			// type, matching by reference identity.
			listeners.RemoveAll((WeakListener l) => l.IsAlive && l.Listener.Target == listener);
		}
	}
}
