using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The crate definitions from the content, the player's crate slots, the free crate timer and the race crate points,
/// and the requests that unlock and open crates.
/// </summary>
public class CrateManager : ZalnoviaSingleton<CrateManager>
{
    public const int k_numSlots = 4;
    public const float k_raceCratePointsNeeded = 100f;
    private const double k_freeCrateIntervalSeconds = 14400d;

    private const string k_cratesKey = "crates";
    private const string k_crateRecordsKey = "crateRecords";
    private const string k_raceCratePointsKey = "raceCratePoints";
    private const string k_rewardsKey = "rewards";
    private const string k_crateIdKey = "crateId";

    private Dictionary<string, Crate> m_crates = new Dictionary<string, Crate>();
    private List<CrateRecord> m_records = new List<CrateRecord>();
    private DateTime m_nextFreeCrateDate = DateTime.MinValue;
    private float m_raceCratePoints;

    public DateTime NextFreeCrateDate { get { return m_nextFreeCrateDate; } }
    public bool IsFreeCrateAvailable { get { return DateTime.Now >= m_nextFreeCrateDate; } }
    public bool AreTwoFreeCratesAvailable { get { return DateTime.Now >= m_nextFreeCrateDate.AddSeconds(k_freeCrateIntervalSeconds); } }
    public double SecondsUntilNextFreeCrate { get { return Math.Max(0d, (m_nextFreeCrateDate - DateTime.Now).TotalSeconds); } }

    public float RaceCrateProgress { get { return Mathf.Clamp(m_raceCratePoints, 0f, k_raceCratePointsNeeded); } }
    public bool IsRaceCrateAvailable { get { return m_raceCratePoints >= k_raceCratePointsNeeded; } }

    public int NumUnlocking { get { return m_records.Count(record => record.IsUnlocking); } }

    #region Content

    /// <summary>
    /// Reads the crate definitions of the content ("crates").
    /// </summary>
    public void SetDataFromServer(ResponseHelper content)
    {
        m_crates.Clear();

        foreach (IDictionary<string, object> crateData in content.GetList<IDictionary<string, object>>(k_cratesKey))
        {
            ResponseHelper crate = new ResponseHelper(crateData);
            CrateReward[] prizes = crate.GetList<IDictionary<string, object>>("guaranteedPrizes").Select(CrateReward.FromServer).ToArray();
            string[] boosts = crate.GetList<string>("possibleBoosts").ToArray();

            Crate newCrate = new Crate(
                crate.GetString("id", string.Empty),
                crate.GetString("name", string.Empty),
                (Crate.Type)crate.GetInt("crateType", (int)Crate.Type.Standard),
                crate.GetInt("series", 1),
                crate.GetInt("numberOfPrizes", 0),
                crate.GetFloat("softCurrencyChance", 0f),
                crate.GetString("softCurrencyAmountExpression", string.Empty),
                crate.GetFloat("hardCurrencyChance", 0f),
                crate.GetString("hardCurrencyAmountExpression", string.Empty),
                crate.GetFloat("boostChance", 0f),
                crate.GetString("boostAmountExpression", string.Empty),
                boosts,
                crate.GetInt("totalCards", 0),
                crate.GetInt("guaranteedRares", 0),
                crate.GetInt("guaranteedEpics", 0),
                crate.GetFloat("bonusRareChance", 0f),
                crate.GetFloat("bonusEpicChance", 0f),
                prizes,
                crate.GetInt("openingDuration", 0),
                crate.GetBool("usePlayerSeriesToGenerate", true));

            if (!string.IsNullOrEmpty(newCrate.GUID))
            {
                m_crates[newCrate.GUID] = newCrate;
            }
        }
    }

    public Crate GetCrate(string guid)
    {
        Crate crate;
        return !string.IsNullOrEmpty(guid) && m_crates.TryGetValue(guid, out crate) ? crate : null;
    }

    #endregion Content
    #region Records

    /// <summary>
    /// Replaces the crate slots with the records of a sync or round-up answer ("crateRecords", "raceCratePoints").
    /// </summary>
    public void SetRecordsFromServer(object response)
    {
        ResponseHelper helper = new ResponseHelper(response as IDictionary<string, object>);

        if (helper.ContainsKey(k_crateRecordsKey))
        {
            CrateRecord localFTUECrate = m_records.FirstOrDefault(record => record.Id == null);
            m_records = ParseRecords(helper);

            if (localFTUECrate != null && GetCrateRecordInSlot(localFTUECrate.Slot) == null)
            {
                m_records.Add(localFTUECrate);
            }
        }

        if (helper.ContainsKey(k_raceCratePointsKey))
        {
            m_raceCratePoints = helper.GetFloat(k_raceCratePointsKey, 0f);
        }
    }

    public void SetCrateRecordFromServerRecord(object serverRecord)
    {
        IDictionary<string, object> data = serverRecord as IDictionary<string, object>;
        if (data == null)
        {
            return;
        }

        CrateRecord record = CrateRecord.FromServer(data);
        m_records.RemoveAll(existing => existing.Id == record.Id || existing.Slot == record.Slot);
        m_records.Add(record);
    }

