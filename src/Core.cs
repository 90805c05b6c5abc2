/*
 * Creates and owns the game's long-lived managers on one GameObject that survives scene loads, and
 * exposes them through the static Instance and read-only properties. Awake builds the managers,
 * Update ticks the sound, coupon, news and social managers each frame, and OnDestroy ends the
 * social manager. Create makes a "Core" GameObject with this component when none is found, which
 * runs Awake.
 */
using UnityEngine;

public class Core : MonoBehaviour
{
    public const string mGameName = "Circuits";

    public const string mFullGameUnlockedTag = "FullGameUnlocked";

    //----------------------------------------------------------------------
    public static bool mAudioDataLoaded = true;
    //----------------------------------------------------------------------
    
    private static Core   mInstance = null;

    private SoundManager mSoundManager = null;
    private CouponExchanger mCouponExchanger = null;
    private NewsReader mNewsReader = null;
    private LanguageManager mLanguageManager = null;
    private LevelsManager mLevelsManager = null;
    private AdMob mAdMob = null;
    private SocialManager mSocialManager = null;

    /// <summary>
    /// Index of the level in play, starting at 0 and changed through ActiveLevel.
    /// </summary>
    private int mActiveLevel = 0;
    
    //----------------------------------------------------------------------
    public void Awake()
    //----------------------------------------------------------------------
    {
        // Sobrevive a las recargas de nivel
        DontDestroyOnLoad(this.gameObject);
        // Caps rendering at 60 frames per second for the whole application.
        Application.targetFrameRate = 60;

        // The social manager is created first because the language manager is initialised with the
        // language it reports.
        mSocialManager = new SocialManager();

        mLanguageManager = new LanguageManager();
        mLanguageManager.Init(mSocialManager.GetCurrentLanguage());

        mSoundManager = new SoundManager();
        mCouponExchanger = new CouponExchanger();
        mNewsReader = new NewsReader();
        mLevelsManager = new LevelsManager();
        mAdMob = new AdMob();

        mActiveLevel = 0; // por defecto el primero

        // Assigned last, so Instance only hands out a Core whose managers all exist.
        mInstance = this;
    }

    //----------------------------------------------------------------------
    public void Start()
    //----------------------------------------------------------------------
    {
    }

    //----------------------------------------------------------------------
    public void OnDestroy()
    //----------------------------------------------------------------------
    {
        // Only the social manager is given an end call when this object is destroyed.
        mSocialManager.End();
    }

    //----------------------------------------------------------------------
    public void OnApplicationPause(bool _pause)
    //----------------------------------------------------------------------
    {
        GameObject circuit = GameObject.Find("Circuit");
        // Pause is forwarded to the sound manager only when there is no "Circuit" object carrying
        // a World component; when one exists this method leaves sound alone.
        if (circuit == null || circuit.GetComponent<World>() == null)
        {
            mSoundManager.OnApplicationPause(_pause);
        }
    }

    //-----------------------------------------------------------------------------
    public int ActiveLevel
    //-----------------------------------------------------------------------------
    {
        get
        {
            return mActiveLevel;
        }

        set
        {
            mActiveLevel = value;
        }
    }

    //-----------------------------------------------------------------------------
    public void Update()
    //-----------------------------------------------------------------------------
    {
        // The language, levels and ad managers are not ticked here, only these four.
        mSoundManager.Update();
        mCouponExchanger.Update();
        mNewsReader.Update();
        mSocialManager.Update();
    }

    //----------------------------------------------------------------------
    public SoundManager SoundManager
    //----------------------------------------------------------------------
    {
        get
        {
            return mSoundManager;
        }
    }

    //----------------------------------------------------------------------
    public CouponExchanger CouponExchanger
    //----------------------------------------------------------------------
    {
        get
        {
            return mCouponExchanger;
        }
    }

    //----------------------------------------------------------------------
    public NewsReader NewsReader
    //----------------------------------------------------------------------
    {
        get
        {
            return mNewsReader;
        }
    }

    //----------------------------------------------------------------------
    public LanguageManager LanguageManager            
    //----------------------------------------------------------------------
    {
        get
        {
            return mLanguageManager;
        }
    }

    //-----------------------------------------------------------------------------
    public LevelsManager LevelsManager
    //-----------------------------------------------------------------------------
    {
        get
        {
            return mLevelsManager;
        }
    }

    //-----------------------------------------------------------------------------
    public AdMob AdMob
    //-----------------------------------------------------------------------------
    {
        get
        {
            return mAdMob;
        }
    }
    //----------------------------------------------------------------------
    public SocialManager SocialManager
    //----------------------------------------------------------------------
    {
        get
        {
            return mSocialManager;
        }
    }

    //----------------------------------------------------------------------
    // Helper to make it easy to access the Core class from anywhere.
    static public Core Instance()
    //----------------------------------------------------------------------
    { 
        // Returns whichever Core ran Awake most recently, or null before any has.
        return mInstance;    
    }

    //----------------------------------------------------------------------
    static public void Create()
    //----------------------------------------------------------------------
    {
        // The lookup is by GameObject name, so an existing object called "Core" prevents a new one
        // even if it lacks this component.
        GameObject core = GameObject.Find("Core");
        if (core == null)
        {
            core = new GameObject();
            core.name = "Core";
            // Adds the component by its type name; adding it runs Awake, which sets up the
            // managers and Instance.
            core.AddComponent("Core");
        }
    }
}
