// Support for the stand-ins of BestHTTP and Photon (not a library type): work finished on worker threads is queued
// here and run on the main thread once a frame, by a hidden behaviour that the first user creates.
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace PlatformStubs
{
	internal static class MainThreadPump
	{
		static readonly ConcurrentQueue<Action> s_Queue = new ConcurrentQueue<Action>();
		static MainThreadPumpBehaviour s_Behaviour;

		/// <summary>Queues an action for the main thread (any thread may call this).</summary>
		internal static void Post(Action action) => s_Queue.Enqueue(action);

		/// <summary>Creates the hidden behaviour that pumps the queue each frame (main thread only).</summary>
		internal static void EnsureRunning()
		{
			if (s_Behaviour != null)
				return;
			var go = new GameObject("[PlatformStubsPump]");
			UnityEngine.Object.DontDestroyOnLoad(go);
			s_Behaviour = go.AddComponent<MainThreadPumpBehaviour>();
		}

		/// <summary>Runs everything queued so far; an exception is logged and does not stop the rest.</summary>
		internal static void Run()
		{
			int count = s_Queue.Count;
			while (count-- > 0 && s_Queue.TryDequeue(out Action action))
			{
				try { action(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}

	internal class MainThreadPumpBehaviour : MonoBehaviour
	{
		void Update() => MainThreadPump.Run();
	}
}
