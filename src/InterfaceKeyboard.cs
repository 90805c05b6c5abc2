/*
 * Turns mouse input into circuit actions. Each frame, Update lets the base class update first. It
 * then handles ROM timeline scrubbing in playing mode and passes control to the editing or playing
 * handler, depending on the world's state. In editing, a press moves through an internal state
 * machine whose handlers return true once the gesture ends; UpdateEditing then treats the release
 * as a tap, a drop or nothing, and clears the fields captured at press time. In playing, holding
 * on empty space speeds up the circuit's clips until the button is released or the game stops.
 */
using UnityEngine;

public class InterfaceKeyboard : Interface
{
	/// <summary>
	/// True from the first handled frame of a press until UpdateEditing resolves its release.
	/// ShowSetLoopInterface also sets it, so the release path still runs after that interface
	/// closes.
	/// </summary>
	bool mMousePressed;
	/// <summary>
	/// Seconds held during editing, compared with mPressTime (tap versus hold) and mSetLoopTime
	/// (hold opens loop settings).
	/// </summary>
	float mMousePressedTimer;
	/// <summary>
	/// These are captured under the pointer when the press begins, stay fixed for the whole gesture
	/// and are nulled together on release.
	/// </summary>
	Clip mClipPressed;
	ClipContainer mClipContainerPressed;
	NodesLooper mNodesLooperPressed;
	
	InternalState 	mInternalState;
	Vector2 		mInitialMousePos;
	
	/// <summary>
	/// Set when entering or leaving the in-game menu so that press is not treated as an editing
	/// action; cleared once the button is up.
	/// </summary>
	bool mIgnoreInput;

	/// <summary>
	/// The container whose clip is pushed aside while a clip of the same type is dragged over it.
	/// Only one is kept, and it is restored with DesplazaClip(Vector3.zero, false).
	/// </summary>
	ClipContainer mClipContainerDesplazado;

	bool mClipSpeededUp;
	float mTimerSpeededUp;

	/// <summary>
	/// Phases of an editing gesture. The handler for each phase returns true once the gesture is
	/// over.
	/// </summary>
	enum InternalState
	{
		Normal = 0,
		WaitingToMoveClip,
		MovingClip,
		SettingLoop,
	}


	public InterfaceKeyboard(World _world, Circuit _circuit) : base(_world, _circuit)
	{
		
	}

	public override void Update ()
	{
		base.Update();

		// juegito
		if(mState == State.PlayingMode)
		{
			// Runs before the IsValidToOperate gate, so scrubbing still works when the other
			// handlers are skipped.
			UpdatePlayingMode();
		}

		if(!IsValidToOperate())
			return;

		switch(mWorld.GetState())
		{
		case World.State.Editing:
			UpdateEditing();
			break;

		case World.State.Playing:
			UpdatePlaying();
			break;
		}
	}


	//----------------------------------------------------
	public override void OnGameStart()
	{
		base.OnGameStart();
	}

	//----------------------------------------------------
	public override void OnGameStop()
	{
		base.OnGameStop();

		// A game stop during a hold must also restore normal clip speed, applying the same
		// 6-second check as a release.
		if(mClipSpeededUp)
		{
			SetCircuitClipSpeed(1f, 1f);
			mClipSpeededUp = false;

			if(mTimerSpeededUp >= 6f)
			{
				Core.Instance().SocialManager.SetAchievement("ACH_CIR_13");
			}
		}
	}

	//----------------------------------------------------
	protected override void OnStateChanged(State _prev, State _actual)
	{
		base.OnStateChanged(_prev, _actual);

		// evito que se ejecute la instruccion si he salido hacia atrás
		if(_prev == State.IngameMenu || _actual == State.IngameMenu)
		{
			// Either direction counts, so the click that opened or closed the menu is skipped by
			// UpdateEditingNormal.
			mIgnoreInput = true;
		}
	}

