// Stand-in for Steamworks.NET's SteamUser: the one local user.
namespace Steamworks
{
	public static class SteamUser
	{
		public static CSteamID GetSteamID() => SteamLocal.LocalUser;
	}
}
