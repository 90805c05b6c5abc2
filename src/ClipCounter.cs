/*
 * Keeps a running count of clips and shows it in a number badge only while more than one clip
 * remains; AllClipsAdded snapshots the count once loading ends so that Reset can later restore it.
 */
using UnityEngine;

public class ClipCounter : Actor
{
    Text mNumber;
    GameObject mFondo;
    int mNumClips = 0;
    int mTotalNumClips = 0;

    //-----------------------------------------------------------------------------
    public override void Awake()
    //-----------------------------------------------------------------------------
    {
        base.Awake();

        // Looks up the "Numero" and "Fondo" children once; ShowClipsInfo repeats the lookup if it
        // runs before this has.
        mNumber = transform.Find("Numero").GetComponent<Text>();
        mFondo = transform.Find("Fondo").gameObject;
    }

    //-----------------------------------------------------------------------------
    void ShowClipsInfo()
    //-----------------------------------------------------------------------------
    {
        // Font of hack
        if (mNumber == null)
        {
            mNumber = transform.Find("Numero").GetComponent<Text>();
            mFondo = transform.Find("Fondo").gameObject;
        }

        // A count of 0 or 1 hides the badge, e.g. a count of 2 shows "2", and removing one more
        // clip hides it again.
        bool visible = (mNumClips > 1);
        // The parent of "Fondo" is toggled as well, so the whole badge container appears and
        // disappears together.
        mFondo.transform.parent.gameObject.SetActive(visible);
        mFondo.SetActive(visible);
        mNumber.gameObject.SetActive(visible);
        if (visible)
        {
            mNumber.Set(mNumClips.ToString());
        }
    }

    //-----------------------------------------------------------------------------
    public void OnClipRemoved()
    //-----------------------------------------------------------------------------
    {
        // The count is not clamped, so more removals than additions make it negative, which still
        // keeps the badge hidden.
        mNumClips--;
        ShowClipsInfo();
    }

    //-----------------------------------------------------------------------------
    public void OnClipAdded()
    //-----------------------------------------------------------------------------
    {
        mNumClips++;
        ShowClipsInfo();
    }

    //-----------------------------------------------------------------------------
    public void AllClipsAdded()
    //-----------------------------------------------------------------------------
    {
        // Records the count reached after loading; Reset returns to this value and refreshes the
        // badge.
        mTotalNumClips = mNumClips;
    }

    //-----------------------------------------------------------------------------
    public void Reset()
    //-----------------------------------------------------------------------------
    {
        mNumClips = mTotalNumClips;
        ShowClipsInfo();
    }
}
