// Stands in for the game backend: what it keeps per player, per match and for itself (saved to the state file when one is set).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Zalnovia.Backend
{
    public class CardState
    {
        public int Level;
        public int Amount;
    }

    public class CrateRecordState
    {
        public string Id;
        public string CrateId;
        public int Slot;
        public DateTime? UnlockTime;
    }

    public class PlayerState
    {
        public string Id;
        public string DeviceId;
        public List<string> SocialTypes = new List<string>();
        public int SoftCurrency;
        public int HardCurrency;
        public int CurrentLeague;
        public int CurrentSeries;
        public int RacePoints;
        public int RaceCratePoints;
        public int WinCrateIndex;
        public Dictionary<int, int> SeriesFlags = new Dictionary<int, int>();
        public Dictionary<string, CardState> Cards = new Dictionary<string, CardState>();
        public Dictionary<string, int> Boosts = new Dictionary<string, int>();
        public List<CrateRecordState> Crates = new List<CrateRecordState>();
        public DateTime NextFreeCrate;
        public Dictionary<string, int> FtueFlags = new Dictionary<string, int>();
        public int AdsWatched;
        public long AdPeriod;
        public DateTime? LastAdWatched;
        public DateTime? FirstAdWatchedInPeriod;
        public bool RatingRewardClaimed;
        public long StoreDay;
        public Dictionary<string, int> StorePurchases = new Dictionary<string, int>();
        public string SaveGame;
    }

    public class MatchState
    {
        public int SessionId;
        public int Series;
        public int Wager;
        public List<string> Players = new List<string>();
        public List<JObject> Loadouts = new List<JObject>();
        public List<string> Names = new List<string>();
        public DateTime Created;
        public bool Started;
        public bool Ended;
    }

    public class BackendState
    {
        public string TokenKey = Guid.NewGuid().ToString("N");
        public int NextSessionId = 1;
        public Dictionary<string, PlayerState> Players = new Dictionary<string, PlayerState>();
        public Dictionary<string, string> Devices = new Dictionary<string, string>();
        public Dictionary<string, string> SocialAccounts = new Dictionary<string, string>();
        public List<MatchState> Matches = new List<MatchState>();
        public HashSet<string> Receipts = new HashSet<string>();
    }
}
