/*
 * Checks that Core.Create builds one Core with its managers, that a second call adds none, that
 * frames reach the sound manager, and how application pause treats a playing sound.
 */
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
	[Fact]
	public void CreateBuildsTheServicesOnceAndUpdateReachesThem()
	{
		Core.Create();
		Core core = Core.Instance();
		Assert.NotNull(core);
		Assert.NotNull(core.SoundManager);
		Assert.NotNull(core.LevelsManager);
		Assert.Equal(LanguageManager.SupportedLanguage.English, core.LanguageManager.GetActiveLanguage());

		Core.Create();
		Assert.Single(Object.FindObjectsOfType(typeof(Core)));
		Assert.Same(core, Core.Instance());

		// Core.Update updates the sound manager, which reclaims a finished clip and calls back.
		AudioClip clip = AudioClip.Create("tick", 441, 2, 44100, false, false);
		// -1 marks a finish callback that has not run yet; 441 samples at 44100 Hz last 0.01 s.
		int finished = -1;
		int slot = core.SoundManager.PlayClip(clip, _idx => finished = _idx);
		Engine.Frames(3);
		Assert.Equal(slot, finished);
	}

	[Fact]
	public void ApplicationPausePausesSoundsUnlessALevelRuns()
	{
		Core.Create();
		SoundManager sounds = Core.Instance().SoundManager;
		// 44100 samples at 44100 Hz last one second, so the clip is still playing through the
		// pause checks.
		int slot = sounds.PlayClip(AudioClip.Create("long", 44100, 2, 44100, false, false));

		Engine.ApplicationPause(true);
		Assert.False(sounds.GetAudioSource(slot).isPlaying);
		Engine.ApplicationPause(false);
		Assert.True(sounds.GetAudioSource(slot).isPlaying);

		GameObject circuit = new GameObject("Circuit");
		// With a Circuit object holding a World, even a disabled one, pause is expected to leave
		// the sound playing.
		circuit.AddComponent<World>().enabled = false;
		Core.Instance().OnApplicationPause(true);
		Assert.True(sounds.GetAudioSource(slot).isPlaying);
	}
}
