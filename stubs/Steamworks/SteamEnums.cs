// Stand-in for Steamworks.NET's enums that the game and its workshop code use (values as in the Steamworks API).
using System;

namespace Steamworks
{
	/// <summary>
	/// Each enum declares only some of the values Steamworks defines; any other value cast in still
	/// works but prints as its number.
	/// </summary>
	public enum EResult
	{
		k_EResultNone = 0,
		k_EResultOK = 1,
		k_EResultFail = 2,
		k_EResultInvalidParam = 8,
		k_EResultFileNotFound = 9,
		k_EResultAccessDenied = 15,
		k_EResultNotLoggedOn = 21,
		k_EResultIOFailure = 37,
	}

	[Flags]
	public enum EItemState
	{
		k_EItemStateNone = 0,
		k_EItemStateSubscribed = 1,
		k_EItemStateLegacyItem = 2,
		k_EItemStateInstalled = 4,
		k_EItemStateNeedsUpdate = 8,
		k_EItemStateDownloading = 16,
		k_EItemStateDownloadPending = 32,
	}

	[Flags]
	public enum EPersonaChange
	{
		k_EPersonaChangeName = 0x0001,
		k_EPersonaChangeAvatar = 0x0040,
	}

	public enum EUGCQuery
	{
		k_EUGCQuery_RankedByVote = 0,
		k_EUGCQuery_RankedByPublicationDate = 1,
		k_EUGCQuery_RankedByTotalUniqueSubscriptions = 12,
	}

	public enum EUserUGCList
	{
		k_EUserUGCList_Published = 0,
		k_EUserUGCList_Favorited = 5,
		k_EUserUGCList_Subscribed = 6,
	}

	public enum EUserUGCListSortOrder
	{
		k_EUserUGCListSortOrder_CreationOrderDesc = 0,
		k_EUserUGCListSortOrder_SubscriptionDateDesc = 4,
		k_EUserUGCListSortOrder_VoteScoreDesc = 5,
	}

	public enum EUGCMatchingUGCType
	{
		k_EUGCMatchingUGCType_Items = 0,
		k_EUGCMatchingUGCType_Items_ReadyToUse = 2,
	}

	public enum EWorkshopFileType
	{
		k_EWorkshopFileTypeCommunity = 0,
	}

	public enum ERemoteStoragePublishedFileVisibility
	{
		k_ERemoteStoragePublishedFileVisibilityPublic = 0,
		k_ERemoteStoragePublishedFileVisibilityFriendsOnly = 1,
		k_ERemoteStoragePublishedFileVisibilityPrivate = 2,
		k_ERemoteStoragePublishedFileVisibilityUnlisted = 3,
	}

	public enum EUGCReadAction
	{
		k_EUGCRead_Close = 2,
	}

	public enum EOverlayToStoreFlag
	{
		k_EOverlayToStoreFlag_None = 0,
		k_EOverlayToStoreFlag_AddToCartAndShow = 2,
	}

	public enum EActivateGameOverlayToWebPageMode
	{
		k_EActivateGameOverlayToWebPageMode_Default = 0,
	}
}
