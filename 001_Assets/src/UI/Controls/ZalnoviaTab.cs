/*
 * Toggle that shows its linked panel while on and hides it while off. Toggle(bool) applies this
 * from code without changing isOn.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZalnoviaTab : ZalnoviaToggle
{
    [SerializeField] private GameObject m_panel;

    protected override void OnToggle(bool state)
    {
        if(m_panel != null && m_panel.activeSelf != state)
        {
            m_panel.SetActive(state);
        }
        base.OnToggle(state);
    }

    public void Toggle(bool enable)
    {
        OnToggle(enable);
    }
}
