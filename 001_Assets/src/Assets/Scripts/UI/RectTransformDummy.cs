using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A stand-in transform that an animator drives; while syncing, it copies its animated colour onto a target graphic.
/// ZalnoviaAnimatedUI turns syncing on while its animator is awake and off when it sleeps.
/// </summary>
public class RectTransformDummy : MonoBehaviour
{
    [SerializeField]
    private Graphic m_target;

    [SerializeField]
    private Color m_color = Color.white;

    public bool SyncColor { get; set; }

    private void LateUpdate()
    {
        if (SyncColor && m_target != null)
        {
            m_target.color = m_color;
        }
    }
}
