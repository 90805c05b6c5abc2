using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Playing a level: load it, place the clips, play the circuit, validate, end of level.</summary>
public class LevelTests : LevelScene
{
	[Fact]
	public void LoadBuildsTheTracksAndTheHUDLaysOutTheClipsAndStartsInEditing()
	{
		Load();

		// Tracks from the song times and the clips' OGG data: bass and rythm, no melody; the ROM
		// plays the complete mix, which also holds the sound of the complete section.
		Circuit circuit = World.Circuit;
		float[] bass = Samples(circuit.BassClip), rythm = Samples(circuit.RythmClip), lone = BackToBack(1.5f, "hat");
		float[] complete = Samples(Rom.mAudio);
		Assert.Equal(BackToBack(0f, "kick"), bass);
		Assert.Null(circuit.MelodyClip);
		Assert.Equal(lone.Length, complete.Length);
		Assert.Equal(complete, complete.Select((_, i) => Mathf.Min((i < bass.Length ? bass[i] : 0f) + (i < rythm.Length ? rythm[i] : 0f) + lone[i], 1f)));

		// Track buttons only for the layers present.
		GameObject hud = Shown(HUD);
		Assert.True(hud.activeSelf);
		string[] shown = { "Hud_color_circle_01", "Hud_color_circle_02", "Hud_color_circle_04", "Hud_color_circle_gris_03" };
		foreach (Transform button in hud.transform)
			if (button.name.StartsWith("Hud_color_circle")) Assert.Equal(shown.Contains(button.name), button.gameObject.activeSelf);

		// The clips are spread evenly along the tray, bass first; the hat's second instance lies on
		// it, its counter showing two.
		Clip clone = circuit.Clips.Single(_c => _c.name == "Hat(Clone)");
		Assert.Equal(4, circuit.Clips.Count);
		Assert.Equal(Hat.transform.position, clone.transform.position);
		Assert.Equal("2", clone.ClipCounter.transform.Find("Numero").GetComponent<TextMesh>().text);
		float[] x = { Kick.transform.position.x, Snare.transform.position.x, Hat.transform.position.x };
		float[] rythmX = x.Skip(1).OrderBy(_x => _x).ToArray();
		Assert.Equal(rythmX[1] - rythmX[0], rythmX[0] - x[0], 3);
		foreach (Clip clip in circuit.Clips)
		{
			Vector3 p = ScreenPoint(clip.gameObject);
			Assert.InRange(p.x, 33f, Screen.width - 33f);
			Assert.InRange(p.y, 0f, 81f);
		}

		Assert.Equal(World.State.Editing, World.GetState());
	}

	[Fact]
	public void EditingPreviewsAClipAndPlacesClipsOnlyInAContainerOfTheirType()
	{
		Load();
		Click(Snare.gameObject);
		Assert.Same(Snare, World.Interface.GetPlayingClip());
		Assert.True(Heard(Snare.Audio));
		Click(Snare.gameObject);
		Assert.False(World.Interface.IsPlayingClip());

		Drag(Hat.gameObject, ScreenPoint(Container.gameObject));
		Assert.Same(Hat, Container.Clip);
		Assert.Same(Container, Hat.Container);

		// The snare takes the container's place; the hat goes back to the tray.
		Drag(Snare.gameObject, ScreenPoint(Container.gameObject));
		Assert.Same(Snare, Container.Clip);
		Assert.Null(Hat.Container);
		Assert.True(RunUntil(() => Hat.transform.position == Hat.StarterPosition, 2f));

		// A bass clip does not fit the rythm container.
		Drag(Kick.gameObject, ScreenPoint(Container.gameObject));
		Assert.Same(Snare, Container.Clip);
		Assert.True(RunUntil(() => Kick.transform.position == Kick.StarterPosition, 2f));

		// Left on the free board it stays there; dropped in the lower HUD band it goes home.
		Drag(Kick.gameObject, ScreenPoint(4.7f, -2.5f));
		Assert.True(RunUntil(() => !Kick.IsGoingToInitialPosition(), 2f));
		Assert.Equal(new Vector2(4.7f, -2.5f), new Vector2(Kick.transform.position.x, Kick.transform.position.z));
		Drag(Kick.gameObject, new Vector3(Screen.width / 2, 40f, 0f));
		Assert.True(RunUntil(() => Kick.transform.position == Kick.StarterPosition, 2f));
	}

	[Fact]
	public void PlayMixesTheSoundMapAndRunsTheSignalUntilTheStarterIsClickedAgain()
	{
		Container.mLoopTimes = 2;
		Load();
		Drag(Snare.gameObject, ScreenPoint(Container.gameObject));
		float started = Time.time + 1f / 60f; // the press frame starts the play
		Click(Starter.gameObject);

		// The Starter's song, then the container's clip as many times as it loops.
		AudioClip map = Core.Instance().SoundManager.ClipMixer.Clip;
		Assert.Equal(BackToBack(0f, "kick", "snare", "snare"), Samples(map));
		Assert.True(Heard(map));

		// The signal crosses the first wire while the song plays and leaves the container once it
		// has looped: the second wire lights as the container's last loop starts.
		Transform energyIn = WireIn.transform.Find("recta_energy_puntos"), energyOut = WireOut.transform.Find("recta_energy_puntos");
		Assert.True(RunUntil(() => energyOut.localScale.x > 0f, 2f));
		Assert.Equal(1f, energyIn.localScale.x);
		Assert.InRange(Time.time - started, map.length - Snare.Length - 2f / 60f, map.length - Snare.Length + 2f / 60f);

		Click(Starter.gameObject);
		Assert.Equal(World.State.Editing, World.GetState());
		Assert.False(Heard(map));
		Assert.Equal(0f, energyOut.localScale.x);
	}

	[Fact]
	public void APassThroughNodeThatExpectsNoClipAddsNothingToTheSoundMap()
	{
		Container.mPasable = true;
		Container.mClipValid = -1;
		Load();
		Click(Starter.gameObject);
		Assert.Equal(BackToBack(0f, "kick"), Samples(Core.Instance().SoundManager.ClipMixer.Clip));
	}

	[Fact]
	public void ReachingTheStopWithTheRightClipCompletesTheLevelSavesItAndGoesToTheNext()
	{
		Load(1);
		Transform menu = PlayToEndMenu(Snare, "Completed");
		Assert.False(menu.Find("Wrong").gameObject.activeSelf);

		// Saved: what a fresh start reads back.
		LevelsManager saved = new LevelsManager();
		Assert.Equal(LevelsManager.LevelState.Opened, saved.GetLevelInfoByIdx(0).state);
		Assert.True(saved.GetLevelInfoByIdx(0).perfect);
		Assert.InRange(saved.GetLevelInfoByIdx(0).playTime, 0.5f, Time.time);
		Assert.Equal(1, saved.GetNumLevelsPlayTime(Time.time));
		Assert.Equal(LevelsManager.LevelState.Ready, saved.GetLevelInfoByIdx(1).state);

		Click(menu.Find("Completed/Buttons/NextLevel/HUD_menus_next_level").gameObject);
		Assert.True(RunUntil(() => Application.loadedLevelName == "06_carga_level", 2f));
		Assert.Equal(2, Core.Instance().ActiveLevel);
	}
}
