public enum ERaceWeekendRound
{
    None,
    Qualifying1,
    Qualifying2,
    Qualifying3,
    Opening,
    AllOut,
}
