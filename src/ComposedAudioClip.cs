/*
 * Mixes several audio clips into one stereo 44100 Hz AudioClip, each placed at its own start
 * sample. AddClip records clips and grows the total length; then either Build mixes everything in
 * one call, or InitPartialBuild followed by repeated PartialBuild calls mixes a few floats per
 * call until the result is written. Once built the object is no longer dirty and ignores AddClip
 * until Clear. The finished clip is read through Clip.
 */
using UnityEngine;
using System.Collections.Generic;

//
// Class to queue audio clips with precise timing.
// There is big offsets playing audio clips queued or with delay.
// This class calculates a resulting audio clip mixing all the audio clips.
//
public class ComposedAudioClip
{
    public const int mFrequency  = 44100;
    /// <summary>
    /// Equal to the frequency; the output buffer holds mSamplesLength * mChannels floats, one per
    /// channel per sample frame.
    /// </summary>
    public const int mSamplesPerSecond  = mFrequency;
    public const int mChannels   = 2;
    
    private class ClipInfo
    {
        public AudioClip clip;
        public float startTime;
        public int   startSample;
        public float[] data = null; // Clip data used by composite clips

        //---------------------------------------------------------------------
        public ClipInfo(AudioClip _clip, float[] _data, float _startTime, int _startSample)
        //---------------------------------------------------------------------
        {
            clip        = _clip;
            startTime   = _startTime;
            startSample = _startSample;
            data        = _data;
        }
    }

    private int                       mSamplesLength = 0;    // Complete resulting clip length in samples
    private AudioClip                 mAudioClip  = null;    // Unity's audio clip that contains all the others clips mixed
    private List<ClipInfo>            mClips      = new List<ClipInfo>();        // Vector with all the original clips
    /// <summary>
    /// True while clips can still be added and the result needs building; cleared once a build
    /// writes its data and set again only by Clear.
    /// </summary>
    private bool                      mDirty      = true;
    /// <summary>
    /// Progress of a partial build: which clip is being mixed and how many floats of that clip's
    /// data have been mixed so far.
    /// </summary>
    private int                       mPartialBuildClipIdx = 0;
    private int                       mPartialBuildOutputIdx = 0;
    private float[]                   mPartialBuildBuffer = null;

    //-------------------------------------------------------------------------
    public void AddClip(AudioClip _clip, float[] _data, float _startTime, int _startSample)
    //-------------------------------------------------------------------------
    {
        if (!mDirty)
        {
            return;
        }

        mClips.Add(new ClipInfo(_clip, _data, _startTime, _startSample));
        
        // The length is the furthest end of any clip, e.g. a 22050-sample clip starting at sample
        // 44100 extends the result to 66150 frames.
        int lastSample = _startSample + _clip.samples;
        if (lastSample > mSamplesLength)
        {
            mSamplesLength = lastSample;
        }
    }

    //-------------------------------------------------------------------------
    public void Build()
    //-------------------------------------------------------------------------
    {
        if (!mDirty)
        {
            return;
        }

        // Get rid of old clip
        if (mAudioClip != null)
        {
            // The previous Unity clip is destroyed before a new one of the current length is
            // created.
            Object.Destroy(mAudioClip);
        }
        
        // Build the output clip
        mAudioClip = AudioClip.Create("ComposedAudioClip", mSamplesLength, ComposedAudioClip.mChannels, mFrequency, false, false);

        // Copy all the clips
        float[] output = new float[mSamplesLength * mChannels];
        // Clips are mixed in the order they were added into one zeroed buffer, which is written to
        // the clip once at the end.
        foreach (ClipInfo clip in mClips)
        {
            BuildClip(clip, ref output);
        }
        
        mAudioClip.SetData(output, 0);

        mDirty = false;
    }    

