// Stands in for Unity's engine API: UnityEngine.UI's controls (Selectable, Button, Toggle, ToggleGroup, Slider, InputField), which keep their values; a click invokes onClick or flips a toggle, a text set raises the field's value-changed event.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour
    {
        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled,
        }

        [SerializeField]
        private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable != value)
                {
                    m_Interactable = value;
                    DoStateTransition(m_Interactable ? SelectionState.Normal : SelectionState.Disabled, false);
                }
            }
        }

        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        private bool m_IsOn;

        [SerializeField]
        private ToggleGroup m_Group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null && !m_Group.m_toggles.Contains(this))
            {
                m_Group.m_toggles.Add(this);
            }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null)
                {
                    m_Group.m_toggles.Remove(this);
                }
                m_Group = value;
                if (m_Group != null && !m_Group.m_toggles.Contains(this))
                {
                    m_Group.m_toggles.Add(this);
                    if (m_IsOn)
                    {
                        m_Group.NotifyToggleOn(this);
                    }
                }
            }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                if (!value && m_Group != null && !m_Group.allowSwitchOff && !m_Group.m_switchingOff && m_Group.OnlyOneOn(this))
                {
                    return;
                }
                m_IsOn = value;
                if (m_IsOn && m_Group != null)
                {
                    m_Group.NotifyToggleOn(this);
                }
                if (onValueChanged != null)
                {
                    onValueChanged.Invoke(m_IsOn);
                }
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> m_toggles = new List<Toggle>();
        internal bool m_switchingOff;

        [SerializeField]
        private bool m_AllowSwitchOff;

        public bool allowSwitchOff
        {
            get { return m_AllowSwitchOff; }
            set { m_AllowSwitchOff = value; }
        }

        public void SetAllTogglesOff()
        {
            m_switchingOff = true;
            foreach (Toggle toggle in m_toggles.ToArray())
            {
                toggle.isOn = false;
            }
            m_switchingOff = false;
        }

        internal void NotifyToggleOn(Toggle on)
        {
            m_switchingOff = true;
            foreach (Toggle toggle in m_toggles.ToArray())
            {
                if (toggle != on)
                {
                    toggle.isOn = false;
                }
            }
            m_switchingOff = false;
        }

        internal bool OnlyOneOn(Toggle toggle)
        {
            return toggle.isOn && m_toggles.TrueForAll(t => t == toggle || !t.isOn);
        }
    }

    public class Slider : Selectable, IDragHandler
    {
        [SerializeField]
        private float m_MinValue;

        [SerializeField]
        private float m_MaxValue = 1f;

        [SerializeField]
        private bool m_WholeNumbers;

        [SerializeField]
        private float m_Value;

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; this.value = m_Value; }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set { m_WholeNumbers = value; this.value = m_Value; }
        }

        public virtual float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value); }
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            m_Value = m_WholeNumbers ? Mathf.Round(clamped) : clamped;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        private string m_Text = string.Empty;

        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                string next = value ?? string.Empty;
                if (m_Text != next)
                {
                    m_Text = next;
                    m_OnValueChanged.Invoke(m_Text);
                }
            }
        }
    }
}
