using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The smallest level, built as a level scene holds it (no scene files exist): a camera looking
/// down on the board, the black fade, and "Circuit" (World, ClipsStorage) with the parents Circuit
/// looks up. In Nodes: Start, a wire, one rythm container, a wire, Stop and the ROM, their pins
/// joined as the level editor leaves them. Three clips: snare (rythm, the right one), hat (rythm,
/// two instances) and kick (bass), each with its shell; the prefabs Interface instantiates. Each
/// object gets only the children, components, colliders and animation states the game looks up.
/// The constructor builds it all inactive, as a scene before it loads: a test (or a later helper)
/// may change or add to it with Node, Anim and Label, then Load wakes it up and runs two frames.
/// Level tests derive from it; the static helpers drive the mouse like a player.
/// </summary>
public abstract class LevelScene : GameTest
{
	public readonly GameObject Root, Camera, Fade;
	public readonly World World;
	public readonly Starter Starter;
	public readonly Stop Stop;
	public readonly ClipContainer Container;
	public readonly Wire WireIn, WireOut;
	public readonly ROM Rom;
	public readonly Clip Snare, Hat, Kick;
	public readonly GameObject HUD, BotonMenu, Comodines, IngameMenu, EndLevelMenu, PlayMode, CapaEfectoPlay, SetLoop, ClipCounter;

	/// <summary>The song times: rythm and bass layers, no melody, and one sound heard only in the complete mix.</summary>
	public const string SongTimes = ".BASS [\n0: KICK\n]\n.RYTHM [\n0.25: SNARE*2 > HAT\n]\n.COMPLETE [\n1.5: HAT\n]\n";

	List<GameObject> mRoots = new List<GameObject>();
	HashSet<GameObject> mPrefabs = new HashSet<GameObject>();

