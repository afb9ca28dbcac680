/*
 * TextMeshPro counterpart of the localised text. It resolves its enum key through ZalnoviaText's
 * shared static lookup at Start, in play mode only, and whenever the key or the parameter is set.
 * A missing key logs a warning, shows the key name and tints the text magenta, while a key that is
 * found restores the colour cached in Awake. There is no custom-key branch here, so Custom is
 * looked up by its enum name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ZalnoviaTextPro : TextMeshProUGUI
{
    [Header("=== Localisation ===")]
    [SerializeField, Tooltip("Should the text be read from the localisation spreadsheet")]
    bool m_isLocalised;
    [SerializeField, Tooltip("Is the text specifically NOT localised - either a number, or set in code")]
    bool m_noLocalisationNeeded;

    [SerializeField]
    LocalisationKeysClass m_localisationKey = new LocalisationKeysClass();

    string m_localistatonParameter;


    Color m_originalColour;

    public bool IsLocalised { get { return m_isLocalised; } set { m_isLocalised = value; } }

    public bool NoLocalisationNeeded { get { return m_noLocalisationNeeded; } set { m_noLocalisationNeeded = value; } }

    /// <summary>
    /// Write-only; each assignment re-resolves the text at once.
    /// </summary>
    public string LocalisationParameter { set { m_localistatonParameter = value; LocaliseCurrent(); } }

    public LocalisationKeys LocalisationKey 
    {
        get { return m_localisationKey.Value; }
        set { m_isLocalised = true; m_localisationKey.Value = value; LocaliseCurrent(); }
    }

    protected override void Awake()
    {
        base.Awake();

        m_originalColour = color;
    }

    protected override void Start()
    {
        if (Application.isPlaying)
        {
            LocaliseCurrent();
        }

        base.Start();
    }

    void LocaliseCurrent()
    {
        if (m_isLocalised)
        {
            var key = m_localisationKey.Value.ToString();
            var keyExists = ZalnoviaText.LocaliseKeyExists(key);
            // Starts as the key name, so a missing key shows the key itself.
            var newText = key;

            if (keyExists)
            {
                newText = ZalnoviaText.Localise(key, m_localistatonParameter);
            }
            else
            {
                Debug.LogWarning("[ZalnoviaTextPro] - MISSING localised string key " + UIUtils.GetComponentPath(this) + " - " + text);
            }

            text = newText;
            color = keyExists ? m_originalColour : Color.magenta;
        }
    }


}
