/*
 * Tests the level rules on the LevelScene board. Each test sets World, piece or PlayerPrefs
 * fields, loads a level, plays it through Drag, Click and PlayToEndMenu, and checks songs, clip
 * positions, the end menu, saved states and achievements. The last test drives LevelsManager
 * directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>The rules that playing a level rests on: song times, where clips may be left, validity, the end menu, progress and achievements.</summary>
public class LevelRulesTests : LevelScene
{
	[Theory]
	[InlineData("0.25: SNARE*2 > HAT", 0.25f, "snare snare hat")]
	[InlineData("0: kick > Snare > HAT", 0f, "kick snare hat")]
	[InlineData("1: KICK*3 > SNARE*2", 1f, "kick kick kick snare snare")]
	public void SongTimesPlayRepeatsAndChainsBackToBack(string _line, float _start, string _oggs)
	{
		// Wraps the row in a .RYTHM block, where "1: KICK*3 > SNARE*2" means kick three times then
		// snare twice from one second. Names match in any case.
		World.mSongTimes = new TextAsset("times", Encoding.UTF8.GetBytes(".RYTHM [\n" + _line + "\n]\n"));
		Load();
		Assert.Equal(BackToBack(_start, _oggs.Split(' ')), Samples(World.Circuit.RythmClip));
	}

	/// <summary>A clip left on the board, then dropped where clips can't be left, goes back to where it was left.</summary>
	[Theory]
	[InlineData(1.5f, -4f)]   // the Starter
	[InlineData(8f, -4f)]     // the Stop
	[InlineData(3.1f, -4f)]   // a wire
	[InlineData(4.7f, -4f)]   // a container of another type
	[InlineData(6f, -0.2f)]   // the upper HUD band
	[InlineData(-2.3f, -3f)]  // the screen's edge
	public void ClipDroppedWhereClipsCannotBeLeftGoesBack(float _x, float _z)
	{
		Load();
		// The kick is first left on the board, and waiting for it to settle makes that spot, not
		// its initial one, the place it must return to.
		Drag(Kick.gameObject, ScreenPoint(6f, -2.5f));
		Assert.True(RunUntil(() => !Kick.IsGoingToInitialPosition(), 2f));
		Vector3 left = Kick.transform.position;
		Drag(Kick.gameObject, ScreenPoint(_x, _z));
		Assert.True(RunUntil(() => Kick.transform.position == left, 2f));
		Assert.Null(Container.Clip);
	}

	[Theory]
	[InlineData("Hat", 1, 0, -1)]    // the wrong clip in the container
	[InlineData("Snare", 2, 0, -1)]  // the container's loops
	[InlineData("Snare", 1, 1, -1)]  // a wire's loops
	[InlineData("Snare", 1, 0, 1)]   // a switcher off its valid exit
	public void AMisplacedPieceShowsWrongAndAClickReturnsToEditing(string _clip, int _containerLoops, int _wireLoops, int _switchValid)
	{
		// Each row makes one piece wrong: the clip, the container's loops, the wire's loops, or a
		// switcher whose valid exit is 1. A value of -1 adds no switcher.
		Container.mLoopTimes = _containerLoops;
		WireOut.mLoopTimes = _wireLoops;
		if (_switchValid >= 0)
		{
			Switcher switcher = AddSwitcher("Switcher", 2.5f, -2.5f);
			Connect(Starter, "SwitcherIn", switcher);
			Connect(switcher, "ExitA", null);
			Connect(switcher, "ExitB", null);
			switcher.mSwitchValid = _switchValid;
		}
		Load();
		Transform menu = PlayToEndMenu(Root.transform.Find("Clips/" + _clip).GetComponent<Clip>(), "Wrong");
		Assert.False(menu.Find("Completed").gameObject.activeSelf);
		Assert.Equal(LevelsManager.LevelState.Ready, Core.Instance().LevelsManager.GetLevelInfoByIdx(0).state);

		// Any click dismisses the Wrong menu and returns to editing with the HUD shown.
		Click(ScreenPoint(4.7f, -6f));
		Assert.True(RunUntil(() => !menu.gameObject.activeSelf, 2f));
		Assert.Equal(World.State.Editing, World.GetState());
		Assert.True(Shown(HUD).activeSelf);
	}

	[Theory]
	[InlineData("MainMenu/HUD_menus_main_menu", 1, "00_main_menu")]
	[InlineData("NextLevel/HUD_menus_next_level", 25, "07_game_completed")]
	[InlineData("Restart/HUD_menus_restart", 1, "")]
	public void EndMenuButtonsLoadTheirSceneOrResetTheLevel(string _button, int _level, string _scene)
	{
		Load(_level);
		Click(PlayToEndMenu(Snare, "Completed").Find("Completed/Buttons/" + _button).gameObject);
		// Ninety frames let the button's scene load finish.
		Engine.Frames(90);
		Assert.Equal(_scene, Application.loadedLevelName);
		if (_scene != "") return;
		Assert.Null(Container.Clip);
		Assert.Equal(Snare.StarterPosition, Snare.transform.position);
		Assert.Equal(World.State.Editing, World.GetState());
	}

	/// <summary>Levels (by index) saved as finished before the level is completed, and the achievements completing it gives.</summary>
	[Theory]
	[InlineData(1, "1-4", "", "ACH_CIR_3")]
	[InlineData(1, "1-5", "", "")]
	[InlineData(3, "0-1", "0-1", "ACH_CIR_1")]
	[InlineData(1, "1-23", "", "ACH_CIR_2 ACH_CIR_8")]
	[InlineData(8, "8-12 15-19", "", "ACH_CIR_8")]
	[InlineData(2, "", "", "ACH_CIR_9")]
	public void CompletingALevelGivesTheAchievementsWhoseCountsHold(int _level, string _finished, string _perfect, string _expected)
	{
		// Levels are saved by index. With level 1, "1-4" makes five finished levels and gives
		// ACH_CIR_3, while "1-5" makes six and gives none of ACH_CIR_1 to 9.
		foreach (int i in Indices(_finished)) PlayerPrefs.SetInt("LEVEL_" + i + "_STATE", (int)LevelsManager.LevelState.Opened);
		foreach (int i in Indices(_perfect)) PlayerPrefs.SetInt("LEVEL_" + i + "_PERFECT", 1);
		Load(_level);
		PlayToEndMenu(Snare, "Completed");
		// Only ACH_CIR_1 through 9 are checked, joined in that order.
		string[] given = Enumerable.Range(1, 9).Select(_i => "ACH_CIR_" + _i).Where(Core.Instance().SocialManager.HasAchievement).ToArray();
		Assert.Equal(_expected, string.Join(" ", given));
	}

	[Fact]
	public void CompletionUnlocksOnlyAClosedNextLevelAndProgressIsReadBackOnTheNextStart()
	{
		LevelsManager levels = new LevelsManager();
		Assert.Equal(LevelsManager.LevelState.Ready, levels.GetLevelInfoByIdx(0).state);
		// Completing index 1 opens it and readies index 2, and completing 0 afterwards leaves 1
		// Opened. Index -1 adds no finished level, and 24 opens index 24. A fresh LevelsManager
		// reads these states back with three finished levels.
		levels.LevelCompleted(1, new LevelStatistics());
		levels.LevelCompleted(0, new LevelStatistics());
		levels.LevelCompleted(-1, new LevelStatistics());
		levels.LevelCompleted(24, new LevelStatistics());

		LevelsManager read = new LevelsManager();
		LevelsManager.LevelState[] states = { LevelsManager.LevelState.Opened, LevelsManager.LevelState.Opened, LevelsManager.LevelState.Ready, LevelsManager.LevelState.Closed };
		Assert.Equal(states, Enumerable.Range(0, 4).Select(_i => read.GetLevelInfoByIdx(_i).state));
		Assert.Equal(LevelsManager.LevelState.Opened, read.GetLevelInfoByIdx(24).state);
		Assert.Equal(3, read.GetNumFinishedLevels());
	}

	static IEnumerable<int> Indices(string _ranges)
	{
		// "8-12 15-19" yields 8 to 12, then 15 to 19. A single "3" yields 3, since its last end is
		// also its first, and an empty string yields nothing.
		foreach (string range in _ranges.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
		{
			int[] ends = range.Split('-').Select(int.Parse).ToArray();
			for (int i = ends[0]; i <= ends[ends.Length - 1]; ++i) yield return i;
		}
	}
}
