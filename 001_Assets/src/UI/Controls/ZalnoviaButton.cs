using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A button whose click performs its action type: go to its target screen, open its target popup,
/// confirm, cancel, close or go back on the screen it sits in, or invoke its custom events.
/// </summary>
public class ZalnoviaButton : Button, ICloneAndDeprecate
{
    [SerializeField]
    private ButtonActionTypeClass m_actionType = new ButtonActionTypeClass();
    [SerializeField]
    private ScreenNamesClass m_targetScreen = new ScreenNamesClass();
    [SerializeField]
    private PopupNamesClass m_targetPopup = new PopupNamesClass();
    [SerializeField]
    private ButtonClickedEvent m_customEvents = new ButtonClickedEvent();
    [SerializeField]
    private SoundClipNamesClass m_onClickSound = new SoundClipNamesClass(SoundClipNames.None);
    [SerializeField]
    private SoundClipNamesClass m_disabledSound = new SoundClipNamesClass(SoundClipNames.None);

    private ScreenEventCollector m_parentScreen;

    public ButtonActionType ActionType
    {
        get { return m_actionType.Value; }
        set { m_actionType.Value = value; }
    }

    protected override void Awake()
    {
        base.Awake();
        onClick.AddListener(PerformAction);
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (!IsActive() || !IsInteractable())
        {
            PlaySound(m_disabledSound.Value);
            return;
        }

        if (GestureController.CanPressButton())
        {
            base.OnPointerClick(eventData);
        }
    }

    public void SetAction(ButtonActionTypeClass actionType, ScreenNamesClass targetScreen, PopupNamesClass targetPopup, ButtonClickedEvent customEvents)
    {
        m_actionType.Value = actionType != null ? actionType.Value : ButtonActionType.None;
        m_targetScreen.Value = targetScreen != null ? targetScreen.Value : ScreenNames.None;
        m_targetPopup.Value = targetPopup != null ? targetPopup.Value : PopupNames.None;
        m_customEvents = customEvents ?? new ButtonClickedEvent();
    }

    public void SetCustomAction(ButtonClickedEvent customEvents)
    {
        m_actionType.Value = ButtonActionType.Custom;
        m_customEvents = customEvents ?? new ButtonClickedEvent();
    }

    private void PerformAction()
    {
        PlaySound(m_onClickSound.Value);

        switch (m_actionType.Value)
        {
            case ButtonActionType.GoToScreen:
                if (m_targetScreen.Value != ScreenNames.None)
                {
                    if (ParentScreen != null)
                    {
                        ParentScreen.GoToScreen(m_targetScreen.Value, gameObject);
                    }
                    else
                    {
                        ZalnoviaScreenManager.GoToScreen(m_targetScreen.Value);
                    }
                }
                break;
            case ButtonActionType.OpenPopup:
                if (m_targetPopup.Value != PopupNames.None)
                {
                    if (ParentScreen != null)
                    {
                        ParentScreen.OpenPopup(m_targetPopup.Value, gameObject);
                    }
                    else
                    {
                        ZalnoviaScreenManager.OpenPopup(m_targetPopup.Value);
                    }
                }
                break;
            case ButtonActionType.Back:
                if (ParentScreen != null)
                {
                    ParentScreen.Back();
                }
                else
                {
                    EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.RaycastAndBack);
                }
                break;
            case ButtonActionType.Confirm:
                if (ParentScreen != null)
                {
                    ParentScreen.Confirm(gameObject);
                }
                break;
            case ButtonActionType.Cancel:
            case ButtonActionType.CLOSE_POPUP_WITH_CANCEL:
                if (ParentScreen != null)
                {
                    ParentScreen.Cancel(gameObject);
                }
                break;
            case ButtonActionType.CLOSE_POPUP:
                if (ParentScreen != null)
                {
                    ParentScreen.Close();
                }
                break;
            case ButtonActionType.Custom:
                m_customEvents.Invoke();
                break;
        }
    }

    private ScreenEventCollector ParentScreen
    {
        get
        {
            if (m_parentScreen == null)
            {
                m_parentScreen = GetComponentInParent<ScreenEventCollector>();
            }
            return m_parentScreen;
        }
    }

    private void PlaySound(SoundClipNames soundClipName)
    {
        if (soundClipName != SoundClipNames.None)
        {
            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, soundClipName);
        }
    }
}
