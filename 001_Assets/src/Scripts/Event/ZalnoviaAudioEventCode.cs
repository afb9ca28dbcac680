public enum ZalnoviaAudioEventCode
{
    PlayOneShotSound,
    PlayMusic,
    StopMusic,
    PlayAmbient,
    StopAmbient,
    SetMusicVolume,
    SetSFXVolume,
    Mute,
    Unmute
}