	//----------------------------------------------------
	void UpdatePlaying()
	{
		if(mClipSpeededUp)
		{
			mTimerSpeededUp += Time.deltaTime;
		}		
		
		if(Input.GetMouseButtonDown(0))
		{
			bool speedUpClips = false;

			// Priority goes to the starter, then the ROM button (both stop the game), then the
			// first pulsable container under the pointer; only a press on none of these speeds
			// clips up.
			if(Utils.IsGameObjectUnderPos(mCircuit.Starter.gameObject, Input.mousePosition))
			{
				mWorld.OnGameStop(false);
			}
			else if( (mCircuit.ROM != null) && Utils.IsGameObjectUnderPos(mCircuit.ROM.Button, Input.mousePosition))
			{
				mWorld.OnGameStop(false);
			}
			else
			{
				speedUpClips = true;
				foreach(ClipContainer container in mCircuit.ClipContainers)
				{
					if(container.mPulsable)	// we only check containers that are pulsable (and that obviously exist)
					{
						if(Utils.IsGameObjectUnderPos(container.gameObject, Input.mousePosition))	// speed-mode only works if you touch in an empty space
						{		
							speedUpClips = false;
							container.OnPress();							
							break;
						}
					}
				}
			}

			if(speedUpClips)
			{
				SetCircuitClipSpeed(mCircuitSpeedUpValue, mCircuitSpeedUpVolume);
				mClipSpeededUp = true;
				mTimerSpeededUp = 0f;
			}
		}
		else if(!Input.GetMouseButton(0) && mClipSpeededUp)
		{
			SetCircuitClipSpeed(1f, 1f);
			mClipSpeededUp = false;
			
			if(mTimerSpeededUp >= 6f)
			{
				Core.Instance().SocialManager.SetAchievement("ACH_CIR_13");
			}
		}
	}

	//----------------------------------------------------
	bool UpdateEditingNormal()
	{
		// Returns false while a press that is not ignored is held, and true otherwise.
		// UpdateEditing skips the button-down frame, so this first sees a press one frame later.
		if(Input.GetMouseButton(0))
		{
			if(!mIgnoreInput)
			{
				// Incremented before the first-frame check and reset to 0 there, so timing starts
				// on the first handled frame.
				mMousePressedTimer += Time.deltaTime;
				
				if(!mMousePressed)
				{
					mMousePressed = true;
					mMousePressedTimer = 0;

					bool romButtonMissed = true; // in this zone pressing play takes no effect
					if(mCircuit.ROM != null)
					{
						if(Utils.IsGameObjectUnderPos(mCircuit.ROM.Button, Input.mousePosition))
						{
							romButtonMissed = false;
							OnEnterPlayMode();
						}
					}
					
					// When the ROM button is missed, a switcher wins, then a comodin, and
					// otherwise the objects under the pointer are captured for a gesture. Switcher
					// and comodin presses leave the captured fields null, so their release does
					// nothing further.
					if(romButtonMissed)
					{
						Switcher switcher = GetSwitcherUnderPosition(Input.mousePosition, true);
						Comodines.Type comodin = GetComodinUnderPosition(Input.mousePosition);
						
						if(switcher != null)
						{
							switcher.IncSwitch();
						}
						else if(comodin != Comodines.Type.None)
						{
							mWorld.Comodines.Activate(comodin);
						}
						else
						{
							mClipContainerPressed = GetClipContainerUnderPosition(Input.mousePosition, true);
							mClipPressed = GetClipUnderPosition(Input.mousePosition, false, null);
							mNodesLooperPressed = GetNodesLooperUnderPosition(Input.mousePosition);
							mInitialMousePos = Input.mousePosition;
						}
					}

				}
				else
				{
					// An enabled clip goes to WaitingToMoveClip at once, while a container or
					// looper must be held longer than mSetLoopTime before loop settings open.
					if( mClipPressed != null && mClipPressed.Enabled )
					{
						SetState(InternalState.WaitingToMoveClip);
					}
					else if( mClipContainerPressed != null && mMousePressedTimer > mSetLoopTime )
					{
						SetState(InternalState.SettingLoop);
					}
					else if( mNodesLooperPressed != null && mMousePressedTimer > mSetLoopTime )
					{
						SetState(InternalState.SettingLoop);
					}
				}
				
				return false;
			}
		}
		else
		{
			mIgnoreInput = false;
		}
		return true;
	}
	
