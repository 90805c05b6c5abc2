/*
 * Tests of the in-level controls on the InLevelScene level. Each test sets World, Container or
 * PlayerPrefs fields before Load, then drives the game through Click, Drag, Input and
 * Engine.Frames. It then checks World's state, the pieces, the saved level info and the
 * SocialManager's achievements.
 */
using UnityEngine;
using Xunit;

/// <summary>The rules the in-level controls rest on: the pause menu's buttons, what hints do and spend, the fast-play achievement, loopers, enabled switchers and layers used.</summary>
public class InLevelRulesTests : InLevelScene
{
	/// <summary>
	/// Each row gives the button, the level, how many levels were marked skipped beforehand and the
	/// scene expected, where "" means the level resets in place. Skipping level 3 loads
	/// 06_carga_level and makes level 4 active, while skipping level 25 loads 00_main_menu and
	/// leaves 25 active.
	/// </summary>
	[Theory]
	[InlineData("HUD_menus_restart", 1, 0, "")]
	[InlineData("HUD_menus_main_menu", 1, 0, "00_main_menu")]
	[InlineData("HUD_menus_skip", 3, 0, "06_carga_level")]
	[InlineData("HUD_menus_skip", 7, 4, "06_carga_level")]
	[InlineData("HUD_menus_skip", 25, 0, "00_main_menu")]
	public void PauseMenuButtonsResetTheLevelOrLeaveItAfterTheFade(string _button, int _level, int _skippedBefore, string _scene)
	{
		// Marks the levels saved under keys 10 upward as skipped, so the row with four of them
		// plus the skip of level 7 is the only one expecting ACH_CIR_14.
		for (int i = 0; i < _skippedBefore; ++i) PlayerPrefs.SetInt("LEVEL_" + (10 + i) + "_SKIPPED", 1);
		World.mNumComodinesColocaBien = 1;
		Load(_level);
		// Spending colocar_bien puts Snare in the Container, which gives the restart row a placed
		// clip and a spent use to undo.
		Click(Shown(Comodines).transform.Find("colocar_bien").gameObject);
		Assert.Same(Snare, Container.Clip);
		OpenMenu();
		Click(MenuButton(_button));
		// After thirty frames nothing has loaded yet, because the button waits for the fade; by
		// ninety frames the target scene has loaded.
		Engine.Frames(30);
		Assert.Equal("", Application.loadedLevelName);
		Engine.Frames(60);
		Assert.Equal(_scene, Application.loadedLevelName);
		if (_scene == "")
		{
			Assert.False(Shown(IngameMenu).activeSelf);
			Assert.Equal(World.State.Editing, World.GetState());
			Assert.Null(Container.Clip);
			Assert.Equal(Snare.StarterPosition, Snare.transform.position);
			Assert.Equal(1, World.Comodines.NumColocaBien);
			return;
		}
		bool skip = _button == "HUD_menus_skip";
		Assert.Equal(skip, new LevelsManager().GetLevelInfoByIdx(_level - 1).skipped);
		Assert.Equal(skip && _level < 25 ? _level + 1 : _level, Core.Instance().ActiveLevel);
		Assert.Equal(skip && _skippedBefore == 4, Core.Instance().SocialManager.HasAchievement("ACH_CIR_14"));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void PausingInPlayModeHoldsTheSongAndResumingReturnsToPlayMode(bool _byMenuButton)
	{
		Load();
		Click(Rom.transform.Find("HUD_barraplane_bola").gameObject);
		OpenMenu();
		// Opening the menu silences the ROM song, and resuming by either button must bring it
		// back.
		Assert.False(Heard(Rom.mAudio));
		Click(_byMenuButton ? Shown(BotonMenu) : MenuButton("HUD_menus_resume"));
		Assert.True(RunUntil(() => !Shown(IngameMenu).activeSelf, 1f));
		Assert.True(World.PlayingROM);
		Assert.True(Heard(Rom.mAudio));
		Assert.True(Shown(PlayMode).activeSelf);
		Assert.False(Shown(HUD).activeSelf);
	}

	[Fact]
	public void ALevelWithoutHintsKeepsTheirHUDHidden()
	{
		// No hint counts are set, so the hints HUD stays inactive through play, pause and an
		// Escape open and close of the menu.
		Load();
		GameObject hud = Shown(Comodines);
		Assert.False(hud.activeSelf);
		Click(Rom.transform.Find("HUD_barraplane_bola").gameObject);
		Click(Rom.transform.Find("HUD_barraplane_bola_pause").gameObject);
		Assert.False(hud.activeSelf);
		OpenMenu();
		Escape();
		Assert.True(RunUntil(() => !Shown(IngameMenu).activeSelf, 1f));
		Assert.False(hud.activeSelf);
	}

	/// <summary>"Place one right" fills an empty container of a heard layer, or corrects the loops of the right clip; its use is spent either way.</summary>
	[Theory]
	[InlineData(null, 1, null, 1, 2)]
	[InlineData("Snare", 3, null, 1, 2)]
	[InlineData("Hat", 1, null, 2, 1)]
	[InlineData(null, 1, "Hud_color_circle_02", 0, 1)]
	public void PlaceOneRightFillsAnEmptyContainerOrCorrectsItsLoops(string _placed, int _loops, string _track, int _expectedClip, int _expectedLoops)
	{
		// The container needs two loops. An empty container is filled with clip 1 and two loops,
		// and Snare with three loops is cut to two. Hat keeps its clip and one loop, and with
		// circle_02 selected the container stays empty. Every row still spends the use.
		World.mNumComodinesColocaBien = 1;
		Container.mLoopTimes = _loops;
		Container.mLoopTimesValid = 2;
		Load();
		if (_placed != null) Drag(Root.transform.Find("Clips/" + _placed).gameObject, ScreenPoint(Container.gameObject));
		if (_track != null) Click(Shown(HUD).transform.Find(_track).gameObject);
		Click(Shown(Comodines).transform.Find("colocar_bien").gameObject);
		Assert.Equal(_expectedClip, Container.Clip == null ? 0 : Container.Clip.ClipIdx);
		Assert.Equal(_expectedLoops, Container.LoopTimes);
		Assert.Equal(0, World.Comodines.NumColocaBien);
		Assert.True(World.LevelStatistics.HintsUsed);
	}

	[Theory]
	[InlineData(true, false)]
	[InlineData(false, true)]
	[InlineData(false, false)]
	public void ShowMisplacedFlashesOnlyTheWrongPieces(bool _wrongSwitcher, bool _wrongLooper)
	{
		World.mNumComodinesShowError = 1;
		Switcher switcher = AddSwitch();
		// A valid exit of 1 makes the switcher wrong as loaded, while 0 leaves it right.
		switcher.mSwitchValid = _wrongSwitcher ? 1 : 0;
		// AddLooper gives the loop wire one loop, so asking for two marks the looper wrong.
		NodesLooper looper = AddLooper(_wrongLooper ? 2 : 1);
		Load();
		Drag(Snare.gameObject, ScreenPoint(Container.gameObject));
		Click(Shown(Comodines).transform.Find("ver_invalidos").gameObject);
		// The Container holds the right clip, so its cross stays off in every row.
		GameObject[] crosses = { switcher.gameObject, looper.gameObject, Container.gameObject };
		bool[] wrong = { _wrongSwitcher, _wrongLooper, false };
		for (int i = 0; i < crosses.Length; ++i)
		{
			crosses[i] = crosses[i].transform.Find("comodin_ficha_mal_colocada").gameObject;
			Assert.Equal(wrong[i], crosses[i].activeSelf);
		}
		Assert.True(RunUntil(() => System.Array.TrueForAll(crosses, _c => !_c.activeSelf), 2f));
		Assert.Equal(0, World.Comodines.NumShowError);
	}

	/// <summary>A hold of six seconds counts, on release or when the circuit stops while still held.</summary>
	[Theory]
	[InlineData(5.9f, false)]
	[InlineData(6.1f, true)]
	[InlineData(8f, true)]
	public void FastPlayHeldSixSecondsGivesItsAchievement(float _seconds, bool _given)
	{
		// A long WireOut time keeps the circuit going while the mouse is held. The eight-second
		// row, 480 frames at sixty a second, outlasts the circuit, so its achievement comes from
		// the stop rather than the release.
		WireOut.mInitialTime = 60f;
		Load();
		PlaySnare();
		Input.SetMousePosition(ScreenPoint(8f, -2f));
		Input.SetMouseButton(0, true);
		Engine.Frames((int)(_seconds * 60f));
		Assert.Equal(_seconds < 7.5f, World.PlayingCircuit);
		Release();
		Assert.Equal(_given, Core.Instance().SocialManager.HasAchievement("ACH_CIR_13"));
	}

	[Fact]
	public void TheLoopsWheelOnANodesLooperSetsItsLoopWire()
	{
		NodesLooper looper = AddLooper(2);
		Load();
		Assert.False(Core.Instance().SocialManager.HasAchievement("ACH_CIR_12"));
		Input.SetMousePosition(ScreenPoint(looper.gameObject));
		Input.SetMouseButton(0, true);
		// Fifty frames of hold open the loops wheel. Moving onto the number under Parent02 picks
		// two loops, which the release writes to the loop wire and shows on the looper's Numero
		// label.
		Engine.Frames(50);
		GameObject wheel = GameObject.Find("HUD_set_loop(Clone)");
		Input.SetMousePosition(ScreenPoint(wheel.transform.Find("Parent02/Circulos_numeros/number").gameObject));
		Engine.Frames(1);
		Release();
		Assert.Equal(2, looper.mFirstWire.LoopTimes);
		Assert.Equal("2", looper.transform.Find("Numero").GetComponent<TextMesh>().text);
		Assert.True(looper.transform.Find("Numero").gameObject.activeSelf);
		Assert.True(Core.Instance().SocialManager.HasAchievement("ACH_CIR_12"));
	}

	[Fact]
	public void ANodesLooperPlaysAllOfTheContainersRepeatsAgainOnItsNextPass()
	{
		Container.mLoopTimes = 2;
		NodesLooper looper = AddLooper(2);
		looper.mFirstWire.mLoopTimes = 2;
		Load();
		PlaySnare();
		// The signal leaves the container a second time, once the second pass has begun its last repeat.
		Assert.True(RunUntil(() => looper.mFirstWire.LoopCounter == 2, 3f));
	}

	/// <summary>A switcher on the bass layer turns only while that layer is heard; past its last exit it comes back to the first.</summary>
	[Theory]
	[InlineData("Hud_color_circle_01", 2, 0)]
	[InlineData("Hud_color_circle_02", 1, 1)]
	[InlineData("Hud_color_circle_04", 1, 0)]
	public void ASwitcherTurnsOnlyWhileItsLayerIsHeard(string _track, int _clicks, int _exit)
	{
		// With circle_04, one click leaves exit 0, so that layer does not turn the switcher; with
		// circle_02, one click reaches exit 1. With circle_01, two clicks must end back on exit 0.
		Switcher switcher = AddSwitch();
		switcher.mSwitchValid = _exit;
		Load();
		Click(Shown(HUD).transform.Find(_track).gameObject);
		for (int i = 0; i < _clicks; ++i) Click(switcher.gameObject);
		Assert.True(switcher.IsValid());
	}

	[Fact]
	public void ALevelCompletedWithOneLayerHeardIsSavedAsLayersUsed()
	{
		// Selecting circle_04 alone before playing to the end is what gets level index 0 saved
		// with individualLayersUsed.
		Load();
		Click(Shown(HUD).transform.Find("Hud_color_circle_04").gameObject);
		PlayToEndMenu(Snare, "Completed");
		Assert.True(new LevelsManager().GetLevelInfoByIdx(0).individualLayersUsed);
	}
}
