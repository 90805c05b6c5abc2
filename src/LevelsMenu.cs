/*
 * Shows the level select screen. Start finds one button per level under the LEVELS object and
 * marks each with glow or particles according to its saved state. Update runs the same Opening,
 * Menu and Leaving machine as the other menus. Picking an unlocked level records its 1-based
 * number in Core.ActiveLevel, targets the loading scene and plays a click and a release glow; the
 * fade begins only after that glow animation finishes. The back button sets ActiveLevel to -1 and
 * fades straight to the main menu.
 */
using UnityEngine;


public class LevelsMenu : Menu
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

    private State      mState;
    private string     mLevelToLoad = string.Empty;
    private bool	   mGotoPlay = false;
	/// <summary>
	/// Set only when a level is picked; while it stays null, the Leaving fade starts at once.
	/// </summary>
	private Animation  mActiveAnimation;

	#endregion
	
	GameObject[]	mButtons = new GameObject[LevelsManager.mNumLevels];

    #region Inherited Methods

    public override void Start()
    {
        base.Start();

        Core.Create();

		GameObject root = GameObject.Find("LEVELS");
		LevelsManager levelsManager = Core.Instance().LevelsManager;
		for (int i = 0; i < mButtons.Length; ++i)
		{
			// Scene children use 1-based, two-digit names: index 0 looks up "01" and index 9 looks
			// up "10".
			int levelIdx = i + 1;
			string levelIdxStr = string.Empty;
			if (levelIdx < 10)
			{
				levelIdxStr = "0";
			}
			levelIdxStr += levelIdx.ToString();
	        mButtons[i] = root.transform.Find(levelIdxStr + "/Boton_Options/CONTENEDOR_PREF").gameObject;
			
			LevelsManager.LevelInfo levelInfo = levelsManager.GetLevelInfoByIdx(i);
			switch (levelInfo.state)
			{
				case LevelsManager.LevelState.Closed:
					mButtons[i].transform.parent.transform.Find("CLIP_PREF/circuits_piezas_melodia_glow").gameObject.SetActive(false);
					break;
				case LevelsManager.LevelState.Opened:
					break;
				case LevelsManager.LevelState.Ready:
					mButtons[i].transform.parent.transform.Find("CLIP_PREF/Particles_encajado").gameObject.SetActive(true);
					break;
			}
		}

        mFadeRect = GameObject.Find("menu_fade_negro");
        mBack = GameObject.Find("ButtonBack");

        mBack.transform.position = ResolutionAdjuster.AdjustPositionToLeft(mBack.transform.position);
    }

    public override void Update()
    {
        base.Update();

        switch (mState)
        {
            case State.Opening:
				// Leaves Opening either when the fade animation stops or once the fade_entrada
				// clip has played for one second, whichever comes first.
				if (mFadeRect.animation.isPlaying == false || mFadeRect.animation["fade_entrada"].time >= 1.0f)
                {
                    SetState(State.Menu);
                }
                break;

            case State.Menu:
                {
					if (Input.GetMouseButton(0))
					{
						if (Utils.IsGameObjectUnderPos(mBack, Input.mousePosition))
						{
		                        mLevelToLoad = "00_main_menu";
								Core.Instance().ActiveLevel = -1;
		                        SetState(State.Leaving);
						}
						else
						{
							for (int i = 0; i < mButtons.Length; ++i)
							{
								// Closed levels are ignored, so a press on a locked button falls
								// through and the loop keeps checking the rest; the first unlocked
								// hit ends the loop.
								if (Utils.IsGameObjectUnderPos(mButtons[i], Input.mousePosition) && 
									Core.Instance().LevelsManager.GetLevelInfoByIdx(i).state != LevelsManager.LevelState.Closed)
								{
									mLevelToLoad = "06_carga_level";
									// Stored 1-based because the loading scene builds the scene
									// name from it, so picking index 2 later loads "Level_3".
									Core.Instance().ActiveLevel = i + 1;
		                            mGotoPlay = true;
		                            SetState(State.Leaving);
									
									PlayButtonClick();
									
									mActiveAnimation = mButtons[i].transform.parent.Find("CLIP_PREF/circuits_piezas_melodia_glow").animation;
									mActiveAnimation.Play("Glow_animacion_soltado");
									break;
								}
							}
						}
					}
                }
                break;

            case State.Leaving:
				if (mActiveAnimation == null || (mActiveAnimation != null && (mActiveAnimation.isPlaying == false)))
                {
                    mTimer -= Time.deltaTime;
                    float alfa = 1.0f;
    
                    if (mTimer <= 0.0f)
                    {
                        // Only a level pick stops the menu song; going back to the main menu keeps
                        // it playing.
                        if (mGotoPlay)
                        {
                            StopMenuSong();
                        }
    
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
