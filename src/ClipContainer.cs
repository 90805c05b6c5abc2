/*
 * Holds one clip in a circuit node and decides what happens when energy reaches it. Activate
 * checks the circuit's track against the node's sound type. It then either repeats the clip
 * mLoopTimes times through the Looping state in Update, or forwards the signal at once through
 * SendSignal, which picks an output wire with GetExitWire. BuildSoundMap and SaveRomTimes use the
 * same wire choice ahead of play to gather audio names and timings. The Clip setter links clip and
 * container both ways, and OnCircuitAction resets counters, press flags and visuals on prepare,
 * stop and reset actions. Awake finds child objects that most other members use, so it has to run
 * first.
 */
using UnityEngine;
using System.Collections.Generic;

public class ClipContainer : Piece
{
	//---------------------------------------------------
	// SERIALIZED MEMBERS
	//---------------------------------------------------	
	[HideInInspector]
	public Clip mInitialClip;
	[HideInInspector]
	public Clip mClip;
	[HideInInspector]
	public int mClipValid;
	[HideInInspector]
	public int mLoopTimes = 1;
	[HideInInspector]
	public int mLoopTimesValid = 1;
	[HideInInspector]
	public Circuit.SoundType mType = Circuit.SoundType.Melody;
	[HideInInspector]
	public bool mPulsable;
	[HideInInspector]
	public bool mInSwitcherPath;
	[HideInInspector]
	public bool mLocked;
	[HideInInspector]
	public bool mPasable;
	[HideInInspector]
	public AudioClip mAudioClipInserted;
	[HideInInspector]
	public int mZoneIdx = -1;


