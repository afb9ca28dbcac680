/*
 * Shows one driver feedback line with its message and button labels. Confirm or Cancel routes the
 * matching event with DriverIndex and the line's action, then hides the panel and clears the line.
 * DisplayFeedback does not show the panel, so Show is a separate call.
 */
using UnityEngine;

public class UIDriverFeedback : MonoBehaviour
{
	[SerializeField] private ZalnoviaText m_text;
	[SerializeField] private ZalnoviaButton m_cancelButton;
	[SerializeField] private ZalnoviaButton m_actionButton;
	[SerializeField] private UIAnimatorToggle m_animatorToggle;

	public int DriverIndex;
	private DriverFeedback m_line;

	public bool IsVisible
	{
		get { return m_animatorToggle.IsVisible; }
	}

	public void DisplayFeedback(DriverFeedback playingLine)
	{
		m_line = playingLine;
		m_text.text = m_line.Message;
		// Each button's label is its first ZalnoviaText child, searched even while inactive.
		m_cancelButton.GetComponentInChildren<ZalnoviaText>(true).text = m_line.CancelButtonText;
		m_actionButton.GetComponentInChildren<ZalnoviaText>(true).text = m_line.ConfirmButtonText;
	}

	public void Confirm()
	{
		// m_line must have been set by DisplayFeedback since the last Hide, because both buttons
		// read its action.
		EventRouter.Global.RouteEvent(MultiplayerEventCode.AcceptDriverFeedback, DriverIndex, m_line.FeedbackAction);
		Hide();
	}

	public void Cancel()
	{
		EventRouter.Global.RouteEvent(MultiplayerEventCode.IgnoreDriverFeedback, DriverIndex, m_line.FeedbackAction);
		Hide();
	}

	public void Hide()
	{
		m_animatorToggle.Hide();
		// Clearing the line means a new DisplayFeedback call is needed before either button is
		// used again.
		m_line = null;
	}

	public void Show()
	{
		m_animatorToggle.Show();
	}
}
