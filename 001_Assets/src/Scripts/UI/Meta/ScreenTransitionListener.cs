using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Registers with the screen it sits in and raises its events as that screen transitions in and out.
/// </summary>
public class ScreenTransitionListener : MonoBehaviour, IScreenTransitionListener
{
    [SerializeField]
    private UnityEvent m_onWillTransitionIn = new UnityEvent();
    [SerializeField]
    private UnityEvent m_onHasTransitionedIn = new UnityEvent();
    [SerializeField]
    private UnityEvent m_onWillTransitionOut = new UnityEvent();
    [SerializeField]
    private UnityEvent m_onHasTransitionedOut = new UnityEvent();

    private ZalnoviaScreenBase m_screen;

    protected virtual void Awake()
    {
        m_screen = GetComponentInParent<ZalnoviaScreenBase>();
        if (m_screen != null)
        {
            m_screen.Register(this);
        }
    }

    protected virtual void OnDestroy()
    {
        if (m_screen != null)
        {
            m_screen.Deregister(this);
        }
    }

    public virtual void RefreshContent(object payload)
    {
    }

    public virtual void OnWillTransitionIn()
    {
        m_onWillTransitionIn.Invoke();
    }

    public virtual void OnHasTransitionedIn()
    {
        m_onHasTransitionedIn.Invoke();
    }

    public virtual void OnWillTransitionOut()
    {
        m_onWillTransitionOut.Invoke();
    }

    public virtual void OnHasTransitionedOut()
    {
        m_onHasTransitionedOut.Invoke();
    }
}