	//---------------------------------------------------
	public override void Awake ()
	{	
		base.Awake();

		// Kept so that the Reset action can restore the loop count the level started with.
		mInitialLoopTimes = mLoopTimes;

		mOnClipParticles = transform.Find("Particles_encajado").particleEmitter;
		mOnEnergyParticles = transform.Find("Particles_energia").particleEmitter;
		mComodinFichaMalColocada = transform.Find("comodin_ficha_mal_colocada").gameObject;
		mLoopNumber = transform.Find("HUD_numero/Numero").gameObject;
		mBarraLoop = transform.Find("Barra_loop/azul_pieza_loop").gameObject;
		// The untouched UVs are stored once so that SetLoopBarraValue always offsets from them
		// rather than from values it already shifted.
		mBarraLoopMesh = (mBarraLoop.GetComponent("MeshFilter") as MeshFilter).mesh;
		mBarraLoopUVs = mBarraLoopMesh.uv;

		mComodinFichaMalColocada.SetActive(false);

		mLoopLines[0] = transform.Find("loop/recta_01").gameObject;
		mLoopLines[1] = transform.Find("loop/recta_02").gameObject;
		mLoopPunto = transform.Find("loop/punto_recta").gameObject;
		mLoopLinesTexture = mLoopLines[0].renderer.material.mainTexture;

		mTexture = transform.Find("circulo_piezas_forma").gameObject.renderer.material.mainTexture;

		// When a wire feeds the node, the loop number is placed 2 units above that wire's end and
		// the bar is turned toward it. Atan2(x, z) gives the yaw around Y; for example, a wire end
		// along +X gives 90 degrees.
		if (mInputPin.mConnectedPieces.Count > 0) {
			Vector3 nodoEntradaPosition = (mInputPin.mConnectedPieces[0] as Wire).mEndWireConnector.transform.position;
			Vector3 dir = (nodoEntradaPosition - Position).normalized;
			float angle = Mathf.Atan2(dir.x, dir.z)*Mathf.Rad2Deg;
			mLoopNumber.transform.parent.position = nodoEntradaPosition + new Vector3(0,2,0);
			mBarraLoop.transform.rotation = Quaternion.Euler(new Vector3(0, angle, 0));
		}
	}
	//---------------------------------------------------
	public override void Start ()
	{
		base.Start();

		SetLoopViewerValue(mLoopTimes);

		if (mLoopTimes > 1)
			ShowLoopValue();
	}
	//---------------------------------------------------
	protected override void OnFirstUpdate()  
	{
		base.OnFirstUpdate();

		// The initial clip is placed without the insert sound: clearing mPlayClipInsideAudio makes
		// the Clip setter skip the sound once and then set the flag back.
		if(mInitialClip != null)
		{
			mPlayClipInsideAudio = false;
			Clip = mInitialClip;
		}
	}
	//---------------------------------------------------
	public override void Update ()
	{
		base.Update();

		switch(mState)
		{
			case State.Looping:
				UpdateLooping();

				break;
			case State.DesplazandoClip:
			case State.VolviendoClipAPosicion:
				// Moves the clip toward its target at mDesplazaClipSpeed units per second, and
				// mLengthToEndPosition keeps the distance still to go.
				Vector3 mov = mDirToEndPositionDesplazamiento*mDesplazaClipSpeed*UnityEngine.Time.deltaTime;
				float distanceToTargetPosition = mLengthToEndPosition - mov.magnitude;
				
				// comprobaciones de que no nos hemos pasado
				float currentDistanceToTargetPosition = (mClip.Position - Position).magnitude;
				// A push also ends once the clip's real distance from the centre reaches the
				// planned remaining distance. For example, 0.8 to go at 0.048 per frame stops
				// after 8 steps, with the clip 0.384 from the centre.
				if(distanceToTargetPosition <= 0.01f || distanceToTargetPosition > mLengthToEndPosition || (mState == State.DesplazandoClip && currentDistanceToTargetPosition >= distanceToTargetPosition))
				{
					// mClipDesplazado remembers that the clip was left off centre, which the Clip
					// setter checks when the clip is swapped. A return snaps the clip exactly to
					// the centre to drop any leftover error.
					mClipDesplazado = mState==State.DesplazandoClip;
					if(mState == State.VolviendoClipAPosicion)
						mClip.Position = Position;

					SetState(State.Normal);
				}
				else
				{
					mClip.Position += mov; 
					mLengthToEndPosition = distanceToTargetPosition;
				}
				
				break;
		}
		
		// Clip particles emit for two frames: OnClipParticles sets the count to 2, and it drops by
		// one each frame here.
		if(mEmittingOnClipParticles > 0) 
		{
			mEmittingOnClipParticles--;
			if(mEmittingOnClipParticles <= 0)
				mOnClipParticles.emit = false;
		}
		
		// Energy particles keep emitting until mClipDuration, set from the clip's length by the
		// Clip setter, runs out. While the node is looping they are not turned off.
		if(mEmittingOnEnergyParticles > 0)
		{
			mClipDuration -= TimeDelta;
			if(mClipDuration <= 0 && mState != State.Looping)
			{
				mEmittingOnEnergyParticles = 0;
				mOnEnergyParticles.emit = false;
			}
		}
		
		//  pulsable
		if(mPulsable)
		{
			// The press timer runs only between OnPress and the node becoming active. Activate
			// calls OnGameStop(false) if that wait reached mTimePressIsValid.
			if(mPressed && !mActive)	// si esta prepulsado esperamos tiempo a ver si pulsa
				mPressTimer += UnityEngine.Time.deltaTime;
			
			// Being active without being pressed means energy passed with no press. After
			// mTimePressIsValid (1 s) of that, OnGameStop(false) is called.
			if(mActive && !mPressed)		// mira si acaban de dejar de pulsarle
			{
				mActiveTimer += UnityEngine.Time.deltaTime;
				if(mActiveTimer >= mTimePressIsValid) {
                    World.Instance().OnGameStop(false);
				}
			}
			
			// Armed by SendSignal; 1.1 s after the last signal, both press flags are cleared.
			if(mCheckSendSignalTimer)		//  para volver a tener el nodo activo despues del ultimo pulso
			{
				mSendSignalTimer -= UnityEngine.Time.deltaTime;
				if(mSendSignalTimer <= 0) {
					mPressed = false;
					mActive = false;
					mCheckSendSignalTimer = false;
				}
			}
		}
	}
	//---------------------------------------------------
	private void UpdateLooping()
	{
		mLoopTimer -= TimeDelta;	// para volver a tener el nodo disponible para pulsar
		if(mLoopTimer <= 0 && mActive)
		{
			mPressed = false;
			mActive = false;
		}
		
		// When a pass's audio length has elapsed, the bar resets and the pass counter advances.
		mTimer -= TimeDelta;
		if(mTimer <= 0)
		{
			SetLoopBarraValue(0);
			
			++mLoopCounter;
			// With an output wire attached, the signal leaves at the start of the last pass and
			// the node returns to Normal; without one, the node just stops after the last pass.
			// For example, mLoopTimes 3 with a wire sends when the counter reaches 2.
			if(mLoopCounter >= mLoopTimes)
			{
				SetState(State.Normal);
			}
			else if (mLoopCounter >= mLoopTimes -1 && mOutputPin != null && mOutputPin.mConnectedPieces.Count > 0)
			{
				SetState(State.Normal);
				
				Circuit.SoundType generalType = World.Instance ().CircuitTrack;
				if(generalType == Circuit.SoundType.Complete || generalType == mType)
					SendSignal ();
			}
			else
			{
				// Each pass may have its own audio length, indexed by the pass number.
				mTimer = mClip.GetAudioLength(mLoopCounter);
				mLoopTime = mTimer;
			}
			SetLoopViewerValue(mLoopTimes - mLoopCounter);
			if(mState == State.Normal)
				HideLoopValue();
			
			// Each finished pass marks the node active again and restarts the idle timer that
			// Update checks.
			mActive = true;
			mActiveTimer = 0;
		}
		else
		{
			// actualizar la barra
			float value = 1 - mTimer/mLoopTime;
			// Bar progress is the elapsed fraction of the pass: 1 s left of a 4 s pass gives 0.75.
			SetLoopBarraValue(value);
		}
	}
	//---------------------------------------------------
	public override void OnCircuitAction(Circuit.Action _action, float _param = 0)
	{
		base.OnCircuitAction(_action, _param);
		
		switch(_action)
		{
		case Circuit.Action.PrepareClipBuild:
		case Circuit.Action.PreparePlay:
			// Prepare actions clear the pass counter and the press state before a new run.
			mLoopCounter = 0;
			mPressed = false;
			mActive = false;
			mCheckSendSignalTimer = false;
			break;

		case Circuit.Action.Stop:
			// Stop restores the resting look: the glow is turned off, the loop lines get their
			// stored texture back, the looper arrows stop, and the looper counter goes back to its
			// full count.
			SetState(State.Normal);

			if(mClip != null)
				mClip.ShowGlow(false);
			if(mLoopLinesVisible && mClip != null)
			{
				ShowLoopLines(null, true);
				mLoopLines[0].renderer.material.mainTexture = mLoopLinesTexture;
				mLoopLines[1].renderer.material.mainTexture = mLoopLinesTexture;
				mLoopPunto.renderer.material.mainTexture = mLoopLinesTexture;
			}
			if(mNodesLooper != null)
			{
				mNodesLooper.StopLoop();
				mNodesLooper.SetLoopCounter(mNodesLooper.LoopTimes);
			}
			
			mActive = false;
			mPressed = false;
			mCheckSendSignalTimer = false;
			
			SetLoopViewerValue(mLoopTimes);
			ShowLoopValue();
			
			mEmittingOnEnergyParticles = 0;
			mOnEnergyParticles.emit = false;
			break;
		
		// Reset puts back the clip and loop count the level started with.
		case Circuit.Action.Reset:
			if(mInitialClip != null)
				Clip = mInitialClip;
			LoopTimes = mInitialLoopTimes;
			SetLoopViewerValue(mLoopTimes);
			ShowLoopValue();
			break;

		case Circuit.Action.RomPlay:
			HideLoopValue();
			break;

		case Circuit.Action.RomPlayStopped:
			ShowLoopValue();
			break;
		}
	}
	//---------------------------------------------------
	public override void Activate (Piece _piece)
	{
		// The node plays only when the circuit track is Complete or matches its sound type.
		// Otherwise it acts only if mPasable is set.
		Circuit.SoundType generalType = World.Instance ().CircuitTrack;
		bool active = (generalType == Circuit.SoundType.Complete || generalType == mType);
		if (!(active || mPasable))
			return;
			
		// Nodo erroneo
		if (mClip == null && active)
		{
			World.Instance().OnGameStop(false);
		}
		// activo
		else if (active)
		{
			bool mustActivate = true;
			// As first node of a looper, the node plays only while the first wire has passes left,
			// and the looper displays the passes remaining. For example, LoopTimes 3 and
			// LoopCounter 1 shows 2 and plays.
			if(mNodesLooper != null && mNodesLooper.mFirstNode == this)			// si soy el primer nodo, mira a ver si el looper tiene que funcionar
			{
				mustActivate = mNodesLooper.mFirstWire.LoopCounter < mNodesLooper.mFirstWire.LoopTimes;
				mNodesLooper.SetLoopCounter(mNodesLooper.mFirstWire.LoopTimes - mNodesLooper.mFirstWire.LoopCounter);
				if(!mustActivate)
					mNodesLooper.StopLoop();
			}
				
			if(mustActivate)
			{
				mClip.ShowGlow(true);
				
				mOnEnergyParticles.emit = true;
				mEmittingOnEnergyParticles = 2;
	
				// With more than one loop, the signal waits for UpdateLooping; a single pass
				// forwards it at once.
				if(mLoopTimes > 1)
				{
					mLoopCounter = 0;
					SetState(State.Looping, _piece);
	
					mTimer = mClip.GetAudioLength(mLoopCounter);
					mLoopTime = mTimer;
				}
				else
				{
					SendSignal();
				}
				
				// mLoopLinesVisible is set only by ShowLoopLines. Here _piece must be a Wire, and
				// its energy texture for the current track colours the lines.
				if(mLoopLinesVisible)
				{
					Wire nextWire = _piece as Wire;
					Texture texture = nextWire.mEnergyTextures[(int)World.Instance().CircuitTrack];
					ShowLoopLines(nextWire, true);
					mLoopLines[0].renderer.material.mainTexture = texture;
					mLoopLines[1].renderer.material.mainTexture = texture;
					mLoopPunto.renderer.material.mainTexture = texture;
					mNodesLooper.StartLoop();
				}
					
				if(mPulsable && mPressed && mPressTimer >= mTimePressIsValid)
					World.Instance().OnGameStop(false);

				mActive = true;			// la proxima vez que pulsen en la misma zona, no activara el nodo
				mActiveTimer = 0;
			}
		}
		// nodo desprendido (valido o no)
		else
		{
			// A node that is off the current track but mPasable forwards the signal without
			// playing.
			SendSignal();
		}
	}
	//---------------------------------------------------
	public override void OnTrackSwitch(bool _active)
	{
		// Switching on is ignored while the node is disabled by a switch.
		if (_active && DisabledBySwitch)
			return;

		base.OnTrackSwitch(_active);

		// On an inactive track, every rendered child except particle emitters and the wrong-piece
		// marker gets the world's unselected texture, and so do the loop line pieces.
		Texture texture = _active? mTexture : World.Instance().mTrackUnselectedTexture;

		// recreo rueda
		foreach(Transform child in transform)
			if(child.gameObject.renderer != null && child.particleEmitter == null && child.gameObject != mComodinFichaMalColocada)
				child.gameObject.renderer.material.mainTexture = texture;

		foreach(Transform child in mLoopLines[0].transform.parent)
			if(child.gameObject.renderer != null)
				child.gameObject.renderer.material.mainTexture = texture;
			
		if(mClip != null)
			mClip.gameObject.SetActive(_active);

		if(mNodesLooper != null)
			mNodesLooper.OnTrackSwitch(_active);

		if(!_active)
			HideLoopValue();
		else
			ShowLoopValue();
	}
	//---------------------------------------------------
	public float GetSampleTime()
	{
		// Gives the audio length of the current pass, or 0 when there is no clip.
		if(mClip != null)
			return mClip.GetAudioLength(mLoopCounter);
		return 0;
	}
	//---------------------------------------------------
	public void HideLoopLines()
	{
		Utils.SetObjectHierarchyActive(mLoopLines[0].transform.parent.gameObject, false);
	}
	//---------------------------------------------------
	public void ShowLoopLines(Wire _entrada, bool _justEntrada)
	{
		Utils.SetObjectHierarchyActive(mLoopLines[0].transform.parent.gameObject, true);		
		
		// With no wire given, the first input wire is used. The output line turns only when
		// _justEntrada is false, toward the first output wire. The angle is -Atan2(z, x), so a
		// wire end along +Z gives -90 degrees.
		Wire wire = _entrada;
		if(wire == null)
			wire = mInputPin.mConnectedPieces[0] as Wire;

		Vector3 dir = (wire.mEndWireConnector.Position - Position).normalized;
		float angle = -Mathf.Atan2(dir.z, dir.x)*Mathf.Rad2Deg;
		mLoopLines[0].transform.rotation = Quaternion.Euler(0,angle, 0);

		if(!_justEntrada)
		{
			wire = mOutputPin.mConnectedPieces[0] as Wire;
			dir = (wire.mEndWireConnector.Position - Position).normalized;
			angle = -Mathf.Atan2(dir.z, dir.x)*Mathf.Rad2Deg;
			mLoopLines[1].transform.rotation = Quaternion.Euler(0,angle, 0);
		}
		
		mLoopLinesVisible = true;
	}
	//---------------------------------------------------
	public override void BuildSoundMap (SoundManager.SoundMapInfo _info, Piece _parent)
	{
		//  si no tiene clip o bien no es bueno, deniego el paso
		if(mClip != null || mPasable)
		{
			// A held clip adds its audio name once per pass, flagged by whether the node's type
			// plays on the current track.
			Circuit.SoundType generalType = World.Instance ().CircuitTrack;
			bool active = (generalType == Circuit.SoundType.Complete || generalType == mType);
			if(active || mPasable)			// mPasable solo se usa para que los nodos que no son reproducidos tengan la oportunidad de activar las conexiones a inputs que necesiten
			{
				if(mClip != null)
				{
					for(int i=0; i<mLoopTimes; ++i)
					{
						_info.AddClip(mClip.GetAudioName(i), active);
					}
				}
				else if(mClipValid != -1)
				{
					// With no clip placed, the expected clip named by mClipValid is added in place
					// of the missing one, marked inactive; a node that expects none (-1) adds nothing.
					Clip clip = World.Instance().Circuit.GetClipByIdx(mClipValid);
					for(int i=0; i<mLoopTimes; ++i)
					{
						_info.AddClip(clip.GetAudioName(i), false);
					}
				}
				
				//  conectando el wire de salida
				if(mOutputPin != null)
				{
					// The wire chosen by GetExitWire continues the map with a new SoundMapInfo
					// built from _info.
					int wireExitIdx = GetExitWire();
					if(wireExitIdx != mNoWireExitsFound)
						mOutputPin.OnExitBuildSoundMap(this, new SoundManager.SoundMapInfo(_info), wireExitIdx);
				}
			}
		}
	}
	//---------------------------------------------------
	public override void SaveRomTimes(float _start, float _duration = 0)
	{
		// Once a positive start time is stored, later calls return at once, so the node's times
		// are saved only once.
		if (mRomInitialTime > 0)
			return;

		mRomInitialTime = _start;
		
		float sampleTime = 0;
		float loopsDuration = 0;
		// Timing uses the expected clip and loop count: every pass but the last delays the output,
		// and the last pass's length is passed on as the sample time. For example, three valid
		// loops of 2, 2 and 3 s give start + 4 and a sample time of 3.
		if(mClipValid != -1)
		{
			Clip clip = World.Instance().Circuit.GetClipByIdx(mClipValid);
			sampleTime = clip.GetAudioLength(mLoopTimesValid - 1);
			
			for(int i=0; i<mLoopTimesValid - 1; ++i)
				loopsDuration += clip.GetAudioLength(i);
		}
		
		//  conectando el wire de salida
		if(mOutputPin != null)
		{
			// Passing true makes GetExitWire compare against each wire's valid loop count.
			int wireExitIdx = GetExitWire(true);
			if(wireExitIdx != mNoWireExitsFound)
				mOutputPin.OnExitSaveRomTimes(this, mRomInitialTime + loopsDuration, sampleTime, wireExitIdx);
		}
	}

