public enum OverlayNames
{
    None,
    TopBar,
    BottomBar,
    PlayerBar,
    TrackInfoOverlay,
    CardsScreenComponentsOverlay,
    CardsScreenDriversOverlay,
    CardsScreenBoostsOverlay,
    FTUEIntroOverlay,
    FTUEIntroOverlay2,
    FTUELoginWithFacebook,
    RaceDebugOverlay,
    TrackLoadingHeaderOverlay,
    TrackOverviewOverlay,
    CountdownOverlay
}
