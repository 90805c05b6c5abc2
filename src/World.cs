/*
 * Runs one level of a circuit puzzle in the scene, through a state machine over State. Awake
 * publishes the single static instance and creates the statistics and Comodines. Start builds the
 * Circuit and Interface, lays out and shuffles clips, and enters Intro or Editing. In Update,
 * Intro runs LevelIntro until it finishes, and Ending waits for the end effect before showing the
 * end menu and recording completion and achievements. The other states forward each frame to the
 * interface, Comodines and statistics. Stopping is deferred: OnGameStop only sets flags, and
 * LateUpdate then stops the mixer and either validates the circuit or returns to Editing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class World : Actor
{
	/// <summary>
	/// Set in Awake. If several World objects exist, the last one to wake wins.
	/// </summary>
	private static World mInstance;
	
	/// <summary>
	/// Bounds of the row in which clips are spread; both are passed through ResolutionAdjuster
	/// before use.
	/// </summary>
	const float mInitialXClipsPosition = 0.5f;
	const float mEndXClipsPosition = 8.9f;
	
	//debug
	[HideInInspector]
	public bool mRandomizeClipsPositions = true;
	
	public enum State
	{
		Intro,
		Editing,
		Playing,
		Paused,
		Ending,
		Ended
	}
	
	/// <summary>
	/// Start always overwrites this with Intro or Editing.
	/// </summary>
	State mState = State.Editing;

	[HideInInspector]
	public GameObject mSetLoopInterfacePrefab;
	
	// HUD info
	[HideInInspector]
	public GameObject mHUDPrefab;
	[HideInInspector]
	public GameObject mHUDBotonMenu;
	[HideInInspector]
	public GameObject mHUDComodinesPrefab;
	[HideInInspector]
	public GameObject mHUDIngameMenu;
	[HideInInspector]
	public GameObject mHUDEndLevelMenu;
	[HideInInspector]
	public GameObject mHUDPlayMode;
	[HideInInspector]
	public GameObject mHUDCapaEfectoPlayPrefab;
	[HideInInspector]
	public GameObject mClipCounterPrefab;

	[HideInInspector]
	public Texture mTrackUnselectedTexture;

	[HideInInspector]
	public Texture mWhiteEnergy;
	
	// Track info
	[HideInInspector]
	public TextAsset mSongTimes;
	
	//debug comodines	
	[HideInInspector]
	public int mNumComodinesColocaBien;
	[HideInInspector]
	public int mNumComodinesShowError;
	
	[HideInInspector]
	public bool mDisableAutomaticLocation;

	Circuit mCircuit;
	Interface mInterface;	
	ClipsStorage mStorage;
	private Comodines mComodines;
	
	Circuit.SoundType mActiveTrack = Circuit.SoundType.Complete;
	float mCircuitSpeed = 1.0f;
	
	[HideInInspector]
	public AudioClip mFastModeStart;//inicio modo fast
	[HideInInspector]
	public AudioClip mFastModeStop;//final modo fast

	//inicio y fin de los tramos fast
	[HideInInspector]
	public AudioClip mFastModeInA;
	[HideInInspector]
	public AudioClip mFastModeInB;
	[HideInInspector]
	public AudioClip mFastModeInC;
	[HideInInspector]
	public AudioClip mFastModeInD;
	[HideInInspector]
	public AudioClip mFastModeInE;

	[HideInInspector]
	public AudioClip mStartLevelA;
	[HideInInspector]
	public AudioClip mStartLevelB;
	[HideInInspector]
	public AudioClip mStartLevelC;
	
	[HideInInspector]
	public GameObject mPuntoFinalEnergiaPrefab;

	/// <summary>
	/// State restored when OnGamePause(false) is called.
	/// </summary>
	State mPrevPauseState;
	/// <summary>
	/// Set together with mValidate by OnGameStop, and consumed and cleared in LateUpdate.
	/// </summary>
	bool mStopGame;
	bool mValidate;
	
	LevelStatistics mLevelStatistics;
	
	bool mPlayingROM;

	GameObject mTutorials;
	
	LevelIntro mLevelIntro;
	
	/// <summary>
	/// Written in LateUpdate when a validated stop is made, and read when Ending finishes.
	/// </summary>
	bool mCircuitWasResolved;

	public override void Awake()
	{
		base.Awake();
		
		mInstance = this;
		
		mStorage = GetComponent<ClipsStorage>();	
		mLevelStatistics = new LevelStatistics();
		mComodines = new Comodines();
		// The same inspector counts are copied again on reset, so each attempt starts with them.
		mComodines.NumColocaBien = mNumComodinesColocaBien;
		mComodines.NumShowError = mNumComodinesShowError;
		
		Core.Create();
	}
	
	public override void Start()
	{
		base.Start();
		
		mTutorials = GameObject.Find("Tutorials");
		// Hidden at start; SetState shows them again when the state leaves Intro.
		if (mTutorials != null)
			mTutorials.SetActive(false);
		
		mCircuit = new Circuit(mSongTimes, mStorage);		
		mInterface = Interface.Create(this, mCircuit);

		// new clips positions system
		SetClipsPositions();

		// A copy is iterated, so changes GenerateInstances makes to mCircuit.Clips cannot disturb
		// the foreach.
		List<Clip> __clips = new List<Clip> (mCircuit.Clips);
		foreach (Clip __clip in __clips)
		{
			__clip.GenerateInstances(mCircuit);
		}
		
		if (GameObject.Find("Intro") != null)
		{
			mLevelIntro = new LevelIntro(this, mCircuit, mInterface);

			SetState(State.Intro);
		}
		else
		{ // without intro comercial
			mInterface.GotoStateNormal();
			SetState(State.Editing);
		}
	}
	
	protected override void OnFirstUpdate()
	{
		base.OnFirstUpdate();
		
		mCircuit.OnFirstUpdate();
		if (mLevelIntro != null)
		{
			// mLevelIntro exists only when an "Intro" object was found, which is also the only way
			// to enter State.Intro.
			mLevelIntro.Start();
		}
	}
	
	public bool IsTutorialActive()
	{
		return mTutorials != null &&
			mTutorials.GetComponent<Tutorial>().IsActive();
	}	

	public override void Update()
	{
		base.Update();
		
		if (mState == State.Intro)
		{
			mLevelIntro.Update();
			
			if (mLevelIntro.HasFinished())
			{
				SetState(State.Editing);
			}
		}
		else if (mState == State.Ending)
		{
			// Ending moves to Ended after the first frame with no end effect playing, so the code
			// below runs once per ending.
			if (!mCircuit.Stop.PlayingEndGameEffect())
			{
				mInterface.ShowEndLevelMenu(mCircuitWasResolved);
				
				SetState(State.Ended);
				
				if (mCircuitWasResolved)
				{
					// The active level number starts at 1, so 1 is subtracted.
					int __idLevel = Core.Instance().ActiveLevel - 1;
					
					LevelsManager __lm = Core.Instance().LevelsManager;
					__lm.LevelCompleted(__idLevel, mLevelStatistics);
					
					// Check achievements
					SocialManager __sm = Core.Instance().SocialManager;
					int __numFinishedLevels = __lm.GetNumFinishedLevels();
					// Matches exact counts, so each of these achievements is set in the frame the
					// finished-level count reaches 5, 10, 15, 20 or 25.
					switch(__numFinishedLevels)
					{
						case 5: 								
							__sm.SetAchievement("ACH_CIR_3");
							break;
						case 10:
							__sm.SetAchievement("ACH_CIR_4");
							break;
						case 15:
							__sm.SetAchievement("ACH_CIR_5");
							break;
						case 20:
							__sm.SetAchievement("ACH_CIR_6");
							break;
						case 25:
							__sm.SetAchievement("ACH_CIR_7");
							break;
					}

					// Solve the first 3 levels @ first try
					if (__idLevel >= 0 && __idLevel <= 2)
					{
						if (__lm.PerfectLevels(0, 2))
						{
							__sm.SetAchievement("ACH_CIR_1");
						}
					}
					
					// Solve 24 levels without track switching
					if (__lm.GetNumLevelsNoTrackUsed() >= 24)
					{
						__sm.SetAchievement("ACH_CIR_2");
					}

					// Solve 10 levels without hints
					if (__lm.GetNumLevelsNoHintsUsed() >= 10)
					{
						__sm.SetAchievement("ACH_CIR_8");
					}
					
					// Index 1 is the second level; its recorded play time must be at most 240.
					if (__idLevel == 1 && __lm.GetLevelInfoByIdx(__idLevel).playTime <= 240f)
					{
						__sm.SetAchievement("ACH_CIR_9");
					}
				}
			}
		}
		else
		{
			mInterface.Update();
			mComodines.Update();
			
			// Paused and Playing also land in this branch, so statistics update while paused but
			// stop once the level has ended.
			if (mState != State.Ended)
			{
				mLevelStatistics.Update();
			}
		}
	}

	public override void LateUpdate()
	{
		base.LateUpdate();
		
		// Acting here, after every Update of the frame, lets the stop take effect only once the
		// frame's work is done.
		if (mStopGame)
		{
			Core.Instance().SoundManager.StopClipMixer();
			
			if (mValidate)
			{
				bool __valid = IsCircuitValid();
				
				// Counted only for validated stops; a plain stop does not add to it.
				mLevelStatistics.CircuitCheckedCount++;
												
				mCircuit.Stop.PlayEndGameEffect();	
				
				mCircuitWasResolved = __valid;
					
				// The end effect started just above is what Update waits on before showing the end
				// menu.
				SetState(State.Ending);
			}
			else
			{
				mCircuit.OnAction(Circuit.Action.Stop);
				SetState(State.Editing);
			}
			
			mInterface.OnGameStop();
				
			mStopGame = false;
			mValidate = false;
		}		
	}
	
	public void OnRomTimelinePosChanged(float _pos)
	{
		mCircuit.OnAction(Circuit.Action.RomTimelineChanged, _pos);
	}
	
	public void OnRomPlay()
	{	
		mCircuit.OnAction(Circuit.Action.RomPlay, 0f);
		
		mCircuit.Starter.ShowActivePlay(false);
		mInterface.ShowComodines(false);
		
		mPlayingROM = true;
	}
	
	public void OnRomPlayStopped()
	{
		mCircuit.OnAction(Circuit.Action.RomPlayStopped, 0f);
		
		mCircuit.Starter.ShowActivePlay(true);
		mInterface.ShowComodines(true);
		mInterface.OnExitPlayMode();
		
		mPlayingROM = false;
	}	

	public void OnApplicationPause(bool _pause)
	{
		if (mInterface != null)
		{
			mInterface.OnApplicationPause(_pause);
		}
		
		if (Core.Instance() != null)
		{
			Core.Instance().SoundManager.OnApplicationPause(_pause);
		}
	}
	
	public void OnGameReset()
	{
		// The stop itself waits for LateUpdate. The state is set to Editing right away, and the
		// deferred plain stop sets Editing again.
		OnGameStop();
		
		mInterface.SetTrackSwitch(Circuit.SoundType.Complete);
		mCircuit.OnAction(Circuit.Action.Reset);
		mComodines.NumColocaBien = mNumComodinesColocaBien;
		mComodines.NumShowError = mNumComodinesShowError;
		mInterface.UpdateComodinesView(false);
		
		if (mTutorials != null)
		{
			if (mTutorials.GetComponent<Tutorial>().IsActive())
				mTutorials.GetComponent<Tutorial>().Reset();
			else
				mTutorials.GetComponent<Tutorial>().Hide();
		}
		
		SetState(State.Editing);
	}
	
	public void OnGamePause(bool _pause)
	{
		if (_pause)
		{
			// Saved before SetState, so resuming returns to Playing or Editing as it was.
			mPrevPauseState = mState;
		
			mCircuit.OnAction(Circuit.Action.Pause);
			mCircuit.Show(false);
			
			if (mTutorials != null)
				mTutorials.SetActive(false);			
			
			SetState(State.Paused);
		}
		else
		{
			mCircuit.OnAction(Circuit.Action.Resume);
			mCircuit.Show(true);
			
			if (mTutorials != null)
				mTutorials.SetActive(true);			
			
			SetState(mPrevPauseState);
		}
	}
	
	public void OnGameStart()
	{
		Starter __starter = mCircuit.Starter;
		
		// The order matters to the Circuit: clips are prepared for the build, the Starter builds
		// the sound map, play is prepared and the Starter activates. Only then does the mixer
		// start.
		mCircuit.OnAction(Circuit.Action.PrepareClipBuild);
		__starter.BuildSoundMap(new SoundManager.SoundMapInfo(0.0), null);
		
		mCircuit.OnAction(Circuit.Action.PreparePlay);
		__starter.Activate(null);		
		
		Core.Instance().SoundManager.PlayClipMixer();
		
		mInterface.OnGameStart();
		
		mLevelStatistics.CircuitPlayCount++;
		
		SetState(State.Playing);
	}
	
	public void OnGameStop(bool _validate = false)
	{
		// we can't stop the game right away, since the current sample block might come after this method's call
		mStopGame = true;
		mValidate = _validate;
	}
	
	public void OnGameAfterWrong()
	{
		mCircuit.OnAction(Circuit.Action.Stop);
		SetState(State.Editing);
	}
	
	// ------------------------------------------------------------
	
	public bool PlayingCircuit
	{
		get { return mState == State.Playing; }	
	}
	
	public bool PlayingROM
	{
		get { return mPlayingROM; }	
	}
	
	public float CircuitSpeed
	{
		get { return mCircuitSpeed; }
		set { mCircuitSpeed = value; }
	}
	
	public Circuit.SoundType CircuitTrack
	{
		get { return mActiveTrack; }
		
		set 
		{ 
			// Assigning the current track does nothing; a change updates both the ROM track and
			// the active track.
			if (value != mActiveTrack)
			{
				mActiveTrack = value; 
				mCircuit.ChangeROMTrack(value);
				mCircuit.ActivateTrack(value);
			}
		}
	}
	
	public LevelStatistics LevelStatistics
	{
		get { return mLevelStatistics; }
	}
	
	public State GetState()
	{
		return mState;
	}

	public Interface Interface
	{
		get { return mInterface; }	
	}
	
	public Comodines Comodines
	{
		get { return mComodines; }	
	}
	
	public Circuit Circuit
	{
		get { return mCircuit; }	
	}	
	
	public ClipsStorage ClipsStorage
	{
		get { return mStorage; }	
	}
	
	public static World Instance()
	{
		return mInstance;
	}
	
	/// <summary>
	/// Only leaving Intro has a side effect, which is showing the tutorials again; Start's first
	/// SetState(Editing) leaves from Editing, so it shows nothing.
	/// </summary>
	void SetState(State _newState)
	{
		State __oldState = mState;
		switch (__oldState)
		{
			case State.Intro:
				if (mTutorials != null)
					mTutorials.SetActive(true);
				break;
				
			default: break;
		}

		mState = _newState;
	}
	
	void SetClipsPositions()
	{
		if (!mDisableAutomaticLocation)
		{
			float __initialX = ResolutionAdjuster.AdjustXPositionToLeft(mInitialXClipsPosition);
			float __endX = ResolutionAdjuster.AdjustXPositionToRight(mEndXClipsPosition);
			float __totalSize = __endX - __initialX;

			float __totalElements = mCircuit.Clips.Count;
			// Every clip gets an equal slot across the row. If the adjusted bounds were 0.5 and
			// 8.9 with 6 clips, the gap is 1.4 and the first centre is 1.2. With no clips the gap
			// is infinite, but no clip is placed.
			float __clipXGap = __totalSize / __totalElements;
			
			// si hay mas de una clip de la misma pista no coinciden bien columnas y filas
			// FORZAMOS columnas y colgamos las clips "sueltas"
			List<Clip> __melodyClips= new List<Clip>();
			List<Clip> __rythmClips= new List<Clip>();
			List<Clip> __bassClips= new List<Clip>();

			List<Clip> __clips = mCircuit.Clips;
			foreach (Clip __clip in __clips)
			{
				switch (__clip.mType)
				{					
				case Circuit.SoundType.Bass: 
					__bassClips.Add(__clip);
					break;
				case Circuit.SoundType.Melody: 
					__melodyClips.Add(__clip);
					break;
				case Circuit.SoundType.Rythm: 
					__rythmClips.Add(__clip);
					break;
				}
			}
			
			// Clips are grouped by type: bass first, then melody, then rhythm, each group in its
			// own run of slots. Clips of other types count toward the gap but are not moved.
			float __initialXClips = __initialX + __clipXGap/2.0f;
			__initialXClips = SetPositions(__bassClips, __initialXClips, __clipXGap); 	
			__initialXClips = SetPositions(__melodyClips, __initialXClips, __clipXGap);
			__initialXClips = SetPositions(__rythmClips, __initialXClips, __clipXGap);
			if (mRandomizeClipsPositions)
			{
				// The shuffle happens within each type, so clips swap places only inside their own
				// group of slots.
				RandomPositions(__melodyClips);
				RandomPositions(__bassClips);
				RandomPositions(__rythmClips);
			}
		}
	}
	
	/// <summary>
	/// Returns the x just past the last clip, which is where the next group starts.
	/// </summary>
	private float SetPositions(List<Clip> _clips, float _start, float _width)
	{
		float __x = _start;
			foreach (Clip __clip in _clips)
		{
			Vector3 __position = __clip.InitialPosition;
			__position.x = __x;
			// A clip already in a container keeps its current position; only its initial and
			// starter positions change.
			if (__clip.Container == null)
				__clip.Position = __position;
				
			__clip.InitialPosition = __position;
			__clip.StarterPosition = __position;
			
			if (__clip.Carcasa != null)
			{
				Vector3 __positionCarcasa = __clip.Carcasa.transform.position;
				__positionCarcasa.x = __x;
				__clip.Carcasa.transform.position = __positionCarcasa;
			}
				
			__x += _width;
		}
		return __x;
	}
	
	void RandomPositions(List<Clip> _clips)
	{
		Vector3[] __positions = new Vector3[_clips.Count];
		for (int __i=0; __i<_clips.Count; ++__i)
		{
			__positions[__i] = _clips[__i].InitialPosition;
		}
		
		// randomize
		Utils.Shuffle(ref __positions);
		
		for (int __i=0; __i<_clips.Count; ++__i)
		{
			if (_clips[__i].Container == null)
				_clips[__i].Position = __positions[__i];
				
			_clips[__i].InitialPosition = __positions[__i];
			_clips[__i].StarterPosition = __positions[__i];
		}
	}
	
	public bool IsPaused()
	{
		return mState == State.Paused;
	}
	
	/// <summary>
	/// Returns false at the first invalid container, wire or switcher, checked in that order. A
	/// circuit with none of them is valid.
	/// </summary>
	bool IsCircuitValid()
	{
		foreach (ClipContainer __container in mCircuit.ClipContainers)
		{
			if (!__container.IsValid())
			{
				return false;
			}
		}
		
		foreach (Wire __wire in mCircuit.Wires)
		{
			if (!__wire.IsValid())
			{
				return false;
			}			
		}
		
		foreach (Switcher __switcher in mCircuit.Switchers)
		{
			if (!__switcher.IsValid())
			{
				return false;
			}					
		}
		
		return true;
	}
	
	/// <summary>
	/// True only if every container holds a clip, and also when there are no containers.
	/// </summary>
	bool AllClipsSet()
	{
		foreach (ClipContainer __container in mCircuit.ClipContainers)
		{
			if (null == __container.Clip)
			{
				return false;
			}
		}
		return true;
	}
}
