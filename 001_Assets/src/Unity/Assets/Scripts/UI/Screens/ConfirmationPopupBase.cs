/*
 * Applies confirmation popup data to the confirm, cancel and close buttons and runs the data's
 * callbacks when the popup is confirmed, cancelled or backed out of. Optional inspector references
 * are null-checked, so a prefab may leave any of them empty. When the data asks for it, the popup
 * subscribes to backend connection changes and closes on any change, unsubscribing as it
 * transitions out.
 */
using UnityEngine;

public class UIConfirmPopup<T> : ZalnoviaPopupBase<T> where T : UIConfirmPopup.Data
{
	//----------------------------------------------------------------------------------------------------
	#region Inspector Fields
#pragma warning disable 0649

	[SerializeField] private ZalnoviaText m_confirmText;

	[SerializeField] public ZalnoviaButton m_cancelButton;
	[SerializeField] private ZalnoviaText m_cancelText;


	[SerializeField] public ZalnoviaButton m_closeButton;
	[SerializeField] public CanvasGroup m_closeButtonCanvasGroup;

#pragma warning restore 0649
	#endregion Inspector Fields

	

	//----------------------------------------------------------------------------------------------------

	private void OnConnectionStateChanged(bool connected)
	{
		// Closes on every connection change, whether the connection was gained or lost.
		Close();
	}

	public override void OnWillTransitionOut()
	{
		// Removing a handler that was never added leaves a C# event unchanged, so this runs
		// whether or not the subscription was made.
		ZalnoviaBackend.Get.ConnectionStateChanged -= OnConnectionStateChanged;
	}

	protected override void OnDataReceived(T popupData)
	{
		base.OnDataReceived(popupData);

		if(m_confirmText != null)
		{
			m_confirmText.LocalisationKey = popupData.m_confirmButtonText;
		}

		bool isOneButton = popupData.m_isOneButton;

		if(m_cancelButton != null)
		{
			m_cancelButton.gameObject.SetActive(!isOneButton);

			if(!isOneButton && m_cancelText != null)
			{
				m_cancelText.LocalisationKey = popupData.m_cancelButtonText;
			}
		}

		if(m_closeButton != null)
		{
			// One-button popups never show the close button, whatever the data requests.
			bool showCloseButton = !isOneButton && popupData.m_showCloseButton;
			m_closeButton.gameObject.SetActive(showCloseButton);
			
			if(showCloseButton)
			{
				m_closeButton.ActionType = m_data.m_closeButtonTriggersCancel ? ButtonActionType.CLOSE_POPUP_WITH_CANCEL : ButtonActionType.CLOSE_POPUP;
			}

			if(m_closeButtonCanvasGroup != null)
			{
				// Alpha follows the same rule: 1 when shown, 0 when hidden.
				m_closeButtonCanvasGroup.alpha = (showCloseButton ? 1 : 0);
			}
		}

		bool closeIfNoConnection = m_data.m_closeIfNoConnection;

		if(closeIfNoConnection)
		{
			ZalnoviaBackend.Get.ConnectionStateChanged += OnConnectionStateChanged;
		}

		if(m_data.m_backActionType.HasValue)
		{
			BackAction = m_data.m_backActionType.Value;
		}
	}

	public override void Confirm(GameObject source)
	{
		// The base handling runs before the callback.
		base.Confirm(source);

		if(m_data != null && m_data.ConfirmAction != null)
		{
			m_data.ConfirmAction();
		}
	}

	public override void Cancel(GameObject source)
	{
		base.Cancel(source);

		if(m_data != null && m_data.CancelAction != null)
		{
			m_data.CancelAction();
		}
	}

	public override void OnBackButton()
	{
		if(m_data != null)
		{
			// Back confirms a one-button popup that has a confirm callback; otherwise it runs the
			// cancel callback if there is one, and then the base handles the back press.
			if(m_data.m_isOneButton && m_data.ConfirmAction != null)
			{
				m_data.ConfirmAction();
			}
			else if(m_data.CancelAction != null)
			{
				m_data.CancelAction();
			}
		}

		base.OnBackButton();
	}
}
