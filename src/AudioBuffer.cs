/*
 * Decodes an OGG text asset into interleaved stereo floats, then derives its frame count and its
 * duration at 44100 Hz.
 */
using UnityEngine;

// un clip

public class AudioBuffer {
	private float[] mBuffer;
	private int mNumSamples;
	private float mLength;
	private string mName;
	
	public AudioBuffer(TextAsset _source) {
		mBuffer = NativeUtils.DecodeOGG(_source);
		// For example, 88200 floats give 44100 frames and a Length of 1 second.
		mNumSamples = mBuffer.Length / 2;			// 2 es numChannels
		mLength = mNumSamples / 44100.0f;
		mName = _source.name;
	}
	
	public float[] Data {
		get { return mBuffer; }
	}
	
	public int NumSamples {
		get { return mNumSamples; }
	}
	
	public float Length {
		get { return mLength; }
	}
	
	public string Name {
		get { return mName; }
	}
}
