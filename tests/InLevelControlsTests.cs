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
		Assert.False(menu.activeSelf);
		Assert.True(RunUntil(() => menu.activeSelf, 0.5f));
		Assert.Equal(World.State.Paused, World.GetState());
		Assert.False(nodes.activeSelf);
		Assert.False(Shown(HUD).activeSelf);
		Assert.False(Heard(map));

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
		Assert.True(RunUntil(() => Number(hud, "numero_coloca_bien") == "1", 1f));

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
		Load();
		Click(Rom.transform.Find("HUD_barraplane_bola").gameObject);
		Assert.True(World.PlayingROM);
		Assert.True(Heard(Rom.mAudio));
		Assert.True(Shown(PlayMode).activeSelf);
		Assert.False(Shown(HUD).activeSelf);

		// A click on the timeline moves the song there, and the wires light up to that time.
		Bounds line = Rom.GetComponent<BoxCollider>().bounds;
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
		Engine.Frames(30);
		Assert.False(wheel.activeSelf);
		Assert.True(RunUntil(() => wheel.activeSelf, 0.5f));

		Input.SetMousePosition(ScreenPoint(wheel.transform.Find("Parent03/Circulos_numeros/number").gameObject));
		Engine.Frames(1);
		Release();
		Assert.False(wheel.activeSelf);
		Assert.Equal(3, Container.LoopTimes);
		Transform shown = Container.transform.Find("HUD_numero");
		Assert.True(shown.gameObject.activeSelf);
		Assert.Equal("3", shown.Find("Numero").GetComponent<TextMesh>().text);

		Click(Starter.gameObject);
		Assert.Equal(BackToBack(0f, "kick", "snare", "snare", "snare"), Samples(Core.Instance().SoundManager.ClipMixer.Clip));
	}

	[Fact]
	public void ClickingASwitcherSendsTheSignalDownItsNextExit()
	{
		Switcher switcher = AddSwitch();
		switcher.mSwitchValid = 1;
		Load();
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
		Click(hud.Find("Hud_color_circle_02").gameObject);
		Assert.Equal(Circuit.SoundType.Bass, World.CircuitTrack);
		Assert.True(World.LevelStatistics.TracksUsed);
		Assert.False(Container.TrackSwitchActive);
		Assert.False(WireIn.TrackSwitchActive);
		Assert.True(Starter.transform.Find("botones_play/play_bajo").gameObject.activeSelf);

		Click(Rom.transform.Find("HUD_barraplane_bola").gameObject);
		Assert.True(Heard(Rom.mAudio));
		Assert.Equal(BackToBack(0f, "kick"), Samples(Rom.mAudio));
		Click(Rom.transform.Find("HUD_barraplane_bola_pause").gameObject);

		Click(hud.Find("Hud_color_circle_01").gameObject);
		Assert.Equal(Circuit.SoundType.Complete, World.CircuitTrack);
		Assert.True(Container.TrackSwitchActive);
		Assert.Equal(BackToBack(1.5f, "hat").Length, Samples(Rom.mAudio).Length);
	}
}

/// <summary>
/// The tiny level with the parts of the in-level controls that the game looks up: the pause menu's
/// buttons, the hint buttons and their overlays, the flashing cross of each piece, the loops
/// wheel's number with a collider (the wheel copies it around a circle) and the fast-mode sounds.
/// </summary>
public abstract class InLevelScene : LevelScene
{
	protected InLevelScene()
	{
		// The menu is instantiated at (0, 5, 0): its buttons sit along the middle of the board.
		string[] buttons = { "HUD_menus_resume", "Resume game", "HUD_menus_restart", "Restart game", "HUD_menus_skip", "Skip level", "HUD_menus_main_menu", "Main menu" };
		for (int i = 0; i < buttons.Length; i += 2)
		{
			Node(IngameMenu, buttons[i], typeof(BoxCollider)).transform.localPosition = new Vector3(1.7f + i, 0f, -6f);
			Anim(Node(IngameMenu, buttons[i + 1]), 0.3f, "Pulsado_boton_texto");
		}

		// The hints HUD is instantiated at the right edge's offset.
		string[] hints = { "ver_invalidos", "colocar_bien" };
		for (int i = 0; i < hints.Length; ++i)
			Anim(Node(Comodines, hints[i], typeof(SphereCollider)), 0.3f, "pulsado").transform.localPosition = new Vector3(8f + i, 0f, -1f);
		foreach (string side in new[] { "right", "left" })
		{
			Node(Comodines, "comodin_" + side + "_pulsado");
			Anim(Node(Comodines, "red_circle_comodin_" + side), 0.3f, "pulsado");
		}
		Cross(Container.gameObject);

		GameObject number = Node(SetLoop, "Parent01/Circulos_numeros/number", typeof(SphereCollider));
		number.transform.localPosition = new Vector3(0f, 0f, 1f);
		number.GetComponent<SphereCollider>().radius = 0.3f;

		World.mFastModeStart = Tone("fast_start");
		World.mFastModeStop = Tone("fast_stop");
		World.mFastModeInA = Tone("fast_in_a");
		World.mFastModeInB = Tone("fast_in_b");
		World.mFastModeInC = Tone("fast_in_c");
		World.mFastModeInD = Tone("fast_in_d");
		World.mFastModeInE = Tone("fast_in_e");
	}

