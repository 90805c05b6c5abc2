/*
 * Animates a signal crossing a wire segment and passes it on to whatever the wire feeds. Activate
 * sets a travel time, either the fixed mInitialTime or this wire's share of the activating piece's
 * remaining time. Update then grows the energy bar and moves the mPuntoFinalEnergia marker until
 * that time runs out. It then activates the end connector and either the output pin or every wire
 * in mConnections. SaveRomTimes and BuildSoundMap walk the same downstream graph, precomputing
 * timeline spans and sound-map start points. Awake must run before Start, and Start before any
 * energy update, because SetEnergyValue uses objects both of them create.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public class Wire : Piece
{
	[HideInInspector]
	public List<Wire> mConnections = new List<Wire>();
	[HideInInspector]
	public float mInitialTime;
	[HideInInspector]
	public WireConnector mStartWireConnector;
	[HideInInspector]
	public WireConnector mEndWireConnector;

	[HideInInspector]
	public Texture[] mEnergyTextures = new Texture[5];
	[HideInInspector]
	public int mLoopTimesValid;
	[HideInInspector]
	public int mLoopTimes;

	[HideInInspector]
	public bool mConnectedToMainWire;
	[HideInInspector]
	public bool mInSwitcherPath;
	[HideInInspector]
	public bool mInSwitcherPathPuntoInicial;
	[HideInInspector]
	public bool mInSwitcherPathPuntoFinal;

	[HideInInspector]
	public Vector3 mStartPosition;
	[HideInInspector]
	public Vector3 mEndPosition;

	[HideInInspector]
	public Vector3 mInitialConnectionToWire;



	private GameObject mEnergy;
	private GameObject mWire;

	private Texture mWireTexture;

	private float mTimer;
	private float mTotalTime;

	private float mClipTime;
	private bool mActive;
	private int mLoopCounter;
	
	/// <summary>
	/// Created in Start; every SetEnergyValue call dereferences it, so nothing may set energy
	/// before Start.
	/// </summary>
	private GameObject mPuntoFinalEnergia = null;
	private bool mPuntoFinalEnergiaVisibleEnPausa;
	
	public override void Awake()
	{
		base.Awake();
		
		mEnergy = transform.Find("recta_energy_puntos").gameObject;
		mEnergy.SetActive(true);
		
		mWire = transform.Find("recta_negra_puntos").gameObject;
		mWireTexture = mWire.renderer.material.mainTexture;
	}
	public override void Start()
	{
		base.Start();
		
		// The yaw is taken from the XZ direction toward the end connector. Atan2 is negated
		// because Unity's y rotation turns clockwise when viewed from above.
		Vector3 frontDirectionNormalized = (mEndWireConnector.Position - mInitialConnectionToWire).normalized;
		
		Vector3 euler = Rotation.eulerAngles;
		euler.y = -Mathf.Atan2(frontDirectionNormalized.z,frontDirectionNormalized.x) * Mathf.Rad2Deg;
		
		mPuntoFinalEnergia = Instantiate(World.Instance().mPuntoFinalEnergiaPrefab,Vector3.zero,Quaternion.Euler(euler)) as GameObject;
		
		SetEnergyValue(0f);
	}


	
	
	public override void Activate(Piece _piece)
	{

		// Wires on a switched-off track take no signal, so nothing past them is activated either.
		if (!mTrackSwitchActive)
		{
			return;
		}

		SetEnergyValue(0.0f);
		// Counts how many times a signal has entered this wire. The counter is cleared on Stop,
		// PreparePlay, PrepareClipBuild and RomPlayStopped.
		mLoopCounter++;
		
		
		if (mInitialTime > 0.0f)
		{
			mClipTime = mInitialTime;
			mTotalTime = mInitialTime;
		}
		else
		{
			float previousTime = 0.0f;
			if (_piece is Starter)
			{
				previousTime = ((Starter)_piece).GetRemainSampleTime();
			}
			else if (_piece is ClipContainer)
			{
				previousTime = ((ClipContainer)_piece).GetSampleTime();
			}
			else if (_piece is Wire)
			{
				previousTime = ((Wire)_piece).GetRemainTime();
			}
			mClipTime = previousTime;
			// For example, a previous remaining time of 3 with a 50% share gives mTotalTime 1.5.
			// mClipTime keeps the full 3 so that GetRemainTime can pass the rest downstream.
			mTotalTime = DistributeTime(mClipTime);
		}


		if (mStartWireConnector != null)
		{
			mStartWireConnector.Activate(this);
		}

		mTimer = 0f;
		mActive = true;

	}
	public override void Update()
	{
		base.Update();

		
		if (!mActive || mPaused)
		{
			return;
		}
		
		// The timer only advances while active and not paused, so a pause freezes progress in
		// place.
		mTimer += TimeDelta;
		if (mTimer >= mTotalTime)
		{
			mActive = false;
			// Forces the bar to exactly full, because the last frame can push mTimer past
			// mTotalTime.
			SetEnergyValue(1.0f);


			if (mEndWireConnector != null)
			{
				mEndWireConnector.Activate(this);
			}

			
			if (mOutputPin != null)
			{
				mOutputPin.OnEnterSignal(this);
			}
			else
			{
				// Fan-out: when no output pin exists, every connected wire starts at once and
				// receives this wire's remaining time.
				foreach (Wire wire in mConnections)
				{					
					wire.Activate(this);
				}
			}
		}
		else
		{					
			SetEnergyValue(mTimer / mTotalTime);
		}
	}

	
	public override void OnCircuitAction(Circuit.Action _action, float _param = 0)
	{
		base.OnCircuitAction(_action, _param);
		
		switch (_action)
		{
		case Circuit.Action.Stop:
			SetEnergyValue(0.0f);
			mActive = false;
			mLoopCounter = 0;
			break;
				
		case Circuit.Action.PrepareClipBuild:
		case Circuit.Action.PreparePlay:
			mLoopCounter = 0;
			break;
			
		case Circuit.Action.RomPlay:
			mEnergy.renderer.material.mainTexture = mEnergyTextures[(int)Circuit.SoundType.PLAY];
			break;
		case Circuit.Action.RomTimelineChanged:
			// A negative mRomInitialTime marks a wire that SaveRomTimes has not reached, so it
			// ignores the timeline.
			if (mTrackSwitchActive && mRomInitialTime >= 0.0f)
			{
				if (_param <= mRomInitialTime)
				{
					SetEnergyValue(0.0f);
				}
				else if (_param >= mRomFinalTime)
				{
					SetEnergyValue(1.0f);
				}
				else
				{
					// Linear mapping. For example, initial 2, final 4 and _param 3 give 0.5.
					SetEnergyValue((_param - mRomInitialTime) / (mRomFinalTime - mRomInitialTime));
				}
			}
			break;
		case Circuit.Action.RomPlayStopped:
			SetEnergyValue(0.0f);
			mLoopCounter = 0;
			ChangeEnergyTextureTo(World.Instance().CircuitTrack);
			break;
				
		case Circuit.Action.Pause:
			mPaused = true;
			
			// Remembers whether the marker was showing, so that Resume restores it instead of
			// forcing it on.
			mPuntoFinalEnergiaVisibleEnPausa = mPuntoFinalEnergia.activeSelf;
			mPuntoFinalEnergia.SetActive(false);
			break;
		case Circuit.Action.Resume:
			mPaused = false;
			
			mPuntoFinalEnergia.SetActive(mPuntoFinalEnergiaVisibleEnPausa);		
			break;
			
		case Circuit.Action.Reset:
			SetEnergyValue(0.0f);
			break;

		}
	}
	public override void SaveRomTimes(float _start, float _duration = 0.0f)
	{
		mLoopCounter++;
		mRomInitialTime = _start;
	
		// Computed even when mInitialTime is fixed, but only used in the else branches.
		float ownShare = DistributeTime(_duration);
		
		if (mInitialTime > 0.0f)
		{
			mRomFinalTime = mRomInitialTime + mInitialTime;
		}
		else
		{		
			mRomFinalTime = _start + ownShare;
		}

		if (mOutputPin != null)
		{
			mOutputPin.OnEnterSaveRomTimes(this, mRomFinalTime);
		}
		else
		{
			foreach (Wire wire in mConnections)
			{
				if (mInitialTime > 0.0f)
				{
					wire.SaveRomTimes(mRomFinalTime, 0.0f);
				}
				else
				{
					// For example, start 0, duration 6 and ownShare 2 give this wire the span 0 to
					// 2. Each connected wire is then called with start 2 and duration 4.
					wire.SaveRomTimes(mRomFinalTime, _duration - ownShare);
				}
			}
		}

		if (mStartWireConnector != null)
		{
			mStartWireConnector.SaveRomTimes(mRomInitialTime, 0.0f);
		}
				
		if (mEndWireConnector != null)
		{
			mEndWireConnector.SaveRomTimes(mRomFinalTime, 0.0f);
		}
	}

	
	public override void BuildSoundMap(SoundManager.SoundMapInfo _info, Piece _parent)
	{
		mLoopCounter++;

		if (mOutputPin != null)
		{
			// Signals that end at a Stop piece add nothing to the sound map.
			if (!(mOutputPin.mOwner is Stop))
			{
				// Wires, Switchers or a zero delay continue from the current start. Other parents
				// resume from the previous start point. Both cases add mInitialTime, scaled by
				// 44100 for the sample offset.
				if (_parent is Wire || _parent is Switcher || mInitialTime < 0.001f)
				{
					mOutputPin.OnEnterBuildSoundMap(this, new SoundManager.SoundMapInfo(_info.startTime + mInitialTime, _info.startSample + (int)(mInitialTime * 44100f)));
				}
				else 
				{
					mOutputPin.OnEnterBuildSoundMap(this, new SoundManager.SoundMapInfo(_info.prevStartTime + mInitialTime, _info.prevStartSample + (int)(mInitialTime * 44100f)));
				}
			}
		}
		else
		{		
			foreach (Wire wire in mConnections)
			{
				if (mInitialTime > 0.0f)
				{
					double wireTime = mInitialTime;
					int wireSample = (int)(mInitialTime * 44100.0f);
					if (_parent is Wire)
					{
						wireTime += _info.startTime;
						wireSample += _info.startSample;
					}
					else
					{
						wireTime += _info.prevStartTime;
						wireSample += _info.prevStartSample;
					}
					wire.BuildSoundMap(new SoundManager.SoundMapInfo(wireTime, wireSample), this);
				}
				else
				{
					// With no fixed delay, the incoming info is forwarded unchanged.
					wire.BuildSoundMap(_info, this);
				}
			}
		}
	}

	public override void OnTrackSwitch(bool _active)
	{
		// A piece disabled by a switch cannot be turned back on through this path.
		if (_active && DisabledBySwitch)
		{
			return;	
		}

		base.OnTrackSwitch(_active);
		
		if (_active)
		{
			mWire.renderer.material.mainTexture = mWireTexture;
		}
		else
		{
			mWire.renderer.material.mainTexture = World.Instance().mTrackUnselectedTexture;
		}
	}
	

	public void ChangeEnergyTextureTo(Circuit.SoundType _st)
	{
		mEnergy.renderer.material.mainTexture = mEnergyTextures[(int)_st];
	}
	
	
	
	public float GetRemainTime()
	{
		// Whatever time the wire did not use is handed to the next wire. For example, mClipTime 3
		// minus a finished mTimer of about 1.5 leaves about 1.5.
		return mClipTime - mTimer;
	}



	
	public int LoopTimes
	{
		get {return mLoopTimes;}
		set {mLoopTimes = value;}
	}
	public int LoopCounter
	{
		get {return mLoopCounter;}
	}
	public bool IsValid()
	{		
		// True when the configured loop count matches the count recorded as valid.
		return mLoopTimes == mLoopTimesValid;
	}

	/// <summary>
	/// Depth-first search for the first ClipContainer reached downstream. Switchers answer for
	/// themselves. An output pin with any other owner falls through to mConnections. Returns null
	/// when nothing is found.
	/// </summary>
	public ClipContainer GetEndedClipContainer()
	{
		
		if (mOutputPin != null)
		{
			if (mOutputPin.mOwner is ClipContainer)
			{
				return mOutputPin.mOwner as ClipContainer;
			}
			else if (mOutputPin.mOwner is Switcher)
			{
				return (mOutputPin.mOwner as Switcher).GetEndedClipContainer();
			}
		}
		foreach (Wire wire in mConnections)
		{
			ClipContainer container = wire.GetEndedClipContainer();
			if (container != null)
			{
				return container;
			}
		}
		
		return null;
	}
	public GameObject WireObject
	{
		get { return mWire; }
	}

	private void SetEnergyValue(float _value)
	{
		// The marker shows only strictly inside the wire, so it hides at both ends.
		bool visible = (_value >= 0.0001f) && (_value <= 0.99999);
		mPuntoFinalEnergia.SetActive(visible);
		if (visible)
		{
			// Linear interpolation from the wire's start point to the end connector. The height is
			// pinned to 0.01.
			Vector3 pos = mInitialConnectionToWire + (mEndWireConnector.Position - mInitialConnectionToWire) * _value;
			pos.y = 0.01f;
			mPuntoFinalEnergia.transform.localPosition = pos;
		}
		
		// The energy bar's length is its x scale, so 0 collapses it and 1 shows it fully.
		mEnergy.transform.localScale = new Vector3(_value, 1.0f, 1.0f);
		
	}
	
	/// <summary>
	/// Splits _time between this wire and its downstream wires by x scale. With no connections, the
	/// whole time is kept. With one connection of equal scale, the result is half.
	/// </summary>
	private float DistributeTime(float _time)
	{
		
		if (mConnections.Count == 0)
		{
			return _time;
		}
		
		
		if (mConnections.Count == 1)
		{
			float scaleSum = Scale.x + mConnections[0].Scale.x;
			return _time * (Scale.x / scaleSum);
		}

		float total = 0.0f;
		foreach (Wire wire in mConnections)
		{		
			total += wire.Scale.x;
		}
		// Downstream scales are averaged, not summed. For example, own scale 2 and connections 1
		// and 3 give 8 × 2 / (2 + 2) = 4.
		total /= mConnections.Count;
		total += Scale.x;
		return _time * (Scale.x / total);

	}
	
}
