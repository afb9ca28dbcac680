using UnityEngine;

/// <summary>
/// Receives the actions that a screen's controls send through its ScreenEventCollector.
/// </summary>
public interface IScreenEventListener
{
    void Confirm(GameObject source);
    void Cancel(GameObject source);
    void GoToScreen(ScreenNames target, GameObject source);
    void OpenPopup(PopupNames target, GameObject source);
    void OnBackButton();
    void Close();
}
