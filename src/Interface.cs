/*
 * Builds and runs the in-level HUD and menus for one circuit. The constructor instantiates the
 * HUD, menu, comodin and play-mode prefabs under the world object. Update then dispatches each
 * frame on the current State: Intro, Normal, SettingLoop, PlayingMode, IngameMenu or EndLevelMenu.
 * Every state change goes through SetState, which tears down the old state before setting up the
 * new one. Menu fades are driven by mFadingTimer and the string flags mFadingToContinue and
 * mFadingToLevel. The class also maps screen positions to circuit pieces and HUD buttons, keeps at
 * most one previewed clip in mPlayingClip, and applies circuit speed changes with their effects
 * and sounds.
 */
using System;
using System.Linq;
using UnityEngine;

public class Interface
{
	/// <summary>
	/// The press animation plays on the newly selected track button and the release animation on
	/// the one being left, both in SetTrackSwitch and when Intro is left.
	/// </summary>
	private const string mHUDTrackButtonPressAnim = "despulsado_boton_layers";
	private const string mHUDTrackButtonReleaseAnim = "pulsado_boton_layers";
	private const float mIngameMenuActionTime = 0.3f;
	protected const float mPressTime = 0.2f;
	/// <summary>
	/// Used here as the scene-change fade duration of the in-game menu, in seconds; the menu's own
	/// in, out and restart fades use 0.1 s instead.
	/// </summary>
	public const float mSetLoopTime = 0.7f;
	/// <summary>
	/// Distance in world units, measured in the x-z plane, within which a point counts as lying on
	/// a wire in IsWireUnderPosition.
	/// </summary>
	protected const float mMinMovOffset = 0.25f;
	protected const float mTimeToChangeLoopCounter = 0.5f;
	/// <summary>
	/// Screen y bounds in pixels for CanLeaveClipOnPosition: below 82 is the HUD down zone and
	/// always accepted, above 685 is always rejected.
	/// </summary>
	protected const float mValidZoneToLeaveClipMaxY = 685f;
	protected const float mValidZoneToLeaveClipMinY = 82f;
	protected const float mCircuitSpeedUpValue = 8.0f;
	protected const float mCircuitSpeedUpVolume = 0.01f;

	/// <summary>
	/// A deferred action that waits for a button animation; while it is not None, Update skips all
	/// per-state handling.
	/// </summary>
	private enum Action
	{
		None,

		ShowIngameMenu
	};

	private enum EndLevelMenuAction
	{
		None,

		Restart,
		BackToMainMenu,
		NextLevel,
		Continue
	};

	private enum IngameMenuAction
	{
		None,

		Resume,
		BackToMainMenu,
		Restart,
		Skip
	};

	protected enum State
	{
		Intro,
		Normal,

		SettingLoop,
		PlayingMode,
		IngameMenu,
		EndLevelMenu
	};

	protected World mWorld;
	protected Circuit mCircuit;

	/// <summary>
	/// The single Playable being previewed, or null; OnClipPressed and StopPlayingClip keep it to
	/// at most one.
	/// </summary>
	protected Playable mPlayingClip;
	protected GameObject mSetLoopInterface;
	protected State mState;

    protected GameObject mHUD;
	protected GameObject mHUDComodines;
	protected GameObject mHUDBotonMenu;
	/// <summary>
	/// Indexed by Circuit.SoundType cast to int. SetTrackLayers treats index 0 as bass, 1 as melody
	/// and 2 as rhythm.
	/// </summary>
	protected GameObject [] mHUDTrackSelector = new GameObject[4];
	/// <summary>
	/// Grey versions of the first three selectors; slot 3 has none and stays null, so loops over it
	/// must check for null.
	/// </summary>
	protected GameObject [] mHUDTrackSelectorDisabled = new GameObject[4];
	/// <summary>
	/// The state to return to when the pause menu closes; it is written each time IngameMenu is
	/// entered.
	/// </summary>
	private State mStateBeforePause = State.Normal;
	/// <summary>
	/// Sound handles returned by PlayClip for the fast-mode sounds, -1 until first set;
	/// SetCircuitClipSpeed stops them when leaving fast mode.
	/// </summary>
	private int mFastModeStart = -1;
	private int mFastModeIn = -1;
	private Actor mSettingLoopActor;
	private Action mWaitingToAction = Action.None;
	private GameObject mHUDIngameMenu;
	private GameObject mIngameMenuPressed;
	private GameObject mHUDEndLevelMenu;
	private GameObject mEndLevelMenuPressed;
	private GameObject mHUDPlayMode;
	private GameObject mHUDCapaEfectoPlay;
	private EndLevelMenuAction mHUDEndLevelMenuAction;
	private IngameMenuAction mIngameMenuAction;
	private float mTimer;
	/// <summary>
	/// Number objects of the loop-count ring; index i stands for i + 1 loops.
	/// </summary>
	private GameObject [] mSettingLoopValues = new GameObject[ClipContainer.mMaxNumLoops];
	/// <summary>
	/// The comodin button whose press animation is running; Update hides its highlight and clears
	/// this field once the animation ends.
	/// </summary>
	private GameObject mComodinPulsado;
	/// <summary>
	/// Non-null only while the end panel's opening animation is pending; until then neither result
	/// screen is shown.
	/// </summary>
	private GameObject mEndLevelPlancha;
	private bool mLevelCompleted;
	private GameObject mFadeRect;
	private float mFadingTimer;
	/// <summary>
	/// False when the level has fewer than two layer clips. SetState then toggles only the two
	/// gradient planes instead of the whole HUD.
	/// </summary>
	private bool mHUDLayersActive = true;
	/// <summary>
	/// False when the level starts with no comodin uses; the comodin HUD then stays hidden for the
	/// rest of the level.
	/// </summary>
	private bool mHUDComodinesActive = true;
	/// <summary>
	/// An empty string means no fade. The flag holds "in", "out", "continue" or "restart";
	/// mFadingToLevel holds the scene name to load once its fade completes.
	/// </summary>
	private string mFadingToContinue = string.Empty;
	private string mFadingToLevel = string.Empty;

