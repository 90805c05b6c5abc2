/*
 * Base class for the menu scenes. It supplies the shared fade duration, records the current scene
 * as the previous menu on each load, and tracks the menu song index across scenes through static
 * fields.
 */
using UnityEngine;


public class Menu : MonoBehaviour
{
	protected const float	mFadeoutTime = 0.25f;
	protected static string	mPreviousMenu = string.Empty;
    protected static int    mMenuSongIdx = -1;

    public AudioClip     	mButtonClick;

	public virtual void Start()
    {
    }

    public virtual void Update()
    {
    }

	protected void LoadLevel(string _level)
	{
		mPreviousMenu = Application.loadedLevelName;
		Application.LoadLevel(_level);
	}

    protected void StopMenuSong()
    {
        if (mMenuSongIdx == -1)
        {
            return;
        }

		Core.Instance().SoundManager.StopClip(mMenuSongIdx);	
        mMenuSongIdx = -1;
    }
	
	protected void PlayButtonClick()
	{
		Core.Instance().SoundManager.PlayClip(mButtonClick);
	}
}
