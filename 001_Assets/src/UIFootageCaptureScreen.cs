/*
 * Screen that sends the player back to the race screen when the background is tapped.
 */
using ZalnoviaUI;

public class UIFootageCaptureScreen : ZalnoviaScreenBase
{
    /// <summary>Callback for background tap.</summary>
    public void OnTapBackground()
    {
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.RaceScreen);
    }
}
