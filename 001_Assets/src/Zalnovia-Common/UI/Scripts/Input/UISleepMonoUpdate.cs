using UnityEngine;

/// <summary>
/// Puts a behaviour to sleep (disables it, so its Update stops) while the canvas it draws on is hidden,
/// and wakes it when the canvas shows again.
/// </summary>
public class UISleepMonoUpdate : MonoBehaviour
{
    private MonoBehaviour m_targetScript;
    private Canvas m_canvas;

    public MonoBehaviour TargetScript
    {
        get { return m_targetScript; }
        set
        {
            m_targetScript = value;
            m_canvas = value != null ? value.GetComponentInParent<Canvas>() : null;
        }
    }

    private void LateUpdate()
    {
        if (m_targetScript != null && m_canvas != null)
        {
            bool visible = m_canvas.enabled;
            if (m_targetScript.enabled != visible)
            {
                m_targetScript.enabled = visible;
            }
        }
    }
}
