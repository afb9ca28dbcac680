// Stored as an int with the token (ZalnoviaBackend_RESTAPI.WriteToken), so the order must not change.
public enum RESTAPIConnectionState
{
    Unknown,
    Factory,
    Register,
    Login,
    Refresh,
    Access,
}
