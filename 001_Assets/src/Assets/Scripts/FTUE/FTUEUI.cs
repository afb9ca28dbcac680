/*
 * Shows and hides a single onboarding overlay: a dialog box, an optional input blocker, a
 * tap-to-skip control and a pointing gesture, all driven by animator parameters. Show takes a step
 * config and stores it, and ShowGesture and the dialog positioning then read it, so ShowGesture
 * must follow Show. Hide reverses what Show set and cancels a pending delayed gesture. Network
 * offline and online events hide and restore the canvas while a step is stored.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

public class FTUEUI : MonoBehaviour 
{
	[SerializeField] private Canvas m_canvas = default;
	[SerializeField] private GraphicRaycaster m_canvasRaycaster = default;
	[SerializeField] private FTUEInputBlocker m_inputBlocker = default;

	[SerializeField] private UIFTUEDialog m_dialog = default;
	[SerializeField] private GameObject m_tapToSkip = default;
	[SerializeField] private RectTransform m_textBox = default;
	[SerializeField] private ZalnoviaAnimatedUI m_animator = default;

	[Header("Gestures")]
	[SerializeField] private AlignWithUITag m_gesturesParent = default;
	[SerializeField] private GameObject m_gestureTap = default;
	[SerializeField] private GameObject m_gestureSwipe = default;
	[SerializeField] private GameObject m_gesturePinch = default;

	private List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();
	private FTUEStepConfig m_currentStep;
	private Coroutine m_gestureCoroutine;

    #region Properties

    public FTUEInputBlocker InputBlocker => m_inputBlocker;
    public UIFTUEDialog FTUEDialog => m_dialog;
	public GameObject TapToSkip => m_tapToSkip;
    public RectTransform TextBox => m_textBox;

    #endregion

    private void Awake()
	{
        m_canvas.renderMode = RenderMode.ScreenSpaceCamera;
        // The canvas renders through the shared UI camera instead of as an overlay.
        m_canvas.worldCamera = UICameraController.Camera;

        m_subscriptions.Add(EventRouter.Global.Subscribe(OnGameOffline, MultiplayerEventCode.NetworkOffline));
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnGameOnline, MultiplayerEventCode.NetworkOnline));
    }

    private void OnGameOffline()
    {
        // Before the first Show no step is stored, so offline events leave the canvas alone.
        if (m_currentStep != null) {
            m_canvas.enabled = false;
        }
    }

    private void OnGameOnline()
    {
        if (m_currentStep != null) {
            m_canvas.enabled = true;
        }
    }

	public void Show(FTUEStepConfig step)
	{
        m_currentStep = step;
		// A non-empty tag means the blocker cuts out a tagged UI element.
		bool showInputBlocker = !string.IsNullOrEmpty(step.InputBlockerUITag);
		bool isVisibleDialog = step.Texts.Length > 0;
		FTUEDialog.Texts = m_currentStep.Texts;
		FTUEDialog.UserHasActionToPerform = m_currentStep.UserHasActionToPerform;
		FTUEDialog.Show();
		// An empty text list keeps the dialog hidden, but Show is still called on it.
		m_animator.SetBool("Visible", isVisibleDialog);

		if (isVisibleDialog)
		{
			if (step.CharacterType == EFTUECharacterType.InsideTextBox) {
				m_animator.SetTrigger("CharacterInside");
			}
			else if (step.CharacterType == EFTUECharacterType.OutsideTextBox) {
				m_animator.SetTrigger("CharacterOutside");
			}
			else
			{
				m_animator.SetTrigger("NoCharacter");
			}
		}

		m_canvasRaycaster.enabled = true;
		// The blocker appears for a tag, for darkening, or both.
		m_inputBlocker.gameObject.SetActive(showInputBlocker || step.InputBlockerDarken);
        m_inputBlocker.ShouldDarken(step.InputBlockerDarken);

		// A tag takes precedence over covering the whole screen. With a tag and darkening both
		// set, only the tagged area is used.
		if (!string.IsNullOrEmpty(m_currentStep.InputBlockerUITag))
		{
			m_inputBlocker.SetCustomTag(m_currentStep.InputBlockerUITag);
		}else if (m_currentStep.InputBlockerDarken)
		{
			m_inputBlocker.CoverScreen();
		}

		// Tap-to-skip appears only when the step neither highlights an element nor waits for a
		// player action.
		TapToSkip.SetActive(!showInputBlocker && !step.UserHasActionToPerform);
		PositionDialogueOnScreen();
    }

	public void Hide()
	{
		m_animator.SetBool("Visible", false);
		m_animator.SetBool("GestureVisible", false);
		m_dialog.Hide();
        m_inputBlocker.gameObject.SetActive(false);
		m_canvasRaycaster.enabled = false;

		// Stops a delayed gesture that is still pending, so it cannot appear after Hide.
		if (m_gestureCoroutine != null) {
			StopCoroutine(m_gestureCoroutine);
		}
    }

	public void DelayedShowGesture()
	{
		m_gestureCoroutine = StartCoroutine(DelayedShowGestureCoroutine());
	}

	private System.Collections.IEnumerator DelayedShowGestureCoroutine()
	{
		// WaitForSeconds uses scaled time, so a time scale of zero stalls the gesture.
		yield return new WaitForSeconds(0.5f);
		ShowGesture();
	}

    public void ShowGesture()
	{
		EFTUEGestureType uiGesture = m_currentStep.UIGesture;
		string blockerTag = m_currentStep.InputBlockerUITag;

		if (uiGesture == EFTUEGestureType.None) {
			return;
		}

		// For example, TapLeft gives 90 and TapRight gives -90 around Z. Swipe and pinch leave the
		// tap icon at 0, but that icon is hidden for them.
		float angle =
			uiGesture == EFTUEGestureType.TapUp ? 0 :
			uiGesture == EFTUEGestureType.TapLeft ? 90 :
			uiGesture == EFTUEGestureType.TapDown ? 180 :
			uiGesture == EFTUEGestureType.TapRight ? -90 :
			0;

		//Rotate the tap based on the direction
		m_gestureTap.transform.localEulerAngles = new Vector3(0, 0, angle);

		m_gestureSwipe.SetActive(uiGesture == EFTUEGestureType.Swipe);
		m_gesturePinch.SetActive(uiGesture == EFTUEGestureType.Pinch);
		m_gestureTap.SetActive(
			uiGesture == EFTUEGestureType.TapDown ||
			uiGesture == EFTUEGestureType.TapUp ||
			uiGesture == EFTUEGestureType.TapRight ||
			uiGesture == EFTUEGestureType.TapLeft);

        // With a tag the gestures follow the tagged element. Without one they sit at the centre of
        // their parent.
        if (!string.IsNullOrEmpty(blockerTag))
        {
            m_gesturesParent.SetCustomTag(blockerTag);
        }
        else
        {
			m_gesturesParent.ClearTag();
			m_gesturesParent.transform.localPosition = Vector3.zero;
        }

		// A direct call cancels a still-pending delayed call, so the gesture is not applied twice.
		if (m_gestureCoroutine != null) {
			StopCoroutine(m_gestureCoroutine);
		}

		m_animator.SetBool("GestureVisible", true);
    }

	private void PositionDialogueOnScreen()
	{
		// The anchor is a single point in normalised parent space.
		Vector2 uiAnchor = m_currentStep.UIAnchor;
		Vector2 uiPivot = new Vector2(0.5f, 0.5f);

		//Anchor our UI to the position given
		TextBox.anchorMin = uiAnchor;
		TextBox.anchorMax = uiAnchor;

		//Vertical pivot
		if (uiAnchor.y <= 0.1f)
		{
			uiPivot.y = 0;
		}else if (uiAnchor.y >= 0.9f)
		{
			uiPivot.y = 1;
		}

		TextBox.pivot = uiPivot;
		TextBox.anchoredPosition = Vector2.zero;
	}
}
