/*
 * Plays AudioClips through a growing pool of prefab-backed AudioSources and hands callers the pool
 * index as a handle, with -1 meaning no clip. Play methods reserve a slot through PrepareClip, and
 * the other methods act on that index. Update must run each frame to detect finished clips, fire
 * their callbacks and free their slots. One ClipMixer clip is tracked separately through
 * mClipMixerIdx, and SoundMapInfo lays buffers end to end into that mixer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager
{
    public const int mFrequency = 44100; //not really used. just for reference
    public const int mSamplesPerSecond = 44100; //not really used. just for reference
    public const int mChannels = 2; //not really used. just for reference

    ClipMixer mClipMixer;

    /// <summary>
    /// Pool slots. A list index is the handle returned by the Play methods, and slots are reused
    /// once freed.
    /// </summary>
    List<SoundObject> mSoundObjectsBuffer = new List<SoundObject>();
    /// <summary>
    /// Handle of the mixer clip, or -1 when it is not playing; every ClipMixer wrapper below is a
    /// no-op at -1.
    /// </summary>
    int mClipMixerIdx = -1;

    /// <summary>
    /// Holds one AudioBuffer per TextAsset, built on first request and kept for the manager's
    /// lifetime.
    /// </summary>
    Dictionary<TextAsset, AudioBuffer> mAudioBuffersStorage = new Dictionary<TextAsset, AudioBuffer>();

    //Holds clips paused by OnApplicationPause so when application is resumed we don't resume
    //clips paused by game logic
    List<int> mPausedClipsByApplication = new List<int>();

    public SoundManager()
    {
        // Pre-creates 15 slots; GetUnusedSoundObject adds more when they are all taken.
        for (int i = 0; i < 15; ++i)
        {
            CreateSoundObject();
        }

        mClipMixer = new ClipMixer();
    }

    public void Update()
    {
        for (int i = 0; i < mSoundObjectsBuffer.Count; ++i)
        {
            SoundObject lSoundObject = mSoundObjectsBuffer[i];

            if (lSoundObject.inUse)
            {
                // A source that stopped while not flagged as paused is treated as finished.
                // PauseClip sets the flag before it stops the source, so paused clips are not
                // freed here.
                if (!lSoundObject.audioSource.isPlaying && !lSoundObject.paused) //Detect end
                {
                    if (lSoundObject.finishedDelegate != null)
                    {
                        // The callback gets the slot index, which is freed right after it returns.
                        lSoundObject.finishedDelegate(i);
                    }

                    // Once freed, this index can be handed out by the next Play call, so callers
                    // should drop handles to finished clips.
                    lSoundObject.Unuse();
                }
            }
        }
    }

    public void OnApplicationPause(bool _pause)
    {
        if (_pause)
        {
            //Pause all sounds so when the application is resumed we can restore all of them even if they were
            //playing before OnApplicationPause was called
            mPausedClipsByApplication.Clear();
            // Only clips that are playing are paused and recorded. Clips the game had already
            // paused are left out, so resuming the application does not restart them.
            for (int i = 0; i < mSoundObjectsBuffer.Count; ++i)
            {
                SoundObject lSoundObject = mSoundObjectsBuffer[i];
                if (lSoundObject.inUse)
                {
					if (!lSoundObject.paused) {
						PauseClip(i);
						mPausedClipsByApplication.Add(i);
					}
                }
            }
        }
        else
        {
            // Resumes exactly the slots recorded on pause, then forgets them.
            for (int i = 0; i < mPausedClipsByApplication.Count; ++i)
            {
                ResumeClip(mPausedClipsByApplication[i]);
            }

            mPausedClipsByApplication.Clear();
        }
    }

    public AudioBuffer GetAudioBuffer(TextAsset _ta)
    {
        // Creates the buffer on first use. Later requests with the same asset return the cached
        // instance.
        if (!mAudioBuffersStorage.ContainsKey(_ta))
        {
            mAudioBuffersStorage.Add(_ta, new AudioBuffer(_ta));
        }

        //This should be safe, we do not care if buffer at this moment has been created or had already been created
        return mAudioBuffersStorage[_ta];
    }

    public int PlayClip(AudioClip _clip, OnClipFinishedDelegate _delegate = null)
    {
        if (_clip == null)
            return -1;

        // PrepareClip resets the slot's settings. Play starts the clip now, and the slot is marked
        // as not scheduled so that StopClip uses a plain Stop.
        int lIdx = PrepareClip(_clip, _delegate);

        if (lIdx != -1)
        {
            mSoundObjectsBuffer[lIdx].audioSource.Play();
            mSoundObjectsBuffer[lIdx].SetScheduled(false);
        }

        return lIdx;
    }

    public int PlayClipDelayed(AudioClip _clip, float _delayTime, OnClipFinishedDelegate _delegate = null)
    {
        // A null clip makes PrepareClip return -1, so nothing is played.
        int lIdx = PrepareClip(_clip, _delegate);

        if (lIdx != -1)
        {
            mSoundObjectsBuffer[lIdx].audioSource.PlayDelayed(_delayTime);
            mSoundObjectsBuffer[lIdx].SetScheduled(false);
        }

        return lIdx;
    }

    public int PlayClipScheduled(AudioClip _clip, double _time, OnClipFinishedDelegate _delegate = null)
    {
        int lIdx = PrepareClip(_clip, _delegate);

        if (lIdx != -1)
        {
            mSoundObjectsBuffer[lIdx].audioSource.PlayScheduled(_time);
            // Recording the scheduled state makes StopClip end this clip with SetScheduledEndTime
            // instead of Stop.
            mSoundObjectsBuffer[lIdx].SetScheduled(true, _time);
        }

        return lIdx;
    }

    public void StopClip(int _idx)
    {
        // Every per-clip method ignores -1, so a failed Play result can be passed straight back
        // in.
        if (_idx == -1)
        {
            return;
        }

        if (mSoundObjectsBuffer[_idx].scheduled) //If is scheduled
        {
            // Scheduled clips get an end time one second ahead on the DSP clock instead of a
            // direct Stop.
            mSoundObjectsBuffer[_idx].audioSource.SetScheduledEndTime(AudioSettings.dspTime + 1);
        }
        else
        {
            mSoundObjectsBuffer[_idx].audioSource.Stop();
        }

        // Frees the slot immediately, without running the finished callback that Update would
        // fire.
        mSoundObjectsBuffer[_idx].Unuse();
    }

    public void PauseClip(int _idx)
    {
        if (_idx == -1)
        {
            return;
        }

        // The playback time is saved before Stop, and ResumeClip restores it. Setting paused keeps
        // Update from treating the stopped source as finished.
        mSoundObjectsBuffer[_idx].audioPosition = mSoundObjectsBuffer[_idx].audioSource.time;
		mSoundObjectsBuffer[_idx].paused = true;
        mSoundObjectsBuffer[_idx].audioSource.Stop();
    }

    public void ResumeClip(int _idx)
    {
        if (_idx == -1)
        {
            return;
        }

        // Restores the saved position before Play, so the clip continues rather than restarting
        // from 0.
        mSoundObjectsBuffer[_idx].audioSource.time = mSoundObjectsBuffer[_idx].audioPosition;
		mSoundObjectsBuffer[_idx].paused = false;
        mSoundObjectsBuffer[_idx].audioSource.Play();
    }

    public void SetClipVolume(int _idx, float _volume)
    {
        if (_idx == -1)
        {
            return;
        }

        mSoundObjectsBuffer[_idx].audioSource.volume = _volume;
    }

    public void SetClipSpeed(int _idx, float _speed)
    {
        if (_idx == -1)
        {
            return;
        }

        mSoundObjectsBuffer[_idx].audioSource.pitch = _speed;
    }

    public AudioSource GetAudioSource(int _idx)
    {
        if (_idx == -1)
            return null;

        return mSoundObjectsBuffer[_idx].audioSource;
    }

    public void PlayClipMixer()
    {
        // A null mixer clip gives -1, which turns the other mixer wrappers into no-ops. Calling
        // this again overwrites the stored handle without stopping the previous slot.
        mClipMixerIdx = PlayClip(mClipMixer.Clip);
    }

    public void StopClipMixer()
    {
        if (mClipMixerIdx == -1)
        {
            return;
        }

        StopClip(mClipMixerIdx);

        // Reset so that later mixer wrappers do nothing until PlayClipMixer runs again.
        mClipMixerIdx = -1;
    }

    public void PauseClipMixer()
    {
        if (mClipMixerIdx == -1)
        {
            return;
        }

        PauseClip(mClipMixerIdx);
    }

    public void ResumeClipMixer()
    {
        if (mClipMixerIdx == -1)
        {
            return;
        }

        ResumeClip(mClipMixerIdx);
    }

    public void SetClipMixerSpeed(float _speed)
    {
        if (mClipMixerIdx == -1)
        {
            return;
        }

        SetClipSpeed(mClipMixerIdx, _speed);
    }

    public void SetClipMixerVolume(float _volume)
    {
        if (mClipMixerIdx == -1)
        {
            return;
        }

        SetClipVolume(mClipMixerIdx, _volume);
    }

    public void ClearClipMixer()
    {
        mClipMixer.Clear();
    }

	public ClipMixer ClipMixer
	{
		get
		{
			return mClipMixer;
		}
	}

    private int PrepareClip(AudioClip _clip, OnClipFinishedDelegate _delegate)
    {
        if (_clip == null)
        {
            return -1;
        }

        // Takes the lowest free slot, or a new one, and marks it in use and unpaused. The next
        // lines reset clip, loop, volume, time and pitch, so no setting left by the slot's earlier
        // clip carries over.
        int lIdx = GetUnusedSoundObject();
        SoundObject lSoundObject = mSoundObjectsBuffer[lIdx];
        lSoundObject.Use();
        lSoundObject.paused = false;
        lSoundObject.state = SoundObject.State.Playing;
        lSoundObject.finishedDelegate = _delegate;

        lSoundObject.audioSource.clip = _clip;
        lSoundObject.audioSource.loop = false;
        lSoundObject.audioSource.volume = 1.0f;
        lSoundObject.audioSource.time = 0.0f;
        lSoundObject.audioSource.pitch = 1.0f;

		return lIdx;
    }

    private int GetUnusedSoundObject()
    {
        // A linear scan from 0, so freed low indices are reused first.
        for (int i = 0; i < mSoundObjectsBuffer.Count; ++i)
        {
            if (!mSoundObjectsBuffer[i].inUse)
            {
                return i;
            }
        }

        // When all slots are busy, the pool grows by one. With 15 slots in use, slot 15 is created
        // and returned.
        CreateSoundObject();
        return mSoundObjectsBuffer.Count - 1;
    }

    private void CreateSoundObject()
    {
        // The current count is passed as the index, so the GameObject name matches the slot's list
        // position.
        SoundObject lSoundObject = new SoundObject("Gameplay/Prefabs/SoundObject", mSoundObjectsBuffer.Count);
        mSoundObjectsBuffer.Add(lSoundObject);
    }

    public delegate void OnClipFinishedDelegate(int _idx);

    /// <summary>
    /// Acts as a cursor for laying clips back to back in the mixer: startTime and startSample point
    /// where the next clip goes, and the prev fields hold where the last added clip began.
    /// </summary>
    public class SoundMapInfo
    {
        public double startTime;
        public int startSample;

        public double prevStartTime;
        public int prevStartSample;

        public bool playIt;

        public SoundMapInfo()
        {
            startTime = 0;
        }

        public SoundMapInfo(double _startTime, int _startSample = 0)
        {
            startTime = _startTime;
            startSample = _startSample;
        }

        /// <summary>
        /// Copies both positions but not playIt, which stays false in the copy.
        /// </summary>
        public SoundMapInfo(SoundMapInfo _other)
        {
            prevStartTime = _other.prevStartTime;
            prevStartSample = _other.prevStartSample;

            startTime = _other.startTime;
            startSample = _other.startSample;
        }

        public void AddClip(string _clip, bool _playIt=true)
        {
            // An empty clip name adds nothing and leaves the cursor unchanged.
            if (_clip == string.Empty)
            {
                return;
            }

            AudioBuffer lBuff = World.Instance().ClipsStorage.GetAudioBuffer(_clip);
            // The buffer is placed at the current startTime, which is narrowed to float for the
            // mixer.
            Core.Instance().SoundManager.ClipMixer.AddAudioBuffer(lBuff, (float)startTime, _playIt);

            prevStartTime = startTime;
            prevStartSample = startSample;

            // Advances the cursor by the clip's length. With startTime at 1.0 and a 2.5-unit
            // buffer, the clip goes at 1.0, prevStartTime becomes 1.0 and startTime becomes 3.5.
            startTime += lBuff.Length;
            startSample += lBuff.NumSamples;

            playIt = _playIt;
        }

    }

    /// <summary>
    /// A single pool slot: an instantiated prefab's AudioSource plus the bookkeeping that
    /// SoundManager reads in Update, StopClip and the pause methods.
    /// </summary>
    class SoundObject
    {
        public enum State
        {
            Stopped,
            Playing,
            FadingIn,
            FadingOut
        }

        public bool inUse;
        public bool scheduled;
        public double scheduledTime;

        /// <summary>
        /// Playback time saved by PauseClip and restored by ResumeClip.
        /// </summary>
        public float audioPosition;

        public bool paused;

        public AudioSource audioSource;

        public State state;

        public OnClipFinishedDelegate finishedDelegate;

        public SoundObject(string _prefab, int _idx)
        {
            GameObject lGameObject = MonoBehaviour.Instantiate(Resources.Load(_prefab) as GameObject, Vector3.zero, Quaternion.identity) as GameObject;
            audioSource = lGameObject.GetComponent<AudioSource>();
            lGameObject.name = "SoundObject_" + _idx;

            audioPosition = 0;
			paused = false;

            // New slots start free, with their GameObject deactivated, until Use is called.
            Unuse();
        }

        public void Use()
        {
            inUse = true;
            // The slot's GameObject is active only while the slot is in use.
            audioSource.gameObject.SetActive(true);
        }

        public void Unuse()
        {
            inUse = false;
            state = State.Stopped;
            audioSource.gameObject.SetActive(false);
        }

        /// <summary>
        /// Plain Play and PlayDelayed calls store false with time 0. PlayClipScheduled stores true
        /// with its start time.
        /// </summary>
        public void SetScheduled(bool _is, double _time = 0.0)
        {
            scheduled = _is;
            scheduledTime = _time;
        }
    }
}
