using System;

/// <summary>
/// The yes/no popup (PopupNames.YesNoPopup): a confirm popup filled from authored popup settings.
/// </summary>
public class UIYesNoPopup : UIConfirmPopup
{
    public static void Show(UIPopupSettings settings, Action yes = null, Action no = null)
    {
        Data data = new Data(settings.Title, settings.Content, yes, no);
        data.SetOneButton(settings.IsOneButton);
        data.SetConfirmationText(settings.YesText);
        data.SetCancelText(settings.NoText);
        ZalnoviaScreenManager.OpenPopup(PopupNames.YesNoPopup, data);
    }
}