	//----------------------------------------------------
	bool UpdatePlayingMode()
	{
		// Update ignores the return value. Presses are ignored while a tutorial runs.
		if(mWorld.IsTutorialActive())
			return true;

		if(Input.GetMouseButtonDown(0))
		{
			if(mCircuit.ROM != null)
			{
				if(Utils.IsGameObjectUnderPos(mCircuit.ROM.Button, Input.mousePosition))
				{
					OnClipPressed(mCircuit.ROM, mCircuit.ROM.Clip);
				}
				else if(Utils.IsGameObjectUnderPos(mCircuit.ROM.Timeline, Input.mousePosition))
				{
					if(mPlayingClip == mCircuit.ROM)
					{
						// The pointer's fraction along the timeline is scaled by the clip length;
						// for example, pos 0.25 on length 8 reports 8 × 0.25 = 2.
						float pos = GetROMTimelineDeltaPos(mCircuit.ROM.Timeline, GetWorldPosition(Input.mousePosition));
						mCircuit.ROM.SetTimelinePos(pos);
						mWorld.OnRomTimelinePosChanged(pos * mCircuit.ROM.Clip.length);
					}
				}
			}
			return false;
		}
		else if(Input.GetMouseButton(0))
		{
			// While the button is held over the playing ROM's timeline, scrubbing repeats every
			// frame at reduced volume. Every frame the button is up, volume returns to 1.
			if(mPlayingClip == mCircuit.ROM &&
			   Utils.IsGameObjectUnderPos(mCircuit.ROM.Timeline, Input.mousePosition))
			{
				if(mPlayingClip == mCircuit.ROM)
				{
					float pos = GetROMTimelineDeltaPos(mCircuit.ROM.Timeline, GetWorldPosition(Input.mousePosition));
					mCircuit.ROM.SetTimelinePos(pos);
					mWorld.OnRomTimelinePosChanged(pos * mCircuit.ROM.Clip.length);

					// fake a backspin						
					mPlayingClip.SetVolume(0.15f);
				}
			}

		}
		else if(mPlayingClip == mCircuit.ROM)
		{
			// restore normal volume
			mPlayingClip.SetVolume(1.0f);
		}
		
		return true;
	}

	//----------------------------------------------------
	bool UpdateEditingMovingClip()
	{
		// The clip follows the pointer. Hovering a container that holds a clip of the same mType
		// pushes that clip aside, after first restoring any previously displaced container.
		// Leaving all containers or releasing the button restores it.
		if(Input.GetMouseButton(0))
		{
			Vector3 newPos = GetWorldPosition(Input.mousePosition);
			mClipPressed.Position = newPos;
			
			ClipContainer container = GetClipContainerUnderPosition(Input.mousePosition, false);
			if(container != null)
			{
				if(container != mClipContainerDesplazado && container.Clip != null && container.Clip.mType == mClipPressed.mType)
				{
					if(mClipContainerDesplazado != null)
					{
						mClipContainerDesplazado.DesplazaClip(Vector3.zero, false);
					}
					
					container.DesplazaClip(newPos, true);
					
					mClipContainerDesplazado = container;
				}
			}
			else
			{
				if(mClipContainerDesplazado != null)
				{
					mClipContainerDesplazado.DesplazaClip(Vector3.zero, false);
					mClipContainerDesplazado = null;
				}
			}
			
			return false;
		}
		else
		{
			if(mClipContainerDesplazado != null)
			{
				mClipContainerDesplazado.DesplazaClip(Vector3.zero, false);
				mClipContainerDesplazado = null;
			}
		}
		
		return true;
	}
	
	//----------------------------------------------------
	bool UpdateEditingWaitingToMoveClip()
	{
		// A clip pressed over a container starts moving only after a drag beyond mMinMovOffset,
		// while any other clip also starts after a hold longer than mPressTime. Example: with an
		// offset of 10, moving (6,8) gives a magnitude of 10, which is not greater, so there is no
		// move yet.
		if(Input.GetMouseButton(0))
		{
			mMousePressedTimer += Time.deltaTime;
			
			Vector2 actualMousePos = Input.mousePosition;
			
			bool move = false;
			if(mClipContainerPressed != null)
			{
				Vector2 offset = mInitialMousePos - actualMousePos;
				move = offset.magnitude > mMinMovOffset;
			}
			else
			{
				move = (mMousePressedTimer > mPressTime) || ((mInitialMousePos - actualMousePos).magnitude > mMinMovOffset);
			}
			
			if(move)
			{
				mClipPressed.OnClipStartMove();
				
				if(mClipPressed.Container != null)
				{
					mClipPressed.Container.Clip = null;
				}
				
				mClipPressed.Position = GetWorldPosition(actualMousePos);
				
				SetState(InternalState.MovingClip);
			}
			else if(mMousePressedTimer > mSetLoopTime)
			{
				SetState(InternalState.SettingLoop);
			}
			
			return false;
		}
		
		return true;
	}


	//----------------------------------------------------
	public override void ShowSetLoopInterface(Actor _actor) 
	{
		base.ShowSetLoopInterface(_actor);
			
		// Assigned directly, because SetState would call base.ShowSetLoopInterface a second time.
		mInternalState = InternalState.SettingLoop;
		mMousePressed = true;
	}
	
