/*
 * Walks the player through level 1 as a chain of prompt objects. The steps are: start and stop the
 * ROM playback, scrubbing its timeline while the button is held; preview a clip; drag a clip into
 * a container; wait until every circuit clip is placed; then press the starter and let the circuit
 * run. Update polls the mouse each frame and acts only for the current mState. SetState is the one
 * place where prompts are hidden and shown. Start finds the prompt children before its first
 * SetState call, while mInterface is only fetched on the first update.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialLevel1 : Tutorial
{
	private enum State
	{
		None,
		Tutorial1,
		WaitingTutorial1,
		Tutorial2,
		WaitingTutorial2,
		Tutorial3,
		StartingTutorial4,
		Tutorial4,
		WaitingTutorial4,
		FinishingTutorial4,
	}

	GameObject	mTutorial1;
	GameObject	mTutorial1_5;
	GameObject	mTutorial2;
	GameObject	mTutorial3;
	GameObject	mTutorial4;
	GameObject	mTutorial4_5;
	State		mState;
	Interface	mInterface;
	/// <summary>
	/// True from the ROM button press in Tutorial1 until that playback is stopped or ends; entering
	/// Tutorial1 clears it.
	/// </summary>
	bool		mPlayingClip;
	Clip		mMovingClip;

	GameObject	mHandPadre;

	/// <summary>
	/// Seconds the current press in Tutorial3 has been held, restarted on the first frame of each
	/// press.
	/// </summary>
	float		mTimer;
	bool		mMousePressed;
	/// <summary>
	/// Screen point where the press began; with mTimer it tells a tap from a drag.
	/// </summary>
	Vector2		mMouseInitialPosition;

	/// <summary>
	/// Clip last started as a preview, so pressing it again stops it instead of restarting it; null
	/// when none is playing.
	/// </summary>
	Clip		mClipPlaying;
	/// <summary>
	/// Set when the press that left WaitingTutorial2 landed on a clip, so Tutorial3 ignores that
	/// press until the button is released.
	/// </summary>
	bool		mIgnoreMousePress;

	public override void Start ()
	{
		base.Start();

		mTutorial1 = transform.Find( "Tutorial_01" ).gameObject;
		mTutorial1_5 = transform.Find( "Tutorial_01.5" ).gameObject;
		mTutorial2 = transform.Find( "Tutorial_02" ).gameObject;
		mTutorial3 = transform.Find( "Tutorial_03" ).gameObject;
		mTutorial4 = transform.Find( "Tutorial_04" ).gameObject;
		mTutorial4_5 = transform.Find( "Tutorial_04.5" ).gameObject;

		mHandPadre = mTutorial3.transform.Find( "Tut_hand_padre" ).gameObject;

		// Only the first prompt is shifted toward the left edge for the screen resolution.
		mTutorial1.transform.position = ResolutionAdjuster.AdjustPositionToLeft( mTutorial1.transform.position );

		SetState( State.Tutorial1 );
	}

	protected override void OnFirstUpdate ()
	{
		base.OnFirstUpdate();

		mInterface = World.Instance().Interface;
	}

	// Update is called once per frame
	public override void Update ()
	{
		base.Update();

		switch( mState )
		{
		case State.Tutorial1:
			if ( Input.GetMouseButtonDown(0) )
			{
				if ( Utils.IsGameObjectUnderPos( World.Instance().Circuit.ROM.Button, Input.mousePosition ) && ! mPlayingClip )
				{
					mInterface.OnEnterPlayMode( );
					mPlayingClip = true;
					SetState( State.WaitingTutorial1 );
				}
			}
			break;
		case State.WaitingTutorial1:
			{
				bool finalize = false;

				// On the frame of a press only the ROM button is checked, so pressing it stops
				// playback; a press elsewhere does nothing until later held frames, when holding
				// over the timeline scrubs.
				if ( Input.GetMouseButtonDown(0) )
				{
					if ( Utils.IsGameObjectUnderPos( World.Instance().Circuit.ROM.Button, Input.mousePosition ) )
					{
						mInterface.StopPlayingClip();
						mPlayingClip = false;

						finalize = true;
					}
				}
				else if ( Input.GetMouseButton(0) && mPlayingClip )
				{
					if ( Utils.IsGameObjectUnderPos( World.Instance().Circuit.ROM.Timeline, Input.mousePosition ) )
					{
						// The returned position is multiplied by the clip length to get seconds,
						// so it is a fraction of the clip: 0.5 on an 8 s clip seeks to 4 s. Volume
						// drops to 0.15 while scrubbing and goes back to 1 once the button is up.
						float timelinePos = mInterface.GetROMTimelineDeltaPos( World.Instance().Circuit.ROM.Timeline, mInterface.GetWorldPosition( Input.mousePosition ) );

						World.Instance().Circuit.ROM.SetTimelinePos( timelinePos );
						World.Instance().OnRomTimelinePosChanged( timelinePos * World.Instance().Circuit.ROM.Clip.length );

						mInterface.GetPlayingClip().SetVolume( 0.15f );
					}
				}
				else if ( mPlayingClip )
				{
					// With the button up, the natural end of playback also moves on to the next
					// step.
					if ( ! mInterface.IsPlayingClip() )
					{
						mPlayingClip = false;

						finalize = true;
					}
					else
					{
						mInterface.GetPlayingClip().SetVolume( 1 );
					}
				}

				if ( finalize )
				{
					SetState( State.Tutorial2 );
				}
			}
			break;
		case State.Tutorial2:
			if ( Input.GetMouseButtonDown(0) )
			{
				// A press that misses every clip leaves the state unchanged.
				Clip clip = mInterface.GetClipUnderPosition( Input.mousePosition );

				if ( clip != null )
				{
					mInterface.OnClipPressed( clip, clip.Audio );

					SetState( State.WaitingTutorial2 );
					mClipPlaying = clip;
				}
			}
			break;
		case State.WaitingTutorial2:
			// Either the preview ending or a press on any clip ends this step: a press on the same
			// clip stops it, and a press on another clip starts that clip's preview.
			if ( ! mInterface.IsPlayingClip() )
			{
				SetState( State.Tutorial3 );
				mClipPlaying = null;
			}
			else if ( Input.GetMouseButtonDown(0) )
			{
				Clip clip = mInterface.GetClipUnderPosition( Input.mousePosition );

				if ( clip != null )
				{
					if ( clip == mClipPlaying )
					{
						mInterface.StopPlayingClip();
					}
					else
					{
						mInterface.OnClipPressed( clip, clip.Audio );
					}

					SetState( State.Tutorial3 );
					mClipPlaying = null;

					// The press that ended this step is still down on the next frame; without this
					// flag Tutorial3 would pick the clip up as a drag.
					mIgnoreMousePress = true;
				}
			}
			break;
		case State.Tutorial3:
			if ( Input.GetMouseButton(0) )
			{
				if ( ! mIgnoreMousePress )
				{
					// mTimer grows before the first-frame check, but that check zeroes it, so
					// timing starts from the first held frame.
					mTimer += Time.deltaTime;

					Vector2 pos = Input.mousePosition;

					if ( ! mMousePressed )
					{
						mTimer = 0.0f;
						mMouseInitialPosition = pos;
						mMovingClip = mInterface.GetClipUnderPosition( Input.mousePosition );

						// A press that misses all clips leaves mMousePressed false, so every later
						// held frame tries again, and a clip the pointer slides onto is picked up.
						mMousePressed = ( mMovingClip != null );
					}
					else if ( mMovingClip != null )
					{
						// A drag begins after 0.2 s of holding or more than 1 pixel of movement; a
						// 3-pixel move on the second frame makes the clip follow the pointer at
						// once.
						if ( mTimer > 0.2f || ( mMouseInitialPosition - pos ).magnitude > 1.0f )
						{
							mMovingClip.Position = mInterface.GetWorldPosition( pos );

							if ( mHandPadre.activeSelf )
							{
								mHandPadre.SetActive( false );
							}
						}
					}
				}
			}
			else if ( mMovingClip != null )
			{
				// A release within 0.2 s that has not moved the clip is a tap, which toggles preview
				// playback of that clip.
				if ( mTimer <= 0.2f && ( mMouseInitialPosition - (Vector2)Input.mousePosition ).magnitude <= 1.0f )
				{
					if ( mMovingClip == mClipPlaying )
					{
						mInterface.StopPlayingClip();
						mClipPlaying = null;
					}
					else
					{
						mInterface.OnClipPressed( mMovingClip, mMovingClip.Audio );
						mClipPlaying = mMovingClip;
					}
				}
				else
				{
					// A dropped clip goes into the container under the pointer and the tutorial
					// moves on; dropped anywhere else it snaps back and the hand hint replays from
					// its start.
					ClipContainer container = mInterface.GetClipContainerUnderPosition( Input.mousePosition );
					if ( container != null )
					{
						container.Clip = mMovingClip;
						SetState( State.StartingTutorial4 );
					}
					else
					{
						mMovingClip.Position = mMovingClip.InitialPosition;

						mHandPadre.SetActive( true );
						mHandPadre.transform.Find( "Tut_hand_Movement" ).animation.Stop();
						mHandPadre.transform.Find( "Tut_hand_Movement" ).animation.Play();
					}
				}

				mMovingClip = null;
				mMousePressed = false;
			}
			else
			{
				// Button up with no clip held: clear the ignore flag so the next press counts.
				mIgnoreMousePress = false;
			}
			break;
		case State.StartingTutorial4:
			{
				bool allClipsPlaced = true;
				// Waits with no prompt until every clip of the circuit sits in a container; an
				// empty list counts as all placed.
				List<Clip> clips = World.Instance().Circuit.Clips;
				foreach ( Clip clip in clips )
				{
					if ( clip.Container == null )
					{
						allClipsPlaced = false;
						break;
					}
				}

				if ( allClipsPlaced )
				{
					SetState( State.Tutorial4 );
				}
			}
			break;
		case State.Tutorial4:
			if ( Input.GetMouseButtonDown(0) )
			{
				if ( Utils.IsGameObjectUnderPos( World.Instance().Circuit.Starter.gameObject, Input.mousePosition ) )
				{
					mInterface.PlayCircuit( );
					SetState( State.WaitingTutorial4 );
				}
			}
			break;
		case State.WaitingTutorial4:
			// Ends once the circuit stops, or as soon as its speed goes above 1.
			if ( ( !World.Instance().PlayingCircuit ) || ( World.Instance().CircuitSpeed > 1.0f ) )
			{
				SetState( State.None );
			}
			break;
		case State.FinishingTutorial4:
			break;
		}
	}

	public override bool	IsActive ()
	{
		// Reports inactive while waiting for the remaining clips, while the circuit plays, and
		// after the end.
		return mState != State.None && mState != State.StartingTutorial4 && mState != State.WaitingTutorial4;
	}

	public override void	Reset ()
	{
		base.Reset();

		SetState( State.Tutorial1 );
	}

	public override void Hide ()
	{
		base.Hide();
		SetState( State.None );
	}

    void SetState ( State _newState )
	{
		// Leaving a state hides its prompt; states without one (None, WaitingTutorial2,
		// StartingTutorial4, FinishingTutorial4) fall to default.
		switch( mState )
		{
		case State.Tutorial1:
			mTutorial1.SetActive( false );
			break;
		case State.WaitingTutorial1:
			mTutorial1_5.SetActive( false );
			break;
		case State.Tutorial2:
			mTutorial2.SetActive( false );
			break;
		case State.Tutorial3:
			mTutorial3.SetActive( false );
			break;
		case State.Tutorial4:
			mTutorial4.SetActive( false );
			break;
		case State.WaitingTutorial4:
			mTutorial4_5.SetActive( false );
			break;
        default:
            break;
		}

		mState = _newState;

		// Entering a state shows its prompt and queues a fade-in; setting the same state again
		// hides, shows and fades its prompt anew.
		switch( mState )
		{
		case State.Tutorial1:
			mPlayingClip = false;
            mTutorial1.SetActive( true );
            AddObjectToFadeIn( mTutorial1, DefaultFadeTime );
            break;
		case State.WaitingTutorial1:
			mTutorial1_5.SetActive( true );
            AddObjectToFadeIn( mTutorial1_5, DefaultFadeTime );
            break;
		case State.Tutorial2:
			mTutorial2.SetActive( true );
            AddObjectToFadeIn( mTutorial2, DefaultFadeTime );
            break;
		case State.Tutorial3:
			// Tutorial3 also re-enables the hand hint and restarts its animation from the
			// beginning.
			mHandPadre.SetActive( true );
			mTutorial3.SetActive( true );
			mHandPadre.transform.Find( "Tut_hand_Movement" ).animation.Stop();
			mHandPadre.transform.Find( "Tut_hand_Movement" ).animation.Play();
            AddObjectToFadeIn( mTutorial3, DefaultFadeTime );
            break;
		case State.Tutorial4:
			mTutorial4.SetActive( true );
            AddObjectToFadeIn( mTutorial4, DefaultFadeTime );
            break;
		case State.WaitingTutorial4:
			mTutorial4_5.SetActive( true );
            AddObjectToFadeIn( mTutorial4_5, DefaultFadeTime );
            break;
		}
	}
}
