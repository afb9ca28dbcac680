using UnityEngine;
using System.Collections.Generic;

public class ZalnoviaSupport : ZalnoviaSingleton<ZalnoviaSupport>
{
	// Keys for various platforms. This can be updated any time if the API keys changes.
	public string m_sHelpshiftApiKey = string.Empty;
	public string m_sHelpshiftDomain = string.Empty;
	public string m_sHelpshiftAppId = string.Empty;
	public bool m_bEnableCOPPAMode = false;
	public bool m_bEnableHelpshiftPushNotifications = true;
	/// <summary>
	/// Public fields are serialized, so values set in the inspector replace these initial values.
	/// </summary>
	public string m_sSupportEmailAddress = "support@racing-studio.example";
	public string m_sSupportEmailTitle = string.Empty;
	string m_sSupportEmailBody;


	void Awake()
	{
		// Localised once here. ShowConversation sends this stored text, so a later language change
		// is not picked up, and before Awake the body is null.
		m_sSupportEmailBody = ZalnoviaCore.Localise("EMAIL_INTRODUCTION");
	}

	void Start()
	{

	}

	void OnDestroy()
	{

	}

	void OnApplicationQuit()
	{

	}

	void Update()
	{

	}

	/// <summary>
	/// Registers for notifications.
	/// </summary>
	/// <param name="token">Token returned from push provider.</param>
	public void RegisterDeviceToken(string token, byte[] tokenBytes)
	{

	}

	/// <summary>
	/// Registers the app for push notifications.
	/// </summary>
	public void RegisterForPushNotifications(string senderId)
	{

	}

	/// <summary>
	/// Show the FAQ page
	/// </summary>
	public void ShowFAQ()
	{

	}


	/// <summary>
	/// Show the FAQ section.
	/// </summary>
	/// <param name="section">Section Name</param>
	public void ShowFAQSection(string section)
	{

	}

	/// <summary>
	/// Show a specific question
	/// </summary>
	/// <param name="question">Question</param>
	public void ShowFAQQuestion(string question)
	{

	}

	/// <summary>
	/// Show the conversation view and allow the user to enter information.
	/// </summary>
	public void ShowConversation()
	{
		// Sends a prefilled email using the configured address, title and the body localised in
		// Awake.
		ZalnoviaEmail.Send(m_sSupportEmailAddress, m_sSupportEmailTitle, m_sSupportEmailBody, true);

	}

	/// <summary>
	/// Show the inbox view allowing the user to see all conversations.
	/// </summary>
	public void ShowInbox()
	{

	}

	/// <summary>
	/// Gets the total number of unread messages in the inbox.
	/// </summary>
	/// <returns>The inbox unread message count.</returns>
	public int InboxUnreadMessageCount()
	{
		// Always 0 here, so callers never see unread messages.
		return 0;
	}

	/// <summary>
	/// Sets the campaign user properties. Helpshift SDK doesn't support integer as
	/// key and value of the dictionary. So pass the keys and values as strings.
	/// </summary>
	/// <param name="userProps">User properties.</param>
	public void SetCampaignUserProperties(Dictionary<string, object> userProps)
	{

	}
}
