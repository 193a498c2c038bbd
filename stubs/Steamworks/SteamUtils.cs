// Stand-in for Steamworks.NET's SteamUtils: there are no images to read, and the app id is unset (0).
namespace Steamworks
{
	public static class SteamUtils
	{
		public static AppId_t GetAppID() => AppId_t.Invalid;

		public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize) => false;
	}
}
