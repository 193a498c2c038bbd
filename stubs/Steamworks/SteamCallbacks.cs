// Stand-in for Steamworks.NET's Callback<T> and CallResult<T>: results that the Steam stand-in posts are delivered
// on the main thread from SteamAPI.RunCallbacks (which SteamManager calls every frame).
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public sealed class Callback<T> : IDisposable where T : struct
	{
		public delegate void DispatchDelegate(T param);

		internal static readonly List<Callback<T>> s_Registered = new List<Callback<T>>();
		DispatchDelegate m_Func;

		/// <summary>
		/// Unlike the Steamworks.NET constructor, this one takes no bGameServer flag, so there is
		/// no game-server variant of a callback in this stub.
		/// </summary>
		public Callback(DispatchDelegate func)
		{
			Register(func);
		}

		public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);

		public void Register(DispatchDelegate func)
		{
			if (func == null)
				throw new ArgumentNullException(nameof(func));
			m_Func = func;
			if (!s_Registered.Contains(this))
				s_Registered.Add(this);
		}

		public void Unregister() => s_Registered.Remove(this);

		public void Dispose() => Unregister();

		internal static void Dispatch(T param)
		{
			foreach (Callback<T> callback in s_Registered.ToArray())
				callback.m_Func?.Invoke(param);
		}
	}

	public sealed class CallResult<T> : IDisposable where T : struct
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		internal static readonly List<CallResult<T>> s_Pending = new List<CallResult<T>>();
		APIDispatchDelegate m_Func;
		SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

		public CallResult(APIDispatchDelegate func = null)
		{
			m_Func = func;
		}

		public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T>(func);

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null)
				m_Func = func;
			if (m_Func == null)
				throw new Exception("CallResult function was null, you must either set it in the CallResult Constructor or via Set()");
			m_hAPICall = hAPICall;
			if (!s_Pending.Contains(this))
				s_Pending.Add(this);
		}

		public bool IsActive() => m_hAPICall != SteamAPICall_t.Invalid;

		public void Cancel()
		{
			m_hAPICall = SteamAPICall_t.Invalid;
			s_Pending.Remove(this);
		}

		public void Dispose() => Cancel();

		internal static void Dispatch(SteamAPICall_t hAPICall, T param)
		{
			foreach (CallResult<T> result in s_Pending.ToArray())
			{
				if (result.m_hAPICall != hAPICall)
					continue;
				result.m_hAPICall = SteamAPICall_t.Invalid;
				s_Pending.Remove(result);
				// bIOFailure is always false in this stub, while Steamworks.NET passes true when
				// the call result could not be read.
				result.m_Func?.Invoke(param, false);
			}
		}
	}

	/// <summary>The queue between the stand-in's calls and SteamAPI.RunCallbacks.</summary>
	internal static class SteamDispatch
	{
		static readonly Queue<Action> s_Queue = new Queue<Action>();
		static ulong s_NextApiCall = 1;

		/// <summary>Queues a callback for every registered Callback&lt;T&gt;.</summary>
		internal static void Post<T>(T param) where T : struct
		{
			lock (s_Queue)
				s_Queue.Enqueue(() => Callback<T>.Dispatch(param));
		}

		/// <summary>Queues the result of an asynchronous call and returns its handle for CallResult&lt;T&gt;.Set.</summary>
		internal static SteamAPICall_t PostResult<T>(T param) where T : struct
		{
			lock (s_Queue)
			{
				var handle = new SteamAPICall_t(s_NextApiCall++);
				s_Queue.Enqueue(() => CallResult<T>.Dispatch(handle, param));
				return handle;
			}
		}

		internal static void Run()
		{
			Action[] actions;
			lock (s_Queue)
			{
				actions = s_Queue.ToArray();
				s_Queue.Clear();
			}
			foreach (Action action in actions)
			{
				try { action(); }
				catch (Exception e) { UnityEngine.Debug.LogException(e); }
			}
		}
	}
}
