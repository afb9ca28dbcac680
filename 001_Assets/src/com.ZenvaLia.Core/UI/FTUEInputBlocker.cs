/*
 * Dims the screen with a set of images, either around a UI element found by tag or as a full
 * cover. Setup uses the same search-and-reply protocol and the same conflict rule as
 * AlignWithUITag. MoveTo turns the target's screen corners into anchors, padded by m_padding.
 * UpdateFade, run from Update, blends the images' alpha along a curve in unscaled time. When a
 * fade-out finishes it starts a fade-in and only then jumps to the current target, so the frame
 * moves while it is invisible.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class FTUEInputBlocker : UIBehaviour, ITagSearcher
{
	[SerializeField]
	private UITagNamesClass m_targetTagName = new UITagNamesClass(UITagNames.None);
	[SerializeField]
	private string m_customTag;
	[Tooltip("Enable this option to track a UI element that is changing position (for example, due to an animation or scroller). NOTE: On frame update is more expensive, so leave it disabled for UI with a fixed position.")]
	[SerializeField]
	private bool m_onFrameUpdate;
	[SerializeField]
	private Color m_color = new Color(0f, 0f, 0f, 0.5f);
	[SerializeField]
	private Vector2 m_padding = new Vector2(20f, 20f);
	[SerializeField]
	[Range(0f, 100f)]
	private float m_inputBlockerPadding = 35f;
	[HideInInspector]
	[SerializeField]
	private InvisibleHitZone[] m_hitZones;
	[SerializeField]
	private CurveUtils.CurveType m_fadeCurveType = CurveUtils.CurveType.kSineInOut;
	[SerializeField]
	[Range(0.01f, 5f)]
	private float m_fadeInDuration = 0.33f;
	[SerializeField]
	[Range(0.01f, 5f)]
	private float m_fadeOutDuration = 0.25f;
	[SerializeField]
	private ZalnoviaImage[] m_images = new ZalnoviaImage[5];

	private bool m_state;
	private bool m_hasTarget;
	private bool m_hasRect;
	private bool m_isFadingIn;
	private bool m_isFadingOut;
	private float m_fadeStart;
	private RectTransform m_rect;
	private RectTransform m_target;
	private IEnumerator m_coroutine;
	private Canvas m_canvas;
	private float m_alpha;

	public UITagNames Tag
	{
		get
		{
			return m_targetTagName.Value;
		}
	}

	public string CustomTag
	{
		get
		{
			return m_customTag;
		}
	}

	public CurveUtils.CurveType FadeCurve
	{
		get
		{
			return m_fadeCurveType;
		}
	}

	/// <summary>
	/// Every image starts fully transparent, keeping only the colour, so the blocker shows up only
	/// through a fade-in.
	/// </summary>
	protected override void Awake()
	{
		m_alpha = m_color.a;
		Color c = new Color(m_color.r, m_color.g, m_color.b, 0f);
		ZalnoviaImage[] images = m_images;
		foreach (ZalnoviaImage zalnoviaImage in images)
		{
            zalnoviaImage.color = c;
        }
    }

	protected override void OnCanvasHierarchyChanged()
	{
		if (!m_state)
		{
			base.enabled = true;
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
		// When the canvas is off, or setup has not yet succeeded, a held target is faded out and
		// dropped; m_hasTarget stays set, so the move at the end of the fade-out is skipped for
		// the null target.
		if (!m_state)
		{
			if (m_hasTarget)
			{
				m_isFadingOut = true;
				m_fadeStart = Time.unscaledTime;
				UpdateFade();
			}
			m_target = null;
		}
		base.OnCanvasHierarchyChanged();
	}

	public void ChangeTarget(UITagNamesClass tag, string customTagName)
	{
		m_targetTagName = tag;
		m_customTag = customTagName;
		Setup();
	}

	/// <summary>
	/// The images are recoloured only during a fade, so the new alpha appears at the next fade-in
	/// or fade-out.
	/// </summary>
	public void ShouldDarken(bool shouldDarken)
	{
		m_color.a = (shouldDarken ? m_alpha : 0f);
	}

	private void Update()
	{
		if (m_onFrameUpdate && !m_isFadingOut && m_hasTarget)
		{
			// A destroyed target compares equal to null, which clears m_hasTarget so later frames
			// skip the tracking.
			if (m_target == null)
			{
				m_hasTarget = false;
			}
            else if (m_target.hasChanged)
			{
				// Resetting hasChanged means the blocker moves again only after the target's
				// transform changes.
				m_target.hasChanged = false;
				MoveTo(m_target);
			}
		}
		UpdateFade();
	}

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
			if (!m_hasRect)
			{
				m_rect = GetComponent<RectTransform>();
				m_hasRect = true;
			}
			// During a fade-out the move is put off; UpdateFade makes it when the fade-out ends.
			if (!m_isFadingOut)
			{
				MoveTo(target);
			}
		}
	}

	public void SetCustomTag(string tag)
	{
		m_targetTagName = new UITagNamesClass(UITagNames.Custom);
		m_customTag = tag;
		Setup();
	}

	/// <summary>
	/// Clears the tag and target, fades in, and collapses the rect to a zero-size point at the
	/// parent's centre.
	/// </summary>
	public void CoverScreen()
	{
		m_targetTagName = new UITagNamesClass(UITagNames.None);
		m_customTag = string.Empty;
		m_hasTarget = false;
		m_target = null;
		m_isFadingIn = true;
		m_fadeStart = Time.unscaledTime;
		UpdateFade();
		if (!m_hasRect)
		{
			m_rect = GetComponent<RectTransform>();
			m_hasRect = true;
		}
		m_rect.anchorMin = Vector2.one * 0.5f;
		m_rect.anchorMax = Vector2.one * 0.5f;
		m_rect.offsetMin = Vector2.zero;
		m_rect.offsetMax = Vector2.zero;
	}

	private void Setup()
	{
		if (m_canvas == null)
		{
			// The first image's canvas is preferred to a search up the hierarchy.
			if (m_images != null && m_images.Length > 0 && m_images[0] != null && m_images[0].canvas != null)
			{
				m_canvas = m_images[0].canvas;
			}
			else
			{
				m_canvas = GetComponentInParent<Canvas>();
			}
		}
		if (m_canvas != null && m_canvas.enabled)
		{
			m_state = true;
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

	/// <summary>
	/// Alpha is m_color.a times the curve value, counting down for a fade-out and up for a fade-in.
	/// Example: fade-in 0.33 s, 0.165 s elapsed gives t = 0.5; if the curve maps that to 0.5 and
	/// m_color.a is 0.5, the images get 0.25.
	/// </summary>
	private void UpdateFade()
	{
		if (m_isFadingOut)
		{
			float num = CurveUtils.ApplyCurve(m_fadeCurveType, Mathf.Clamp01((Time.unscaledTime - m_fadeStart) / m_fadeOutDuration));
			Color color = new Color(m_color.r, m_color.g, m_color.b, m_color.a * (1f - num));
			for (int i = 0; i < m_images.Length; i++)
			{
				m_images[i].color = color;
			}
			// A completed fade-out always goes straight into a fade-in from the current time.
			if (num >= 1f)
			{
				m_isFadingOut = false;
				m_isFadingIn = true;
				m_fadeStart = Time.unscaledTime;
				if (m_hasTarget && m_target != null)
				{
					MoveTo(m_target);
				}
			}
		}
		else if (m_isFadingIn)
		{
			float num2 = CurveUtils.ApplyCurve(m_fadeCurveType, Mathf.Clamp01((Time.unscaledTime - m_fadeStart) / m_fadeInDuration));
			Color color2 = new Color(m_color.r, m_color.g, m_color.b, m_color.a * num2);
			for (int j = 0; j < m_images.Length; j++)
			{
				m_images[j].color = color2;
			}
			if (num2 >= 1f)
			{
				m_isFadingIn = false;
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
		// Clearing m_hasTarget makes the next reply be accepted without a conflict check; the
		// fade-in starts before the search is sent.
		m_hasTarget = false;
		m_isFadingIn = true;
		m_fadeStart = Time.unscaledTime;
		UpdateFade();
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.FindUITag, tag, this);
	}

	/// <summary>
	/// GetWorldCorners gives bottom-left, top-left, top-right and bottom-right, so indices 0 and 2
	/// bound the target.
	/// </summary>
	private void MoveTo(RectTransform target)
	{
		m_rect.pivot = new Vector2(0.5f, 0.5f);
		Vector3[] corners = new Vector3[4]
		{
			Vector3.zero,
			Vector3.zero,
			Vector3.zero,
			Vector3.zero
		};
		m_target.GetWorldCorners(corners);
		// Without a UI camera, the world corners are used as screen pixels as they are.
		if (UICameraController.Camera != null)
		{
			corners[0] = UICameraController.Camera.WorldToScreenPoint(corners[0]);
			corners[1] = UICameraController.Camera.WorldToScreenPoint(corners[1]);
			corners[2] = UICameraController.Camera.WorldToScreenPoint(corners[2]);
			corners[3] = UICameraController.Camera.WorldToScreenPoint(corners[3]);
		}
		// Example: a target spanning pixels (100,200) to (300,400) on a 1000x800 screen gives
		// anchors (0.1,0.25) to (0.3,0.5), and the offsets then widen each side by m_padding.
		m_rect.anchorMin = new Vector2(corners[0].x / (float)Screen.width, corners[0].y / (float)Screen.height);
		m_rect.anchorMax = new Vector2(corners[2].x / (float)Screen.width, corners[2].y / (float)Screen.height);
		m_rect.offsetMin = -m_padding;
		m_rect.offsetMax = m_padding;
	}

	/// <summary>
	/// Same rule as AlignWithUITag: true keeps the current target, false lets the candidate replace
	/// it.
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
