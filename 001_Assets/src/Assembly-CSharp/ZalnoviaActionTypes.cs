public enum ButtonAnimationNames
{
    Default,
    Custom
}

public enum ScreenAnimationNames
{
    Default,
    Custom
}

public enum BackActionType
{
    Default,
    Close,
    PreviousScreen,
    GoToScreen,
    OpenPopup,
    RaycastSendBack
}

public enum ButtonActionType
{
    None,
    CLOSE_POPUP,
    CLOSE_POPUP_WITH_CANCEL,
    Custom,
    GoToScreen,
    OpenPopup,
    Back,
    Confirm,
    Cancel
}

public enum RapidActionType
{
    Primary,
    Secondary,
    Jump,
    GoToScreen,
    OpenPopup,
    Custom
}
