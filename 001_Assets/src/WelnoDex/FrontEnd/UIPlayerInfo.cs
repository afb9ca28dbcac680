/*
 * Fills in the player's name, flag count and profile picture from the assigned profile each time
 * the object is enabled; with no profile assigned, the fields are left as they are.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerInfo : MonoBehaviour
{
	[SerializeField] private ZalnoviaImage m_profileImage = null;
	[SerializeField] private ZalnoviaText m_playerName = null;
	[SerializeField] private ZalnoviaText m_flagCount = null;
	[SerializeField] private PlayerProfile m_playerProfile = null;

	private void OnEnable()
	{
		if (m_playerProfile == null) { return; }

		m_playerName.text = m_playerProfile.Current.UserName;
		m_flagCount.text = m_playerProfile.Current.FlagCount.ToString();
		m_profileImage.sprite = m_playerProfile.ProfilePic;
	}
}
