/// <summary> A tutorial flag's state on the backend; a flag at or past Completed is done. </summary>
public enum EFTUEFlagState
{
    None = 0,
    Started = 1,
    Completed = 2,
}

/// <summary> Local tutorial flags: set by a step, they allow an action or mark a special step. </summary>
public enum EFTUELocalFlag
{
    None,
    AllowCameraRotate,
    AllowCameraZoom,
    AllowCameraToggle,
    AllowChangingDrivers,
    AllowPitStops,
    AllowCancelingPitStops,
    AllowChangingDriverSpeed,
    AllowBackAction,
    FocusOnNewDrivers,
    FocusOnSeries2,
    Matchmaking,
    WaitForCrateToUnlock,
    BackFromTrainingRace,
    CrateOpened,
    WaitForTyreWear,
    RaceSetup,
    RaceStarted,
}

/// <summary> The gesture hint a tutorial step shows. </summary>
public enum EFTUEGestureType
{
    None,
    TapUp,
    TapDown,
    TapLeft,
    TapRight,
    Swipe,
    Pinch,
}

/// <summary> Where (if at all) the tutorial character is shown. </summary>
public enum EFTUECharacterType
{
    None,
    InsideTextBox,
    OutsideTextBox,
}
