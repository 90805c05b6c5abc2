/*
 * Drives an end-of-game screen through Opening, Menu and Leaving. It leaves Opening once the fade
 * rectangle's animation stops, waits for the back button to be pressed, and then fades to opaque
 * black before loading the main menu scene. Unlike the credits screen, it neither shifts the back
 * button nor sets an achievement.
 */
using UnityEngine;

public class EndGameMenu : Menu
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

    private State mState;
    private string mLevelToLoad = string.Empty;

    #endregion

    #region Inherited Methods

    public override void Start()
    {
        base.Start();

        mFadeRect = GameObject.Find("menu_fade_negro");
        mBack = GameObject.Find("ButtonBack");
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
                    // GetMouseButton is true on every frame the button is held, but the switch to
                    // Leaving stops this branch from running again.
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
                        // Alpha stays 1 on this path, so the rectangle is fully opaque on the
                        // frame the load is requested.
                        LoadLevel(mLevelToLoad);
                    }
                    else
                    {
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
