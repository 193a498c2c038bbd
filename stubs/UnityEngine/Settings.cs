// Stand-in for UnityEngine's Screen, QualitySettings, Cursor, ScreenCapture, GUIUtility and TextEditor (engine not rebuilt):
// a screen that keeps what is set (in PlayerPrefs, as the engine does), quality values kept, the clipboard kept in memory, screenshots written blank.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
	}

	public static class Screen
	{
		// As the engine does, the chosen resolution and mode are kept in PlayerPrefs and read back at the next start.
		const string WidthKey = "Screenmanager Resolution Width", HeightKey = "Screenmanager Resolution Height";
		const string RefreshKey = "Screenmanager Resolution Refresh Rate", ModeKey = "Screenmanager Fullscreen mode";
		static Resolution? s_Stored;
		static FullScreenMode s_Mode;
		static Resolution s_Current
		{
			get
			{
				if (s_Stored == null)
				{
					s_Stored = new Resolution { width = PlayerPrefs.GetInt(WidthKey, 1920), height = PlayerPrefs.GetInt(HeightKey, 1080), refreshRate = PlayerPrefs.GetInt(RefreshKey, 60) };
					s_Mode = (FullScreenMode)PlayerPrefs.GetInt(ModeKey, (int)FullScreenMode.FullScreenWindow);
				}
				return s_Stored.Value;
			}
			set
			{
				s_Stored = value;
				PlayerPrefs.SetInt(WidthKey, value.width);
				PlayerPrefs.SetInt(HeightKey, value.height);
				PlayerPrefs.SetInt(RefreshKey, value.refreshRate);
			}
		}
		public static int width => s_Current.width;
		public static int height => s_Current.height;
		public static Resolution currentResolution => s_Current;
		/// <summary>
		/// A fixed list of three modes, unlike Unity, which lists the modes the display supports.
		/// </summary>
		public static Resolution[] resolutions => new[]
		{
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1600, height = 900, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 },
		};
		public static FullScreenMode fullScreenMode
		{
			get { _ = s_Current; return s_Mode; }
			set { _ = s_Current; s_Mode = value; PlayerPrefs.SetInt(ModeKey, (int)value); }
		}
		public static void SetResolution(int width, int height, FullScreenMode mode, int preferredRefreshRate)
		{
			// Takes effect at once, unlike Unity, where the switch happens when the current frame
			// ends.
			s_Current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : s_Current.refreshRate };
			fullScreenMode = mode;
		}
		public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, 0);
	}

	public enum ShadowQuality { Disable, HardOnly, All }
	public enum ShadowResolution { Low, Medium, High, VeryHigh }

	public static class QualitySettings
	{
		static int s_Level = 3;
		public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		public static int GetQualityLevel() => s_Level;
		/// <summary>
		/// Only the index is kept: lodBias, shadows and the other values are not switched to the
		/// level's settings as they are in Unity.
		/// </summary>
		public static void SetQualityLevel(int index) => s_Level = index;
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) => s_Level = index;
		public static float lodBias { get; set; } = 1f;
		public static int shadowCascades { get; set; } = 2;
		public static float shadowDistance { get; set; } = 150f;
		public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
		public static int vSyncCount { get; set; } = 1;
	}

	public enum CursorLockMode { None, Locked, Confined }

	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;
	}

	public static class ScreenCapture
	{
		static readonly List<string> s_Pending = new List<string>();
		/// <summary>Nothing is rendered: a blank screen-sized PNG is written at the end of the frame.</summary>
		public static void CaptureScreenshot(string filename) => s_Pending.Add(filename);
		internal static void EndFrame()
		{
			foreach (string f in s_Pending)
			{
				try { System.IO.File.WriteAllBytes(f, new Texture2D(Screen.width, Screen.height).EncodeToPNG()); }
				catch (System.Exception e) { Debug.LogWarning("CaptureScreenshot failed: " + e.Message); }
			}
			s_Pending.Clear();
		}
	}

	public static class GUIUtility
	{
		/// <summary>The clipboard, kept in memory.</summary>
		public static string systemCopyBuffer { get; set; } = "";
	}

	public class TextEditor
	{
		public string text { get; set; } = "";
		bool m_Selected;
		public void SelectAll() => m_Selected = true;
		public void Copy() { if (m_Selected) GUIUtility.systemCopyBuffer = text; }
	}
}
