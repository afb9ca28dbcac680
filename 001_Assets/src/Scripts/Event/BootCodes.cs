public enum BootCodes
{
    BOOT_DebugPanelInitialized,
    BOOT_PlatformInitialized,
    BOOT_GameInitialized,
    BOOT_GameStarted
}
