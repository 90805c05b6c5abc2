/*
 * Runs a credits screen as a three-state machine. It waits in Opening until the fade rectangle's
 * animation stops, then listens in Menu for a press on the back button. In Leaving it fades the
 * same rectangle to black over mFadeoutTime and loads the main menu scene. Start looks up both
 * scene objects by name, and Update uses them every frame. The fade timer is set only by SetState,
 * which keeps the countdown tied to the state change.
 */
using UnityEngine;

public class CreditsMenu : Menu
{
    private enum State
    {
        Opening,
        Menu,
        Leaving
    }

    #region Private Attributes

    private GameObject mFadeRect;
    private GameObject mBack;
    private float      mTimer;

    /// <summary>
    /// Starts as Opening because that is the enum's default value, so no SetState call is needed
    /// for the first state.
    /// </summary>
    private State mState;
    private string mLevelToLoad = string.Empty;

    #endregion

    #region Inherited Methods

    public override void Start()
    {
        base.Start();

        mFadeRect = GameObject.Find("menu_fade_negro");
        mBack = GameObject.Find("ButtonBack");

        mBack.transform.position = ResolutionAdjuster.AdjustPositionToLeft(mBack.transform.position);

        // The achievement fires once every level has been completed.
        if (Core.Instance().LevelsManager.GetNumFinishedLevels() == LevelsManager.mNumLevels)
        {
            Core.Instance().SocialManager.SetAchievement("ACH_CIR_11");
        }
    }

    public override void Update()
    {
        base.Update();

        switch (mState)
        {
            case State.Opening:
                {
                    if (mFadeRect.animation.isPlaying == false)
                    {
                        SetState(State.Menu);
                    }
                    break;
                }

            case State.Menu:
                {
                    if (Input.GetMouseButton(0) && Utils.IsGameObjectUnderPos(mBack, Input.mousePosition))
                    {
                        mLevelToLoad = "00_main_menu";
                        SetState(State.Leaving);
                    }
                }
                break;

            case State.Leaving:
                {
                    mTimer -= Time.deltaTime;
                    float alfa = 1.0f;

                    if (mTimer <= 0.0f)
                    {
                        LoadLevel(mLevelToLoad);
                    }
                    else
                    {
                        // Alpha rises as the timer falls: with mFadeoutTime at 0.25, after 0.1 s
                        // the timer is 0.15 and alpha is 1 - 0.6 = 0.4.
                        alfa = 1.0f - mTimer / mFadeoutTime;
                    }

                    mFadeRect.renderer.material.color = new Color(0.0f, 0.0f, 0.0f, alfa);
                }
                break;
        }
    }

    #endregion

    #region Private Methods

    private void SetState(State _newState)
    {
        mState = _newState;

        switch (mState)
        {
            case State.Leaving:
                {
                    mTimer = mFadeoutTime;
                }
                break;
        }
    }

    #endregion
}
