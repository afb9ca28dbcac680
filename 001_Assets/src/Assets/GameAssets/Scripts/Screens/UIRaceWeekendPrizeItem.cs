using UnityEngine;

/// <summary>
/// One prize of a race weekend difficulty: the finishing place it is for, its crate and coins.
/// Tapping it shows the prize's contents.
/// </summary>
public class UIRaceWeekendPrizeItem : MonoBehaviour
{
    [SerializeField]
    private ZalnoviaText m_placeLabel;
    [SerializeField]
    private UICrateIcon m_crate;
    [SerializeField]
    private ZalnoviaText m_coinsLabel;

    private RaceWeekendData.Prize m_prize;

    public void ShowPrize(int index, RaceWeekendData.Prize prize)
    {
        m_prize = prize;
        m_placeLabel.text = (index + 1).ToString();
        m_crate.CrateType = prize.Crate;
        m_coinsLabel.text = prize.Coins.ToString("N0");
    }

    public void ShowPrizeInfo()
    {
        if (m_prize != null)
        {
            ZalnoviaScreenManager.OpenPopup(PopupNames.RaceWeekendPrizeInfoPopup, new UIRaceWeekendPrizeInfoPopup.Data(m_prize));
        }
    }
}
