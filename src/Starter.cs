/*
 * Start piece of the circuit, whose activation starts each pass along it. Activate, BuildSoundMap
 * and SaveRomTimes all forward through the output pin. Along the way it adds its own song to the
 * sound map when the complete track is selected, and it passes the song length on as the first
 * duration. It also drives the shared clip mixer on circuit actions. It shows one of four
 * play-button variants, one per sound type, and times that variant's loop animation to mBPM.
 */
using UnityEngine;

public class Starter : Piece
{
	[HideInInspector]
	public AudioClip mLevelOpening;

	GameObject mBotonesPlay;
	GameObject mActivePlay;
	GameObject mStop;
	GameObject mPlayMode;
	
	[HideInInspector]
	public float mBPM = 80f;
	
	[HideInInspector]
	public string mOGGAudio = string.Empty;
	
	public override void Awake() 
	{ 
		base.Awake();
		mStop				= transform.Find("circulo_piezas_stop_icon").gameObject;
		mBotonesPlay = transform.Find("botones_play").gameObject;
		mPlayMode = transform.Find("Playmode_padre").gameObject;
		mActivePlay			= mBotonesPlay.transform.Find("play_blue_energy").gameObject;
		
		// Hides every child of the button group, then re-enables only the group itself, leaving
		// SetPlayButtonByType to show one variant.
		Utils.SetObjectHierarchyActive(mBotonesPlay, false);
		mBotonesPlay.SetActive(true);
		mPlayMode.SetActive(false);
		
		
		// The button starts on the Complete variant; ActivateTrackSwitch changes it later.
		SetPlayButtonByType(Circuit.SoundType.Complete);
	}

	public override void Start()
	{
		base.Start();
	}

	public override void Update()
	{
		base.Update();
	}

	public override void Activate(Piece _piece)
	{
		// This is play button pressed
		if(mOutputPin != null)
		{
			mOutputPin.OnExitSignal(this);
		}
		
		// After the signal goes out, the play sign hides and the stop icon shows until a Stop
		// action restores them.
		ShowPlaySign(false);
	}

	public override void BuildSoundMap(SoundManager.SoundMapInfo _info, Piece _parent)
	{
		if(mOGGAudio != null && World.Instance().CircuitTrack == Circuit.SoundType.Complete)
			_info.AddClip(mOGGAudio);
		
		// This is play button pressed
		if(mOutputPin != null)
		{
			// The output pass receives a new SoundMapInfo built from _info rather than _info
			// itself.
			mOutputPin.OnExitBuildSoundMap(this, new SoundManager.SoundMapInfo(_info));
		}
	}
	
	public override void SaveRomTimes(float _start, float _duration = 0)
	{
		// With no song, the duration passed on stays 0.
		float songDuration = 0;
		mRomInitialTime = _start;
	
		if(mOGGAudio != null)
		{
			AudioBuffer buffer = World.Instance().ClipsStorage.GetAudioBuffer(mOGGAudio);
			songDuration = buffer.Length;
		}
		
		// This is play button pressed
		if(mOutputPin != null)
		{
			// The song length is handed on as the duration, e.g. a 12.5 s buffer started at 0
			// passes start 0 and duration 12.5.
			mOutputPin.OnExitSaveRomTimes(this, _start, songDuration);
		}
	}
	
	public override void OnCircuitAction(Circuit.Action _action, float _param = 0)
	{
		base.OnCircuitAction(_action, _param);
		
		switch (_action)
		{
			case Circuit.Action.PrepareClipBuild:
				// The mixer is emptied before a new sound map is built.
				Core.Instance().SoundManager.ClearClipMixer();
				break;
			case Circuit.Action.Stop:
				ShowPlaySign(true);
				break;
			case Circuit.Action.Pause:
				Core.Instance().SoundManager.PauseClipMixer();
				mPaused = true;
				break;
			case Circuit.Action.Resume:
				Core.Instance().SoundManager.ResumeClipMixer();
				mPaused = false;
				break;
			case Circuit.Action.Reset:
				// Runs after the base Reset has cleared mPaused and re-enabled the track switch.
				Core.Instance().SoundManager.StopClipMixer();
				Core.Instance().SoundManager.ClearClipMixer();
				break;
		}
	}
	
	public float GetRemainSampleTime()
	{
		if(mOGGAudio != null)
			return World.Instance().ClipsStorage.GetAudioBuffer(mOGGAudio).Length;
		return 0;
	}

	public void ActivateTrackSwitch(Circuit.SoundType _st)
	{
		// Selecting the track that is already active does nothing; otherwise the button variant
		// changes before the world's track is set.
		if(_st == World.Instance().CircuitTrack)
			return;
		
		SetPlayButtonByType(_st);
		World.Instance().CircuitTrack = _st;
	}
	
	public void ShowActivePlay(bool _show)
	{
		// The active play variant and the play-mode group are always shown opposite to each other.
		mActivePlay.SetActive(_show);
		mPlayMode.SetActive(!_show);
	}
	
	public void PlayStartAnim(bool _play)
	{
		if(_play)
		{
			if(!mActivePlay.animation.isPlaying)
				mActivePlay.animation.Play();
		}
		else
		{
			if(mActivePlay.animation.isPlaying)
				mActivePlay.animation.Stop();
		}
	}
	
	public bool IsPlayingStartAnim()
	{
		return mActivePlay.animation.isPlaying;
	}
	
	protected override void OnFirstUpdate()
	{
		base.OnFirstUpdate();
		Core.Instance().SoundManager.PlayClip(mLevelOpening);
	}

	void ShowPlaySign(bool _show)
	{
		mActivePlay.SetActive(_show);
		mStop.SetActive(!_show);
	}
	
	void SetPlayButtonByType(Circuit.SoundType _st)
	{
		// The loop's time is read from the old variant and applied to the new one, so the pulse
		// keeps its phase across the switch.
		float timeAnim = 0;
		
		if(mActivePlay != null)
			timeAnim = mActivePlay.animation["Boton_play_scalado_loop"].time;
		
		mActivePlay.SetActive(false);
		
		switch ( _st )
		{
			case Circuit.SoundType.Complete:
				mActivePlay	= mBotonesPlay.transform.Find("play_blue_energy").gameObject;
				break;
			case Circuit.SoundType.Rythm:
				mActivePlay = mBotonesPlay.transform.Find("play_ritmo").gameObject;
				break;
			case Circuit.SoundType.Melody:
				mActivePlay = mBotonesPlay.transform.Find("play_melodia").gameObject;
				break;
			case Circuit.SoundType.Bass:
				mActivePlay = mBotonesPlay.transform.Find("play_bajo").gameObject;
				break;
		}
		
		mActivePlay.SetActive(true);
		mActivePlay.animation["Boton_play_scalado_loop"].time = timeAnim;
		// Beats per second set the loop speed, e.g. the default 80 BPM plays it at 80/60, about
		// 1.33 times normal.
		mActivePlay.animation["Boton_play_scalado_loop"].speed = mBPM / 60f;
	}
}
