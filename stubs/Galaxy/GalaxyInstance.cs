// Stand-in for the GOG Galaxy SDK's GalaxyInstance: the Galaxy client is not present; Init succeeds for a local
// session, and no DLC is installed; the overlay shows nothing (logged only).
using System;

namespace Galaxy.Api
{
	public class InitParams
	{
		public string clientID;
		public string clientSecret;

		public InitParams(string clientID, string clientSecret)
		{
			this.clientID = clientID;
			this.clientSecret = clientSecret;
		}
	}

	public class ShutdownParams
	{
		public bool preventUnload;

		public ShutdownParams(bool preventUnload)
		{
			this.preventUnload = preventUnload;
		}
	}

	public interface IApps
	{
		bool IsDlcInstalled(ulong productID);
	}

	public interface IUtils
	{
		void ShowOverlayWithWebPage(string url);
	}

	public static class GalaxyInstance
	{
		public class Error : Exception
		{
			public Error(string message) : base(message)
			{
			}
		}

		class Apps_ : IApps
		{
			public bool IsDlcInstalled(ulong productID) => false;
		}

		class Utils_ : IUtils
		{
			public void ShowOverlayWithWebPage(string url) => UnityEngine.Debug.Log("Galaxy overlay web page (not shown): " + url);
		}

		static readonly IApps s_Apps = new Apps_();
		static readonly IUtils s_Utils = new Utils_();

		public static void Init(InitParams initParams)
		{
			if (initParams == null)
				throw new Error("Invalid init parameters");
		}

		public static void Shutdown(bool unloadModule) { }

		public static void ShutdownEx(ShutdownParams shutdownParams) { }

		public static void ProcessData() { }

		public static IApps Apps() => s_Apps;

		public static IUtils Utils() => s_Utils;
	}
}
