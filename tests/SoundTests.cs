/*
 * Checks the sound service against reference results that the tests compute for themselves: OGG
 * assets decoded into buffers and clips, buffers mixed at timed offsets, composed clips built
 * whole or in steps, and clips played through the sound manager's slot pool. Buffer decodes a
 * named asset, and MixInto builds the expected interleaved stereo sum. Read pulls a clip's data
 * back in chunks, and RunUntil advances the engine frame by frame. Tests that play sound call
 * Core.Create before reaching Core.Instance().SoundManager.
 */
using System;
using System.IO;
using NVorbis;
using UnityEngine;
using Xunit;

/// <summary>The sound service: OGG decoding, clip mixing, composing, and playing through the pool.</summary>
public class SoundTests : GameTest
{
	/// <summary>
	/// One frame of 1/60 s. Completion is only seen once per frame, so timing asserts allow up to
	/// two frames past the exact end.
	/// </summary>
	const float Frame = 1f / 60f;

	static AudioBuffer Buffer(string _name) { return new AudioBuffer(Ogg(_name)); }

	/// <summary>Adds _in into _out from float _pos on, each sum capped at 1: the mix the game promises.</summary>
	static void MixInto(float[] _out, float[] _in, int _pos)
	{
		// _pos counts floats, not sample frames, so stereo callers double their sample offset.
		// Only the upper bound is capped: 0.7 + 0.6 gives 1, while -0.7 + -0.6 stays -1.3.
		for (int i = 0; i < _in.Length; ++i) _out[_pos + i] = Math.Min(_out[_pos + i] + _in[i], 1f);
	}

	/// <summary>
	/// Copies the clip's interleaved data out in chunks of _chunkSamples sample frames, so a small
	/// chunk size makes GetData read at many offsets.
	/// </summary>
	static float[] Read(AudioClip _clip, int _chunkSamples)
	{
		float[] all = new float[_clip.samples * _clip.channels];
		for (int s = 0; s < _clip.samples; s += _chunkSamples)
		{
			// The last chunk is shortened: with 2500 samples and chunks of 1000, the reads are
			// 1000, 1000 and 500 frames.
			float[] chunk = new float[Math.Min(_chunkSamples, _clip.samples - s) * _clip.channels];
			_clip.GetData(chunk, s);
			// The destination is in floats, so the sample offset s is scaled by the channel count.
			Array.Copy(chunk, 0, all, s * _clip.channels, chunk.Length);
		}
		return all;
	}

	/// <summary>Runs frames until _done, at most 200; returns the frame time that passed.</summary>
	static float RunUntil(Func<bool> _done)
	{
		int frames = 0;
		// _done is checked before each frame, so the result is 0 if it already holds. The
		// 200-frame cap (about 3.3 s) ends a wait that never succeeds and leaves the assert after
		// it to fail instead of hanging.
		while (!_done() && frames < 200) { Engine.Frame(Frame); frames++; }
		return frames * Frame;
	}

	[Fact]
	public void StorageDecodesTheFileOnFirstUseByUpperCaseName()
	{
		ClipsStorage storage = new GameObject("Circuit").AddComponent<ClipsStorage>();
		storage.mOGGFiles.Add(Ogg("kick"));
		storage.mOGGFiles.Add(Ogg("snare"));

		// Any casing must return the same cached buffer, named after the lower-case file.
		AudioBuffer snare = storage.GetAudioBuffer("Snare");
		Assert.Same(snare, storage.GetAudioBuffer("SNARE"));
		Assert.Equal("snare", snare.Name);

		// A reference decode with NVorbis; the buffer may differ from it by one 16-bit step per
		// sample.
		using (VorbisReader file = new VorbisReader(new MemoryStream(Ogg("snare").bytes), true))
		{
			float[] pcm = new float[file.TotalSamples * file.Channels];
			Assert.Equal(pcm.Length, file.ReadSamples(pcm, 0, pcm.Length));
			Assert.Equal(file.TotalSamples, snare.NumSamples);
			Assert.Equal(file.TotalTime.TotalSeconds, snare.Length, 4);
			Assert.Equal(pcm.Length, snare.Data.Length);
			for (int i = 0; i < pcm.Length; ++i) Assert.Equal(pcm[i], snare.Data[i], 1f / 32767f + 1e-6f);
		}

		AudioClip clip = NativeUtils.OGGToAudioClip(Ogg("snare"));
		Assert.Equal(snare.NumSamples, clip.samples);
		// A clip built straight from the file must hold exactly the buffer's samples.
		Assert.Equal(snare.Data, Read(clip, clip.samples));
	}

