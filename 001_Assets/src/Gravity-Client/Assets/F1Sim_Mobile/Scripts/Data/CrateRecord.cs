using System;
using System.Collections.Generic;

/// <summary>
/// A crate the player holds in one of the crate slots, locked, unlocking or unlocked.
/// </summary>
public class CrateRecord
{
    private const int k_rushSecondsPerPremium = 600;

    private DateTime? m_unlockTime;

    public CrateRecord(string id, string crateId, int slot, DateTime? unlockTime)
    {
        Id = id;
        CrateID = crateId;
        Slot = slot;
        m_unlockTime = unlockTime;
    }

    /// <summary> The server's record id (null for the tutorial crate that is only held locally). </summary>
    public string Id { get; private set; }
    public string CrateID { get; private set; }
    public int Slot { get; private set; }

    public Crate Crate { get { return CrateManager.Get.GetCrate(CrateID); } }
    public Crate.Type Type { get { return Crate != null ? Crate.CrateType : global::Crate.Type.None; } }
    public bool IsFTUECrate { get { return Type == global::Crate.Type.FTUE; } }

    public bool IsUnlocking { get { return m_unlockTime.HasValue && DateTime.Now < m_unlockTime.Value; } }
    public bool Unlocked { get { return m_unlockTime.HasValue && DateTime.Now >= m_unlockTime.Value; } }

    /// <summary> When the crate is (or would be, if unlocking started now) unlocked, in local time. </summary>
    public DateTime ExpiryDate { get { return m_unlockTime ?? DateTime.Now + FullUnlockDuration; } }

    /// <summary> The time left to unlock: the whole opening duration while still locked. </summary>
    public TimeSpan UnlockDuration
    {
        get
        {
            if (!m_unlockTime.HasValue)
            {
                return FullUnlockDuration;
            }

            TimeSpan left = m_unlockTime.Value - DateTime.Now;
            return left > TimeSpan.Zero ? left : TimeSpan.Zero;
        }
    }

    /// <summary> Premium currency to open it now: one per started ten minutes left. </summary>
    public int RushCost
    {
        get
        {
            double seconds = UnlockDuration.TotalSeconds;
            return seconds <= 0 ? 0 : Math.Max(1, (int)Math.Ceiling(seconds / k_rushSecondsPerPremium));
        }
    }

    private TimeSpan FullUnlockDuration { get { return TimeSpan.FromSeconds(Crate != null ? Crate.OpeningDuration : 0); } }

    public void StartUnlocking()
    {
        m_unlockTime = DateTime.Now + FullUnlockDuration;
    }

    public void SetUnlockTime(ZalnoviaTextPro label)
    {
        if (label != null)
        {
            label.text = TimeUtils.BuildTimeString(UnlockDuration, "d", "h", "m", "s");
        }
    }

    /// <summary>
    /// Reads a record as the backend sends it: { "id", "crateId", "slot", "unlockTime" (ISO UTC, absent or null while locked) }.
    /// </summary>
    public static CrateRecord FromServer(IDictionary<string, object> data)
    {
        ResponseHelper record = new ResponseHelper(data);
        string unlockTime = record.GetString("unlockTime", string.Empty);
        DateTime? unlock = null;

        if (!string.IsNullOrEmpty(unlockTime))
        {
            unlock = DateTime.SpecifyKind(TimeUtils.ParseJavaScriptISODateTimeString(unlockTime), DateTimeKind.Utc).ToLocalTime();
        }

        return new CrateRecord(record.GetString("id", string.Empty), record.GetString("crateId", string.Empty), record.GetInt("slot", 0), unlock);
    }
}