	protected LevelScene()
	{
		Camera = NewRoot("Main Camera");
		Camera.AddComponent<Camera>().orthographicSize = 4f;
		Camera.AddComponent<ResolutionAdjuster>();
		Camera.transform.position = new Vector3(4.7f, 10f, -4f);
		Camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		Fade = NewRoot("menu_fade_negro");
		Fade.AddComponent<MeshRenderer>();
		Fade.AddComponent<Animation>();

		Root = NewRoot("Circuit");
		foreach (string parent in new[] { "Nodes", "Clips", "Effects", "Pins", "Puntos", "Wires", "NodesLoopers", "Cascaras", "Switchers" }) Node(Root, parent);
		ClipsStorage storage = Root.AddComponent<ClipsStorage>();
		foreach (string ogg in new[] { "kick", "snare", "hat" }) storage.mOGGFiles.Add(Ogg(ogg));
		World = Root.AddComponent<World>();
		World.mSongTimes = new TextAsset("times", System.Text.Encoding.UTF8.GetBytes(SongTimes));

		GameObject start = At(Node(Root, "Nodes/Start", typeof(SphereCollider)), 1.5f, -4f);
		Node(start, "circulo_piezas_stop_icon");
		Node(start, "Playmode_padre");
		foreach (string b in new[] { "play_blue_energy", "play_ritmo", "play_melodia", "play_bajo" }) Anim(Node(start, "botones_play/" + b), 1f, "Boton_play_scalado_loop");
		Starter = Pins(start.AddComponent<Starter>());
		Starter.mOGGAudio = "kick";

		GameObject stop = At(Node(Root, "Nodes/Stop", typeof(SphereCollider)), 8f, -4f);
		for (int i = 1; i <= 4; ++i) Anim(Node(stop, "circuito_tomatierra_0" + i), 0.2f, "toma");
		Node(stop, "icono_tomatierra");
		Stop = Pins(stop.AddComponent<Stop>());

		Container = AddContainer("Container", 4.7f, -4f, Circuit.SoundType.Rythm, 1);
		WireIn = Connect(Starter, "WireIn", Container);
		WireIn.mConnectedToMainWire = true;
		WireOut = Connect(Container, "WireOut", Stop);

		GameObject rom = At(Node(Root, "Nodes/ROM", typeof(BoxCollider)), 4.7f, -1f);
		Node(rom, "HUD_barraplane_linea");
		Node(rom, "HUD_barraplane_bola", typeof(SphereCollider));
		Node(rom, "HUD_barraplane_bola_pause", typeof(SphereCollider));
		Rom = rom.AddComponent<ROM>();

		Snare = AddClip("Snare", "snare", Circuit.SoundType.Rythm, 1);
		Hat = AddClip("Hat", "hat", Circuit.SoundType.Rythm, 2);
		Hat.mNumInstances = 2;
		Kick = AddClip("Kick", "kick", Circuit.SoundType.Bass, 3);

		HUD = World.mHUDPrefab = NewPrefab("Hud_layers");
		for (int i = 1; i <= 4; ++i)
		{
			GameObject button = Node(HUD, "Hud_color_circle_0" + i, typeof(SphereCollider));
			button.GetComponent<SphereCollider>().radius = 0.25f;
			button.transform.localPosition = new Vector3(0.6f * i, 0f, -0.6f);
			Anim(button, 0.2f, "despulsado_boton_layers", "pulsado_boton_layers");
			if (i > 1) Node(HUD, "Hud_color_circle_gris_0" + i);
		}
		foreach (string n in new[] { "Hud_color_layers", "Hud_plano_gradiente_1", "Hud_plano_gradiente_2" }) Node(HUD, n);

		BotonMenu = World.mHUDBotonMenu = NewPrefab("HUD_boton_menu");
		BotonMenu.AddComponent<SphereCollider>().radius = 0.3f;
		Anim(Node(BotonMenu, "HUD_boton_menu_texto_menu"), 0.3f, "pulsado");

		Comodines = World.mHUDComodinesPrefab = NewPrefab("HUD_comodines");
		foreach (string n in new[] { "ver_invalidos", "ver_invalidos_disabled", "colocar_bien", "colocar_bien_disabled" }) Node(Comodines, n);
		Label(Comodines, "numero_ver_invalidos/Numero");
		Label(Comodines, "numero_coloca_bien/Numero");

		IngameMenu = World.mHUDIngameMenu = NewPrefab("HUD_ingame_menu");
		Label(IngameMenu, "ingame_text_padre/name_level");
		Label(IngameMenu, "ingame_text_padre/numero_level");

		// Instantiated at (0, 5, 0): its buttons sit at the middle of the board.
		EndLevelMenu = World.mHUDEndLevelMenu = NewPrefab("HUD_end_level_menu");
		Anim(Node(EndLevelMenu, "Plancha"), 0.5f, "abrir");
		Node(EndLevelMenu, "Wrong");
		string[] buttons = { "MainMenu/HUD_menus_main_menu", "MainMenu/Main menu", "NextLevel/HUD_menus_next_level", "NextLevel/Next level", "Restart/HUD_menus_restart", "Restart/Restart game" };
		for (int i = 0; i < buttons.Length; i += 2)
		{
			Node(EndLevelMenu, "Completed/Buttons/" + buttons[i], typeof(BoxCollider)).transform.localPosition = new Vector3(3.7f + i / 2, 0f, -4f);
			Anim(Node(EndLevelMenu, "Completed/Buttons/" + buttons[i + 1]), 0.3f, "Pulsado_boton_texto");
		}

		PlayMode = World.mHUDPlayMode = NewPrefab("HUD_play_mode");
		Node(PlayMode, "Hud_color_layers");
		CapaEfectoPlay = World.mHUDCapaEfectoPlayPrefab = NewPrefab("HUD_capa_efecto_play");
		Anim(Node(CapaEfectoPlay, "Hud_capa_efecto_play"), 0.5f, "entrada_capa_efecto_play");
		SetLoop = World.mSetLoopInterfacePrefab = NewPrefab("HUD_set_loop");
		Anim(Node(SetLoop, "Parent01/Circulos_numeros"), 0.3f, "abrir");
		Anim(Label(SetLoop, "Parent01/Circulos_numeros/number"), 0.3f, "pulsado");
		ClipCounter = World.mClipCounterPrefab = NewPrefab("ClipCounter");
		Label(ClipCounter, "Numero");
		Node(ClipCounter, "Fondo");
		ClipCounter.AddComponent<ClipCounter>();
		World.mPuntoFinalEnergiaPrefab = NewPrefab("punto_final_energia");
	}

	/// <summary>Loads the level as the loading screen leaves it: Core exists with the level active; the scene wakes up and runs two frames.</summary>
	public void Load(int _activeLevel = 1)
	{
		Core.Create();
		Core.Instance().ActiveLevel = _activeLevel;
		foreach (GameObject root in mRoots) root.SetActive(true);
		Engine.Frames(2);
	}

	// ---- building

	/// <summary>The object at _path under _parent, made where missing (in the scene, or in a prefab when _parent belongs to one), with the components added.</summary>
	public GameObject Node(GameObject _parent, string _path, params Type[] _components)
	{
		GameObject go = _parent;
		foreach (string name in _path.Split('/'))
		{
			Transform t = go.transform.Find(name);
			if (t == null)
			{
				t = (mPrefabs.Contains(go.transform.root.gameObject) ? Engine.CreatePrefab(name) : new GameObject(name)).transform;
				t.parent = go.transform;
				t.localPosition = Vector3.zero;
				t.localRotation = Quaternion.identity;
				t.localScale = Vector3.one;
			}
			go = t.gameObject;
		}
		foreach (Type c in _components) go.AddComponent(c);
		return go;
	}

