using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects the game's own analytics events (boot, store, FTUE, matchmaking, races) and sends them through ZalnoviaAnalytics.
/// Running totals are kept in a prefs file so each event carries the player's history.
/// </summary>
public class AnalyticsCollector : ZalnoviaSingleton<AnalyticsCollector>
{
    private const string k_statsPrefsName = "AC_stats";
    private const float k_frameRateSampleSeconds = 5f;
    private const ZalnoviaAnalytics.EAnalyticsProvider k_providers = ZalnoviaAnalytics.EAnalyticsProvider.k_eNone;

    private Prefs m_stats;
    private float m_bootStartTime = -1f;
    private float m_matchmakingStartTime = -1f;
    private float m_trackLoadStartTime = -1f;
    private float m_frameCountStartTime = -1f;
    private int m_frameCountStartFrame;
    private StoreItem m_pendingPurchase;

    private Prefs Stats
    {
        get
        {
            if (m_stats == null)
            {
                m_stats = new Prefs(k_statsPrefsName, true);
            }
            return m_stats;
        }
    }

    public static void ClearStats()
    {
        try
        {
            System.IO.File.Delete(Prefs.BuildPath(k_statsPrefsName));
        }
        catch (System.Exception ex)
        {
            ZalnoviaCore.Log("Unable to clear analytics stats, " + ex.Message);
        }

        if (Exists)
        {
            Get.m_stats = null;
        }
    }

    public void StartBootTracking()
    {
        m_bootStartTime = Time.realtimeSinceStartup;
        Send("Boot.Start", "Sessions", Increment("Sessions"));
    }

    public void FinishBootTracking()
    {
        float seconds = Elapsed(ref m_bootStartTime);
        DebugMemoryInfo.m_bootTime = seconds;
        DebugGame.m_bootTime = seconds;
        Send("Boot.Complete", "Seconds", seconds.ToString("0.00"));
    }

    public void UserUpdateEvent()
    {
        Save save = EllaRiaManager<Save>.Current;
        Send("User.Update",
            "SoftCurrency", save.SoftCurrency,
            "PremiumCurrency", save.PremiumCurrency,
            "Division", save.m_currentDivision,
            "RacesFinished", save.m_racesFinished,
            "FTUEStep", save.m_currentFTUEStep);
    }

    public void StorePurchaseStart(StoreItem item)
    {
        m_pendingPurchase = item;
        Send("Store.PurchaseStart", "Id", item.Id, "Type", item.Type, "Price", item.Price, "HardCurrency", item.IsPriceHardCurrency);
    }

    public void StorePurchaseComplete()
    {
        string id = m_pendingPurchase != null ? m_pendingPurchase.Id : string.Empty;
        m_pendingPurchase = null;
        Send("Store.PurchaseComplete", "Id", id, "Purchases", Increment("Purchases"));
    }

    public void UpgradePurchased(string itemName, string rarity, string cardType, string guid)
    {
        Send("Card.Upgrade", "Name", itemName, "Rarity", rarity, "CardType", cardType, "Guid", guid, "Upgrades", Increment("Upgrades"));
    }

    public void FTUEStep(int index, string step)
    {
        Send("FTUE.Step", "Index", index, "Step", step);
    }

    public void SkipFTUE()
    {
        Send("FTUE.Skip");
    }

    public void MatchMakingStartTracking()
    {
        m_matchmakingStartTime = Time.realtimeSinceStartup;
    }

    public void MatchmakingFoundOpponent()
    {
        // Reported once per search: the matchmaking manager and its screen both announce the same match
        if (m_matchmakingStartTime >= 0f)
        {
            Send("Matchmaking.Found", "Seconds", Elapsed(ref m_matchmakingStartTime).ToString("0.00"));
        }
    }

    public void TrackLoadStart()
    {
        m_trackLoadStartTime = Time.realtimeSinceStartup;
    }

    public void TrackLoadFinish()
    {
        Send("Track.Loaded", "Seconds", Elapsed(ref m_trackLoadStartTime).ToString("0.00"));
    }

    public void RaceStarted()
    {
        Send("Race.Start", "RacesStarted", Increment("RacesStarted"));
    }

    public void QualifyingComplete()
    {
        Send("Qualifying.Complete");
    }

    public void RaceComplete(RaceResult result)
    {
        Send("Race.Complete", "Result", result, "Races", Increment("Races"), "Races" + result, Increment("Races" + result));
    }

    public void BoostEquipped(string boostGuid)
    {
        Send("Boost.Equipped", "Guid", boostGuid);
    }

    public void StartFrameRateCount()
    {
        m_frameCountStartTime = Time.realtimeSinceStartup;
        m_frameCountStartFrame = Time.frameCount;
    }

    private void Update()
    {
        if (m_frameCountStartTime >= 0f && Time.realtimeSinceStartup - m_frameCountStartTime >= k_frameRateSampleSeconds)
        {
            int frames = Time.frameCount - m_frameCountStartFrame;
            float fps = frames / Elapsed(ref m_frameCountStartTime);
            Send("Performance.FrameRate", "Fps", fps.ToString("0.0"));
        }
    }

    private int Increment(string key)
    {
        int value = Stats.GetInt(key, 0) + 1;
        Stats.SetInt(key, value);
        return value;
    }

    private static float Elapsed(ref float startTime)
    {
        float seconds = startTime >= 0f ? Time.realtimeSinceStartup - startTime : 0f;
        startTime = -1f;
        return seconds;
    }

    private static void Send(string eventName, params object[] keysAndValues)
    {
        Dictionary<string, string> payload = new Dictionary<string, string>();
        for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
        {
            payload[keysAndValues[i].ToString()] = keysAndValues[i + 1] != null ? keysAndValues[i + 1].ToString() : string.Empty;
        }
        ZalnoviaAnalytics.LogWithPayload(eventName, payload, k_providers);
    }
}
