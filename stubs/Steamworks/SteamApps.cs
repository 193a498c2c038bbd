// Stand-in for Steamworks.NET's SteamApps: no DLC or other app is owned or installed, and the game has no launch
// parameters.
namespace Steamworks
{
	public static class SteamApps
	{
		public static bool BIsDlcInstalled(AppId_t appID) => false;

		public static string GetLaunchQueryParam(string pchKey) => "";
	}
}
