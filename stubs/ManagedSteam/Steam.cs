// Stand-in for the store client library (ManagedSteam): no network and no store. Its settings are
// environment variables: STORE_LANGUAGE is the current game language ("english" when
// unset), and STORE_RUNNING=0 makes Initialize fail, as when no store client runs.
using System;
using System.Collections.Generic;

namespace ManagedSteam
{
	public class Steam
	{
		public Apps Apps { get; private set; }
		public Stats Stats { get; private set; }

		/// <summary>True from Initialize until Shutdown or ReleaseManagedResources.</summary>
		public bool Running { get; private set; }
		public int UpdateCount { get; private set; }

		/// <summary>Host-side view: the last instance Initialize returned, so a test sees what reached the store.</summary>
		public static Steam Last { get; private set; }

		/// <summary>The store would restart the game through its client; here it never needs to.</summary>
		public static bool RestartAppIfNecessary(uint _appId) { return false; }

		public static Steam Initialize()
		{
			if (Environment.GetEnvironmentVariable("STORE_RUNNING") == "0")
			{
				throw new InvalidOperationException("Steam is not running");
			}
			Steam steam = new Steam();
			steam.Apps = new Apps(Environment.GetEnvironmentVariable("STORE_LANGUAGE") ?? "english");
			steam.Stats = new Stats();
			steam.Running = true;
			Last = steam;
			return steam;
		}

		public void Update() { UpdateCount++; }
		public void Shutdown() { Running = false; }
		public void ReleaseManagedResources() { Running = false; }
	}

	public class Apps
	{
		string mLanguage;

		internal Apps(string _language) { mLanguage = _language; }

		public string GetCurrentGameLanguage() { return mLanguage; }
	}

	/// <summary>Records the achievements set in this session.</summary>
	public class Stats
	{
		HashSet<string> mAchievements = new HashSet<string>();

		public bool SetAchievement(string _name) { mAchievements.Add(_name); return true; }
		public bool ClearAchievement(string _name) { mAchievements.Remove(_name); return true; }
		public bool GetAchievement(string _name) { return mAchievements.Contains(_name); }
	}
}
