public enum GameEventCode
{
    Game_CloudPrefsRequestInstance,
    Network_RequestStarted,
    Network_RequestSucceeded,
    Network_RequestRetried,
    Network_RequestFailed,
    Network_BootSyncComplete,
    Network_BootSyncFailed
}
