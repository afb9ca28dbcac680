using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An event trigger whose clicks respect the gesture controller (no presses while screens load).
/// </summary>
public class ZalnoviaEventTrigger : EventTrigger
{
    [Serializable]
    public class AdvancedBlock
    {
        [Tooltip("Allow a press while another press is still held or has just happened.")]
        public bool m_allowMultitouch;
    }

    [SerializeField]
    protected AdvancedBlock m_advanced = new AdvancedBlock();

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (GestureController.CanPressButton(0.0f, m_advanced.m_allowMultitouch))
        {
            base.OnPointerClick(eventData);
        }
    }
}
