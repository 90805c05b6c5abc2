using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The level intro (the title card) and the tutorials, driven like a player.</summary>
public class IntroAndTutorialTests : InLevelScene
{
	readonly GameObject mIntro, mTitle;
	readonly AudioClip[] mStartSounds = new AudioClip[3];
	GameObject mTutorials;

	/// <summary>Every level scene holds its title card under "Intro", the black fade playing as it loads, and the three start sounds.</summary>
	public IntroAndTutorialTests()
	{
		Anim(Fade, 0.5f, "fade_entrada").GetComponent<Animation>().Play();
		mIntro = NewRoot("Intro");
		mTitle = Label(mIntro, "titulo_level");
		mTitle.GetComponent<Text>().mTextID = "ID_LEVEL_TITLE_1_1";
		for (int i = 0; i < 3; ++i) mStartSounds[i] = AudioClip.Create("start_" + i, 4410, 2, 44100, false, false);
		World.mStartLevelA = mStartSounds[0];
		World.mStartLevelB = mStartSounds[1];
		World.mStartLevelC = mStartSounds[2];
	}

	static float Alpha(GameObject _go)
	{
		return _go.renderer.material.color.a;
	}

	[Fact]
	public void IntroFadesTheTitleInAndOutThenShowsTheCircuitAndTakesInput()
	{
		Load();
		Assert.Equal(1, mStartSounds.Count(Heard));
		Assert.Equal(World.State.Intro, World.GetState());
		GameObject nodes = Root.transform.Find("Nodes").gameObject, hud = Shown(HUD);
		Assert.False(nodes.activeSelf || hud.activeSelf || mIntro.activeSelf);

		// The title waits for the black fade, then fades in for a second.
		Assert.True(RunUntil(() => mIntro.activeSelf, 1f));
		float shown = Time.time;
		Assert.InRange(shown, 0.5f, 0.6f);
		Assert.False(Fade.activeSelf);
		Engine.Frames(30);
		Assert.InRange(Alpha(mTitle), 0.45f, 0.55f);
		Assert.Equal(Core.Instance().LanguageManager.GetString("ID_LEVEL_TITLE_1_1"), mTitle.GetComponent<TextMesh>().text);

		// Two seconds on show, then the title fades out while the circuit and HUD fade in.
		GameObject wire = WireIn.transform.Find("recta_negra_puntos").gameObject;
		Assert.True(RunUntil(() => nodes.activeSelf, 3f));
		Assert.InRange(Time.time - shown, 3f, 3.07f);
		Assert.True(hud.activeSelf);
		Assert.Equal(0f, Alpha(wire));
		Engine.Frames(20);
		Assert.Equal(1f, Alpha(mTitle) + Alpha(wire), 3);
		Assert.InRange(Alpha(wire), 0.3f, 0.4f);

		Assert.True(RunUntil(() => World.GetState() == World.State.Editing, 1f));
		Assert.InRange(Time.time - shown, 4f, 4.07f);
		Assert.False(mIntro.activeSelf);
		Assert.Equal(1f, Alpha(wire));
		Click(Snare.gameObject);
		Assert.True(Heard(Snare.Audio));
	}

	/// <summary>The "Tutorials" object with its tutorial and its step overlays, hidden until their step shows them.</summary>
	void Tutorials(string _tutorial, params string[] _steps)
	{
		mTutorials = NewRoot("Tutorials");
		foreach (string step in _steps) Node(mTutorials, step, typeof(MeshRenderer)).SetActive(false);
		mTutorials.AddComponent(_tutorial);
	}

	/// <summary>Level 1's tutorial: its six overlays and the hand that shows the drag.</summary>
	void Level1Tutorial()
	{
		Tutorials("TutorialLevel1", "Tutorial_01", "Tutorial_01.5", "Tutorial_02", "Tutorial_03", "Tutorial_04", "Tutorial_04.5");
		Anim(Node(mTutorials, "Tutorial_03/Tut_hand_padre/Tut_hand_Movement"), 1f, "mano");
	}

	GameObject Step(string _name)
	{
		return mTutorials.transform.Find(_name).gameObject;
	}

	/// <summary>Loads the level and plays its intro; the tutorial starts as the intro ends.</summary>
	void Begin()
	{
		Load();
		Assert.True(RunUntil(() => World.GetState() == World.State.Editing, 6f));
		Engine.Frames(1);
	}

	/// <summary>A player's drag: held a while on _go before moving to _to.</summary>
	static void SlowDrag(GameObject _go, Vector3 _to)
	{
		Press(ScreenPoint(_go));
		Engine.Frames(15);
		Input.SetMousePosition(_to);
		Engine.Frames(2);
		Release();
	}

