// Stand-in for Steamworks.NET's id and handle types (CSteamID, PublishedFileId_t, AppId_t...): plain value wrappers.
using System;

namespace Steamworks
{
	/// <summary>
	/// Only the raw id, comparison and GetAccountID are here; Steamworks.NET's CSteamID also has
	/// Nil, IsValid and account-type helpers.
	/// </summary>
	public struct CSteamID : IEquatable<CSteamID>, IComparable<CSteamID>
	{
		public ulong m_SteamID;

		public CSteamID(ulong ulSteamID) { m_SteamID = ulSteamID; }

		public AccountID_t GetAccountID() => new AccountID_t((uint)(m_SteamID & 0xFFFFFFFFul));

		public override string ToString() => m_SteamID.ToString();
		public override bool Equals(object other) => other is CSteamID id && this == id;
		public override int GetHashCode() => m_SteamID.GetHashCode();
		public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
		public int CompareTo(CSteamID other) => m_SteamID.CompareTo(other.m_SteamID);
		public static bool operator ==(CSteamID x, CSteamID y) => x.m_SteamID == y.m_SteamID;
		public static bool operator !=(CSteamID x, CSteamID y) => !(x == y);
		public static explicit operator CSteamID(ulong value) => new CSteamID(value);
		public static explicit operator ulong(CSteamID that) => that.m_SteamID;
	}

	/// <summary>
	/// Unlike Steamworks.NET, this type does not implement IComparable&lt;AccountID_t&gt;.
	/// </summary>
	public struct AccountID_t : IEquatable<AccountID_t>
	{
		public uint m_AccountID;

		public AccountID_t(uint value) { m_AccountID = value; }

		public override string ToString() => m_AccountID.ToString();
		public override bool Equals(object other) => other is AccountID_t id && this == id;
		public override int GetHashCode() => m_AccountID.GetHashCode();
		public bool Equals(AccountID_t other) => m_AccountID == other.m_AccountID;
		public static bool operator ==(AccountID_t x, AccountID_t y) => x.m_AccountID == y.m_AccountID;
		public static bool operator !=(AccountID_t x, AccountID_t y) => !(x == y);
		public static explicit operator AccountID_t(uint value) => new AccountID_t(value);
		public static explicit operator uint(AccountID_t that) => that.m_AccountID;
	}

	/// <summary>
	/// Unlike Steamworks.NET, this type does not implement IComparable&lt;AppId_t&gt;.
	/// </summary>
	public struct AppId_t : IEquatable<AppId_t>
	{
		public static readonly AppId_t Invalid = new AppId_t(0);
		public uint m_AppId;

		public AppId_t(uint value) { m_AppId = value; }

		public override string ToString() => m_AppId.ToString();
		public override bool Equals(object other) => other is AppId_t id && this == id;
		public override int GetHashCode() => m_AppId.GetHashCode();
		public bool Equals(AppId_t other) => m_AppId == other.m_AppId;
		public static bool operator ==(AppId_t x, AppId_t y) => x.m_AppId == y.m_AppId;
		public static bool operator !=(AppId_t x, AppId_t y) => !(x == y);
		public static explicit operator AppId_t(uint value) => new AppId_t(value);
		public static explicit operator uint(AppId_t that) => that.m_AppId;
	}

	public struct PublishedFileId_t : IEquatable<PublishedFileId_t>, IComparable<PublishedFileId_t>
	{
		public static readonly PublishedFileId_t Invalid = new PublishedFileId_t(0);
		public ulong m_PublishedFileId;

		public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }

