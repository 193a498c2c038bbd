/*
 * Wraps the Steam Workshop UGC calls for the game. Asynchronous requests go through Call, which
 * keeps a one-off call result alive until Steam answers and then runs a handler that updates local
 * caches or flags and raises one of the static events. Query answers pass through ReadQueryResult,
 * which fills the details, metadata and children caches and starts preview downloads, so later
 * getters answer locally without asking Steam. Browsing shares one reusable search call result,
 * while the user-list queries chain page after page. Publishing creates an item when none exists,
 * stores its id with the map or mod, stages the content and submits one update, with isPublishing
 * raised until Steam answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;

/// <summary>
/// The game's side of the Steam Workshop: browsing queries, cached item details, metadata,
/// children and preview images, subscriptions, installs and downloads, votes and favourites, and
/// publishing or unpublishing maps and mods. Steam answers asynchronously, so every result is
/// passed on through the static events.
/// </summary>
public class WorkshopManager : ResourceSingleton<WorkshopManager>
{
	/// <summary>
	/// An installed subscribed item and the folder Steam installed it into.
	/// </summary>
	public class InstalledFile
	{
		public string directory;
		public ulong publishedFileId;
	}

	/// <summary>
	/// Staging folder name under the persistent data path; each item gets its own subfolder named
	/// by its id.
	/// </summary>
	private const string UPLOAD_FOLDER = "WorkshopUpload";
	private const string PREVIEW_FILE_NAME = "preview.png";
	/// <summary>
	/// Upper bound on the child ids read per item; an item reporting 300 children has only its
	/// first 256 read into the cache.
	/// </summary>
	private const uint MAX_CHILDREN = 256;

	public static event Action<ulong> onSubscribeEvent;
	public static event Action<ulong> onUnsubscribeEvent;
	public static event Action<ulong> onInstallEvent;
	/// <summary>
	/// Raised for every finished download with this game's app id, also after a failure that has
	/// already raised onDownloadFailedEvent.
	/// </summary>
	public static event Action<ulong> onDownloadEvent;
	/// <summary>
	/// An item asked for will not arrive: its subscription or its download failed.
	/// </summary>
	public static event Action<ulong> onDownloadFailedEvent;
	/// <summary>
	/// Raised once per answered QueryItem call, whether the query succeeded or not, so listeners
	/// can stop waiting either way.
	/// </summary>
	public static event Action<ulong> onQueryItemCompleted;
	public static event Action<ulong> onPersonaNameChange;
	/// <summary>
	/// Raised only after the preview texture has been decoded and cached, so TryGetPreviewImage
	/// succeeds from then on.
	/// </summary>
	public static event Action<PublishedFileId_t> onPreviewImageLoaded;
	/// <summary>
	/// Raised only by QueryItem; searches and list queries fill the same caches without raising it.
	/// </summary>
	public static event Action<SteamUGCDetails_t> onDetailsUpdated;
	public static event Action onSearchCompleted;
	/// <summary>
	/// Item id, voted up, voted down.
	/// </summary>
	public static event Action<ulong, bool, bool> onSceneratioRated;
	/// <summary>
	/// Mod, item id, result, whether the user must still accept the workshop agreement.
	/// </summary>
	public static event Action<ModEntry, ulong, EResult, bool> onModPublishComplete;
	public static event Action<ModEntry, ulong, EResult> onModUnpublishComplete;
	public static event Action<ScenarioFile, ScenarioGame, ulong, EResult, bool> onScenarioPublishComplete;
	public static event Action<ScenarioFile, ScenarioGame, ulong, EResult> onScenarioUnpublishComplete;

	/// <summary>
	/// The items the local user has published, filled by QueryUserPublishedItems.
	/// </summary>
	public HashSet<PublishedFileId_t> publishedFieldHash = new HashSet<PublishedFileId_t>();

	/// <summary>
	/// Keyed by item id and written by ReadQueryResult, also for items Steam reported as failed, so
	/// a key here does not prove the item exists.
	/// </summary>
	private Dictionary<ulong, SteamUGCDetails_t> detailsDict = new Dictionary<ulong, SteamUGCDetails_t>();
	private Dictionary<ulong, string> metadataDict = new Dictionary<ulong, string>();
	/// <summary>
	/// Holds an empty list for items read without children, so TryGetChildren still answers true
	/// for them.
	/// </summary>
	private Dictionary<ulong, List<ulong>> childrenDict = new Dictionary<ulong, List<ulong>>();
	private Dictionary<ulong, Texture2D> previewImageDict = new Dictionary<ulong, Texture2D>();
	/// <summary>
	/// Items whose preview fetch has started or finished; an entry is removed again when the fetch
	/// fails, which lets a later call retry.
	/// </summary>
	private HashSet<ulong> previewImageRequestedHash = new HashSet<ulong>();
	/// <summary>
	/// Items with a QueryItem on its way; the entry is removed as soon as the answer arrives,
	/// success or not.
	/// </summary>
	private HashSet<ulong> queryItemPendingHash = new HashSet<ulong>();
	/// <summary>
	/// Filled by QueryFavourites and kept in step by SetFavourited once Steam confirms a change.
	/// </summary>
	private HashSet<ulong> favouritesHash = new HashSet<ulong>();

	private List<SteamUGCDetails_t> searchResults = new List<SteamUGCDetails_t>();
	/// <summary>
	/// Page of the last search sent, starting at 1; HasNextPage multiplies it by the page size.
	/// </summary>
	private uint searchPageIndex = 1;
	private uint totalSearchResultCount;
	/// <summary>
	/// Reused for every search; setting it on a new call drops any earlier call it was still
	/// waiting on, so only the latest search fills searchResults.
	/// </summary>
	private CallResult<SteamUGCQueryCompleted_t> searchCallResult;

	/// <summary>
	/// A single flag shared by map and mod publishing and unpublishing; set when a request starts
	/// and cleared on every path that ends it.
	/// </summary>
	private bool isPublishing;

	/// <summary>
	/// Call results waiting for Steam; held here so each stays alive until it is answered.
	/// </summary>
	private List<object> pendingCallResults = new List<object>();

	private Callback<ItemInstalled_t> itemInstalledCallback;
	private Callback<DownloadItemResult_t> downloadItemResultCallback;
	private Callback<PersonaStateChange_t> personaStateChangeCallback;

	private void Awake()
	{
		// These callbacks fire for any app and any item, which is why their handlers check the app
		// id.
		itemInstalledCallback = Callback<ItemInstalled_t>.Create(OnItemInstalled);
		downloadItemResultCallback = Callback<DownloadItemResult_t>.Create(OnDownloadItemResult);
		personaStateChangeCallback = Callback<PersonaStateChange_t>.Create(OnPersonaStateChange);
		searchCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSearchQueryCompleted);
	}

	protected override void OnDestroy()
	{
		// Disposing unregisters the callbacks so Steam stops calling into a destroyed manager.
		itemInstalledCallback?.Dispose();
		downloadItemResultCallback?.Dispose();
		personaStateChangeCallback?.Dispose();
		searchCallResult?.Dispose();
		base.OnDestroy();
	}

	private static bool IsReady
	{
		// Every public entry point checks this first, and the requests return or report failure at
		// once when Steam is not initialised.
		get { return SteamManager.Initialized; }
	}

	private static AppId_t AppId
	{
		// The game's own app id, used both as creator and consumer app in queries and to filter
		// callbacks.
		get { return SteamUtils.GetAppID(); }
	}

	/// <summary>
	/// Sets a one-off call result; it is dropped from the pending list once Steam answers.
	/// </summary>
	private void Call<T>(SteamAPICall_t apiCall, Action<T, bool> onResult) where T : struct
	{
		// Declared before Create because the lambda refers to the variable; the handler only runs
		// once Steam answers, by which time it has been assigned.
		CallResult<T> callResult = null;
		callResult = CallResult<T>.Create((result, ioFailure) =>
		{
			// Removed before the handler runs, so the list only ever holds call results still
			// waiting.
			pendingCallResults.Remove(callResult);
			onResult(result, ioFailure);
		});
		pendingCallResults.Add(callResult);
		callResult.Set(apiCall);
	}

	//======================================================================================================
	// Items: state, install and download
	//======================================================================================================

	public bool CheckItemState(ulong publishedFileId, EItemState itemState)
	{
		// An id of 0 is never a real item, so it answers false without asking Steam.
		if (!IsReady || publishedFileId == 0)
		{
			return false;
		}
		uint state = SteamUGC.GetItemState(new PublishedFileId_t(publishedFileId));
		// Item state is a bit mask: the result is true when any bit of itemState is set, e.g.
		// asking for installed on an installed item that also needs an update is still true.
		return (state & (uint)itemState) != 0;
	}

	public bool DoesItemNeedUpdate(ulong publishedFileId)
	{
		return CheckItemState(publishedFileId, EItemState.k_EItemStateNeedsUpdate);
	}

	/// <summary>
	/// The folder Steam installed the item into, or an empty string when it is not installed.
	/// </summary>
	public string GetWorkshopFolder(ulong publishedFileId)
	{
		if (!IsReady || publishedFileId == 0)
		{
			return string.Empty;
		}
		// 1024 is the size of the folder buffer; the size on disk and timestamp are not used.
		if (SteamUGC.GetItemInstallInfo(new PublishedFileId_t(publishedFileId), out ulong sizeOnDisk, out string folder, 1024, out uint timeStamp))
		{
			return folder;
		}
		return string.Empty;
	}

	public string GetWorkshopFolder(PublishedFileId_t publishedFileId)
	{
		return GetWorkshopFolder(publishedFileId.m_PublishedFileId);
	}

	/// <summary>
	/// Every subscribed item that Steam reports installed, with its install folder.
	/// </summary>
	public List<InstalledFile> GetInstalledSubscribedItemDirectories()
	{
		var installedFiles = new List<InstalledFile>();
		if (!IsReady)
		{
			return installedFiles;
		}

		// Asking for the count first lets the id array be sized exactly.
		uint count = SteamUGC.GetNumSubscribedItems();
		if (count == 0)
		{
			return installedFiles;
		}
		var subscribedIds = new PublishedFileId_t[count];
		// Steam returns how many ids it filled, which may differ from the count asked for, so the
		// loop uses the returned value.
		count = SteamUGC.GetSubscribedItems(subscribedIds, count);
		for (int i = 0; i < count; i++)
		{
			PublishedFileId_t id = subscribedIds[i];
			// Subscribed but not yet installed items are skipped, as are those whose install info
			// is missing or has an empty folder.
			if ((SteamUGC.GetItemState(id) & (uint)EItemState.k_EItemStateInstalled) == 0)
			{
				continue;
			}
			if (SteamUGC.GetItemInstallInfo(id, out ulong sizeOnDisk, out string folder, 1024, out uint timeStamp) && !string.IsNullOrEmpty(folder))
			{
				installedFiles.Add(new InstalledFile
				{
					directory = folder,
					publishedFileId = id.m_PublishedFileId,
				});
			}
		}
		return installedFiles;
	}

	public void StartDownload(ulong publishedFileId)
	{
		if (!IsReady)
		{
			return;
		}
		// The second argument asks Steam for a high-priority download; a refusal is reported at
		// once through onDownloadFailedEvent instead of through the later callback.
		if (!SteamUGC.DownloadItem(new PublishedFileId_t(publishedFileId), true))
		{
			Debug.LogWarningFormat("#WORKSHOP# DownloadItem refused: {0}", publishedFileId);
			onDownloadFailedEvent?.Invoke(publishedFileId);
		}
	}

	/// <summary>
	/// Downloaded fraction of the item, from 0 to 1.
	/// </summary>
	public float CheckDownloadProgress(ulong publishedFileId)
	{
		if (!IsReady)
		{
			return 0f;
		}
		if (SteamUGC.GetItemDownloadInfo(new PublishedFileId_t(publishedFileId), out ulong bytesDownloaded, out ulong bytesTotal) && bytesTotal > 0)
		{
			// Dividing as doubles avoids integer division, e.g. 512 of 2048 bytes gives 0.25; an
			// unknown total of 0 returns 0 instead of dividing by zero.
			return Mathf.Clamp01((float)((double)bytesDownloaded / bytesTotal));
		}
		return 0f;
	}

	private void OnItemInstalled(ItemInstalled_t callback)
	{
		// Installs of other apps' items arrive through the same callback and are ignored.
		if (callback.m_unAppID != AppId)
		{
			return;
		}
		onInstallEvent?.Invoke(callback.m_nPublishedFileId.m_PublishedFileId);
	}

	private void OnDownloadItemResult(DownloadItemResult_t callback)
	{
		if (callback.m_unAppID != AppId)
		{
			return;
		}
		// A failed download raises onDownloadFailedEvent and then onDownloadEvent as well.
		if (callback.m_eResult != EResult.k_EResultOK)
		{
			Debug.LogWarningFormat("#WORKSHOP# download of {0} failed: {1}", callback.m_nPublishedFileId, callback.m_eResult);
			onDownloadFailedEvent?.Invoke(callback.m_nPublishedFileId.m_PublishedFileId);
		}
		onDownloadEvent?.Invoke(callback.m_nPublishedFileId.m_PublishedFileId);
	}

	//======================================================================================================
	// Subscriptions
	//======================================================================================================

	public void SubscribeItem(ulong publishedFileId)
	{
		if (!IsReady)
		{
			return;
		}
		Call<RemoteStorageSubscribePublishedFileResult_t>(SteamUGC.SubscribeItem(new PublishedFileId_t(publishedFileId)), (result, ioFailure) =>
		{
			// A failed subscription counts as a failed download, since the item will not arrive.
			if (ioFailure || result.m_eResult != EResult.k_EResultOK)
			{
				Debug.LogWarningFormat("#WORKSHOP# subscribe to {0} failed: {1}", publishedFileId, ioFailure ? EResult.k_EResultIOFailure : result.m_eResult);
				onDownloadFailedEvent?.Invoke(publishedFileId);
				return;
			}
			onSubscribeEvent?.Invoke(publishedFileId);
		});
	}

	public void UnsubscribeItem(ulong publishedFileId)
	{
		if (!IsReady)
		{
			return;
		}
		Call<RemoteStorageUnsubscribePublishedFileResult_t>(SteamUGC.UnsubscribeItem(new PublishedFileId_t(publishedFileId)), (result, ioFailure) =>
		{
			if (ioFailure || result.m_eResult != EResult.k_EResultOK)
			{
				Debug.LogWarningFormat("#WORKSHOP# unsubscribe from {0} failed: {1}", publishedFileId, ioFailure ? EResult.k_EResultIOFailure : result.m_eResult);
				return;
			}
			onUnsubscribeEvent?.Invoke(publishedFileId);
		});
	}

	//======================================================================================================
	// Item details, metadata, children and preview images
	//======================================================================================================

	/// <summary>
	/// Asks Steam for the details, metadata and children of one item. A query already on its way
	/// for the same item is not sent twice.
	/// </summary>
	public void QueryItem(ulong publishedFileId)
	{
		// Repeat calls for an item already being queried return here, so each item has at most one
		// query in flight.
		if (!IsReady || publishedFileId == 0 || queryItemPendingHash.Contains(publishedFileId))
		{
			return;
		}

		// A details request for exactly one item.
		UGCQueryHandle_t handle = SteamUGC.CreateQueryUGCDetailsRequest(new PublishedFileId_t[] { new PublishedFileId_t(publishedFileId) }, 1);
		// When no handle could be created nothing is marked pending, so a later call can try
		// again.
		if (handle == UGCQueryHandle_t.Invalid)
		{
			return;
		}
		// Must be set before sending, otherwise ReadQueryResult finds no metadata or children in
		// the answer.
		SetQueryReturns(handle);

		queryItemPendingHash.Add(publishedFileId);
		Call<SteamUGCQueryCompleted_t>(SteamUGC.SendQueryUGCRequest(handle), (result, ioFailure) =>
		{
			// Cleared first so a failed query can be retried as soon as listeners hear of it.
			queryItemPendingHash.Remove(publishedFileId);
			if (!ioFailure && result.m_eResult == EResult.k_EResultOK && result.m_unNumResultsReturned > 0)
			{
				// ReadQueryResult caches the details, metadata and children and starts the preview
				// download.
				SteamUGCDetails_t details = ReadQueryResult(result.m_handle, 0);
				onDetailsUpdated?.Invoke(details);
			}
			else
			{
				Debug.LogWarningFormat("#WORKSHOP# query of {0} failed: {1}", publishedFileId, ioFailure ? EResult.k_EResultIOFailure : result.m_eResult);
			}
			// The query handle is released on both paths, after the results have been read.
			SteamUGC.ReleaseQueryUGCRequest(result.m_handle);
			onQueryItemCompleted?.Invoke(publishedFileId);
		});
	}

	public void QueryItem(PublishedFileId_t publishedFileId)
	{
		QueryItem(publishedFileId.m_PublishedFileId);
	}

	/// <summary>
	/// True when details of the item are cached, whatever Steam answered for it.
	/// </summary>
	public bool TryGetDetails(ulong publishedFileId, out SteamUGCDetails_t details)
	{
		return detailsDict.TryGetValue(publishedFileId, out details);
	}

	/// <summary>
	/// True only when details are cached and Steam found the item.
	/// </summary>
	public bool TryGetDetailExists(ulong publishedFileId, out SteamUGCDetails_t details)
	{
		// Steam answers for missing or removed items too, with a failure result, and TryGetDetails
		// caches those as well.
		return detailsDict.TryGetValue(publishedFileId, out details) && details.m_eResult == EResult.k_EResultOK;
	}

	public SteamUGCDetails_t GetDetails(ulong publishedFileId)
	{
		// Returns a default-valued details struct when nothing is cached.
		detailsDict.TryGetValue(publishedFileId, out SteamUGCDetails_t details);
		return details;
	}

	public bool TryGetMetadata(ulong publishedFileId, out string metadata)
	{
		return metadataDict.TryGetValue(publishedFileId, out metadata);
	}

	public string GetMetadata(ulong publishedFileId)
	{
		return metadataDict.TryGetValue(publishedFileId, out string metadata) ? metadata : string.Empty;
	}

	/// <summary>
	/// The items this item depends on. The list is a copy the caller may consume.
	/// </summary>
	public bool TryGetChildren(ulong publishedFileId, out List<ulong> childrenFileIds)
	{
		if (childrenDict.TryGetValue(publishedFileId, out List<ulong> children))
		{
			// A copy, so the caller may change the list without touching the cache.
			childrenFileIds = new List<ulong>(children);
			return true;
		}
		childrenFileIds = null;
		return false;
	}

	public bool TryGetPreviewImage(PublishedFileId_t publishedFileId, out Texture2D previewImage)
	{
		// A cached null does not count as a preview.
		return previewImageDict.TryGetValue(publishedFileId.m_PublishedFileId, out previewImage) && previewImage != null;
	}

	/// <summary>
	/// The cached preview, or null while it is being fetched; onPreviewImageLoaded follows.
	/// </summary>
	public Texture2D GetPreviewImage(PublishedFileId_t publishedFileId)
	{
		if (TryGetPreviewImage(publishedFileId, out Texture2D previewImage))
		{
			return previewImage;
		}
		// With details known the preview can be fetched directly; otherwise QueryItem is sent,
		// whose ReadQueryResult starts the preview fetch itself, so either path ends with
		// onPreviewImageLoaded on success.
		if (detailsDict.TryGetValue(publishedFileId.m_PublishedFileId, out SteamUGCDetails_t details))
		{
			RequestPreviewImage(details);
		}
		else
		{
			QueryItem(publishedFileId.m_PublishedFileId);
		}
		return null;
	}

	/// <summary>
	/// Fetches the preview file through remote storage, once per item.
	/// </summary>
	private void RequestPreviewImage(SteamUGCDetails_t details)
	{
		ulong publishedFileId = details.m_nPublishedFileId.m_PublishedFileId;
		// Nothing is fetched for failed items, items without a preview file, or items already
		// requested.
		if (!IsReady || details.m_eResult != EResult.k_EResultOK || details.m_nPreviewFileSize <= 0 || previewImageRequestedHash.Contains(publishedFileId))
		{
			return;
		}
		// Marked before the request goes out, so calls made while it is pending do not start a
		// second download.
		previewImageRequestedHash.Add(publishedFileId);

		Call<RemoteStorageDownloadUGCResult_t>(SteamRemoteStorage.UGCDownload(details.m_hPreviewFile, 0), (result, ioFailure) =>
		{
			if (ioFailure || result.m_eResult != EResult.k_EResultOK || result.m_nSizeInBytes <= 0)
			{
				previewImageRequestedHash.Remove(publishedFileId);
				return;
			}
			byte[] data = new byte[result.m_nSizeInBytes];
			// Reads the whole file from offset 0 and closes the Steam file handle in the same
			// call.
			int read = SteamRemoteStorage.UGCRead(result.m_hFile, data, result.m_nSizeInBytes, 0, EUGCReadAction.k_EUGCRead_Close);
			if (read <= 0)
			{
				previewImageRequestedHash.Remove(publishedFileId);
				return;
			}
			if (read < data.Length)
			{
				// Steam may read fewer bytes than reported; the array is trimmed so the image
				// decoder sees only real data.
				Array.Resize(ref data, read);
			}
			// The 2 by 2 size is only a starting size; LoadImage replaces it with the decoded
			// image's size.
			var texture = new Texture2D(2, 2);
			if (!ImageConversion.LoadImage(texture, data))
			{
				return;
			}
			previewImageDict[publishedFileId] = texture;
			onPreviewImageLoaded?.Invoke(new PublishedFileId_t(publishedFileId));
		});
	}

	private static void SetQueryReturns(UGCQueryHandle_t handle)
	{
		// Long description, metadata and children are not returned by default and ReadQueryResult
		// reads the latter two.
		SteamUGC.SetReturnLongDescription(handle, true);
		SteamUGC.SetReturnMetadata(handle, true);
		SteamUGC.SetReturnChildren(handle, true);
	}

	/// <summary>
	/// Reads one result of a completed query into the caches and returns its details.
	/// </summary>
	private SteamUGCDetails_t ReadQueryResult(UGCQueryHandle_t handle, uint index)
	{
		SteamUGC.GetQueryUGCResult(handle, index, out SteamUGCDetails_t details);
		ulong publishedFileId = details.m_nPublishedFileId.m_PublishedFileId;
		// Cached before the result check, so failed items are remembered with their failure
		// result.
		detailsDict[publishedFileId] = details;

		if (details.m_eResult != EResult.k_EResultOK)
		{
			return details;
		}

		// The metadata buffer is sized to Steam's maximum developer metadata length.
		if (SteamUGC.GetQueryUGCMetadata(handle, index, out string metadata, Constants.k_cchDeveloperMetadataMax))
		{
			metadataDict[publishedFileId] = metadata;
		}

		var children = new List<ulong>();
		if (details.m_unNumChildren > 0)
		{
			// A child count above MAX_CHILDREN is capped there; ids of 0 in the filled array are
			// skipped.
			var childIds = new PublishedFileId_t[Math.Min(details.m_unNumChildren, MAX_CHILDREN)];
			if (SteamUGC.GetQueryUGCChildren(handle, index, childIds, (uint)childIds.Length))
			{
				foreach (PublishedFileId_t childId in childIds)
				{
					if (childId.m_PublishedFileId != 0)
					{
						children.Add(childId.m_PublishedFileId);
					}
				}
			}
		}
		// Replaces any older list, so removed children do not linger in the cache.
		childrenDict[publishedFileId] = children;

		// Every item read through a query also starts its preview download, once per item.
		RequestPreviewImage(details);
		return details;
	}

	//======================================================================================================
	// Browsing
	//======================================================================================================

	/// <summary>
	/// Searches every item of the game, one page at a time (pages start at 1).
	/// </summary>
	public void QueryAllItems(EUGCQuery queryType, uint pageIndex, string searchText, List<string> requiredTags, List<string> excludedTags)
	{
		if (!IsReady)
		{
			return;
		}
		// Matches only ready-to-use items created for and used by this game; pageIndex starts at
		// 1.
		UGCQueryHandle_t handle = SteamUGC.CreateQueryAllUGCRequest(queryType, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items_ReadyToUse, AppId, AppId, pageIndex);
		if (!string.IsNullOrEmpty(searchText))
		{
			SteamUGC.SetSearchText(handle, searchText);
		}
		SendSearch(handle, pageIndex, requiredTags, excludedTags);
	}

	/// <summary>
	/// Searches one of the local user's lists (subscribed, favourited...).
	/// </summary>
	public void QueryUserListType(EUserUGCList listType, uint pageIndex, List<string> requiredTags, List<string> excludedTags)
	{
		if (!IsReady)
		{
			return;
		}
		// The subscribed list is sorted newest subscription first; every other list by newest
		// creation.
		EUserUGCListSortOrder sortOrder = listType == EUserUGCList.k_EUserUGCList_Subscribed ? EUserUGCListSortOrder.k_EUserUGCListSortOrder_SubscriptionDateDesc : EUserUGCListSortOrder.k_EUserUGCListSortOrder_CreationOrderDesc;
		// The query runs on the local user's account id.
		UGCQueryHandle_t handle = SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(), listType, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items_ReadyToUse, sortOrder, AppId, AppId, pageIndex);
		SendSearch(handle, pageIndex, requiredTags, excludedTags);
	}

	/// <summary>
	/// Searches one list of another user, e.g. the items a creator published.
	/// </summary>
	public void QueryCreatorItems(EUserUGCList listType, EUserUGCListSortOrder sortOrder, CSteamID creatorId, uint pageIndex, string searchText, List<string> requiredTags, List<string> excludedTags)
	{
		if (!IsReady)
		{
			return;
		}
		UGCQueryHandle_t handle = SteamUGC.CreateQueryUserUGCRequest(creatorId.GetAccountID(), listType, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items_ReadyToUse, sortOrder, AppId, AppId, pageIndex);
		if (!string.IsNullOrEmpty(searchText))
		{
			SteamUGC.SetSearchText(handle, searchText);
		}
		SendSearch(handle, pageIndex, requiredTags, excludedTags);
	}

	/// <summary>
	/// One search runs at a time: a new one replaces the answer of the previous.
	/// </summary>
	private void SendSearch(UGCQueryHandle_t handle, uint pageIndex, List<string> requiredTags, List<string> excludedTags)
	{
		// An invalid handle is dropped silently, so neither onSearchCompleted nor the stored page
		// index changes.
		if (handle == UGCQueryHandle_t.Invalid)
		{
			return;
		}
		// Null tag lists add no filter; tags must be added before the request is sent.
		if (requiredTags != null)
		{
			foreach (string tag in requiredTags)
			{
				SteamUGC.AddRequiredTag(handle, tag);
			}
		}
		if (excludedTags != null)
		{
			foreach (string tag in excludedTags)
			{
				SteamUGC.AddExcludedTag(handle, tag);
			}
		}
		SetQueryReturns(handle);

		// Stored before sending so HasNextPage refers to the page of this search once it
		// completes.
		searchPageIndex = pageIndex;
		searchCallResult.Set(SteamUGC.SendQueryUGCRequest(handle));
	}

	private void OnSearchQueryCompleted(SteamUGCQueryCompleted_t result, bool ioFailure)
	{
		// Cleared first, so a failed search leaves an empty result list and a total of 0.
		searchResults.Clear();
		totalSearchResultCount = 0;
		if (!ioFailure && result.m_eResult == EResult.k_EResultOK)
		{
			totalSearchResultCount = result.m_unTotalMatchingResults;
			for (uint i = 0; i < result.m_unNumResultsReturned; i++)
			{
				SteamUGCDetails_t details = ReadQueryResult(result.m_handle, i);
				// Failed entries are cached by ReadQueryResult but left out of the list.
				if (details.m_eResult == EResult.k_EResultOK)
				{
					searchResults.Add(details);
				}
			}
		}
		else
		{
			Debug.LogWarningFormat("#WORKSHOP# search failed: {0}", ioFailure ? EResult.k_EResultIOFailure : result.m_eResult);
		}
		SteamUGC.ReleaseQueryUGCRequest(result.m_handle);
		// Raised on success and failure alike.
		onSearchCompleted?.Invoke();
	}

	public List<SteamUGCDetails_t> GetSearchResults()
	{
		// The live list, which is cleared and refilled when the next search completes.
		return searchResults;
	}

	public uint GetSearchResultsPerPage()
	{
		return Constants.kNumUGCResultsPerPage;
	}

	public uint GetTotalSearchResultCount()
	{
		return totalSearchResultCount;
	}

	public bool HasNextPage()
	{
		// Widened to ulong before multiplying; if a page holds 50 results, page 2 has shown 100,
		// so a total of 120 still has a next page and a total of 100 does not.
		return (ulong)searchPageIndex * GetSearchResultsPerPage() < totalSearchResultCount;
	}

	/// <summary>
	/// Reads every page of the local user's published items into publishedFieldHash.
	/// </summary>
	public void QueryUserPublishedItems()
	{
		if (!IsReady)
		{
			return;
		}
		// Cleared before the first page arrives, so the set is incomplete until the last page has
		// been read.
		publishedFieldHash.Clear();
		QueryUserListPages(EUserUGCList.k_EUserUGCList_Published, 1, publishedFileId => publishedFieldHash.Add(new PublishedFileId_t(publishedFileId)));
	}

	/// <summary>
	/// Reads every page of the local user's favourites; IsFavourited answers from them.
	/// </summary>
	public void QueryFavourites()
	{
		if (!IsReady)
		{
			return;
		}
		favouritesHash.Clear();
		QueryUserListPages(EUserUGCList.k_EUserUGCList_Favorited, 1, publishedFileId => favouritesHash.Add(publishedFileId));
	}

	private void QueryUserListPages(EUserUGCList listType, uint pageIndex, Action<ulong> onItem)
	{
		// Unlike the browsing queries this matches all items, not only ready-to-use ones.
		UGCQueryHandle_t handle = SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(), listType, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, EUserUGCListSortOrder.k_EUserUGCListSortOrder_CreationOrderDesc, AppId, AppId, pageIndex);
		if (handle == UGCQueryHandle_t.Invalid)
		{
			return;
		}
		SetQueryReturns(handle);
		Call<SteamUGCQueryCompleted_t>(SteamUGC.SendQueryUGCRequest(handle), (result, ioFailure) =>
		{
			if (ioFailure || result.m_eResult != EResult.k_EResultOK)
			{
				Debug.LogWarningFormat("#WORKSHOP# {0} query failed: {1}", listType, ioFailure ? EResult.k_EResultIOFailure : result.m_eResult);
				// A failed page ends the chain, so later pages are not read and the set stays
				// partial.
				SteamUGC.ReleaseQueryUGCRequest(result.m_handle);
				return;
			}
			for (uint i = 0; i < result.m_unNumResultsReturned; i++)
			{
				SteamUGCDetails_t details = ReadQueryResult(result.m_handle, i);
				// Each item is cached through ReadQueryResult before the caller's action sees its
				// id.
				onItem(details.m_nPublishedFileId.m_PublishedFileId);
			}
			SteamUGC.ReleaseQueryUGCRequest(result.m_handle);

			// The next page is only asked for after this one is answered; with 50 per page and 120
			// items, pages 1, 2 and 3 are read, since 3 × 50 is not below 120.
			if (result.m_unNumResultsReturned > 0 && (ulong)pageIndex * Constants.kNumUGCResultsPerPage < result.m_unTotalMatchingResults)
			{
				QueryUserListPages(listType, pageIndex + 1, onItem);
			}
		});
	}

	//======================================================================================================
	// Votes and favourites
	//======================================================================================================

	/// <summary>
	/// The score as stars, from 0 to 5.
	/// </summary>
	public static float GetVoteRating(SteamUGCDetails_t details)
	{
		// Steam's score is meaningless with no votes, so unrated items show 0.
		if (details.m_unVotesUp + details.m_unVotesDown == 0)
		{
			return 0f;
		}
		// The score is clamped to 0..1 then scaled, e.g. 0.8 gives 4 stars.
		return Mathf.Clamp01(details.m_flScore) * 5f;
	}

	/// <summary>
	/// Asks for the local user's vote; the answer comes through onSceneratioRated.
	/// </summary>
	public void GetUserItemVote(ulong publishedFileId)
	{
		if (!IsReady)
		{
			return;
		}
		Call<GetUserItemVoteResult_t>(SteamUGC.GetUserItemVote(new PublishedFileId_t(publishedFileId)), (result, ioFailure) =>
		{
			if (ioFailure || result.m_eResult != EResult.k_EResultOK)
			{
				return;
			}
			onSceneratioRated?.Invoke(result.m_nPublishedFileId.m_PublishedFileId, result.m_bVotedUp, result.m_bVotedDown);
		});
	}

	public void SetUserItemVote(ulong publishedFileId, bool isVoteUp)
	{
		if (!IsReady)
		{
			return;
		}
		Call<SetUserItemVoteResult_t>(SteamUGC.SetUserItemVote(new PublishedFileId_t(publishedFileId), isVoteUp), (result, ioFailure) =>
		{
			if (ioFailure || result.m_eResult != EResult.k_EResultOK)
			{
				Debug.LogWarningFormat("#WORKSHOP# vote on {0} failed: {1}", publishedFileId, ioFailure ? EResult.k_EResultIOFailure : result.m_eResult);
				return;
			}
			// A vote is always up or down here, so voted down is reported as the opposite of voted
			// up.
			onSceneratioRated?.Invoke(publishedFileId, result.m_bVoteUp, !result.m_bVoteUp);
		});
	}

	public bool IsFavourited(ulong publishedFileId)
	{
		return favouritesHash.Contains(publishedFileId);
	}

	public void SetFavourited(ulong publishedFileId, bool isFavourited)
	{
		// Nothing is sent when the cached state already matches the request.
		if (!IsReady || isFavourited == favouritesHash.Contains(publishedFileId))
		{
			return;
		}
		PublishedFileId_t id = new PublishedFileId_t(publishedFileId);
		SteamAPICall_t apiCall = isFavourited ? SteamUGC.AddItemToFavorites(AppId, id) : SteamUGC.RemoveItemFromFavorites(AppId, id);
		Call<UserFavoriteItemsListChanged_t>(apiCall, (result, ioFailure) =>
		{
			if (ioFailure || result.m_eResult != EResult.k_EResultOK)
			{
				return;
			}
			// The cache changes only after Steam confirms, and follows the kind of request Steam
			// reports.
			if (result.m_bWasAddRequest)
			{
				favouritesHash.Add(publishedFileId);
			}
			else
			{
				favouritesHash.Remove(publishedFileId);
			}
		});
	}

	private void OnPersonaStateChange(PersonaStateChange_t callback)
	{
		// Only name changes are passed on; other persona changes are ignored.
		if ((callback.m_nChangeFlags & EPersonaChange.k_EPersonaChangeName) != 0)
		{
			onPersonaNameChange?.Invoke(callback.m_ulSteamID);
		}
	}

	//======================================================================================================
	// Publishing
	//======================================================================================================

	public bool IsAnyPublishing()
	{
		return isPublishing;
	}

	/// <summary>
	/// Creates the item when the map has none yet, writes the item id into the map, then uploads
	/// the map with its embedded local mods and its preview.
	/// </summary>
	public void PublishMap(ScenarioFile scenarioFile, int visibility, string changeNotes)
	{
		ScenarioGame scenarioMeta = ResourceSingleton<ScenarioManager>.Instance.GetScenarioGameMeta(scenarioFile);
		if (!IsReady || scenarioMeta == null)
		{
			// Fails at once with item id 0: not logged on when Steam is down, otherwise file not
			// found because the map's meta could not be loaded.
			onScenarioPublishComplete?.Invoke(scenarioFile, scenarioMeta, 0, IsReady ? EResult.k_EResultFileNotFound : EResult.k_EResultNotLoggedOn, false);
			return;
		}

		// Raised before either path; each failure branch and the final submit answer clear it
		// again.
		isPublishing = true;
		if (scenarioMeta.workshopPublishedFileId != 0)
		{
			SubmitMap(scenarioFile, scenarioMeta.workshopPublishedFileId, visibility, changeNotes, false);
			return;
		}

		Call<CreateItemResult_t>(SteamUGC.CreateItem(AppId, EWorkshopFileType.k_EWorkshopFileTypeCommunity), (result, ioFailure) =>
		{
			EResult eResult = ioFailure ? EResult.k_EResultIOFailure : result.m_eResult;
			if (eResult != EResult.k_EResultOK)
			{
				isPublishing = false;
				// The agreement flag is passed on even on failure so the caller can tell the user
				// to accept it.
				onScenarioPublishComplete?.Invoke(scenarioFile, scenarioMeta, 0, eResult, result.m_bUserNeedsToAcceptWorkshopLegalAgreement);
				return;
			}
			// The new item's id and agreement flag are passed to SubmitMap, which writes the id
			// into the map.
			SubmitMap(scenarioFile, result.m_nPublishedFileId.m_PublishedFileId, visibility, changeNotes, result.m_bUserNeedsToAcceptWorkshopLegalAgreement);
		});
	}

	private void SubmitMap(ScenarioFile scenarioFile, ulong publishedFileId, int visibility, string changeNotes, bool doesNeedAgreement)
	{
		ScenarioManager scenarioManager = ResourceSingleton<ScenarioManager>.Instance;
		ScenarioGame scenarioGame = scenarioManager.LoadScenarioGame(scenarioFile);
		// A map that cannot be loaded ends the publish here with file not found.
		if (scenarioGame == null)
		{
			isPublishing = false;
			onScenarioPublishComplete?.Invoke(scenarioFile, null, publishedFileId, EResult.k_EResultFileNotFound, doesNeedAgreement);
			return;
		}

		// The map keeps its item id and visibility, both locally and in the uploaded copy.
		scenarioFile.publishedFileId = publishedFileId;
		scenarioGame.workshopPublishedFileId = publishedFileId;
		scenarioGame.workshopVisibility = (byte)visibility;
		scenarioGame.RefreshBuiltInTags();
		// Saved before the copy below, so the uploaded file carries the item id and visibility
		// too.
		scenarioManager.WriteSave(scenarioGame);

		string uploadFolder = GetUploadFolder(publishedFileId);
		string contentFolder = Path.Combine(uploadFolder, "content");
		// The staging folder is wiped first so files from an earlier upload of the same item are
		// not sent again.
		if (Directory.Exists(uploadFolder))
		{
			Directory.Delete(uploadFolder, true);
		}
		Directory.CreateDirectory(contentFolder);
		// Only the map's own file goes into the content folder; the preview is written beside it,
		// outside what Steam uploads as content.
		File.Copy(Path.Combine(scenarioFile.rootDirectory, scenarioGame.filename), Path.Combine(contentFolder, scenarioGame.filename), true);

		// Local mods the map requires travel inside it, as embedded mods; workshop mods become
		// children of the item.
		foreach (string modId in scenarioGame.scenarioData.requiredModIds)
		{
			// Each required mod id encodes its kind; local mods found by id are copied into a
			// folder named with the __EM_ prefix and the mod id.
			ModEntry.Type modType = ModEntry.GetTypeFromScenarioDataUniqueId(modId);
			if (modType == ModEntry.Type.Local)
			{
				ModEntry mod = ResourceSingleton<ModManager>.Instance.GetLocalMod(modId);
				if (mod != null)
				{
					CopyDirectory(mod.GetDirectory(), Path.Combine(contentFolder, ReusableData.FormatString("__EM_{0}", mod.id)));
				}
			}
			else if (modType == ModEntry.Type.Workshop && ulong.TryParse(ModEntry.GetIdFromScenarioDataUniqueId(modId), out ulong childId))
			{
				// Dependencies are sent as separate calls whose answers are only logged; the
				// submit below does not wait for them.
				Call<AddUGCDependencyResult_t>(SteamUGC.AddDependency(new PublishedFileId_t(publishedFileId), new PublishedFileId_t(childId)), (result, ioFailure) =>
				{
					if (ioFailure || result.m_eResult != EResult.k_EResultOK)
					{
						Debug.LogWarningFormat("#WORKSHOP# dependency {0} -> {1}: {2}", publishedFileId, childId, ioFailure ? EResult.k_EResultIOFailure : result.m_eResult);
					}
				});
			}
		}

		string previewPath = null;
		if (scenarioGame.thumbnail != null)
		{
			previewPath = Path.Combine(uploadFolder, PREVIEW_FILE_NAME);
			// A map without a thumbnail is published without a preview.
			File.WriteAllBytes(previewPath, scenarioGame.thumbnail.EncodeToPNG());
		}

		UGCUpdateHandle_t updateHandle = SteamUGC.StartItemUpdate(AppId, new PublishedFileId_t(publishedFileId));
		SteamUGC.SetItemTitle(updateHandle, scenarioGame.title);
		// A null description is sent as empty text.
		SteamUGC.SetItemDescription(updateHandle, scenarioGame.description ?? string.Empty);
		SteamUGC.SetItemMetadata(updateHandle, scenarioGame.GenerateMetadata());
		SteamUGC.SetItemTags(updateHandle, scenarioGame.workshopTags);
		// The integer visibility is cast straight to Steam's visibility enum.
		SteamUGC.SetItemVisibility(updateHandle, (ERemoteStoragePublishedFileVisibility)visibility);
		// Steam uploads everything in this folder as the item's content.
		SteamUGC.SetItemContent(updateHandle, contentFolder);
		if (previewPath != null)
		{
			SteamUGC.SetItemPreview(updateHandle, previewPath);
		}

		Call<SubmitItemUpdateResult_t>(SteamUGC.SubmitItemUpdate(updateHandle, changeNotes), (result, ioFailure) =>
		{
			isPublishing = false;
			EResult eResult = ioFailure ? EResult.k_EResultIOFailure : result.m_eResult;
			// The agreement is needed if either the item creation or this update said so.
			bool needsAgreement = doesNeedAgreement || result.m_bUserNeedsToAcceptWorkshopLegalAgreement;
			ScenarioGame publishedGame = scenarioGame;
			if (eResult == EResult.k_EResultOK)
			{
				// The item joins the published set only after a successful upload.
				publishedFieldHash.Add(new PublishedFileId_t(publishedFileId));
				// Reloaded so the game data buffer is the map's again before it is rewritten.
				ScenarioGame reloaded = scenarioManager.LoadScenarioGame(scenarioFile);
				if (reloaded != null)
				{
					// The publish time is stored only after Steam accepted the update.
					reloaded.publishedTimestamp = DateTime.Now;
					scenarioManager.WriteSave(reloaded);
					publishedGame = reloaded;
				}
				scenarioManager.RefreshScenarios(scenarioFile.type);
			}
			// Listeners get the reloaded map when it could be read again, otherwise the one loaded
			// before the upload.
			onScenarioPublishComplete?.Invoke(scenarioFile, publishedGame, publishedFileId, eResult, needsAgreement);
		});
	}

	/// <summary>
	/// Deletes the item and clears the id kept in the map.
	/// </summary>
	public void UnpublishMap(ScenarioFile scenarioFile, ulong publishedFileId)
	{
		if (!IsReady)
		{
			// Not logged on: fails at once, passing the map's current meta.
			onScenarioUnpublishComplete?.Invoke(scenarioFile, ResourceSingleton<ScenarioManager>.Instance.GetScenarioGameMeta(scenarioFile), publishedFileId, EResult.k_EResultNotLoggedOn);
			return;
		}
		isPublishing = true;
		Call<DeleteItemResult_t>(SteamUGC.DeleteItem(new PublishedFileId_t(publishedFileId)), (result, ioFailure) =>
		{
			isPublishing = false;
			EResult eResult = ioFailure ? EResult.k_EResultIOFailure : result.m_eResult;
			ScenarioManager scenarioManager = ResourceSingleton<ScenarioManager>.Instance;
			ScenarioGame scenarioGame;
			if (eResult == EResult.k_EResultOK)
			{
				// On success the id and publish time are cleared in the saved map and in the
				// scenario file, and the scenario list is refreshed.
				publishedFieldHash.Remove(new PublishedFileId_t(publishedFileId));
				scenarioGame = scenarioManager.LoadScenarioGame(scenarioFile);
				if (scenarioGame != null)
				{
					scenarioGame.workshopPublishedFileId = 0;
					scenarioGame.publishedTimestamp = default(DateTime);
					scenarioManager.WriteSave(scenarioGame);
				}
				scenarioFile.publishedFileId = 0;
				scenarioManager.RefreshScenarios(scenarioFile.type);
			}
			else
			{
				// On failure the map is left unchanged and its current meta is passed to
				// listeners.
				scenarioGame = scenarioManager.GetScenarioGameMeta(scenarioFile);
			}
			onScenarioUnpublishComplete?.Invoke(scenarioFile, scenarioGame, publishedFileId, eResult);
		});
	}

	/// <summary>
	/// Creates the item when the mod has none yet (its id is kept in PublishedFileId.txt), then
	/// uploads the mod folder with its thumbnail as the preview.
	/// </summary>
	public void PublishMod(ModEntry modEntry, int visibility, string changeNotes)
	{
		if (!IsReady)
		{
			// Fails at once with the mod's current id, 0 when it was never published.
			onModPublishComplete?.Invoke(modEntry, modEntry.workshopPublishedFileId, EResult.k_EResultNotLoggedOn, false);
			return;
		}

		isPublishing = true;
		if (modEntry.workshopPublishedFileId != 0)
		{
			SubmitMod(modEntry, visibility, changeNotes, false);
			return;
		}

		Call<CreateItemResult_t>(SteamUGC.CreateItem(AppId, EWorkshopFileType.k_EWorkshopFileTypeCommunity), (result, ioFailure) =>
		{
			EResult eResult = ioFailure ? EResult.k_EResultIOFailure : result.m_eResult;
			if (eResult != EResult.k_EResultOK)
			{
				isPublishing = false;
				onModPublishComplete?.Invoke(modEntry, 0, eResult, result.m_bUserNeedsToAcceptWorkshopLegalAgreement);
				return;
			}
			// The id file is written before the upload, so a later publish updates this item even
			// if the upload fails.
			modEntry.workshopPublishedFileId = result.m_nPublishedFileId.m_PublishedFileId;
			WritePublishedFileId(modEntry);
			SubmitMod(modEntry, visibility, changeNotes, result.m_bUserNeedsToAcceptWorkshopLegalAgreement);
		});
	}

	private void SubmitMod(ModEntry modEntry, int visibility, string changeNotes, bool doesNeedAgreement)
	{
		ulong publishedFileId = modEntry.workshopPublishedFileId;
		string directory = modEntry.GetDirectory();

		UGCUpdateHandle_t updateHandle = SteamUGC.StartItemUpdate(AppId, new PublishedFileId_t(publishedFileId));
		if (modEntry.metaData != null)
		{
			SteamUGC.SetItemTitle(updateHandle, modEntry.metaData.title);
			SteamUGC.SetItemDescription(updateHandle, modEntry.metaData.description);
			// Title, description and metadata are set only when the mod has meta data; tags,
			// visibility, content and preview are always set.
			SteamUGC.SetItemMetadata(updateHandle, modEntry.GenerateWorkshopMetadata());
		}
		SteamUGC.SetItemTags(updateHandle, modEntry.workshopTags);
		SteamUGC.SetItemVisibility(updateHandle, (ERemoteStoragePublishedFileVisibility)visibility);
		// The mod folder itself is uploaded, so its PublishedFileId.txt goes up with it.
		SteamUGC.SetItemContent(updateHandle, directory);
		// The png thumbnail is preferred; the jpg is used only when no png exists, and a mod with
		// neither has no preview.
		foreach (string previewName in new[] { "thumbnail.png", "thumbnail.jpg" })
		{
			string previewPath = Path.Combine(directory, previewName);
			if (File.Exists(previewPath))
			{
				SteamUGC.SetItemPreview(updateHandle, previewPath);
				break;
			}
		}

		Call<SubmitItemUpdateResult_t>(SteamUGC.SubmitItemUpdate(updateHandle, changeNotes), (result, ioFailure) =>
		{
			isPublishing = false;
			EResult eResult = ioFailure ? EResult.k_EResultIOFailure : result.m_eResult;
			if (eResult == EResult.k_EResultOK)
			{
				publishedFieldHash.Add(new PublishedFileId_t(publishedFileId));
				// Visibility is stored on the mod only after a successful upload.
				modEntry.workshopVisibility = (byte)visibility;
				// Rewriting the id file marks the mod's current files as published.
				WritePublishedFileId(modEntry);
				modEntry.RefreshPublishedState();
			}
			onModPublishComplete?.Invoke(modEntry, publishedFileId, eResult, doesNeedAgreement || result.m_bUserNeedsToAcceptWorkshopLegalAgreement);
		});
	}

	/// <summary>
	/// Deletes the item; the listeners clear the mod's id (ModEntry.OnUnpublish).
	/// </summary>
	public void UnpublishMod(ModEntry modEntry, ulong publishedFileId)
	{
		if (!IsReady)
		{
			onModUnpublishComplete?.Invoke(modEntry, publishedFileId, EResult.k_EResultNotLoggedOn);
			return;
		}
		isPublishing = true;
		Call<DeleteItemResult_t>(SteamUGC.DeleteItem(new PublishedFileId_t(publishedFileId)), (result, ioFailure) =>
		{
			isPublishing = false;
			EResult eResult = ioFailure ? EResult.k_EResultIOFailure : result.m_eResult;
			if (eResult == EResult.k_EResultOK)
			{
				// Only the published set changes here; the mod's id file is not touched.
				publishedFieldHash.Remove(new PublishedFileId_t(publishedFileId));
			}
			onModUnpublishComplete?.Invoke(modEntry, publishedFileId, eResult);
		});
	}

	private static void WritePublishedFileId(ModEntry modEntry)
	{
		// The id is written as plain decimal text into the mod's folder.
		File.WriteAllText(Path.Combine(modEntry.GetDirectory(), "PublishedFileId.txt"), modEntry.workshopPublishedFileId.ToString());
	}

	private static string GetUploadFolder(ulong publishedFileId)
	{
		// E.g. an item id of 123 stages into the WorkshopUpload/123 folder under the persistent
		// data path.
		return Path.Combine(Application.persistentDataPath, UPLOAD_FOLDER, publishedFileId.ToString());
	}

	private static void CopyDirectory(string sourceDirectory, string targetDirectory)
	{
		// A missing source folder copies nothing and is not reported.
		if (!Directory.Exists(sourceDirectory))
		{
			return;
		}
		Directory.CreateDirectory(targetDirectory);
		foreach (string file in Directory.GetFiles(sourceDirectory))
		{
			// Files are overwritten when they already exist in the target, and subfolders are
			// copied recursively.
			File.Copy(file, Path.Combine(targetDirectory, Path.GetFileName(file)), true);
		}
		foreach (string directory in Directory.GetDirectories(sourceDirectory))
		{
			CopyDirectory(directory, Path.Combine(targetDirectory, Path.GetFileName(directory)));
		}
	}
}