	/// <summary>A Text (with its TextMesh and renderer) at _path.</summary>
	public GameObject Label(GameObject _parent, string _path)
	{
		return Node(_parent, _path, typeof(TextMesh), typeof(MeshRenderer), typeof(Text));
	}

	/// <summary>Animation states of _length seconds on _go; the first one is its default clip.</summary>
	public static GameObject Anim(GameObject _go, float _length, params string[] _states)
	{
		Animation a = _go.GetComponent<Animation>() ?? _go.AddComponent<Animation>();
		foreach (string s in _states) a.AddClip(new AnimationClip { length = _length }, s);
		return _go;
	}

	public GameObject NewRoot(string _name)
	{
		GameObject go = new GameObject(_name);
		go.SetActive(false);
		mRoots.Add(go);
		return go;
	}

	public GameObject NewPrefab(string _name)
	{
		GameObject go = Engine.CreatePrefab(_name);
		mPrefabs.Add(go);
		return go;
	}

	static GameObject At(GameObject _go, float _x, float _z)
	{
		_go.transform.position = new Vector3(_x, 0f, _z);
		return _go;
	}

	/// <summary>Every node has an input and an output pin, under Circuit/Pins.</summary>
	T Pins<T>(T _piece) where T : Piece
	{
		_piece.mInputPin = Node(Root, "Pins/" + _piece.name + "_in", typeof(Pin)).GetComponent<Pin>();
		_piece.mOutputPin = Node(Root, "Pins/" + _piece.name + "_out", typeof(Pin)).GetComponent<Pin>();
		_piece.mInputPin.mOwner = _piece.mOutputPin.mOwner = _piece;
		_piece.mInputPin.mIsInput = true;
		return _piece;
	}

	/// <summary>
	/// A straight wire with a wire connector at each end: it leaves _from's output pin and enters
	/// _to's input pin; with no _to it ends, one unit to the right, in nothing.
	/// </summary>
	public Wire Connect(Piece _from, string _name, Piece _to)
	{
		Vector3 a = _from.transform.position + new Vector3(0.5f, 0f, 0f);
		Vector3 b = _to == null ? a + Vector3.right : _to.transform.position - new Vector3(0.5f, 0f, 0f);
		GameObject go = Node(Root, "Wires/" + _name);
		go.transform.position = (a + b) * 0.5f;
		Node(go, "recta_energy_puntos", typeof(MeshRenderer));
		Node(go, "recta_negra_puntos", typeof(MeshRenderer));
		Wire wire = go.AddComponent<Wire>();
		wire.mStartPosition = wire.mInitialConnectionToWire = a;
		wire.mEndPosition = b;
		wire.mStartWireConnector = Connector(_name + "_start", a);
		wire.mEndWireConnector = Connector(_name + "_end", b);
		wire.mInputPin = _from.mOutputPin;
		_from.mOutputPin.mConnectedPieces.Add(wire);
		if (_to == null) return wire;
		wire.mOutputPin = _to.mInputPin;
		_to.mInputPin.mConnectedPieces.Add(wire);
		return wire;
	}

	WireConnector Connector(string _name, Vector3 _at)
	{
		GameObject go = Node(Root, "Puntos/" + _name);
		go.transform.position = _at;
		Node(go, "punto_rectas_energy", typeof(MeshRenderer));
		Node(go, "punto_rectas", typeof(MeshRenderer));
		return go.AddComponent<WireConnector>();
	}

	public ClipContainer AddContainer(string _name, float _x, float _z, Circuit.SoundType _type, int _clipValid)
	{
		GameObject go = At(Node(Root, "Nodes/" + _name, typeof(SphereCollider)), _x, _z);
		Node(go, "Particles_encajado", typeof(ParticleEmitter));
		Node(go, "Particles_energia", typeof(ParticleEmitter));
		Node(go, "comodin_ficha_mal_colocada");
		Label(go, "HUD_numero/Numero");
		Node(go, "Barra_loop/azul_pieza_loop", typeof(MeshFilter));
		foreach (string n in new[] { "loop/recta_01", "loop/recta_02", "loop/punto_recta", "circulo_piezas_forma" }) Node(go, n, typeof(MeshRenderer));
		ClipContainer container = Pins(go.AddComponent<ClipContainer>());
		container.mType = _type;
		container.mClipValid = _clipValid;
		return container;
	}

