/*
 * Joins a chain of ClipContainer nodes, from mFirstNode to mLastNode, into one loop whose repeat
 * count is stored on mFirstWire. Start walks the chain through each node's first output wire,
 * registers itself on the first and last nodes, and sets up the counter display. The nodes then
 * call StartLoop, StopLoop and SetLoopCounter during play. Each read of Clip mixes every node's
 * passes, in chain order, into one ClipMixer.
 */
using UnityEngine;
using System.Collections.Generic;

public class NodesLooper : Playable
{
	[HideInInspector]
	public ClipContainer mFirstNode;
	[HideInInspector]
	public ClipContainer mLastNode;

	[HideInInspector]
	public Wire mFirstWire;

	ClipMixer mClip;
	List<ClipContainer> mNodes = new List<ClipContainer>();

	GameObject mCirculos;
	GameObject mArrows;
	GameObject mParticles;
	Texture mTexture;

	GameObject mLoopCounter;
	GameObject mComodinFichaMalColocada;

	bool mTrackSwitchActive = true;
	
	bool mHasAchievement;
	//--------------------------------------------------------------
	public override void Start()
	{
		base.Start();

		mCirculos = transform.Find("circulo_piezas_loop").gameObject;
		mArrows = transform.Find("loop/circulo_piezas_loop_arrow").gameObject;
		mParticles = transform.Find("Particles_bluecircle_roto_one_wave").gameObject;
		mComodinFichaMalColocada = transform.Find("comodin_ficha_mal_colocada").gameObject;

		mTexture = mArrows.renderer.material.mainTexture;
		
		mLoopCounter = transform.Find("Numero").gameObject;
		SetLoopCounter(LoopTimes);
		ShowLoopValue();

		mParticles.particleEmitter.emit = false;

		// Both ends are added directly; the walk adds only the nodes between them.
		mNodes.Add(mFirstNode);
		for(ClipContainer node = GetNextNode(mFirstNode); node != mLastNode; node = GetNextNode(node))
			mNodes.Add(node);
		
		mNodes.Add(mLastNode);

		mClip = new ClipMixer();

		// Turning both loop lines and then hiding them leaves them aimed at the right wires for
		// when the Clip setter shows them.
		mFirstNode.ShowLoopLines(null, false);
		mFirstNode.HideLoopLines();
		mFirstNode.NodesLooper = this;
		mLastNode.LastNodeLooper = this;

		// Looked up once, so Update sets the achievement at most once.
		mHasAchievement = Core.Instance().SocialManager.HasAchievement("ACH_CIR_12");
	}
	//--------------------------------------------------------------
	public override void Update()
	{
		base.Update();

		if(!mHasAchievement && IsValid())
		{
			Core.Instance().SocialManager.SetAchievement("ACH_CIR_12");
			mHasAchievement = true;
		}
	}
	//--------------------------------------------------------------
	public AudioClip Clip { get { ComposeClip(); return mClip.Clip; } }
	//--------------------------------------------------------------
	public int LoopTimes
	{
		get { return mFirstWire.LoopTimes; }
		// Setting the count writes it to the first wire and refreshes the display.
		set { mFirstWire.LoopTimes = value;	SetLoopCounter(value); }
	}
	//--------------------------------------------------------------
	public void StartLoop()
	{
		mArrows.animation.Play();
		mParticles.particleEmitter.emit = true;
	}
	//--------------------------------------------------------------
	public void StopLoop()
	{
		mArrows.animation.Stop();
		// Stopping also puts the arrows back to identity rotation.
		mArrows.transform.rotation = Quaternion.identity;
		mParticles.particleEmitter.emit = false;
	}
	//--------------------------------------------------------------
	public void OnTrackSwitch(bool _active)
	{
		Texture texture = _active? mTexture : World.Instance().mTrackUnselectedTexture;
		mCirculos.renderer.material.mainTexture = texture;
		mArrows.renderer.material.mainTexture = texture;

		if(_active)	ShowLoopValue();
		else HideLoopValue();

		mTrackSwitchActive = _active;
	}
	//--------------------------------------------------------------
	public bool TrackSwitchActive { get { return mTrackSwitchActive; } }
	//---------------------------------------------------
	public void ShowComodinFichaMalPuesta(bool _show)
	{
		if(_show)
		{
			mComodinFichaMalColocada.animation["animacion_comodin_cruz"].time = 0.0f;
			mComodinFichaMalColocada.animation.Play();
		}

		mComodinFichaMalColocada.SetActive(_show);
	}
	//--------------------------------------------------
	public bool IsPlayingComodinFichaMalPuesta() { return mComodinFichaMalColocada.animation.isPlaying;  }
	//--------------------------------------------------------------
	void ComposeClip()
	{
		// Rebuilt on every read of Clip. Buffers are placed end to end, and composing stops at the
		// first node without a clip. For example, passes of 2, 2 and 3 s start at 0, 2 and 4.
		mClip.Clear();

		float currentTime = 0;
		foreach(ClipContainer node in mNodes)
		{
			if(node.Clip == null) 
				break;

			for(int i=0; i<node.LoopTimes; ++i) 
			{ 
				AudioBuffer buffer = node.Clip.GetAudioBuffer(i);
				mClip.AddAudioBuffer(buffer, currentTime, true);
				currentTime += buffer.Length;
			}
		}
	}
	//--------------------------------------------------------------
	ClipContainer GetNextNode(ClipContainer _node)
	{
		// Only the first wire on the output pin is followed, to the piece that owns its output
		// pin.
		Wire w = _node.mOutputPin.mConnectedPieces[0] as Wire;
		if(w != null && w.mOutputPin != null)
			return w.mOutputPin.mOwner as ClipContainer;

		Debug.Log("Error! conexion de wires en nodes looper");
		return null;
	}
	//--------------------------------------------------------------
	public void SetLoopCounter(int _value)
	{
		// Counts of 1 or less hide the number.
		if(_value <= 1)
			mLoopCounter.SetActive(false);
		else
		{
			mLoopCounter.SetActive(true);
			mLoopCounter.GetComponent<Text>().Set(_value.ToString());
		}
	}
	//--------------------------------------------------
	public void HideLoopValue()
	{
		mLoopCounter.SetActive(false);
	}
	//--------------------------------------------------
	public void ShowLoopValue()
	{
		mLoopCounter.SetActive(LoopTimes > 1);
	}
	//--------------------------------------------------------------
	public bool IsValid()
	{
		return mFirstWire.IsValid();
	}
}
