// Stand-in for UnityEngine's rendering types (engine not rebuilt): Camera, Canvas, CanvasGroup, Renderer family, Mesh,
// Material, MaterialPropertyBlock, Shader, Sprite, Light, Projector, RenderSettings, Graphics. They hold values and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

	public sealed class Camera : Behaviour
	{
		static readonly List<Camera> s_All = new List<Camera>();
		public Camera() { s_All.Add(this); }
		/// <summary>The first enabled camera tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				s_All.RemoveAll(c => c.m_Destroyed);
				foreach (Camera c in s_All) if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}
		public int cullingMask { get; set; } = -1;
		public DepthTextureMode depthTextureMode { get; set; }
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float depth { get; set; }
		public RenderTexture targetTexture { get; set; }
		public float aspect => pixelWidth / (float)Math.Max(1, pixelHeight);
		public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
		/// <summary>
		/// Renders nothing, unlike Unity, where Render draws the camera's view into its target
		/// texture or the screen.
		/// </summary>
		public void Render() { }

		// Viewport (0..1) <-> world through a pinhole or orthographic projection of this transform.
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Transform t = transform;
			float h = orthographic ? orthographicSize : v.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float w = h * aspect;
			Vector3 local = new Vector3((v.x * 2f - 1f) * w, (v.y * 2f - 1f) * h, v.z);
			return t.position + t.rotation * local;
		}
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (p - t.position);
			float h = orthographic ? orthographicSize : local.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			if (Mathf.Abs(h) < 1e-6f) h = 1e-6f;
			float w = h * aspect;
			return new Vector3((local.x / w + 1f) * 0.5f, (local.y / h + 1f) * 0.5f, local.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
		public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		public Ray ScreenPointToRay(Vector3 s)
		{
			Vector3 v = ScreenToViewportPoint(s);
			if (orthographic) return new Ray(ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane)), transform.forward);
			Vector3 far = ViewportToWorldPoint(new Vector3(v.x, v.y, 1f));
			return new Ray(transform.position, far - transform.position);
		}
	}

	public sealed class Canvas : Behaviour
	{
		public float scaleFactor { get; set; } = 1f;
		public int sortingOrder { get; set; }
		public Canvas rootCanvas { get { Canvas c = this; for (Transform t = transform.parent; t != null; t = t.parent) { Canvas p = t.GetComponent<Canvas>(); if (p != null) c = p; } return c; } }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
	}

	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		public bool enabled { get; set; } = true;
		/// <summary>
		/// Always false here because nothing is drawn, unlike Unity, where it is true while any
		/// camera sees the renderer.
		/// </summary>
		public bool isVisible => false;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public int sortingOrder { get; set; }
		/// <summary>
		/// A zero-size box at the transform's position, unlike Unity, which gives the world-space
		/// box around the drawn mesh.
		/// </summary>
		public Bounds bounds => new Bounds(transform.position, Vector3.zero);
		public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set => m_Materials = new[] { value }; }
		// A renderer with no material gets its own instance of the engine's default material when its material is read.
		public Material material { get => sharedMaterial ?? (sharedMaterial = new Material(Shader.Find("Standard"))); set => sharedMaterial = value; }
		/// <summary>
		/// Returns the renderer's own Material objects, and material returns the shared one once it
		/// is set. In Unity, reading materials or material gives copies made for this renderer. So
		/// here, a change made through them reaches every renderer that shares the material.
		/// </summary>
		public Material[] materials { get => (Material[])m_Materials.Clone(); set => m_Materials = value ?? new Material[0]; }
		public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = value ?? new Material[0]; }
		MaterialPropertyBlock m_Block;
		public void SetPropertyBlock(MaterialPropertyBlock properties) { m_Block = properties; }
		/// <summary>
		/// The materialIndex is ignored, and one block is kept for all materials, unlike Unity,
		/// which keeps a block for each material index.
		/// </summary>
		public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) { m_Block = properties; }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		/// <summary>
		/// Returns the shared mesh itself and makes a new empty one only when none is set, unlike
		/// Unity, which gives this filter its own copy of a shared mesh.
		/// </summary>
		public Mesh mesh { get => sharedMesh ??= new Mesh(); set => sharedMesh = value; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}
	public class BoxCollider : Collider { public Vector3 center { get; set; } public Vector3 size { get; set; } = Vector3.one; }
	public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } }

	public sealed class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public LightShadows shadows { get; set; }
	}
	public enum LightShadows { None, Hard, Soft }

	public sealed class Projector : Behaviour
	{
		public float orthographicSize { get; set; } = 10f;
		public bool orthographic { get; set; }
		public Material material { get; set; }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
		static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();
		/// <summary>
		/// Always makes a new shader with the given name, so two calls give different objects,
		/// unlike Unity, which returns null for a name it has no shader for.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
		public static int PropertyToID(string name)
		{
			if (!s_Ids.TryGetValue(name, out int id)) { id = s_Ids.Count + 1; s_Ids[name] = id; }
			return id;
		}
		public static void SetGlobalInt(int nameID, int value) => s_Globals[nameID] = value;
		public static void SetGlobalInt(string name, int value) => s_Globals[PropertyToID(name)] = value;
		public static void SetGlobalFloat(int nameID, float value) => s_Globals[nameID] = value;
		public static void SetGlobalFloat(string name, float value) => s_Globals[PropertyToID(name)] = value;
	}

	// Named values of a material or property block, keyed by property id.
	public class MaterialPropertyBlock
	{
		internal readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();
		public void Clear() => m_Values.Clear();
		internal void CopyFrom(MaterialPropertyBlock other) { m_Values.Clear(); if (other != null) foreach (var kv in other.m_Values) m_Values[kv.Key] = kv.Value; }
		public void SetFloat(string name, float value) => m_Values[Shader.PropertyToID(name)] = value;
		public void SetFloat(int nameID, float value) => m_Values[nameID] = value;
		public void SetInt(string name, int value) => m_Values[Shader.PropertyToID(name)] = (float)value;
		public void SetInt(int nameID, int value) => m_Values[nameID] = (float)value;
		public void SetColor(string name, Color value) => m_Values[Shader.PropertyToID(name)] = value;
		public void SetColor(int nameID, Color value) => m_Values[nameID] = value;
		public void SetVector(string name, Vector4 value) => m_Values[Shader.PropertyToID(name)] = value;
		public void SetVector(int nameID, Vector4 value) => m_Values[nameID] = value;
		public void SetTexture(string name, Texture value) => m_Values[Shader.PropertyToID(name)] = value;
		public void SetTexture(int nameID, Texture value) => m_Values[nameID] = value;
		public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
		public float GetFloat(int nameID) => m_Values.TryGetValue(nameID, out object v) && v is float f ? f : 0f;
	}

	public class Material : Object
	{
		readonly MaterialPropertyBlock m_Props = new MaterialPropertyBlock();
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; m_Props.CopyFrom(source.m_Props); renderQueue = source.renderQueue; }
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = -1;
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public void SetFloat(string name, float value) => m_Props.SetFloat(name, value);
		public void SetFloat(int nameID, float value) => m_Props.SetFloat(nameID, value);
		public void SetInt(string name, int value) => m_Props.SetInt(name, value);
		public void SetColor(string name, Color value) => m_Props.SetColor(name, value);
		public void SetColor(int nameID, Color value) => m_Props.SetColor(nameID, value);
		public void SetVector(string name, Vector4 value) => m_Props.SetVector(name, value);
		public void SetVector(int nameID, Vector4 value) => m_Props.SetVector(nameID, value);
		public void SetTexture(string name, Texture value) => m_Props.SetTexture(name, value);
		public void SetTexture(int nameID, Texture value) => m_Props.SetTexture(nameID, value);
		public float GetFloat(string name) => m_Props.GetFloat(name);
		public void SetTextureScale(string name, Vector2 value) => m_Props.SetVector(name + "_ST_scale", value);
		public Vector2 GetTextureScale(string name) => m_Props.m_Values.TryGetValue(Shader.PropertyToID(name + "_ST_scale"), out object v) && v is Vector4 s ? (Vector2)s : Vector2.one;
		public Color GetColor(string name) => m_Props.m_Values.TryGetValue(Shader.PropertyToID(name), out object v) && v is Color c ? c : Color.white;
		public Texture GetTexture(string name) => m_Props.m_Values.TryGetValue(Shader.PropertyToID(name), out object v) ? v as Texture : null;
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		/// <summary>
		/// Centred on the origin whatever the pivot, unlike Unity, where the pivot offsets the
		/// sprite's bounds.
		/// </summary>
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
			new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static float fogDensity { get; set; } = 0.01f;
		public static Material skybox { get; set; }
	}

	public static class Graphics
	{
		/// <summary>Copies the whole pixels of one texture into another of the same size.</summary>
		public static void CopyTexture(Texture src, Texture dst)
		{
			// Copies only between two Texture2D of equal size and leaves any other pair, such as a
			// RenderTexture, unchanged, unlike Unity, which also copies between other kinds of
			// texture.
			if (src is Texture2D s && dst is Texture2D d && s.width == d.width && s.height == d.height) d.SetPixels32(s.GetPixels32());
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