	[Fact]
	public void Level1TutorialAsksForPlayModeAPreviewADragAndThePlayInTurn()
	{
		foreach (Clip spare in new[] { Hat, Kick }) UnityEngine.Object.Destroy(spare.gameObject);
		Level1Tutorial();
		Begin();
		GameObject step1 = Step("Tutorial_01");
		Assert.True(step1.activeSelf && World.IsTutorialActive());
		Assert.InRange(Alpha(step1), 0.01f, 0.1f);
		Engine.Frames(30);
		Assert.Equal(1f, Alpha(step1));

		// The level's input waits: a click on a clip, beside the ROM's button, does nothing.
		Click(Snare.gameObject);
		Assert.False(World.Interface.IsPlayingClip() || Starter.IsPlayingStartAnim());
		Assert.True(step1.activeSelf);

		// Play mode: the ROM's button plays the song; holding on its timeline moves it; its stop
		// button ends it.
		Click(Rom.transform.Find("HUD_barraplane_bola").gameObject);
		Assert.True(World.PlayingROM && Heard(Rom.Clip));
		Assert.False(step1.activeSelf);
		Assert.True(Step("Tutorial_01.5").activeSelf);
		Bounds timeline = Rom.GetComponent<BoxCollider>().bounds;
		Vector3 at = new Vector3(timeline.min.x + timeline.size.x * 0.75f, 0f, timeline.center.z);
		Press(UnityEngine.Camera.main.WorldToScreenPoint(at));
		Assert.Equal(at.x, Rom.transform.Find("HUD_barraplane_linea").position.x, 1);
		Release();
		Click(Rom.transform.Find("HUD_barraplane_bola_pause").gameObject);
		Assert.False(World.PlayingROM || Heard(Rom.Clip) || Step("Tutorial_01.5").activeSelf);

		// A clip's preview: a click beside it does nothing; the step ends with the preview.
		GameObject step2 = Step("Tutorial_02");
		Assert.True(step2.activeSelf);
		Click(ScreenPoint(4.7f, -2.5f));
		Assert.True(step2.activeSelf);
		Click(Snare.gameObject);
		Assert.True(Heard(Snare.Audio));
		Assert.False(step2.activeSelf);
		GameObject step3 = Step("Tutorial_03"), hand = step3.transform.Find("Tut_hand_padre").gameObject;
		Assert.True(RunUntil(() => step3.activeSelf, 1f));

		// A drag: dropped beside the container, the clip goes home and the hand shows again.
		SlowDrag(Snare.gameObject, ScreenPoint(4.7f, -2.5f));
		Assert.Equal(Snare.InitialPosition, Snare.Position);
		Assert.True(hand.activeSelf && step3.activeSelf);
		SlowDrag(Snare.gameObject, ScreenPoint(Container.gameObject));
		Assert.Same(Snare, Container.Clip);
		Engine.Frames(1);
		Assert.False(step3.activeSelf);

		// The play: the tutorial lets the Starter's animation and the level go on.
		GameObject step4 = Step("Tutorial_04");
		Assert.True(step4.activeSelf && World.IsTutorialActive());
		Click(Starter.gameObject);
		Assert.True(World.PlayingCircuit && Step("Tutorial_04.5").activeSelf);
		Assert.False(step4.activeSelf || World.IsTutorialActive());
		Assert.True(Starter.IsPlayingStartAnim());
		Transform menu = Shown(EndLevelMenu).transform;
		Assert.True(RunUntil(() => menu.Find("Completed").gameObject.activeSelf, 3f));
		Assert.False(Step("Tutorial_04.5").activeSelf);

		// Restarting the level leaves the finished tutorial hidden.
		Click(menu.Find("Completed/Buttons/Restart/HUD_menus_restart").gameObject);
		Assert.True(RunUntil(() => World.GetState() == World.State.Editing && Container.Clip == null, 2f));
		Assert.False(World.IsTutorialActive() || step1.activeSelf);
	}

	[Fact]
	public void RestartingFromThePauseMenuStartsAnActiveTutorialAgain()
	{
		Level1Tutorial();
		Begin();
		Click(Rom.transform.Find("HUD_barraplane_bola").gameObject);
		Click(Rom.transform.Find("HUD_barraplane_bola_pause").gameObject);
		Assert.True(Step("Tutorial_02").activeSelf);

		// The pause menu hides the tutorial; its Restart starts it again from the first step.
		Click(Shown(BotonMenu));
		Engine.Frames(30);
		Assert.True(Shown(IngameMenu).activeSelf);
		Assert.False(mTutorials.activeSelf);
		Click(MenuButton("HUD_menus_restart"));
		Assert.True(RunUntil(() => mTutorials.activeSelf, 1f));
		Assert.True(Step("Tutorial_01").activeSelf && World.IsTutorialActive());
		Assert.False(Step("Tutorial_02").activeSelf);
		Assert.Equal(World.State.Editing, World.GetState());
	}

