/*
 * Mixes decoded AudioBuffers placed at given start times into one streamed stereo AudioClip at
 * 44100 Hz. AddAudioBuffer records each placement and marks the clip dirty. The Clip getter
 * rebuilds the AudioClip only when it is dirty. Unity then pulls data through OnAudioRead, which
 * sums every overlapping buffer into each block, while OnAudioSetPosition moves the read cursor.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

// junta varios audio buffers y crea un audio clip

public class ClipMixer {	
	private class ABInfo {
		public AudioBuffer ab;
		public int start;
		public int end;
		public bool playIt;
		
		public ABInfo(AudioBuffer _ab, int _start, bool _playIt = true) {
			ab = _ab;
			// start and end are indexes into interleaved stereo floats, so a frame offset is
			// doubled; 1.0 s gives frame 44100 and start 88200.
			start = _start * 2;
			end = start + _ab.Data.Length;
			playIt = _playIt;
		}

		// _startOffset siempre >= 0
		// _newLen siempre <= _len
		public bool Contains(int _globalStart, int _len, out int _startOffset, out int _newLen) {
			_startOffset = 0;
			_newLen = _len;

			if (!playIt) {
				return false;
			}
			
			int globalEnd = _globalStart + _len;

			if (_globalStart > end) {
				return false;
			}

			if (globalEnd < start) {
				return false;
			}

			if (_globalStart >= start && globalEnd <= end) {
				_newLen = _len;
				return true;
			}

			if (_globalStart >= start && end <= globalEnd) {
				_newLen = _len - (globalEnd - end);
				return true;
			}

			if (start > _globalStart && start < globalEnd && end >= globalEnd) {
				_startOffset = start - _globalStart;
				_newLen = (globalEnd - start);
				return true;
			}

			if (start > _globalStart && end < globalEnd) {
				_startOffset = start - _globalStart;
				_newLen = (end - start);
				return true;
			}

			return false;
		}
	}
	
	private List<ABInfo> mABInfo = new List<ABInfo>();
	private AudioClip mAudioClip;
	private int mSamplesLength;
	private int mClipPosition;
	private bool mAudioClipDirty = true;


	public ClipMixer() {
		
	}

	public void Clear() {
		mABInfo.Clear();
		mSamplesLength = 0;
		mAudioClipDirty = true;
	}
	
	public void AddAudioBuffer(AudioBuffer _ab, float _time, bool _playIt = true) {
		int timeSamples = (int) (_time * 44100.0f);
		// mSamplesLength counts frames, not floats, and grows to the end of the latest-ending
		// buffer.
		int maxSamples = timeSamples + _ab.NumSamples;
		
		if (maxSamples > mSamplesLength) {
			mSamplesLength = maxSamples;
		}
		
		mABInfo.Add(new ABInfo(_ab, timeSamples, _playIt));
		
		mAudioClipDirty = true;
	}

	public AudioClip Clip {
		get {
			BuildAudioClip();
			return mAudioClip;
		}
	}
	
	private void BuildAudioClip() {
		if (!mAudioClipDirty) {
			return;
		}
		
		if (mAudioClip != null) {
			// The old clip is destroyed before a new one is made, so a clip taken earlier from
			// Clip stops being valid after a rebuild.
			AudioClip.Destroy(mAudioClip);
		}
		
		mAudioClip = AudioClip.Create(
			"ClipMixer",
			mSamplesLength,
			2,
			44100,
			false,
			true,
			OnAudioRead,
			OnAudioSetPosition);
		
		mAudioClipDirty = false;
	}
	
	private void OnAudioRead(float[] _data) {
		int position = mClipPosition;
		int length = _data.Length;
		
		int startOffset = 0;

		// The block is zeroed first, so a part that no buffer covers plays as silence.
		Array.Clear(_data, 0, _data.Length);
		
		foreach (ABInfo info in mABInfo) {
			if (info.Contains(position, _data.Length, out startOffset, out length)) {
				// idx starts at the absolute float position, so idx - info.start is the offset
				// inside the buffer's data.
				int idx = mClipPosition + startOffset; 
				
				for (int i = 0; i < length; ++i) {
					// Sums are capped at 1 from above only.
					_data[i + startOffset] = Mathf.Min(_data[i + startOffset] + info.ab.Data[idx - info.start], 1);
					idx++;
				}
			}
		}
		
		mClipPosition += _data.Length;
	}
	
	private void OnAudioSetPosition(int _position) {
		// Unity passes a frame position, which is doubled to a float index.
		mClipPosition = _position * 2;
	}
}