	/// <summary>
	/// The order matters. The fields are set before BuildSetLoopInterface reads mWorld, and
	/// selectors are found before SetTrackLayers uses them. UpdateComodinesView(true) may disable
	/// the comodins before SetState(Intro). Because mState starts at Intro, the enum's first value,
	/// that call runs Intro's leave branch and then its enter branch.
	/// </summary>
	public Interface(World _world, Circuit _circuit)
	{
		mWorld = _world;
		mCircuit = _circuit;

		BuildSetLoopInterface();
		HideSetLoopInterface();

		mHUD = UnityEngine.Object.Instantiate(mWorld.mHUDPrefab, new Vector3(ResolutionAdjuster.AdjustXPositionToLeft(0f), 0f, 0f), Quaternion.identity) as GameObject;
		mHUD.transform.parent = mWorld.transform;
		
		mHUDBotonMenu = UnityEngine.Object.Instantiate(mWorld.mHUDBotonMenu, 
					new Vector3(ResolutionAdjuster.AdjustXPositionToRight(9.390071f), 
								 4.5f, 
								 -0.25f), Quaternion.identity) as GameObject;
		mHUDBotonMenu.transform.parent = mWorld.transform;
		
		mHUDIngameMenu = UnityEngine.Object.Instantiate(mWorld.mHUDIngameMenu, new Vector3(0f, 5.0f, 0f), Quaternion.identity) as GameObject;
		mHUDIngameMenu.transform.parent = mWorld.transform;
		mFadeRect = GameObject.Find("menu_fade_negro");

		int lActiveLevel = Core.Instance().ActiveLevel;
		// Pads the level number to two digits for display: 7 becomes "07", 12 stays "12".
		string lLevelText = "0";
		if(lActiveLevel < 10)
		{
			lLevelText += lActiveLevel.ToString();
		}
		else
		{
			lLevelText = lActiveLevel.ToString();
		}
		mHUDIngameMenu.transform.Find("ingame_text_padre/name_level").GetComponent<Text>().SetID("ID_LEVEL_TITLE_" + lActiveLevel.ToString() + "_2");
		mHUDIngameMenu.transform.Find("ingame_text_padre/numero_level").GetComponent<Text>().Set(lLevelText);
		Utils.SetObjectHierarchyActive(mHUDIngameMenu, false);
		
		mHUDEndLevelMenu = UnityEngine.Object.Instantiate(mWorld.mHUDEndLevelMenu, new Vector3(0f, 5.0f, 0f), Quaternion.identity) as GameObject;
		mHUDEndLevelMenu.transform.parent = mWorld.transform;
		Utils.SetObjectHierarchyActive(mHUDEndLevelMenu, false);

		mHUDComodines = UnityEngine.Object.Instantiate(mWorld.mHUDComodinesPrefab, new Vector3(ResolutionAdjuster.AdjustXPositionToRight(0f), 0f, 0f), Quaternion.identity) as GameObject;
		mHUDComodines.transform.parent = mWorld.transform;

		mHUDPlayMode = UnityEngine.Object.Instantiate(mWorld.mHUDPlayMode, Vector3.zero, Quaternion.identity) as GameObject;
		mHUDPlayMode.transform.parent = mWorld.transform;
		Utils.SetObjectHierarchyActive(mHUDPlayMode, false);
		// Only x is shifted toward the left screen edge; y and z keep their prefab values.
		Vector3 lPos = mHUDPlayMode.transform.Find("Hud_color_layers").position;
		lPos.x = ResolutionAdjuster.AdjustXPositionToLeft(lPos.x);
		mHUDPlayMode.transform.Find("Hud_color_layers").position = lPos;

		GameObject lGoCapaEfectoPlay = UnityEngine.Object.Instantiate(mWorld.mHUDCapaEfectoPlayPrefab, new Vector3(ResolutionAdjuster.AdjustXPositionToLeft(0f), 0f, 0f), Quaternion.identity) as GameObject;
		lGoCapaEfectoPlay.transform.parent = mWorld.transform;
		lGoCapaEfectoPlay.transform.localScale = ResolutionAdjuster.AdjustScale(lGoCapaEfectoPlay.transform.localScale);
		mHUDCapaEfectoPlay = lGoCapaEfectoPlay.transform.Find("Hud_capa_efecto_play").gameObject;
		mHUDCapaEfectoPlay.SetActive(false);

		mHUDTrackSelector[0] = mHUD.transform.Find("Hud_color_circle_02").gameObject;
		mHUDTrackSelector[1] = mHUD.transform.Find("Hud_color_circle_03").gameObject;
		mHUDTrackSelector[2] = mHUD.transform.Find("Hud_color_circle_04").gameObject;
		// Circle 01 sits at index 3, the selector pressed when Intro is left.
		mHUDTrackSelector[3] = mHUD.transform.Find("Hud_color_circle_01").gameObject;
		
		mHUDTrackSelectorDisabled[0] = mHUD.transform.Find("Hud_color_circle_gris_02").gameObject;
		mHUDTrackSelectorDisabled[1] = mHUD.transform.Find("Hud_color_circle_gris_03").gameObject;
		mHUDTrackSelectorDisabled[2] = mHUD.transform.Find("Hud_color_circle_gris_04").gameObject;
		mHUDTrackSelectorDisabled[3] = null;

		SetTrackLayers();
		UpdateComodinesView(true);			
		SetState(State.Intro);
	}

    public GameObject GetHUD()
    {
        return mHUD;
    }

    public bool IsHUDActive()
    {
        return mHUDLayersActive;
    }

	public GameObject GetHUDComodines()
	{
		return mHUDComodines;
	}
	
    public bool IsHUDComodinesActive()
    {
        return mHUDComodinesActive;
    }

	public GameObject GetHUDBotonMenu()
	{
		return mHUDBotonMenu;
	}
	
    /// <summary>
    /// Opens the pause menu when the app is paused, unless a menu or the intro is already showing.
    /// The guard stops a repeat SetState(IngameMenu) from overwriting mStateBeforePause with
    /// IngameMenu. Clearing the pending action stops Update from opening the menu a second time.
    /// </summary>
    public void OnApplicationPause(bool _pause)
    {
		if(_pause)
		{
			if(mState != State.IngameMenu && mState != State.EndLevelMenu && mState != State.Intro)
			{
				SetState(State.IngameMenu);
				mWaitingToAction = Action.None;
			}
		}
    }

	/// <summary>
	/// Runs every frame. Either the current state's handler runs or a pending action waits for its
	/// animation, never both.
	/// </summary>
	public virtual void Update()
	{
		bool lCheckEnding = true;
		if(mWaitingToAction == Action.None)
		{
			switch(mState)
			{
			case State.SettingLoop:
				UpdateSettingLoop();
				break;
			case State.Normal:
				UpdateNormal();
				break;
			case State.PlayingMode:
				CheckEnterInPauseMenu();
				break;
			case State.IngameMenu:
				UpdateIngameMenu();
				// Menu states skip the end-of-clip check below, so a clip paused by the menu keeps
				// its place in mPlayingClip and can be resumed or stopped when the menu closes.
				lCheckEnding = false;
				break;
			case State.EndLevelMenu:
				UpdateEndLevelMenu();
				lCheckEnding = false;
				break;
			}
		}
		else
		{
			switch(mWaitingToAction)
			{
			case Action.ShowIngameMenu:
				// The menu opens only after the menu button's text animation finishes, so the
				// press is seen before the HUD is hidden.
				if(!mHUDBotonMenu.transform.Find("HUD_boton_menu_texto_menu").animation.isPlaying)
				{
					SetState(State.IngameMenu);
					mWaitingToAction = Action.None;
				}
				lCheckEnding = false;
				break;
			}
		}

		if(lCheckEnding && mPlayingClip != null && !mPlayingClip.IsPlaying)
		{
			mPlayingClip = null;
		}

		// Once a comodin's press animation ends, hides that side's pressed overlay and red circle
		// and refreshes the counters, which may now be zero.
		if(mComodinPulsado != null && !mComodinPulsado.animation.isPlaying)
		{
			if(mComodinPulsado == mHUDComodines.transform.Find("ver_invalidos").gameObject)
			{
				mHUDComodines.transform.Find("comodin_right_pulsado").gameObject.SetActive(false);
				mHUDComodines.transform.Find("red_circle_comodin_right").gameObject.SetActive(false);
				mHUDComodines.transform.Find("red_circle_comodin_right").animation.Stop();
			}
			else
			{
				mHUDComodines.transform.Find("comodin_left_pulsado").gameObject.SetActive(false);
				mHUDComodines.transform.Find("red_circle_comodin_left").animation.Stop();
				mHUDComodines.transform.Find("red_circle_comodin_left").gameObject.SetActive(false);
			}
			
			UpdateComodinesView();

			mComodinPulsado = null;
		}
	}

	/// <summary>
	/// Input on the circuit is accepted only with no pending action, in Normal or SettingLoop, and
	/// while no tutorial is active.
	/// </summary>
	protected bool IsValidToOperate()
	{
		bool lValid = mWaitingToAction == Action.None && (mState == State.Normal || mState == State.SettingLoop);
		lValid &= !mWorld.IsTutorialActive();
		return lValid;
	}

	public virtual void OnGameStart()
	{
		
	}

