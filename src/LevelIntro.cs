/*
 * Runs the opening sequence of a level as a frame-driven state machine. After the black overlay's
 * animation finishes, the level info object fades in, stays on screen and then fades out while the
 * circuit and HUD objects fade in from transparent. The constructor collects the renderers to fade
 * and plays one of three start sounds, and Start hides the circuit and starts the sequence. The
 * owner then calls Update once per frame and polls HasFinished, which turns true once the circuit
 * is shown and the interface has gone to its normal state.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelIntro
{
    /// <summary>
    /// None is the state before Start, and Update does nothing in it, so Start must be called
    /// first.
    /// </summary>
    private enum State
    {
        None = 0,
        BlackFadeOut,
        LevelInfoFadeIn,
        ShowingLevelInfo,
        LevelInfoFadeOut,
        End
    }

    /// <summary>
    /// Durations are in seconds; after the black fade, the sequence takes 1 + 2 + 1 = 4 seconds.
    /// </summary>
    private const float mTimeLevelInfoFadeIn = 1f;
    private const float mTimeShowingLevelInfo = 2f;
    private const float mTimeLevelInfoFadeOut = 1f;

    private GameObject mFadeRect;
    private GameObject mIntro;

    private State mState;
    /// <summary>
    /// Counts up during the info fade-in and down during the hold and the fade-out.
    /// </summary>
    private float mTimer;

    /// <summary>
    /// Filled only in the constructor.
    /// </summary>
    List<Renderer> mCircuitObjectsFadeIn = new List<Renderer>();

    private Circuit mCircuit;
    private Interface mInterface;

    public LevelIntro(World _world, Circuit _circuit, Interface _interface)
    {
        mCircuit = _circuit;
        mInterface = _interface;

        // Both objects are found by name and must exist in the scene, since later code uses them
        // directly.
        mFadeRect = GameObject.Find("menu_fade_negro");
        mIntro = GameObject.Find("Intro");
        mIntro.SetActive(false);

        if (mInterface.IsHUDActive())
        {
            AddObjectToFadeIn(mInterface.GetHUD());
        }

        if (mInterface.IsHUDComodinesActive())
        {
            AddObjectToFadeIn(mInterface.GetHUDComodines());
        }

        AddObjectToFadeIn(mInterface.GetHUDBotonMenu());

        AddObjectToFadeIn(mCircuit.Starter.gameObject);
        AddObjectToFadeIn(mCircuit.Stop.gameObject);
        AddObjectToFadeIn(mCircuit.ROM.gameObject);

        foreach (ClipContainer container in mCircuit.ClipContainers)
        {
            AddObjectToFadeIn(container.gameObject);
        }

        foreach (Clip clip in mCircuit.Clips)
        {
            AddObjectToFadeIn(clip.gameObject);
        }

        foreach (WireConnector connector in mCircuit.WireConnectors)
        {
            AddObjectToFadeIn(connector.gameObject);
        }

        foreach (Wire wire in mCircuit.Wires)
        {
            AddObjectToFadeIn(wire.gameObject);
        }

        foreach (NodesLooper looper in mCircuit.NodesLoopers)
        {
            AddObjectToFadeIn(looper.gameObject);
        }

        foreach (GameObject cascara in mCircuit.Cascaras)
        {
            AddObjectToFadeIn(cascara.gameObject);
        }

        foreach (Switcher sw in mCircuit.Switchers)
        {
            AddObjectToFadeIn(sw.gameObject);
        }

        // The int overload of Random.Range excludes its upper bound, so it picks 0, 1 or 2 with
        // equal odds, one case per start sound.
        switch (Random.Range(0,3))
        {
        case 0:
            Core.Instance().SoundManager.PlayClip(_world.mStartLevelA);
            break;
        
        case 1:
            Core.Instance().SoundManager.PlayClip(_world.mStartLevelB);
            break;
        
        case 2:
            Core.Instance().SoundManager.PlayClip(_world.mStartLevelC);
            break;
        }
        }

    public void Start()
    {
        mCircuit.Show(false);
        mState = State.BlackFadeOut;
    }

    public void Update()
    {
        switch (mState)
        {
        case State.BlackFadeOut:
            // Once the overlay's legacy animation stops, the overlay is disabled and the info
            // object is enabled at alpha 0, so it starts invisible.
            if (!mFadeRect.animation.isPlaying)
            {
                mFadeRect.SetActive(false);
                mState = State.LevelInfoFadeIn;
                mTimer = 0f;
                mIntro.SetActive(true);
                Utils.SetObjectHierarchyAlpha(mIntro, 0f);
            }
            break;

        case State.LevelInfoFadeIn:

            // Example: 0.25 s into the fade-in, the info alpha is 0.25 / 1 = 0.25. Once the timer
            // reaches 1, alpha is set to 1 and the timer is reloaded with the 2 s hold, which then
            // counts down.
            mTimer += Time.deltaTime;
            float alpha = 1;
            if (mTimer >= mTimeLevelInfoFadeIn)
            {
                mState = State.ShowingLevelInfo;
                mTimer = mTimeShowingLevelInfo;
            }
            else
            {
                alpha = mTimer / mTimeLevelInfoFadeIn;
            }
            Utils.SetObjectHierarchyAlpha(mIntro, alpha);
            break;

        case State.ShowingLevelInfo:
            mTimer -= Time.deltaTime;
            if (mTimer <= 0f)
            {
                mState = State.LevelInfoFadeOut;
                mTimer = mTimeLevelInfoFadeOut;
                // The circuit and HUD objects are turned on here, at the start of the fade-out,
                // and set transparent in the same call.
                InitObjectsToFade();
            }
            break;

        case State.LevelInfoFadeOut:
            mTimer -= Time.deltaTime;
            float alpha2 = 0;
            if (mTimer <= 0f)
            {
                mState = State.End;
                mIntro.SetActive(false);
                mCircuit.Show(true);
                mInterface.GotoStateNormal();
            }
            else
            {
                // Example: with 0.25 s left, the info object has alpha 0.25 and the circuit
                // objects have 1 - 0.25 = 0.75. On the last frame alpha2 stays 0, leaving the
                // objects fully opaque.
                alpha2 = mTimer / mTimeLevelInfoFadeOut;
            }
            Utils.SetObjectHierarchyAlpha(mIntro, alpha2);
            FadeInObjects(1 - alpha2);
            break;
        }
    }

    public bool HasFinished()
    {
        return (mState == State.End);
    }

    /// <summary>
    /// Turns on each circuit group parent that exists and the active HUD parts, then sets every
    /// collected renderer to alpha 0.
    /// </summary>
    private void InitObjectsToFade()
    {
        if (mCircuit.WiresParent != null)
        {
            mCircuit.WiresParent.gameObject.SetActive(true);
        }

        if (mCircuit.NodesParent != null)
        {
            mCircuit.NodesParent.gameObject.SetActive(true);
        }

        if (mCircuit.ClipsParent != null)
        {
            mCircuit.ClipsParent.gameObject.SetActive(true);
        }

        if (mCircuit.WireConnectorsParent != null)
        {
            mCircuit.WireConnectorsParent.gameObject.SetActive(true);
        }

        if (mCircuit.NodesLoopersParent != null)
        {
            mCircuit.NodesLoopersParent.gameObject.SetActive(true);
        }

        if (mCircuit.CascarasParent != null)
        {
            mCircuit.CascarasParent.gameObject.SetActive(true);
        }

        if (mCircuit.SwitchersParent != null)
        {
            mCircuit.SwitchersParent.gameObject.SetActive(true);
        }

        if (mInterface.IsHUDActive())
        {
            mInterface.GetHUD().SetActive(true);
        }

        if (mInterface.IsHUDComodinesActive())
        {
            mInterface.GetHUDComodines().SetActive(true);
        }

        mInterface.GetHUDBotonMenu().SetActive(true);


        FadeInObjects(0);
    }

    /// <summary>
    /// Color is a struct, so the copy is changed and then assigned back; only alpha changes, and
    /// RGB keeps its values.
    /// </summary>
    private void FadeInObjects(float _alpha)
    {
        foreach (Renderer renderer in mCircuitObjectsFadeIn)
        {
            Color col = renderer.material.color;
            col.a = _alpha;
            renderer.material.color = col;
        }
    }

    /// <summary>
    /// Walks the object and all its descendants. An object with a particle emitter is skipped along
    /// with its whole subtree. A renderer is kept only if its object is active at this moment and
    /// its material has a _Color property. Children are visited even when their parent is not
    /// collected.
    /// </summary>
    private void AddObjectToFadeIn(GameObject _go)
    {
        if (_go.particleEmitter != null)
        {
            return;
        }


        if ((_go.renderer != null) &&
            (_go.activeSelf))
        {
            if (_go.renderer.material.HasProperty("_Color"))
            {
                mCircuitObjectsFadeIn.Add(_go.renderer);
            }
        }
        foreach (Transform child in _go.transform)
        {
            AddObjectToFadeIn(child.gameObject);
        }
    }

}
