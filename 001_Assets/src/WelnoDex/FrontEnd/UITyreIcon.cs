using QuaroLia;
using UnityEngine;

/// <summary>
/// A tyre compound's icon in its palette colour, with a bar for how much of the tyre is left.
/// </summary>
public class UITyreIcon : MonoBehaviour
{
    [SerializeField]
    private ZalnoviaImage m_icon;

    [SerializeField]
    private ZalnoviaImage m_wearBar;

    private ETyreType m_tyreType = ETyreType.None;
    private float m_tyreWear = 1f;

    public ETyreType TyreType
    {
        get { return m_tyreType; }
        set
        {
            m_tyreType = value;
            if (m_icon == null || !ZalnoviaSingleton<Game>.Exists)
            {
                return;
            }

            m_icon.enabled = value != ETyreType.None;
            if (value != ETyreType.None)
            {
                m_icon.sprite = Game.Palette.TyreSprite(value);
                m_icon.color = Game.Palette.TyreColor(value);
            }
        }
    }

    /// <summary>The tyre's condition, 1 when new and 0 when worn out.</summary>
    public float TyreWear
    {
        get { return m_tyreWear; }
        set
        {
            m_tyreWear = Mathf.Clamp01(value);
            if (m_wearBar != null)
            {
                m_wearBar.fillAmount = m_tyreWear;
            }
        }
    }
}
