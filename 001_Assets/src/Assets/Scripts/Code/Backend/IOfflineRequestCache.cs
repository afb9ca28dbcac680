/// <summary>
/// Keeps requests that may be made offline: the REST backend asks it whether a request is one of them and
/// whether to queue it, takes the current form of a cached request before sending it, and removes it once answered.
/// </summary>
public interface IOfflineRequestCache
{
    bool IsOfflineRequest(RESTAPIRequest request);
    bool ShouldQueue(RESTAPIRequest request);
    RESTAPIRequest GetCurrentRequest(RESTAPIRequest request);
    void RemoveFromCache(RESTAPIRequest request);
}
