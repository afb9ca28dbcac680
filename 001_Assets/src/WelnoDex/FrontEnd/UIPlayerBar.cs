/*
 * Screen bar that shows the player's name, flag count, profile picture and both currency balances.
 * It refreshes on content refresh, on transition in and whenever ProfileDataChanged is raised.
 */
using UnityEngine;
using TMPro;

public class UIPlayerBar : ZalnoviaScreenBase
{
	[SerializeField] private PlayerProfile m_playerProfile;
	[SerializeField] private ZalnoviaTextPro m_teamNameLabel;
	[SerializeField] private ZalnoviaTextPro m_flagCountLabel;
	[SerializeField] private ZalnoviaImage m_profilePicture;
	[SerializeField] private ZalnoviaTextPro m_softCurrencyLabel;
	[SerializeField] private ZalnoviaTextPro m_premiumCurrencyLabel;

	public override void RefreshContent(object payload)
	{
		base.RefreshContent(payload);
		refreshPlayerData();
	}

	public override void OnWillTransitionIn()
	{
		base.OnWillTransitionIn();

		SubscribeToEvent(refreshPlayerData, F1EventCode.ProfileDataChanged);

		// Refreshes now as well, because the subscription only covers later changes.
		refreshPlayerData();
	}

	private void refreshPlayerData()
	{
		m_teamNameLabel.text = m_playerProfile.Current.UserName;
		m_flagCountLabel.text = m_playerProfile.Current.FlagCount.ToString();
		m_profilePicture.sprite = m_playerProfile.ProfilePic;
		// Currency comes from the save data rather than the profile, formatted with N0 group
		// separators.
		m_softCurrencyLabel.text = EllaRiaManager<Save>.Current.SoftCurrency.ToString("N0");
		m_premiumCurrencyLabel.text = EllaRiaManager<Save>.Current.PremiumCurrency.ToString("N0");
	}
}
