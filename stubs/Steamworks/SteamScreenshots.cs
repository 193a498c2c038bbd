// Stand-in for Steamworks.NET's SteamScreenshots: there is no screenshot library; calls are logged only.
namespace Steamworks
{
	public static class SteamScreenshots
	{
		static uint s_NextHandle = 1;

		public static void HookScreenshots(bool bHook) { }

		public static void TriggerScreenshot() => UnityEngine.Debug.Log("Steam screenshot requested (no library)");

		public static ScreenshotHandle AddScreenshotToLibrary(string pchFilename, string pchThumbnailFilename, int nWidth, int nHeight)
		{
			UnityEngine.Debug.Log("Steam screenshot library (not kept): " + pchFilename);
			return new ScreenshotHandle(s_NextHandle++);
		}
	}
}
