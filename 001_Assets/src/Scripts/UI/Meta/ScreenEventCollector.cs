using UnityEngine;

/// <summary>
/// Sits on every screen and hands the actions of the controls inside it on to the screen.
/// </summary>
public class ScreenEventCollector : MonoBehaviour
{
    private IScreenEventListener m_screenListener;
    private IRapidActionListener m_rapidListener;

    private IScreenEventListener ScreenListener
    {
        get
        {
            if (m_screenListener == null)
            {
                m_screenListener = GetComponent<ZalnoviaScreenBase>();
            }
            return m_screenListener;
        }
    }

    private IRapidActionListener RapidListener
    {
        get
        {
            if (m_rapidListener == null)
            {
                m_rapidListener = GetComponent<ZalnoviaScreenBase>();
            }
            return m_rapidListener;
        }
    }

    public void Confirm(GameObject source)
    {
        if (ScreenListener != null)
        {
            ScreenListener.Confirm(source);
        }
    }

    public void Cancel(GameObject source)
    {
        if (ScreenListener != null)
        {
            ScreenListener.Cancel(source);
        }
    }

    public void Back()
    {
        if (ScreenListener != null)
        {
            ScreenListener.OnBackButton();
        }
    }

    public void Close()
    {
        if (ScreenListener != null)
        {
            ScreenListener.Close();
        }
    }

    public void GoToScreen(ScreenNames target, GameObject source)
    {
        if (ScreenListener != null)
        {
            ScreenListener.GoToScreen(target, source);
        }
    }

    public void OpenPopup(PopupNames target, GameObject source)
    {
        if (ScreenListener != null)
        {
            ScreenListener.OpenPopup(target, source);
        }
    }

    public bool RapidActionStart(RapidActionType action, string custom, GameObject source)
    {
        return RapidListener != null && RapidListener.RapidActionStart(action, custom, source);
    }

    public void RapidAction(RapidActionType action, string custom, GameObject source)
    {
        if (RapidListener != null)
        {
            RapidListener.RapidAction(action, custom, source);
        }
    }

    public void RapidActionEnd(RapidActionType action, string custom, GameObject source)
    {
        if (RapidListener != null)
        {
            RapidListener.RapidActionEnd(action, custom, source);
        }
    }

    public void RapidActionPressure(RapidActionType action, float pressure, string custom, GameObject source)
    {
        if (RapidListener != null)
        {
            RapidListener.RapidActionPressure(action, pressure, custom, source);
        }
    }
}
