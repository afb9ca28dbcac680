public enum CommentaryWidgetStyle
{
    Neutral,
    Positive,
    Negative,
    PBSector,
    SafetyIn,
    SafetyOut,
    FinalLap
}
