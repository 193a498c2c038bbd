// Stand-in for Steamworks.NET's SteamUserStats: the local user's stats and achievements, kept in
// <persistentDataPath>/Steam/userstats.json (written by StoreStats).
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
	public static class SteamUserStats
	{
		class StatsFile
		{
			public Dictionary<string, int> intStats = new Dictionary<string, int>();
			public HashSet<string> achievements = new HashSet<string>();
		}

		static StatsFile s_Stats;
		static string s_StatsPath;

		static string FilePath => Path.Combine(SteamLocal.Root, "userstats.json");

		// Read again when the data folder has changed (a new run in the same process).
		static StatsFile Stats
		{
			get
			{
				if (s_Stats == null || s_StatsPath != FilePath)
				{
					s_StatsPath = FilePath;
					s_Stats = SteamLocal.ReadJson<StatsFile>(FilePath);
				}
				return s_Stats;
			}
		}

		public static bool RequestCurrentStats()
		{
			s_StatsPath = FilePath;
			s_Stats = SteamLocal.ReadJson<StatsFile>(FilePath);
			SteamDispatch.Post(new UserStatsReceived_t { m_eResult = EResult.k_EResultOK, m_steamIDUser = SteamLocal.LocalUser });
			return true;
		}

		public static bool StoreStats()
		{
			SteamLocal.WriteJson(FilePath, Stats);
			SteamDispatch.Post(new UserStatsStored_t { m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static bool GetStat(string pchName, out int pData) => Stats.intStats.TryGetValue(pchName, out pData);

		public static bool SetStat(string pchName, int nData)
		{
			Stats.intStats[pchName] = nData;
			return true;
		}

		public static bool SetAchievement(string pchName)
		{
			Stats.achievements.Add(pchName);
			return true;
		}

		public static bool ClearAchievement(string pchName)
		{
			Stats.achievements.Remove(pchName);
			return true;
		}

		/// <summary>The number of achievements the local user holds (the app defines no list here).</summary>
		public static uint GetNumAchievements() => (uint)Stats.achievements.Count;

		public static bool ResetAllStats(bool bAchievementsToo)
		{
			Stats.intStats.Clear();
			if (bAchievementsToo)
				Stats.achievements.Clear();
			SteamLocal.WriteJson(FilePath, Stats);
			return true;
		}
	}
}
