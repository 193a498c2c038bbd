// Stand-in for Steamworks.NET's SteamRemoteStorage: the cloud is the folder <persistentDataPath>/Steam/remote/;
// UGC downloads read the workshop stand-in's preview images from its folder.
using System;
using System.IO;

namespace Steamworks
{
	public static class SteamRemoteStorage
	{
		static string PathOf(string pchFile)
		{
			string path = Path.GetFullPath(Path.Combine(SteamLocal.RemoteFolder, pchFile));
			if (!path.StartsWith(Path.GetFullPath(SteamLocal.RemoteFolder) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
				throw new ArgumentException("Invalid cloud file name: " + pchFile);
			return path;
		}

		public static bool IsCloudEnabledForAccount() => true;

		public static bool IsCloudEnabledForApp() => true;

		public static bool FileExists(string pchFile) => File.Exists(PathOf(pchFile));

		public static int GetFileSize(string pchFile)
		{
			string path = PathOf(pchFile);
			return File.Exists(path) ? (int)new FileInfo(path).Length : 0;
		}

		/// <summary>Reads up to cubDataToRead bytes into pvData; returns the number read (0 when the file is missing).</summary>
		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			string path = PathOf(pchFile);
			if (!File.Exists(path))
				return 0;
			using FileStream stream = File.OpenRead(path);
			int total = 0;
			int toRead = Math.Min(cubDataToRead, pvData.Length);
			while (total < toRead)
			{
				int read = stream.Read(pvData, total, toRead - total);
				if (read <= 0)
					break;
				total += read;
			}
			return total;
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			if (pvData == null || cubData < 0 || cubData > pvData.Length)
				return false;
			string path = PathOf(pchFile);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using FileStream stream = File.Create(path);
			stream.Write(pvData, 0, cubData);
			return true;
		}
	
		/// <summary>"Downloads" a workshop preview image (it is local); the result arrives as RemoteStorageDownloadUGCResult_t.</summary>
		public static SteamAPICall_t UGCDownload(UGCHandle_t hContent, uint unPriority)
		{
			string path = SteamUGC.PreviewFile(hContent, out ulong owner);
			return SteamDispatch.PostResult(new RemoteStorageDownloadUGCResult_t
			{
				m_eResult = path != null ? EResult.k_EResultOK : EResult.k_EResultFileNotFound,
				m_hFile = hContent,
				m_nAppID = SteamUtils.GetAppID(),
				m_nSizeInBytes = path != null ? (int)new FileInfo(path).Length : 0,
				m_pchFileName = path != null ? Path.GetFileName(path) : "",
				m_ulSteamIDOwner = owner,
			});
		}

		/// <summary>Reads up to cubDataToRead bytes of a downloaded file from cOffset; returns the number read.</summary>
		public static int UGCRead(UGCHandle_t hContent, byte[] pvData, int cubDataToRead, uint cOffset, EUGCReadAction eAction)
		{
			string path = SteamUGC.PreviewFile(hContent, out _);
			if (path == null)
				return 0;
			using FileStream stream = File.OpenRead(path);
			stream.Seek(cOffset, SeekOrigin.Begin);
			int total = 0;
			int toRead = Math.Min(cubDataToRead, pvData.Length);
			while (total < toRead)
			{
				int read = stream.Read(pvData, total, toRead - total);
				if (read <= 0)
					break;
				total += read;
			}
			return total;
		}
	}
}