	public virtual void OnGameStop()
	{
		
	}

	/// <summary>
	/// _circuitResolved becomes mLevelCompleted, which chooses the Completed or Wrong screen.
	/// </summary>
	public void ShowEndLevelMenu(bool _circuitResolved)
	{
		SetState(State.EndLevelMenu, _circuitResolved);
	}

	/// <summary>
	/// The branches are tried in priority order: a fade to another scene, a fade-out of the panel,
	/// the opening animation, reading a click, and finally counting down to the chosen action.
	/// Input is therefore ignored during any fade or animation.
	/// </summary>
	private void UpdateEndLevelMenu()
	{		
		if(mFadingToLevel != string.Empty)
		{
			mFadingTimer += Time.deltaTime;
			
			float lFadingTime = 1.0f;
			// Alpha rises linearly over one second; after 0.5 s it is 0.5. When it reaches 1 the
			// scene is loaded.
			float lCurrentAlpha = mFadingTimer / lFadingTime;
			if(mFadingTimer >= lFadingTime)
			{
				lCurrentAlpha = 1.0f;
				LoadLevel(mFadingToLevel);
			}
			mFadeRect.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, lCurrentAlpha);
		}
		else if(mFadingToContinue != string.Empty)
		{
			mFadingTimer += Time.deltaTime;
			
			float lFadingTime = 1.0f;
			// Fades the end panel out over one second. "continue" returns to Normal with the level
			// as it was; any other value, "restart" here, also calls OnGameReset after the state
			// change.
			float lCurrentAlpha = 1.0f - (mFadingTimer / lFadingTime);
			if(mFadingTimer >= lFadingTime)
			{
				lCurrentAlpha = 0.0f;
				if(mFadingToContinue == "continue")
                {
					SetState(State.Normal);
                }
                else
                {
					SetState(State.Normal, true);
					mWorld.OnGameReset();
                }
				
				mFadingToContinue = string.Empty;
			}
			Utils.SetObjectHierarchyAlpha(mHUDEndLevelMenu, lCurrentAlpha);
		}
		else if(mEndLevelPlancha != null)
		{
			// When the opening animation ends, exactly one of the Completed and Wrong screens is
			// shown, and the success sound plays only on completion.
			if(!mEndLevelPlancha.animation.isPlaying)
			{
				mHUDEndLevelMenu.transform.Find("Completed").gameObject.SetActive(mLevelCompleted);
				mHUDEndLevelMenu.transform.Find("Wrong").gameObject.SetActive(!mLevelCompleted);
				mEndLevelPlancha = null;

				if(mLevelCompleted)
				{
					Core.Instance().SoundManager.PlayClip(mCircuit.Stop.mAudioLevelOk);
				}
			}
		}
		else if(mHUDEndLevelMenuAction == EndLevelMenuAction.None)
		{
			// Cleared every frame, so a click that hits no button leaves the action at None.
			mEndLevelMenuPressed = null;

			if(mLevelCompleted)
			{
				if(Input.GetMouseButtonDown(0))
				{
					Transform lCompletedScreen = mHUDEndLevelMenu.transform.Find("Completed");
					if(Utils.IsGameObjectUnderPos(lCompletedScreen.Find("Buttons/MainMenu/HUD_menus_main_menu").gameObject, Input.mousePosition))
					{
						mEndLevelMenuPressed = lCompletedScreen.Find("Buttons/MainMenu/Main menu").gameObject;
						mHUDEndLevelMenuAction = EndLevelMenuAction.BackToMainMenu;
					}
					else if(Utils.IsGameObjectUnderPos(lCompletedScreen.Find("Buttons/NextLevel/HUD_menus_next_level").gameObject, Input.mousePosition))
					{
						mEndLevelMenuPressed = lCompletedScreen.Find("Buttons/NextLevel/Next level").gameObject;
						mHUDEndLevelMenuAction = EndLevelMenuAction.NextLevel;
					}
					else if(Utils.IsGameObjectUnderPos(lCompletedScreen.Find("Buttons/Restart/HUD_menus_restart").gameObject, Input.mousePosition))
					{
						mEndLevelMenuPressed = lCompletedScreen.Find("Buttons/Restart/Restart game").gameObject;
						mHUDEndLevelMenuAction = EndLevelMenuAction.Restart;
					}

					if(mEndLevelMenuPressed != null)
					{
						mEndLevelMenuPressed.animation.Play();
						// The action waits for the length of the pressed button's text animation
						// before it runs.
						mTimer = mEndLevelMenuPressed.animation["Pulsado_boton_texto"].length;
					}
				}
			}
			else
			{
				if(Input.GetMouseButtonDown(0))
				{
					// On the Wrong screen any click continues; with mTimer at 0, the action runs
					// on the next frame.
					mHUDEndLevelMenuAction = EndLevelMenuAction.Continue;
					mTimer = 0f;
				}
			}
		}
		else
		{
			mTimer -= Time.deltaTime;
			if(mTimer <= 0.0f)
			{
				switch(mHUDEndLevelMenuAction)
				{
				case EndLevelMenuAction.Continue:
					mFadingToContinue = "continue";
					mFadingTimer = 0f;
					// The world is told of the retry before the one-second fade-out starts.
					mWorld.OnGameAfterWrong();
					break;
				case EndLevelMenuAction.BackToMainMenu:
					mFadingToLevel = "00_main_menu";
					mFadingTimer = 0f;
					mFadeRect.SetActive(true);
					// The fade rect's animation is disabled and its alpha set to 0, so the fade
					// starts transparent and only the script drives it.
					mFadeRect.animation.enabled = false;
					mFadeRect.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
					break;
				case EndLevelMenuAction.NextLevel:
					int lNextLevel = Core.Instance().ActiveLevel + 1;
					// A bump that stays within mNumLevels loads the loading scene for the new
					// level. From the last level, the game-completed scene loads instead.
					if (lNextLevel <= LevelsManager.mNumLevels)
					{
						Core.Instance().ActiveLevel = lNextLevel;
						mFadingToLevel = "06_carga_level";
						mFadingTimer = 0f;
						mFadeRect.SetActive(true);
						mFadeRect.animation.enabled = false;
						mFadeRect.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
					}
					else
					{
						mFadingToLevel = "07_game_completed";
						mFadingTimer = 0f;
						mFadeRect.SetActive(true);
						mFadeRect.animation.enabled = false;
						mFadeRect.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
					}
					break;
				case EndLevelMenuAction.Restart:
					mFadingToContinue = "restart";
					mFadingTimer = 0f;
					break;
				}
				// The action is reset, but the fade flags set above take priority in the next
				// frames, so no new click is read until the fade ends.
				mHUDEndLevelMenuAction = EndLevelMenuAction.None;
			}
		}
	}

	/// <summary>
	/// Follows the same priority order as UpdateEndLevelMenu. The fade time is 0.7 s when only a
	/// scene fade can be running and 0.1 s for the menu's own fades. For example, fading to the
	/// main menu gives alpha 0.5 after 0.35 s.
	/// </summary>
	private void UpdateIngameMenu()
	{		
		float lFadingTime = (mFadingToContinue == string.Empty ? mSetLoopTime : 0.1f);
		if(mFadingToLevel != string.Empty)
		{
			mFadingTimer += Time.deltaTime;
			
			float lCurrentAlpha = mFadingTimer / lFadingTime;
			if(mFadingTimer >= lFadingTime)
			{
				lCurrentAlpha = 1.0f;
				LoadLevel(mFadingToLevel);
			}
			mFadeRect.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, lCurrentAlpha);
		}
		else if(mFadingToContinue != string.Empty)
		{
			mFadingTimer += Time.deltaTime;
			
			float lCurrentAlpha;
			// "in" raises the menu from alpha 0 after SetState entered IngameMenu. "out" and
			// "restart" lower it again.
			if(mFadingToContinue == "in")
			{
				lCurrentAlpha = mFadingTimer / lFadingTime;
			}
			else
			{
				lCurrentAlpha = 1.0f - (mFadingTimer / lFadingTime);
			}
			if(mFadingTimer >= lFadingTime)
			{
				if(mFadingToContinue == "in")
				{
					lCurrentAlpha = 1.0f;
				}
				else
				{
					lCurrentAlpha = 0.0f;
					if(mFadingToContinue == "restart")
					{
						// A restart resets the world and then goes to Normal with _param true, so
						// the paused clip is stopped rather than resumed.
						mWorld.OnGameReset();
						SetState(State.Normal, true);
					}
					else
					{
						// The second SetState, made without _fadeOut, actually leaves the menu and
						// resumes any paused clip.
						SetState(mStateBeforePause);
					}
				}
				
				mFadingToContinue = string.Empty;
			}
			Utils.SetObjectHierarchyAlpha(mHUDIngameMenu, lCurrentAlpha);
		}
		else if(mIngameMenuAction == IngameMenuAction.None)
		{
			mIngameMenuPressed = null;
			if(Input.GetMouseButtonDown(0))
			{
				// Clicking the HUD menu button again acts like Resume.
				if(Utils.IsGameObjectUnderPos(mHUDBotonMenu, Input.mousePosition))
				{
					mIngameMenuPressed = mHUDIngameMenu.transform.Find("Resume game").gameObject;
					mIngameMenuAction = IngameMenuAction.Resume;
				}
				else if( Utils.IsGameObjectUnderPos(mHUDIngameMenu.transform.Find("HUD_menus_resume").gameObject, Input.mousePosition))
				{
					mIngameMenuPressed = mHUDIngameMenu.transform.Find("Resume game").gameObject;
					mIngameMenuAction = IngameMenuAction.Resume;
				}
				else if(Utils.IsGameObjectUnderPos(mHUDIngameMenu.transform.Find("HUD_menus_main_menu").gameObject, Input.mousePosition))
				{
					mIngameMenuPressed = mHUDIngameMenu.transform.Find("Main menu").gameObject;
					mIngameMenuAction = IngameMenuAction.BackToMainMenu;
				}
				else if(Utils.IsGameObjectUnderPos(mHUDIngameMenu.transform.Find("HUD_menus_skip").gameObject, Input.mousePosition))
				{
					mIngameMenuPressed = mHUDIngameMenu.transform.Find("Skip level").gameObject;
					mIngameMenuAction = IngameMenuAction.Skip;
				}
				else if(Utils.IsGameObjectUnderPos(mHUDIngameMenu.transform.Find("HUD_menus_restart").gameObject, Input.mousePosition))
				{
					mIngameMenuPressed = mHUDIngameMenu.transform.Find("Restart game").gameObject;
					mIngameMenuAction = IngameMenuAction.Restart;
				}
				
				if(mIngameMenuPressed != null)
				{
					mIngameMenuPressed.animation.Play();
					mTimer = mIngameMenuPressed.animation["Pulsado_boton_texto"].length;
				}
			}
			else if(Input.GetKeyDown(KeyCode.Escape))
			{
				// Escape resumes at once, with no button animation to wait for.
				mIngameMenuAction = IngameMenuAction.Resume;
				mTimer = 0f;
			}
		}
		else
		{
			mTimer -= Time.deltaTime;
			if(mTimer <= 0.0f)
			{
				switch(mIngameMenuAction)
				{
				case IngameMenuAction.Resume:
					// With _fadeOut set, SetState only starts the "out" fade; the state stays
					// IngameMenu until that fade completes.
					SetState(mStateBeforePause, false, true);
					break;
				case IngameMenuAction.BackToMainMenu:
					mFadingToLevel = "00_main_menu";
					mFadingTimer = 0f;
					mFadeRect.SetActive(true);
					mFadeRect.animation.enabled = false;
					mFadeRect.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
					break;
				case IngameMenuAction.Skip:
					int lNextLevel = Core.Instance().ActiveLevel + 1;
					Core.Instance().LevelsManager.LevelSkipped(Core.Instance().ActiveLevel - 1);

					// The achievement is requested on every skip once five or more levels have
					// been skipped.
					if(Core.Instance().LevelsManager.GetNumLevelsSkipped() >= 5)
					{
						Core.Instance().SocialManager.SetAchievement("ACH_CIR_14");
					}

					// Skipping past the last level goes back to the main menu, whereas finishing the
					// last level (NextLevel in the end menu) loads the game-completed scene.
					if (lNextLevel <= LevelsManager.mNumLevels)
					{
						Core.Instance().ActiveLevel = lNextLevel;
						mFadingToLevel = "06_carga_level";
						mFadingTimer = 0f;
						mFadeRect.SetActive(true);
						mFadeRect.animation.enabled = false;
						mFadeRect.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
					}
					else
					{
						mFadingToLevel = "00_main_menu";
						mFadingTimer = 0f;
						mFadeRect.SetActive(true);
						mFadeRect.animation.enabled = false;
						mFadeRect.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
					}
					break;
				case IngameMenuAction.Restart:
					mFadingToContinue = "restart";
					mFadingTimer = 0f;
					break;
				}
				
				mIngameMenuAction = IngameMenuAction.None;
			}
		}
	}

	/// <summary>
	/// In Normal, this class handles only the request to open the pause menu.
	/// </summary>
	private void UpdateNormal()
	{
		CheckEnterInPauseMenu();
	}

	protected bool IsPositionInHUDDownZone(Vector2 _position)
	{
		return _position.y < mValidZoneToLeaveClipMinY;
	}

	/// <summary>
	/// The checks run in order. Within 32 px of either side edge is rejected first. The HUD down
	/// zone is then accepted even above circuit pieces, and above the top bound is rejected. Any
	/// looper, switcher, other loose clip, container, starter, stop or wire under the point
	/// rejects. For example, (100, 50) on a 1024-wide screen is accepted, while (10, 50) is not.
	/// </summary>
	protected bool CanLeaveClipOnPosition(Clip _clip, Vector2 _position)
	{
		if(_position.x <= 32 || _position.x >= (Screen.width - 32))
		{
			return false;
		}
		
		if(IsPositionInHUDDownZone(_position))
		{
			return true;
		}
		
		if(_position.y > mValidZoneToLeaveClipMaxY)
		{
			return false;
		}

		if(GetNodesLooperUnderPosition(_position) != null)
		{
			return false;
		}
		
		if(GetSwitcherUnderPosition(_position) != null)
		{
			return false;
		}

		if(GetClipUnderPosition(_position, false, _clip) != null)
		{
			return false;
		}

		if(GetClipContainerUnderPosition(_position) != null)
		{
			return false;
		}

		if(Utils.IsGameObjectUnderPos(mCircuit.Starter.gameObject, _position))
		{
			return false;
		}

		if(Utils.IsGameObjectUnderPos(mCircuit.Stop.gameObject, _position))
		{
			return false;
		}

		if(IsWireUnderPosition(_position))
		{
			return false;
		}

		return true;
	}

	private bool IsWireUnderPosition(Vector2 _position)
	{		
		// Converts the screen point with GetWorldPosition and compares it in the x-z plane. A wire
		// counts only when DistanceFromSegment returns true and the distance is at most
		// mMinMovOffset.
		Vector3 lWorldPos = GetWorldPosition(_position);
		Vector2 lWorldPos2D = new Vector2(lWorldPos.x, lWorldPos.z);
		foreach(Wire lWire in mCircuit.Wires)
		{
			float lDistance = 0.0f;
			if(Utils.DistanceFromSegment(lWorldPos2D, new Vector2(lWire.mStartPosition.x, lWire.mStartPosition.z), new Vector2(lWire.mEndPosition.x, lWire.mEndPosition.z), out lDistance) && lDistance <= mMinMovOffset)
			{
				return true;
			}
		}
		
		return false;
	}

	public NodesLooper GetNodesLooperUnderPosition(Vector2 _position)
	{
		// Returns the first match in the circuit's list order.
		foreach(NodesLooper lNodesLooper in mCircuit.NodesLoopers)
		{
			if(Utils.IsGameObjectUnderPos(lNodesLooper.gameObject, _position))
			{
				return lNodesLooper;
			}
		}
		
		return null;
	}

	public Switcher GetSwitcherUnderPosition(Vector2 _position, bool _onlyEnabled = false)
	{
		foreach(Switcher lSwitcher in mCircuit.Switchers)
		{
			if(Utils.IsGameObjectUnderPos(lSwitcher.gameObject, _position))
			{
				// A disabled switcher under the point is passed over, so an enabled one later in
				// the list can still match.
				if(!_onlyEnabled || lSwitcher.TrackSwitchActive)
				{
					return lSwitcher;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Besides hit-testing, a hit starts the button animation and highlight and records
	/// mComodinPulsado, which Update clears later. A comodin counts only while it has uses left,
	/// and the show-error button is tested first. Returns None whenever the comodin HUD is off for
	/// the level.
	/// </summary>
	public Comodines.Type GetComodinUnderPosition(Vector2 _position)
	{
		if(!mHUDComodinesActive)
		{
			return Comodines.Type.None;
		}
		
		GameObject lGoComodinShowError = mHUDComodines.transform.Find("ver_invalidos").gameObject;
		GameObject lGoComodinColocaBien = mHUDComodines.transform.Find("colocar_bien").gameObject;
		
		if(lGoComodinShowError.activeSelf)
		{
			if( Utils.IsGameObjectUnderPos(lGoComodinShowError, _position) && mWorld.Comodines.NumShowError > 0 )
			{
				lGoComodinShowError.animation.Play();
				mComodinPulsado = lGoComodinShowError;
				mHUDComodines.transform.Find("comodin_right_pulsado").gameObject.SetActive(true);
				mHUDComodines.transform.Find("red_circle_comodin_right").gameObject.SetActive(true);
				mHUDComodines.transform.Find("red_circle_comodin_right").animation.Play();
				return Comodines.Type.ShowFichasMalColocadas;
			}
		}
		
		if(lGoComodinColocaBien.activeSelf)
		{
			if( Utils.IsGameObjectUnderPos(lGoComodinColocaBien, _position) && mWorld.Comodines.NumColocaBien > 0)
			{
				lGoComodinColocaBien.animation.Play();
				mComodinPulsado = lGoComodinColocaBien;
				mHUDComodines.transform.Find("comodin_left_pulsado").gameObject.SetActive(true);
				mHUDComodines.transform.Find("red_circle_comodin_left").gameObject.SetActive(true);
				mHUDComodines.transform.Find("red_circle_comodin_left").animation.Play();
				return Comodines.Type.ColocaFichaAleatoriaPosicionCorrecta;
			}
		}

		return Comodines.Type.None;
	}

	public ClipContainer GetClipContainerUnderPosition(Vector2 _position, bool _onlyEnabled = false)
	{
		foreach(ClipContainer lClipContainer in mCircuit.ClipContainers)
		{
			if(Utils.IsGameObjectUnderPos(lClipContainer.gameObject, _position))
			{
				// Enabled means the container's track switch is active and it is not locked.
				if(!_onlyEnabled || (lClipContainer.TrackSwitchActive && !lClipContainer.Locked))
				{
					return lClipContainer;
				}
			}
		}
		
		return null;
	}

	public Clip GetClipUnderPosition(Vector2 _position, bool _onlyEnabled = false, Clip _ignore = null)
	{
		foreach(Clip lClip in mCircuit.Clips)
		{
			// Loose clips are tried first: those with no container, not _ignore, and not returning
			// to their start. Only the container path afterwards honours _onlyEnabled, and it
			// returns whatever clip the container holds.
			if(Utils.IsGameObjectUnderPos(lClip.gameObject, _position) && lClip.Container == null && lClip != _ignore && !lClip.IsGoingToInitialPosition())
			{
				return lClip;
			}
		}
		
		ClipContainer lClipContainer = GetClipContainerUnderPosition(_position, _onlyEnabled);
		if(lClipContainer != null)
		{
			return lClipContainer.Clip;
		}
		
		return null;
	}

	public Circuit.SoundType GetTrackSwitchUnderPos(Vector2 _position)
	{		
		// The button's index is cast to SoundType. Only active buttons count, so Invalid is
		// returned once SetTrackLayers has hidden them all.
		for(int i = 0; i < mHUDTrackSelector.Length; i++)
		{
			GameObject lGoHudTrackButton = mHUDTrackSelector[i];
			if(lGoHudTrackButton != null)
			{
				if(lGoHudTrackButton.activeSelf && Utils.IsGameObjectUnderPos(lGoHudTrackButton, _position))
				{
					return (Circuit.SoundType)i;
				}
			}
		}

		return Circuit.SoundType.Invalid;
	}

	public void SetTrackSwitch(Circuit.SoundType _st)
	{
		// Does nothing for the current track or Invalid. CircuitTrack is read before
		// ActivateTrackSwitch runs, so the release animation targets the track as it was before
		// the switch.
		if(_st == World.Instance().CircuitTrack || _st == Circuit.SoundType.Invalid)
		{
			return;
		}

		StopPlayingClip();
		mHUDTrackSelector[(int)World.Instance().CircuitTrack].animation.Play(mHUDTrackButtonReleaseAnim);
		mCircuit.Starter.ActivateTrackSwitch(_st);
		mHUDTrackSelector[(int)_st].animation.Play(mHUDTrackButtonPressAnim);
	}

	public Vector3 GetWorldPosition(Vector2 _mousePosition)
	{
		// Takes the point 50 units along the camera ray and forces y to 0.1. Callers use its x and
		// z.
		Ray lCamRay = Camera.main.ScreenPointToRay(_mousePosition);
		Vector3 lWorldPos = lCamRay.origin + (lCamRay.direction * 50.0f);
		lWorldPos.y = 0.1f;
		
		return lWorldPos;
	}

	/// <summary>
	/// Works as a toggle. Pressing the clip that is playing stops it. Pressing another stops the
	/// current clip and plays the new one. With nothing playing, the pressed clip starts.
	/// </summary>
	public void OnClipPressed(Playable _playable, AudioClip _clip)
	{
		if(mPlayingClip != null)
		{
			mPlayingClip.Stop();
			if(mPlayingClip != _playable)
			{
				_playable.Play(_clip);
				mPlayingClip = _playable;
			}
			else
			{
				mPlayingClip = null;
			}
		}
		else
		{
			_playable.Play(_clip);
			mPlayingClip = _playable;
		}
	}

	public void StopPlayingClip()
	{
		if(mPlayingClip != null)
		{
			mPlayingClip.Stop();
			mPlayingClip = null;
		}
	}

	/// <summary>
	/// A speed above 1 is fast mode. The overlay plays forward from its current time, clamped to at
	/// least 0, and the start sound plays with one of five random in-sounds; Random.Range with ints
	/// excludes 5. Otherwise the overlay plays backwards from its time, clamped to its length, so a
	/// half-shown overlay retracts from where it is. The two sounds stop and the stop sound plays.
	/// Background and light animations always take _speed.
	/// </summary>
	public void SetCircuitClipSpeed(float _speed, float _volume)
	{
		SoundManager lSoundManager = Core.Instance().SoundManager;
		mWorld.CircuitSpeed = _speed;
		lSoundManager.SetClipMixerSpeed(_speed);
		lSoundManager.SetClipMixerVolume(_volume);
		
		float lLastTime;
		if(_speed > 1.0f)
		{
			mHUDCapaEfectoPlay.SetActive(true);
			lLastTime = Mathf.Max(mHUDCapaEfectoPlay.animation["entrada_capa_efecto_play"].time, 0.0f);
			mHUDCapaEfectoPlay.animation.Stop();
			mHUDCapaEfectoPlay.animation.Play();
			mHUDCapaEfectoPlay.animation["entrada_capa_efecto_play"].speed = 1.0f;
			mHUDCapaEfectoPlay.animation["entrada_capa_efecto_play"].time = lLastTime;

			mFastModeStart = lSoundManager.PlayClip(mWorld.mFastModeStart);
			switch (UnityEngine.Random.Range(0, 5))
			{
				case 0:
					mFastModeIn = lSoundManager.PlayClip(mWorld.mFastModeInA); 
					break;
				case 1:
					mFastModeIn = lSoundManager.PlayClip(mWorld.mFastModeInB); 
					break;
				case 2:
					mFastModeIn = lSoundManager.PlayClip(mWorld.mFastModeInC); 
					break;
				case 3:
					mFastModeIn = lSoundManager.PlayClip(mWorld.mFastModeInD); 
					break;
				case 4:
					mFastModeIn = lSoundManager.PlayClip(mWorld.mFastModeInE); 
					break;
			}
		}
		else
		{
			lLastTime = Mathf.Min(mHUDCapaEfectoPlay.animation["entrada_capa_efecto_play"].time, mHUDCapaEfectoPlay.animation["entrada_capa_efecto_play"].length);
			mHUDCapaEfectoPlay.animation.Stop();
			mHUDCapaEfectoPlay.animation.Play();
			mHUDCapaEfectoPlay.animation["entrada_capa_efecto_play"].speed = -1.0f;
			mHUDCapaEfectoPlay.animation["entrada_capa_efecto_play"].time = lLastTime;

			lSoundManager.StopClip(mFastModeStart);
			lSoundManager.StopClip(mFastModeIn);
			lSoundManager.PlayClip(mWorld.mFastModeStop);
		}

		foreach(GameObject lFormaBackground in mCircuit.FormasBackground)
		{
			lFormaBackground.animation["ANIM_Forma_01"].speed = _speed;
		}

		foreach(GameObject lGoEfectoLuz in mCircuit.EfectosLuzIngame)
		{
			lGoEfectoLuz.animation["Glow_scalado_loop_slow"].speed = _speed;
		}
	}

	public void GotoStateNormal()
	{
		SetState(State.Normal);
	}

	/// <summary>
	/// Clones the template button mMaxNumLoops - 1 times. Clone i turns 45·i degrees around Y and
	/// its number turns back by the same angle, so the text keeps its original orientation,
	/// labelled i + 1. For example, i = 2 gives a button at 90°, its number at -90°, labelled "3".
	/// </summary>
	private void BuildSetLoopInterface()
	{
		mSetLoopInterface = UnityEngine.Object.Instantiate(mWorld.mSetLoopInterfacePrefab, Vector3.zero, Quaternion.identity) as GameObject;
		
		float lDeltaRotationY = 45.0f;
		GameObject lGoTemplateLoopingButton = mSetLoopInterface.transform.Find("Parent01").gameObject;
		mSettingLoopValues[0] = lGoTemplateLoopingButton.transform.Find("Circulos_numeros/number").gameObject;
		for(int i = 1; i < ClipContainer.mMaxNumLoops; i++)
		{
			GameObject lGoLoopingButton = UnityEngine.Object.Instantiate(lGoTemplateLoopingButton, Vector3.zero, Quaternion.identity) as GameObject;
			lGoLoopingButton.name = "Parent0" + (i + 1).ToString();
			lGoLoopingButton.transform.parent = lGoTemplateLoopingButton.transform.parent;
			lGoLoopingButton.transform.rotation = Quaternion.Euler(0.0f, lDeltaRotationY * i, 0.0f);
			lGoLoopingButton.transform.position = lGoTemplateLoopingButton.transform.position;
			GameObject lGoLoopingNumber = lGoLoopingButton.transform.Find("Circulos_numeros/number").gameObject;
			Vector3 lLocalEulerAngles = lGoLoopingNumber.transform.localRotation.eulerAngles;
			lGoLoopingNumber.transform.localRotation = Quaternion.Euler(lLocalEulerAngles.x, -lDeltaRotationY * i, lLocalEulerAngles.z);
			lGoLoopingNumber.GetComponent<Text>().Set((i + 1).ToString());
			mSettingLoopValues[i] = lGoLoopingButton.transform.Find("Circulos_numeros/number").gameObject;
		}
	}
	
	protected void HideSetLoopInterface()
	{
		mSetLoopInterface.SetActive(false);
	}
	
	/// <summary>
	/// Places the ring 6 units above the actor, paints every number black and the current count
	/// red, then enters SettingLoop. The current loop count minus one indexes the numbers, so it
	/// must lie in 1..mMaxNumLoops.
	/// </summary>
	public virtual void ShowSetLoopInterface(Actor _actor)
	{
		mSettingLoopActor = _actor;
		mSetLoopInterface.SetActive(true);
		mSetLoopInterface.transform.position = _actor.Position + new Vector3(0, 6, 0);
		for(int i = 0; i < mSettingLoopValues.Length; ++i)
		{
			mSettingLoopValues[i].GetComponent<Text>().Color = new Color(0, 0, 0);
		}
		mSettingLoopValues[GetSettingLoopActorLoopTimes() - 1].GetComponent<Text>().Color = new Color(1, 0, 0);
		SetState(State.SettingLoop);
	}
	
	/// <summary>
	/// Returns how far _pos.x lies across the collider's x extent: 0 at the left edge, 1 at the
	/// right, and not clamped outside. With bounds from x = 2 to x = 6 and _pos.x = 3, it returns
	/// 0.25.
	/// </summary>
	public float GetROMTimelineDeltaPos(GameObject _romTimeline, Vector3 _pos)
	{
		BoxCollider lBoxCollider = _romTimeline.GetComponent<BoxCollider>();
		Bounds lBounds = lBoxCollider.bounds;
		float lMinX = lBounds.center.x - lBounds.extents.x;
		float lMaxX = lBounds.center.x + lBounds.extents.x;
		
		return (_pos.x - lMinX) / (lMaxX - lMinX);
	}

	/// <summary>
	/// Returns 0 for any actor that is neither a ClipContainer nor a NodesLooper.
	/// </summary>
	private int GetSettingLoopActorLoopTimes()
	{
		if(mSettingLoopActor is ClipContainer)
		{
			return (mSettingLoopActor as ClipContainer).LoopTimes;
		}
		if(mSettingLoopActor is NodesLooper)
		{
			return (mSettingLoopActor as NodesLooper).LoopTimes;
		}

		return 0;
	}

	private void SetSettingLoopActorLoopTimes(int _times)
	{
		if(mSettingLoopActor is ClipContainer)
		{
			(mSettingLoopActor as ClipContainer).LoopTimes = _times;
		}
		else if(mSettingLoopActor is NodesLooper)
		{
			(mSettingLoopActor as NodesLooper).LoopTimes = _times;
		}
	}

	private void SetSettingLoopActorHide()
	{
		if(mSettingLoopActor == null)
		{
			return;
		}

		if(mSettingLoopActor is ClipContainer)
		{
			(mSettingLoopActor as ClipContainer).HideLoopValue();
		}
		else if(mSettingLoopActor is NodesLooper)
		{
			(mSettingLoopActor as NodesLooper).HideLoopValue();
		}
	}

	private void SetSettingLoopActorVisible()
	{
		if(mSettingLoopActor == null)
		{
			return;
		}

		if(mSettingLoopActor is ClipContainer)
		{
			(mSettingLoopActor as ClipContainer).ShowLoopValue();
		}
		else if(mSettingLoopActor is NodesLooper)
		{
			(mSettingLoopActor as NodesLooper).ShowLoopValue();
		}
	}	

	/// <summary>
	/// While the button is held and the ring animation has finished, the first number under the
	/// pointer sets the loop count. With a count of 2 and the pointer over index 4, LoopTimes
	/// becomes 5 and number 5 turns red. Releasing hides the ring and returns to Normal, whose
	/// leave branch shows the actor's loop value again.
	/// </summary>
	private void UpdateSettingLoop()
	{
		if(Input.GetMouseButton(0))
		{
			if(!mSettingLoopValues[0].transform.parent.animation.isPlaying)
			{
				int lActualLoops = GetSettingLoopActorLoopTimes();
				int lPastLoops = lActualLoops;
				for(int i = 0; i < mSettingLoopValues.Length; ++i)
				{
					if(Utils.IsGameObjectUnderPos(mSettingLoopValues[i], Input.mousePosition))
					{
						lActualLoops = i + 1;
						break;
					}
				}
				if(lActualLoops != lPastLoops)
				{
					mSettingLoopValues[lPastLoops - 1].GetComponent<Text>().Color = new Color(0, 0, 0);
					SetSettingLoopActorLoopTimes(lActualLoops);
					mSettingLoopValues[lActualLoops - 1].animation.Play();
					mSettingLoopValues[lActualLoops - 1].GetComponent<Text>().Color = new Color(1, 0, 0);
				}
			}
		}
		else
		{
			HideSetLoopInterface();
			SetState(Interface.State.Normal);
		}
	}
	
	/// <summary>
	/// Two-phase transition: the first switch tears down the state being left, the second sets up
	/// the new one. _param means "level completed" on entering EndLevelMenu and "stop the paused
	/// clip" on leaving IngameMenu; _fadeOut asks for the fade-out instead of an immediate leave.
	/// </summary>
	private void SetState(State _newState, bool _param = false, bool _fadeOut = false)
	{
		// Captured before any change so that entering IngameMenu can record where to return.
		State lOldState = mState;

		switch(mState)
		{
		case State.IngameMenu:
			// Leaving the pause menu with _fadeOut does not change state here; it starts the "out"
			// fade and returns early, so mState stays IngameMenu until UpdateIngameMenu finishes
			// the fade and calls SetState again without _fadeOut.
			if(_fadeOut)
			{
				mFadingTimer = 0f;
				mFadingToContinue = "out";
				return;
			}
			Core.Instance().AdMob.HideBanner();
			Utils.SetObjectHierarchyActive(mHUDIngameMenu, false);
			mWorld.OnGamePause(false);
			if(mHUDLayersActive)
			{
				// While the ROM plays, the HUD stays hidden after the menu closes.
				mHUD.SetActive(!mWorld.PlayingROM);
			}
			else
			{
				mHUD.transform.Find("Hud_plano_gradiente_1").gameObject.SetActive(!mWorld.PlayingROM);
				mHUD.transform.Find("Hud_plano_gradiente_2").gameObject.SetActive(!mWorld.PlayingROM);
			}
			ShowComodines(!mWorld.PlayingROM);
			if(mPlayingClip != null)
			{
				if(_param)
				{
					mPlayingClip.Stop();
					mPlayingClip = null;
				}
				else
				{
					mPlayingClip.Resume();
				}
			}
			break;
		case State.EndLevelMenu:	
			Utils.SetObjectHierarchyActive(mHUDEndLevelMenu, false);
			mCircuit.ShowInEndMenu(true);
			if(mHUDLayersActive)
			{
				mHUD.SetActive(!mWorld.PlayingROM);
			}
			else
			{
				mHUD.transform.Find("Hud_plano_gradiente_1").gameObject.SetActive(!mWorld.PlayingROM);
				mHUD.transform.Find("Hud_plano_gradiente_2").gameObject.SetActive(!mWorld.PlayingROM);
			}
			ShowComodines(!mWorld.PlayingROM);
			mHUDBotonMenu.SetActive(true);
			if(mPlayingClip != null)
			{
				mPlayingClip.Stop();
				mPlayingClip = null;
			}
			break;
		case State.SettingLoop:
			SetSettingLoopActorVisible();
			break;
		case State.PlayingMode:
			Utils.SetObjectHierarchyActive(mHUDPlayMode, false);
			if(mHUDLayersActive)
			{
				mHUD.SetActive(true);
			}
			else
			{
				mHUD.transform.Find("Hud_plano_gradiente_1").gameObject.SetActive(true);
				mHUD.transform.Find("Hud_plano_gradiente_2").gameObject.SetActive(true);
			}
			break;
		case State.Intro:
			Core.Instance().AdMob.HideBanner();
			if(mHUDComodinesActive)
			{
				mHUDComodines.SetActive(true);
			}
			if(mHUDLayersActive)
			{
				mHUD.SetActive(true);
			}
			else
			{
				mHUD.transform.Find("Hud_plano_gradiente_1").gameObject.SetActive(true);
				mHUD.transform.Find("Hud_plano_gradiente_2").gameObject.SetActive(true);
			}
            mHUDBotonMenu.SetActive(true);
			// Leaving Intro puts tracks 0 to 2 in the released pose and index 3 in the pressed
			// pose.
			for(int i = 0; i < 3; ++i)
			{
				mHUDTrackSelector[i].animation.Play(mHUDTrackButtonReleaseAnim);
			}
			mHUDTrackSelector[3].animation.Play(mHUDTrackButtonPressAnim);
			break;
		}
		
		mState = _newState;
		
		switch(mState)
		{
		case State.IngameMenu:	
			Core.Instance().AdMob.ShowBanner();
			// Whatever state was left, except IngameMenu itself, which OnApplicationPause guards
			// against, becomes the return target.
			mStateBeforePause = lOldState;
			Utils.SetObjectHierarchyActive(mHUDIngameMenu, true);
			mWorld.OnGamePause(true);
			if(mHUDComodinesActive)
			{
				mHUDComodines.SetActive(false);
			}
			if(mHUDLayersActive)
			{
				mHUD.SetActive(false);
			}
			else
			{
				mHUD.transform.Find("Hud_plano_gradiente_1").gameObject.SetActive(false);
				mHUD.transform.Find("Hud_plano_gradiente_2").gameObject.SetActive(false);
			}
			if(mPlayingClip != null)
			{
				mPlayingClip.Pause();
			}
			Utils.SetObjectHierarchyActive(mHUDIngameMenu, true);
			// The menu becomes visible at alpha 0, and UpdateIngameMenu fades it in under the "in"
			// flag.
			Utils.SetObjectHierarchyAlpha(mHUDIngameMenu, 0.0f);
			mFadingTimer = 0f;
			mFadingToContinue = "in";
			break;
		case State.EndLevelMenu:
			mCircuit.ShowInEndMenu(false);
			Utils.SetObjectHierarchyActive(mHUDEndLevelMenu, true);
			Utils.SetObjectHierarchyAlpha(mHUDEndLevelMenu, 1.0f);
			mHUDEndLevelMenu.transform.Find("Completed").gameObject.SetActive(false);
			mHUDEndLevelMenu.transform.Find("Wrong").gameObject.SetActive(false);
			mEndLevelPlancha = mHUDEndLevelMenu.transform.Find("Plancha").gameObject;
			mEndLevelPlancha.animation.Stop();
			mEndLevelPlancha.animation.Play();
			// Both result screens stay hidden until UpdateEndLevelMenu sees that the panel
			// animation has finished.
			mLevelCompleted = _param;
			Core.Instance().SoundManager.PlayClip(mCircuit.Stop.mAudioOpenRectangle);
			if(mHUDComodinesActive)
			{
				mHUDComodines.SetActive(false);
			}
			if(mHUDLayersActive)
			{
				mHUD.SetActive(false);
			}
			else
			{
				mHUD.transform.Find("Hud_plano_gradiente_1").gameObject.SetActive(false);
				mHUD.transform.Find("Hud_plano_gradiente_2").gameObject.SetActive(false);
			}
			mHUDBotonMenu.SetActive(false);
			break;
		case State.SettingLoop:
			SetSettingLoopActorHide();
			break;
		case State.PlayingMode:
			Utils.SetObjectHierarchyActive(mHUDPlayMode, true);
			if(mHUDLayersActive)
			{
				mHUD.SetActive(false);
			}
			else
			{
				mHUD.transform.Find("Hud_plano_gradiente_1").gameObject.SetActive(false);
				mHUD.transform.Find("Hud_plano_gradiente_2").gameObject.SetActive(false);
			}
			break;
		case State.Intro:
			if(mHUDComodinesActive)
			{
				mHUDComodines.SetActive(false);
			}
			if(mHUDLayersActive)
			{
				mHUD.SetActive(false);
			}
			else
			{
				mHUD.transform.Find("Hud_plano_gradiente_1").gameObject.SetActive(false);
				mHUD.transform.Find("Hud_plano_gradiente_2").gameObject.SetActive(false);
			}
			mHUDBotonMenu.SetActive(false);
			Core.Instance().AdMob.ShowBanner();
			break;
		}

		// Called after both halves with mState already updated; the early return for the
		// IngameMenu fade-out skips it.
		OnStateChanged(lOldState, mState);
	}

	protected virtual void OnStateChanged(State _prev, State _actual)
	{
		
	}

	public void PlayCircuit()
	{
		StopPlayingClip();
		mWorld.OnGameStart();
	}
	
	public void OnEnterPlayMode()
	{
		// Goes through the toggle in OnClipPressed, so if the ROM is already the playing clip it
		// is stopped rather than restarted.
		OnClipPressed(mCircuit.ROM, mCircuit.ROM.Clip);
		SetState(State.PlayingMode);
	}

	public bool IsPlayingClip()
	{
		return mPlayingClip != null;
	}

	public Playable GetPlayingClip()
	{
		return mPlayingClip;
	}
	
	public void OnExitPlayMode()
	{
		SetState(State.Normal);
	}

	/// <summary>
	/// Each comodin shows its enabled or its disabled button depending on whether its count is
	/// above 0, and the count is shown only when positive. On the first call, zero uses of both
	/// disables the comodin HUD for the whole level.
	/// </summary>
	public void UpdateComodinesView(bool _firstTime = false)
	{
		Comodines lComodines = mWorld.Comodines;
		
		// Show errors
		mHUDComodines.transform.Find("ver_invalidos").gameObject.SetActive(lComodines.NumShowError > 0);
		mHUDComodines.transform.Find("ver_invalidos_disabled").gameObject.SetActive(lComodines.NumShowError <= 0);
		mHUDComodines.transform.Find("numero_ver_invalidos/Numero").GetComponent<Text>().Set(lComodines.NumShowError.ToString());
		Utils.SetObjectHierarchyActive(mHUDComodines.transform.Find("numero_ver_invalidos").gameObject, lComodines.NumShowError > 0);
		
		// Reorder clips
		mHUDComodines.transform.Find("colocar_bien").gameObject.SetActive(lComodines.NumColocaBien > 0);
		mHUDComodines.transform.Find("colocar_bien_disabled").gameObject.SetActive(lComodines.NumColocaBien <= 0);
		mHUDComodines.transform.Find("numero_coloca_bien/Numero").GetComponent<Text>().Set(lComodines.NumColocaBien.ToString());
		Utils.SetObjectHierarchyActive(mHUDComodines.transform.Find("numero_coloca_bien").gameObject, lComodines.NumColocaBien > 0);

		if(_firstTime && lComodines.NumColocaBien == 0 && lComodines.NumShowError == 0)
		{
			mHUDComodines.SetActive(false);
			mHUDComodinesActive = false;
		}
	}

	/// <summary>
	/// A click on the menu button or Escape plays the button's text animation and defers the
	/// opening to Update.
	/// </summary>
	private void CheckEnterInPauseMenu()
	{
		if(Input.GetMouseButtonDown(0) && Utils.IsGameObjectUnderPos(mHUDBotonMenu, Input.mousePosition))
		{
			mHUDBotonMenu.transform.Find("HUD_boton_menu_texto_menu").animation.Play();
			mWaitingToAction = Action.ShowIngameMenu;
		}
		else if(Input.GetKeyDown(KeyCode.Escape))
		{
			mHUDBotonMenu.transform.Find("HUD_boton_menu_texto_menu").animation.Play();
			mWaitingToAction = Action.ShowIngameMenu;
		}
	}
	
	/// <summary>
	/// Shows each layer button only if its clip exists and otherwise its grey twin. With fewer than
	/// two layers, for example bass alone, the whole selector is hidden and mHUDLayersActive goes
	/// false.
	/// </summary>
	private void SetTrackLayers()
	{
		bool lHasBass = mCircuit.BassClip != null;
		bool lHasRythm = mCircuit.RythmClip != null;
		bool lHasMelody = mCircuit.MelodyClip != null;
		
		mHUDTrackSelector[0].SetActive(lHasBass);
		mHUDTrackSelector[2].SetActive(lHasRythm);
		mHUDTrackSelector[1].SetActive(lHasMelody);
		
		mHUDTrackSelectorDisabled[0].SetActive(!lHasBass);
		mHUDTrackSelectorDisabled[2].SetActive(!lHasRythm);
		mHUDTrackSelectorDisabled[1].SetActive(!lHasMelody);
		
		int lLayersCount = 0;
		
		if(lHasBass)
			lLayersCount++;
		if(lHasRythm)
			lLayersCount++;
		if(lHasMelody)
			lLayersCount++;
		
		if(lLayersCount < 2)
		{
			mHUDLayersActive = false;
			mHUD.transform.Find("Hud_color_layers").gameObject.SetActive(false);
			for(int i = 0; i < mHUDTrackSelector.Length; ++i)
			{
				mHUDTrackSelector[i].SetActive(false);
				if(mHUDTrackSelectorDisabled[i] != null)
				{
					mHUDTrackSelectorDisabled[i].SetActive(false);
				}
			}
		}
	}
	
	/// <summary>
	/// Hides the banner, then loads the scene by name.
	/// </summary>
	private void LoadLevel(string _level)
	{
		Core.Instance().AdMob.HideBanner();
		Application.LoadLevel(_level);
	}

	/// <summary>
	/// Has no effect once the comodin HUD has been disabled for the level.
	/// </summary>
	public void ShowComodines(bool _show)
	{
		if(mHUDComodinesActive)
		{
			mHUDComodines.SetActive(_show);
		}
	}

	public static Interface Create(World _world, Circuit _circuit)
	{
		// Every caller gets an InterfaceKeyboard.
		return new InterfaceKeyboard(_world, _circuit);
	}
}
