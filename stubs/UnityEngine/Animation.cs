// Stand-in for UnityEngine's animation and effects (engine not rebuilt): Animation/AnimationState/AnimationClip, Animator,
// AnimationCurve (linear between keys), Gradient, ParticleSystem and its modules. They hold values; nothing moves on screen.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
		public float frameRate { get; set; } = 60f;
		public WrapMode wrapMode { get; set; }
	}

	public sealed class AnimationState
	{
		internal AnimationState(string name, AnimationClip clip) { this.name = name; this.clip = clip; }
		public string name { get; set; }
		public AnimationClip clip { get; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public float length => clip != null ? clip.length : 0f;
		public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
		public WrapMode wrapMode { get; set; }
	}

	// Unknown clip names get a blank state (missing art is a blank placeholder).
	public sealed class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> m_States = new List<AnimationState>();
		public AnimationClip clip { get; set; }
		public WrapMode wrapMode { get; set; }
		public bool isPlaying { get; private set; }
		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in m_States) if (s.name == name) return s;
				// An unknown name gets a new blank state with an empty clip in this stub, while
				// Unity's Animation indexer returns null for it.
				var st = new AnimationState(name, new AnimationClip { name = name });
				m_States.Add(st);
				return st;
			}
		}
		public AnimationClip GetClip(string name) { foreach (AnimationState s in m_States) if (s.name == name) return s.clip; return null; }
		public bool Play() { isPlaying = true; return true; }
		/// <summary>
		/// Always returns true and leaves other states enabled; Unity's Play returns false for an
		/// unknown clip and by default stops the other animations on its layer.
		/// </summary>
		public bool Play(string animation) { this[animation].enabled = true; isPlaying = true; return true; }
		public void Stop() { isPlaying = false; foreach (AnimationState s in m_States) { s.enabled = false; s.time = 0f; } }
		/// <summary>
		/// Empty here, while Unity's Sample applies the states' current times to the animated
		/// objects.
		/// </summary>
		public void Sample() { }
		public IEnumerator GetEnumerator() => m_States.ToArray().GetEnumerator();
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
		public float speed { get; set; } = 1f;
		public void SetBool(string name, bool value) => m_Params[name] = value;
		public bool GetBool(string name) => m_Params.TryGetValue(name, out object v) && v is bool b && b;
		public void SetTrigger(string name) => m_Params[name] = true;
		public void SetFloat(string name, float value) => m_Params[name] = value;
	}

	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] Keyframe[] m_Keys;
		public AnimationCurve() { m_Keys = new Keyframe[0]; }
		public AnimationCurve(params Keyframe[] keys) { m_Keys = (Keyframe[])keys.Clone(); Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); }
		public Keyframe[] keys { get => (Keyframe[])m_Keys.Clone(); set => m_Keys = (Keyframe[])value.Clone(); }
		public int length => m_Keys.Length;
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		// Linear between keys, held beyond the ends.
		public float Evaluate(float time)
		{
			if (m_Keys.Length == 0) return 0f;
			if (time <= m_Keys[0].time) return m_Keys[0].value;
			for (int i = 1; i < m_Keys.Length; i++)
				if (time <= m_Keys[i].time)
				{
					Keyframe a = m_Keys[i - 1], b = m_Keys[i];
					float span = b.time - a.time;
					// Tangents are ignored, so every segment is a straight line, unlike Unity's
					// curves, which interpolate using the key tangents.
					return span <= 0f ? b.value : Mathf.LerpUnclamped(a.value, b.value, (time - a.time) / span);
				}
			return m_Keys[m_Keys.Length - 1].value;
		}
	}

	[Serializable]
	public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
	[Serializable]
	public struct GradientAlphaKey { public float alpha; public float time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }

	[Serializable]
	public class Gradient
	{
		[SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		[SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
		public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_ColorKeys.Clone(); set => m_ColorKeys = (GradientColorKey[])value.Clone(); }
		public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_AlphaKeys.Clone(); set => m_AlphaKeys = (GradientAlphaKey[])value.Clone(); }
		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
		public Color Evaluate(float time)
		{
			Color c = Color.white; float a = 1f;
			for (int i = 0; i < m_ColorKeys.Length; i++)
			{
				if (i == 0 && time <= m_ColorKeys[0].time) { c = m_ColorKeys[0].color; break; }
				if (i > 0 && time <= m_ColorKeys[i].time) { var p = m_ColorKeys[i - 1]; var n = m_ColorKeys[i]; c = Color.Lerp(p.color, n.color, (time - p.time) / Math.Max(1e-6f, n.time - p.time)); break; }
				c = m_ColorKeys[i].color;
			}
			for (int i = 0; i < m_AlphaKeys.Length; i++)
			{
				if (i == 0 && time <= m_AlphaKeys[0].time) { a = m_AlphaKeys[0].alpha; break; }
				if (i > 0 && time <= m_AlphaKeys[i].time) { var p = m_AlphaKeys[i - 1]; var n = m_AlphaKeys[i]; a = Mathf.Lerp(p.alpha, n.alpha, (time - p.time) / Math.Max(1e-6f, n.time - p.time)); break; }
				a = m_AlphaKeys[i].alpha;
			}
			c.a = a;
			return c;
		}
	}

	public sealed class ParticleSystem : Component
	{
		bool m_Playing, m_Paused;
		float m_SimulationSpeed = 1f;
		MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);
		MinMaxGradient m_Color = new MinMaxGradient(Color.white);
		MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
		MeshRenderer m_ShapeMeshRenderer;

		public bool isPlaying => m_Playing && !m_Paused;
		public bool isPaused => m_Paused;
		/// <summary>
		/// True only between Play and Stop, while Unity's IsAlive also stays true after Stop as
		/// long as emitted particles remain.
		/// </summary>
		public bool IsAlive() => m_Playing;
		public bool IsAlive(bool withChildren) => m_Playing;
		public void Play() => Play(true);
		public void Play(bool withChildren) { m_Playing = true; m_Paused = false; ForChildren(withChildren, p => p.Play(false)); }
		public void Pause() => Pause(true);
		public void Pause(bool withChildren) { m_Paused = true; ForChildren(withChildren, p => p.Pause(false)); }
		public void Stop() => Stop(true);
		public void Stop(bool withChildren) { m_Playing = false; m_Paused = false; ForChildren(withChildren, p => p.Stop(false)); }
		/// <summary>
		/// Clear and Simulate do nothing here, while in Unity they remove live particles or advance
		/// the system.
		/// </summary>
		public void Clear() { }
		public void Clear(bool withChildren) { }
		public void Simulate(float t) { }
		public void Simulate(float t, bool withChildren) { }
		void ForChildren(bool withChildren, Action<ParticleSystem> act)
		{
			if (!withChildren) return;
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) if ((object)p != this) act(p);
		}

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
		public ShapeModule shape => new ShapeModule(this);

		public struct MainModule
		{
			readonly ParticleSystem m_Ps;
			internal MainModule(ParticleSystem ps) { m_Ps = ps; }
			public float simulationSpeed { get => m_Ps.m_SimulationSpeed; set => m_Ps.m_SimulationSpeed = value; }
			public MinMaxGradient startColor { get => m_Ps.m_StartColor; set => m_Ps.m_StartColor = value; }
		}
		public struct ShapeModule
		{
			readonly ParticleSystem m_Ps;
			internal ShapeModule(ParticleSystem ps) { m_Ps = ps; }
			public MeshRenderer meshRenderer { get => m_Ps.m_ShapeMeshRenderer; set => m_Ps.m_ShapeMeshRenderer = value; }
		}
		public struct EmissionModule
		{
			readonly ParticleSystem m_Ps;
			internal EmissionModule(ParticleSystem ps) { m_Ps = ps; }
			public MinMaxCurve rateOverTime { get => m_Ps.m_RateOverTime; set => m_Ps.m_RateOverTime = value; }
			/// <summary>
			/// Every emission read builds a fresh struct, so this flag is lost and reads false;
			/// Unity's module properties write through to the system.
			/// </summary>
			public bool enabled { get; set; }
		}
		public struct ColorOverLifetimeModule
		{
			readonly ParticleSystem m_Ps;
			internal ColorOverLifetimeModule(ParticleSystem ps) { m_Ps = ps; }
			public MinMaxGradient color { get => m_Ps.m_Color; set => m_Ps.m_Color = value; }
			public bool enabled { get; set; }
		}
		public struct MinMaxCurve
		{
			public float constant;
			public MinMaxCurve(float constant) { this.constant = constant; }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}
		public struct MinMaxGradient
		{
			public Color color;
			public Gradient gradientMin, gradientMax;
			public MinMaxGradient(Color color) { this.color = color; gradientMin = gradientMax = null; }
			public MinMaxGradient(Gradient min, Gradient max) { color = Color.white; gradientMin = min; gradientMax = max; }
			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
		}
	}
}
