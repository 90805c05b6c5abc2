using System.Linq;
using UnityEngine;
using Xunit;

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
	/// Without _bass, neither a main wire nor a bass container: a hint has only the Container to fill.
	/// </summary>
	protected Switcher AddSwitch(bool _bass = true)
	{
		Switcher switcher = AddSwitcher("Switcher", 2.5f, -2.5f);
		Cross(switcher.gameObject);
		Connect(Starter, "SwitcherIn", switcher).mConnectedToMainWire = _bass;
		Connect(switcher, "ExitA", _bass ? AddContainer("Bass", 4.5f, -2.2f, Circuit.SoundType.Bass, 3) : null);
		Connect(switcher, "ExitB", null);
		return switcher;
	}

	/// <summary>
	/// A nodes looper over the container: its loop wire leaves the container and comes back to it
	/// (joined first, so it is the container's first exit) and holds the looper's count. Named as a
	/// scene names its first looper (level 17's tutorial looks it up by that path).
	/// </summary>
	protected NodesLooper AddLooper(int _validLoops)
	{
		Wire loop = Connect(Container, "Loop", Container);
		Container.mOutputPin.mConnectedPieces.Reverse();
		loop.mLoopTimes = 1;
		loop.mLoopTimesValid = _validLoops;
		GameObject go = Node(Root, "NodesLoopers/NodesLooper_0", typeof(SphereCollider));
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
