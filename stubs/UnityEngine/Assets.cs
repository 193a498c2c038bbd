// Stand-in for UnityEngine's asset access (engine not rebuilt): Resources (the repository has no engine assets, so a blank
// asset of the asked type is given: a prefab object outside every scene, a ScriptableObject, a texture, a TextAsset from <dataPath>/Resources/<path>.txt or an empty one),
// TextAsset, AssetBundle (none load), WWW (through the BestHTTP stand-in: local addresses only), JsonUtility (public and [SerializeField] fields, over Newtonsoft.Json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();

		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (s_Loaded.TryGetValue((path, systemTypeInstance), out Object o) && o != null) return o;
			o = Blank(path, systemTypeInstance);
			if (o != null) s_Loaded[(path, systemTypeInstance)] = o;
			return o;
		}
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }

		static Object Blank(string path, Type type)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) { var so = ScriptableObject.CreateInstance(type); so.name = name; return so; }
			if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(2, 2) { name = name };
			// A text asset the repository keeps as data: <dataPath>/Resources/<path>.txt.
			if (type == typeof(TextAsset))
			{
				string file = System.IO.Path.Combine(Application.dataPath, "Resources", path + ".txt");
				return new TextAsset(System.IO.File.Exists(file) ? System.IO.File.ReadAllText(file) : "") { name = name };
			}
			if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(2, 2) { name = name }, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
			if (type == typeof(GameObject) || type == typeof(Object)) { GameObject prefab = GameObject.CreateAsset(name); prefab.m_IsBlank = true; return prefab; }
			if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
			{
				GameObject go = GameObject.CreateAsset(name); go.m_IsBlank = true;
				if (type == typeof(Transform)) return go.transform;
				Component c = go.AddComponent(type);
				BlankObjects.FillPrefab(c);
				return c;
			}
			// Other assets (materials, shaders, meshes, clips...) come as blank ones of their type.
			if (type == typeof(Material)) return new Material((Shader)null) { name = name };
			if (!type.IsAbstract && type != typeof(Object) && type.GetConstructor(Type.EmptyTypes) != null)
			{
				var asset = (Object)Activator.CreateInstance(type);
				asset.name = name;
				return asset;
			}
			return null;
		}
	}

	public class TextAsset : Object
	{
		readonly string m_Text;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Text = text ?? ""; }
		public string text => m_Text;
		public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(m_Text);
		public override string ToString() => m_Text;
	}

	public sealed class AssetBundle : Object
	{
		/// <summary>The engine's bundle format cannot be read here: nothing loads.</summary>
		public static AssetBundle LoadFromFile(string path) { Debug.LogWarning("AssetBundle not loaded (no engine): " + path); return null; }
		public static void UnloadAllAssetBundles(bool unloadAllObjects) { }
		public T[] LoadAllAssets<T>() where T : Object => new T[0];
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	/// <summary>A GET sent through the BestHTTP stand-in, so the same rule holds: the game's remote hosts reach the local
	/// stand-in of its servers, loopback and file addresses are reached as they are, anything else ends with "offline".
	/// Done when the answer has come back to the main thread; error is null for a 2xx answer.</summary>
	public class WWW : CustomYieldInstruction
	{
		BestHTTP.HTTPResponse m_Response;

		public WWW(string url)
		{
			this.url = url;
			if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
			{
				isDone = true;
				error = "malformed URL";
				return;
			}
			new BestHTTP.HTTPRequest(uri, BestHTTP.HTTPMethods.Get, (request, response) =>
			{
				m_Response = response;
				error = response == null ? "Cannot connect to destination host"
					: response.IsSuccess ? null
					: response.StatusCode == 0 ? response.Message : response.StatusCode + " " + response.Message;
				isDone = true;
			}).Send();
		}
		public string url { get; }
		public bool isDone { get; private set; }
		public string error { get; private set; }
		public string text => m_Response?.DataAsText ?? "";
		public byte[] bytes => m_Response?.Data ?? new byte[0];
		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(2, 2);
				if (bytes.Length > 0) t.LoadImage(bytes);
				return t;
			}
		}
		public override bool keepWaiting => !isDone;
	}

	public static class JsonUtility
	{
		static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			NullValueHandling = NullValueHandling.Include,
		};

		public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json, s_Settings);
		public static object FromJson(string json, Type type) => string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject(json, type, s_Settings);
		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);

		// The engine's serialiser: public fields and [SerializeField] fields, no properties.
		sealed class FieldResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var members = new List<MemberInfo>();
				for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
							members.Add(f);
				return members;
			}
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}
		}
	}

	public struct LayerMask
	{
		// The project's layers (names it asks for) after the engine's built-in ones.
		static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Floor", "Wall", "CustomWater", "Content", "Bridge", "RoadBridge", "UI_Layer2", "UI_Overlay", "UI_PanelBackground" };
		int m_Mask;
		public int value { get => m_Mask; set => m_Mask = value; }
		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
		public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_Names, layerName);
		public static string LayerToName(int layer) => layer >= 0 && layer < s_Names.Length ? s_Names[layer] : "";
	}

	public static class PlayerPrefs
	{
		// Kept in persistentDataPath/PlayerPrefs.json; Save writes it.
		sealed class Store { public Dictionary<string, int> ints = new(); public Dictionary<string, float> floats = new(); public Dictionary<string, string> strings = new(); }
		static Store s_Store;
		static string FilePath => System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
		static Store Data
		{
			get
			{
				if (s_Store != null) return s_Store;
				try { s_Store = System.IO.File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(System.IO.File.ReadAllText(FilePath)) : null; }
				catch (Exception e) { Debug.LogWarning("PlayerPrefs unreadable, starting empty: " + e.Message); }
				return s_Store ??= new Store();
			}
		}
		static void Remove(string key) { Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key); }
		public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; }
		public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; }
		public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value ?? ""; }
		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) => Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static float GetFloat(string key, float defaultValue) => Data.floats.TryGetValue(key, out float v) ? v : defaultValue;
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Data.strings.TryGetValue(key, out string v) ? v : defaultValue;
		public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
		public static void Save()
		{
			System.IO.Directory.CreateDirectory(Application.persistentDataPath);
			System.IO.File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented));
		}
	}
}
