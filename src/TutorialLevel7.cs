/*
 * Same flow as level 6, but for the ColocaFichaAleatoriaPosicionCorrecta comodin. A press on it
 * activates the comodin, refreshes the comodin view and hides the prompt. The tutorial ends after
 * the button is released. Presses on other comodins, or elsewhere, are ignored.
 */
using UnityEngine;

public class TutorialLevel7 : Tutorial
{
	private enum State
	{
		None,
		Tutorial1,
		FinishingTutorial1,
	}

	Interface mInterface;
	State mState;

	GameObject mTutorial1;

	public override void Start ()
	{
		base.Start();

		mTutorial1 = transform.Find( "Tutorial_01" ).gameObject;

		// Anchors the prompt to the right edge for the screen resolution before it is first shown.
		mTutorial1.transform.position = ResolutionAdjuster.AdjustPositionToRight( mTutorial1.transform.position );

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
                Comodines.Type type = mInterface.GetComodinUnderPosition(Input.mousePosition);
				if ( type == Comodines.Type.ColocaFichaAleatoriaPosicionCorrecta )
				{
					World.Instance().Comodines.Activate( type );
					mInterface.UpdateComodinesView( false );
					SetState( State.FinishingTutorial1 );
				}
			}
			break;
		// Stays active until the button is released, so the activating press does not reach the
		// board (and use the hint again) after the tutorial closes, as in level 6.
		case State.FinishingTutorial1:
			if ( ! Input.GetMouseButton(0) )
			{
				SetState( State.None );
			}
			break;
		}
	}

	public override bool	IsActive ()
	{
		// True in both Tutorial1 and FinishingTutorial1.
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
		// Only Tutorial1 has a prompt, so moving to FinishingTutorial1 hides it without showing
		// anything.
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
