/*
 * Shows one prompt on level 5. On the first press over a track switch, it applies that switch
 * through the interface and closes the prompt. Presses that hit no switch come back as
 * SoundType.Invalid and are ignored. mInterface is only fetched on the first update.
 */
using UnityEngine;

public class TutorialLevel5 : Tutorial
{
	private enum State
	{
		None,
		Tutorial1,
	}

	Interface mInterface;
	State mState;

	GameObject mTutorial1;

	public override void Start ()
	{
		base.Start();

		mTutorial1 = transform.Find( "Tutorial_01" ).gameObject;

		// The prompt is anchored to the left edge for the screen resolution, and two of its child
		// labels to the right edge. The children are moved after the parent, because moving the
		// parent carries them along and their adjustment starts from that new position.
		mTutorial1.transform.position = ResolutionAdjuster.AdjustPositionToLeft( mTutorial1.transform.position );
		mTutorial1.transform.Find( "ID_TUTORIAL_2_1_5" ).position = ResolutionAdjuster.AdjustPositionToRight( mTutorial1.transform.Find( "ID_TUTORIAL_2_1_5" ).position );
		mTutorial1.transform.Find( "ID_TUTORIAL_2_1_8" ).position = ResolutionAdjuster.AdjustPositionToRight( mTutorial1.transform.Find( "ID_TUTORIAL_2_1_8" ).position );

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
				Circuit.SoundType type = mInterface.GetTrackSwitchUnderPos( Input.mousePosition );
				if ( type != Circuit.SoundType.Invalid )
				{
					mInterface.SetTrackSwitch( type );
					SetState( State.None );
				}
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
		// Only Tutorial1 owns a prompt, so moving to None just hides it.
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
			mTutorial1.SetActive( true );
            AddObjectToFadeIn( mTutorial1, DefaultFadeTime );
            break;
		}
	}
}
