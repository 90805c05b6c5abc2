/*
 * A junction point between wires that lights an energy overlay when a wire activates it and hides
 * it on stop. Its point texture follows the track's selection state. SaveRomTimes gives it a
 * single instant, so during timeline scrubbing the overlay shows only once playback is past that
 * instant.
 */
using UnityEngine;

public class WireConnector : Piece
{

	[HideInInspector]
	public Texture[] mEnergyTextures = new Texture[5];
	
	
	
	private GameObject mEnergy;
	private GameObject mPunto;
		
	private Texture mPuntoTexture;

	private Vector3 mInitialPointPosition;
	

	
	
	
	
	
	public override void Awake()
	{
		base.Awake();
		
		mEnergy = transform.Find("punto_rectas_energy").gameObject;
		mEnergy.SetActive(false);
		
		mPunto = transform.Find("punto_rectas").gameObject;
		mPuntoTexture = mPunto.renderer.material.mainTexture;
		// The cached position lets PointToFront raise and lower the point without drifting.
		mInitialPointPosition = mPunto.transform.position;
	}
	


	/// <summary>
	/// The activating piece is ignored; any activation lights the overlay.
	/// </summary>
	public override void Activate(Piece _piece)
	{
		mEnergy.SetActive(true);
	}

	public override void OnTrackSwitch(bool _active)
	{		
		// Mirrors Wire: a piece disabled by a switch is not re-enabled by this call.
		if (_active && DisabledBySwitch)
		{
			return;	
		}
		
		base.OnTrackSwitch(_active);
		
		if (_active)
		{
			mPunto.renderer.material.mainTexture = mPuntoTexture;
		}
		else
		{
			mPunto.renderer.material.mainTexture = World.Instance().mTrackUnselectedTexture;
		}
	}

	
	
	public override void OnCircuitAction(Circuit.Action _action, float _param = 0)
	{
		base.OnCircuitAction(_action, _param);
		
		switch (_action)
		{
		case Circuit.Action.Stop:
			mEnergy.SetActive(false);
			break;
		case Circuit.Action.RomPlay:
			mEnergy.renderer.material.mainTexture = mEnergyTextures[(int)Circuit.SoundType.PLAY];
			break;
		case Circuit.Action.RomTimelineChanged:
			if (mTrackSwitchActive && mRomInitialTime >= 0.0f)
			{
				// Start and final time are equal here, so scrubbing exactly onto the instant still
				// takes this branch and hides the overlay.
				if (_param <= mRomInitialTime)
				{
					mEnergy.SetActive(false);
				}
				else if (_param >= mRomFinalTime)
				{
					mEnergy.SetActive(true);
				}
			}
			break;
		case Circuit.Action.RomPlayStopped:

			ChangeEnergyTextureTo(World.Instance().CircuitTrack);
			mEnergy.SetActive(false);
			break;
		}
	}
	

	
	public void ChangeEnergyTextureTo(Circuit.SoundType _st)
	{
		mEnergy.renderer.material.mainTexture = mEnergyTextures[(int)_st];
	}
	
	

	public void PointToFront(bool _front)
	{
		if (_front)
		{
			// Lifts the point 0.1 on y, presumably so it draws in front of overlapping wires.
			mPunto.transform.position = mInitialPointPosition + new Vector3(0, 0.1f, 0);
		}
		else
		{
			mPunto.transform.position = mInitialPointPosition;
		}
	}
	
	
	

	public override void SaveRomTimes(float _start, float _duration = 0.0f)
	{
		mRomInitialTime = _start;
		// A connector has no duration, so _duration is ignored and the span collapses to _start.
		mRomFinalTime = _start;
	}

}
