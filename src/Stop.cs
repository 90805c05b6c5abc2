/*
 * End piece of the circuit. A signal reaching it calls the World's OnGameStop, and
 * PlayEndGameEffect plays the animations of its four mTomasTierra children one after another.
 * Start turns the icon and those children to face the input wire. Update moves to the next child
 * when the current animation ends, and Stop, Reset or PrepareClipBuild actions hide all of them.
 */
using UnityEngine;

public class Stop : Piece
{
	[HideInInspector]
	public AudioClip mAudioFinalCheck;
	
	[HideInInspector]
	public AudioClip mAudioOpenRectangle;
	
	[HideInInspector]
	public AudioClip mAudioLevelOk;

	public override void Awake() 
	{ 
		base.Awake();
		
		// The children are found by names numbered 1 to 4, one for each slot of the fixed
		// four-element array.
		for(int i = 0; i < mTomasTierra.Length; i++)
			mTomasTierra[i] = transform.Find("circuito_tomatierra_0" + (i + 1)).gameObject;
	}

	public override void Start()
	{
		base.Start();
		
		// The input pin's first connection is taken as a Wire, and the yaw is the heading from
		// this piece to that wire's end connector, e.g. a connector straight along +z gives -90
		// degrees.
		Wire wire = mInputPin.mConnectedPieces[0] as Wire;
		Vector3 direction = (wire.mEndWireConnector.Position - Position).normalized;
		float angle = -Mathf.Atan2(direction.z, direction.x) * Mathf.Rad2Deg;
		this.transform.Find("icono_tomatierra").rotation = Quaternion.Euler(0,angle,0);
		
		for(int i = 0; i < mTomasTierra.Length; i++)
		{
			mTomasTierra[i].transform.rotation = Quaternion.Euler(0,angle,0);
		}
	}

	public override void Update()
	{
		base.Update();
		
		if(mEndingAnim)
		{	
			if(mEndingAnimIdx == 0 && !mTomasTierra[0].activeSelf)
				mTomasTierra[0].SetActive(true);
			
			// When the current child's animation stops, the next child is shown and restarted from
			// its beginning. After the fourth, the flag clears and PlayingEndGameEffect returns
			// false.
			if(!mTomasTierra[mEndingAnimIdx].animation.isPlaying)
			{
				mEndingAnimIdx++;
				
				if(mEndingAnimIdx < mTomasTierra.Length)
				{
					mTomasTierra[mEndingAnimIdx].SetActive(true);
					mTomasTierra[mEndingAnimIdx].animation.Stop();
					mTomasTierra[mEndingAnimIdx].animation.Play();
				}
				else
				{
					mEndingAnim = false;
				}
			}	
		}
	}
	
	public override void OnCircuitAction(Circuit.Action _action, float _param = 0)
	{
		base.OnCircuitAction(_action, _param);
		
		switch (_action)
		{
			case Circuit.Action.PrepareClipBuild:
			// Preparing a build, stopping and resetting all hide the sockets and end their effect, so a
			// new run starts without it.
			case Circuit.Action.Stop:
			case Circuit.Action.Reset:
				for(int i = 0; i < mTomasTierra.Length; i++)
					mTomasTierra[i].SetActive(false);
				mEndingAnim = false;
				break;
		}
	}
	
	public override void Activate(Piece _piece)
	{
		World.Instance().OnGameStop(true);
	}
	
	public bool PlayingEndGameEffect()
	{
		return mEndingAnim;
	}
		
	public void PlayEndGameEffect()
	{
		// Resets the sequence to the first child, starts it and plays the final-check sound once.
		mEndingAnimIdx = 0;
		mEndingAnim =  true;
		
		mTomasTierra[0].SetActive(true);
		mTomasTierra[0].animation.Stop();
		mTomasTierra[0].animation.Play();
		
		Core.Instance().SoundManager.PlayClip(mAudioFinalCheck);
	}
	
	/// <summary>
	/// mEndingAnimIdx is the child whose animation is running and is read only while mEndingAnim is
	/// set.
	/// </summary>
	bool mEndingAnim;
	int mEndingAnimIdx;
	GameObject[] mTomasTierra = new GameObject[4];
}
