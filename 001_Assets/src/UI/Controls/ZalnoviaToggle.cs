/*
 * Toggle that drives its look through an animator helper, plays click sounds through the global
 * event router, and keeps one toggle on among the ZalnoviaToggles under its serialized group. In
 * play mode, Awake swaps in the serialized event, subscribes OnToggle to it and applies the
 * current state. Start then collects every other ZalnoviaToggle beneath the group object as a
 * sibling, and OnToggle switches those off whenever this one turns on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(ZalnoviaAnimatedUI))]
[RequireComponent(typeof(InvisibleHitZone))]
public class ZalnoviaToggle : Toggle
{
    public Action<bool> OnToggled;

    [SerializeField] private RuntimeAnimatorController m_customController;
    [SerializeField] private ToggleEvent m_customEvents;
    [SerializeField] private ToggleGroup m_toggleGroup;
    [SerializeField] private bool m_allowSwitchOff;

    ZalnoviaAnimatedUI m_animManager;
    Animator m_animator;
    bool m_hasAnim;

    [SerializeField]
    private SoundClipNamesClass m_onClickSound = new SoundClipNamesClass(SoundClipNames.None);
    public SoundClipNames OnClickSound { get { return m_onClickSound.Value; } set { m_onClickSound.Value = value; } }

    [SerializeField]
    private SoundClipNamesClass m_disabledSound = new SoundClipNamesClass(SoundClipNames.None);
    public SoundClipNames DisabledSound { get { return m_disabledSound.Value; } set { m_disabledSound.Value = value; } }

    [SerializeField]
    private ButtonAnimationNamesClass m_animationType = new ButtonAnimationNamesClass(ButtonAnimationNames.Default);
    public ButtonAnimationNames ButtonAnimationType { get { return m_animationType.Value; } }

    private List<ZalnoviaToggle> m_siblings = new List<ZalnoviaToggle>();

    protected override void Awake()
    {
        m_animManager = GetComponent<ZalnoviaAnimatedUI>();
        m_animator = GetComponent<Animator>();
        m_hasAnim = m_animator != null;
        group = m_toggleGroup;

        if (m_hasAnim && m_animationType.Value == ButtonAnimationNames.Custom)
        {
            m_animator.runtimeAnimatorController = m_customController;
        }

        if (Application.isPlaying)
        {
            // Replaces the value-changed event with the serialized one before adding OnToggle to
            // it. The first OnToggle call here runs before Start, so no siblings exist yet to
            // switch off.
            this.onValueChanged = m_customEvents;
            this.onValueChanged.AddListener(OnToggle);
            OnToggle(isOn);
        }

        base.Awake();
    }

    protected override void Start()
    {
        base.Start();

        if (m_toggleGroup != null)
        {
            // Includes inactive children. The list is built once, so toggles added to the group
            // later are not treated as siblings.
            m_siblings.AddRange(m_toggleGroup.GetComponentsInChildren<ZalnoviaToggle>(true).ToList());
            m_siblings.Remove(this);
        }
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        if (m_hasAnim)
        {
            m_animManager.WakeAnimator();
            // The trigger name is the selection state, plus "On" when checked; for example,
            // Highlighted becomes HighlightedOn.
            m_animManager.SetTrigger(state.ToString() + (isOn ? "On" : string.Empty));
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        // Swallows a click on a toggle that is already on when either this toggle or its group
        // disallows switching off. For example, a toggle that is on, with m_allowSwitchOff true
        // and the group's allowSwitchOff false, is blocked.
        var block = isOn && (!m_allowSwitchOff || (m_toggleGroup != null && !m_toggleGroup.allowSwitchOff));
        if (!block)
        {
            // The click sound plays only when the toggle is interactable and currently off;
            // otherwise the disabled sound plays.
            PlaySound((IsInteractable() && !isOn) ? m_onClickSound.Value : m_disabledSound.Value);
            base.OnPointerClick(eventData);
        }
    }

    public void SetGroup(ToggleGroup group)
    {
        base.group = group;
        m_toggleGroup = base.group;
    }

    protected virtual void OnToggle(bool state)
    {
        DoStateTransition(SelectionState.Normal, false);

        if (OnToggled != null)
        {
            OnToggled(state);
        }

        if (!state)
            return;

        for (int i = 0; i < m_siblings.Count; i++)
        {
            m_siblings[i].isOn = false;
            m_siblings[i].DoStateTransition(SelectionState.Normal, false);
        }
    }

    private void PlaySound(SoundClipNames soundClipName)
    {
        if (soundClipName == SoundClipNames.None)
        {
            return;
        }

        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, soundClipName);
    }
}