	/// <summary>The cross that flashes on a misplaced piece, hidden until then.</summary>
	protected void Cross(GameObject _piece)
	{
		Anim(Node(_piece, "comodin_ficha_mal_colocada"), 1f, "animacion_comodin_cruz").SetActive(false);
	}

	static AudioClip Tone(string _name)
	{
		return AudioClip.Create(_name, 44100, 2, 44100, false, false);
	}

	/// <summary>
	/// A switcher fed by a second wire from the Start (a main wire: its pieces are the bass layer's):
	/// its upper exit "ExitA" leads to a bass container, its lower exit "ExitB" ends in nothing.
	/// </summary>
	protected Switcher AddSwitch()
	{
		Switcher switcher = AddSwitcher("Switcher", 2.5f, -2.5f);
		Cross(switcher.gameObject);
		Connect(Starter, "SwitcherIn", switcher).mConnectedToMainWire = true;
		Connect(switcher, "ExitA", AddContainer("Bass", 4.5f, -2.2f, Circuit.SoundType.Bass, 3));
		Connect(switcher, "ExitB", null);
		return switcher;
	}

	/// <summary>
	/// A nodes looper over the container: its loop wire leaves the container and comes back to it
	/// (joined first, so it is the container's first exit) and holds the looper's count.
	/// </summary>
	protected NodesLooper AddLooper(int _validLoops)
	{
		Wire loop = Connect(Container, "Loop", Container);
		Container.mOutputPin.mConnectedPieces.Reverse();
		loop.mLoopTimes = 1;
		loop.mLoopTimesValid = _validLoops;
		GameObject go = Node(Root, "NodesLoopers/Looper", typeof(SphereCollider));
		go.transform.position = new Vector3(6.5f, 0f, -5.5f);
		Node(go, "circulo_piezas_loop", typeof(MeshRenderer));
		Anim(Node(go, "loop/circulo_piezas_loop_arrow", typeof(MeshRenderer)), 1f, "girar");
		Node(go, "Particles_bluecircle_roto_one_wave", typeof(ParticleEmitter));
		Label(go, "Numero");
		Cross(go);
		NodesLooper looper = go.AddComponent<NodesLooper>();
		looper.mFirstNode = looper.mLastNode = Container;
		looper.mFirstWire = loop;
		return looper;
	}

	/// <summary>Drags the snare into the container and presses play; gives the sound map heard.</summary>
	protected AudioClip PlaySnare()
	{
		Drag(Snare.gameObject, ScreenPoint(Container.gameObject));
		Click(Starter.gameObject);
		return Core.Instance().SoundManager.ClipMixer.Clip;
	}

	protected Wire Exit(string _name)
	{
		return Root.transform.Find("Wires/" + _name).GetComponent<Wire>();
	}

	/// <summary>How full a wire's energy bar is.</summary>
	protected static float Energy(Wire _wire)
	{
		return _wire.transform.Find("recta_energy_puntos").localScale.x;
	}

	/// <summary>How much a wire's energy bar fills in _frames frames.</summary>
	protected static float Progress(Wire _wire, int _frames)
	{
		float start = Energy(_wire);
		Engine.Frames(_frames);
		return Energy(_wire) - start;
	}

	/// <summary>The audio source playing _clip.</summary>
	protected static AudioSource Source(AudioClip _clip)
	{
		return ((AudioSource[])Object.FindObjectsOfType(typeof(AudioSource))).Single(_s => _s.clip == _clip && _s.isPlaying);
	}

	protected static string Number(Transform _hud, string _counter)
	{
		return _hud.Find(_counter + "/Numero").GetComponent<TextMesh>().text;
	}

	protected GameObject MenuButton(string _name)
	{
		return Shown(IngameMenu).transform.Find(_name).gameObject;
	}

	/// <summary>Escape opens the pause menu; waits until it has faded in.</summary>
	protected void OpenMenu()
	{
		Escape();
		Assert.True(RunUntil(() => Shown(IngameMenu).activeSelf, 0.5f));
		Engine.Frames(10);
	}

	protected static void Escape()
	{
		Input.SetKey(KeyCode.Escape, true);
		Engine.Frames(1);
		Input.SetKey(KeyCode.Escape, false);
		Engine.Frames(1);
	}
}
