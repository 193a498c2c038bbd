// Support for the Steam stand-in (not a Steamworks type): the one local user and the folder under the data folder
// (Application.persistentDataPath + "/Steam/") that holds stats, achievements, cloud files and workshop items.
using System;
using System.IO;
using Newtonsoft.Json;

namespace Steamworks
{
	internal static class SteamLocal
	{
		/// <summary>The local user's id (an individual account in the public universe).</summary>
		internal const ulong LocalSteamId = 76561197960265729ul;
		/// <summary>Environment variable that names the local user; "Player" when unset.</summary>
		internal const string PersonaNameVariable = "STEAM_PERSONA_NAME";

		internal static CSteamID LocalUser => new CSteamID(LocalSteamId);

		internal static string PersonaName
		{
			get
			{
				string name = Environment.GetEnvironmentVariable(PersonaNameVariable);
				return string.IsNullOrWhiteSpace(name) ? "Player" : name;
			}
		}

		internal static string Root => Path.Combine(UnityEngine.Application.persistentDataPath, "Steam");
		internal static string RemoteFolder => Path.Combine(Root, "remote");
		internal static string WorkshopFolder => Path.Combine(Root, "workshop");
		internal static string ScreenshotFolder => Path.Combine(Root, "screenshots");

		internal static void EnsureFolders()
		{
			Directory.CreateDirectory(Root);
			Directory.CreateDirectory(RemoteFolder);
			Directory.CreateDirectory(WorkshopFolder);
		}

		internal static uint UnixNow => (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		internal static T ReadJson<T>(string path) where T : new()
		{
			try
			{
				if (File.Exists(path))
					return JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T();
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning("Steam stand-in: could not read " + path + ": " + e.Message);
			}
			return new T();
		}

		internal static void WriteJson(string path, object value)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
		}
	}
}
