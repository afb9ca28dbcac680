/*
 * Carries the settings for the generic confirmation popup: title and body as localisation keys or
 * plain strings, optional confirm and cancel callbacks, and flags that UIConfirmPopup<T> reads
 * when the data arrives to choose buttons, labels, close-button behaviour and back action.
 */
using System;
using UnityEngine;

/// <summary>
/// The non-generic popup closes the generic base over its own Data type.
/// </summary>
public class UIConfirmPopup : UIConfirmPopup<UIConfirmPopup.Data>
{
	//-----------------------------------------------------------------------

	public class Data : ZalnoviaPopupData
	{
		public Action ConfirmAction;
		public Action CancelAction;
		public bool m_isOneButton;
		public bool m_closeIfNoConnection;
		/// <summary>
		/// Nullable so that null leaves the popup's own back action unchanged; only
		/// SetBackActionType gives it a value.
		/// </summary>
		public BackActionType? m_backActionType;
		public LocalisationKeys m_confirmButtonText = LocalisationKeys.GENERAL_BUTTON_OK;
		public LocalisationKeys m_cancelButtonText = LocalisationKeys.GENERAL_BUTTON_CANCEL;
		/// <summary>
		/// By default the close button is shown and counts as a cancel.
		/// </summary>
		public bool m_showCloseButton = true;
		public bool m_closeButtonTriggersCancel = true;

		/// <summary>
		/// The four constructors cover each mix of key or string for title and body; all of them
		/// store the callbacks the same way.
		/// </summary>
		public Data(LocalisationKeys title, LocalisationKeys body, Action confirmAction = null, Action cancelAction = null) : base(title, body)
		{
			ConfirmAction = confirmAction;
			CancelAction = cancelAction;
		}

		public Data(LocalisationKeys title, string body, Action confirmAction = null, Action cancelAction = null) : base(title, body)
		{
			ConfirmAction = confirmAction;
			CancelAction = cancelAction;
		}

		public Data(string title, LocalisationKeys body, Action confirmAction = null, Action cancelAction = null) : base(title, body)
		{
			ConfirmAction = confirmAction;
			CancelAction = cancelAction;
		}

		public Data(string title, string body, Action confirmAction = null, Action cancelAction = null) : base(title, body)
		{
			ConfirmAction = confirmAction;
			CancelAction = cancelAction;
		}

		public void SetOneButton(bool isOneButton)
		{
			m_isOneButton = isOneButton;
		}

		public void SetConfirmationText(LocalisationKeys text)
		{
			m_confirmButtonText = text;
		}

		public void SetCancelText(LocalisationKeys text)
		{
			m_cancelButtonText = text;
		}

		public void ShowCloseButton(bool showCloseButton)
		{
			m_showCloseButton = showCloseButton;
		}

		public void SetCloseButtonTriggersCancel(bool triggersCancel)
		{
			m_closeButtonTriggersCancel = triggersCancel;
		}

		public void SetBackActionType(BackActionType backActionType)
		{
			m_backActionType = backActionType;
		}
	}
}