	/// <summary>Level 5: a track button; 6 and 7: their hint (the other hint is the mistake); 14: a switcher.</summary>
	[Theory]
	[InlineData(5)]
	[InlineData(6)]
	[InlineData(7)]
	[InlineData(14)]
	public void OneStepTutorialEndsOnlyWhenItsObjectIsClicked(int _level)
	{
		string[] hints = { "ver_invalidos", "colocar_bien" };
		World.mNumComodinesShowError = World.mNumComodinesColocaBien = 2;
		Switcher switcher = AddSwitch(false);
		switcher.mSwitchValid = 1;
		GameObject cross = switcher.transform.Find("comodin_ficha_mal_colocada").gameObject;
		Tutorials("TutorialLevel" + _level, "Tutorial_01");
		if (_level == 5) foreach (string id in new[] { "ID_TUTORIAL_2_1_5", "ID_TUTORIAL_2_1_8" }) Label(mTutorials, "Tutorial_01/" + id).GetComponent<Text>().mTextID = id;
		Begin();

		Transform hud = Shown(Comodines).transform;
		GameObject target = _level == 5 ? Shown(HUD).transform.Find("Hud_color_circle_04").gameObject : (_level == 14 ? switcher.gameObject : hud.Find(hints[_level - 6]).gameObject);
		Click(_level == 6 || _level == 7 ? ScreenPoint(hud.Find(hints[7 - _level]).gameObject) : ScreenPoint(target) + new Vector3(0f, -60f, 0f));
		Assert.True(World.IsTutorialActive() && Step("Tutorial_01").activeSelf);
		Assert.Equal(new[] { 2, 2 }, new[] { World.Comodines.NumShowError, World.Comodines.NumColocaBien });

		// The hints wait for the press to end, so that it does not reach the board too.
		Press(ScreenPoint(target));
		Assert.Equal(_level == 6 || _level == 7, World.IsTutorialActive());
		Release();
		Assert.False(World.IsTutorialActive() || Step("Tutorial_01").activeSelf);
		Assert.Equal(new[] { _level == 6 ? 1 : 2, _level == 7 ? 1 : 2 }, new[] { World.Comodines.NumShowError, World.Comodines.NumColocaBien });
		bool[] done = { World.CircuitTrack == Circuit.SoundType.Rythm, cross.activeSelf, Container.Clip == Snare, switcher.IsValid() };
		Assert.Equal(new[] { 5, 6, 7, 14 }.Select(_l => _l == _level), done);
	}

	/// <summary>Level 9: hold the container Rythm_11; 17: the first nodes looper; then set its loops on the wheel.</summary>
	[Theory]
	[InlineData(9)]
	[InlineData(17)]
	public void HoldTutorialEndsOnceTheWheelChangesItsObjectsLoops(int _level)
	{
		Container.name = "Rythm_11";
		NodesLooper looper = AddLooper(2);
		Tutorials("TutorialLevel" + _level, "Tutorial_01");
		Begin();
		GameObject target = _level == 9 ? Container.gameObject : looper.gameObject;
		Func<int> loops = () => _level == 9 ? Container.LoopTimes : looper.LoopTimes;

		// A short hold is not the hold the step asks for, and its time does not count toward the next.
		Press(ScreenPoint(target));
		Engine.Frames(30);
		Release();
		Assert.True(World.IsTutorialActive() && Step("Tutorial_01").activeSelf);

		Press(ScreenPoint(target));
		Engine.Frames(20);
		Assert.Null(GameObject.Find("HUD_set_loop(Clone)"));
		Engine.Frames(25);
		GameObject wheel = GameObject.Find("HUD_set_loop(Clone)");
		Assert.True(wheel.activeSelf);
		Input.SetMousePosition(ScreenPoint(wheel.transform.Find("Parent02/Circulos_numeros/number").gameObject));
		Engine.Frames(2);
		Assert.Equal(2, loops());
		Assert.True(World.IsTutorialActive());
		Release();
		Assert.False(World.IsTutorialActive() || Step("Tutorial_01").activeSelf || wheel.activeSelf);
	}
}
