using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;
using Zalnovia.Backend;

namespace Tests.Client
{
    /// <summary>
    /// The client's game data (cards, crates, loadouts, series) on the engine stand-in, with the data assets that ship
    /// in 001_Assets/Resources/Data and, where the job goes over the backend, the backend stand-in on loopback.
    /// </summary>
    public sealed class GameDataTests : IDisposable
    {
        private const string k_trackGuid = "5d0c6f0e-3b1a-4f7e-9c2d-8a4b6e1f2c3d";
        private const BindingFlags k_private = BindingFlags.Instance | BindingFlags.NonPublic;

        private readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "gamedata-tests-" + Guid.NewGuid().ToString("N"));
        private BackendServer m_server;

        public GameDataTests()
        {
            EngineHost.Reset();
            EngineHost.PersistentDataPath = m_dataPath;
            EllaRiaManager<Save>.Create<SaveManager>();
            EllaRiaManager<Save>.ResetLocal("save");
        }

        public void Dispose()
        {
            EngineHost.Reset();
            typeof(ZalnoviaSingleton<Game>).GetField("m_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            m_server?.Dispose();
            try { Directory.Delete(m_dataPath, true); } catch (IOException) { }
        }

        [Fact]
        public void SeriesListFindsTheShippedTrackByGuidAndByName()
        {
            SeriesList series = UnityEngine.Object.Instantiate(Resources.Load<SeriesList>("Data/SeriesList"));

            Assert.True(series.m_series.Length >= 2);
            F1TrackData track = series.GetTrackByGUID(k_trackGuid);
            Assert.NotNull(track);
            Assert.Equal("Stadium", track.PrefabName);
            Assert.Same(track, series.GetTrackByName("Stadium"));
            Assert.Null(series.GetTrackByGUID(Guid.NewGuid().ToString()));
        }

        [Fact]
        public void PlayerLoadoutSavesAndLoadsBackInTheNextSession()
        {
            CardManager cards = StartGame();
            TeamLoadout defaults = Resources.Load<TeamLoadout>("Data/Loadouts/DefaultLoadout");
            TeamLoadout player = Game.PlayeLoadout;

            // First run: the default loadout is saved, the player's is loaded from it
            defaults.Save();
            player.Load();
            Assert.True(player.Driver1.IsStarterCard);
            Assert.Equal(defaults.Data.m_engineComponent.Guid, player.GetEquippedItem(ComponentCard.CarpartType.Engine).GUID);

            DriverCard newDriver = cards.GetUniqueDrivers().First(d => d.Rarity == Rarity.Rare);
            ComponentCard newEngine = cards.GetLevelsForComponent(cards.GetUniqueComponents(ComponentCard.CarpartType.Engine).First(c => !c.IsStarterCard).GUID, ComponentCard.CarpartType.Engine)[1];
            player.Driver2 = newDriver;
            player.SetEquippedComponent(newEngine);
            player.Save();

            // Next session: the prefs are read back from their file into a fresh loadout
            EngineHost.PersistentDataPath = m_dataPath;
            TeamLoadout loaded = ScriptableObject.CreateInstance<TeamLoadout>();
            loaded.Load();
            Assert.Equal(newDriver.GUID, loaded.Driver2.GUID);
            Assert.Equal(player.Driver1.GUID, loaded.Driver1.GUID);
            Assert.Equal(newEngine.GUID, loaded.GetEquippedItem(ComponentCard.CarpartType.Engine).GUID);
            Assert.Equal(2, loaded.GetEquippedItem(ComponentCard.CarpartType.Engine).Level);
            Assert.True(loaded.IsEquipped(newEngine));
            Assert.False(loaded.IsEquipped(cards.GetComponentCard(defaults.Data.m_engineComponent.Guid)));
            Assert.Equal(player.GetPowerLevel(), loaded.GetPowerLevel());
            Assert.Equal(loaded.Car.m_engine.Power, newEngine.Power);
        }

        [Fact]
        public void CardUpgradeOverTheBackendRaisesLevelAndStats_AndARefusedOneChangesNothing()
        {
            CardManager cards = StartGame();
            LogIn();
            string wing = cards.GetUniqueComponents(ComponentCard.CarpartType.FrontWing).First(c => c.IsStarterCard).GUID;
            ComponentCard before = cards.GetPlayerCard<ComponentCard>(wing);
            Assert.Equal(1, before.Level);

            // Not enough copies: the backend refuses and nothing changes
            bool? result = null;
            cards.UpgradeItem(wing, ok => result = ok);
            Assert.True(RunUntil(() => result.HasValue));
            Assert.False(result.Value);
            Assert.Equal(1, cards.GetCardRecordLevel(wing));

            result = null;
            cards.DebugAddCard(wing, before.CardsToUpgrade, ok => result = ok);
            Assert.True(RunUntil(() => result.HasValue));
            Assert.Equal(before.CardsToUpgrade, cards.GetCardRecordAmount(wing));
            int coins = Save.Current.SoftCurrency;

            result = null;
            cards.UpgradeItem(wing, ok => result = ok);
            Assert.True(RunUntil(() => result.HasValue));
            Assert.True(result.Value);

            ComponentCard after = cards.GetPlayerCard<ComponentCard>(wing);
            Assert.Equal(2, after.Level);
            Assert.Equal(0, cards.GetCardRecordAmount(wing));
            Assert.True(after.ToStats().PowerLevel > before.ToStats().PowerLevel);
            Assert.Equal(coins - before.CoinsToUpgrade, Save.Current.SoftCurrency);
        }

        [Fact]
        public void FreeCrateOpensIntoItsRewards()
        {
            CardManager cards = StartGame();
            LogIn();
            bool content = false;
            Game.ContentManager.RetrieveLatestContent(() => content = true, null);
            Assert.True(RunUntil(() => content));
            Game.ContentManager.SetStateFromCache();

            UIOpenCratePopup.Data shown = null;
            using (EventRouter.Global.Subscribe((Enum code, object payload) =>
            {
                object[] values = payload as object[];
                if (values != null && values[1] is UIOpenCratePopup.Data)
                {
                    shown = (UIOpenCratePopup.Data)values[1];
                }
            }, ZalnoviaUIEventCode.OpenPopup))
            {
                int coins = Save.Current.SoftCurrency;
                Assert.True(CrateManager.Get.IsFreeCrateAvailable);
                CrateManager.Get.OpenFreeCrate(null);
                Assert.True(RunUntil(() => shown != null));

                Assert.Equal(Crate.Type.Free, shown.Crate.CrateType);
                Assert.NotEmpty(shown.Rewards);
                int softReward = shown.Rewards.Where(r => r.RewardType == CrateReward.Type.SoftCurrency).Sum(r => r.Amount);
                Assert.Equal(coins + softReward, Save.Current.SoftCurrency);
                foreach (CrateReward reward in shown.Rewards.Where(r => r.RewardType != CrateReward.Type.SoftCurrency && r.RewardType != CrateReward.Type.HardCurrency))
                {
                    Assert.NotNull(cards.GetCard(reward.ItemGuid, 1));
                    Assert.True(cards.GetCardRecordAmount(reward.ItemGuid) >= reward.Amount);
                }
                Assert.False(CrateManager.Get.IsFreeCrateAvailable && CrateManager.Get.AreTwoFreeCratesAvailable);
            }
        }

        // The game object as the boot scene links it: its card manager and content manager, the player's loadout and
        // the series list, each from the data that ships.
        private CardManager StartGame()
        {
            GameObject cardsObject = new GameObject("CardManager");
            CardManager cards = cardsObject.AddComponent<CardManager>();
            SetField(cards, "m_frontWingLibrary", Resources.Load<CarComponentList>("Data/Cards/FrontWings"));
            SetField(cards, "m_rearWingLibrary", Resources.Load<CarComponentList>("Data/Cards/RearWings"));
            SetField(cards, "m_suspensionLibrary", Resources.Load<CarComponentList>("Data/Cards/Suspensions"));
            SetField(cards, "m_brakeLibrary", Resources.Load<CarComponentList>("Data/Cards/Brakes"));
            SetField(cards, "m_engineLibrary", Resources.Load<CarComponentList>("Data/Cards/Engines"));
            SetField(cards, "m_gearboxLibrary", Resources.Load<CarComponentList>("Data/Cards/Gearboxes"));
            SetField(cards, "m_driverLibrary", Resources.Load<Drivers>("Data/Cards/Drivers"));
            SetField(cards, "m_boostlibrary", Resources.Load<Boosts>("Data/Cards/Boosts"));

            ContentManager content = new GameObject("ContentManager").AddComponent<ContentManager>();

            GameObject gameObject = new GameObject("Game");
            gameObject.SetActive(false);
            Game game = gameObject.AddComponent<Game>();
            SetField(game, "m_cardManager", cards);
            SetField(game, "m_contentManager", content);
            SetField(game, "m_playerTeamLoadout", Resources.Load<TeamLoadout>("Data/Loadouts/PlayerLoadout"));
            SetField(game, "m_seriesList", UnityEngine.Object.Instantiate(Resources.Load<SeriesList>("Data/SeriesList")));
            typeof(ZalnoviaSingleton<Game>).GetField("m_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, game);

            content.Initialise();
            cards.Initialise();
            cards.SetupCards();
            cards.UnlockDefaultItems();
            return cards;
        }

        private void LogIn()
        {
            int port = Loopback.FreePort();
            m_server = new BackendServer(port, "match-key", statePath: Path.Combine(m_dataPath, "backend-state.json"));
            m_server.Start();

            ZalnoviaSingleton<ZalnoviaCore>.Create();
            ZalnoviaSingleton<ZalnoviaPlayerPrefs>.Create();
            ZalnoviaBackend backend = ZalnoviaSingleton<ZalnoviaBackend>.Create();
            backend.Init(new ZalnoviaBackend_RESTAPI(ZalnoviaBackend.HostType.Prod, "http://127.0.0.1:" + port + "/", new List<IOfflineRequestCache>(), null));
            backend.LogInWithDeviceId();
            Assert.True(RunUntil(() => backend.IsLoggedIn));
        }

        private static bool RunUntil(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                EngineHost.RunFrame(0.02f);
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }

        private static void SetField(object target, string name, object value)
        {
            FieldInfo field = target.GetType().GetField(name, k_private);
            Assert.NotNull(field);
            field.SetValue(target, value);
        }
    }
}
