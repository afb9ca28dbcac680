using UnityEngine;

/// <summary>
/// Authored content of a yes/no popup: title, body (optionally formatted at run time) and button texts.
/// </summary>
[CreateAssetMenu(menuName = "Zalnovia/UI/Popup Settings")]
public class UIPopupSettings : ScriptableObject
{
    [SerializeField]
    private LocalisationKeysClass m_title = new LocalisationKeysClass();
    [SerializeField]
    private LocalisationKeysClass m_content = new LocalisationKeysClass();
    [SerializeField]
    private LocalisationKeysClass m_yesText = new LocalisationKeysClass(LocalisationKeys.GENERAL_BUTTON_OK);
    [SerializeField]
    private LocalisationKeysClass m_noText = new LocalisationKeysClass(LocalisationKeys.GENERAL_BUTTON_CANCEL);
    [SerializeField]
    private bool m_isOneButton;

    private string[] m_contentArgs;

    public LocalisationKeys Title
    {
        get { return m_title.Value; }
    }

    public LocalisationKeys YesText
    {
        get { return m_yesText.Value; }
    }

    public LocalisationKeys NoText
    {
        get { return m_noText.Value; }
    }

    public bool IsOneButton
    {
        get { return m_isOneButton; }
    }

    /// <summary>
    /// The localised body, with the arguments given to FormatContent filled in.
    /// </summary>
    public string Content
    {
        get
        {
            string content = Game.Localise(m_content.Value);
            if (m_contentArgs != null && m_contentArgs.Length > 0)
            {
                content = string.Format(content, m_contentArgs);
            }
            return content;
        }
    }

    /// <summary>
    /// Returns a copy of these settings whose body is formatted with the given arguments.
    /// </summary>
    public UIPopupSettings FormatContent(params string[] args)
    {
        UIPopupSettings copy = Instantiate(this);
        copy.m_contentArgs = args;
        return copy;
    }
}
