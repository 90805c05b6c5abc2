/*
 * Shows one prompt on level 14 and closes it on the first press over any switcher; this code does
 * not act on the press itself. mInterface is fetched on the first update. Reset shows the prompt
 * again and Hide closes it.
 */
using UnityEngine;

public class TutorialLevel14 : Tutorial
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
				Switcher switcher = mInterface.GetSwitcherUnderPosition( Input.mousePosition );
				if ( switcher != null )
				{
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
		// Leaving Tutorial1 hides its prompt, and entering it shows the prompt and starts a
		// fade-in, so Reset from Tutorial1 replays the fade.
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
