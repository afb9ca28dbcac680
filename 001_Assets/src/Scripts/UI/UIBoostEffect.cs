using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Handle displaying individual Boost Effect data (boosts ultile the getting better as they are upgraded)
/// </summary>
public class UIBoostEffect : MonoBehaviour
{
    [SerializeField]
    private ZalnoviaText m_effectName;
    [SerializeField]
    private ZalnoviaImage m_effectIcon;
    [SerializeField]
    private ZalnoviaImage m_effectBackground;

    public void SetEffect(BoostModifier modifier)
    {
        // Label is the localised boost name, a space, then the tier's display name.
        m_effectName.text = Game.Localise(modifier.NameLocalisationKey) + " " + modifier.TierDisplayName;
        // The icon is picked by effect and the background by tier, so the same effect shows a
        // different frame at each tier.
        m_effectIcon.sprite = Game.Palette.GetBoostEffect(modifier);
        m_effectBackground.sprite = Game.Palette.GetBoostTier(modifier);
    }
}