	/// <summary>A switcher in Nodes: its exits are the wires Connect leads from it.</summary>
	public Switcher AddSwitcher(string _name, float _x, float _z)
	{
		GameObject go = At(Node(Root, "Nodes/" + _name, typeof(SphereCollider)), _x, _z);
		foreach (string n in new[] { "loop/recta_entrada", "loop/recta_salida", "loop/punto_recta", "circulo_piezas_forma" }) Node(go, n, typeof(MeshRenderer));
		Node(go, "circle_switcher");
		Node(go, "comodin_ficha_mal_colocada");
		return Pins(go.AddComponent<Switcher>());
	}

	/// <summary>A loose clip playing _ogg, with its shell; World lays the clips out along the tray.</summary>
	public Clip AddClip(string _name, string _ogg, Circuit.SoundType _type, int _idx)
	{
		GameObject go = Node(Root, "Clips/" + _name, typeof(BoxCollider));
		Anim(Node(go, "Parent"), 0.3f, "soltado");
		Node(go, "Parent/Glow_clip", typeof(MeshRenderer));
		string glow = _type == Circuit.SoundType.Bass ? "bajo" : (_type == Circuit.SoundType.Rythm ? "ritmo" : "melodia");
		Anim(Node(go, "Parent/circuits_piezas_" + glow + "_glow"), 0.3f, "Glow_animacion_soltado");
		Node(go, "Parent/Particles_encajado", typeof(ParticleEmitter));
		Node(go, "Parent/Particles_desplazamiento", typeof(ParticleEmitter));
		Clip clip = go.AddComponent<Clip>();
		clip.mType = _type;
		clip.mClipIdx = _idx;
		clip.mOGGAudios.Add(_ogg);
		clip.mCarcasa = Node(Root, "Cascaras/" + _name);
		return clip;
	}

	// ---- playing

	/// <summary>All of a clip's data; a streamed clip (a ClipMixer's) pulls it from its reader.</summary>
	public static float[] Samples(AudioClip _clip)
	{
		float[] data = new float[_clip.samples * _clip.channels];
		_clip.GetData(data, 0);
		return data;
	}

	/// <summary>Whether an audio source of the scene is playing _clip.</summary>
	public static bool Heard(AudioClip _clip)
	{
		foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType(typeof(AudioSource))) if (source.clip == _clip && source.isPlaying) return true;
		return false;
	}

	/// <summary>The committed OGG files, decoded by the game, played back to back from _start seconds on.</summary>
	public static float[] BackToBack(float _start, params string[] _oggs)
	{
		List<float> data = new List<float>(new float[(int)(_start * 44100f) * 2]);
		foreach (string ogg in _oggs) data.AddRange(NativeUtils.DecodeOGG(Ogg(ogg)));
		return data.ToArray();
	}

	/// <summary>The copy of _prefab that Interface put under the World.</summary>
	public GameObject Shown(GameObject _prefab)
	{
		return Root.transform.Find(_prefab.name + "(Clone)").gameObject;
	}

	public static Vector3 ScreenPoint(GameObject _go)
	{
		return UnityEngine.Camera.main.WorldToScreenPoint(_go.transform.position);
	}

	public static Vector3 ScreenPoint(float _x, float _z)
	{
		return UnityEngine.Camera.main.WorldToScreenPoint(new Vector3(_x, 0f, _z));
	}

	/// <summary>Mouse down at _at: the press frame and one frame held.</summary>
	public static void Press(Vector3 _at)
	{
		Input.SetMousePosition(_at);
		Input.SetMouseButton(0, true);
		Engine.Frames(2);
	}

	public static void Release()
	{
		Input.SetMouseButton(0, false);
		Engine.Frames(1);
	}

	public static void Click(GameObject _go)
	{
		Click(ScreenPoint(_go));
	}

	public static void Click(Vector3 _at)
	{
		Press(_at);
		Release();
	}

	/// <summary>Presses on _go, moves the mouse to _to while held, and lets go there.</summary>
	public static void Drag(GameObject _go, Vector3 _to)
	{
		Press(ScreenPoint(_go));
		Engine.Frames(1);
		Input.SetMousePosition(_to);
		Engine.Frames(2);
		Release();
	}

	/// <summary>Drags _clip into the container and plays the circuit until the end-level menu shows _screen ("Completed" or "Wrong").</summary>
	public Transform PlayToEndMenu(Clip _clip, string _screen)
	{
		Drag(_clip.gameObject, ScreenPoint(Container.gameObject));
		Click(Starter.gameObject);
		Transform menu = Shown(EndLevelMenu).transform;
		Assert.True(RunUntil(() => menu.Find(_screen).gameObject.activeSelf, 3f));
		return menu;
	}

	/// <summary>Runs frames until _done holds, for at most _seconds; says whether it holds.</summary>
	public static bool RunUntil(Func<bool> _done, float _seconds)
	{
		for (int i = 0; i < _seconds * 60f && !_done(); ++i) Engine.Frames(1);
		return _done();
	}
}
