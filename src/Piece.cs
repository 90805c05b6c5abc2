/*
 * Base class for circuit pieces. It holds the links to an input and an output Pin and the
 * per-piece run state: paused, track-switch active, disabled by a switch, and the ROM start and
 * end times. It also declares the virtual hooks that Pin calls when a signal, a sound-map build or
 * a ROM-time pass reaches the piece.
 */
using UnityEngine;

public class Piece : Actor
{
	protected float mRomFinalTime;
	protected bool mPaused = false;
	protected bool mDisabledBySwitch = false;
	protected bool mTrackSwitchActive = true;
	/// <summary>
	/// Starts at -1, which Switcher reads as meaning no start time has been saved yet.
	/// </summary>
	protected float mRomInitialTime = -1;
	
	[HideInInspector]
	public Pin mInputPin;
	
	[HideInInspector]
	public Pin mOutputPin;
	
	public Pin InputPin            {get { return mInputPin; }  set { mInputPin = value;}}
	public bool TrackSwitchActive  {get { return mTrackSwitchActive; }}
	public Pin OutputPin           {get { return mOutputPin; }  set { mOutputPin = value;}}
	public bool DisabledBySwitch   {get { return mDisabledBySwitch; }  set { mDisabledBySwitch = value;}}
		
	public override void Awake()
	{
		base.Awake();
    }

	public virtual void	Activate(Piece _piece){}
	
	public virtual void BuildSoundMap(SoundManager.SoundMapInfo _info, Piece _parent){}
	
	public virtual void SaveRomTimes(float _start, float _duration = 0){}
	
	public virtual void OnCircuitAction(Circuit.Action _action, float _param = 0)
	{
		switch (_action)
		{
			// Reset clears the pause flag and turns the track switch back on, but leaves
			// DisabledBySwitch and the ROM times as they are.
			case Circuit.Action.Reset:
				mPaused = false;
				mTrackSwitchActive = true;
				break;
		}
	}

	public virtual void OnTrackSwitch(bool _active)
	{
		mTrackSwitchActive = _active;
	}

	protected float TimeDelta 
	{
		get
		{
			// Frame time scaled by the circuit speed, e.g. a 0.02 s frame at speed 2 gives 0.04.
			return Time.deltaTime * World.Instance().CircuitSpeed;
		}
	}
}
