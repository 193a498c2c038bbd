// Stand-in for Steamworks.NET's SteamFriends: only the local user is known (no friends, no avatars), and the
// overlay is not there: its calls are logged and show nothing.
namespace Steamworks
{
	public static class SteamFriends
	{
		public static string GetPersonaName() => SteamLocal.PersonaName;

		/// <summary>The local user's name for the local id; "[unknown]" for anyone else, as Steam answers for users it has no data on.</summary>
		public static string GetFriendPersonaName(CSteamID steamIDFriend)
			=> steamIDFriend.m_SteamID == SteamLocal.LocalSteamId ? SteamLocal.PersonaName : "[unknown]";

		/// <summary>False: nothing is fetched, whatever is known is already there (no PersonaStateChange_t follows).</summary>
		public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly) => false;

		/// <summary>0: the user has no avatar image.</summary>
		public static int GetLargeFriendAvatar(CSteamID steamIDFriend) => 0;

		public static int GetMediumFriendAvatar(CSteamID steamIDFriend) => 0;

		public static void ActivateGameOverlay(string pchDialog)
			=> UnityEngine.Debug.Log("Steam overlay (not shown): " + pchDialog);

		public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default)
			=> UnityEngine.Debug.Log("Steam overlay web page (not shown): " + pchURL);

		public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag)
			=> UnityEngine.Debug.Log("Steam overlay store page (not shown): app " + nAppID);

		public static void ActivateGameOverlayInviteDialogConnectString(string pchConnectString)
			=> UnityEngine.Debug.Log("Steam overlay invite dialog (not shown)");
	}
}