	//----------------------------------------------------
	bool UpdateEditingSettingLoop()
	{
		// Waits until the base interface leaves SettingLoop, then ends the gesture.
		if(mState != InterfaceKeyboard.State.SettingLoop)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	//----------------------------------------------------
	void UpdateEditing()
	{
		// The button-down frame serves only the starter and the track switches; the state machine
		// runs on every other frame, including the release.
		if(Input.GetMouseButtonDown(0))
		{
			if(Utils.IsGameObjectUnderPos(mCircuit.Starter.gameObject, Input.mousePosition))
			{
				PlayCircuit();
			}
			else
			{
				Circuit.SoundType trackType = GetTrackSwitchUnderPos(Input.mousePosition);
				if(trackType != Circuit.SoundType.Invalid)
				{
					SetTrackSwitch(trackType);
				}
			}
		}
		else
		{
			bool resetState = false;
			switch(mInternalState)
			{
			case InternalState.Normal:
				resetState = UpdateEditingNormal();
				break;
				
			case InternalState.WaitingToMoveClip:
				resetState = UpdateEditingWaitingToMoveClip();
				break;

			case InternalState.MovingClip:
				resetState = UpdateEditingMovingClip();
				break;

			case InternalState.SettingLoop:
				resetState = UpdateEditingSettingLoop();
				break;
			}
			
			if(resetState)
			{
				// al levantar el raton buscamos alguien debajo al que enviarle un evento onclick
				if(mMousePressed)
				{
					// clip sin mover
					if(mClipPressed != null)
					{
						// A tap is held no longer than mPressTime and is never moved or set to
						// loop; only clips with TrackSwitchActive respond.
						if(mMousePressedTimer <= mPressTime &&
						   (mInternalState == InternalState.Normal ||
						 	mInternalState == InternalState.WaitingToMoveClip))
						{
							if(mClipPressed.TrackSwitchActive)
							{
								OnClipPressed(mClipPressed, mClipPressed.Audio);
							}
						}
						else if(mInternalState == InternalState.MovingClip)
						{
							// A matching SoundType swaps in the dragged clip and sends any
							// previous clip home; any other type sends the dragged clip home.
							ClipContainer container = GetClipContainerUnderPosition(Input.mousePosition, true);
							if(container != null)
							{
								if(container.SoundType == mClipPressed.SoundType)
								{
									if(container.Clip != null)
									{
										container.Clip.GoToInitialPosition(false);
									}

									container.Clip = mClipPressed;
								}
								else
								{
									mClipPressed.GoToInitialPosition(false);
								}
							}
							else if(CanLeaveClipOnPosition(mClipPressed, Input.mousePosition))
							{
								Vector3 newInitialPos;
								bool immediately = false;

								// A drop in the lower HUD zone parks the clip at its starter
								// position with animation; anywhere else it lands at the pointer
								// immediately, keeping its current height.
								if(IsPositionInHUDDownZone(Input.mousePosition))
								{
									newInitialPos = mClipPressed.StarterPosition;
								}
								else
								{
									newInitialPos = GetWorldPosition(Input.mousePosition);
									newInitialPos.y = mClipPressed.transform.position.y;
									immediately = true;
								}

								mClipPressed.InitialPosition = newInitialPos;
								mClipPressed.GoToInitialPosition(immediately);
							}
							else
							{
								mClipPressed.GoToInitialPosition(false);
							}
						}
					}
					else if( mNodesLooperPressed != null )
					{
						// Loopers respond only to a short tap; a longer hold has already opened
						// loop settings.
						if( mMousePressedTimer <= mPressTime )
						{
							OnClipPressed(mNodesLooperPressed, mNodesLooperPressed.Clip);
						}
					}
					
					// Runs before SetState(Normal) so it still sees MovingClip.
					if( mClipPressed != null && mInternalState == InternalState.MovingClip)
					{
						mClipPressed.OnClipStopMove();
					}
					
					SetState(InternalState.Normal);
					
					mMousePressed = false;
					mClipPressed = null;
					mClipContainerPressed = null;
					mNodesLooperPressed = null;
				}
			}
		}
	}
	
	//----------------------------------------------------
	void SetState(InternalState _newState)
	{	
		InternalState prevState = mInternalState;
		
		switch(prevState)
		{
			case InternalState.MovingClip:
				// Release handling runs before SetState(Normal), so this check sees the clip's
				// Container after the drop.
				if(mClipPressed.Container == null)
				{
					mClipPressed.ShowGlow(false);
				}
				break;
				
			default:
				break;
		}
		
		mInternalState = _newState;
		
		switch(mInternalState)
		{
			case InternalState.SettingLoop:
				Actor actor;
				// The looper takes priority over the container. The base method is called
				// explicitly to bypass this class's override.
				if(mNodesLooperPressed != null)
				{
					actor = mNodesLooperPressed;
				}
				else
				{
					actor = mClipContainerPressed;
				}
				base.ShowSetLoopInterface(actor);
				break;
				
			case InternalState.MovingClip:
				mClipPressed.ShowGlow(true);
				mClipPressed.GrabToMove();
				break;
		}
	}
}
