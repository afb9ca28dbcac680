/*
 * Routes enum-keyed and string-keyed events to registered delegates. Handlers live in three keyed
 * tables (by enum value, by enum type, by string) and in one list that receives every event;
 * RouteEvent walks the matching lists and invokes each delegate according to its signature.
 * Removals requested while handlers are running are queued and applied after the pass, tracked by
 * a nesting counter. Persistent routes also store the last parameter per key and replay it one
 * frame later to value or string handlers added afterwards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The event router connects up all the event routing signals
/// </summary>
public class EventRouter
{
	/// <summary>
	/// Enum events reach Handler0, Handler1 and Handler2; string events reach Handler0,
	/// HandlerString1 and HandlerString2; CallHandler skips a delegate of any other type.
	/// </summary>
	public delegate void Handler0();
	public delegate void Handler1(System.Enum enumValue);
	public delegate void Handler2(System.Enum enumValue, object parameter);
	public delegate void HandlerString1(string eventName);
	public delegate void HandlerString2(string eventName, object parameter);

	/// <summary>
	/// Counts the Callhandlers passes currently on the stack; while it is above zero,
	/// RemoveDelegate queues removals instead of editing lists.
	/// </summary>
	int m_handlingDepth = 0;

	class RemovalData
	{
		public System.Delegate handlerToRemove;
		public List<System.Delegate> delegateList;
	}

	Dictionary<System.Type, List<System.Delegate>> m_typeHandlers = new Dictionary<System.Type, List<System.Delegate>>();
	Dictionary<System.Enum, List<System.Delegate>> m_valueHandlers = new Dictionary<System.Enum, List<System.Delegate>>();
	Dictionary<string, List<System.Delegate>> m_stringHandlers = new Dictionary<string, List<System.Delegate>>();
	/// <summary>
	/// Receives every routed event: a Handler0 here fires for both enum and string events, while a
	/// Handler1 fires only for enum events and a HandlerString1 only for string events.
	/// </summary>
	List<System.Delegate> m_everythingHandler = new List<System.Delegate>();
	/// <summary>
	/// Holds the last parameter per key from RoutePersistentEvent; entries are overwritten and
	/// nothing in this class removes them.
	/// </summary>
	Dictionary<System.Enum, object> m_persistentValues = new Dictionary<System.Enum, object>();
	Dictionary<string, object> m_persistentStrings = new Dictionary<string, object>();
	
	Queue<RemovalData> m_removalList = new Queue<RemovalData>();

	/// <summary>
	/// List.Remove uses delegate equality, so a new delegate for the same target and method removes
	/// the registered one; if it was added twice, only one copy is removed.
	/// </summary>
	void RemoveDelegate(List<System.Delegate> dlList, System.Delegate handler)
	{
		if (m_handlingDepth == 0)
		{
			dlList.Remove(handler);
		}
		else
		{
			// Removal is deferred because handlers are running; EmptyRemovalList applies it at the
			// end of the current Callhandlers pass.
			RemovalData rd = new RemovalData();
			rd.handlerToRemove = handler;
			rd.delegateList = dlList;
			m_removalList.Enqueue(rd);
		}
	}

	void EmptyRemovalList()
	{
		while(m_removalList.Count != 0)
		{
			RemovalData rd = m_removalList.Dequeue();
			rd.delegateList.Remove(rd.handlerToRemove);
		}
	}

	#region Add/Remove Handlers

	/// <summary>
	/// Add does not check for duplicates, so adding the same delegate twice makes it fire twice per
	/// event.
	/// </summary>
	public void AddHandlerForAll(Handler0 handler)
	{
		m_everythingHandler.Add(handler);
	}
	public void AddHandlerForAll(Handler1 handler)
	{
		m_everythingHandler.Add(handler);
	}
	public void AddHandlerForAll(Handler2 handler)
	{
		m_everythingHandler.Add(handler);
	}
	public void AddHandlerForAll(HandlerString1 handler)
	{
		m_everythingHandler.Add(handler);
	}
	public void AddHandlerForAll(HandlerString2 handler)
	{
		m_everythingHandler.Add(handler);
	}

	public void RemoveHandlerForAll(Handler0 handler)
	{
		RemoveDelegate(m_everythingHandler, handler);
	}
	public void RemoveHandlerForAll(Handler1 handler)
	{
		RemoveDelegate(m_everythingHandler, handler);
	}
	public void RemoveHandlerForAll(Handler2 handler)
	{
		RemoveDelegate(m_everythingHandler, handler);
	}
	public void RemoveHandlerForAll(HandlerString1 handler)
	{
		RemoveDelegate(m_everythingHandler, handler);
	}
	public void RemoveHandlerForAll(HandlerString2 handler)
	{
		RemoveDelegate(m_everythingHandler, handler);
	}
	public void RemoveHandlerForAll(System.Delegate handler)
	{
		RemoveDelegate(m_everythingHandler, handler);
	}


	public void AddHandlerForType(Handler0 handler, System.Type type)
	{
		_AddHandlerForType(handler, type);
	}
	public void AddHandlerForType(Handler1 handler, System.Type type)
	{
		_AddHandlerForType(handler, type);
	}
	public void AddHandlerForType(Handler2 handler, System.Type type)
	{
		_AddHandlerForType(handler, type);
	}
	/// <summary>
	/// Handlers are keyed by the enum's System.Type; RouteEvent matches that key against
	/// eventType.GetType(), so a handler added for typeof(MyEnum) receives every value of that
	/// enum.
	/// </summary>
	void _AddHandlerForType(System.Delegate handler, System.Type type)
	{
		List<System.Delegate> list;

		if(m_typeHandlers.TryGetValue(type, out list) == false)
		{
			list = new List<System.Delegate>();
			m_typeHandlers.Add(type, list);
		}

		m_typeHandlers[type].Add(handler);
	}

	public void RemoveHandlerForType(Handler0 handler, System.Type type)
	{
		_RemoveHandlerForType(handler, type);
	}
	public void RemoveHandlerForType(Handler1 handler, System.Type type)
	{
		_RemoveHandlerForType(handler, type);
	}
	public void RemoveHandlerForType(Handler2 handler, System.Type type)
	{
		_RemoveHandlerForType(handler, type);
	}
	public void RemoveHandlerForType(System.Delegate handler, System.Type type)
	{
		_RemoveHandlerForType(handler, type);
	}
	void _RemoveHandlerForType(System.Delegate handler, System.Type type)
	{
		List<System.Delegate> list;
		if(m_typeHandlers.TryGetValue(type, out list))
		{
			RemoveDelegate(list, handler);
		}
	}

	public void AddHandlerForValues(Handler0 handler, params System.Enum[] values)
	{
		_AddHandlerForValues(handler, values);
	}
	public void AddHandlerForValues(Handler1 handler, params System.Enum[] values)
	{
		_AddHandlerForValues(handler, values);
	}
	public void AddHandlerForValues(Handler2 handler, params System.Enum[] values)
	{
		_AddHandlerForValues(handler, values);
	}
	void _AddHandlerForValues(System.Delegate handler, params System.Enum[] values)
	{
		foreach(var value in values)
		{
			List<System.Delegate> list;
			if(m_valueHandlers.TryGetValue(value, out list) == false)
			{
				list = new List<System.Delegate>();
				m_valueHandlers[value] = list;
			}

			list.Add(handler);

			// Replays a stored persistent event to the new handler only; the coroutine waits one
			// frame and then reads the dictionary, so it passes the parameter current at that
			// moment, not the one present at subscription time.
			if(m_persistentValues.ContainsKey(value))
			{
				ZalnoviaSingleton<Game>.Get.StartCoroutine(NextFrame(()=>{CallHandler(handler, value, m_persistentValues[value]);}));
			}
		}
	}

	/// <summary>
	/// Yielding null in a Unity coroutine resumes it on the next frame, so the action runs one
	/// frame after StartCoroutine.
	/// </summary>
	IEnumerator NextFrame(System.Action action)
	{
		yield return null;
		action.Invoke();
	}

	public void RemoveHandlerForValues(Handler0 handler, params System.Enum[] values)
	{
		_RemoveHandlerForValues(handler, values);
	}
	public void RemoveHandlerForValues(Handler1 handler, params System.Enum[] values)
	{
		_RemoveHandlerForValues(handler, values);
	}
	public void RemoveHandlerForValues(Handler2 handler, params System.Enum[] values)
	{
		_RemoveHandlerForValues(handler, values);
	}
	public void RemoveHandlerForValues(System.Delegate handler, params System.Enum[] values)
	{
		_RemoveHandlerForValues(handler, values);
	}

	void _RemoveHandlerForValues(System.Delegate handler, params System.Enum[] values)
	{	
		foreach(var value in values)
		{
			List<System.Delegate> list;
			if(m_valueHandlers.TryGetValue(value, out list))
			{
				RemoveDelegate(list, handler);
				// While routing is in progress the removal above is only queued, so at this check
				// the list still holds the handler and the key is kept.
				if(list.Count == 0)
				{
					m_valueHandlers.Remove(value);
				}

			}
		}
	}



	public void AddHandlerForStrings(Handler0 handler, params string[] strings)
	{
		_AddHandlerForStrings(handler, strings);
	}
	public void AddHandlerForStrings(HandlerString1 handler, params string[] strings)
	{
		_AddHandlerForStrings(handler, strings);
	}
	public void AddHandlerForStrings(HandlerString2 handler, params string[] strings)
	{
		_AddHandlerForStrings(handler, strings);
	}
	public void AddHandlerForStrings(System.Delegate handler, params string[] strings)
	{
		_AddHandlerForStrings(handler, strings);
	}
	void _AddHandlerForStrings(System.Delegate handler, params string[] strings)
	{
		foreach(var strValue in strings)
		{
			List<System.Delegate> list;
			if(m_stringHandlers.TryGetValue(strValue, out list) == false)
			{
				list = new List<System.Delegate>();
				m_stringHandlers[strValue] = list;
			}
			
			list.Add(handler);

			if(m_persistentStrings.ContainsKey(strValue))
			{
				ZalnoviaSingleton<Game>.Get.StartCoroutine(NextFrame(()=>{CallHandler(handler, strValue, m_persistentStrings[strValue]);}));
			}
		}
	}
	public void RemoveHandlerForStrings(Handler0 handler, params string[] strings)
	{
		_RemoveHandlerForStrings(handler, strings);
	}
	public void RemoveHandlerForStrings(HandlerString1 handler, params string[] strings)
	{
		_RemoveHandlerForStrings(handler, strings);
	}
	public void RemoveHandlerForStrings(HandlerString2 handler, params string[] strings)
	{
		_RemoveHandlerForStrings(handler, strings);
	}
	public void RemoveHandlerForStrings(System.Delegate handler, params string[] strings)
	{
		_RemoveHandlerForStrings(handler, strings);
	}

	void _RemoveHandlerForStrings(System.Delegate handler, params string[] strings)
	{	
		foreach(var strValue in strings)
		{
			List<System.Delegate> list;
			if(m_stringHandlers.TryGetValue(strValue, out list))
			{
				RemoveDelegate(list, handler);
			}
		}
	}

	/// <summary>
	/// Each Subscribe registers in the same way as the matching Add method, including persistent
	/// replay for values, and returns a RouterSubscription built from this router, the handler and
	/// the same keys.
	/// </summary>
	public RouterSubscription Subscribe(Handler0 handler, params System.Enum[] values)
	{
		_AddHandlerForValues(handler, values);
		return new RouterSubscription(this, handler, values);
	}
	public RouterSubscription Subscribe(Handler1 handler, params System.Enum[] values)
	{
		_AddHandlerForValues(handler, values);
		return new RouterSubscription(this, handler, values);
	}
	public RouterSubscription Subscribe(Handler2 handler, params System.Enum[] values)
	{
		_AddHandlerForValues(handler, values);
		return new RouterSubscription(this, handler, values);
	}
	/// <summary>
	/// Only a Handler2 can subscribe by type, and type handlers get no persistent replay.
	/// </summary>
	public RouterSubscription Subscribe(Handler2 handler, System.Type type)
	{
		_AddHandlerForType(handler, type);
		return new RouterSubscription(this, handler, type);
	}
	public RouterSubscription Subscribe(HandlerString2 handler, params string[] strings)
	{
		_AddHandlerForStrings(handler, strings);
		return new RouterSubscription(this, handler, strings);
	}

	#endregion

	#region Route Events

	public void RouteEvent(System.Enum eventValue)
	{
		RouteEvent(eventValue, null);
	}

	public void RoutePersistentEvent(System.Enum eventValue)
	{
		RoutePersistentEvent(eventValue, null);
	}

	/// <summary>
	/// Calls value handlers, then type handlers, then handlers for all events; a delegate
	/// registered in more than one of these lists runs once per list.
	/// </summary>
	public void RouteEvent(System.Enum eventType, object parameter)
	{
		List<System.Delegate> list;
				
		if (m_valueHandlers.TryGetValue(eventType, out list))
		{
			Callhandlers(list, eventType, parameter);
		}
		

		if (m_typeHandlers.TryGetValue(eventType.GetType (), out list))
		{
			Callhandlers(list, eventType, parameter);
		}

		if (m_everythingHandler != null)
		{
			Callhandlers(m_everythingHandler, eventType, parameter);
		}
	}

	/// <summary>
	/// Packs all extra arguments into one object[] parameter: RouteEvent(e, 1, "a") delivers new
	/// object[] { 1, "a" } to Handler2 handlers, while a single non-array argument binds to the
	/// object overload instead.
	/// </summary>
	public void RouteEvent(System.Enum eventType, params object[] parameters)
	{
		RouteEvent(eventType, (object)parameters);
	}

	public void RoutePersistentEvent(System.Enum eventType, object parameter)
	{
		// The value is stored before routing, so a handler that subscribes during this same event
		// still gets the replay.
		m_persistentValues[eventType] = parameter;
		RouteEvent(eventType, parameter);
	}

	public void RouteEvent(string eventString)
	{
		RouteEvent(eventString, null);
	}

	public void RoutePersistentEvent(string eventString)
	{
		RoutePersistentEvent(eventString, null);
	}

	/// <summary>
	/// String events have no type table; only exact string matches and the all-events list are
	/// called.
	/// </summary>
	public void RouteEvent(string eventString, object parameter)
	{
		List<System.Delegate> list;

		if (m_stringHandlers.TryGetValue(eventString, out list))
		{
			Callhandlers(list, eventString, parameter);
		}
		if (m_everythingHandler != null)
		{
			Callhandlers(m_everythingHandler, eventString, parameter);
		}
	}

	public void RoutePersistentEvent(string eventString, object parameter)
	{
		m_persistentStrings[eventString] = parameter;
		RouteEvent(eventString, parameter);
	}
	#endregion

	#region Invoke stuff
	/// <summary>
	/// Loops over a ToArray copy, so handlers may add or remove subscriptions mid-pass without
	/// changing this pass; a handler added now first fires on the next event.
	/// </summary>
	void Callhandlers(List<System.Delegate> handlers, System.Enum eventType, object parameter)
	{
		if(handlers == null)
			return;
		m_handlingDepth++;
		foreach(System.Delegate handler in handlers.ToArray())
		{
			CallHandler(handler, eventType, parameter);
		}
		m_handlingDepth--;
		EmptyRemovalList();
	}

	void CallHandler(System.Delegate handler, System.Enum eventType, object parameter)
	{
		// Exceptions are logged per handler, so the remaining handlers still run and
		// m_handlingDepth is still decremented.
		try {
			// Casts are tried in the order Handler0, Handler1, Handler2; a delegate of any other
			// type, such as a HandlerString1 from the all-events list, is skipped without a call.
			Handler0 blankHandler = handler as Handler0;
			if (blankHandler != null)
			{
				blankHandler();
				return;
			}
			Handler1 enumHandler = handler as Handler1;
			if (enumHandler != null)
			{
				enumHandler(eventType);
				return;
			}
			Handler2 objectHandler = handler as Handler2;
			if (objectHandler != null)
			{
				objectHandler(eventType, parameter);
				return;
			}
		} catch (System.Exception ex) {
			Debug.LogException (ex);
		}
	}

	void Callhandlers(List<System.Delegate> handlers, string eventString, object parameter)
	{
		if(handlers == null)
			return;
		m_handlingDepth++;
		foreach(System.Delegate handler in handlers.ToArray())
		{
			CallHandler(handler, eventString, parameter);
		}
		m_handlingDepth--;
		EmptyRemovalList();
	}

	void CallHandler(System.Delegate handler, string eventString, object parameter)
	{
		try {
			// Mirrors the enum version: a Handler1 or Handler2 in the all-events list matches none
			// of these casts and is skipped.
			Handler0 blankHandler = handler as Handler0;
			if (blankHandler != null)
			{
				blankHandler();
				return;
			}
			HandlerString1 sHandler = handler as HandlerString1;
			if (sHandler != null)
			{
				sHandler(eventString);
				return;
			}
			HandlerString2 objectHandler = handler as HandlerString2;
			if (objectHandler != null)
			{
				objectHandler(eventString, parameter);
				return;
			}
		} catch (System.Exception ex) {
			Debug.LogException (ex);
		}
	}
	#endregion

	// Singleton pattern
	public static EventRouter Global = new EventRouter();

}



/// <summary>
/// Lets a coroutine pause until a matching enum event is routed, then exposes the received value
/// and parameter; its fields hold the state of one wait.
/// </summary>
public class EventWaiter
{
	System.Enum m_result;
	object m_parameter;
	RouterSubscription m_subscription;

	public System.Enum Resut { get { return m_result; } }
	public object Parameter { get { return m_parameter; } }

	/// <summary>
	/// If the waiter is collected while a wait is still pending, the finalizer disposes the
	/// subscription left behind.
	/// </summary>
	~EventWaiter()
	{
		if(m_subscription != null)
		{
			m_subscription.Dispose();
		}
	}

	public IEnumerator WaitForType(System.Type type)
	{
		// Reset first so that a value from an earlier wait does not end this one at once.
		m_result = null;
		// The wait ends on any value of the given enum type; the loop below checks once per frame.
		m_subscription = EventRouter.Global.Subscribe(React, type);
		while(m_result == null) yield return null;
		m_subscription.Dispose(); m_subscription = null;
	}

	public IEnumerator WaitForType(EventRouter router, System.Type type)
	{
		m_result = null;
		m_subscription = router.Subscribe(React, type);
		while(m_result == null) yield return null;
		m_subscription.Dispose(); m_subscription = null;
	}

	public IEnumerator WaitForValues(params System.Enum[] values)
	{
		m_result = null;
		m_subscription = EventRouter.Global.Subscribe(React, values);
		while(m_result == null) yield return null;
		m_subscription.Dispose(); m_subscription = null;
	}

	public IEnumerator WaitForValues(EventRouter router, params System.Enum[] values)
	{
		m_result = null;
		m_subscription = router.Subscribe(React, values);
		while(m_result == null) yield return null;
		m_subscription.Dispose(); m_subscription = null;
	}

	/// <summary>
	/// Handler2 callback: a matching event sets both fields, later events before the next coroutine
	/// poll overwrite them, and that poll ends the wait.
	/// </summary>
	void React(System.Enum value, object parameter)
	{
		m_result = value;
		m_parameter = parameter;
	}
}
