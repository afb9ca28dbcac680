using System;
using UnityEngine;

/// <summary>
/// The three qualifying rounds of a race weekend: which are over, which is on now, and how many races each holds.
/// </summary>
public class UIRaceWeekendQualifyingRounds : MonoBehaviour
{
    [Serializable]
    public class RoundView
    {
        public GameObject m_completed;
        public GameObject m_current;
        public ZalnoviaText m_racesLabel;
    }

    private static readonly ERaceWeekendRound[] k_rounds =
    {
        ERaceWeekendRound.Qualifying1,
        ERaceWeekendRound.Qualifying2,
        ERaceWeekendRound.Qualifying3
    };

    [SerializeField]
    private RoundView[] m_rounds = new RoundView[3];

    public void Show(RaceWeekendData raceWeekend)
    {
        int current = Array.IndexOf(k_rounds, raceWeekend.CurrentRound);
        if (current < 0)
        {
            // Past qualifying: every qualifying round is over.
            current = k_rounds.Length;
        }

        for (int i = 0; i < m_rounds.Length && i < k_rounds.Length; i++)
        {
            RoundView view = m_rounds[i];
            RaceWeekendData.Round round = raceWeekend.GetRound(k_rounds[i]);

            if (view.m_completed != null)
            {
                view.m_completed.SetActive(i < current);
            }
            if (view.m_current != null)
            {
                view.m_current.SetActive(i == current);
            }
            if (view.m_racesLabel != null && round != null && round.Races != null)
            {
                view.m_racesLabel.text = round.NumberOfRaces.ToString();
            }
        }
    }
}