    //-------------------------------------------------------------------------
    public bool InitPartialBuild()
    //-------------------------------------------------------------------------
    {
        // Returns false when already built or when there is nothing to mix, telling the caller not
        // to drive PartialBuild.
        if (!mDirty || mClips.Count == 0)
        {
            return false;
        }
        mPartialBuildClipIdx = 0;
        mPartialBuildOutputIdx = 0;
        // The clip and buffer are only reallocated when the length has changed or no partial build
        // has allocated the buffer yet; otherwise the buffer is zeroed so old mixes do not add up.
        if (mAudioClip == null || mPartialBuildBuffer == null || mAudioClip.samples != mSamplesLength)
        {
            // Get rid of old clip
            if (mAudioClip != null)
            {
                Object.Destroy(mAudioClip);
            }
            
            // Build the output clip
            mAudioClip = AudioClip.Create("ComposedAudioClip", mSamplesLength, ComposedAudioClip.mChannels, mFrequency, false, false);
            mPartialBuildBuffer = new float[mSamplesLength * mChannels];
        }
        else
        {
            System.Array.Clear(mPartialBuildBuffer, 0, mPartialBuildBuffer.Length);
        }
        return true;
    }

    //-------------------------------------------------------------------------
    public bool PartialBuild()
    //-------------------------------------------------------------------------
    {
        if (!mDirty)
        {
            return true;
        }

        // Copy all the clips
        PartialBuildClip(mClips[mPartialBuildClipIdx], ref mPartialBuildBuffer);
        
        // PartialBuildClip moves the clip index past the last clip only after that clip's final
        // chunk, so the data is written in the same call that mixes the last floats.
        if (mPartialBuildClipIdx >= mClips.Count)
        {
            mAudioClip.SetData(mPartialBuildBuffer, 0);

            mDirty = false;
            return true;
        }

        return false;
    }    

    //----------------------------------------------------------------------
    public AudioClip Clip
    //----------------------------------------------------------------------
    {
        get
        {
            return mAudioClip;
        }
    }

    //----------------------------------------------------------------------
    public void Clear()
    //----------------------------------------------------------------------
    {
        mClips.Clear();
        // mSamplesLength is left as it is, so a rebuild after Clear is at least as long as the
        // previous result.
        mDirty = true;
    }

    //----------------------------------------------------------------------
    public int NumClips
    //----------------------------------------------------------------------
    {
        get
        {
            return mClips.Count;
        }
    }

    //-------------------------------------------------------------------------
    private void BuildClip(ClipInfo _clip, ref float[] _output)
    //-------------------------------------------------------------------------
    {
        float[] samples = _clip.data;
        if (samples == null)
        {
            Debug.Log(">>>> Getting data clip: " + _clip.clip);
            samples = new float[_clip.clip.samples * _clip.clip.channels];
            // Without preloaded data the samples are read from the clip itself, sized as its
            // sample count times its channel count.
            _clip.clip.GetData(samples, 0);
        }

        // Start samples count frames, so they are multiplied by the channel count to reach the
        // interleaved float index, e.g. frame 100 becomes float 200.
        int outputIdx = _clip.startSample * ComposedAudioClip.mChannels;

        // Mix clips
        NativeUtils.MixArraysNormalized(samples, ref _output, outputIdx);
    }

    //-------------------------------------------------------------------------
    private void PartialBuildClip(ClipInfo _clip, ref float[] _output)
    //-------------------------------------------------------------------------
    {
        // Partial builds use only preloaded data, and the message names Core.mAudioDataLoaded;
        // without data this call returns leaving both progress indices unchanged.
        if (_clip.data == null)
        {
            Debug.Log("ERROR!!! mAudioDataLoaded de Core debe estar a true para usar esta funcionalidad!");
            return;
        }

        float[] samples = _clip.data;

        int outputIdx = _clip.startSample * ComposedAudioClip.mChannels + mPartialBuildOutputIdx;

        // At most 10 floats are mixed per call, fewer at the end of the data, e.g. 25 floats take
        // calls of 10, 10 and 5.
        int LIMIT = Mathf.Min(10, samples.Length - mPartialBuildOutputIdx);
        // Mix clips
        for (int idx = 0; idx < LIMIT; idx ++)
        {
            // Each sum is capped at 1.0 from above only; negative sums pass through unchanged.
            _output[outputIdx + idx] = Mathf.Min(_output[outputIdx + idx] + samples[mPartialBuildOutputIdx + idx], 1.0f);
        }
        mPartialBuildOutputIdx += LIMIT;
        // After the last chunk of a clip the next call starts the following clip from its first
        // float.
        if (mPartialBuildOutputIdx >= samples.Length)
        {
            mPartialBuildClipIdx ++;
            mPartialBuildOutputIdx = 0;
        }
    }
}
