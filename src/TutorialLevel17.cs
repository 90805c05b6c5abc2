/*
 * Keeps a prompt up on level 17 until the player changes the loop count of one nodes looper.
 * Holding the button over that looper for Interface.mSetLoopTime seconds opens the set-loop
 * interface for it. The prompt closes once the button is up and the looper's LoopTimes is no
 * longer 1.
 */
using UnityEngine;

public class TutorialLevel17 : Tutorial
{
	private enum State
	{
		None,
		Tutorial1,
	}

	Interface mInterface;
	State mState;

	GameObject mTutorial1;

	NodesLooper mNodesLooper;

	bool mMouseDown;
	float mMouseTimer;

	public override void Start ()
	{
		base.Start();

		mTutorial1 = transform.Find( "Tutorial_01" ).gameObject;

		// The looper is fetched by scene path; if Find returns null, GetComponent throws.
		mNodesLooper = GameObject.Find( "Circuit/NodesLoopers/NodesLooper_0" ).GetComponent<NodesLooper>();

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
				NodesLooper looper = mInterface.GetNodesLooperUnderPosition( Input.mousePosition );
				if ( mMouseDown )
				{
					// Sliding off the looper cancels the hold, and coming back starts timing again
					// from zero.
					if ( looper != mNodesLooper )
					{
						mMouseDown = false;
					}
					else
					{
						mMouseTimer += Time.deltaTime;

						// Once the hold reaches the threshold, the interface is requested again on
						// every further held frame.
						if ( mMouseTimer >= Interface.mSetLoopTime )
						{
							mInterface.ShowSetLoopInterface( mNodesLooper );
						}
					}
				}
				else if ( looper == mNodesLooper )
				{
					mMouseDown = true;
					mMouseTimer = 0.0f;
				}
			}
			else if ( mNodesLooper.LoopTimes != 1 )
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
			// Entering Tutorial1 drops any hold in progress.
			mMouseDown = false;
			mTutorial1.SetActive( true );
            AddObjectToFadeIn( mTutorial1, DefaultFadeTime );
            break;
		}
	}
}