	//---------------------------------------------------
	public ParticleEmitter OnEnergyParticleEmitter { get { return mOnEnergyParticles; } }
	//---------------------------------------------------
	//---------------------------------------------------
	public Clip Clip
	{
		get { return mClip; }
		set
		{
			// The old clip is unlinked first, and any push or return motion is cancelled.
			if(mClip != null)
			{
				mClip.Container = null;

				if(mClipDesplazado || mState == State.DesplazandoClip || mState == State.VolviendoClipAPosicion)
					SetState(State.Normal);
			}
			mClip = value;
			if(mClip != null)
			{
				// The new clip is linked back and snapped to the centre, and its length starts the
				// energy particle timer.
				mClip.Container = this;
				mClip.Position = Position;
				
				mClipDuration = mClip.Length;
				OnClipParticles();
				
				if(mPlayClipInsideAudio)
					Core.Instance().SoundManager.PlayClip(mAudioClipInserted);
				else
					mPlayClipInsideAudio = true;
					
				// Any clip other than the expected index clears PerfectLevel.
				if(mClipValid != mClip.mClipIdx)
					World.Instance().LevelStatistics.PerfectLevel = false;
			}

			// For a looper's first node, the loop lines show only while a clip is held.
			if(mNodesLooper != null)
				Utils.SetObjectHierarchyActive(mLoopLines[0].transform.parent.gameObject, mClip != null);
		}
	}
	//---------------------------------------------------
	public void OnClipParticles()
	{
		mOnClipParticles.emit = true;
		mEmittingOnClipParticles = 2;
	}
	//---------------------------------------------------
	public NodesLooper NodesLooper { set { mNodesLooper = value; } }
	//---------------------------------------------------
	public NodesLooper LastNodeLooper { set { mLastNodeLooper = value; } }
	//---------------------------------------------------
	enum State { Normal, Looping, DesplazandoClip, VolviendoClipAPosicion };
	//---------------------------------------------------
	//---------------------------------------------------
	public Clip InitialClip { get { return mInitialClip; } set { mInitialClip = value; }}
	
