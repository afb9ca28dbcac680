/*
 * Stateless UI helpers: building hierarchy paths, checking for touch double-taps and raycast hits,
 * wrapping actions as EventTrigger entries, searching persistent UnityEvent listeners, and
 * converting a position between RectTransforms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public sealed class UIUtils
{
	public static string GetComponentPath(MonoBehaviour component)
	{
		GameObject gameObject = component.gameObject;
		// Walks up to the root, so Canvas, Panel and Button give "/Canvas/Panel/Button".
		string text = "/" + gameObject.name;
		while (gameObject.transform.parent != null)
		{
			gameObject = gameObject.transform.parent.gameObject;
			text = "/" + gameObject.name + text;
		}
		return text;
	}

	public static bool IsPointerDoubleClick(PointerEventData pointerEventData)
	{
		int pointerId = pointerEventData.pointerId;
		// Mouse pointers have negative IDs, so only touches are checked; a tap count of exactly 2
		// matters, so a third tap gives false.
		if (pointerId >= 0)
		{
			Touch[] touches = Input.touches;
			for (int i = 0; i < touches.Length; i++)
			{
				if (touches[i].fingerId == pointerId && touches[i].tapCount == 2)
				{
					return true;
				}
			}
		}
		return false;
	}

	public static bool IsPointerOverUIGameObject(Vector2 pointerPosition, GameObject uiObject)
	{
		PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
		pointerEventData.position = pointerPosition;
		List<RaycastResult> list = new List<RaycastResult>();
		// Each call builds a new event and list; RaycastAll sorts the hits, so list[0] is the
		// topmost one.
		EventSystem.current.RaycastAll(pointerEventData, list);
		int count = list.Count;
		if (count > 0)
		{
			// With a null uiObject any UI hit counts; otherwise only a topmost hit on that object
			// counts.
			if (uiObject != null)
			{
				if (list[0].gameObject == uiObject)
				{
					return true;
				}
			}
			else
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The returned entry still has to be added to an EventTrigger's triggers list to be called.
	/// </summary>
	public static EventTrigger.Entry CreateEventTriggerDelegate(EventTriggerType triggerType, UnityAction action)
	{
		EventTrigger.TriggerEvent triggerEvent = new EventTrigger.TriggerEvent();
		triggerEvent.AddListener(delegate
		{
			action();
		});
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = triggerType;
		entry.callback = triggerEvent;
		return entry;
	}

	public static EventTrigger.Entry CreateEventTriggerDelegate(EventTriggerType triggerType, UnityAction<BaseEventData> action)
	{
		EventTrigger.TriggerEvent triggerEvent = new EventTrigger.TriggerEvent();
		triggerEvent.AddListener(delegate(BaseEventData eventData)
		{
			action(eventData);
		});
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = triggerType;
		entry.callback = triggerEvent;
		return entry;
	}

	/// <summary>
	/// Only inspector-saved listeners are checked, not those added by AddListener, and a match
	/// needs both the same target object and the same method name, whatever the arguments.
	/// </summary>
	public static bool DoesPersistentEventExist(UnityEventBase unityEvent, UnityEngine.Object target, string methodName)
	{
		int persistentEventCount = unityEvent.GetPersistentEventCount();
		for (int i = 0; i < persistentEventCount; i++)
		{
			if (unityEvent.GetPersistentTarget(i) == target && unityEvent.GetPersistentMethodName(i) == methodName)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Projects from's position to the screen with a null camera, as used for screen-space overlay
	/// canvases, maps that point into to's local rectangle, and returns it added to to's
	/// anchoredPosition, with the pivot terms b and b2 applied.
	/// </summary>
	public static Vector2 SwitchToRectTransform(RectTransform from, RectTransform to)
	{
		Vector2 result = default(Vector2);
		Vector2 b = new Vector2(from.rect.width * from.pivot.x + from.rect.xMin, from.rect.height * from.pivot.y + from.rect.yMin);
		Vector2 b2 = new Vector2(to.rect.width * to.pivot.x + to.rect.xMin, to.rect.height * to.pivot.y + to.rect.yMin);
		Vector2 screenP = RectTransformUtility.WorldToScreenPoint(null, from.position) + b;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(to, screenP, null, out result);
		return to.anchoredPosition + result - b2;
	}
}
