/*
 * On Start, picks a random line from a newline-separated localised string, trims it, and writes it
 * to whichever of the two text components is assigned.
 */
using UnityEngine;

public class UILoadingTipCycler : MonoBehaviour
{
    [SerializeField]
    private ZalnoviaText m_zalnoviaText;
    
    [SerializeField]
    private ZalnoviaTextPro m_zalnoviaTextPro;

    [SerializeField]
    private LocalisationKeysClass m_localisationKey;

    private void Start()
    {
        string[] loadingTips = Game.Localise(m_localisationKey.Value).Split('\n');

        string loadingTip = string.Empty;

        if (loadingTips.Length > 0)
        {
            // Trim removes stray spaces or carriage returns left behind by splitting on '\n'
            // alone.
            loadingTip = loadingTips[Random.Range(0, loadingTips.Length - 1)].Trim();
        }

        if (m_zalnoviaText != null)
        {
            m_zalnoviaText.text = loadingTip;
        }

        if (m_zalnoviaTextPro != null)
        {
            m_zalnoviaTextPro.text = loadingTip;
        }
    }
}
