using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using QuaroLia;
using UnityEngine;
using Xunit;
using Zalnovia.Player;

namespace Tests.Client
{
    /// <summary>
    /// The card screen and its popups as a player presses them, on a returning player booted through the engine's frame
    /// loop with the backend stand-in on loopback.
    /// </summary>
    public sealed class CardsTests : IDisposable
    {
        private const string k_barker = "c8b0edcc-79b5-5d72-956d-98c541e93eb9";
        private const string k_keller = "e686d49a-06d7-57d8-83a5-791f111a2ab4";
        private const string k_sportEngine = "8b0383d9-0424-5922-bdcd-c60187c0dc50";
        private const string k_cards = "/ZalnoviaUI/BottomBar(Clone)/Canvas/CardsButton";
        private const string k_drivers = "/ZalnoviaUI/CardsScreenDriversOverlay(Clone)/Canvas/";
        private const string k_popup = "/ZalnoviaUI/CardStatsPopup(Clone)/Canvas/";

        private readonly string m_dataFolder = Path.Combine(Path.GetTempPath(), "cards-" + Guid.NewGuid().ToString("N"));
        private readonly PlayerHost m_host;

        public CardsTests()
        {
            EngineHost.Reset();
            ReturningPlayer.SaveWithTutorialDone(m_dataFolder);

            int port = Loopback.FreePort();
            m_host = PlayerHost.Start(m_dataFolder, port, null, false);
            Assert.True(m_host.Boot(60f), PlayerHost.DescribeScreen());
        }

        public void Dispose()
        {
            Game.MatchMaking?.EndMatch();
            m_host.Dispose();
            EngineHost.Reset();
            try { Directory.Delete(m_dataFolder, true); } catch (IOException) { }
        }

        [Fact]
        public void AssigningADriverAndAPartChangesTheCarTheNextRaceIsBuiltFrom()
        {
            AddCard(k_barker, 1);
            AddCard(k_sportEngine, 1);
            Press(k_cards);

            Press(k_drivers + "Scroll/Content/Drivers/Drivers - Driver 2");
            Assert.Equal("Tom Barker", Text(OpenPopup<UICardStatsPopup>(), "Canvas/CardInfo/Name"));
            Press(k_popup + "SingleView/AssignButton/Button - Confirm(Clone)");
            Press(k_popup + "CompareView/Driver2Button");
            Assert.Null(OpenPopup<UICardStatsPopup>());

            Press("/ZalnoviaUI/CardsScreen(Clone)/Canvas/VehiclesTab");
            Press("/ZalnoviaUI/CardsScreenComponentsOverlay(Clone)/Canvas/Scroll/Content/Engines/Engines - Card 1");
            Press(k_popup + "SingleView/AssignButton/Button - Confirm(Clone)");
            Press(k_popup + "CompareView/AssignButton");

            ServerCar[] team = NextRaceTeam();
            Assert.Equal(k_barker, team.Single(car => car.DriverIndex == 1).DriverGUID);
            Assert.Equal(Game.CardManager.GetUniqueDrivers().First(d => d.IsStarterCard).GUID, team.Single(car => car.DriverIndex == 0).DriverGUID);
            Assert.Equal(Game.CardManager.GetComponentCard(k_sportEngine, 1).Power, team[0].CarStats.m_engine.Power);
            Assert.Equal(Game.CardManager.GetDriverCard(k_barker, 1).Overtaking, team.Single(car => car.DriverIndex == 1).Driver.Overtaking);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void UpgradingAnEquippedDriverShowsTheNewLevelAndRacesIt_AndOneShortOfCoinsChangesNothing()
        {
            DriverCard rowe = Game.SeriesList.GetPlayerLoadout().Driver1;
            AddCard(rowe.GUID, rowe.CardsToUpgrade);
            int coins = Save.Current.SoftCurrency;
            Press(k_cards);

            Press(k_drivers + "Driver1/Assigned Driver 0 Card");
            Press(k_popup + "SingleView/UpgradeButton/Button - Purchase(Clone)");
            Assert.True(m_host.RunUntil(() => OpenPopup<UILevelUpPopup>() != null, 10f));
            UILevelUpPopup levelUp = OpenPopup<UILevelUpPopup>();
            Assert.Equal("1", Text(levelUp, "Canvas/CurrentLevel"));
            Assert.Equal("2", Text(levelUp, "Canvas/NextLevel"));
            DriverCard upgraded = Game.CardManager.GetDriverCard(rowe.GUID, 2);
            Assert.Equal(upgraded.Overtaking.ToString(), Text(levelUp, "Canvas/DriverStats/Stat1/Value"));
            Assert.EndsWith("+" + (upgraded.Overtaking - rowe.Overtaking), Text(levelUp, "Canvas/DriverStats/Stat1/Delta"));
            m_host.RunFor(2f);
            Press("/ZalnoviaUI/LevelUpPopup(Clone)/Canvas/TapToClose");
            Press(k_popup + "CloseButton");

            Assert.Equal(coins - rowe.CoinsToUpgrade, Save.Current.SoftCurrency);
            Assert.Equal(2, Game.SeriesList.GetPlayerLoadout().Driver1.Level);
            Assert.Equal(upgraded.Overtaking, NextRaceTeam().Single(car => car.DriverIndex == 0).Driver.Overtaking);
            Game.MatchMaking.EndMatch();

            // Keller has his cards but the player is left a coin short: the not-enough-currency popup, and nothing changes
            DriverCard keller = Game.CardManager.GetPlayerCard<DriverCard>(k_keller);
            AddCard(k_keller, keller.CardsToUpgrade);
            int spend = Save.Current.SoftCurrency - keller.CoinsToUpgrade + 1;
            BackendAPI.Debug_ChangeSoftCurrency(-spend);
            Assert.True(m_host.RunUntil(() => Save.Current.SoftCurrency == keller.CoinsToUpgrade - 1, 10f));
            Press(k_drivers + "Driver2/Assigned Driver 1 Card");
            Press(k_popup + "SingleView/UpgradeButton/Button - Purchase(Clone)");

            Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.NotEnoughCurrencyPopup));
            Assert.Null(OpenPopup<UILevelUpPopup>());
            Assert.Equal(1, Game.CardManager.GetCardRecordLevel(k_keller));
            Assert.Equal(keller.CardsToUpgrade, Game.CardManager.GetCardRecordAmount(k_keller));
            Assert.Equal(keller.CoinsToUpgrade - 1, Save.Current.SoftCurrency);
            Assert.Equal(1, Game.SeriesList.GetPlayerLoadout().Driver2.Level);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ABoostPickedInTheEquipBoostPopupGoesOnTheDriversCarInTheServerRace()
        {
            BoostCard boost = Game.CardManager.Boosts[1];
            Assert.True(Game.CardManager.GetCardRecordAmount(boost.GUID) > 0);
            // A local match from the Home screen, to the end of qualifying where the boosts are picked
            Press("/ZalnoviaUI/HomeScreen(Clone)/Canvas/RaceButton");
            Press("/ZalnoviaUI/GameModeScreen(Clone)/Canvas/LocalMatchButton");
            Press("/ZalnoviaUI/SeriesScreen(Clone)/Canvas/RaceButton");
            Assert.True(m_host.RunUntil(() => FakeServer.Race != null && FakeServer.Race.Mode == RaceMode.QualifyingEndCountdown, 60f), PlayerHost.DescribeScreen());

            // As UIQualifyingDriver.ShowBoostsPopup opens it for its driver
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, PopupNames.EquipBoostPopup, 1);
            m_host.RunUntilIdle(20f);
            Press("/ZalnoviaUI/EquipBoostPopup(Clone)/Canvas/Boosts/Boost(Clone)[2]");

