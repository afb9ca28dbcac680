using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is a simple component that allows a MonoBehaviour to subscribe to event. All events
/// subscribed to by this component will automatically unsubscribed to events on the object
/// is destroyed.
/// </summary>
public class EventSubscriber : MonoBehaviour
{
    protected List<RouterSubscription> m_eventSubscriptions = new List<RouterSubscription>();

    /// <summary>
    /// Subscribing in Awake keeps handlers active while the component is disabled; overrides of
    /// Awake or OnDestroy must call base.
    /// </summary>
    protected virtual void Awake()
    {
        Subscribe();
    }

    protected virtual void OnDestroy()
    {
        Unsubscribe();
    }

    /// <summary>
    /// Override this to listen for events.
    /// </summary>
    protected virtual void Subscribe()
    {
    }

    protected void SubscribeTo(Enum enumType, EventRouter.Handler0 callback)
    {
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(callback, enumType));
    }

    protected virtual void SubscribeTo(Enum enumType, EventRouter.Handler1 callback)
    {
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(callback, enumType));
    }

    protected virtual void SubscribeTo(Enum enumType, EventRouter.Handler2 callback)
    {
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(callback, enumType));
    }

    private void Unsubscribe()
    {
        // Each stored subscription is disposed, then the list is cleared, so a second call
        // disposes nothing twice.
        for (int i = 0, length = m_eventSubscriptions.Count; i < length; i++)
        {
            m_eventSubscriptions[i].Dispose();
        }
        m_eventSubscriptions.Clear();
    }
}