		public override string ToString() => m_PublishedFileId.ToString();
		public override bool Equals(object other) => other is PublishedFileId_t id && this == id;
		public override int GetHashCode() => m_PublishedFileId.GetHashCode();
		public bool Equals(PublishedFileId_t other) => m_PublishedFileId == other.m_PublishedFileId;
		public int CompareTo(PublishedFileId_t other) => m_PublishedFileId.CompareTo(other.m_PublishedFileId);
		public static bool operator ==(PublishedFileId_t x, PublishedFileId_t y) => x.m_PublishedFileId == y.m_PublishedFileId;
		public static bool operator !=(PublishedFileId_t x, PublishedFileId_t y) => !(x == y);
		public static explicit operator PublishedFileId_t(ulong value) => new PublishedFileId_t(value);
		public static explicit operator ulong(PublishedFileId_t that) => that.m_PublishedFileId;
	}

	/// <summary>
	/// Unlike Steamworks.NET, this handle has no explicit cast to or from ulong and no CompareTo,
	/// so its value is reached only through m_UGCHandle and the constructor.
	/// </summary>
	public struct UGCHandle_t : IEquatable<UGCHandle_t>
	{
		public static readonly UGCHandle_t Invalid = new UGCHandle_t(0xffffffffffffffff);
		public ulong m_UGCHandle;

		public UGCHandle_t(ulong value) { m_UGCHandle = value; }

		public override string ToString() => m_UGCHandle.ToString();
		public override bool Equals(object other) => other is UGCHandle_t h && this == h;
		public override int GetHashCode() => m_UGCHandle.GetHashCode();
		public bool Equals(UGCHandle_t other) => m_UGCHandle == other.m_UGCHandle;
		public static bool operator ==(UGCHandle_t x, UGCHandle_t y) => x.m_UGCHandle == y.m_UGCHandle;
		public static bool operator !=(UGCHandle_t x, UGCHandle_t y) => !(x == y);
	}

	/// <summary>
	/// There are no explicit ulong casts and no CompareTo here, unlike Steamworks.NET.
	/// </summary>
	public struct SteamAPICall_t : IEquatable<SteamAPICall_t>
	{
		public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
		public ulong m_SteamAPICall;

		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }

		public override string ToString() => m_SteamAPICall.ToString();
		public override bool Equals(object other) => other is SteamAPICall_t h && this == h;
		public override int GetHashCode() => m_SteamAPICall.GetHashCode();
		public bool Equals(SteamAPICall_t other) => m_SteamAPICall == other.m_SteamAPICall;
		public static bool operator ==(SteamAPICall_t x, SteamAPICall_t y) => x.m_SteamAPICall == y.m_SteamAPICall;
		public static bool operator !=(SteamAPICall_t x, SteamAPICall_t y) => !(x == y);
	}

	/// <summary>
	/// There are no explicit ulong casts and no CompareTo here, unlike Steamworks.NET.
	/// </summary>
	public struct UGCQueryHandle_t : IEquatable<UGCQueryHandle_t>
	{
		public static readonly UGCQueryHandle_t Invalid = new UGCQueryHandle_t(0xffffffffffffffff);
		public ulong m_UGCQueryHandle;

		public UGCQueryHandle_t(ulong value) { m_UGCQueryHandle = value; }

		public override string ToString() => m_UGCQueryHandle.ToString();
		public override bool Equals(object other) => other is UGCQueryHandle_t h && this == h;
		public override int GetHashCode() => m_UGCQueryHandle.GetHashCode();
		public bool Equals(UGCQueryHandle_t other) => m_UGCQueryHandle == other.m_UGCQueryHandle;
		public static bool operator ==(UGCQueryHandle_t x, UGCQueryHandle_t y) => x.m_UGCQueryHandle == y.m_UGCQueryHandle;
		public static bool operator !=(UGCQueryHandle_t x, UGCQueryHandle_t y) => !(x == y);
	}

	/// <summary>
	/// There are no explicit ulong casts and no CompareTo here, unlike Steamworks.NET.
	/// </summary>
	public struct UGCUpdateHandle_t : IEquatable<UGCUpdateHandle_t>
	{
		public static readonly UGCUpdateHandle_t Invalid = new UGCUpdateHandle_t(0xffffffffffffffff);
		public ulong m_UGCUpdateHandle;

		public UGCUpdateHandle_t(ulong value) { m_UGCUpdateHandle = value; }

		public override string ToString() => m_UGCUpdateHandle.ToString();
		public override bool Equals(object other) => other is UGCUpdateHandle_t h && this == h;
		public override int GetHashCode() => m_UGCUpdateHandle.GetHashCode();
		public bool Equals(UGCUpdateHandle_t other) => m_UGCUpdateHandle == other.m_UGCUpdateHandle;
		public static bool operator ==(UGCUpdateHandle_t x, UGCUpdateHandle_t y) => x.m_UGCUpdateHandle == y.m_UGCUpdateHandle;
		public static bool operator !=(UGCUpdateHandle_t x, UGCUpdateHandle_t y) => !(x == y);
	}

	/// <summary>
	/// There are no explicit uint casts and no CompareTo here, unlike Steamworks.NET.
	/// </summary>
	public struct ScreenshotHandle : IEquatable<ScreenshotHandle>
	{
		public static readonly ScreenshotHandle Invalid = new ScreenshotHandle(0);
		public uint m_ScreenshotHandle;

		public ScreenshotHandle(uint value) { m_ScreenshotHandle = value; }

		public override string ToString() => m_ScreenshotHandle.ToString();
		public override bool Equals(object other) => other is ScreenshotHandle h && this == h;
		public override int GetHashCode() => m_ScreenshotHandle.GetHashCode();
		public bool Equals(ScreenshotHandle other) => m_ScreenshotHandle == other.m_ScreenshotHandle;
		public static bool operator ==(ScreenshotHandle x, ScreenshotHandle y) => x.m_ScreenshotHandle == y.m_ScreenshotHandle;
		public static bool operator !=(ScreenshotHandle x, ScreenshotHandle y) => !(x == y);
	}
}