            Assert.Null(OpenPopup<UIEquipBoostPopup>());
            Assert.Equal(boost.GUID, Game.Race.Cars.GetLocalPlayerCar(1).BoostGuid);
            ServerCar car = Enumerable.Range(0, FakeServer.Race.Cars.NumCars).Select(i => FakeServer.Race.Cars.GetCar(i))
                .Single(c => c.Type == ECarType.Player && c.DriverIndex == 1);
            Assert.True(m_host.RunUntil(() => car.Boost != null, 5f));
            Assert.Equal(boost.GUID, car.Boost.Guid);
            Assert.Null(Enumerable.Range(0, FakeServer.Race.Cars.NumCars).Select(i => FakeServer.Race.Cars.GetCar(i))
                .Single(c => c.Type == ECarType.Player && c.DriverIndex == 0).Boost);
            Assert.Empty(EngineHost.Exceptions);
        }

        private void Press(string path)
        {
            try
            {
                m_host.Press(path);
            }
            catch (StepFailedException e)
            {
                throw new StepFailedException(e.Message + "\n" + PlayerHost.DescribeScreen());
            }
            m_host.RunUntilIdle(20f);
        }

        private void AddCard(string guid, int amount)
        {
            bool? done = null;
            Game.CardManager.DebugAddCard(guid, amount, ok => done = ok);
            Assert.True(m_host.RunUntil(() => done.HasValue, 10f));
            Assert.True(done.Value);
        }

        // The local match MatchMakingManager makes for the next race: the player's cars in the server race it builds.
        private ServerCar[] NextRaceTeam()
        {
            bool? found = null;
            Game.MatchMaking.FindMatch(ok => found = ok);
            Assert.NotNull(FakeServer.Race);
            return Enumerable.Range(0, FakeServer.Race.Cars.NumCars).Select(i => FakeServer.Race.Cars.GetCar(i))
                .Where(car => car.Type == ECarType.Player).ToArray();
        }

        private static T OpenPopup<T>() where T : ZalnoviaScreenBase
        {
            T popup = UnityEngine.Object.FindObjectOfType<T>();
            return popup != null && popup.IsOpen && popup.gameObject.activeInHierarchy ? popup : null;
        }

        private static string Text(Component root, string path)
        {
            Transform t = root.transform.Find(path);
            Assert.NotNull(t);
            TMPro.TMP_Text pro = t.GetComponent<TMPro.TMP_Text>();
            return pro != null ? pro.text : t.GetComponent<UnityEngine.UI.Text>().text;
        }
    }
}