	//--------------------------------------------------------------
	public Circuit.SoundType SoundType{ get { return mType; } set { mType = value; }}
	
	//--------------------------------------------------------------
	public int LoopTimes
	{
		get { return mLoopTimes; }
		set 
		{ 
			mLoopTimes = value; 
			SetLoopViewerValue(mLoopTimes);

			// The check runs only when ActiveLevel is 10 and the circuit has not yet been checked.
			// The achievement is set when every container's count equals its valid count.
			int levelIdx = Core.Instance().ActiveLevel -1;

			// achievement de loops
			if(levelIdx == 9 && World.Instance().LevelStatistics.CircuitCheckedCount == 0)
			{
				List<ClipContainer> clipContainers = World.Instance().Circuit.ClipContainers;
				bool ok=true;
				foreach(ClipContainer node in clipContainers)
				{
					if(node.LoopTimes != node.mLoopTimesValid)
					{
						ok = false;
						break;
					}
				}

				if(ok)
					Core.Instance().SocialManager.SetAchievement("ACH_CIR_10");
			}
		}
	}
	//---------------------------------------------------
	public bool Locked { get { return mLocked; } }
	/// <summary>
	/// Usable only when unlocked and on an active track.
	/// </summary>
	public bool Enabled { get { return !Locked && TrackSwitchActive; } }
	//---------------------------------------------------
	public bool IsValid()
	{
		// Valid means the placed clip is the expected one and the loop count matches.
		return mClip != null && mClipValid == mClip.mClipIdx && mLoopTimes == mLoopTimesValid;
	}
	//---------------------------------------------------
	public void OnPress()
	{
		mPressed = true;
		mPressTimer = 0;
	}
	//---------------------------------------------------
	void SetState(State _state, Piece _piece = null)
	{
		// Leaving Looping hides the loop bar. Entering Looping shows the bar at zero and starts
		// the 1.1 s mLoopTimer read by UpdateLooping.
		State oldState = mState;
		//  inicializacion del estado
		switch(oldState)
		{
		case State.Looping:
			mBarraLoop.SetActive(false);
			break;
		}

		mState = _state;

		//  cambio del estado
		switch(mState)
		{
		case State.Looping:
			mBarraLoop.SetActive(true);
			SetLoopBarraValue(0);
			
			mLoopTimer = 1.1f;
			break;
		}
	}
	//---------------------------------------------------
	void SendSignal()
	{
		if(mOutputPin != null)
		{
			// Uses playing mode in GetExitWire. When no wire can be taken and this node ends a
			// looper, the looper animation stops.
			int wireExitIdx = GetExitWire(false, true);
			if(wireExitIdx != mNoWireExitsFound)
				mOutputPin.OnExitSignal(this, wireExitIdx);
			else if(mLastNodeLooper != null)
				mLastNodeLooper.StopLoop(); 
			
			mSendSignalTimer = 1.1f;
			mCheckSendSignalTimer = true;
		}
	}
	//---------------------------------------------------
	void SetLoopBarraValue(float _value)
	{
		// Scrolls the bar texture by shifting every U coordinate from the stored originals; 0 is
		// the start and 1 is one full texture width.
		Vector2[] uvs = mBarraLoopMesh.uv;
		for(int i=0; i<uvs.Length; ++i)
			uvs[i].x = mBarraLoopUVs[i].x + _value;
		mBarraLoopMesh.uv = uvs;
	}
	//---------------------------------------------------
	const int mNoWireExitsFound = -100;
	/// <summary>
	/// Wires with a positive mLoopTimes are loop wires, and the first one still open is returned.
	/// Open means LoopCounter below the count when playing, or below the count minus one otherwise:
	/// a wire with LoopTimes 2 and LoopCounter 1 opens only when playing. With loop wires present,
	/// the first plain wire is used, or mNoWireExitsFound if there is none. With no loop wires, the
	/// result is -1. More than one plain wire logs and returns 0.
	/// </summary>
	int GetExitWire(bool _useValidLoopTimes = false, bool _isPlaying = false)
	{
		int numWiresSinLoop = 0;
		bool foundLoop = false;
		int idx = -1;
		for(int i=0; i<mOutputPin.mConnectedPieces.Count; ++i)
		{
			Wire wire = mOutputPin.mConnectedPieces[i] as Wire;
			if(wire != null)
			{
				if(wire.mLoopTimes > 0)
				{
					foundLoop = true;
					int loopTimes = (_useValidLoopTimes? wire.mLoopTimesValid : wire.LoopTimes);
					if(_isPlaying)
					{
						if(wire.LoopCounter < loopTimes)
							return i;
					}
					else if(wire.LoopCounter < loopTimes -1)
					{
						return i;
					}
				}
				else
				{
					if(idx == -1)
						idx = i;
					numWiresSinLoop++;
				}
			}
		}
		
		if(numWiresSinLoop > 1)
		{
			Debug.Log("Error! el nodo " + name + " tiene mas de un wire salida sin loop");
			return 0;
		}
		
		if(foundLoop)
			return (numWiresSinLoop > 0)? idx : mNoWireExitsFound;
		
		return -1;
	}
	//--------------------------------------------------
	public void HideLoopValue()
	{
		Utils.SetObjectHierarchyActive(mLoopNumber.transform.parent.gameObject, false);
	}
	//--------------------------------------------------
	public void ShowLoopValue()
	{
		// The number shows only for more than one loop and only on an active track.
		Utils.SetObjectHierarchyActive(mLoopNumber.transform.parent.gameObject, mLoopTimes > 1 && TrackSwitchActive);
	}
	//--------------------------------------------------
	public void ShowComodinFichaMalPuesta(bool _show)
	{
		if(_show)
		{
			// The cross animation restarts from time 0 on each show, and a held clip plays its
			// drop animation.
			mComodinFichaMalColocada.animation["animacion_comodin_cruz"].time = 0.0f;
			mComodinFichaMalColocada.animation.Play();

			if(Clip != null)
				Clip.PlaySoltadoAnim();
		}

		mComodinFichaMalColocada.SetActive(_show);
	}
	//--------------------------------------------------
	public bool IsPlayingComodinFichaMalPuesta() { return mComodinFichaMalColocada.animation.isPlaying;  }

