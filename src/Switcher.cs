/*
 * Branching piece whose single input leads to one of several output wires, chosen by
 * mActiveSwitch. Start turns the inner entry line toward the input wire and builds one Option per
 * output connection. It then sorts the options by z, highest first, so switch indices follow that
 * order while Option.exit keeps the connection index. Signals, sound-map builds and ROM-time
 * passes go only down the chosen exit. SetActiveSwitch rotates the exit line and walks the
 * branches through EnablePath to switch them off or on, then re-evaluates every switcher met along
 * the way.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Switcher : Piece
{
	/// <summary>
	/// One output choice: the yaw toward its wire's end, its index in the output pin's list, its z
	/// used for sorting, and the wire's start connector.
	/// </summary>
	private class Option
	{
		public float angle;
		public int exit;
		public float zPos;
		public WireConnector wc;
		
		public Option(float _angle, int _exit, float _zPos, WireConnector _wc)
		{
			angle = _angle;
			exit = _exit;
			zPos = _zPos;
			wc = _wc;
		}
	}

	/// <summary>
	/// Index of the correct choice, or -1 when any choice counts as valid; see IsValid.
	/// </summary>
	[HideInInspector]
	public int mSwitchValid;
	
	[HideInInspector]
	public bool mInSwitcherPath;
	
	[HideInInspector]
	public int mSwitcherHierarchy;
	
	int mInitialActiveSwitch;
	int mActiveSwitch;
	Option[] mOptions;
	GameObject mInnerPoint;
	GameObject mCircle;
	GameObject mCircleAnim;
	Texture mInnerTexture;
	/// <summary>
	/// mPuntoEntrada is the input wire's end connector, activated on each signal and the source of
	/// the energy textures.
	/// </summary>
	WireConnector mPuntoEntrada;
	GameObject mComodinFichaMalColocada;
	
	public override void Awake() 
	{ 
		base.Awake();
		mInnerLines[0] = transform.Find("loop/recta_entrada").gameObject;
		mInnerLines[1] = transform.Find("loop/recta_salida").gameObject;
		
		mInnerPoint = transform.Find("loop/punto_recta").gameObject;
		mCircle = transform.Find("circulo_piezas_forma").gameObject;
		mCircleAnim = transform.Find("circle_switcher").gameObject;
	
		mComodinFichaMalColocada = transform.Find("comodin_ficha_mal_colocada").gameObject;
	
		mInnerTexture = mInnerPoint.renderer.material.mainTexture;
		
		// Captured in Awake, before any choice is applied, and restored on Reset.
		mInitialActiveSwitch = mActiveSwitch;
	}

	public override void Start()
	{
		base.Start();
		
		// Calcular rotacion del giro
		Wire inputWire = mInputPin.mConnectedPieces[0] as Wire;
		// Yaw from this piece to the input wire's end, computed the same way as GetAngleTo.
		Vector3 direction = (inputWire.mEndWireConnector.Position - Position).normalized;
		float angle = -Mathf.Atan2(direction.z, direction.x) * Mathf.Rad2Deg;
		mInnerLines[0].transform.rotation = Quaternion.Euler(0, angle, 0);
		
		mPuntoEntrada = inputWire.mEndWireConnector;
		
		// Calcular angulos posibles
		mOptions = new Option[mOutputPin.mConnectedPieces.Count];
		for(int i = 0; i < mOutputPin.mConnectedPieces.Count; i++)
		{
			Wire wire = mOutputPin.mConnectedPieces[i] as Wire;
			mOptions[i] = new Option(GetAngleTo(wire), i, wire.Position.z, wire.mStartWireConnector);
		}
		
		// Descending z, e.g. wires at z 2, 5 and -1 (exits 0, 1, 2) become choices 0, 1, 2 with
		// exits 1, 0, 2.
		Array.Sort(mOptions, delegate(Option _opt1, Option _opt2) { return _opt2.zPos.CompareTo(_opt1.zPos); } );
	}
	
	protected override void OnSecondUpdate()
	{
		base.OnSecondUpdate();
		// Choice 0, the option with the highest z, is applied on the second update rather than in
		// Start.
		SetActiveSwitch(0);
	}
	
	public override void OnCircuitAction(Circuit.Action _action, float _param = 0)
	{
		base.OnCircuitAction(_action, _param);
		
		switch(_action)
		{
			case Circuit.Action.Stop:
				if(TrackSwitchActive)
					ChangeTextureTo( mInnerTexture);
				break;
			case Circuit.Action.RomTimelineChanged:
			// While a ROM plays, the lines show unlit up to the saved start time and lit with the
			// PLAY texture from the end time on. Both times are equal for a switcher, and -1 means
			// no time has been saved.
			if(mTrackSwitchActive && mRomInitialTime >= 0)
			{
				if(_param <= mRomInitialTime)
					ChangeTextureTo( mInnerTexture);
				else if(_param >= mRomFinalTime)
					ChangeTextureTo(mPuntoEntrada.mEnergyTextures[(int)Circuit.SoundType.PLAY]);
			}
			break;
			case Circuit.Action.RomPlayStopped:
				if(mTrackSwitchActive)
					ChangeTextureTo( mInnerTexture);
				break;
			case Circuit.Action.Reset:
				SetActiveSwitch(mInitialActiveSwitch);
				break;
		}
	}
	
	/// <summary>
	/// [0] is the line toward the input wire and [1] the line toward the chosen output.
	/// </summary>
	GameObject[] mInnerLines = new GameObject[2];
	
	void ChangeTextureTo(Texture _texture)
	{
		mInnerLines[0].renderer.material.mainTexture = _texture;
		mInnerLines[1].renderer.material.mainTexture = _texture;
		mInnerPoint.renderer.material.mainTexture = _texture;
	}
	
	public void ShowComodinFichaMalPuesta(bool _show)
	{
		if(_show)
			{
				// Showing rewinds the animation to its start before playing it.
				mComodinFichaMalColocada.animation["animacion_comodin_cruz"].time = 0;
				mComodinFichaMalColocada.animation.Play();
			}
			
		mComodinFichaMalColocada.SetActive(_show);
	}
	
	public bool IsPlayingComodinFichaMalPuesta()
	{
		return mComodinFichaMalColocada.animation.isPlaying;
	}
	
	public override void Activate(Piece _piece)
	{
		mPuntoEntrada.Activate(_piece);		
		
		// The entry connector is activated first, then the signal goes only down the chosen exit,
		// and then the inner lines are lit.
		mOutputPin.OnExitSignal(this, mOptions[mActiveSwitch].exit);
		ChangeTextureTo(mPuntoEntrada.mEnergyTextures[(int)Circuit.SoundType.PLAY]);
	}

	public override void BuildSoundMap(SoundManager.SoundMapInfo _info, Piece _parent)
	{
		mOutputPin.OnExitBuildSoundMap(this, _info, mOptions[mActiveSwitch].exit);
	}
	
	public override void SaveRomTimes(float _start, float _duration = 0)
	{
		mRomInitialTime = _start;
		// Start and end are the same time, and the duration passed on is 0.
		mRomFinalTime = _start;
		
		mOutputPin.OnExitSaveRomTimes(this, _start, 0);
	}
	
	public override void OnTrackSwitch(bool _active)
	{
		// A switcher disabled by an upstream switcher stays off even when asked to turn on.
		if(_active && DisabledBySwitch)
			return;
		
		base.OnTrackSwitch(_active);
		
		// Off uses the world's unselected texture on the lines, point and circle and hides the
		// circle animation; on restores the inner texture.
		Texture texture = !_active ? World.Instance().mTrackUnselectedTexture : mInnerTexture;
		mInnerLines[0].renderer.material.mainTexture = texture;
		mInnerLines[1].renderer.material.mainTexture = texture;
		mInnerPoint.renderer.material.mainTexture = texture;
		
		mCircleAnim.SetActive(_active);
		mCircle.renderer.material.mainTexture = texture;
	}

	public ClipContainer GetEndedClipContainer()
	{
		// The wire is looked up by Option.exit, not by the switch index.
		Wire nextWire = (mOutputPin.mConnectedPieces[mOptions[mActiveSwitch].exit] as Wire);
		
		return nextWire.GetEndedClipContainer();
	}

	public void IncSwitch()
	{
		// Cycles through the choices and wraps after the last, e.g. with three outputs, 2 goes to
		// 0.
		int switchId = mActiveSwitch + 1;
		
		if(switchId >= mOutputPin.mConnectedPieces.Count)
			switchId = 0;
			
		SetActiveSwitch(switchId);
		
		// The achievement check runs only when ActiveLevel is 16 and no circuit check has been
		// counted, and the achievement is set only if every switcher in the circuit is valid.
		int LevelId = Core.Instance().ActiveLevel - 1;
		
		if(LevelId == 15 && World.Instance().LevelStatistics.CircuitCheckedCount == 0)
		{
			List<Switcher> switchers = World.Instance().Circuit.Switchers;
	
			bool allSwitchOk = true;
			
			foreach(Switcher sw in switchers)
			{
				if(!sw.IsValid())
				{
					allSwitchOk = false;
					break;
				}
			}
			
			if(allSwitchOk)
				Core.Instance().SocialManager.SetAchievement("ACH_CIR_15");	
		}
	}
	
	public bool IsValid()
	{
		return (mSwitchValid == -1) || (mActiveSwitch == mSwitchValid);
	}
	
	private float GetAngleTo(Wire _wire)
	{
		Vector3 direction = (_wire.mEndWireConnector.Position - Position).normalized;
		float angle = -Mathf.Atan2(direction.z, direction.x) * Mathf.Rad2Deg;
		return angle;
	}
	
	private void SetActiveSwitch(int _switch)
	{
		// -1 reapplies the current choice, which the re-evaluation of nested switchers below uses.
		mActiveSwitch = _switch != -1 ? _switch : mActiveSwitch;
		
		mInnerLines[1].transform.rotation = Quaternion.Euler(new Vector3(0, mOptions[mActiveSwitch].angle, 0));	
		
		// Desactivar ramas no activas
		List<Switcher> switchers = new List<Switcher>();
		// Unchosen branches are switched off before the chosen one is switched on, so a piece
		// reachable from both ends up on.
		for(int i = 0; i < mOutputPin.mConnectedPieces.Count; i++)
		{
			if(i != mActiveSwitch)
				EnablePath(mOutputPin.mConnectedPieces[mOptions[i].exit], i == mActiveSwitch, ref switchers, 0);
		}
		
		// Activar ramas activas
		for(int i = 0; i < mOutputPin.mConnectedPieces.Count; i++)
		{
			if(i == mActiveSwitch)
				EnablePath(mOutputPin.mConnectedPieces[mOptions[i].exit], (i == mActiveSwitch) && mTrackSwitchActive, ref switchers, 0);
		}

		// Disable switches; they need to be analized
		
		foreach(Switcher sw in switchers)
		{
			// An inactive switcher turns its output connectors off. An active one turns them on
			// and reapplies its own choice, which walks its own branches in turn.
			if(!sw.TrackSwitchActive)
			{
				sw.EnableOutputPoints(false);
				continue;
			}
			
			sw.EnableOutputPoints(true);
			sw.SetActiveSwitch(-1);
		}
	}
	
	void EnableOutputPoints(bool _enable)
	{
		foreach (Option opt in mOptions) 
		{
			// Each option's start connector is marked and switched together.
			opt.wc.DisabledBySwitch = !_enable;
			opt.wc.OnTrackSwitch(_enable);
		}
	}
	
	private void EnablePath(Piece _piece, bool _enabled, ref List<Switcher> _switchers, int _deep)
	{
		// Only Wire, ClipContainer and Switcher pieces flagged mInSwitcherPath are changed, and
		// any other type ends the walk. A switcher is recorded even when it is not flagged.
		if(_piece is Wire)
		{
			if(!(_piece as Wire).mInSwitcherPath)
				return;				
		}
		else if(_piece is ClipContainer)
		{
			if(!(_piece as ClipContainer).mInSwitcherPath)
				return;				
		}
		else if(_piece is Switcher)
		{
			if(!_switchers.Contains(_piece as Switcher))
				_switchers.Add(_piece as Switcher);
			
			if(!(_piece as Switcher).mInSwitcherPath)
				return;
		}
		else
			return;

		_piece.DisabledBySwitch = !_enabled;
		_piece.OnTrackSwitch(_enabled);
		
		
		// No check my wire or my siblings
		if(_piece.mOutputPin != null)
		{
			// Visits the owner of the piece's output pin unless that owner is the piece itself,
			// then every piece connected to that owner's output.
			if(_piece != _piece.mOutputPin.mOwner)
				EnablePath(_piece.mOutputPin.mOwner, _enabled, ref _switchers, _deep + 1);

			foreach(Piece p in _piece.mOutputPin.mOwner.mOutputPin.mConnectedPieces)
				EnablePath(p, _enabled, ref _switchers, _deep + 1);
		}
		
		// Launch to my wires if I'm a wire
		if(_piece is Wire)
		{
			Wire wire = _piece as Wire;
			
			if(wire.mStartWireConnector != null && wire.mInSwitcherPathPuntoInicial)
			{
				wire.mStartWireConnector.DisabledBySwitch = !_enabled;
				wire.mStartWireConnector.OnTrackSwitch(_enabled);						
				wire.mStartWireConnector.PointToFront(_enabled);
				
				// Only switch ON/OFF the input wire... the ones in the switch itself has
				// already been controlled by the above functions
				if(_deep == 0)
					wire.mStartWireConnector.gameObject.SetActive(_enabled);
			}
			if(wire.mEndWireConnector != null && wire.mInSwitcherPathPuntoFinal)
			{
				wire.mEndWireConnector.DisabledBySwitch = !_enabled;
				wire.mEndWireConnector.OnTrackSwitch(_enabled);		
				wire.mEndWireConnector.PointToFront(_enabled);
			}
		
			// Wires also continue into their mConnections, and _deep grows by one at each level of
			// the walk.
			foreach(Wire w in wire.mConnections)
				EnablePath(w, _enabled, ref _switchers, _deep + 1);
		}
		else if(_piece is ClipContainer)
		{
			ClipContainer clipContainer = _piece as ClipContainer;
			
			// A clip container being switched on shows its clip particles only if it has a clip,
			// is track-active and is not disabled.
			if(clipContainer.Clip != null && clipContainer.TrackSwitchActive && !clipContainer.DisabledBySwitch)
			{
				if(_enabled)
					clipContainer.OnClipParticles();
			}
		}
	}
}
