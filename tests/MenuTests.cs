/*
 * Builds each menu scene from bare GameObjects named as the menu scripts look them up, then drives
 * it with simulated mouse presses and stepped frames, checking which scene gets loaded, Core's
 * ActiveLevel and level progress, and which audio sources play. Every test follows the same order:
 * build the objects, let a frame run so the scripts start, click, run enough frames for fades to
 * finish, then assert. State carries across tests through Core's singleton, PlayerPrefs and a
 * static on Menu, which the constructor resets. An empty loadedLevelName means no scene load was
 * asked for.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The menu scenes, each built from the objects its script looks up, driven by clicks and frames.</summary>
public class MenuTests : GameTest
{
	/// <summary>
	/// xUnit makes a new instance for each test, so this reflection reset runs before every test
	/// and one test's menu song cannot stop another's from starting.
	/// </summary>
	public MenuTests()
	{
		// A fresh player has no menu song yet (Menu keeps its slot in a static across scenes).
		typeof(Menu).GetField("mMenuSongIdx", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
	}

	/// <summary>
	/// The position is set after parenting, so _x and _y are world coordinates whatever the parent;
	/// z is always 0.
	/// </summary>
	static GameObject Obj(string _name, GameObject _parent = null, float _x = 0, float _y = 0)
	{
		GameObject go = new GameObject(_name);
		if (_parent != null) go.transform.parent = _parent.transform;
		go.transform.position = new Vector3(_x, _y, 0);
		return go;
	}

	/// <summary>
	/// A default BoxCollider is centred on the object, so aiming a click at the transform position
	/// lands on it.
	/// </summary>
	static GameObject Button(string _name, GameObject _parent, float _x, float _y)
	{
		GameObject go = Obj(_name, _parent, _x, _y);
		go.AddComponent<BoxCollider>();
		return go;
	}

	/// <summary>What every menu scene holds: the camera, the fade rect (its fade-in playing) and, unless null, a back button.</summary>
	static void MenuScene(string _back)
	{
		// Unrotated, the camera looks along +z from z = -10 at the z = 0 plane where Obj puts
		// everything.
		Obj("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
		GameObject fade = Obj("menu_fade_negro");
		fade.AddComponent<MeshRenderer>();
		Animation anim = fade.AddComponent<Animation>();
		anim.AddClip(new AnimationClip { length = 1.5f }, "fade_entrada");
		anim.Play("fade_entrada");
		if (_back != null) Button(_back, null, -7, -4);
	}

	/// <summary>
	/// The button is held for one frame and released on the next, so a press and a release each get
	/// a frame of their own.
	/// </summary>
	static void ClickAt(Vector3 _screen)
	{
		Input.SetMousePosition(_screen);
		Input.SetMouseButton(0, true);
		Engine.Frames(1);
		Input.SetMouseButton(0, false);
		Engine.Frames(1);
	}

	static void Click(string _name)
	{
		// GameObject.Find accepts hierarchy paths such as "LEVELS/03/Boton_Options" but skips
		// inactive objects, so clicking a hidden button throws instead of missing.
		ClickAt(Camera.main.WorldToScreenPoint(GameObject.Find(_name).transform.position));
	}

	/// <summary>
	/// A screen point meant to hit none of the buttons, used to check that a stray click loads
	/// nothing.
	/// </summary>
	static readonly Vector3 EmptySpace = new Vector3(640, 700, 0);

	static MainMenu MainMenuScene(AudioClip _song, bool _opening)
	{
		MenuScene(null);
		GameObject buttons = Obj("1 - Piezas_final");
		foreach (string name in new[] { "Boton_Play", "Boton_Options" })
		{
			GameObject clip = Obj("CLIP_PREF", Button(name, buttons, name == "Boton_Play" ? -3 : 3, 0));
			Obj("circuits_piezas_melodia_glow", clip);
			Obj("Particles_encajado", clip);
		}
		Button("Quit", null, 6, -4);
		MainMenu menu = Obj("MainMenu").AddComponent<MainMenu>();
		menu.mMenuSong = _song;
		menu.mIsOpening = _opening;
		return menu;
	}

	static int Playing(AudioClip _clip)
	{
		// Counting sources rather than testing for one lets a test tell a song playing once from
		// the same clip started twice.
		return UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>().Count(s => s.clip == _clip && s.isPlaying);
	}

	static AudioClip Song()
	{
		// 30000 mono samples at 1000 Hz make a 30-second clip, long enough to keep playing across
		// the scene changes in a test.
		return AudioClip.Create("menu song", 30000, 1, 1000, false, false);
	}

	[Fact]
	public void MainMenuWaitsOutTheIntroThenPlayLoadsTheLevelsAndTheSongPlaysOnce()
	{
		AudioClip song = Song();
		MainMenuScene(song, true);
		Engine.Frames(660);
		Assert.Equal(1, Playing(song));
		Assert.Null(GameObject.Find("Boton_Play"));

		Engine.Frames(10);
		Assert.NotNull(GameObject.Find("Boton_Play"));
		Assert.Null(GameObject.Find("Boton_Play/CLIP_PREF/circuits_piezas_melodia_glow"));

		ClickAt(EmptySpace);
		Engine.Frames(30);
		Assert.Equal("", Application.loadedLevelName);

		Click("Boton_Play");
		Assert.NotNull(GameObject.Find("Boton_Play/CLIP_PREF/circuits_piezas_melodia_glow"));
		Engine.Frames(20);
		Assert.Equal("03_levels", Application.loadedLevelName);

		// Back in the main menu: the song goes on and is not started a second time.
		MainMenuScene(song, false);
		Engine.Frames(2);
		Assert.Equal(1, Playing(song));
	}

	[Theory]
	[InlineData("Boton_Options", "05_credits")]
	[InlineData("Quit", "")]
	public void MainMenuOptionsLoadsTheCreditsAndQuitQuits(string _button, string _scene)
	{
		MainMenuScene(Song(), false);
		Engine.Frames(1);
		Click(_button);
		Engine.Frames(20);
		Assert.Equal(_scene, Application.loadedLevelName);
		Assert.Equal(_button == "Quit", Engine.QuitRequested);
	}

	static void LevelsScene()
	{
		MenuScene("ButtonBack");
		GameObject root = Obj("LEVELS");
		for (int i = 0; i < LevelsManager.mNumLevels; ++i)
		{
			// Levels are named "01", "02" and so on, laid out five to a row: for i = 7 the button
			// sits at x = -6 + 3·2 = 0, y = 4 - 2·1 = 2.
			GameObject level = Obj((i + 1).ToString("00"), root);
			GameObject button = Obj("Boton_Options", level, -6 + 3 * (i % 5), 4 - 2 * (i / 5));
			Button("CONTENEDOR_PREF", button, button.transform.position.x, button.transform.position.y);
			GameObject clip = Obj("CLIP_PREF", button, button.transform.position.x, button.transform.position.y);
			Obj("circuits_piezas_melodia_glow", clip).AddComponent<Animation>().AddClip(new AnimationClip { length = 0.5f }, "Glow_animacion_soltado");
			// It starts inactive, so Find only sees it once LevelsMenu has switched it on, which
			// is what the Ready check below relies on.
			Obj("Particles_encajado", clip).SetActive(false);
		}
		Obj("LevelsMenu").AddComponent<LevelsMenu>();
	}

	[Fact]
	public void LevelsMenuShowsProgressAndAnOpenLevelLoadsWhileAClosedOneDoesNothing()
	{
		// The player comes from the main menu, its song playing, with the first level completed.
		AudioClip song = Song();
		MainMenuScene(song, false);
		Engine.Frames(1);
		Core.Instance().LevelsManager.LevelCompleted(0, new LevelStatistics());
		Click("Boton_Play");
		Engine.Frames(20);

		LevelsScene();
		Engine.Frames(1);
		LevelsManager levels = Core.Instance().LevelsManager;
		for (int i = 0; i < LevelsManager.mNumLevels; ++i)
		{
			LevelsManager.LevelState state = levels.GetLevelInfoByIdx(i).state;
			string clip = "LEVELS/" + (i + 1).ToString("00") + "/Boton_Options/CLIP_PREF/";
			Assert.Equal(state != LevelsManager.LevelState.Closed, GameObject.Find(clip + "circuits_piezas_melodia_glow") != null);
			Assert.Equal(state == LevelsManager.LevelState.Ready, GameObject.Find(clip + "Particles_encajado") != null);
		}
		Engine.Frames(60);

		// ActiveLevel holds the one-based level number; clicking the third level leaves it at 0,
		// while the second level below sets it to 2.
		Click("LEVELS/03/Boton_Options/CONTENEDOR_PREF");
		Engine.Frames(60);
		Assert.Equal(0, Core.Instance().ActiveLevel);
		Assert.Equal("03_levels", Application.loadedLevelName);

		Click("LEVELS/02/Boton_Options/CONTENEDOR_PREF");
		Assert.Equal(2, Core.Instance().ActiveLevel);
		Assert.True(GameObject.Find("LEVELS/02/Boton_Options/CLIP_PREF/circuits_piezas_melodia_glow").animation.IsPlaying("Glow_animacion_soltado"));
		Engine.Frames(60);
		Assert.Equal("06_carga_level", Application.loadedLevelName);
		Assert.Equal(0, Playing(song));
	}

	[Fact]
	public void LevelsMenuBackForgetsTheLevelAndLoadsTheMainMenu()
	{
		Core.Create();
		LevelsScene();
		Engine.Frames(90);
		Click("ButtonBack");
		// ActiveLevel is cleared to -1 at the click, before the main menu scene loads 20 frames
		// later.
		Assert.Equal(-1, Core.Instance().ActiveLevel);
		Engine.Frames(20);
		Assert.Equal("00_main_menu", Application.loadedLevelName);
	}

	[Fact]
	public void LoadingLoadsTheActiveLevelOnItsSecondFrame()
	{
		Core.Create();
		// LoadingMenu builds the scene name from this value, giving "Level_7".
		Core.Instance().ActiveLevel = 7;
		Obj("LoadingMenu").AddComponent<LoadingMenu>();
		Engine.Frames(1);
		Assert.Equal("", Application.loadedLevelName);
		Engine.Frames(1);
		Assert.Equal("Level_7", Application.loadedLevelName);
	}

	[Theory]
	[InlineData(typeof(CreditsMenu))]
	[InlineData(typeof(OptionsMenu))]
	[InlineData(typeof(EndGameMenu))]
	public void BackLoadsTheMainMenuAfterTheOpeningFade(Type _menu)
	{
		Core.Create();
		MenuScene("ButtonBack");
		Obj("Menu").AddComponent(_menu);
		Engine.Frames(1);
		// This click comes one frame into the 1.5-second fade_entrada and must be ignored; the
		// empty-space click after 120 frames checks that a click off the button loads nothing
		// either.
		Click("ButtonBack");
		Engine.Frames(120);
		ClickAt(EmptySpace);
		Engine.Frames(30);
		Assert.Equal("", Application.loadedLevelName);

		Click("ButtonBack");
		Engine.Frames(20);
		Assert.Equal("00_main_menu", Application.loadedLevelName);
	}

	[Theory]
	[InlineData(24)]
	[InlineData(25)]
	public void EnteringTheCreditsWithEveryLevelFinishedGivesTheAchievement(int _finished)
	{
		// The progress a previous session saved.
		for (int i = 0; i < _finished; ++i) PlayerPrefs.SetInt("LEVEL_" + i + "_STATE", (int)LevelsManager.LevelState.Opened);
		// Core is created after the saved states are written, so its LevelsManager reads them back
		// as a returning player's progress; the assertion compares against mNumLevels, so it holds
		// for either count of finished levels.
		Core.Create();
		LevelsManager levels = Core.Instance().LevelsManager;
		MenuScene("ButtonBack");
		Obj("Menu").AddComponent<CreditsMenu>();
		Engine.Frames(1);
		Assert.Equal(levels.GetNumFinishedLevels() == LevelsManager.mNumLevels, Core.Instance().SocialManager.HasAchievement("ACH_CIR_11"));
	}

	[Fact]
	public void SelectLevelShowsTheLevelButtonsAndAClickLoadsOne()
	{
		Obj("SelectLevel").AddComponent<SelectLevel>();
		Engine.Frames(1);
		// Range(1, 21) yields 1 through 21, so "Nivel 22" is not among the buttons shown and
		// clicking it loads nothing.
		Assert.Equal(Enumerable.Range(1, 21).Select(n => "Nivel " + n), GUI.Shown);

		GUI.QueueClick("Nivel 22");
		Engine.Frames(1);
		Assert.Equal("", Application.loadedLevelName);
		GUI.QueueClick("Nivel 3");
		Engine.Frames(1);
		Assert.Equal("level_3", Application.loadedLevelName);
	}
}
