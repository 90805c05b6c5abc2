/*
 * Keeps per-level progress for a fixed set of 25 levels and persists it in PlayerPrefs under keys
 * built from the level index. The constructor creates defaults, overlays saved values with Load,
 * and then makes sure the first level is playable. LevelCompleted and LevelSkipped change entries
 * and write every level back with Save. The remaining queries count or check entries, treating the
 * Opened state as a finished level.
 */
using UnityEngine;

public class LevelsManager
{
	/// <summary>
	/// Closed levels cannot be picked on the level screen, Ready levels are unlocked but
	/// unfinished, and Opened marks a completed level.
	/// </summary>
	public enum LevelState
	{
		Closed,
		Opened,
		Ready
	}

	public class LevelInfo
	{
		public LevelState state = LevelState.Closed;
		public bool		individualLayersUsed = false;
		public bool		hintsUsed = false;
		public bool		skipped = false;
		public float	playTime = 0.0f;
	    public bool		perfect = true;
	}

	public const int	mNumLevels = 25;
	LevelInfo[]			mLevels = new LevelInfo[mNumLevels];
	
	public				LevelsManager()
	{
		for (int i = 0; i < mNumLevels; ++i)
		{
			mLevels[i] = new LevelInfo();
		}
		
		Load();

		// Runs after Load, so a first launch with no saved state key still has level 0 unlocked;
		// any saved state other than Closed is left alone.
		if (mLevels[0].state == LevelState.Closed)
		{
			mLevels[0].state = LevelState.Ready;
		}
	}
	
	public LevelInfo	GetLevelInfoByIdx(int _idx)
	{
		return mLevels[_idx];
	}
	
	public int			GetNumFinishedLevels()
	{
		int finished = 0;

		for (int i = 0; i < mNumLevels; ++i)
		{
			if (mLevels[i].state == LevelState.Opened)
			{
				finished++;
			}
		}

		return finished;
	}

	public void LevelSkipped(int _idx)
	{
		mLevels[_idx].skipped = true;

		Save();
	}
	
	public void			LevelCompleted(int _idx, LevelStatistics _levelStatistics)
	{
		if (_idx < 0) return;
		
		mLevels[_idx].state = LevelState.Opened;
		mLevels[_idx].individualLayersUsed = _levelStatistics.TracksUsed;
		mLevels[_idx].perfect = _levelStatistics.PerfectLevel;
		mLevels[_idx].hintsUsed = _levelStatistics.HintsUsed;
		mLevels[_idx].playTime = _levelStatistics.PlayTime;
		
		int next = _idx + 1;
		// Unlocks the following level only if it is still Closed, so replaying level 3 never
		// demotes an already Opened level 4 to Ready.
		if (next < mNumLevels && mLevels[next].state == LevelState.Closed)
		{
			mLevels[next].state = LevelState.Ready;
		}
		
		Save();
	}

	public bool	PerfectLevels(int _from, int _to)
	{
		// The range is inclusive at both ends: PerfectLevels(0, 4) checks five levels, and indices
		// outside 0 to 24 throw from the array access.
		for (int i = _from; i <= _to; ++i)
		{
			if (mLevels[i].state != LevelState.Opened ||
				mLevels[i].perfect == false)
			{
				return false;
			}
		}

		return true;
	}
	
	public int			GetNumLevelsNoTrackUsed()
	{
		int numLevels = 0;
		
		for (int i = 0; i < mNumLevels; ++i)
		{
			if (mLevels[i].state == LevelState.Opened && !mLevels[i].individualLayersUsed)
			{
				numLevels++;
			}
		}

		return numLevels;
	}
	
	public int			GetNumLevelsSkipped()
	{
		int numSkipped = 0;
		
		for (int i = 0; i < mNumLevels; ++i)
		{
			if (mLevels[i].skipped)
			{
				numSkipped++;
			}
		}

		return numSkipped;
	}

	public int			GetNumLevelsPlayTime(float _time)
	{
		int numLevels = 0;
		
		for (int i = 0; i < mNumLevels; ++i)
		{
			if (mLevels[i].state == LevelState.Opened && mLevels[i].playTime <= _time)
			{
				numLevels++;
			}
		}

		return numLevels;
	}
	
    public int			GetNumLevelsNoHintsUsed()
	{
        int numLevels = 0;

        for (int i = 0; i < mNumLevels; ++i)
		{
            // Indices 0 to 6, 13, 14, 23 and 24 never count, so at most 14 of the 25 levels can
            // contribute.
            if (i >= 0 && i <= 6)
			{
                continue;
            }

            if (i == 13 || i == 14 || i == 23 || i == 24)
			{
                continue;
            }

            if (mLevels[i].state == LevelState.Opened && !mLevels[i].hintsUsed)
			{
                numLevels++;
            }
        }

        return numLevels;
    }
	
	void Save()
	{
		for (int i = 0; i < mNumLevels; ++i)
		{
			PlayerPrefs.SetInt("LEVEL_" + i.ToString() + "_STATE", (int)mLevels[i].state);
			PlayerPrefs.SetInt("LEVEL_" + i.ToString() + "_ILU", mLevels[i].individualLayersUsed ? 1 : 0);
	        PlayerPrefs.SetInt("LEVEL_" + i.ToString() + "_PERFECT", mLevels[i].perfect ? 1 : 0);
			PlayerPrefs.SetInt("LEVEL_" + i.ToString() + "_HINTS_USED", mLevels[i].hintsUsed ? 1 : 0);
			PlayerPrefs.SetInt("LEVEL_" + i.ToString() + "_SKIPPED", mLevels[i].skipped ? 1 : 0);
			PlayerPrefs.SetFloat("LEVEL_" + i.ToString() + "_PLAYTIME", mLevels[i].playTime);
		}
	}
	
	void Load()
	{
		for (int i = 0; i < mNumLevels; ++i)
		{
			string key = "LEVEL_" + i.ToString() + "_STATE";
			if (PlayerPrefs.HasKey(key))
			{
				mLevels[i].state = (LevelState)PlayerPrefs.GetInt(key);
			}
			// PlayerPrefs.GetInt returns 0 for a missing key, so before any save every flag reads
			// false; that includes perfect, overriding the field's true default.
			mLevels[i].individualLayersUsed = PlayerPrefs.GetInt("LEVEL_" + i.ToString() + "_ILU") == 1;
	        mLevels[i].perfect = PlayerPrefs.GetInt("LEVEL_" + i.ToString() + "_PERFECT") == 1;
			mLevels[i].hintsUsed = PlayerPrefs.GetInt("LEVEL_" + i.ToString() + "_HINTS_USED") == 1;
			mLevels[i].skipped = PlayerPrefs.GetInt("LEVEL_" + i.ToString() + "_SKIPPED") == 1;
			mLevels[i].playTime = PlayerPrefs.GetFloat("LEVEL_" + i.ToString() + "_PLAYTIME");
		}
	}
}
