/*
 * Places this element's RectTransform at the position of another UI element that answers a tag
 * search. The first canvas-hierarchy change starts SetupNextFrame. That coroutine runs Setup,
 * which finds the parent canvas and, when a tag is set, asks the global EventRouter to find it.
 * Replies arrive through OnFoundTarget, which picks between candidates with ResolveTagConflict and
 * then calls MoveTo. After a successful Setup, later hierarchy changes only copy the canvas's
 * enabled state onto this component, and Update follows a moving target when m_onFrameUpdate is
 * set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class AlignWithUITag : UIBehaviour, ITagSearcher
{
	[SerializeField]
	private UITagNamesClass m_targetTagName = new UITagNamesClass(UITagNames.None);
	[SerializeField]
	private string m_customTag;
	[Tooltip("Enable this option to track a UI element that is changing position (for example, due to an animation or scroller). NOTE: On frame update is more expensive, so leave it disabled for UI with a fixed position.")]
	[SerializeField]
	private bool m_onFrameUpdate;

	/// <summary>
	/// False until Setup sees an enabled canvas; after that it mirrors m_canvas.enabled on each
	/// hierarchy change.
	/// </summary>
	private bool m_state;
	private bool m_hasTarget;
	private bool m_hasRect;
	private RectTransform m_rect;
	private RectTransform m_target;
	private IEnumerator m_coroutine;
	private Canvas m_canvas;

	public UITagNames Tag
	{
		get
		{
			return m_targetTagName.Value;
		}
	}

	/// <summary>
	/// Before setup has succeeded, each hierarchy change restarts the deferred setup; afterwards it
	/// only enables or disables this component to match the canvas.
	/// </summary>
	protected override void OnCanvasHierarchyChanged()
	{
		if (!m_state)
		{
			base.enabled = true;
			// Stopping the previous coroutine means that several quick hierarchy changes still end
			// in a single Setup.
			if (m_coroutine != null)
			{
				StopCoroutine(m_coroutine);
			}
			if (base.gameObject.activeInHierarchy)
			{
				m_coroutine = SetupNextFrame();
				StartCoroutine(m_coroutine);
			}
		}
		else if (m_canvas != null)
		{
			m_state = m_canvas.enabled;
			if (base.enabled != m_state)
			{
				base.enabled = m_state;
			}
		}
		base.OnCanvasHierarchyChanged();
	}

	private void Update()
	{
		if (m_onFrameUpdate && m_target != null)
		{
			MoveTo();
		}
	}

	/// <summary>
	/// The first reply is accepted as it is, even a null one, which leaves m_hasTarget false; once
	/// a target is held, a new candidate replaces it only when ResolveTagConflict returns false.
	/// </summary>
	public void OnFoundTarget(RectTransform target, string tag)
	{
		if (m_hasTarget && ResolveTagConflict(target))
		{
			return;
		}
		m_target = target;
		m_hasTarget = (target != null);
		if (m_hasTarget)
		{
			Canvas componentInParent = m_target.GetComponentInParent<Canvas>();
			if (componentInParent != null)
			{
				// Copies the target canvas's plane distance onto this component's canvas, which
				// Setup has already found.
				m_canvas.planeDistance = componentInParent.planeDistance;
			}
			if (!m_hasRect)
			{
				m_rect = GetComponent<RectTransform>();
				m_hasRect = true;
			}
			MoveTo();
		}
	}

	/// <summary>
	/// Runs Setup at once rather than on the next frame.
	/// </summary>
	public void SetCustomTag(string tag)
	{
		m_targetTagName = new UITagNamesClass(UITagNames.Custom);
		m_customTag = tag;
		Setup();
	}

	/// <summary>
	/// The tag kind is left unchanged, so a later Setup with a Custom tag and empty text skips the
	/// search.
	/// </summary>
	public void ClearTag()
	{
		m_customTag = string.Empty;
		m_target = null;
		m_hasTarget = false;
	}

	private void Setup()
	{
		if (m_canvas == null)
		{
			m_canvas = GetComponentInParent<Canvas>();
		}
		if (m_canvas != null && m_canvas.enabled)
		{
			m_state = true;
			// No search is made for the zero tag value, or for Custom when no custom text is set;
			// m_target is checked right after routing, so the error is logged unless a reply came
			// in during RouteEvent.
			if (m_targetTagName.Value != 0 && (m_targetTagName.Value != UITagNames.Custom || !string.IsNullOrEmpty(m_customTag)))
			{
				FindTarget();
				if (m_target == null)
				{
					Debug.LogError("Unable to find target with UITag: " + m_customTag + ", " + m_targetTagName.Value);
				}
			}
		}
	}

	private void FindTarget()
	{
		string tag;
		if (m_targetTagName.Value == UITagNames.Custom)
		{
			tag = m_customTag;
		}
		else
		{
			tag = m_targetTagName.Value.ToString();
		}
		m_target = null;
		m_hasTarget = false;
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.FindUITag, tag, this);
	}

	/// <summary>
	/// Setting the pivot to the centre before copying the world position puts this rect's centre on
	/// the target's pivot point.
	/// </summary>
	private void MoveTo()
	{
		if (m_target != null)
		{
			m_rect.pivot = new Vector2(0.5f, 0.5f);
			m_rect.position = m_target.position;
		}
	}

	/// <summary>
	/// Returns true to keep the current target. With both under screens, the current one is kept
	/// only if its screen is open and the candidate's is closed. Otherwise, for example when the
	/// current target sits on an open screen and the candidate is under no screen, it is kept if
	/// the candidate's screen is closed or the current one's is open.
	/// </summary>
	private bool ResolveTagConflict(RectTransform target)
	{
		if (target == null)
		{
			return true;
		}
		ZalnoviaScreenBase componentInParent = m_target.GetComponentInParent<ZalnoviaScreenBase>();
		ZalnoviaScreenBase componentInParent2 = target.GetComponentInParent<ZalnoviaScreenBase>();
		if (componentInParent != null && componentInParent2 != null)
		{
			if (componentInParent.IsOpen && !componentInParent2.IsOpen)
			{
				return true;
			}
		}
		else
		{
			if (componentInParent2 != null && !componentInParent2.IsOpen)
			{
				return true;
			}
			if (componentInParent != null && componentInParent.IsOpen)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Waits one frame at a time while GestureController.WaitingForScreens is set, for at most 100
	/// frames, then waits for the end of that frame before running Setup.
	/// </summary>
	private IEnumerator SetupNextFrame()
	{
		int count = 0;
		while (GestureController.WaitingForScreens && count < 100)
		{
			count++;
			yield return null;
		}
		yield return new WaitForEndOfFrame();
		Setup();
	}
}
