// Stand-in for Steamworks.NET's SteamAPI: the Steam client is not present; Init always succeeds for one local user,
// and RunCallbacks delivers what the stand-in's calls have queued.
namespace Steamworks
{
	public static class SteamAPI
	{
		public static bool IsInitialized { get; private set; }

		public static bool Init()
		{
			SteamLocal.EnsureFolders();
			IsInitialized = true;
			return true;
		}

		public static void Shutdown()
		{
			if (!IsInitialized)
				return;
			SteamUserStats.StoreStats();
			IsInitialized = false;
		}

		public static void RunCallbacks() => SteamDispatch.Run();
	}
}
