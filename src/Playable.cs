/*
 * Wraps one clip played through the shared SoundManager. mPlayIdx holds the handle that PlayClip
 * returns, or -1 when nothing plays, and every control call does nothing without a handle.
 * Subclasses react through OnPlayBegins and OnPlayEnds.
 */
using UnityEngine;

public class Playable : Actor
{
	protected int mPlayIdx = -1;

	public void Play(AudioClip _clip)
	{
		// The handle is stored before OnPlayBegins runs, so the hook already sees IsPlaying as
		// true.
		mPlayIdx = Core.Instance().SoundManager.PlayClip(_clip, OnFinishedPlaySample);
		OnPlayBegins();
	}

	public void Stop()
	{
		if(mPlayIdx == -1)
			return;
		Core.Instance().SoundManager.StopClip(mPlayIdx);
		mPlayIdx = -1;
		OnPlayEnds();
	}

	public void Pause()
	{
		if(mPlayIdx == -1)
			return;
		Core.Instance().SoundManager.PauseClip(mPlayIdx);
	}

	public void Resume()
	{
		if(mPlayIdx == -1)
			return;
		Core.Instance().SoundManager.ResumeClip(mPlayIdx);
	}

	public void SetVolume(float _volume)
	{
		if (mPlayIdx == -1)
			return;
		Core.Instance().SoundManager.SetClipVolume(mPlayIdx, _volume);
	}
	
	public void SetSpeed(float _speed)
	{
		if (mPlayIdx == -1)
			return;
		Core.Instance().SoundManager.SetClipSpeed(mPlayIdx, _speed);
	}

	public bool IsPlaying
	{
		get { return mPlayIdx != -1; }
    }

	protected virtual void OnPlayBegins(){}
	
    protected virtual void OnPlayEnds(){}

	/// <summary>
	/// Passed to PlayClip as the end callback; it clears the handle and runs OnPlayEnds like Stop,
	/// but without calling StopClip.
	/// </summary>
	void OnFinishedPlaySample(int _idx)
	{
		mPlayIdx = -1;
		OnPlayEnds();
		
	}
}
