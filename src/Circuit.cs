/*
 * Gathers a level's circuit from the scene: named parent transforms, plus every clip, wire, piece,
 * switcher and connector found by type. From a times text it parses the bass, melody and rhythm
 * sections into one ClipMixer per track, and every sound also goes into a complete mixer that
 * feeds the ROM. On its first update it follows the wires joined to the main wire and sorts the
 * reachable pieces into per-track lists. ActivateTrack later uses those lists to switch pieces on
 * or off. OnAction passes circuit-wide actions to clips and pieces, and on Reset it resets
 * switchers in hierarchy order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class Circuit {
	// piezas
	private Starter mStarter;
	private Stop mStop;
	
	private List<Clip> mClips = new List<Clip>();
	private List<ClipContainer> mClipContainers = new List<ClipContainer>();
	private ROM mROM;
	private List<NodesLooper> mNodesLoopers = new List<NodesLooper>();
	private List<Wire> mWires = new List<Wire>();
	private List<Switcher> mSwitchers = new List<Switcher>();
	private List<Piece> mPieces = new List<Piece>();
	private List<WireConnector> mWireConnectors = new List<WireConnector>();
	private List<GameObject> mCascaras = new List<GameObject>();
	
	/// <summary>
	/// Indexed by (int)SoundType, so Bass is 0, Melody 1, Rythm 2 and Complete 3. Entries stay null
	/// when no times text or ROM is present, or when a section is missing.
	/// </summary>
	private ClipMixer[] mTrackClips = new ClipMixer[4];    // los tracks: ultimo el que lleva todos los sonidos
	
	private List<Piece>	mBassTrackPieces = new List<Piece>();
	private List<Piece>	mMelodyTrackPieces = new List<Piece>();
	private List<Piece>	mRythmTrackPieces = new List<Piece>();
	
	// parents
	private GameObject	mCircuitParent;
	private Transform	mNodesParent;
	private Transform	mClipsParent;
	private Transform	mEffectsParent;
	private Transform	mPinsParent;
	private Transform	mPuntosParent;
	private Transform	mWiresParent;
	private Transform	mNodesLoopersParent;
	private Transform	mCascarasParent;
	private Transform	mSwitchersParent;

	// el fondo de formas (son opacas y se ven de fondo cuando llegas cerca a una x)
	private List<GameObject> mFormasBackground = new List<GameObject>();
	private List<GameObject> mEfectosLuzIngame = new List<GameObject>();

	/// <summary>
	/// The first four values double as indexes into mTrackClips and into the section names read by
	/// BuildTracks.
	/// </summary>
	public enum SoundType {
		Bass,
		Melody,
		Rythm,
		Complete,
		PLAY,
		Count,
		Invalid
	}

	public Circuit(TextAsset _times, ClipsStorage _cs) {

		mCircuitParent = GameObject.Find("Circuit");
		mStarter = GameObject.Find("Circuit/Nodes/Start").GetComponent<Starter>();
		mStop = GameObject.Find("Circuit/Nodes/Stop").GetComponent<Stop>();
		
		// crear los parents
		mNodesParent = mCircuitParent.transform.Find("Nodes");
		mClipsParent = mCircuitParent.transform.Find("Clips");
		mEffectsParent = mCircuitParent.transform.Find("Effects");
		mPinsParent = mCircuitParent.transform.Find("Pins");
		mPuntosParent = mCircuitParent.transform.Find("Puntos");
		mWiresParent = mCircuitParent.transform.Find("Wires");
		mNodesLoopersParent = mCircuitParent.transform.Find("NodesLoopers");
		mCascarasParent = mCircuitParent.transform.Find("Cascaras");
		mSwitchersParent = mCircuitParent.transform.Find("Switchers");
		
		// Direct children only; this list keeps its contents for the whole life of the circuit.
		foreach (Transform c in mCascarasParent.transform) {
			mCascaras.Add(c.gameObject);
		}
		
		// creamos el fondo de formas
		GameObject formasBackgroundGO = GameObject.Find("Formas Background");
		if(formasBackgroundGO != null) {
			foreach(Transform t in formasBackgroundGO.transform) {
				// formas
				mFormasBackground.Add( t.Find("forma_01").gameObject );	
			}	
		}

		GameObject romObject = GameObject.Find("Circuit/Nodes/ROM");
		
		if (romObject != null) {
			mROM = romObject.GetComponent<ROM>();
		}
		
		Object[] clips = GameObject.FindObjectsOfType(typeof(Clip)); 
		Object[] containers = GameObject.FindObjectsOfType(typeof(ClipContainer)); 
		Object[] wires = GameObject.FindObjectsOfType(typeof(Wire));
		Object[] pieces = GameObject.FindObjectsOfType(typeof(Piece));
		Object[] nodesLoopers = GameObject.FindObjectsOfType(typeof(NodesLooper));
		Object[] switchers = GameObject.FindObjectsOfType(typeof(Switcher));
		Object[] wcs = GameObject.FindObjectsOfType(typeof(WireConnector));
		
		mClips.AddRange(clips as Clip[]); 
		mClipContainers.AddRange(containers as ClipContainer[]);
		mWires.AddRange(wires as Wire[]);
		mPieces.AddRange(pieces as Piece[]);
		mNodesLoopers.AddRange(nodesLoopers as NodesLooper[]);
		mSwitchers.AddRange(switchers as Switcher[]);
		mWireConnectors.AddRange(wcs as WireConnector[]);
		
		// crear clips
		if (_times != null && mROM != null) {
			// The complete mixer must exist before BuildTracks runs, because BuildTrack adds every
			// parsed sound into it.
			mTrackClips[(int)SoundType.Complete] = new ClipMixer();
			
			BuildTracks(_times, _cs);
			
			// Reading Clip builds the streamed AudioClip at this point.
			mROM.mAudio = mTrackClips[(int)SoundType.Complete].Clip;			// track 3 es el que lleva todos los sonidos juntos
		}
	}
	
	/// <summary>
	/// Must run after the scene is set up, because it reads the spawned HUD object and the wire
	/// connections.
	/// </summary>
	public void OnFirstUpdate() {
		
		// efectos ingame
		Transform efectosLuzIngame = mCircuitParent.transform.Find("Hud_layers(Clone)/Efectos_luz_ingame");	
		
		if(efectosLuzIngame != null) {
			for(int i=0; i<efectosLuzIngame.childCount; i++) {
				// Each light effect child is expected to contain this nested glow object.
				mEfectosLuzIngame.Add(efectosLuzIngame.GetChild(i).Find("Brillo_glow_pause/circulo_piezas_grande_glow").gameObject);	
			}
		}
		
		// initial sounds
		GetInitialSoundsWires();
		
		mStarter.SaveRomTimes(0, 0);
	}
		
	public void AddClip(Clip _clip) {
		// Keeps the list free of duplicates.
		if (mClips.Contains(_clip)) {
			return;
		}
		
		mClips.Add(_clip);
	}
	
	public GameObject ObjectParent {
		get { return mCircuitParent; }
	}
	
	public Starter Starter {
		get { return mStarter; }
	}
	public Stop Stop {
		get { return mStop; }
	}
	
	public List<GameObject> FormasBackground {
		get { return mFormasBackground; }
	}
	
	public List<GameObject> EfectosLuzIngame {
		get { return mEfectosLuzIngame; }
	}
	
	public List<Clip> Clips {
		get { return mClips; }
	}
	
	public Transform ClipsParent {
		get { return mClipsParent; }
	}
	
	public List<GameObject> Cascaras {
		get { return mCascaras; }
	}
	
	public Transform CascarasParent {
		get { return mCascarasParent; }
	}
	
	/// <summary>
	/// Returns the first clip with this index that sits in no container, or null if there is none.
	/// </summary>
	public Clip GetUnusedClipByIdx(int _idx) {
		foreach (Clip c in mClips) {
			if (c.Container == null && c.ClipIdx == _idx) {
				return c;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Returns the first match whether or not the clip is in a container.
	/// </summary>
	public Clip GetClipByIdx(int _idx) {
		foreach (Clip c in mClips) {
			if (c.ClipIdx == _idx) {
				return c;
			}
		}
		
		return null;
	}
	
	public List<ClipContainer> ClipContainers {
		get { return mClipContainers; }
	}
	
	public Transform NodesParent {
		get { return mNodesParent; }
	}
	
	public List<Wire> Wires {
		get { return mWires; }
	}
	
	public Transform WiresParent {
		get { return mWiresParent; }
	}
	
	public List<Switcher> Switchers {
		get { return mSwitchers; }
	}
	
	public Transform SwitchersParent {
		get { return mSwitchersParent; }
	}
	
	public List<WireConnector> WireConnectors {
		get { return mWireConnectors; }
	}
	
	public Transform WireConnectorsParent {
		get { return mPuntosParent; }
	}
	
	public List<NodesLooper> NodesLoopers {
		get { return mNodesLoopers; }
	}
	
	public Transform NodesLoopersParent {
		get { return mNodesLoopersParent; }
	}
	
	public ROM ROM {
		get { return mROM; }
	}
	
	public AudioClip MelodyClip {
		get { return (mTrackClips[(int)SoundType.Melody] != null ? mTrackClips[(int)SoundType.Melody].Clip : null); }
	}
	
	public AudioClip BassClip {
		get { return (mTrackClips[(int)SoundType.Bass] != null ? mTrackClips[(int)SoundType.Bass].Clip : null); }
	}
	
	public AudioClip RythmClip {
		get { return (mTrackClips[(int)SoundType.Rythm] != null ? mTrackClips[(int)SoundType.Rythm].Clip : null); }
	}
	
	/// <summary>
	/// Needs the mixer for _st to exist. Complete always exists when a ROM and times text were
	/// given, but the others exist only if their section was present.
	/// </summary>
	public void ChangeROMTrack(SoundType _st) {
		mROM.mAudio = mTrackClips[(int) _st].Clip;
	}

	public void ActivateTrack(SoundType _st) {
		// Complete turns on all three piece lists. Bass, Melody or Rythm turns on only its own
		// list and turns the others off. Any other value turns off all three lists.
		bool complete = (_st == SoundType.Complete);
		bool bass = (_st == SoundType.Bass);
		bool melody = (_st == SoundType.Melody);
		bool rythm = (_st == SoundType.Rythm);
		
		// track logros
		if (!complete) {
			// Any choice other than Complete is recorded in the level statistics.
			World.Instance().LevelStatistics.TracksUsed = true;
		}
		
		foreach (Piece p in mBassTrackPieces) {
			p.OnTrackSwitch(complete || bass);
		}
		
		foreach (Piece p in mMelodyTrackPieces) {
			p.OnTrackSwitch(complete || melody);
		}
		
		foreach (Piece p in mRythmTrackPieces) {
			p.OnTrackSwitch(complete || rythm);
		}

		// texture de energia
		foreach(Wire w in mWires) {
			w.ChangeEnergyTextureTo(_st);
		}
		
		foreach(WireConnector w in mWireConnectors) {
			w.ChangeEnergyTextureTo(_st);
		}
	}
	
	public void ShowInEndMenu(bool _show) {
		ShowInEndMenuNodesAndClips(_show);
		ShowInEndMenuCascaras(_show);
		// Clips and shells are hidden or shown, but the ROM is activated or deactivated together
		// with them.
		mROM.gameObject.SetActive(_show);					// si no lo activo después no me habla y no va el sonido!
	}
	
	public void Show(bool _show) {
		// Each parent may be null when its child object is missing under the circuit root.
		if (mNodesParent != null) {
			mNodesParent.gameObject.SetActive(_show);
		}
		
		if (mClipsParent != null) {
			mClipsParent.gameObject.SetActive(_show);
		}
		
		if (mEffectsParent != null) {
			mEffectsParent.gameObject.SetActive(_show);
		}
		
		if (mPinsParent != null) {
			mPinsParent.gameObject.SetActive(_show);
		}
		
		if (mPuntosParent != null) {
			mPuntosParent.gameObject.SetActive(_show);
		}
		
		if (mWiresParent != null) {
			mWiresParent.gameObject.SetActive(_show);
		}
		
		if (mNodesLoopersParent != null) {
			mNodesLoopersParent.gameObject.SetActive(_show);
		}
		
		if (mCascarasParent != null) {
			mCascarasParent.gameObject.SetActive(_show);
		}
	}

	/// <summary>
	/// Clips are handled first, by action. Then each piece gets the action with _param. On Reset,
	/// switchers are held back and handled last.
	/// </summary>
	public void OnAction(Action _action, float _param = 0f) {		
		switch(_action) {
		case Action.RomPlay:
			foreach(Clip c in mClips) {
				c.Show(false);
				c.mCarcasa.SetActive(false);
			}
			break;
		case Action.RomPlayStopped:
			foreach(Clip c in mClips) {
				c.Show(true);
				c.mCarcasa.SetActive(true);
			}
			break;
		case Action.Reset:
			// clips
			foreach(Clip c in mClips) {	
				c.ShowGlow(false);
		
				// posicion inicial
				c.InitialPosition = c.StarterPosition;
				c.GoToInitialPosition(true);
				c.ResetClipCounter();
				
				// The link is cleared on both sides so the container no longer holds this clip.
				if(c.Container != null) {
					c.Container.Clip = null;	// estaban en un clip container, ya no
				}
			}
			break;
		}
		
		// piezas
		// Switchers
		List<Switcher> switchers = new List<Switcher>();
		
		foreach(Piece p in mPieces) {
			if(_action == Action.Reset && p is Switcher) {
				switchers.Add(p as Switcher);
			}
			else {
                p.OnCircuitAction(_action, _param);
			}
		}
		
		// sorteamos los switchers por orden de jerarquia para que se reseteen en orden de jerarquia
		if(_action == Action.Reset && switchers.Count > 0) {
			// The list is sorted ascending by mSwitcherHierarchy and walked from the end, so the
			// highest hierarchy value resets first. These calls do not pass _param.
			switchers.Sort(delegate(Switcher p1, Switcher p2) { return p1.mSwitcherHierarchy.CompareTo(p2.mSwitcherHierarchy); });
			
			for(int i=switchers.Count-1; i>=0; i--) {
				switchers[i].OnCircuitAction(_action);
			}	
		}
	}

	// --
	
	private void BuildTracks(TextAsset _times, ClipsStorage _cs) {
		// pillamos el puntero y seguimos desde donde lo dejamos
		string text = _times.text.ToUpper();
		int endIdx = 0;
		
		// leemos hasta que no hay mas
		string[] tracks = { ".BASS", ".MELODY", ".RYTHM", ".COMPLETE" };

		// The order of the tracks array matches SoundType, so i is also the mixer index. Each pass
		// cuts text at endIdx, and when a section is not found endIdx stays 0 and text is left
		// unchanged.
		for (int i = 0; i < tracks.Length; ++i) {
			string track = GetTimesModule(text, tracks[i], out endIdx);
			
			if (track != null) {
				ClipMixer cm = null;

				// The complete section has no mixer of its own. It passes null and its sounds go
				// only into the complete mixer.
				if (i != (int)SoundType.Complete) {
					cm = new ClipMixer();
				}

				BuildTrack(_cs, track, ref cm, (i == (int)SoundType.Complete));
				
				if (cm != null) {
					mTrackClips[i] = cm;
				}
			}
				
			text = text.Substring(endIdx, text.Length - endIdx);
		}
	}
	
	private void BuildTrack(ClipsStorage _cs, string _module, ref ClipMixer _cm, bool _addJustToComplete = false) {
		// One line per cue, in the form "time: name > name*count > name". Lines of one character
		// or less, and lines without ':', are skipped.
		string[] lines = _module.Split('\n');
		
		foreach (string line in lines) {
			if (line.Length <= 1) {
				continue;
			}
			
			if (line.IndexOf(':') == -1) {
				continue;				
			}
			
			string arrange = line;

			int nextStart;
			
			// The time before ':' is parsed with the invariant culture, so '.' is always the
			// decimal separator. nextStart then points just past the ':'.
			float timeToPlay = float.Parse(GetWord(arrange, ":", 0, out nextStart), CultureInfo.InvariantCulture.NumberFormat);
			bool lastWord = false;
			
			while (!lastWord) {
				int repeat = 1;
				int mulIdx = arrange.IndexOf('*');
				int greaterIdx = arrange.IndexOf('>');
				string currentWord = "";
				
				if (mulIdx != -1) {
					// A '*' counts as a repeat marker only if it comes before the next '>' or
					// there is no '>' left.
					if (greaterIdx == -1 || mulIdx < greaterIdx) {
						currentWord = GetWord(arrange, "*", nextStart, out nextStart, false);
					}
				}

				if (currentWord != "") {
					// Trace for "1.5:KICK*2>SNARE": the first word is KICK with repeat 2, and
					// arrange becomes "SNARE". The next pass finds no '>' (so GetWord returns ""),
					// and it reads SNARE up to the end and stops.
					repeat = int.Parse(GetWord(arrange, ">\n", nextStart, out nextStart));					// leemos hasta > o salto de linea
					
					if (greaterIdx == -1) {
						lastWord = true;
					}
					else {
						arrange = arrange.Substring(greaterIdx + 1, arrange.Length - greaterIdx - 1);	// eliminamos hasta el primer > y repetimos el loop
						nextStart = 0;
					}
				}
				else {
					currentWord = GetWord(arrange, ">", nextStart, out nextStart, false);							// leemos hasta >
				
					if (currentWord != "") {
						arrange = arrange.Substring(greaterIdx + 1, arrange.Length - greaterIdx - 1);	// eliminamos hasta el primer > y repetimos el loop
						nextStart = 0;
					}
					else {
						lastWord = true; 
						currentWord = GetWord(arrange, "\n", nextStart, out nextStart);					// leemos el resto hasta salto de linea
					}
				}
				
				currentWord = currentWord.Trim();
	
				// Repeats and later words play back to back, because each sound moves the time on
				// by its length. With KICK lasting 0.5 s, the trace above places KICK at 1.5 and
				// 2.0 and SNARE at 2.5.
				for (int i = 0; i < repeat; ++i) {
					// audio
					AudioBuffer ab = _cs.GetAudioBuffer(currentWord);
					
					if (ab == null) {
						Debug.Log("Error!! audio clip " + currentWord + " no encontrado en un Clip del nivel");
						// A missing sound is skipped without moving the time forward, so the next
						// sound takes its slot.
						continue;
					}
										
					// meter el audio en la melodia actual
					if (!_addJustToComplete) {
						_cm.AddAudioBuffer(ab, timeToPlay, true);
					}
										
					// y siempre en la complete
					mTrackClips[(int)SoundType.Complete].AddAudioBuffer(ab, timeToPlay, true);
					
					timeToPlay += ab.Length;
				}
			}
		} // lins
	}
	
	/// <summary>
	/// Collects characters from _start until any character of _ender is met, and sets _end just
	/// past that ender. For "1.5:KICK" with ":" it returns "1.5" with _end 4. If no ender is found,
	/// it returns the rest of the text with _end at its length when _endLineValid is true;
	/// otherwise it returns "" with _end reset to _start.
	/// </summary>
	private string GetWord(string _text, string _ender, int _start, out int _end, bool _endLineValid = true) {
		string word = "";
		bool validEnder = false;
		_end = _start;
		
		for (int i = _start; i < _text.Length; ++i) {
			for (int e = 0; e < _ender.Length; ++e) {
				if (_text[i] == _ender[e]) {
					validEnder = true;
					_end++;
					break;
				}
			}
			
			if (validEnder) {
				break;
			}
			
			word += _text[i];
			_end++;
		}
		
		if (!validEnder && !_endLineValid) {
			_end = _start;
			return "";
		}
		
		return word;
	}
	
	private string GetTimesModule(string _text, string _module, out int _endIdx) {
		_endIdx = 0;
		int index = _text.IndexOf(_module);
		
		if (index != -1) {
			// Returns the text between the first '[' after the section name and the next ']'.
			// _endIdx, however, is measured from the first ']' in the whole text.
			int start = _text.IndexOf("[", index);
			_endIdx = _text.IndexOf("]") + 1;
			
			return _text.Substring(start + 1, _text.IndexOf("]", index) - start - 1);
		}
		
		// A missing section yields null with _endIdx 0.
		return null;
	}
	
	private void GetInitialSoundsWires() {
		foreach (Wire w in mWires) {
			// Only wires marked as joined to the main wire start a search. The container at the
			// end of the wire decides which track list gets the pieces.
			if (w.mConnectedToMainWire) {
				switch (w.GetEndedClipContainer().mType) {
				case SoundType.Bass:
					AddAllPieces(w, ref mBassTrackPieces);
                    break;
				case SoundType.Melody:
					AddAllPieces(w, ref mMelodyTrackPieces);
                    break;
				case SoundType.Rythm:
					AddAllPieces(w, ref mRythmTrackPieces);
                    break;
				default:
					Debug.Log("Error! tipo desconocido");
					break;
				}
			}
		}	
	}
	
	/// <summary>
	/// Walks depth first through wires, their connectors, the owner of each output pin and that
	/// owner's connected pieces, and through wire connections. The Contains check at entry stops
	/// the walk from looping around cycles of wires. Connectors and pin owners are added without
	/// that check.
	/// </summary>
	private void AddAllPieces(Piece _p, ref List<Piece> _pieces) {
		if (_pieces.Contains(_p)) {
			return;
		}
		
		_pieces.Add(_p);

		if (_p is Wire) {
			Wire wOwner = _p as Wire;

			/** añadir tambien los wire connectors que tiene conectados */
			if (wOwner.mStartWireConnector != null) {
				_pieces.Add(wOwner.mStartWireConnector);
			}
			
			if (wOwner.mEndWireConnector != null) {
				_pieces.Add(wOwner.mEndWireConnector);
			}

			// los dos pines del cable		
			if (wOwner.OutputPin != null) {
				_pieces.Add(wOwner.OutputPin.mOwner);
				
				foreach (Piece out_p in wOwner.OutputPin.mOwner.OutputPin.mConnectedPieces) {
					AddAllPieces(out_p, ref _pieces);
				}
			}
			
			// todas sus conexiones
			foreach (Wire w in wOwner.mConnections) {
				AddAllPieces(w, ref _pieces);
			}
		}		
	}
	
	// solo nodes & clips (se quedan los switchers, sale el ring(cascaras & wires)
	private void ShowInEndMenuNodesAndClips(bool _show) {
		if (mClipsParent != null) {			
			foreach (Transform t in mClipsParent) {
				if (t.GetComponent<Clip>() == null) {
					continue;
				}
				
				// Clips held in a container stay as they are; only loose clips are shown or
				// hidden.
				if(t.GetComponent<Clip>().Container == null) {
					t.gameObject.SetActive(_show);	
				}
				
			}
		}
	}
	
	private void ShowInEndMenuCascaras(bool _show) { 
		if(mCascarasParent != null) {					
			mCascarasParent.gameObject.SetActive(_show);	 // activa directamente los hijos				
		}
        // nunca debo destruir las cascaras
	}
	
	public enum Action {
		PrepareClipBuild,
		PreparePlay,
		Stop,		
		RomPlay,
		RomTimelineChanged,
		RomPlayStopped,
		Pause,
		Resume,
		Reset
	}
};
