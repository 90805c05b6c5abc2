/*
 * Turns OGG data held in a TextAsset into floating-point samples and an AudioClip, and mixes
 * sample arrays.
 */
using UnityEngine;
using System.IO;
using OggDecoder;

public class NativeUtils 
{
	public static void MixArraysNormalized(float[] _in, ref float[] _out, int _pos)
    {
		for (int i = 0; i < _in.Length; ++i)
		{
			// Adds into the existing output and caps only at 1.0, so 0.7 plus 0.5 stores 1.0.
			_out[_pos + i] = Mathf.Min(_out[_pos + i] + _in[i], 1.0f);
		}
    }

    public static AudioClip OGGToAudioClip(TextAsset _ogg)
	{
		float[] data = DecodeOGG(_ogg);
		// Interleaved stereo at 44100 Hz, so the frame count is half the sample count.
		AudioClip clip = AudioClip.Create(_ogg.name, data.Length / 2, 2, 44100, false, false);
		clip.SetData(data, 0);
		return clip;
	}
	
	public static float[] DecodeOGG(TextAsset _ogg)
	{
		MemoryStream ms = new MemoryStream(_ogg.bytes);
		OggDecodeStream s = new OggDecodeStream(ms, true);
		byte[] data = new byte[s.Length];
		float[] soundData = new float[s.Length / 2];
		s.Read(data, 0, data.Length);

		int index = 0;
		float toFloat = 32767.0f;
		// Each pass takes four bytes as two 16-bit samples, one per channel, and scales them by
		// 32767, so 16384 becomes about 0.5.
		for (int i = 0; i < data.Length - 3; i += 4)
		{
			short value;
			float normValue;
			
			value = System.BitConverter.ToInt16(data, i);
			normValue = value / toFloat; 
			soundData[index] = Mathf.Min(normValue, 1);
			
			value = System.BitConverter.ToInt16(data, i + 2);
			normValue = value / toFloat; 
			soundData[index + 1] = Mathf.Min(normValue, 1);

			
			index += 2;
		}
		ms.Close();
		return soundData;
	}
}