    /// <summary>
    /// The crates of an answer that the player did not hold before it.
    /// </summary>
    public CrateRecord[] GetDiffCratesFromResponse(object response)
    {
        ResponseHelper helper = new ResponseHelper(response as IDictionary<string, object>);
        return ParseRecords(helper).Where(record => !m_records.Any(existing => existing.Id == record.Id)).ToArray();
    }

    public void UpdateFreeCrateTimeFromServer(string freeCrateClaimTime)
    {
        if (string.IsNullOrEmpty(freeCrateClaimTime))
        {
            return;
        }

        m_nextFreeCrateDate = DateTime.SpecifyKind(TimeUtils.ParseJavaScriptISODateTimeString(freeCrateClaimTime), DateTimeKind.Utc).ToLocalTime();
    }

    public CrateRecord GetCrateRecordInSlot(int slot)
    {
        return m_records.FirstOrDefault(record => record.Slot == slot);
    }

    public CrateRecord GetUnlockingCrateRecord()
    {
        return m_records.FirstOrDefault(record => record.IsUnlocking);
    }

    /// <summary>
    /// Puts the tutorial crate in the first free slot, unless the player already holds one.
    /// </summary>
    public void AddFTUECrate()
    {
        if (m_records.Any(record => record.IsFTUECrate))
        {
            return;
        }

        Crate ftueCrate = m_crates.Values.FirstOrDefault(crate => crate.CrateType == Crate.Type.FTUE);
        if (ftueCrate == null)
        {
            Debug.LogWarning("[CrateManager] - No FTUE crate in the content");
            return;
        }

        for (int slot = 0; slot < k_numSlots; slot++)
        {
            if (GetCrateRecordInSlot(slot) == null)
            {
                m_records.Add(new CrateRecord(null, ftueCrate.GUID, slot, null));
                return;
            }
        }
    }

    private List<CrateRecord> ParseRecords(ResponseHelper helper)
    {
        return helper.GetList<IDictionary<string, object>>(k_crateRecordsKey).Select(CrateRecord.FromServer).ToList();
    }

    #endregion Records
    #region Unlocking and opening

    public void UnlockCrate(CrateRecord record)
    {
        if (record == null || record.IsUnlocking || record.Unlocked)
        {
            return;
        }

        if (record.Id == null)
        {
            record.StartUnlocking();
            return;
        }

        BackendAPI.UnlockCrate(record.Id, response =>
        {
            ResponseHelper helper = new ResponseHelper(response);
            if (helper.ContainsKey("crateRecord"))
            {
                SetCrateRecordFromServerRecord(helper.GetDictionary("crateRecord"));
            }
            else
            {
                SetRecordsFromServer(response);
            }
        });
    }

    public void OpenCrate(CrateRecord record, bool usePremium = false)
    {
        if (record == null)
        {
            return;
        }

        BackendAPI.OpenCrate(record.CrateID, record.Id, usePremium, response =>
        {
            m_records.Remove(record);
            SetRecordsFromServer(response);
            OpenCrateRewardsFromServerResponse(record.CrateID, usePremium ? "Rush" : "Slot", response);
        });
    }

    public void OpenFreeCrate(Action onComplete)
    {
        BackendAPI.OpenFreeCrate(response =>
        {
            OpenCrateRewardsFromServerResponse(new ResponseHelper(response).GetString(k_crateIdKey, string.Empty), "FreeCrate", response);
            onComplete?.Invoke();
        });
    }

    public void OpenRaceCrate(Action onComplete)
    {
        BackendAPI.OpenRaceCrate(response =>
        {
            SetRecordsFromServer(response);
            OpenCrateRewardsFromServerResponse(new ResponseHelper(response).GetString(k_crateIdKey, string.Empty), "RaceCrate", response);
            onComplete?.Invoke();
        });
    }

    /// <summary>
    /// Shows the rewards ("rewards") of an opened crate. The cards and currencies they give arrive in the same
    /// answer ("cardRecords", "user") and are applied when it is received.
    /// </summary>
    public void OpenCrateRewardsFromServerResponse(string crateId, string source, object response)
    {
        ResponseHelper helper = new ResponseHelper(response as IDictionary<string, object>);
        CrateReward[] rewards = helper.GetList<IDictionary<string, object>>(k_rewardsKey).Select(CrateReward.FromServer).ToArray();

        if (rewards.Length == 0)
        {
            Debug.LogWarning("[CrateManager] - Opened crate '" + crateId + "' without rewards");
            return;
        }

        Crate crate = GetCrate(crateId);
        if (crate == null)
        {
            crate = GetCrate(helper.GetString(k_crateIdKey, string.Empty));
        }

        EventRouter.Global.RouteEvent(F1EventCode.InventoryChanged);
        ZalnoviaScreenManager.OpenPopup(PopupNames.OpenCratePopup, new UIOpenCratePopup.Data(crate, rewards, source));
    }

    #endregion Unlocking and opening
}
