// Stands in for the game backend: the endpoints and the game's rules on the player's state (accounts, store, cards, crates, ads, FTUE, matches).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Zalnovia.Backend
{
    public partial class BackendServer
    {
        private const int k_rewardSoft = 0;
        private const int k_rewardHard = 1;
        private const int k_rewardCarPart = 2;
        private const int k_rewardDriver = 3;
        private const int k_rewardBoost = 4;
        private const int k_flagStarted = 1;
        private const int k_flagCompleted = 2;
        private const string k_starterCardsFlag = "StarterCards";

        private JObject Economy { get { return (JObject)m_content["economy"]; } }

        private void RegisterRoutes()
        {
            Route("reg/factory", Register);
            Route("api/game/register", r => new JObject { ["loginToken"] = IssueToken(r.Player, "login") }, "register");
            Route("api/game/login_v2", Login, "register", "login", "access");
            Route("api/game/associate", Associate, "access");
            Route("api/refresh", r => new JObject { ["accessToken"] = IssueToken(r.Player, "access") }, "refresh");
            Route("api/user/timesync", r => new JObject(), "access");
            Route("api/game/sync", Sync, "access");
            Route("api/content/latest", r => LatestContent(), "access");
            Route("api/content/storecontent", StoreContent, "access");
            Route("api/game/purchasestoreentry", Purchase, "access");
            Route("api/content/unlockcrate", UnlockCrate, "access");
            Route("api/game/opencrate", OpenCrate, "access");
            Route("api/game/openracecrate", OpenRaceCrate, "access");
            Route("api/game/claimratingreward", ClaimRatingReward, "access");
            Route("api/game/upgradecard", UpgradeCard, "access");
            Route("api/user/adprogress", r => AdProgress(r.Player, true), "access");
            Route("api/game/claimad", ClaimAd, "access");
            Route("api/user/setftueflag", SetFtueFlag, "access");
            Route("api/game/claimstartercards", ClaimStarterCards, "access");
            Route("api/game/startftuematch", StartFtueMatch, "access");
            Route("api/game/endftuematch", EndFtueMatch, "access");
            Route("api/game/matchmake", Matchmake, "access");
            Route("api/game/raceroundup", RaceRoundUp, "access");
            Route("api/cloudsave/load/savegame/mainsave", r => new JObject { ["data"] = r.Player.SaveGame }, "access");
            Route("api/cloudsave/save/savegame/mainsave", r => { r.Player.SaveGame = r.Raw; return new JObject(); }, "access");
            Route("service/api/game/startmatch", r => { ServiceMatch(r).Started = true; return new JObject(); }, "service");
            Route("service/api/game/endmatch", EndMatch, "service");
            Route("service/api/game/match", MatchPlayers, "service");
            Route("debug/api/user/updatestats", DebugUpdateStats, "access");
            Route("debug/api/user/adprogress", DebugAdProgress, "access");
            Route("debug/api/content/addcrate", DebugAddCrate, "access");
            Route("debug/api/content/addcard", DebugAddCard, "access");
            Route("debug/api/content/crates/setuserfreecrates", DebugSetFreeCrates, "access");
        }

        // ---- Accounts

        private JObject Register(BackendRequest request)
        {
            string deviceId = (string)request.Body["deviceId"];
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new BackendError(400, "deviceId is required");
            }
            if (!string.IsNullOrEmpty(MinAppVersion) && Version.Parse((string)request.Body["appVersion"]) < Version.Parse(MinAppVersion))
            {
                throw new BackendError(426, "Upgrade required: app version " + request.Body["appVersion"] + " is older than " + MinAppVersion);
            }
            string userId;
            PlayerState player = m_state.Devices.TryGetValue(deviceId, out userId) ? m_state.Players[userId] : CreatePlayer(deviceId);
            return new JObject { ["registrationToken"] = IssueToken(player, "register") };
        }

        private PlayerState CreatePlayer(string deviceId)
        {
            PlayerState player = new PlayerState();
            player.Id = Guid.NewGuid().ToString();
            player.DeviceId = deviceId;
            player.SoftCurrency = (int)Economy["startSoftCurrency"];
            player.HardCurrency = (int)Economy["startHardCurrency"];
            player.NextFreeCrate = DateTime.UtcNow;
            foreach (JToken card in Economy["startingCards"])
            {
                AddCard(player, (string)card["cardId"], (int)card["amount"]);
            }
            foreach (JToken boost in Economy["startingBoosts"])
            {
                player.Boosts[(string)boost["cardId"]] = (int)boost["amount"];
            }
            m_state.Players[player.Id] = player;
            m_state.Devices[deviceId] = player.Id;
            return player;
        }

        private JObject Login(BackendRequest request)
        {
            PlayerState player = request.Player;
            string social = SocialKey(request.Body);
            string mapped;
            if (social != null && m_state.SocialAccounts.TryGetValue(social, out mapped))
            {
                player = m_state.Players[mapped];
            }
            request.Player = player;
            JObject answer = new JObject
            {
                ["accessToken"] = IssueToken(player, "access"),
                ["serverTime"] = FormatTime(DateTime.UtcNow),
                ["user"] = UserJson(player),
                ["freeCrateClaimTime"] = FormatTime(player.NextFreeCrate)
            };
            return answer;
        }

        private JObject Associate(BackendRequest request)
        {
            string social = SocialKey(request.Body);
            if (social == null)
            {
                throw new BackendError(400, "socialType and socialAccessToken are required");
            }
            string mapped;
            if (m_state.SocialAccounts.TryGetValue(social, out mapped) && mapped != request.Player.Id)
            {
                throw new BackendError(400, "Social mapping already exists");
            }
            m_state.SocialAccounts[social] = request.Player.Id;
            string type = (string)request.Body["socialType"];
            if (!request.Player.SocialTypes.Contains(type))
            {
                request.Player.SocialTypes.Add(type);
            }
            return new JObject { ["accessToken"] = IssueToken(request.Player, "access") };
        }

        private static string SocialKey(JObject body)
        {
            string type = (string)body["socialType"];
            string token = (string)body["socialAccessToken"];
            return string.IsNullOrEmpty(type) || string.IsNullOrEmpty(token) ? null : type + ":" + token;
        }

        private JObject UserJson(PlayerState player)
        {
            JObject user = new JObject
            {
                ["id"] = player.Id,
                ["softCurrency"] = player.SoftCurrency,
                ["hardCurrency"] = player.HardCurrency,
                ["currentLeague"] = player.CurrentLeague,
                ["currentSeries"] = player.CurrentSeries,
                ["racePoints"] = player.RacePoints,
                ["raceCratePoints"] = player.RaceCratePoints,
                ["ratingRewardClaimed"] = player.RatingRewardClaimed
            };
            foreach (KeyValuePair<int, int> flags in player.SeriesFlags)
            {
                user["seriesFlags" + flags.Key] = flags.Value;
            }
            return user;
        }

        // ---- Content and state

        private JObject LatestContent()
        {
            JObject content = new JObject { ["globalhash"] = m_globalHash };
            foreach (string key in new[] { "drivers", "carparts", "boosts", "crates", "series", "economy" })
            {
                content[key] = m_content[key].DeepClone();
            }
            return content;
        }

        private JObject Sync(BackendRequest request)
        {
            if (!string.IsNullOrEmpty(request.HashVersion) && request.HashVersion != m_globalHash)
            {
                throw new BackendError(406, "Stale content");
            }
            PlayerState player = request.Player;
            JArray drivers = new JArray();
            JArray carparts = new JArray();
            foreach (KeyValuePair<string, CardState> card in player.Cards)
            {
                (CardDefinition(card.Key)["driverStatsPerLevel"] != null ? drivers : carparts).Add(CardJson(card.Key, card.Value));
            }
            JObject answer = new JObject
            {
                ["deck"] = new JObject { ["carparts"] = carparts, ["drivers"] = drivers, ["boosts"] = BoostRecords(player) },
                ["ftueProgress"] = FtueProgress(player)
            };
            return CrateAnswer(player, answer);
        }

        private JObject CardDefinition(string cardId)
        {
            JObject card = m_content["drivers"].Concat(m_content["carparts"]).Cast<JObject>().FirstOrDefault(c => (string)c["id"] == cardId);
            if (card == null)
            {
                throw new BackendError(404, "No card " + cardId);
            }
            return card;
        }

        private static JArray LevelStats(JObject card)
        {
            return (JArray)(card["driverStatsPerLevel"] ?? card["carPartStatsPerLevel"]);
        }

        private JObject CardJson(string cardId, CardState card)
        {
            return new JObject { ["cardId"] = cardId, ["level"] = card.Level, ["amount"] = card.Amount };
        }

        private JArray BoostRecords(PlayerState player)
        {
            return new JArray(player.Boosts.Select(b => new JObject { ["cardId"] = b.Key, ["amount"] = b.Value }));
        }

        private void AddCard(PlayerState player, string cardId, int amount)
        {
            if (m_content["boosts"].Any(b => (string)b["id"] == cardId))
            {
                player.Boosts[cardId] = player.Boosts.GetValueOrDefault(cardId) + amount;
                return;
            }
            CardDefinition(cardId);
            CardState card;
            if (!player.Cards.TryGetValue(cardId, out card))
            {
                player.Cards[cardId] = card = new CardState();
            }
            card.Amount += amount;
        }

        private JArray CardRecords(PlayerState player, IEnumerable<string> cardIds)
        {
            JArray records = new JArray();
            foreach (string cardId in cardIds.Distinct())
            {
                CardState card;
                records.Add(player.Cards.TryGetValue(cardId, out card) ? CardJson(cardId, card) : new JObject { ["cardId"] = cardId, ["amount"] = player.Boosts.GetValueOrDefault(cardId) });
            }
            return records;
        }

        private static void Pay(PlayerState player, string currencyType, int price)
        {
            if (currencyType == "SoftCurrency")
            {
                if (player.SoftCurrency < price)
                {
                    throw new BackendError(409, "Not enough softCurrency");
                }
                player.SoftCurrency -= price;
            }
            else if (currencyType == "HardCurrency")
            {
                if (player.HardCurrency < price)
                {
                    throw new BackendError(409, "Not enough hardCurrency");
                }
                player.HardCurrency -= price;
            }
            else
            {
                throw new BackendError(400, "Unknown currencyType " + currencyType);
            }
        }

        private JObject UpgradeCard(BackendRequest request)
        {
            string cardId = (string)request.Body["cardId"];
            JArray levels = LevelStats(CardDefinition(cardId));
            CardState card;
            if (!request.Player.Cards.TryGetValue(cardId, out card))
            {
                throw new BackendError(409, "Card not owned");
            }
            if (card.Level >= levels.Count - 1)
            {
                throw new BackendError(409, "Card at max level");
            }
            int cards = (int)levels[card.Level]["cardsToUpgrade"];
            if (card.Amount < cards)
            {
                throw new BackendError(409, "Not enough cards");
            }
            Pay(request.Player, "SoftCurrency", (int)levels[card.Level]["softCurrencyToUpgrade"]);
            card.Amount -= cards;
            card.Level++;
            return new JObject { ["card"] = CardJson(cardId, card) };
        }

        // ---- Store

        private JObject StoreContent(BackendRequest request)
        {
            long day = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 86400;
            return new JObject
            {
                ["entries"] = new JArray(StoreEntries(request.Player)),
                ["refreshTime"] = FormatTime(DateTimeOffset.FromUnixTimeSeconds((day + 1) * 86400).UtcDateTime)
            };
        }

        // The fixed entries of the data file, then the day's card offers, drawn for this player from the cards of the series open to them.
        private List<JObject> StoreEntries(PlayerState player)
        {
            long day = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 86400;
            if (player.StoreDay != day)
            {
                player.StoreDay = day;
                player.StorePurchases.Clear();
            }
            List<JObject> entries = m_content["store"]["entries"].Select(e => (JObject)e.DeepClone()).ToList();
            JObject daily = (JObject)m_content["store"]["dailyCards"];
            List<JObject> cards = m_content["drivers"].Concat(m_content["carparts"]).Cast<JObject>()
                .Where(c => (int)c["rarity"] > 0 && (int)c["series"] <= player.CurrentSeries + 1).ToList();
            Random draw = new Random(BitConverter.ToInt32(MD5.HashData(Encoding.UTF8.GetBytes(player.Id + ":" + day)), 0));
            foreach (JObject card in cards.OrderBy(c => draw.Next()).Take((int)daily["count"]))
            {
                int rarity = (int)card["rarity"];
                entries.Add(new JObject
                {
                    ["id"] = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(player.Id + ":" + day + ":" + card["id"]))).ToString(),
                    ["itemId"] = card["id"],
                    ["type"] = card["driverStatsPerLevel"] != null ? 3 : 4,
                    ["amount"] = 1,
                    ["price"] = daily["prices"][rarity],
                    ["currencyType"] = "SoftCurrency",
                    ["iapId"] = "",
                    ["displayName"] = card["name"],
                    ["displayIcon"] = card["icon"] ?? "",
                    ["tag"] = "",
                    ["maxAmount"] = daily["maxAmounts"][rarity],
                    ["currencyPercentageDiscount"] = 0,
                    ["cardRarity"] = rarity
                });
            }
            foreach (JObject entry in entries)
            {
                if ((int)entry["maxAmount"] == 0)
                {
                    entry.Remove("maxAmount");
                }
                entry["numberPurchased"] = player.StorePurchases.GetValueOrDefault((string)entry["id"]);
            }
            return entries;
        }

        private JObject Purchase(BackendRequest request)
        {
            PlayerState player = request.Player;
            string entryId = (string)request.Body["storeEntryId"];
            JObject entry = StoreEntries(player).FirstOrDefault(e => (string)e["id"] == entryId);
            if (entry == null)
            {
                throw new BackendError(404, "No store entry " + entryId);
            }
            int maxAmount = (int?)entry["maxAmount"] ?? 0;
            if (maxAmount > 0 && (int)entry["numberPurchased"] >= maxAmount)
            {
                throw new BackendError(409, "Sold out");
            }
            if ((string)entry["currencyType"] == "RealMoney")
            {
                CheckReceipt(request, entry);
            }
            else
            {
                Pay(player, (string)entry["currencyType"], (int)entry["price"]);
            }
            player.StorePurchases[entryId] = (int)entry["numberPurchased"] + 1;
            entry["numberPurchased"] = player.StorePurchases[entryId];

            JObject answer = new JObject { ["storeEntry"] = entry };
            int amount = (int)entry["amount"];
            switch ((int)entry["type"])
            {
                case 0:
                    player.SoftCurrency += amount;
                    break;
                case 1:
                    player.HardCurrency += amount;
                    break;
                case 5:
                    answer["crateId"] = entry["itemId"];
                    GrantRewards(player, RollCrate(player, (string)entry["itemId"]), answer);
                    break;
                default:
                    AddCard(player, (string)entry["itemId"], amount);
                    answer["cardRecords"] = CardRecords(player, new[] { (string)entry["itemId"] });
                    break;
            }
            return answer;
        }

        // No store can be asked here: a receipt is taken when it is a completed purchase of this entry's product that was not used before.
        private void CheckReceipt(BackendRequest request, JObject entry)
        {
            JToken data = request.Body["receiptData"];
            JObject receipt = data is JObject ? (JObject)data : data != null && ((string)data).TrimStart().StartsWith("{") ? JObject.Parse((string)data) : null;
            string orderId = (string)receipt?["orderId"];
            if ((string)request.Body["receiptType"] != "googleplay" || receipt == null || (string)receipt["productId"] != (string)entry["iapId"]
                || (int?)receipt["purchaseState"] != 0 || string.IsNullOrEmpty(orderId) || m_state.Receipts.Contains(orderId))
            {
                throw new BackendError(409, "Receipt refused");
            }
            m_state.Receipts.Add(orderId);
        }

        // ---- Crates

        private JObject CrateDefinition(string crateId)
        {
            JObject crate = m_content["crates"].Cast<JObject>().FirstOrDefault(c => (string)c["id"] == crateId);
            if (crate == null)
            {
                throw new BackendError(404, "No crate " + crateId);
            }
            return crate;
        }

        // The rewards of one crate, from its content entry: guaranteed prizes, currencies and a boost by chance, then its cards in stacks.
        private List<JObject> RollCrate(PlayerState player, string crateId)
        {
            JObject crate = CrateDefinition(crateId);
            int series = (bool)crate["usePlayerSeriesToGenerate"] ? player.CurrentSeries + 1 : (int)crate["series"];
            List<JObject> rewards = crate["guaranteedPrizes"].Select(p => (JObject)p.DeepClone()).ToList();
            if (m_random.NextDouble() < (double)crate["softCurrencyChance"])
            {
                rewards.Add(Reward(k_rewardSoft, "", Evaluate((string)crate["softCurrencyAmountExpression"], series)));
            }
            if (m_random.NextDouble() < (double)crate["hardCurrencyChance"])
            {
                rewards.Add(Reward(k_rewardHard, "", Evaluate((string)crate["hardCurrencyAmountExpression"], series)));
            }
            JArray boosts = (JArray)crate["possibleBoosts"];
            if (boosts.Count > 0 && m_random.NextDouble() < (double)crate["boostChance"])
            {
                rewards.Add(Reward(k_rewardBoost, (string)boosts[m_random.Next(boosts.Count)], Evaluate((string)crate["boostAmountExpression"], series)));
            }

            List<int> rarities = new List<int>();
            rarities.AddRange(Enumerable.Repeat(3, (int)crate["guaranteedEpics"]));
            rarities.AddRange(Enumerable.Repeat(2, (int)crate["guaranteedRares"]));
            while (rarities.Count < Math.Max(1, (int)crate["numberOfPrizes"] - rewards.Count))
            {
                rarities.Add(1);
            }
            int totalCards = (int)crate["totalCards"];
            for (int i = 0; i < rarities.Count && totalCards > 0; i++)
            {
                int amount = totalCards / rarities.Count + (i < totalCards % rarities.Count ? 1 : 0);
                AddCardReward(rewards, series, rarities[i], amount);
            }
            if (totalCards > 0 && m_random.NextDouble() < (double)crate["bonusRareChance"])
            {
                AddCardReward(rewards, series, 2, 1);
            }
            if (totalCards > 0 && m_random.NextDouble() < (double)crate["bonusEpicChance"])
            {
                AddCardReward(rewards, series, 3, 1);
            }
            return rewards.Where(r => (int)r["amount"] > 0).ToList();
        }

        private void AddCardReward(List<JObject> rewards, int series, int rarity, int amount)
        {
            List<JObject> pool = new List<JObject>();
            for (int r = rarity; r > 0 && pool.Count == 0; r--)
            {
                pool = m_content["drivers"].Concat(m_content["carparts"]).Cast<JObject>().Where(c => (int)c["rarity"] == r && (int)c["series"] <= series).ToList();
            }
            if (pool.Count > 0 && amount > 0)
            {
                JObject card = pool[m_random.Next(pool.Count)];
                rewards.Add(Reward(card["driverStatsPerLevel"] != null ? k_rewardDriver : k_rewardCarPart, (string)card["id"], amount));
            }
        }

        private static JObject Reward(int type, string itemGuid, int amount)
        {
            return new JObject { ["type"] = type, ["itemGuid"] = itemGuid, ["amount"] = amount };
        }

        // An amount expression of the data file: arithmetic on the variable "series".
        private static int Evaluate(string expression, int series)
        {
            return Convert.ToInt32(new DataTable().Compute(expression.Replace("series", series.ToString()), null));
        }

        private void GrantRewards(PlayerState player, List<JObject> rewards, JObject answer)
        {
            List<string> cards = new List<string>();
            foreach (JObject reward in rewards)
            {
                int amount = (int)reward["amount"];
                switch ((int)reward["type"])
                {
                    case k_rewardSoft:
                        player.SoftCurrency += amount;
                        break;
                    case k_rewardHard:
                        player.HardCurrency += amount;
                        break;
                    default:
                        AddCard(player, (string)reward["itemGuid"], amount);
                        cards.Add((string)reward["itemGuid"]);
                        break;
                }
            }
            answer["rewards"] = new JArray(rewards);
            answer["cardRecords"] = CardRecords(player, cards);
        }

        private JObject CrateRecordJson(CrateRecordState record)
        {
            return new JObject
            {
                ["id"] = record.Id,
                ["crateId"] = record.CrateId,
                ["slot"] = record.Slot,
                ["unlockTime"] = record.UnlockTime.HasValue ? FormatTime(record.UnlockTime.Value) : null
            };
        }

        private JObject CrateAnswer(PlayerState player, JObject answer)
        {
            answer["crateRecords"] = new JArray(player.Crates.Select(CrateRecordJson));
            answer["freeCrateClaimTime"] = FormatTime(player.NextFreeCrate);
            answer["raceCratePoints"] = player.RaceCratePoints;
            return answer;
        }

        private CrateRecordState AddCrate(PlayerState player, string crateId)
        {
            CrateDefinition(crateId);
            int slot = Enumerable.Range(0, (int)Economy["crateSlots"]).FirstOrDefault(s => player.Crates.All(c => c.Slot != s), -1);
            if (slot < 0)
            {
                return null;
            }
            CrateRecordState record = new CrateRecordState { Id = Guid.NewGuid().ToString(), CrateId = crateId, Slot = slot };
            player.Crates.Add(record);
            return record;
        }

        private CrateRecordState FindCrateRecord(PlayerState player, string recordId)
        {
            CrateRecordState record = player.Crates.FirstOrDefault(c => c.Id == recordId);
            if (record == null)
            {
                throw new BackendError(404, "No crate record " + recordId);
            }
            return record;
        }

        private JObject UnlockCrate(BackendRequest request)
        {
            CrateRecordState record = FindCrateRecord(request.Player, (string)request.Body["crateRecordId"]);
            if (record.UnlockTime.HasValue)
            {
                throw new BackendError(409, "Crate already unlocking");
            }
            if (request.Player.Crates.Any(c => c.UnlockTime > DateTime.UtcNow))
            {
                throw new BackendError(409, "Another crate is unlocking");
            }
            record.UnlockTime = DateTime.UtcNow.AddSeconds((int)CrateDefinition(record.CrateId)["openingDuration"]);
            return CrateAnswer(request.Player, new JObject { ["crateRecord"] = CrateRecordJson(record) });
        }

        // Free crates build up one per interval, at most maxFreeCrates: the first at NextFreeCrate (the answers' "freeCrateClaimTime").
        private int FreeCratesAvailable(PlayerState player)
        {
            double intervals = (DateTime.UtcNow - player.NextFreeCrate).TotalSeconds / (int)Economy["freeCrateIntervalSeconds"];
            return intervals < 0 ? 0 : (int)Math.Min((int)Economy["maxFreeCrates"], 1 + Math.Floor(intervals));
        }

        private JObject OpenCrate(BackendRequest request)
        {
            PlayerState player = request.Player;
            JObject answer = new JObject();
            string recordId = (string)request.Body["recordId"];
            if (string.IsNullOrEmpty(recordId))
            {
                if (FreeCratesAvailable(player) < 1)
                {
                    throw new BackendError(409, "No free crate available");
                }
                int interval = (int)Economy["freeCrateIntervalSeconds"];
                DateTime earliest = DateTime.UtcNow.AddSeconds(-interval * ((int)Economy["maxFreeCrates"] - 1));
                player.NextFreeCrate = (player.NextFreeCrate > earliest ? player.NextFreeCrate : earliest).AddSeconds(interval);
                answer["crateId"] = Economy["freeCrateId"];
                GrantRewards(player, RollCrate(player, (string)Economy["freeCrateId"]), answer);
                return CrateAnswer(player, answer);
            }

            CrateRecordState record = FindCrateRecord(player, recordId);
            DateTime unlockTime = record.UnlockTime ?? DateTime.UtcNow.AddSeconds((int)CrateDefinition(record.CrateId)["openingDuration"]);
            if (unlockTime > DateTime.UtcNow)
            {
                if ((bool?)request.Body["usePremium"] != true)
                {
                    throw new BackendError(409, "Crate is locked");
                }
                Pay(player, "HardCurrency", (int)Math.Max(1, Math.Ceiling((unlockTime - DateTime.UtcNow).TotalSeconds / (int)Economy["rushSecondsPerPremium"])));
            }
            player.Crates.Remove(record);
            answer["crateId"] = record.CrateId;
            GrantRewards(player, RollCrate(player, record.CrateId), answer);
            return CrateAnswer(player, answer);
        }

        // The tutorial crate comes with the training race's round-up: the first round-up while the starter cards are unclaimed (the tutorial claims them once it is opened)
        private JObject RaceRoundUp(BackendRequest request)
        {
            PlayerState player = request.Player;
            string ftueCrateId = (string)Economy["ftueCrateId"];
            if (player.FtueFlags.GetValueOrDefault(k_starterCardsFlag) != k_flagCompleted && player.Crates.All(c => c.CrateId != ftueCrateId))
            {
                AddCrate(player, ftueCrateId);
            }
            return CrateAnswer(player, new JObject { ["boosts"] = new JObject { ["boosts"] = BoostRecords(player) } });
        }

        private JObject OpenRaceCrate(BackendRequest request)
        {
            int required = (int)Economy["raceCratePointsNeeded"];
            if (request.Player.RaceCratePoints < required)
            {
                throw new BackendError(409, "Race crate not earned");
            }
            request.Player.RaceCratePoints -= required;
            JObject answer = new JObject { ["crateId"] = Economy["raceCrateId"] };
            GrantRewards(request.Player, RollCrate(request.Player, (string)Economy["raceCrateId"]), answer);
            return CrateAnswer(request.Player, answer);
        }

        private JObject ClaimRatingReward(BackendRequest request)
        {
            if (request.Player.RatingRewardClaimed)
            {
                throw new BackendError(409, "Rating reward already claimed");
            }
            request.Player.RatingRewardClaimed = true;
            request.Player.HardCurrency += (int)Economy["ratingRewardHardCurrency"];
            return new JObject();
        }

        // ---- Rewarded ads: one stage reward per ad, the count starts again each capPeriod.

        private JObject AdProgress(PlayerState player, bool withConfig)
        {
            JObject ads = (JObject)m_content["ads"];
            long period = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / (int)ads["capPeriod"];
            if (player.AdPeriod != period)
            {
                player.AdPeriod = period;
                player.AdsWatched = 0;
                player.FirstAdWatchedInPeriod = null;
            }
            JObject answer = new JObject
            {
                ["adRewardProgress"] = new JObject
                {
                    ["userId"] = player.Id,
                    ["numAdsWatched"] = player.AdsWatched,
                    ["lastAdWatched"] = player.LastAdWatched.HasValue ? FormatTime(player.LastAdWatched.Value) : null,
                    ["firstAdWatchedInPeriod"] = player.FirstAdWatchedInPeriod.HasValue ? FormatTime(player.FirstAdWatchedInPeriod.Value) : null,
                    ["gameAdState"] = new JObject()
                }
            };
            if (withConfig)
            {
                answer["adRewardConfig"] = new JObject { ["capPeriod"] = ads["capPeriod"], ["gameConfig"] = new JObject { ["stageRewards"] = ads["stageRewards"].DeepClone() } };
            }
            return answer;
        }

        private JObject ClaimAd(BackendRequest request)
        {
            PlayerState player = request.Player;
            AdProgress(player, false);
            JArray stages = (JArray)m_content["ads"]["stageRewards"];
            if (player.AdsWatched >= stages.Count)
            {
                throw new BackendError(409, "Ad cap reached");
            }
            JToken stage = stages[player.AdsWatched];
            JObject answer = new JObject();
            switch ((int)stage["type"])
            {
                case 0:
                    GrantRewards(player, new List<JObject> { Reward(k_rewardSoft, "", (int)stage["amount"]) }, answer);
                    break;
                case 1:
                    GrantRewards(player, new List<JObject> { Reward(k_rewardHard, "", (int)stage["amount"]) }, answer);
                    break;
                default:
                    GrantRewards(player, RollCrate(player, (string)stage["itemGUID"]), answer);
                    break;
            }
            player.AdsWatched++;
            player.LastAdWatched = DateTime.UtcNow;
            player.FirstAdWatchedInPeriod = player.FirstAdWatchedInPeriod ?? player.LastAdWatched;
            answer.Merge(AdProgress(player, false));
            return answer;
        }

        // ---- FTUE

        private JObject FtueProgress(PlayerState player)
        {
            return new JObject { ["ftueFlags"] = JObject.FromObject(player.FtueFlags) };
        }

        private void SetFlag(PlayerState player, string name, int state)
        {
            player.FtueFlags[name] = Math.Max(state, player.FtueFlags.GetValueOrDefault(name));
        }

        private JObject SetFtueFlag(BackendRequest request)
        {
            string state = (string)request.Body["flagState"];
            if (state != "Started" && state != "Completed")
            {
                throw new BackendError(400, "Unknown flagState " + state);
            }
            SetFlag(request.Player, (string)request.Body["flagName"], state == "Started" ? k_flagStarted : k_flagCompleted);
            return new JObject { ["ftueProgress"] = FtueProgress(request.Player) };
        }

        private JObject ClaimStarterCards(BackendRequest request)
        {
            PlayerState player = request.Player;
            if (player.FtueFlags.GetValueOrDefault(k_starterCardsFlag) == k_flagCompleted)
            {
                throw new BackendError(409, "Starter cards already claimed");
            }
            List<string> cards = new List<string>();
            foreach (JToken card in Economy["starterCards"])
            {
                AddCard(player, (string)card["cardId"], (int)card["amount"]);
                cards.Add((string)card["cardId"]);
            }
            SetFlag(player, k_starterCardsFlag, k_flagCompleted);
            return new JObject { ["cardRecords"] = CardRecords(player, cards), ["ftueProgress"] = FtueProgress(player) };
        }

        private static string FtueRaceFlag(BackendRequest request)
        {
            string flag = (string)request.Body["ftueFlag"];
            if (flag != "EasyRace1Reward" && flag != "EasyRace2Reward")
            {
                throw new BackendError(400, "Unknown ftueFlag " + flag);
            }
            return flag;
        }

        private JObject StartFtueMatch(BackendRequest request)
        {
            string flag = FtueRaceFlag(request);
            if (request.Player.FtueFlags.GetValueOrDefault(flag) == k_flagCompleted)
            {
                throw new BackendError(409, flag + " already completed");
            }
            SetFlag(request.Player, flag, k_flagStarted);
            return new JObject { ["ftueProgress"] = FtueProgress(request.Player) };
        }

        private JObject EndFtueMatch(BackendRequest request)
        {
            PlayerState player = request.Player;
            string flag = FtueRaceFlag(request);
            if (player.FtueFlags.GetValueOrDefault(flag) != k_flagStarted)
            {
                throw new BackendError(409, flag + " was not started");
            }
            SetFlag(player, flag, k_flagCompleted);
            UseBoosts(player, request.Body["boostsEquipped"], request.Body["boostsUsed"]);
            AddRaceResult(player, player.CurrentSeries, (int?)request.Body["score"] ?? 0, (bool?)request.Body["won"] ?? false);
            return CrateAnswer(player, new JObject { ["ftueProgress"] = FtueProgress(player), ["cardRecords"] = BoostRecords(player) });
        }

        // ---- Matches

        private void UseBoosts(PlayerState player, JToken equipped, JToken used)
        {
            JToken[] guids = equipped?.Where(t => t.Type != JTokenType.Null).ToArray() ?? new JToken[0];
            JToken[] counts = used?.Where(t => t.Type != JTokenType.Null).ToArray() ?? new JToken[0];
            for (int i = 0; i < guids.Length && i < counts.Length; i++)
            {
                string guid = (string)guids[i];
                if (!string.IsNullOrEmpty(guid) && player.Boosts.ContainsKey(guid))
                {
                    player.Boosts[guid] = Math.Max(0, player.Boosts[guid] - Math.Abs((int)counts[i]));
                }
            }
        }

        // A race's score goes to the race points and the race crate points; the series' flags go up by its win flags or down by its loss
        // flags (within 0..maxFlags), and open each series whose requirement they meet; a win puts the next crate of the cycle in a free slot.
        private void AddRaceResult(PlayerState player, int series, int score, bool won)
        {
            JToken seriesData = m_content["series"][series];
            player.RacePoints += score;
            player.RaceCratePoints = Math.Min(player.RaceCratePoints + score, (int)Economy["raceCratePointsNeeded"]);
            int flags = player.SeriesFlags.GetValueOrDefault(series) + (int)seriesData[won ? "trophiesGainedOnWin" : "trophiesLostOnLoss"];
            player.SeriesFlags[series] = Math.Clamp(flags, 0, (int)seriesData["maxFlags"]);
            foreach (JToken next in m_content["series"])
            {
                if (player.SeriesFlags.Values.Sum() >= (int)next["flagRequirement"])
                {
                    player.CurrentSeries = Math.Max(player.CurrentSeries, (int)next["index"]);
                }
            }
            if (!won)
            {
                return;
            }
            JArray cycle = (JArray)Economy["winCrateCycle"];
            if (AddCrate(player, (string)cycle[player.WinCrateIndex % cycle.Count]) != null)
            {
                player.WinCrateIndex++;
            }
        }

        private JObject Matchmake(BackendRequest request)
        {
            PlayerState player = request.Player;
            int series = (int?)request.Body["seriesIndex"] ?? 0;
            if (series < 0 || series > player.CurrentSeries)
            {
                throw new BackendError(409, "Series " + series + " is locked");
            }
            int wager = (int)m_content["series"][series]["wager"];
            Pay(player, "SoftCurrency", wager);
            DateTime openSince = DateTime.UtcNow.AddSeconds(-(int)Economy["matchmakingWindowSeconds"]);
            MatchState match = m_state.Matches.FirstOrDefault(m => !m.Started && m.Series == series && m.Players.Count < 2 && m.Created > openSince && !m.Players.Contains(player.Id));
            if (match == null)
            {
                match = new MatchState { SessionId = m_state.NextSessionId, Series = series, Wager = wager, Created = DateTime.UtcNow };
                m_state.NextSessionId = m_state.NextSessionId % 255 + 1;
                m_state.Matches.RemoveAll(m => m.SessionId == match.SessionId);
                m_state.Matches.Add(match);
            }
            match.Players.Add(player.Id);
            match.Loadouts.Add(LoadoutStats(player, request.Body["loadout"] as JObject));
            match.Names.Add((string)request.Body["name"]);
            int playerId = match.Players.Count - 1;
            return new JObject
            {
                ["key"] = MatchKeys.PlayerSecret(MatchKey, match.SessionId, playerId),
                ["playerId"] = playerId,
                ["sessionId"] = match.SessionId,
                ["serviceId"] = ServerId
            };
        }

        // Each card of a matchmade loadout (driver1, driver2, frontWing...) with its stats at the player's level, for the race server
        private JObject LoadoutStats(PlayerState player, JObject loadout)
        {
            JObject stats = new JObject();
            foreach (JProperty slot in loadout?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                string cardId = (string)slot.Value;
                JArray levels = LevelStats(CardDefinition(cardId));
                JObject card = (JObject)levels[Math.Min(player.Cards.GetValueOrDefault(cardId)?.Level ?? 0, levels.Count - 1)].DeepClone();
                card["id"] = cardId;
                stats[slot.Name] = card;
            }
            return stats;
        }

        // The race server's match: each player's name, loadout and the boosts they own (with their effects), and whether it still waits
        // for a second player (within the matchmaking window)
        private JObject MatchPlayers(BackendRequest request)
        {
            MatchState match = ServiceMatch(request);
            JArray players = new JArray();
            for (int slot = 0; slot < match.Players.Count; slot++)
            {
                PlayerState player = m_state.Players[match.Players[slot]];
                players.Add(new JObject
                {
                    ["name"] = slot < match.Names.Count ? match.Names[slot] : null,
                    ["loadout"] = match.Loadouts[slot],
                    ["boosts"] = new JArray(player.Boosts.Select(b => BoostRaceData(b.Key, b.Value)))
                });
            }
            bool waiting = match.Players.Count < 2 && match.Created > DateTime.UtcNow.AddSeconds(-(int)Economy["matchmakingWindowSeconds"]);
            return new JObject { ["waiting"] = waiting, ["players"] = players };
        }

        // A boost as the race server takes it: its GUID, the number owned and each effect's modifier for its tier
        private JObject BoostRaceData(string cardId, int owned)
        {
            JToken card = m_content["boosts"].First(b => (string)b["id"] == cardId);
            JObject boost = new JObject { ["Guid"] = cardId, ["Owned"] = owned };
            foreach (string effect in new[] { "Overtake", "Block", "Grip", "Speed", "Corners", "Wetness", "TyreUse", "FuelUse" })
            {
                boost[effect + "Modifier"] = (int)Economy["boostTierModifiers"][(int)card[char.ToLower(effect[0]) + effect.Substring(1) + "Tier"]] * 0.01f;
            }
            return boost;
        }

        private MatchState ServiceMatch(BackendRequest request)
        {
            MatchState match = m_state.Matches.FirstOrDefault(m => !m.Ended && MatchKeys.ServiceToken(MatchKey, m.SessionId) == request.Bearer);
            if (match == null)
            {
                throw new BackendError(401, "Unknown service token");
            }
            return match;
        }

        // The race server's report: scores and used boosts per player slot, the winning slot (-1 for none: the entry fees go back).
        // The winner takes both entry fees.
        private JObject EndMatch(BackendRequest request)
        {
            MatchState match = ServiceMatch(request);
            int winner = (int?)request.Body["winningcontrollertype"] ?? -1;
            for (int slot = 0; slot < match.Players.Count; slot++)
            {
                PlayerState player = m_state.Players[match.Players[slot]];
                UseBoosts(player, request.Body["boostsequipped"]?[slot], request.Body["boostsused"]?[slot]);
                if (winner < 0)
                {
                    player.SoftCurrency += match.Wager;
                    continue;
                }
                AddRaceResult(player, match.Series, (int?)request.Body["scores"]?[slot] ?? 0, winner == slot);
                player.SoftCurrency += winner == slot ? 2 * match.Wager : 0;
            }
            match.Ended = true;
            return new JObject();
        }

        // ---- Debug endpoints of the client's debug panel

        private JObject DebugUpdateStats(BackendRequest request)
        {
            PlayerState player = request.Player;
            JArray stats = (JArray)request.Body["stats"];
            JArray deltas = (JArray)request.Body["deltas"];
            for (int i = 0; i < stats.Count; i++)
            {
                string stat = (string)stats[i];
                int delta = (int)deltas[i];
                switch (stat)
                {
                    case "softCurrency": player.SoftCurrency = Math.Max(0, player.SoftCurrency + delta); break;
                    case "hardCurrency": player.HardCurrency = Math.Max(0, player.HardCurrency + delta); break;
                    case "currentLeague": player.CurrentLeague = delta; break;
                    case "currentSeries": player.CurrentSeries = Math.Max(0, player.CurrentSeries + delta); break;
                    case "racePoints": player.RacePoints = Math.Max(0, player.RacePoints + delta); break;
                    default:
                        if (!stat.StartsWith("seriesFlags"))
                        {
                            throw new BackendError(400, "Unknown stat " + stat);
                        }
                        player.SeriesFlags[int.Parse(stat.Substring("seriesFlags".Length))] = delta;
                        break;
                }
            }
            return new JObject();
        }

        private JObject DebugAdProgress(BackendRequest request)
        {
            AdProgress(request.Player, false);
            request.Player.AdsWatched = (int?)request.Body["adRewardProgress"]?["numAdsWatched"] ?? request.Player.AdsWatched;
            return AdProgress(request.Player, false);
        }

        private JObject DebugAddCrate(BackendRequest request)
        {
            CrateRecordState record = AddCrate(request.Player, (string)request.Body["crateId"]);
            return CrateAnswer(request.Player, new JObject { ["crateRecord"] = record != null ? CrateRecordJson(record) : null });
        }

        private JObject DebugAddCard(BackendRequest request)
        {
            string cardId = (string)request.Body["cardId"];
            AddCard(request.Player, cardId, (int?)request.Body["amount"] ?? 1);
            return new JObject { ["cardRecord"] = CardRecords(request.Player, new[] { cardId })[0] };
        }

        private JObject DebugSetFreeCrates(BackendRequest request)
        {
            int count = (int?)request.Body["crateCount"] ?? 0;
            request.Player.NextFreeCrate = DateTime.UtcNow.AddSeconds(-(int)Economy["freeCrateIntervalSeconds"] * (count > 0 ? count - 1 : -1));
            return CrateAnswer(request.Player, new JObject());
        }
    }
}
