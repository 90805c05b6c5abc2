/*
 * Controls the title screen through three states: an optional timed Opening, an interactive
 * MainMenu state with play, credits and quit buttons, and a Leaving state that fades to black
 * before loading the chosen scene. Start gathers the button objects and hides them until SetState
 * enters MainMenu. It starts the menu song only if the shared song index in Menu shows none is
 * recorded. One mTimer serves both directions: Opening counts it up, while SetState(Leaving)
 * resets it for the fade countdown.
 */
using UnityEngine;

public class MainMenu : Menu
{
    private enum State
    {
        Opening,
        MainMenu,
        Leaving
    }

    private State mState;

    /// <summary>
    /// When left false in the inspector, Start skips the Opening sequence and shows the buttons at
    /// once.
    /// </summary>
    public bool           mIsOpening = false;

    private float         mTimer;
    private GameObject    mBotones;
    private GameObject    mPlay;
    private GameObject    mOptions;
	private GameObject	  mPlayButton;
	private GameObject	  mOptionsButton;
    private GameObject    mFadeRect;
    private GameObject    mQuit;
    private string        mMenuToLoad;

    public AudioClip 	mMenuSong;

    public override void Start()
    {
        base.Start();
        
        Core.Create();

        mBotones = GameObject.Find("1 - Piezas_final");
        Utils.SetObjectHierarchyActive(mBotones, false);
        mPlay = mBotones.transform.Find("Boton_Play/CLIP_PREF").gameObject;
        mOptions = mBotones.transform.Find("Boton_Options/CLIP_PREF").gameObject;
		mPlayButton = mBotones.transform.Find("Boton_Play").gameObject;
		mOptionsButton = mBotones.transform.Find("Boton_Options").gameObject;
        mQuit = GameObject.Find("Quit");
        mQuit.transform.position = ResolutionAdjuster.AdjustPositionToRight(mQuit.transform.position);
        Utils.SetObjectHierarchyActive(mQuit, false);
        mFadeRect = GameObject.Find("menu_fade_negro");

        // The index is static in Menu, so returning here from another menu finds the song still
        // recorded and does not start a second copy.
        if (mMenuSongIdx == -1)
        {
			mMenuSongIdx = Core.Instance().SoundManager.PlayClip(mMenuSong);
        }

        if (mIsOpening == false)
        {
            SetState(State.MainMenu);
        }
    }

    public override void Update()
    {
        base.Update();
 
        switch (mState)
        {
            case State.Opening:
                {
                    UpdateOpening();
                    break;
                }
            case State.MainMenu:
                {
                    UpdateMainMenu();
                    break;
                }
            case State.Leaving:
                {
                    UpdateLeaving();
                    break;
                }
        }
    }

    private void UpdateLeaving()
    {
        mTimer -= Time.deltaTime;
        float alfa = 1.0f;

        if (mTimer <= 0.0f)
        {
            LoadLevel(mMenuToLoad);
        }
        else
        {
            alfa = 1.0f - mTimer / mFadeoutTime;
        }

        mFadeRect.renderer.material.color = new Color(0.0f, 0.0f, 0.0f, alfa);
    }

    private void UpdateMainMenu()
    {
        // GetMouseButtonDown fires only on the press frame, and the buttons are tested in order,
        // so the first one under the cursor wins.
        if (Input.GetMouseButtonDown(0))
		{
			if (Utils.IsGameObjectUnderPos(mPlayButton, Input.mousePosition))
			{
                SetState(State.Leaving);
                // Assigned after SetState, but mMenuToLoad is first read by UpdateLeaving on a
                // later frame, so the order has no effect here.
                mMenuToLoad = "03_levels";
               	mPlay.transform.Find("circuits_piezas_melodia_glow").gameObject.SetActive(true);
                mPlay.transform.Find("Particles_encajado").gameObject.SetActive(true);
				PlayButtonClick();
			}
			else if (Utils.IsGameObjectUnderPos(mOptionsButton, Input.mousePosition))
			{
                SetState(State.Leaving);
                mMenuToLoad = "05_credits";
                mOptions.transform.Find("circuits_piezas_melodia_glow").gameObject.SetActive(true);
                mOptions.transform.Find("Particles_encajado").gameObject.SetActive(true);
				PlayButtonClick();
			}
            else if (Utils.IsGameObjectUnderPos(mQuit, Input.mousePosition))
            {
				Application.Quit();
            }
		}
    }

    private void UpdateOpening()
    {
        mTimer += Time.deltaTime;
        // Opening ends after 11.08 seconds of accumulated frame time, and SetState then reveals
        // the buttons.
        if (mTimer >= 11.08f)
        {
            SetState(State.MainMenu);
        }
    }

    private void SetState(State _newState)
    {
        mState = _newState;

        switch (mState)
        {
             case State.MainMenu:
                {
                    Utils.SetObjectHierarchyActive(mBotones, true);
                    // Glow and particles are switched off on entry so they appear only after a
                    // button is chosen.
                    mPlay.transform.Find("circuits_piezas_melodia_glow").gameObject.SetActive(false);
                    mPlay.transform.Find("Particles_encajado").gameObject.SetActive(false);
                    mOptions.transform.Find("circuits_piezas_melodia_glow").gameObject.SetActive(false);
                    mOptions.transform.Find("Particles_encajado").gameObject.SetActive(false);
                    Utils.SetObjectHierarchyActive(mQuit, true);
                }
				break;

            case State.Leaving:
                {
                    mTimer = mFadeoutTime;
                }
				break;
        }
    }
}
