using System;

/// <summary>
/// A handler's subscription to an EventRouter; disposing it removes the handler.
/// </summary>
public class RouterSubscription : IDisposable
{
    private EventRouter m_router;
    private Delegate m_handler;
    private Enum[] m_values;
    private Type m_type;
    private string[] m_strings;

    public RouterSubscription(EventRouter router, Delegate handler, Enum[] values)
    {
        m_router = router;
        m_handler = handler;
        m_values = values;
    }

    public RouterSubscription(EventRouter router, Delegate handler, Type type)
    {
        m_router = router;
        m_handler = handler;
        m_type = type;
    }

    public RouterSubscription(EventRouter router, Delegate handler, string[] strings)
    {
        m_router = router;
        m_handler = handler;
        m_strings = strings;
    }

    public void Dispose()
    {
        if (m_router == null)
        {
            return;
        }

        if (m_values != null)
        {
            m_router.RemoveHandlerForValues(m_handler, m_values);
        }
        else if (m_type != null)
        {
            m_router.RemoveHandlerForType(m_handler, m_type);
        }
        else
        {
            m_router.RemoveHandlerForStrings(m_handler, m_strings);
        }
        m_router = null;
    }
}
