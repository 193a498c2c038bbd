// Stand-in for UnityEngine's Time and Application (engine not rebuilt).
// Time: each frame is a fixed step of 1/60 s (deltaTime, time, unscaledDeltaTime). realtimeSinceStartup follows the real
// clock but advances at least one step per frame, so real-time waits end after a bounded number of frames.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		public const float Step = 1f / 60f;
		internal static int s_FrameCount;
		static float s_Time;
		static readonly Stopwatch s_FrameClock = Stopwatch.StartNew();
		static double s_RealBase;

		public static float deltaTime => Step;
		public static float unscaledDeltaTime => Step;
		public static float time => s_Time;
		public static int frameCount => s_FrameCount;
		public static float realtimeSinceStartup => (float)(s_RealBase + s_FrameClock.Elapsed.TotalSeconds);

		internal static void EndFrame()
		{
			s_FrameCount++;
			s_Time += Step;
			s_RealBase += Math.Max(s_FrameClock.Elapsed.TotalSeconds, Step);
			s_FrameClock.Restart();
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		internal static string s_DataPath = AppContext.BaseDirectory;
		internal static string s_PersistentDataPath = System.IO.Path.Combine(AppContext.BaseDirectory, "PersistentData");
		internal static string s_StreamingAssetsPath = System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

		public static string dataPath => s_DataPath;
		public static string persistentDataPath => s_PersistentDataPath;
		public static string streamingAssetsPath => s_StreamingAssetsPath;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
		/// <summary>NotReachable unless the start allows the network (nothing leaves the machine by default).</summary>
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.NotReachable;
		public static int targetFrameRate { get; set; } = -1;
		/// <summary>Whether Debug writes to the console (the start may silence it).</summary>
		public static bool logToConsole { get; set; } = true;

		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void RaiseLog(string text, string stackTrace, LogType type) => logMessageReceived?.Invoke(text, stackTrace, type);

		public static void Quit() { EngineLoop.quitRequested = true; }
		public static void OpenURL(string url) { Debug.Log("OpenURL (not opened): " + url); }
	}
}
