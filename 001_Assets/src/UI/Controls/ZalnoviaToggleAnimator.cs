/*
 * Copies the toggle's isOn into a bool animator parameter. It writes on the first LateUpdate,
 * which the null previous value forces, and afterwards only when the value changes.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(ZalnoviaToggle))]
public class ZalnoviaToggleAnimator : MonoBehaviour
{
    [SerializeField] private string m_animatorParamName = "On";

    ZalnoviaToggle m_zalnoviaToggle;
    Animator m_animator;
    bool? m_previousValue;

	void Awake ()
    {
        m_zalnoviaToggle = GetComponent<ZalnoviaToggle>();
        m_animator = GetComponent<Animator>();
	}
	
	void LateUpdate ()
    {
        if (m_previousValue == null ||  m_previousValue.Value != m_zalnoviaToggle.isOn)
        {
            m_previousValue = m_zalnoviaToggle.isOn;
            m_animator.SetBool(m_animatorParamName, m_zalnoviaToggle.isOn);
        }

    }
}
