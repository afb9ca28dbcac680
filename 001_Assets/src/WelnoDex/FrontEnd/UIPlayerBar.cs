using UnityEngine;
using TMPro;

public class UIPlayerBar : ZalnoviaScreenBase
{
	[SerializeField] private PlayerProfile m_playerProfile;
	[SerializeField] private ZalnoviaTextPro m_teamNameLabel;
	[SerializeField] private ZalnoviaTextPro m_flagCountLabel;
	[SerializeField] private ZalnoviaImage m_profilePicture;

	public override void RefreshContent(object payload)
	{
		base.RefreshContent(payload);
		refreshPlayerData();
	}

	public override void OnWillTransitionIn()
	{
		base.OnWillTransitionIn();

		SubscribeToEvent(refreshPlayerData, F1EventCode.ProfileDataChanged);

		refreshPlayerData();
	}

	private void refreshPlayerData()
	{
		m_teamNameLabel.text = m_playerProfile.Current.UserName;
		m_flagCountLabel.text = m_playerProfile.Current.FlagCount.ToString();
		m_profilePicture.sprite = m_playerProfile.ProfilePic;
	}
}
