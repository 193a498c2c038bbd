// Stand-in for UnityEngine's coroutine machinery (engine not rebuilt): Coroutine, YieldInstruction, WaitForSeconds,
// WaitForSecondsRealtime, AsyncOperation; nested enumerators and yielded coroutines are waited for; stepped by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSecondsRealtime(float time) { m_Seconds = time; }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		internal float m_Progress;
		Action<AsyncOperation> m_Completed;
		public bool isDone => m_IsDone;
		public float progress => m_Progress;
		public int priority { get; set; }
		public event Action<AsyncOperation> completed
		{
			add { if (m_IsDone) value?.Invoke(this); else m_Completed += value; }
			remove { m_Completed -= value; }
		}
		internal void Complete()
		{
			m_Progress = 1f;
			m_IsDone = true;
			Action<AsyncOperation> c = m_Completed;
			m_Completed = null;
			c?.Invoke(this);
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Routine;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		// What the coroutine waits for.
		internal int m_ResumeFrame;
		internal float m_ResumeTime = float.NegativeInfinity;
		internal float m_ResumeRealtime = float.NegativeInfinity;
		internal Coroutine m_WaitCoroutine;
		internal AsyncOperation m_WaitOperation;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Routine = routine; m_Stack.Push(routine); }

		internal bool Ready =>
			Time.frameCount >= m_ResumeFrame && Time.time >= m_ResumeTime && Time.realtimeSinceStartup >= m_ResumeRealtime &&
			(m_WaitCoroutine == null || m_WaitCoroutine.m_Done) && (m_WaitOperation == null || m_WaitOperation.isDone);

		// Runs until the next yield; returns false when the coroutine has finished.
		internal void Step()
		{
			m_WaitCoroutine = null; m_WaitOperation = null;
			m_ResumeTime = m_ResumeRealtime = float.NegativeInfinity;
			while (!m_Done)
			{
				IEnumerator top = m_Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e, m_Owner);
					m_Done = true;
					break;
				}
				if (m_Done) break;
				if (!moved)
				{
					m_Stack.Pop();
					if (m_Stack.Count == 0) { m_Done = true; break; }
					continue;
				}
				object y = top.Current;
				m_ResumeFrame = Time.frameCount + 1;
				switch (y)
				{
					case WaitForSeconds w: m_ResumeTime = Time.time + w.m_Seconds; return;
					case WaitForSecondsRealtime w: m_ResumeRealtime = Time.realtimeSinceStartup + w.m_Seconds; return;
					case Coroutine c: if (!c.m_Done) m_WaitCoroutine = c; return;
					case AsyncOperation op: if (!op.isDone) m_WaitOperation = op; return;
					case IEnumerator e: m_Stack.Push(e); continue;
					default: return;
				}
			}
			if (m_Done) Coroutines.s_All.Remove(this);
		}
	}

	internal static class Coroutines
	{
		internal static readonly List<Coroutine> s_All = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine(owner, routine);
			s_All.Add(c);
			c.Step();
			return c;
		}

		internal static void Stop(Coroutine c) { c.m_Done = true; s_All.Remove(c); }
		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in s_All.ToArray()) if ((object)c.m_Owner == owner && c.m_Routine == routine) Stop(c);
		}
		internal static void StopAll(MonoBehaviour owner)
		{
			for (int i = s_All.Count - 1; i >= 0; i--)
				if ((object)s_All[i].m_Owner == owner) { s_All[i].m_Done = true; s_All.RemoveAt(i); }
		}

		// One pass after Update: every coroutine whose wait is over runs to its next yield.
		internal static void Run()
		{
			foreach (Coroutine c in s_All.ToArray())
				if (!c.m_Done && c.Ready) c.Step();
		}

		internal static IEnumerator InvokeLater(MonoBehaviour owner, string methodName, float time)
		{
			if (time > 0f) yield return new WaitForSeconds(time);
			MethodInfo m = owner.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			// An unknown method name is silently skipped here, while Unity's Invoke logs an error
			// when it cannot find the method.
			m?.Invoke(owner, null);
		}
	}
}
