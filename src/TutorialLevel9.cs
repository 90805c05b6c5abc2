/*
 * Keeps a prompt up on level 9 until the loop count of one clip container is changed. Holding the
 * button over that container for Interface.mSetLoopTime seconds opens the set-loop interface for
 * it. Once the button is up and the container's LoopTimes is anything but 1, the prompt closes.
 */
using UnityEngine;

public class TutorialLevel9 : Tutorial
{
	private enum State
	{
		None,
		Tutorial1,
	}

	Interface mInterface;
	State mState;

	GameObject mTutorial1;

	ClipContainer mContainer;

	bool mMouseDown;
	float mMouseTimer;

	public override void Start ()
	{
		base.Start();

		mTutorial1 = transform.Find( "Tutorial_01" ).gameObject;

		// The container is fetched by scene path, so the scene must hold it under that name.
		mContainer = GameObject.Find( "Circuit/Nodes/Rythm_11" ).GetComponent<ClipContainer>();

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
			// A new press starts the hold again, so the time of an earlier one does not count.
			if ( Input.GetMouseButtonDown(0) )
			{
				mMouseDown = false;
			}
			if ( Input.GetMouseButton(0) )
			{
				ClipContainer container = mInterface.GetClipContainerUnderPosition( Input.mousePosition );
				if ( mMouseDown )
				{
					// Moving the pointer off the container cancels the hold, and returning
					// restarts the timer from zero, so the time must be held in one stretch.
					if ( container != mContainer )
					{
						mMouseDown = false;
					}
					else
					{
						mMouseTimer += Time.deltaTime;

						if ( mMouseTimer >= Interface.mSetLoopTime )
						{
							// Called again on each held frame after the threshold is reached.
							mInterface.ShowSetLoopInterface( mContainer );
						}
					}
				}
				else if ( container == mContainer )
				{
					mMouseDown = true;
					mMouseTimer = 0.0f;
				}
			}
			else if ( mContainer.LoopTimes != 1 )
			{
				SetState( State.None );
			}
			break;
		}
	}

	public override bool	IsActive ()
	{
		return mState != State.None;
	}

	public override void	Reset ()
	{
		SetState( State.Tutorial1 );
	}

	public override void Hide ()
	{
		SetState( State.None );
	}

    void SetState ( State _newState )
	{
		switch( mState )
		{
		case State.Tutorial1:
			mTutorial1.SetActive( false );
			break;
        default:
            break;
		}

		mState = _newState;

		switch( mState )
		{
		case State.Tutorial1:
			mMouseDown = false;
			mTutorial1.SetActive( true );
            AddObjectToFadeIn( mTutorial1, DefaultFadeTime );
            break;
		}
	}
}
