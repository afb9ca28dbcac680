/*
 * Wraps an Animator so it shuts itself off once every layer has finished, and wakes it again
 * whenever a parameter is set. Each setter runs the one-time Setup, wakes the animator, and writes
 * the parameter only when playables are bound. Update polls the layers in play mode. After it
 * finds them idle twice, 0.1 s apart, it runs any stored completion callback and puts the animator
 * to sleep. Fast-forwarding uses that same callback to restore normal speed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[ExecuteInEditMode]
[RequireComponent(typeof(Animator))]
public class ZalnoviaAnimatedUI : MonoBehaviour
{
    /// <summary>
    /// The grace period after waking before idle checks begin. It is also the wait between the
    /// first idle check and going to sleep.
    /// </summary>
    private const float k_minAnimTime = 0.1f;
    private const string k_tvBool = "IsTV";

    [SerializeField] private bool m_hasTVClips = default;

    /// <summary>
    /// When set, the tvOS flag is written into the animator's IsTV bool on each wake.
    /// </summary>
    public bool HasTVClips { get => m_hasTVClips; set => m_hasTVClips = value; }
    public bool PreventSleeping { get; set; } = false;

    public bool keepAnimatorControllerStateOnDisable
    {
        get { return m_animator.keepAnimatorControllerStateOnDisable; }
        set { m_animator.keepAnimatorControllerStateOnDisable = value; }
    }

    private Graphic m_graphic;
    private Animator m_animator;
    private float m_animatorSleepAt;
    private bool m_hasRectDummy;
    private RectTransformDummy[] m_rectDummies;
    private bool m_isTV;
    private bool m_animatorSleepSoon = false;
    private Action m_callback;
    private bool m_isSetup = false;

    private void Awake()
    {
        Setup();
    }

    private void Update()
    {
        if (!Application.isPlaying) {
            return;
        }

        // Skips checks until the wake or idle grace period has passed.
        if (!m_animator.enabled || !m_animator.hasBoundPlayables || Time.unscaledTime <= m_animatorSleepAt) {
            return;
        }

        int layerCount = m_animator.layerCount;

        bool isAnimating = false;

        // A layer counts as busy if its state loops, it is transitioning, or its normalised time
        // is below 1. For example, 0.6 means 60% played. One busy layer keeps the whole animator
        // awake.
        for (int i = 0; i < layerCount; i++)
        {
            AnimatorStateInfo animState = m_animator.GetCurrentAnimatorStateInfo(i);

            bool loop = animState.loop;
            bool justEntered = m_animator.IsInTransition(i);
            bool hasntFinished = animState.normalizedTime < 1;

            if (loop || justEntered || hasntFinished) {
                //There's an animation going on on this layer
                isAnimating = true;
                break;
            }
        }

        if (!isAnimating)
        {
            // The second idle check in a row finishes the cycle. A busy layer in between does not
            // clear the flag, but each wake does.
            if (m_animatorSleepSoon)
            {
                if (m_callback != null) {
                    // The callback is cleared before it is invoked so that it runs only once.
                    Action callback = m_callback;
                    m_callback = null;
                    callback();
                }
                SleepAnimator();
            }
            else
            {
                // The first idle check waits one more grace period, in case a just-set parameter
                // has not started its transition yet.
                m_animatorSleepSoon = true;
                m_animatorSleepAt = Time.unscaledTime + k_minAnimTime;
            }
        }
    }

    public void WakeAnimator()
    {
        enabled = true;
        Setup();

        // Waking an animator that is already running only resets the idle timer.
        if (!m_animator.enabled)
        {
            m_animator.enabled = true;

            if (m_hasRectDummy)
            {
                foreach (RectTransformDummy dummy in m_rectDummies) {
                    dummy.SyncColor = true;
                }
            }

            //Animator resets the bool when waking up, so set it again
            if (Application.isPlaying && m_hasTVClips) {
                m_animator.SetBool(k_tvBool, m_isTV);
            }
        }

        // Resets the two-step idle check so that recent changes get a full grace period.
        m_animatorSleepSoon = false;
        m_animatorSleepAt = Time.unscaledTime + k_minAnimTime;
    }

    public void SleepAnimator()
    {
        m_animatorSleepAt = 0;

        // PreventSleeping keeps the animator playing, but this component still disables itself, so
        // idle polling stops.
        if (!PreventSleeping) {
            m_animator.enabled = false;
        }

        if (m_hasRectDummy)
        {
            foreach (RectTransformDummy dummy in m_rectDummies) {
                dummy.SyncColor = false;
            }
        }

        enabled = false;
    }

    public void SetTrigger(string trigger, Action callback = null)
    {
        Setup();
        WakeAnimator();

        // Without bound playables no trigger can fire, so the callback runs at once and a caller
        // waiting on it is still notified.
        if (m_animator.hasBoundPlayables)
        {
            m_callback = callback;
            WakeAnimator();
            // Resets any speed left over from a fast-forward.
            m_animator.speed = 1;
            m_animator.SetTrigger(trigger);
        }
       else if(callback != null)
        {
            callback();
        }
    }

    public void ResetTrigger(string trigger)
    {
        Setup();
        WakeAnimator();

        if (m_animator.hasBoundPlayables)
        {
            m_animator.ResetTrigger(trigger);
        }
    }

    public void SetInt(string name, int value)
    {
        Setup();
        WakeAnimator();

        if (m_animator.hasBoundPlayables)
        {
            m_animator.SetInteger(name, value);
        }
    }

    public void SetFloat(string name, float value)
    {
        Setup();
        WakeAnimator();

        if (m_animator.hasBoundPlayables)
        {
            m_animator.SetFloat(name, value);
        }
    }

    public void SetBool(string name, bool value)
    {
        Setup();
        WakeAnimator();

        if (m_animator.hasBoundPlayables)
        {
            m_animator.SetBool(name, value);
        }
    }

    public bool GetBool(string name)
    {
        return m_animator.GetBool(name);
    }

    public void FastForward(string trigger)
    {
        Setup();
        
        if (m_animator.hasBoundPlayables)
        {
            // Update's idle detection calls this once the animation ends, which puts the speed
            // back to 1.
            m_callback = FastForwardFinished;
            WakeAnimator();
            // Maximum speed makes the triggered states reach their end almost instantly.
            m_animator.speed = float.MaxValue;
            m_animator.SetTrigger(trigger);
        }   
    }

    public void CrossFade(string name, float value)
    {
        Setup();
        WakeAnimator();

        if (m_animator.hasBoundPlayables)
        {
            m_animator.CrossFade(name, value);
        }
    }

    private void FastForwardFinished()
    {
        m_animator.speed = 1;
    }

    private void Setup()
    {
        // Runs only once. Every public entry point calls it, so the references are ready even if a
        // call comes before Awake.
        if (!m_isSetup)
        {
            m_isSetup = true;

            m_graphic = GetComponentInChildren<Graphic>();
            m_animator = GetComponent<Animator>();
            m_rectDummies = GetComponentsInChildren<RectTransformDummy>();
            m_hasRectDummy = m_rectDummies.Length > 0;

            if (Application.platform == RuntimePlatform.tvOS) {
                m_isTV = true;
            }

            //Start the animator in an inactive state
            CheckCanvasState();
        }
    }

    private void CheckCanvasState()
    {
        // With no Graphic found, the enabled state stays as it is. With a Graphic but no Canvas,
        // polling is disabled.
        if (m_graphic != null)
        {
            Canvas c = m_graphic.canvas;

            if (c != null)
            {
                enabled = c.enabled;
            }
            else
            {
                enabled = false;
            }
        }
    }
}