	[Fact]
	public void UnknownClipNameIsLoggedAndAnsweredWithNull()
	{
		ClipsStorage storage = new GameObject("Circuit").AddComponent<ClipsStorage>();
		storage.mOGGFiles.Add(Ogg("kick"));
		// Console output is captured to see the log, and restored in finally so a failing assert
		// cannot leave it redirected for later tests.
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			Assert.Null(storage.GetAudioBuffer("ride"));
		}
		finally
		{
			Console.SetOut(console);
		}
		// The log names the lookup in upper case.
		Assert.Contains("RIDE", log.ToString());
		// A failed lookup leaves the storage usable for known names.
		Assert.NotNull(storage.GetAudioBuffer("kick"));
	}

	[Fact]
	public void MixerClipReadsAsTheSumOfItsBuffersAtTheirTimes()
	{
		AudioBuffer kick = Buffer("kick"), hat = Buffer("hat"), snare = Buffer("snare");
		ClipMixer mixer = new ClipMixer();
		// hat overlaps kick, snare starts after a gap, and a muted kick only lengthens the clip.
		mixer.AddAudioBuffer(kick, 0f);
		mixer.AddAudioBuffer(hat, 0.1f);
		mixer.AddAudioBuffer(snare, 0.6f);
		mixer.AddAudioBuffer(kick, 1f, false);

		AudioClip clip = mixer.Clip;
		// The clip runs to the end of its last buffer, muted or not: 44100 samples for 1 s plus
		// the kick's length.
		int end = (int)(1f * 44100) + kick.NumSamples;
		Assert.Equal(end, clip.samples);
		// Stereo at 44100 Hz, so two floats per sample frame.
		float[] expected = new float[end * 2];
		MixInto(expected, kick.Data, 0);
		// 0.1 s is 4410 frames, which is 8820 floats.
		MixInto(expected, hat.Data, (int)(0.1f * 44100) * 2);
		MixInto(expected, snare.Data, (int)(0.6f * 44100) * 2);
		// Guarantees the expected mix reaches the cap, so the clip's clipping is tested too.
		Assert.Contains(1f, expected);

		Assert.Equal(expected, Read(clip, 1000));
	}

	[Fact]
	public void ComposedClipHoldsTheMixOfItsClipsAtTheirStartSamples()
	{
		AudioBuffer kick = Buffer("kick"), hat = Buffer("hat");
		AudioClip kickClip = NativeUtils.OGGToAudioClip(Ogg("kick")), hatClip = NativeUtils.OGGToAudioClip(Ogg("hat"));
		float[] expected = new float[(4410 + hat.NumSamples) * 2];
		MixInto(expected, kick.Data, 0);
		MixInto(expected, hat.Data, 4410 * 2);

		ComposedAudioClip whole = new ComposedAudioClip();
		// The full build gets no data for the kick, while the partial builds below pass it.
		whole.AddClip(kickClip, null, 0f, 0);
		whole.AddClip(hatClip, hat.Data, 0.1f, 4410);
		whole.Build();
		Assert.Equal(expected, Read(whole.Clip, whole.Clip.samples));

		ComposedAudioClip partial = new ComposedAudioClip();
		partial.AddClip(kickClip, kick.Data, 0f, 0);
		partial.AddClip(hatClip, hat.Data, 0.1f, 4410);
		// Starting a partial build reports true; the first step reports false because work
		// remains, and steps repeat until one reports true.
		Assert.True(partial.InitPartialBuild());
		Assert.False(partial.PartialBuild());
		while (!partial.PartialBuild()) { }
		Assert.Equal(expected, Read(partial.Clip, partial.Clip.samples));

		// Cleared after a full build, the same clips build again in parts.
		whole.Clear();
		whole.AddClip(kickClip, kick.Data, 0f, 0);
		whole.AddClip(hatClip, hat.Data, 0.1f, 4410);
		Assert.True(whole.InitPartialBuild());
		while (!whole.PartialBuild()) { }
		Assert.Equal(expected, Read(whole.Clip, whole.Clip.samples));
	}

	[Theory]
	[InlineData("PlayClip", 0f, 1f)]
	[InlineData("PlayClipDelayed", 0.2f, 1f)]
	[InlineData("PlayClipScheduled", 0.2f, 2f)]
	public void ClipPlaysToItsEndThroughThePoolAndCallsBackOnce(string _play, float _delay, float _speed)
	{
		Core.Create();
		SoundManager sounds = Core.Instance().SoundManager;
		AudioClip clip = NativeUtils.OGGToAudioClip(Ogg("kick"));
		int calls = 0, finished = -1;
		SoundManager.OnClipFinishedDelegate done = _idx => { calls++; finished = _idx; };

		// PlayClipScheduled takes an absolute DSP time, so the delay is added to the current one.
		int slot = _play == "PlayClip" ? sounds.PlayClip(clip, done)
			: _play == "PlayClipDelayed" ? sounds.PlayClipDelayed(clip, _delay, done)
			: sounds.PlayClipScheduled(clip, AudioSettings.dspTime + _delay, done);
		sounds.SetClipSpeed(slot, _speed);
		AudioSource source = sounds.GetAudioSource(slot);
		Assert.Equal("SoundObject_" + slot, source.gameObject.name);
		Assert.NotNull(source.GetComponent<SoundObject>());

		float elapsed = RunUntil(() => calls > 0);
		// With delay 0.2, speed 2 and clip length L, the callback is due at 0.2 + L/2.
		float end = _delay + clip.length / _speed;
		Assert.InRange(elapsed, end, end + 2 * Frame + 1e-4f);
		Assert.Equal(slot, finished);
		// Thirty more frames prove the callback does not fire again.
		Engine.Frames(30);
		Assert.Equal(1, calls);
		// The finished slot is free, so the next play gets the same one.
		Assert.Equal(slot, sounds.PlayClip(clip));
	}

	[Fact]
	public void ApplicationPausePausesOnlyWhatPlaysAndResumesOnlyThose()
	{
		Core.Create();
		SoundManager sounds = Core.Instance().SoundManager;
		int endedSnare = 0, endedKick = 0;
		int snare = sounds.PlayClip(NativeUtils.OGGToAudioClip(Ogg("snare")), _idx => endedSnare++);
		AudioClip kickClip = NativeUtils.OGGToAudioClip(Ogg("kick"));
		int kick = sounds.PlayClip(kickClip, _idx => endedKick++);
		Engine.Frames(6);
		float snareTime = sounds.GetAudioSource(snare).time, kickTime = sounds.GetAudioSource(kick).time;
		// The kick is paused by the game before the application pauses.
		sounds.PauseClip(kick);

		Engine.ApplicationPause(true);
		Assert.False(sounds.GetAudioSource(snare).isPlaying);
		Engine.Frames(60);
		Engine.ApplicationPause(false);

		Assert.True(sounds.GetAudioSource(snare).isPlaying);
		// The snare resumes at the same time, so it did not advance during the 60 paused frames.
		Assert.Equal(snareTime, sounds.GetAudioSource(snare).time);
		// A clip paused before the application pause stays paused after it.
		Assert.False(sounds.GetAudioSource(kick).isPlaying);
		RunUntil(() => endedSnare > 0);
		Assert.Equal(0, endedKick);

		sounds.ResumeClip(kick);
		Assert.Equal(kickTime, sounds.GetAudioSource(kick).time);
		float rest = kickClip.length - kickTime;
		Assert.InRange(RunUntil(() => endedKick > 0), rest, rest + 2 * Frame + 1e-4f);
		Assert.Equal(1, endedSnare);
	}

	/// <summary>
	/// A bare Playable subclass used to test the base behaviour.
	/// </summary>
	class Sample : Playable { }

	[Fact]
	public void PausedPlayableIsNotReclaimedAndItsStoppedSlotServesTheNextPlay()
	{
		Core.Create();
		AudioClip clip = NativeUtils.OGGToAudioClip(Ogg("kick"));
		Sample sample = new GameObject("Clip").AddComponent<Sample>();

		sample.Play(clip);
		sample.Pause();
		Engine.Frames(30);
		// Even after 30 frames a paused playable still counts as playing, so its slot is not taken
		// back.
		Assert.True(sample.IsPlaying);
		sample.Resume();
		RunUntil(() => !sample.IsPlaying);
		Assert.False(sample.IsPlaying);

		// Paused, then stopped: the slot goes back to the pool and plays the next clip to its end.
		sample.Play(clip);
		sample.Pause();
		sample.Stop();
		Assert.False(sample.IsPlaying);
		sample.Play(clip);
		Assert.InRange(RunUntil(() => !sample.IsPlaying), clip.length, clip.length + 2 * Frame + 1e-4f);
	}

	[Fact]
	public void MinusOneSlotIsIgnored()
	{
		Core.Create();
		SoundManager sounds = Core.Instance().SoundManager;
		int playing = sounds.PlayClip(NativeUtils.OGGToAudioClip(Ogg("kick")));

		// PlayClip(null) answers with the -1 slot, and every call below must ignore that slot.
		Assert.Equal(-1, sounds.PlayClip(null));
		Assert.Null(sounds.GetAudioSource(-1));
		sounds.StopClip(-1);
		sounds.PauseClip(-1);
		sounds.ResumeClip(-1);
		sounds.SetClipVolume(-1, 0f);
		sounds.SetClipSpeed(-1, 0f);
		// No mixer clip is playing: its controls hold the -1 slot.
		sounds.PauseClipMixer();
		sounds.ResumeClipMixer();
		sounds.SetClipMixerSpeed(0f);
		sounds.SetClipMixerVolume(0f);
		sounds.StopClipMixer();
		Sample idle = new GameObject("Clip").AddComponent<Sample>();
		idle.Pause();
		idle.Resume();
		idle.SetVolume(0f);
		idle.SetSpeed(0f);
		idle.Stop();

		// The clip that is really playing is untouched: still playing at volume and pitch 1.
		AudioSource source = sounds.GetAudioSource(playing);
		Assert.True(source.isPlaying);
		Assert.Equal(1f, source.volume);
		Assert.Equal(1f, source.pitch);
	}
}
