// Support for the BestHTTP stand-in (not a library type): where the game's own servers are reached. Their base address
// comes from the same setting as the game's: env PROJECT_ROME_SERVER_URL, else StreamingAssets/server_url.txt, else
// DefaultBase below. A request to a host other than this machine goes to <base><host>/<path>?<query> instead, and only
// a base on this machine (loopback, http) is used: nothing leaves the machine.
using System;
using System.IO;

namespace PlatformStubs
{
	internal static class GameServerAddress
	{
		const string BaseVariable = "PROJECT_ROME_SERVER_URL";
		const string BaseFile = "server_url.txt";
		const string DefaultBase = "http://127.0.0.1:8090/";

		/// <summary>The base address of the local stand-in of the game's servers (ends with '/'), or null if unusable.</summary>
		internal static Uri Base
		{
			get
			{
				string url = Environment.GetEnvironmentVariable(BaseVariable);
				if (string.IsNullOrEmpty(url))
				{
					string path = Path.Combine(UnityEngine.Application.streamingAssetsPath ?? "", BaseFile);
					if (File.Exists(path))
						url = File.ReadAllText(path).Trim();
				}
				if (string.IsNullOrEmpty(url))
					url = DefaultBase;
				if (!url.EndsWith("/"))
					url += "/";
				return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.Scheme == Uri.UriSchemeHttp ? uri : null;
			}
		}

		/// <summary>The address on this machine a request is sent to: loopback and file addresses as they are, the
		/// game's remote hosts under the local base; null when the request would leave the machine.</summary>
		internal static Uri ToLocal(Uri uri)
		{
			if (uri == null || !uri.IsAbsoluteUri)
				return null;
			bool http = uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
			if (uri.IsLoopback)
				return uri.IsFile || http ? uri : null;
			Uri local = Base;
			if (!http || local == null || !local.IsLoopback)
				return null;
			return Uri.TryCreate(local.AbsoluteUri + uri.Host + uri.PathAndQuery, UriKind.Absolute, out Uri mapped) && mapped.IsLoopback ? mapped : null;
		}

		/// <summary>True when the address is on the base's host and port (where the stand-in server listens).</summary>
		internal static bool IsOnBase(Uri uri)
		{
			Uri local = Base;
			return local != null && uri.IsLoopback && uri.Scheme == local.Scheme && uri.Port == local.Port
				&& string.Equals(uri.Host, local.Host, StringComparison.OrdinalIgnoreCase);
		}
	}
}
