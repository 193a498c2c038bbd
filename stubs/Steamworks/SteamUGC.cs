// Stand-in for Steamworks.NET's SteamUGC (the workshop): the workshop is the local folder
// <persistentDataPath>/Steam/workshop/: each item's content is in <id>/ and its details in <id>.json; publishing
// (CreateItem, StartItemUpdate, SubmitItemUpdate) adds or changes an item there. The local user's subscriptions,
// favourites and votes are kept in state.json beside them. Subscribed items are installed at once (their folder).
// Results arrive through CallResult<T> / Callback<T> from SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Steamworks
{
	public static class Constants
	{
		public const int kNumUGCResultsPerPage = 50;
		public const int k_cchDeveloperMetadataMax = 5000;
	}

	public static class SteamUGC
	{
		class ItemRecord
		{
			public ulong id;
			public string title = "";
			public string description = "";
			public string tags = "";
			public ulong owner;
			public uint created;
			public uint updated;
			public ERemoteStoragePublishedFileVisibility visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
			public uint votesUp = 0;
			public uint votesDown = 0;
			public string metadata = "";
			public string preview = "";
			public List<ulong> children = new List<ulong>();
		}

		class StateFile
		{
			public Dictionary<ulong, uint> subscribed = new Dictionary<ulong, uint>();
			public HashSet<ulong> favourites = new HashSet<ulong>();
			public Dictionary<ulong, bool> votes = new Dictionary<ulong, bool>();
		}

		enum QueryKind { All, User, Details }

		class Query
		{
			public QueryKind kind;
			public EUGCQuery queryType;
			public EUserUGCList listType;
			public EUserUGCListSortOrder sortOrder;
			public uint account;
			public uint page = 1;
			public PublishedFileId_t[] ids;
			public string searchText;
			public readonly List<string> requiredTags = new List<string>();
			public readonly List<string> excludedTags = new List<string>();
			public List<ItemRecord> results = new List<ItemRecord>();
		}

		class Update
		{
			public ulong id;
			public string title, description, metadata, contentFolder, previewFile;
			public List<string> tags;
			public ERemoteStoragePublishedFileVisibility? visibility;
			public bool submitted;
		}

		static readonly Dictionary<ulong, Query> s_Queries = new Dictionary<ulong, Query>();
		static readonly Dictionary<ulong, Update> s_Updates = new Dictionary<ulong, Update>();
		static ulong s_NextHandle = 1;
		static StateFile s_State;
		static string s_StatePath;

		static string StatePath => Path.Combine(SteamLocal.WorkshopFolder, "state.json");
		// Read again when the data folder has changed (a new run in the same process).
		static StateFile State
		{
			get
			{
				if (s_State == null || s_StatePath != StatePath)
				{
					s_StatePath = StatePath;
					s_State = SteamLocal.ReadJson<StateFile>(StatePath);
				}
				return s_State;
			}
		}
		static void SaveState() => SteamLocal.WriteJson(StatePath, State);

		static string ContentFolder(ulong id) => Path.Combine(SteamLocal.WorkshopFolder, id.ToString());
		static string RecordPath(ulong id) => Path.Combine(SteamLocal.WorkshopFolder, id + ".json");

		static IEnumerable<ulong> AllItemIds()
		{
			var ids = new SortedSet<ulong>();
			if (!Directory.Exists(SteamLocal.WorkshopFolder))
				return ids;
			foreach (string dir in Directory.GetDirectories(SteamLocal.WorkshopFolder))
				if (ulong.TryParse(Path.GetFileName(dir), out ulong id) && id != 0)
					ids.Add(id);
			foreach (string file in Directory.GetFiles(SteamLocal.WorkshopFolder, "*.json"))
				if (ulong.TryParse(Path.GetFileNameWithoutExtension(file), out ulong id) && id != 0)
					ids.Add(id);
			return ids;
		}

		static bool Exists(ulong id) => id != 0 && (Directory.Exists(ContentFolder(id)) || File.Exists(RecordPath(id)));

		/// <summary>The item's details; a folder without a details file gets its id as title and no owner.</summary>
		static ItemRecord Load(ulong id)
		{
			if (!Exists(id))
				return null;
			ItemRecord record = File.Exists(RecordPath(id)) ? SteamLocal.ReadJson<ItemRecord>(RecordPath(id)) : null;
			if (record == null || record.id == 0)
			{
				uint time = Directory.Exists(ContentFolder(id)) ? (uint)new DateTimeOffset(Directory.GetCreationTimeUtc(ContentFolder(id))).ToUnixTimeSeconds() : SteamLocal.UnixNow;
				record = new ItemRecord
				{
					id = id,
					title = id.ToString(),
					created = time,
					updated = time,
					visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic,
				};
			}
			return record;
		}

		static void Save(ItemRecord record) => SteamLocal.WriteJson(RecordPath(record.id), record);

		static bool IsLocalOwner(ItemRecord record) => record.owner == SteamLocal.LocalSteamId;

		/// <summary>
		/// Counts come from the details file plus the local user's own vote: 4 up and 1 down
		/// stored, with a local up vote, give 5 and 1.
		/// </summary>
		static uint VotesUp(ItemRecord r) => r.votesUp + (State.votes.TryGetValue(r.id, out bool up) && up ? 1u : 0u);
		static uint VotesDown(ItemRecord r) => r.votesDown + (State.votes.TryGetValue(r.id, out bool up) && !up ? 1u : 0u);

		static SteamUGCDetails_t ToDetails(ItemRecord r)
		{
			uint up = VotesUp(r), down = VotesDown(r);
			// m_hFile is always Invalid, m_rgchURL and m_pchFileName are empty and
			// m_bTagsTruncated is false; m_hPreviewFile holds the item id itself rather than a
			// Steam UGC handle, and only PreviewFile can resolve it.
			return new SteamUGCDetails_t
			{
				m_nPublishedFileId = new PublishedFileId_t(r.id),
				m_eResult = EResult.k_EResultOK,
				m_eFileType = EWorkshopFileType.k_EWorkshopFileTypeCommunity,
				m_nCreatorAppID = SteamUtils.GetAppID(),
				m_nConsumerAppID = SteamUtils.GetAppID(),
				m_rgchTitle = r.title ?? "",
				m_rgchDescription = r.description ?? "",
				m_ulSteamIDOwner = r.owner,
				m_rtimeCreated = r.created,
				m_rtimeUpdated = r.updated,
				m_rtimeAddedToUserList = State.subscribed.TryGetValue(r.id, out uint added) ? added : 0,
				m_eVisibility = r.visibility,
				m_bAcceptedForUse = true,
				m_rgchTags = r.tags ?? "",
				m_hFile = UGCHandle_t.Invalid,
				m_hPreviewFile = PreviewPath(r) is string preview && File.Exists(preview) ? new UGCHandle_t(r.id) : UGCHandle_t.Invalid,
				m_pchFileName = "",
				m_nFileSize = (int)Math.Min(int.MaxValue, FolderSize(r.id)),
				m_nPreviewFileSize = PreviewPath(r) is string p && File.Exists(p) ? (int)new FileInfo(p).Length : 0,
				m_rgchURL = "",
				m_unVotesUp = up,
				m_unVotesDown = down,
				m_flScore = up + down == 0 ? 0f : (float)up / (up + down),
				m_unNumChildren = (uint)(r.children?.Count ?? 0),
			};
		}

		/// <summary>The preview image behind a handle from SteamUGCDetails_t.m_hPreviewFile (the item id), or null.</summary>
		internal static string PreviewFile(UGCHandle_t handle, out ulong owner)
		{
			ItemRecord r = handle == UGCHandle_t.Invalid ? null : Load(handle.m_UGCHandle);
			owner = r?.owner ?? 0;
			string path = r != null ? PreviewPath(r) : null;
			return path != null && File.Exists(path) ? path : null;
		}

		static string PreviewPath(ItemRecord r) => string.IsNullOrEmpty(r.preview) ? null : Path.Combine(SteamLocal.WorkshopFolder, r.preview);

		static ulong FolderSize(ulong id)
		{
			string folder = ContentFolder(id);
			if (!Directory.Exists(folder))
				return 0;
			ulong size = 0;
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
				size += (ulong)new FileInfo(file).Length;
			return size;
		}

		static HashSet<string> TagSet(ItemRecord r)
			=> new HashSet<string>((r.tags ?? "").Split(',').Select(t => t.Trim()).Where(t => t.Length > 0), StringComparer.OrdinalIgnoreCase);

		#region Queries

		static UGCQueryHandle_t NewQuery(Query query)
		{
			ulong handle = s_NextHandle++;
			s_Queries[handle] = query;
			return new UGCQueryHandle_t(handle);
		}

		static Query Get(UGCQueryHandle_t handle) => s_Queries.TryGetValue(handle.m_UGCQueryHandle, out Query q) ? q : null;

		/// <summary>
		/// The matching type and both app ids are ignored here, while Steam filters by them, so
		/// every local item that passes the visibility check matches.
		/// </summary>
		public static UGCQueryHandle_t CreateQueryAllUGCRequest(EUGCQuery eQueryType, EUGCMatchingUGCType eMatchingeMatchingUGCTypeFileType, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
			=> NewQuery(new Query { kind = QueryKind.All, queryType = eQueryType, page = Math.Max(1, unPage) });

		public static UGCQueryHandle_t CreateQueryUserUGCRequest(AccountID_t unAccountID, EUserUGCList eListType, EUGCMatchingUGCType eMatchingUGCType, EUserUGCListSortOrder eSortOrder, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
			=> NewQuery(new Query { kind = QueryKind.User, account = unAccountID.m_AccountID, listType = eListType, sortOrder = eSortOrder, page = Math.Max(1, unPage) });

		public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs)
			=> NewQuery(new Query { kind = QueryKind.Details, ids = (pvecPublishedFileID ?? new PublishedFileId_t[0]).Take((int)unNumPublishedFileIDs).ToArray() });

		public static bool SetSearchText(UGCQueryHandle_t handle, string pSearchText) { Query q = Get(handle); if (q == null) return false; q.searchText = pSearchText; return true; }
		public static bool AddRequiredTag(UGCQueryHandle_t handle, string pTagName) { Query q = Get(handle); if (q == null) return false; q.requiredTags.Add(pTagName); return true; }
		public static bool AddExcludedTag(UGCQueryHandle_t handle, string pTagName) { Query q = Get(handle); if (q == null) return false; q.excludedTags.Add(pTagName); return true; }
		// Everything is always returned; these only accept the request.
		public static bool SetReturnLongDescription(UGCQueryHandle_t handle, bool bReturnLongDescription) => Get(handle) != null;
		public static bool SetReturnMetadata(UGCQueryHandle_t handle, bool bReturnMetadata) => Get(handle) != null;
		public static bool SetReturnChildren(UGCQueryHandle_t handle, bool bReturnChildren) => Get(handle) != null;

		public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle)
		{
			Query q = Get(handle);
			if (q == null)
				return SteamAPICall_t.Invalid;
			List<ItemRecord> matches = Run(q);
			int total = matches.Count;
			if (q.kind == QueryKind.Details)
				q.results = matches;
			else
				q.results = matches.Skip((int)(q.page - 1) * Constants.kNumUGCResultsPerPage).Take(Constants.kNumUGCResultsPerPage).ToList();
			// Unlike Steam, the query runs at once and its result reaches handlers on the next
			// SteamAPI.RunCallbacks; m_bCachedData is always false and m_rgchNextCursor is always
			// empty.
			return SteamDispatch.PostResult(new SteamUGCQueryCompleted_t
			{
				m_handle = handle,
				m_eResult = EResult.k_EResultOK,
				m_unNumResultsReturned = (uint)q.results.Count,
				m_unTotalMatchingResults = (uint)total,
				m_rgchNextCursor = "",
			});
		}

		static List<ItemRecord> Run(Query q)
		{
			if (q.kind == QueryKind.Details)
				return q.ids.Select(id => Load(id.m_PublishedFileId) ?? new ItemRecord { id = id.m_PublishedFileId, owner = ulong.MaxValue }).ToList();

			IEnumerable<ItemRecord> items = AllItemIds().Select(Load).Where(r => r != null);
			if (q.kind == QueryKind.All)
			{
				items = items.Where(r => IsLocalOwner(r) || r.visibility == ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);
			}
			else
			{
				switch (q.listType)
				{
					case EUserUGCList.k_EUserUGCList_Published: items = items.Where(r => (uint)(r.owner & 0xFFFFFFFFul) == q.account && r.owner != 0); break;
					case EUserUGCList.k_EUserUGCList_Subscribed: items = items.Where(r => State.subscribed.ContainsKey(r.id)); break;
					case EUserUGCList.k_EUserUGCList_Favorited: items = items.Where(r => State.favourites.Contains(r.id)); break;
					default: items = Enumerable.Empty<ItemRecord>(); break;
				}
			}

			if (!string.IsNullOrWhiteSpace(q.searchText))
				items = items.Where(r => (r.title ?? "").IndexOf(q.searchText, StringComparison.OrdinalIgnoreCase) >= 0
					|| (r.description ?? "").IndexOf(q.searchText, StringComparison.OrdinalIgnoreCase) >= 0);
			if (q.requiredTags.Count > 0)
				items = items.Where(r => q.requiredTags.All(TagSet(r).Contains));
			if (q.excludedTags.Count > 0)
				items = items.Where(r => !q.excludedTags.Any(TagSet(r).Contains));

			return Sort(items, q).ToList();
		}

		static IEnumerable<ItemRecord> Sort(IEnumerable<ItemRecord> items, Query q)
		{
			if (q.kind == QueryKind.All)
			{
				switch (q.queryType)
				{
					case EUGCQuery.k_EUGCQuery_RankedByPublicationDate: return items.OrderByDescending(r => r.created).ThenByDescending(r => r.id);
					// Steam ranks this by subscriptions from all users, but here only the local
					// user's subscription counts (subscribed items first), then up votes including
					// the local vote, then the higher id.
					case EUGCQuery.k_EUGCQuery_RankedByTotalUniqueSubscriptions:
						return items.OrderByDescending(r => State.subscribed.ContainsKey(r.id) ? 1 : 0).ThenByDescending(VotesUp).ThenByDescending(r => r.id);
					default: return items.OrderByDescending(r => (long)VotesUp(r) - VotesDown(r)).ThenByDescending(r => r.created).ThenByDescending(r => r.id);
				}
			}
			switch (q.sortOrder)
			{
				case EUserUGCListSortOrder.k_EUserUGCListSortOrder_SubscriptionDateDesc:
					return items.OrderByDescending(r => State.subscribed.TryGetValue(r.id, out uint t) ? t : 0).ThenByDescending(r => r.id);
				case EUserUGCListSortOrder.k_EUserUGCListSortOrder_VoteScoreDesc: return items.OrderByDescending(r => (long)VotesUp(r) - VotesDown(r)).ThenByDescending(r => r.id);
				default: return items.OrderByDescending(r => r.created).ThenByDescending(r => r.id);
			}
		}

		static ItemRecord Result(UGCQueryHandle_t handle, uint index)
		{
			Query q = Get(handle);
			return q != null && index < q.results.Count ? q.results[(int)index] : null;
		}

		public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
		{
			ItemRecord r = Result(handle, index);
			if (r == null)
			{
				pDetails = default;
				return false;
			}
			if (r.owner == ulong.MaxValue)
			{
				pDetails = new SteamUGCDetails_t { m_nPublishedFileId = new PublishedFileId_t(r.id), m_eResult = EResult.k_EResultFileNotFound, m_rgchTitle = "", m_rgchDescription = "", m_rgchTags = "" };
				return true;
			}
			pDetails = ToDetails(r);
			return true;
		}

		/// <summary>
		/// cchMetadatasize is ignored and the whole metadata string is returned, whereas
		/// Steamworks.NET reads at most that many bytes.
		/// </summary>
		public static bool GetQueryUGCMetadata(UGCQueryHandle_t handle, uint index, out string pchMetadata, uint cchMetadatasize)
		{
			ItemRecord r = Result(handle, index);
			pchMetadata = r?.metadata ?? "";
			return r != null;
		}

		public static bool GetQueryUGCChildren(UGCQueryHandle_t handle, uint index, PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
		{
			ItemRecord r = Result(handle, index);
			if (r == null)
				return false;
			int n = (int)Math.Min(cMaxEntries, (uint)pvecPublishedFileID.Length);
			for (int i = 0; i < n && i < r.children.Count; i++)
				pvecPublishedFileID[i] = new PublishedFileId_t(r.children[i]);
			return true;
		}

		public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle) => s_Queries.Remove(handle.m_UGCQueryHandle);

		#endregion

		#region Subscriptions and installation

		/// <summary>
		/// Unlike Steam, which downloads in the background, subscribing here installs at once: the
		/// subscribe result, then DownloadItemResult_t, then ItemInstalled_t reach handlers on the
		/// next RunCallbacks, in that queue order.
		/// </summary>
		public static SteamAPICall_t SubscribeItem(PublishedFileId_t nPublishedFileID)
		{
			ulong id = nPublishedFileID.m_PublishedFileId;
			if (!Exists(id))
				return SteamDispatch.PostResult(new RemoteStorageSubscribePublishedFileResult_t { m_eResult = EResult.k_EResultFileNotFound, m_nPublishedFileId = nPublishedFileID });
			if (!State.subscribed.ContainsKey(id))
			{
				State.subscribed[id] = SteamLocal.UnixNow;
				SaveState();
			}
			SteamAPICall_t call = SteamDispatch.PostResult(new RemoteStorageSubscribePublishedFileResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = nPublishedFileID });
			SteamDispatch.Post(new DownloadItemResult_t { m_unAppID = SteamUtils.GetAppID(), m_nPublishedFileId = nPublishedFileID, m_eResult = EResult.k_EResultOK });
			SteamDispatch.Post(new ItemInstalled_t { m_unAppID = SteamUtils.GetAppID(), m_nPublishedFileId = nPublishedFileID });
			return call;
		}

		public static SteamAPICall_t UnsubscribeItem(PublishedFileId_t nPublishedFileID)
		{
			bool removed = State.subscribed.Remove(nPublishedFileID.m_PublishedFileId);
			if (removed)
				SaveState();
			return SteamDispatch.PostResult(new RemoteStorageUnsubscribePublishedFileResult_t
			{
				m_eResult = removed ? EResult.k_EResultOK : EResult.k_EResultFail,
				m_nPublishedFileId = nPublishedFileID,
			});
		}

		public static uint GetNumSubscribedItems() => (uint)State.subscribed.Keys.Count(Exists);

		public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
		{
			uint n = 0;
			foreach (ulong id in State.subscribed.Keys.Where(Exists).OrderBy(id => id))
			{
				if (n >= cMaxEntries || n >= pvecPublishedFileID.Length)
					break;
				pvecPublishedFileID[n++] = new PublishedFileId_t(id);
			}
			return n;
		}

		static bool IsInstalled(ulong id) => State.subscribed.ContainsKey(id) && Directory.Exists(ContentFolder(id));

		/// <summary>
		/// Only Subscribed and Installed are ever set; NeedsUpdate, Downloading, DownloadPending
		/// and LegacyItem, which Steam can report, never appear here.
		/// </summary>
		public static uint GetItemState(PublishedFileId_t nPublishedFileID)
		{
			ulong id = nPublishedFileID.m_PublishedFileId;
			EItemState state = EItemState.k_EItemStateNone;
			if (State.subscribed.ContainsKey(id) && Exists(id))
				state |= EItemState.k_EItemStateSubscribed;
			if (IsInstalled(id))
				state |= EItemState.k_EItemStateInstalled;
			return (uint)state;
		}

		/// <summary>
		/// cchFolderSize is ignored and the full path is always returned, whereas Steamworks.NET
		/// cuts the folder path to that many characters.
		/// </summary>
		public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
		{
			ulong id = nPublishedFileID.m_PublishedFileId;
			if (!IsInstalled(id))
			{
				punSizeOnDisk = 0;
				pchFolder = "";
				punTimeStamp = 0;
				return false;
			}
			punSizeOnDisk = FolderSize(id);
			pchFolder = Path.GetFullPath(ContentFolder(id));
			punTimeStamp = Load(id)?.updated ?? 0;
			return true;
		}

		public static bool GetItemDownloadInfo(PublishedFileId_t nPublishedFileID, out ulong punBytesDownloaded, out ulong punBytesTotal)
		{
			ulong id = nPublishedFileID.m_PublishedFileId;
			punBytesTotal = IsInstalled(id) ? FolderSize(id) : 0;
			punBytesDownloaded = punBytesTotal;
			return IsInstalled(id);
		}

		/// <summary>The content is local already: the download completes at once.</summary>
		public static bool DownloadItem(PublishedFileId_t nPublishedFileID, bool bHighPriority)
		{
			if (!Exists(nPublishedFileID.m_PublishedFileId))
				return false;
			SteamDispatch.Post(new DownloadItemResult_t { m_unAppID = SteamUtils.GetAppID(), m_nPublishedFileId = nPublishedFileID, m_eResult = EResult.k_EResultOK });
			if (IsInstalled(nPublishedFileID.m_PublishedFileId))
				SteamDispatch.Post(new ItemInstalled_t { m_unAppID = SteamUtils.GetAppID(), m_nPublishedFileId = nPublishedFileID });
			return true;
		}

		#endregion

		#region Votes and favourites

		public static SteamAPICall_t SetUserItemVote(PublishedFileId_t nPublishedFileID, bool bVoteUp)
		{
			bool exists = Exists(nPublishedFileID.m_PublishedFileId);
			if (exists)
			{
				State.votes[nPublishedFileID.m_PublishedFileId] = bVoteUp;
				SaveState();
			}
			return SteamDispatch.PostResult(new SetUserItemVoteResult_t
			{
				m_nPublishedFileId = nPublishedFileID,
				m_eResult = exists ? EResult.k_EResultOK : EResult.k_EResultFileNotFound,
				m_bVoteUp = bVoteUp,
			});
		}

		public static SteamAPICall_t GetUserItemVote(PublishedFileId_t nPublishedFileID)
		{
			bool voted = State.votes.TryGetValue(nPublishedFileID.m_PublishedFileId, out bool up);
			// m_bVoteSkipped is always false in this stub, although Steam can report a skipped
			// vote.
			return SteamDispatch.PostResult(new GetUserItemVoteResult_t
			{
				m_nPublishedFileId = nPublishedFileID,
				m_eResult = Exists(nPublishedFileID.m_PublishedFileId) ? EResult.k_EResultOK : EResult.k_EResultFileNotFound,
				m_bVotedUp = voted && up,
				m_bVotedDown = voted && !up,
				m_bVoteSkipped = false,
			});
		}

		/// <summary>
		/// nAppId is ignored; favourites live only in the local state file, for the one local user.
		/// </summary>
		public static SteamAPICall_t AddItemToFavorites(AppId_t nAppId, PublishedFileId_t nPublishedFileID)
		{
			bool exists = Exists(nPublishedFileID.m_PublishedFileId);
			if (exists && State.favourites.Add(nPublishedFileID.m_PublishedFileId))
				SaveState();
			return SteamDispatch.PostResult(new UserFavoriteItemsListChanged_t
			{
				m_nPublishedFileId = nPublishedFileID,
				m_eResult = exists ? EResult.k_EResultOK : EResult.k_EResultFileNotFound,
				m_bWasAddRequest = true,
			});
		}

		public static SteamAPICall_t RemoveItemFromFavorites(AppId_t nAppId, PublishedFileId_t nPublishedFileID)
		{
			if (State.favourites.Remove(nPublishedFileID.m_PublishedFileId))
				SaveState();
			return SteamDispatch.PostResult(new UserFavoriteItemsListChanged_t
			{
				m_nPublishedFileId = nPublishedFileID,
				m_eResult = EResult.k_EResultOK,
				m_bWasAddRequest = false,
			});
		}

		#endregion

		#region Publishing

		/// <summary>
		/// Steam assigns the id, but here it is one above the larger of 1000000 and the highest
		/// numeric item name: with items 5 and 1000003 the new id is 1000004, and with no items it
		/// is 1000001. Both arguments are ignored.
		/// </summary>
		public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
		{
			SteamLocal.EnsureFolders();
			ulong id = Math.Max(1000000ul, AllItemIds().DefaultIfEmpty(0ul).Max()) + 1;
			uint now = SteamLocal.UnixNow;
			Directory.CreateDirectory(ContentFolder(id));
			Save(new ItemRecord { id = id, owner = SteamLocal.LocalSteamId, created = now, updated = now });
			return SteamDispatch.PostResult(new CreateItemResult_t
			{
				m_eResult = EResult.k_EResultOK,
				m_nPublishedFileId = new PublishedFileId_t(id),
				m_bUserNeedsToAcceptWorkshopLegalAgreement = false,
			});
		}

		public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
		{
			ulong handle = s_NextHandle++;
			s_Updates[handle] = new Update { id = nPublishedFileID.m_PublishedFileId };
			return new UGCUpdateHandle_t(handle);
		}

		static Update Get(UGCUpdateHandle_t handle) => s_Updates.TryGetValue(handle.m_UGCUpdateHandle, out Update u) && !u.submitted ? u : null;

		public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) { Update u = Get(handle); if (u == null) return false; u.title = pchTitle; return true; }
		public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) { Update u = Get(handle); if (u == null) return false; u.description = pchDescription; return true; }
		public static bool SetItemMetadata(UGCUpdateHandle_t handle, string pchMetaData) { Update u = Get(handle); if (u == null) return false; u.metadata = pchMetaData; return true; }
		public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility) { Update u = Get(handle); if (u == null) return false; u.visibility = eVisibility; return true; }
		public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) { Update u = Get(updateHandle); if (u == null) return false; u.tags = pTags?.ToList() ?? new List<string>(); return true; }
		public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) { Update u = Get(handle); if (u == null || !Directory.Exists(pszContentFolder)) return false; u.contentFolder = pszContentFolder; return true; }
		public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) { Update u = Get(handle); if (u == null || !File.Exists(pszPreviewFile)) return false; u.previewFile = pszPreviewFile; return true; }

		/// <summary>
		/// pchChangeNote is ignored, and the update is applied to the local folder at once instead
		/// of being uploaded. After this call the handle is spent, so every Set call on it returns
		/// false.
		/// </summary>
		public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
		{
			Update u = Get(handle);
			ItemRecord r = u != null ? Load(u.id) : null;
			EResult result = EResult.k_EResultOK;
			if (u == null)
				result = EResult.k_EResultInvalidParam;
			else if (r == null)
				result = EResult.k_EResultFileNotFound;
			else if (r.owner != SteamLocal.LocalSteamId)
				result = EResult.k_EResultAccessDenied;
			else
			{
				try
				{
					Apply(u, r);
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogError("Steam workshop stand-in: could not publish item " + u.id + ": " + e.Message);
					result = EResult.k_EResultFail;
				}
			}
			if (u != null)
				u.submitted = true;
			return SteamDispatch.PostResult(new SubmitItemUpdateResult_t
			{
				m_eResult = result,
				m_bUserNeedsToAcceptWorkshopLegalAgreement = false,
				m_nPublishedFileId = new PublishedFileId_t(u?.id ?? 0),
			});
		}

		static void Apply(Update u, ItemRecord r)
		{
			if (u.title != null) r.title = u.title;
			if (u.description != null) r.description = u.description;
			if (u.metadata != null) r.metadata = u.metadata;
			if (u.tags != null) r.tags = string.Join(",", u.tags);
			if (u.visibility.HasValue) r.visibility = u.visibility.Value;
			if (u.contentFolder != null)
			{
				string target = ContentFolder(r.id);
				if (!string.Equals(Path.GetFullPath(u.contentFolder).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(target).TrimEnd(Path.DirectorySeparatorChar), StringComparison.Ordinal))
				{
					if (Directory.Exists(target))
						Directory.Delete(target, true);
					CopyFolder(u.contentFolder, target);
				}
			}
			if (u.previewFile != null)
			{
				if (PreviewPath(r) is string old && File.Exists(old))
					File.Delete(old);
				r.preview = r.id + "_preview" + Path.GetExtension(u.previewFile);
				File.Copy(u.previewFile, PreviewPath(r), true);
			}
			r.updated = SteamLocal.UnixNow;
			Save(r);
		}

		static void CopyFolder(string source, string target)
		{
			Directory.CreateDirectory(target);
			foreach (string file in Directory.GetFiles(source))
				File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
			foreach (string dir in Directory.GetDirectories(source))
				CopyFolder(dir, Path.Combine(target, Path.GetFileName(dir)));
		}

		public static SteamAPICall_t AddDependency(PublishedFileId_t nParentPublishedFileID, PublishedFileId_t nChildPublishedFileID)
		{
			ItemRecord r = Load(nParentPublishedFileID.m_PublishedFileId);
			EResult result = r == null ? EResult.k_EResultFileNotFound : !IsLocalOwner(r) ? EResult.k_EResultAccessDenied : EResult.k_EResultOK;
			if (result == EResult.k_EResultOK && !r.children.Contains(nChildPublishedFileID.m_PublishedFileId))
			{
				r.children.Add(nChildPublishedFileID.m_PublishedFileId);
				Save(r);
			}
			return SteamDispatch.PostResult(new AddUGCDependencyResult_t { m_eResult = result, m_nPublishedFileId = nParentPublishedFileID, m_nChildPublishedFileId = nChildPublishedFileID });
		}

		public static SteamAPICall_t DeleteItem(PublishedFileId_t nPublishedFileID)
		{
			ulong id = nPublishedFileID.m_PublishedFileId;
			ItemRecord r = Load(id);
			EResult result = r == null ? EResult.k_EResultFileNotFound : !IsLocalOwner(r) ? EResult.k_EResultAccessDenied : EResult.k_EResultOK;
			if (result == EResult.k_EResultOK)
			{
				if (Directory.Exists(ContentFolder(id)))
					Directory.Delete(ContentFolder(id), true);
				if (PreviewPath(r) is string preview && File.Exists(preview))
					File.Delete(preview);
				File.Delete(RecordPath(id));
				if (State.subscribed.Remove(id) | State.favourites.Remove(id) | State.votes.Remove(id))
					SaveState();
			}
			return SteamDispatch.PostResult(new DeleteItemResult_t { m_eResult = result, m_nPublishedFileId = nPublishedFileID });
		}

		#endregion
	}
}
