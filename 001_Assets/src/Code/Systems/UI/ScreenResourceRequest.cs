/// <summary>
/// A queued load of a screen, popup or overlay view, with what to do with it once it has loaded.
/// </summary>
public class ScreenResourceRequest
{
    public string m_path;
    public int m_resourceIndex;
    public bool m_openOnLoad;
    public object m_payload;
    public bool m_isForward;
    public bool m_isImmediate;

    private UnityEngine.ResourceRequest m_request;

    /// <summary>
    /// The loaded view, or null while the load is still running (or has not started).
    /// </summary>
    public UnityEngine.Object Asset
    {
        get { return (m_request != null && m_request.isDone) ? m_request.asset : null; }
    }

    public ScreenResourceRequest(string path, int resourceIndex, bool openOnLoad = false, object payload = null, bool isForward = true, bool isImmediate = false)
    {
        m_path = path;
        m_resourceIndex = resourceIndex;
        m_openOnLoad = openOnLoad;
        m_payload = payload;
        m_isForward = isForward;
        m_isImmediate = isImmediate;
    }

    public void SetAsyncType(UnityEngine.ResourceRequest request)
    {
        m_request = request;
    }
}
