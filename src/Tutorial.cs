/*
 * Base for tutorial actors that fade objects in over time and start or stop the circuit's start
 * animation depending on IsActive. Subclasses call AddObjectToFadeIn and override IsActive, Reset
 * and Hide; Update advances the fades and syncs the animation each frame. A PlayStartAnim request
 * made before the world or circuit exists is deferred through mDisablePlayAnim to OnFirstUpdate.
 */
using UnityEngine;
using System.Collections.Generic;


public class Tutorial : Actor
{
    public const float DefaultFadeTime = 0.5f;

    class FadeInfo
    {
        public GameObject obj;
        public float time;
        public float timer;
        public bool fadeIn;

        public FadeInfo(GameObject _object, float _time, bool _in)
        {
            obj = _object;
            time = _time;
            timer = 0;
            fadeIn = _in;
        }
    };

    /// <summary>
    /// Set when PlayStartAnim finds no world or circuit; OnFirstUpdate then stops the start
    /// animation.
    /// </summary>
    bool mDisablePlayAnim;

    List<FadeInfo> mObjectsFading = new List<FadeInfo>();

    public Tutorial()
    {
    }

    protected override void OnFirstUpdate()
    {
        base.OnFirstUpdate();

        if (mDisablePlayAnim)
        {
            // The deferred request is replayed as a stop, whichever value was first asked for.
            PlayStartAnim(false);
            mDisablePlayAnim = false;
        }
    }

    protected virtual bool MustStopsPlayAnim()
    {
        return false;
    }

    public virtual bool IsActive()
    {
        return false;
    }

    public override void Update()
    {
        base.Update();

        // Walking backwards lets RemoveAt drop finished fades without skipping an entry.
        for (int i = mObjectsFading.Count - 1; i >= 0; --i)
        {
            mObjectsFading[i].timer += Time.deltaTime;
            if (mObjectsFading[i].timer >= mObjectsFading[i].time)
            {
				// The exact final alpha is set before removal, so no partial value is left.
				Utils.SetObjectHierarchyAlpha(mObjectsFading[i].obj, !mObjectsFading[i].fadeIn ? 0 : 1, true);
                mObjectsFading.RemoveAt(i);
            }
            else
            {
                // The alpha follows elapsed time over duration. With time 0.5 and timer 0.25, a
                // fade-in sets alpha 0.5.
                float lTime = mObjectsFading[i].timer / mObjectsFading[i].time;
				Utils.SetObjectHierarchyAlpha(mObjectsFading[i].obj, !mObjectsFading[i].fadeIn ? 1 - lTime : lTime, true);
            }
        }

        bool lIsPlayingToStart = World.Instance().Circuit.Starter.IsPlayingStartAnim();
        // An active tutorial stops the start animation, and an inactive one starts it. Since the
        // base IsActive returns false, the base class requests play on every Update while the
        // animation is not already playing.
        if (lIsPlayingToStart && IsActive())
        {
            PlayStartAnim(false);
        }
        else if (!lIsPlayingToStart && !IsActive())
        {
            PlayStartAnim(true);
        }
    }

    public virtual void Reset()
    {
        // Pending fades stop where they are, leaving their objects at whatever alpha they had
        // reached.
        mObjectsFading.Clear();
    }

	public virtual void Hide()
	{
	}

    protected void AddObjectToFadeIn(GameObject _object, float _time = DefaultFadeTime)
    {
		// Starting at alpha 0 prevents a frame at full opacity before the first Update.
		Utils.SetObjectHierarchyAlpha(_object, 0, true);
        mObjectsFading.Add(new FadeInfo(_object, _time, true));
    }

    protected void PlayStartAnim(bool _play)
    {
        if (World.Instance() != null && World.Instance().Circuit != null)
            World.Instance().Circuit.Starter.PlayStartAnim(_play);
        else
            mDisablePlayAnim = true;
    }
}
