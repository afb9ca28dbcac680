using UnityEngine;

/// <summary>
/// A screen that is opened as a popup with typed data; shows the data's title and body.
/// </summary>
public class ZalnoviaPopupBase<T> : ZalnoviaScreenBase<T>
    where T : ZalnoviaPopupData
{
    [Header("Popup")]
    [SerializeField]
    private ZalnoviaText m_titleText;
    [SerializeField]
    private ZalnoviaText m_bodyText;

    protected override void OnDataReceived(T data)
    {
        base.OnDataReceived(data);

        SetText(m_titleText, data.m_titleKey, data.m_title);
        SetText(m_bodyText, data.m_bodyKey, data.m_body);
    }

    private static void SetText(ZalnoviaText label, LocalisationKeys key, string text)
    {
        if (label == null)
        {
            return;
        }

        if (text != null)
        {
            label.IsLocalised = false;
            label.text = text;
        }
        else if (key != LocalisationKeys.None)
        {
            label.LocalisationKey = key;
        }
    }
}
