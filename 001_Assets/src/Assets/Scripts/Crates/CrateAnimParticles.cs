using UnityEngine;

/// <summary>
/// The particles of the crate opening animation, tinted with the palette colour of the reward being shown.
/// </summary>
public class CrateAnimParticles : MonoBehaviour
{
    private Palette.EItemType m_itemType;

    public Palette.EItemType ItemType
    {
        get { return m_itemType; }
        set
        {
            m_itemType = value;
            foreach (PaletteTinter tinter in GetComponentsInChildren<PaletteTinter>(true))
            {
                tinter.ItemType = value;
            }
        }
    }
}
