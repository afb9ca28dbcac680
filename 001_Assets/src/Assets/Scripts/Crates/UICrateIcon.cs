using UnityEngine;

/// <summary>
/// A crate's picture, closed or open, from the palette's crate settings.
/// </summary>
public class UICrateIcon : MonoBehaviour
{
    [SerializeField]
    private ZalnoviaImage m_image;

    private Crate.Type m_crateType = Crate.Type.None;
    private bool m_isOpen;

    public Crate.Type CrateType
    {
        get { return m_crateType; }
        set
        {
            m_crateType = value;
            Refresh();
        }
    }

    public bool IsOpen
    {
        get { return m_isOpen; }
        set
        {
            m_isOpen = value;
            Refresh();
        }
    }

    private void Refresh()
    {
        if (m_image == null || !ZalnoviaSingleton<Game>.Exists)
        {
            return;
        }

        m_image.sprite = m_isOpen ? Game.Palette.CrateIconOpen(m_crateType) : Game.Palette.CrateIconClosed(m_crateType);
    }
}
