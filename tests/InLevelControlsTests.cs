/*
 * Exercises the controls inside a loaded level through the InLevelScene helpers. Each test sets
 * fields on scene pieces before Load, then clicks, drags or holds the mouse, or sends Escape, and
 * checks the World's state, which clips are heard, which objects are shown and the Energy of
 * wires. RunUntil is used where a change is expected only after some time, within the seconds
 * given.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The controls a player uses inside a level: pause menu, hints, play mode, fast play, loops wheel, switchers and track switch.</summary>
public class InLevelControlsTests : InLevelScene
{
	[Fact]
	public void MenuButtonPausesThePlayingCircuitAfterItsAnimationAndEscapeResumesIt()
	{
		Container.mLoopTimes = 3;
		Load();
		AudioClip map = PlaySnare();
		GameObject menu = Shown(IngameMenu), nodes = Root.transform.Find("Nodes").gameObject;

		Click(Shown(BotonMenu));
		// The menu is not shown at once but within half a second, and only then is the circuit
		// paused, the nodes and HUD hidden and the snare's map silent.
		Assert.False(menu.activeSelf);
		Assert.True(RunUntil(() => menu.activeSelf, 0.5f));
		Assert.Equal(World.State.Paused, World.GetState());
		Assert.False(nodes.activeSelf);
		Assert.False(Shown(HUD).activeSelf);
		Assert.False(Heard(map));

		// Thirty paused frames pass before Escape, which brings the circuit back the same delayed
		// way.
		Engine.Frames(30);
		Escape();
		Assert.True(RunUntil(() => !menu.activeSelf, 0.5f));
		Assert.Equal(World.State.Playing, World.GetState());
		Assert.True(nodes.activeSelf);
		Assert.True(Heard(map));
	}

	[Fact]
	public void HintsPlaceTheRightClipAndFlashTheMisplacedOnesUntilUsedUp()
	{
		World.mNumComodinesColocaBien = 2;
		World.mNumComodinesShowError = 1;
		Load();
		Transform hud = Shown(Comodines).transform;
		Assert.Equal("1", Number(hud, "numero_ver_invalidos"));

		Click(hud.Find("colocar_bien").gameObject);
		Assert.Same(Snare, Container.Clip);
		Assert.True(World.LevelStatistics.HintsUsed);
		// colocar_bien places Snare in Container at once, and its counter drops from 2 to 1 within
		// a second.
		Assert.True(RunUntil(() => Number(hud, "numero_coloca_bien") == "1", 1f));

		// Hat is the wrong clip for Container, so ver_invalidos shows the cross on it; that was
		// its only use, so its button and number give way to the disabled button while
		// colocar_bien, with one use left, stays.
		Drag(Hat.gameObject, ScreenPoint(Container.gameObject));
		GameObject cross = Container.transform.Find("comodin_ficha_mal_colocada").gameObject;
		Click(hud.Find("ver_invalidos").gameObject);
		Assert.True(cross.activeSelf);
		Assert.True(RunUntil(() => !cross.activeSelf, 2f));
		Assert.False(hud.Find("ver_invalidos").gameObject.activeSelf);
		Assert.True(hud.Find("ver_invalidos_disabled").gameObject.activeSelf);
		Assert.False(hud.Find("numero_ver_invalidos").gameObject.activeSelf);
		Assert.True(hud.Find("colocar_bien").gameObject.activeSelf);
	}

	[Fact]
	public void RomButtonPlaysTheSongAndTheTimelineScrubsItUntilTheButtonStopsIt()
	{
		Rom.GetComponent<BoxCollider>().center = new Vector3(0f, 0.2f, 0f);
		Load();
		Assert.Equal(0.2f, Rom.GetComponent<BoxCollider>().center.y);
		Click(Rom.transform.Find("HUD_barraplane_bola").gameObject);
		Assert.True(World.PlayingROM);
		Assert.True(Heard(Rom.mAudio));
		Assert.True(Shown(PlayMode).activeSelf);
		Assert.False(Shown(HUD).activeSelf);

		// A click on the timeline moves the song there, and the wires light up to that time.
		Bounds line = Rom.GetComponent<BoxCollider>().bounds;
		// Forty percent along the timeline collider; while pressed the song plays at volume 0.15
		// from 0.4 of its length, the marker moves to x and WireIn is lit up to that time.
		float x = line.min.x + line.size.x * 0.4f;
		Press(ScreenPoint(x, -1f));
		Assert.Equal(0.15f, Source(Rom.mAudio).volume);
		Assert.Equal(0.4f * Rom.mAudio.length, Source(Rom.mAudio).time, 1);
		Assert.Equal(x, Rom.transform.Find("HUD_barraplane_linea").position.x, 1);
		Assert.Equal(1f, Energy(WireIn));
		Release();
		Assert.Equal(1f, Source(Rom.mAudio).volume);

		Click(Rom.transform.Find("HUD_barraplane_bola_pause").gameObject);
		Assert.False(World.PlayingROM);
		Assert.False(Heard(Rom.mAudio));
		Assert.False(Shown(PlayMode).activeSelf);
		Assert.True(Shown(HUD).activeSelf);
		Assert.Equal(0f, Energy(WireIn));
	}

	[Fact]
	public void HoldingEmptySpaceWhilePlayingRunsTheCircuitEightTimesFasterAtLowVolume()
	{
		WireOut.mInitialTime = 8f;
		Load();
		AudioSource mixer = Source(PlaySnare());
		Assert.True(RunUntil(() => Energy(WireOut) > 0f, 1f));
		float normal = Progress(WireOut, 12);

		// ScreenPoint(8, -2) is empty space; held for one frame it multiplies WireOut's Progress
		// and the mixer pitch by 8 and drops the volume to 0.01, with any one of the five
		// FastModeIn clips heard.
		Input.SetMousePosition(ScreenPoint(8f, -2f));
		Input.SetMouseButton(0, true);
		Engine.Frames(1);
		Assert.Equal(8f * normal, Progress(WireOut, 12), 4);
		Assert.Equal(8f, mixer.pitch);
		Assert.Equal(0.01f, mixer.volume);
		Assert.True(Heard(World.mFastModeStart));
		Assert.Contains(new[] { World.mFastModeInA, World.mFastModeInB, World.mFastModeInC, World.mFastModeInD, World.mFastModeInE }, Heard);
		Assert.True(Shown(CapaEfectoPlay).transform.Find("Hud_capa_efecto_play").gameObject.activeSelf);

		Release();
		// Releasing brings back the normal rate, pitch and volume and swaps the start sound for
		// the stop sound.
		Assert.Equal(normal, Progress(WireOut, 12), 4);
		Assert.Equal(1f, mixer.pitch);
		Assert.Equal(1f, mixer.volume);
		Assert.False(Heard(World.mFastModeStart));
		Assert.True(Heard(World.mFastModeStop));
	}

	[Fact]
	public void HoldingAContainerOpensTheLoopsWheelAndTheChosenCountIsPlayed()
	{
		Load();
		Drag(Snare.gameObject, ScreenPoint(Container.gameObject));
		GameObject wheel = Engine.SceneObjects().Single(_go => _go.name == "HUD_set_loop(Clone)");
		Input.SetMousePosition(ScreenPoint(Container.gameObject));
		Input.SetMouseButton(0, true);
		// Thirty held frames are not enough; the wheel opens within the next half second.
		Engine.Frames(30);
		Assert.False(wheel.activeSelf);
		Assert.True(RunUntil(() => wheel.activeSelf, 0.5f));

		// Releasing over the wheel's number under Parent03 picks 3, shown on the container's
		// HUD_numero.
		Input.SetMousePosition(ScreenPoint(wheel.transform.Find("Parent03/Circulos_numeros/number").gameObject));
		Engine.Frames(1);
		Release();
		Assert.False(wheel.activeSelf);
		Assert.Equal(3, Container.LoopTimes);
		Transform shown = Container.transform.Find("HUD_numero");
		Assert.True(shown.gameObject.activeSelf);
		Assert.Equal("3", shown.Find("Numero").GetComponent<TextMesh>().text);

		Click(Starter.gameObject);
		// The mixer then holds kick followed by snare three times, back to back from 0.
		Assert.Equal(BackToBack(0f, "kick", "snare", "snare", "snare"), Samples(Core.Instance().SoundManager.ClipMixer.Clip));
	}

	[Fact]
	public void ClickingASwitcherSendsTheSignalDownItsNextExit()
	{
		Switcher switcher = AddSwitch();
		switcher.mSwitchValid = 1;
		Load();
		// With mSwitchValid 1 the switcher is not valid until one click, after which the signal
		// reaches ExitB and never ExitA.
		Assert.False(switcher.IsValid());
		Click(switcher.gameObject);
		Assert.True(switcher.IsValid());

		PlaySnare();
		Assert.True(RunUntil(() => Energy(Exit("ExitB")) == 1f, 1f));
		Assert.Equal(0f, Energy(Exit("ExitA")));
	}

	[Fact]
	public void TrackButtonsLetThePlayerHearOneLayerAndDisableThePiecesOfTheOthers()
	{
		Load();
		Transform hud = Shown(HUD).transform;
		// Hud_color_circle_02 picks the Bass track, marks TracksUsed and turns off the track
		// switch of Container and WireIn.
		Click(hud.Find("Hud_color_circle_02").gameObject);
		Assert.Equal(Circuit.SoundType.Bass, World.CircuitTrack);
		Assert.True(World.LevelStatistics.TracksUsed);
		Assert.False(Container.TrackSwitchActive);
		Assert.False(WireIn.TrackSwitchActive);
		Assert.True(Starter.transform.Find("botones_play/play_bajo").gameObject.activeSelf);

		Click(Rom.transform.Find("HUD_barraplane_bola").gameObject);
		Assert.True(Heard(Rom.mAudio));
		// Under Bass the ROM song holds only the kick.
		Assert.Equal(BackToBack(0f, "kick"), Samples(Rom.mAudio));
		Click(Rom.transform.Find("HUD_barraplane_bola_pause").gameObject);

		Click(hud.Find("Hud_color_circle_01").gameObject);
		Assert.Equal(Circuit.SoundType.Complete, World.CircuitTrack);
		Assert.True(Container.TrackSwitchActive);
		// Back on Complete only the length is compared: as long as a hat starting at 1.5 s.
		Assert.Equal(BackToBack(1.5f, "hat").Length, Samples(Rom.mAudio).Length);
	}
}
