/*
 * Holds one level's play statistics as plain counters and flags behind get/set properties. Only
 * the play time advances on its own, through Update, which the owner must call each frame because
 * the class is not a component.
 */
using UnityEngine;

public class LevelStatistics
{

    private float mTime = 0;
    private int mCheckCount = 0;
    private int mPlayCount = 0;
    private int mRomPlayCount = 0;
    /// <summary>
    /// Points starts at 100 and PerfectLevel starts true. Nothing in this class lowers them;
    /// callers set new values through the properties.
    /// </summary>
    private int mPoints = 100;
    private bool mTracksUsed = false;
    private bool mHintsUsed = false;
    private bool mPerfectLevel = true;


    public LevelStatistics()
    {

    }

    public void Update()
    {
        // Adds each frame's duration, so PlayTime is the total seconds over all Update calls.
        mTime += Time.deltaTime;
    }
    public float PlayTime { get { return mTime; } }

    public int CircuitCheckedCount
    {
        get
        {
            return mCheckCount;
        }
        set
        {
            mCheckCount = value;
        }
    }

    public int CircuitPlayCount
    {
        get
        {
            return mPlayCount;
        }
        set
        {
            mPlayCount = value;
        }
    }

    public int RomPlayCount
    {
        get
        {
            return mRomPlayCount;
        }
        set
        {
            mRomPlayCount = value;
        }
    }

    public int Points
    {
        get
        {
            return mPoints;
        }
        set
        {
            mPoints = value;
        }
    }

    public bool TracksUsed
    {
        get
        {
            return mTracksUsed;
        }
        set
        {
            mTracksUsed = value;
        }
    }

    public bool HintsUsed
    {
        get
        {
            return mHintsUsed;
        }
        set
        {
            mHintsUsed = value;
        }
    }

    public bool PerfectLevel
    {
        get
        {
            return mPerfectLevel;
        }
        set
        {
            mPerfectLevel = value;
        }
    }
}
