/*
 * Shows a popup when the connection is lost, with a retry button and an optional cancel button.
 * Data carries the title and body, retry and cancel callbacks, one-button mode, the button text
 * keys and a retry timeout. While the popup is transitioning in or shown, it listens to the
 * backend's ConnectionStateChanged, and any report of a restored connection closes the popup and
 * runs the confirm action. Retry checks both device internet and the backend connection. On
 * failure it disables the buttons and starts WaitForInternet, which enables them again once the
 * timeout runs out.
 */
using System;
using System.Collections;
using UnityEngine;

public class UINoNetworkPopup : ZalnoviaPopupBase<UINoNetworkPopup.Data>
{
    //---------------------------------------------------------------------
    // Properties
    //---------------------------------------------------------------------

    [SerializeField]
    ZalnoviaText m_retryText;

    [SerializeField]
    ZalnoviaButton m_retryButton;

    [SerializeField]
    public ZalnoviaButton m_cancelButton;

    [SerializeField]
    ZalnoviaText m_cancelText;

    [SerializeField]
    public GameObject m_spinner;

    //---------------------------------------------------------------------
    // Publics
    //---------------------------------------------------------------------

    public class Data : ZalnoviaPopupData
    {
        /// <summary>
        /// Default retry timeout in seconds, also used as the upper end of the inspector range for
        /// m_timeout.
        /// </summary>
        public const float k_defaultTimeout = 30;

        /// <summary>
        /// The four constructors differ only in whether the title and body are localisation keys or
        /// plain strings; each one stores the retry action as ConfirmAction.
        /// </summary>
        public Data(LocalisationKeys title, LocalisationKeys body, Action retryAction = null, Action cancelAction = null) : base(title, body)
        {
            ConfirmAction = retryAction;
            CancelAction = cancelAction;
        }
        public Data(LocalisationKeys title, string body, Action retryAction = null, Action cancelAction = null) : base(title, body)
        {
            ConfirmAction = retryAction;
            CancelAction = cancelAction;
        }
        public Data(string title, LocalisationKeys body, Action retryAction = null, Action cancelAction = null) : base(title, body)
        {
            ConfirmAction = retryAction;
            CancelAction = cancelAction;
        }
        public Data(string title, string body, Action retryAction = null, Action cancelAction = null) : base(title, body)
        {
            ConfirmAction = retryAction;
            CancelAction = cancelAction;
        }

        public Action ConfirmAction;
        public Action CancelAction;
        /// <summary>
        /// In one-button mode the cancel button is hidden, and the back button runs ConfirmAction
        /// instead of CancelAction.
        /// </summary>
        public bool m_isOneButton = false;

        public LocalisationKeys m_retryButtonText = LocalisationKeys.BUTTON_RETRY;
        public LocalisationKeys m_cancelButtonText = LocalisationKeys.GENERAL_BUTTON_CANCEL;

        /// <summary>
        /// Range only limits the inspector slider to 0–30; SetTimeout stores whatever value it is
        /// given.
        /// </summary>
        [Range(0f, k_defaultTimeout)]
        public float m_timeout = k_defaultTimeout;

        public void SetOneButton(bool isOneButton)
        {
            m_isOneButton = isOneButton;
        }

        public void SetTimeout(float timeout)
        {
            m_timeout = timeout;
        }

        public void SetConfirmationText(LocalisationKeys text)
        {
            m_retryButtonText = text;
        }

        public void SetCancelText(LocalisationKeys text)
        {
            m_cancelButtonText = text;
        }
    }

    public override void OnBackButton()
    {
        // If there is no popup data, don't try to run an action
        if (m_data != null)
        {
            // With a single button, perform the confirmation action
            if (m_data.m_isOneButton && m_data.ConfirmAction != null)
            {
                m_data.ConfirmAction();
            }
            // Otherwise, cancel
            else if (m_data.CancelAction != null)
            {
                m_data.CancelAction();
            }
        }
       
        // Pass to base versions, delegate will still occur
        base.OnBackButton();
    }

    //---------------------------------------------------------------------
    // Overrides
    //---------------------------------------------------------------------

    // This function is called before screen transitions start.
    public override void OnWillTransitionIn()
    {
        // This subscription is removed in OnWillTransitionOut; the two calls must stay paired, or
        // a closed popup would still react to connection changes.
        ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged += OnConnectionStateChanged;

        // Enables retry again in case an earlier showing closed while the button was disabled
        // during a wait.
        m_retryButton.interactable = true;
    }
    // This function is called before screen transitions start.
    public override void OnWillTransitionOut()
    {
        ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged -= OnConnectionStateChanged;
    }
    // The popup data was received
    protected override void OnDataReceived(Data popupData)
    {
        base.OnDataReceived(popupData);

        if (m_retryText != null)
        {
            m_retryText.LocalisationKey = popupData.m_retryButtonText;
        }

        bool isOneButton = popupData.m_isOneButton;
        // The cancel button may be unassigned, so it is checked before use.
        if (m_cancelButton)
        {
            m_cancelButton.gameObject.SetActive(!isOneButton);
            m_cancelButton.interactable = true;

            if (!isOneButton && m_cancelText != null)
            {
                m_cancelText.LocalisationKey = popupData.m_cancelButtonText;
            }
        }
    }

    //---------------------------------------------------------------------
    // Privates / Protected
    //---------------------------------------------------------------------

    // Called when a button is clicked to check the internet connection
    public void Retry()
    {
        bool isInternet = false;

        isInternet = ZalnoviaCore.IsInternetAvailable();
        // Both checks must pass; &= leaves isInternet false if either the device or the backend is
        // offline.
        isInternet &= ZalnoviaSingleton<ZalnoviaBackend>.Get.IsConnected;

        if (!isInternet)
        {
            // The buttons stay disabled until WaitForInternet times out, or until a connection
            // event closes the popup through ConnectionSuccess.
            m_retryButton.interactable = false;
            if (m_cancelButton) m_cancelButton.interactable = false;

            IEnumerator enumerator = WaitForInternet();

            StartCoroutine(enumerator);
        }
        else
        {
            ConnectionSuccess();
        }
    }

    void ConnectionSuccess()
    {
        // Stops the timeout coroutine before closing. The confirm action then runs after Close, so
        // it can open other screens on top.
        StopAllCoroutines();
        Close();

        if (m_data != null && m_data.ConfirmAction != null)
        {
            m_data.ConfirmAction();
        }
    }

    // Close popup
    public override void Cancel(GameObject source)
    {
        base.Cancel(source);

        // The base cancel runs first, then the caller's cancel callback, if one was given.
        if (m_data != null && m_data.CancelAction != null)
        {
            m_data.CancelAction();
        }
    }

    // Events
    void OnConnectionStateChanged(bool connected)
    {
        if (connected)
        {
            ConnectionSuccess();
        }
    }

    // Timeout for internet check
    IEnumerator WaitForInternet()
    {
        // Falls back to the 30-second default when no data was received.
        float time = m_data == null ? Data.k_defaultTimeout : m_data.m_timeout;
        while (time > 0f)
        {
            // The loop subtracts the fixed time step once per rendered frame. For example, a
            // 30-second timeout with a 0.02 step ends after 1500 frames, whatever their real
            // length.
            time -= Time.fixedDeltaTime;
            yield return null;
        }

        m_retryButton.interactable = true;
        if (m_cancelButton) m_cancelButton.interactable = true;
    }
}
