// Stand-in for Unity's audio (a device: nothing is heard): clips hold or stream interleaved float
// samples; a source plays by advancing its time with the frames, times its pitch.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class AudioSettings
	{
		/// <summary>The audio clock in seconds; it advances with the frames.</summary>
		public static double dspTime;
	}

	public sealed class AudioClip : Object
	{
		public delegate void PCMReaderCallback(float[] _data);
		public delegate void PCMSetPositionCallback(int _position);

		float[] mData;
		int mSamples, mChannels, mFrequency;
		PCMReaderCallback mReader;
		PCMSetPositionCallback mSetPosition;

		AudioClip() { }

		public static AudioClip Create(string _name, int _lengthSamples, int _channels, int _frequency, bool _3D, bool _stream)
		{
			return Create(_name, _lengthSamples, _channels, _frequency, _3D, _stream, null, null);
		}

		/// <summary>A data clip (samples set with SetData) or, with a reader, a streamed one whose data the reader produces.</summary>
		public static AudioClip Create(string _name, int _lengthSamples, int _channels, int _frequency, bool _3D, bool _stream,
			PCMReaderCallback _reader, PCMSetPositionCallback _setPosition)
		{
			AudioClip clip = new AudioClip();
			clip.name = _name;
			clip.mSamples = _lengthSamples;
			clip.mChannels = _channels;
			clip.mFrequency = _frequency;
			clip.mReader = _reader;
			clip.mSetPosition = _setPosition;
			if (_reader == null) clip.mData = new float[_lengthSamples * _channels];
			return clip;
		}

		public int samples { get { return mSamples; } }
		public int channels { get { return mChannels; } }
		public int frequency { get { return mFrequency; } }
		public float length { get { return mFrequency == 0 ? 0 : (float)mSamples / mFrequency; } }

		public bool SetData(float[] _data, int _offsetSamples)
		{
			if (mData == null) return false;
			int start = _offsetSamples * mChannels;
			Array.Copy(_data, 0, mData, start, Math.Min(_data.Length, mData.Length - start));
			return true;
		}

		/// <summary>Fills _data from _offsetSamples on; a streamed clip moves its reader there and pulls from it.</summary>
		public bool GetData(float[] _data, int _offsetSamples)
		{
			if (mReader != null)
			{
				if (mSetPosition != null) mSetPosition(_offsetSamples);
				mReader(_data);
				return true;
			}
			int start = _offsetSamples * mChannels;
			Array.Clear(_data, 0, _data.Length);
			if (start < mData.Length) Array.Copy(mData, start, _data, 0, Math.Min(_data.Length, mData.Length - start));
			return true;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public float time;

		bool mPlaying;
		double mStartDsp = -1;
		double mEndDsp = -1;

		/// <summary>Playing, or scheduled to start.</summary>
		public bool isPlaying { get { return mPlaying || mStartDsp >= 0; } }

		public void Play()
		{
			if (clip == null) return;
			mPlaying = true;
			mStartDsp = -1;
			mEndDsp = -1;
		}

		public void PlayDelayed(float _delay) { PlayScheduled(AudioSettings.dspTime + _delay); }

		public void PlayScheduled(double _time)
		{
			if (clip == null) return;
			mPlaying = false;
			mStartDsp = _time;
			mEndDsp = -1;
		}

		public void SetScheduledEndTime(double _time) { mEndDsp = _time; }

		public void Stop()
		{
			mPlaying = false;
			mStartDsp = -1;
			mEndDsp = -1;
			time = 0;
		}

		public void Pause() { mPlaying = false; }

		internal void Advance(float _deltaTime)
		{
			if (!enabled || clip == null) return;
			double now = AudioSettings.dspTime;
			if (mStartDsp >= 0 && now >= mStartDsp)
			{
				// Starts at its scheduled time: the part of the frame after it counts.
				mPlaying = true;
				_deltaTime = (float)Math.Min(_deltaTime, now - mStartDsp);
				mStartDsp = -1;
			}
			if (!mPlaying) return;
			if (mEndDsp >= 0 && now >= mEndDsp)
			{
				Stop();
				return;
			}
			time += _deltaTime * pitch;
			if (time >= clip.length)
			{
				if (loop && clip.length > 0) time %= clip.length;
				else Stop();
			}
		}

		internal override void OnDeactivated() { Stop(); }

		internal override void CopyTo(Component _copy, Dictionary<Object, Object> _map)
		{
			AudioSource s = (AudioSource)_copy;
			s.clip = clip;
			s.volume = volume;
			s.pitch = pitch;
			s.loop = loop;
			s.enabled = enabled;
		}
	}
}
