/*
 * Wraps the Steam client for achievements and game language, and mirrors each achievement as a
 * PlayerPrefs flag so that HasAchievement works without Steam. The constructor tries to connect,
 * Update must be called regularly to pump Steam, and End releases the connection. After End, or
 * when connecting failed, mSteamInterface is null and every Steam call below is skipped.
 */
using System;
using ManagedSteam;
using UnityEngine;

public class SocialManager
{
    const uint SteamAppId = 0; // placeholder: set the Steam app id here

    Steam mSteamInterface = null;

	string mLanguage = "english";

    public SocialManager()
    {
        Steam.RestartAppIfNecessary(SteamAppId);

        // Any exception from Initialize or from the language query is swallowed. If Initialize
        // threw, mSteamInterface stays null; if only the language query threw, the connection is
        // kept and mLanguage stays "english".
        try
        {
            mSteamInterface = Steam.Initialize();
			mLanguage = mSteamInterface.Apps.GetCurrentGameLanguage();
		}
        catch (Exception) { }
    }

    public void End()
    {
        if (mSteamInterface != null)
        {
            if (Application.isEditor)
            {
                mSteamInterface.ReleaseManagedResources();
            }
            else
            {
                mSteamInterface.Shutdown();
            }
            // Clearing the reference turns the later Update, ClearAchievement and SetAchievement
            // calls into local-only work.
            mSteamInterface = null;
        }
    }

    public void Update()
    {
        if (mSteamInterface != null)
        {
            mSteamInterface.Update();
        }
    }

    public bool HasAchievement(string _achievement)
    {
        // PlayerPrefs returns 0 for a missing key, so an achievement that was never set counts as
        // not earned.
        if (PlayerPrefs.GetInt("ACHIEVEMENT_" + _achievement) != 0)
        {
            return true;
        }

        return false;
    }

    public void ClearAchievement(string _achievement)
    {
        PlayerPrefs.SetInt("ACHIEVEMENT_" + _achievement, 0);

        if (mSteamInterface != null)
        {
            mSteamInterface.Stats.ClearAchievement(_achievement);
        }
    }

    public bool SetAchievement(string _achievement)
    {
        // An achievement already recorded locally returns true without contacting Steam again.
        if (HasAchievement(_achievement))
            return true;

        // The local flag is written before the Steam call, so it stays set even when Steam is
        // absent or the call returns false. Later calls then take the early return above.
        PlayerPrefs.SetInt("ACHIEVEMENT_" + _achievement, 1);

        if (mSteamInterface != null)
        {
            return mSteamInterface.Stats.SetAchievement(_achievement);
        }

        return false;
    }

	public string GetCurrentLanguage()
	{
		return mLanguage;
	}
}