	//----------------------------------------------
	public void DesplazaClip(Vector3 _mousePos, bool _desplaza)
	{
		if(Clip == null)
			return;

		if(_desplaza)
		{
			// A push moves the clip 0.8 units away from the pointer on the ground plane, because
			// the direction is normalized. A pointer at the same XZ gives a zero direction and
			// length 0, so Update ends the push at once.
			if(mState == State.DesplazandoClip) return;

			Vector3 dir = Position - _mousePos;
			dir.y = 0;							// si no con el movimiento de jugador que sube y baja parece muy raro
			mDirToEndPositionDesplazamiento = dir.normalized;
			
			// direccion al centro del circulo de snap dentro de la ficha ->  Position +  (Position - _mousePos)
			mLengthToEndPosition = ((Position + mDirToEndPositionDesplazamiento*0.8f) - Position).magnitude;

			SetState(State.DesplazandoClip);
		}
		else
		{
			if(mState == State.VolviendoClipAPosicion) return;

			// A return aims from the clip's current spot back to the centre over the exact
			// remaining distance.
			mDirToEndPositionDesplazamiento = (Position - mClip.Position).normalized;
			mLengthToEndPosition = (Position - mClip.Position).magnitude;

			SetState(State.VolviendoClipAPosicion);
		}		
	}
	//--------------------------------------------------
	void SetLoopViewerValue(int _value, bool _playAnim = false)
	{
		// With _playAnim, the parent animation is stopped and played again from its start.
		mLoopNumber.GetComponent<Text>().Set(_value.ToString());
		if (_playAnim)
		{
			mLoopNumber.transform.parent.animation.Stop();
			mLoopNumber.transform.parent.animation.Play();
		}
	}
	//--------------------------------------------------
	public const int mMaxNumLoops = 8;

