using System;
using System.Collections.Generic;

/// <summary>
/// The player's local progress, kept by the SaveManager in save.dat.
/// </summary>
[Serializable]
public class Save : EllaRiaRoot
{
    private const int k_racesBeforeRatePopup = 3;
    private const string k_seriesFlagsKey = "seriesFlags";

    public bool m_firstTimeSetup = true;
    public DateTime m_installDate;
    public string m_playerName = UserData.FakeUserName();

    public int m_currentDivision;
    public List<LeaderboardEntry> m_leaderboard = new List<LeaderboardEntry>();
    public int m_lastLeaderboardPosition;
    public DateTime m_divisionStartTime;
    public DateTime m_divisionEndTime;

    public string m_currentFTUEStep = string.Empty;
    public Dictionary<string, CardRecord> m_cardRecords = new Dictionary<string, CardRecord>();
    public ContentManager.SaveData m_contentSave = new ContentManager.SaveData();
    public List<string> m_lastViewedStoreCards = new List<string>();

    public int m_partCardsNotifications;
    public int m_driverCardsNotifications;
    public int m_boostCardsNotifications;

    public int m_raceWeekendDifficulty;
    public int m_raceWeekendRacesInRound;
    public bool m_didEnterRaceWeekend;

    public bool m_didGetRatePopupReward;
    public int m_racesFinished;

    public int m_currentSeries;
    public int m_seenSeries;
    public List<int> m_seriesFlags = new List<int>();

    public int SoftCurrency { get; set; }
    public int PremiumCurrency { get; set; }

    public static Save Current
    {
        get { return EllaRiaManager<Save>.Current; }
    }

    public bool CanAfford(StoreItem item)
    {
        return item.IsIAP || item.Price <= (item.IsPriceHardCurrency ? PremiumCurrency : SoftCurrency);
    }

    public bool CanAfford(Card card)
    {
        return card.CoinsToUpgrade <= SoftCurrency;
    }

    public int GetCurrentSeries()
    {
        return m_currentSeries;
    }

    public int GetSeriesFlags(int series)
    {
        return series >= 0 && series < m_seriesFlags.Count ? m_seriesFlags[series] : 0;
    }

    public int GetTotalFlags()
    {
        int total = 0;
        foreach (int flags in m_seriesFlags)
        {
            total += flags;
        }
        return total;
    }

    public int GetTotalNewCards()
    {
        return m_partCardsNotifications + m_driverCardsNotifications + m_boostCardsNotifications;
    }

    public void SetSeenNewSeries()
    {
        m_seenSeries = m_currentSeries;
    }

    public bool ShouldShowRateThisApp()
    {
        return !m_didGetRatePopupReward && m_racesFinished >= k_racesBeforeRatePopup;
    }

    public void UpdateProfileFromServer(object user)
    {
        IDictionary<string, object> data = user as IDictionary<string, object>;
        if (data == null)
        {
            return;
        }

        ResponseHelper response = new ResponseHelper(data);
        SoftCurrency = response.GetInt("softCurrency", SoftCurrency);
        PremiumCurrency = response.GetInt("hardCurrency", PremiumCurrency);
        m_currentSeries = response.GetInt("currentSeries", m_currentSeries);

        foreach (string key in data.Keys)
        {
            int series;
            if (key.StartsWith(k_seriesFlagsKey) && int.TryParse(key.Substring(k_seriesFlagsKey.Length), out series) && series >= 0)
            {
                while (m_seriesFlags.Count <= series)
                {
                    m_seriesFlags.Add(0);
                }
                m_seriesFlags[series] = response.GetInt(key);
            }
        }

        EventRouter.Global.RouteEvent(F1EventCode.CurrencyChanged);
        EventRouter.Global.RouteEvent(F1EventCode.ProfileDataChanged);
    }
}
