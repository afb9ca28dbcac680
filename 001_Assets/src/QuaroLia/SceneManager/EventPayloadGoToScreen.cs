/// <summary>
/// An event payload naming a target screen, optional extra data, and whether navigation is forward
/// (true by default).
/// </summary>
public class EventPayloadGoToScreen
{
    public ScreenNames m_target;
    public object m_payload;
    public bool m_isForward = true;

    public EventPayloadGoToScreen(ScreenNames target, object payload = null, bool isForward = true)
    {
        m_target = target;
        m_payload = payload;
        m_isForward = isForward;
    }
}
