/*
 * Queues string-keyed and enum-keyed events and forwards them to EventRouter.Global in first-in,
 * first-out order from Update, LateUpdate, or both, depending on the two flags. With both flags
 * false nothing is ever routed and the queue keeps growing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EventBuffer : MonoBehaviour
{
	public bool routeOnUpdate;
	public bool routeOnLateUpdate = true;

	Queue<RoutedEvent> m_eventQueue = new Queue<RoutedEvent>();

	public void BufferEvent(string eventType, object parameter)
	{
		m_eventQueue.Enqueue(new RoutedStringEvent(eventType, parameter));
	}

	public void BufferEvent(System.Enum eventType, object parameter)
	{
		m_eventQueue.Enqueue(new RoutedEnumEvent(eventType, parameter));
	}

	void SendEvents()
	{
		// The count is checked again on each pass, so events that handlers buffer while this loop
		// runs are routed in the same flush.
		while(m_eventQueue.Count != 0)
		{
			RoutedEvent ev = m_eventQueue.Dequeue();
			RoutedStringEvent strEv = ev as RoutedStringEvent;
			if(strEv != null) EventRouter.Global.RouteEvent(strEv.eventType, strEv.parameter);
			RoutedEnumEvent enumEv = ev as RoutedEnumEvent;
			if(enumEv != null) EventRouter.Global.RouteEvent(enumEv.eventType, enumEv.parameter);
		}
	}

	void Update()
	{
		// With both flags set, Update drains the queue and LateUpdate only sends what was buffered
		// in between.
		if(routeOnUpdate) SendEvents();
	}

	void LateUpdate()
	{
		if(routeOnLateUpdate) SendEvents();		
	}

	class RoutedEvent
	{
		public object parameter;
	}

	class RoutedStringEvent : RoutedEvent
	{
		public string eventType;
		public RoutedStringEvent(string _eventType, object _parameter)
		{
			eventType = _eventType;
			parameter = _parameter;
		}
	}

	class RoutedEnumEvent : RoutedEvent
	{
		public System.Enum eventType;
		public RoutedEnumEvent(System.Enum _eventType, object _parameter)
		{
			eventType = _eventType;
			parameter = _parameter;
		}
	}

}