	State mState = State.Normal;

	/// <summary>
	/// Passes finished in the current loop; cleared by prepare actions and by Activate.
	/// </summary>
	int mLoopCounter;
	float mTimer;
	
	bool mPlayClipInsideAudio = true;

	ParticleEmitter mOnClipParticles;
	ParticleEmitter mOnEnergyParticles;
	/// <summary>
	/// The clip counter counts frames down, while the energy counter only marks the energy emitter
	/// as on.
	/// </summary>
	int mEmittingOnClipParticles;
	int mEmittingOnEnergyParticles;

	Texture mTexture;

	GameObject mLoopPunto;
	bool mLoopLinesVisible;
	GameObject[] mLoopLines = new GameObject[2];
	Texture mLoopLinesTexture;

	NodesLooper mNodesLooper;
	NodesLooper mLastNodeLooper;

	Mesh mBarraLoopMesh;
	GameObject mBarraLoop;
	Vector2[] mBarraLoopUVs;

	float mLoopTime;

	bool mPressed;
	bool mActive;									// si ha pasado el clip o bien si esta pulsado
	float mActiveTimer;
	
	float mPressTimer;
	float mLoopTimer;

	float mSendSignalTimer;
	bool mCheckSendSignalTimer;
	
	const float mStartBarraLoop = 1.18415f;
	const float mEndBarraLoop = 2.302973f;
	const float mLengthBarraLoop = 1.118823f;

	/// <summary>
	/// Seconds a press, or an unpressed active node, is allowed before OnGameStop is called.
	/// </summary>
	const float mTimePressIsValid = 1.0f;

	GameObject mComodinFichaMalColocada;


	GameObject mLoopNumber;
	
	int mInitialLoopTimes;
	
	bool mClipDesplazado;
	
	float mClipDuration;
	
	/// <summary>
	/// Unit direction and remaining distance of the push or return motion driven in Update.
	/// </summary>
	Vector3 mDirToEndPositionDesplazamiento;
	float mLengthToEndPosition;
	const float mDesplazaClipSpeed = 3f;
}
