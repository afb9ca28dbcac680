public enum SoundClipNames
{
    None,
    RaceCountdownBeep,
    RaceCountdownFinalBeep
}
