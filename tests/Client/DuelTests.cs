using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using DedicatedServer;
using Newtonsoft.Json.Linq;
using QuaroLia;
using UnityEngine;
using Xunit;
using Zalnovia.Backend;
using Zalnovia.Core.UDP;
using Zalnovia.Player;

namespace Tests.Client
{
    public class DuelTests : IDisposable
    {
        private readonly string m_dataFolder = Path.Combine(Path.GetTempPath(), "duel-" + Guid.NewGuid().ToString("N"));
        private PlayerHost m_host;
        private RaceHost m_raceHost;
        private Task m_hosting;

        public void Dispose()
        {
            StopRaceServer();
            m_host?.Dispose();
            EngineHost.Reset();
            Directory.Delete(m_dataFolder, true);
        }

        private void StopRaceServer()
        {
            if (m_raceHost != null)
            {
                m_raceHost.Stop();
                m_hosting.Wait();
                m_raceHost.Dispose();
                m_raceHost = null;
            }
        }

        // A new player skips the tutorial (as -skiptutorial does) and boots again; the race server hosts one-lap matches of the shipped track on a port of the test's choosing,
        // with the backend's match key and the players' loadouts and boosts, as the Player's does; the player presses Race, Duel, and Race in the current series.
        private void StartDuel()
        {
            EngineHost.Reset();
            EngineHost.PersistentDataPath = m_dataFolder;

            m_host = PlayerHost.Start(m_dataFolder, Loopback.FreePort(), null, false);
            Assert.True(m_host.Boot(60f), PlayerHost.DescribeScreen());
            Game.FTUE.Skip();
            string state = Path.Combine(m_host.DataFolder, "backend.json");
            Assert.True(m_host.RunUntil(() => File.ReadAllText(state).Contains("EasyRace2Reward"), 30f));
            m_host.Dispose();

            m_host = PlayerHost.Start(m_dataFolder, Loopback.FreePort(), null, false);
            string key = m_host.Backend.MatchKey;
            m_raceHost = new RaceHost(0, MatchKeys.k_defaultServerId, id =>
            {
                F1ServerRaceInitializationObject init = DedicatedServer.Program.CreateMatch(0);
                init.TrackData.lapcount = 1;
                return DedicatedServer.Program.CreateLiveRace(init, id, key);
            });
            m_hosting = Task.Run(() => m_raceHost.Run(0));
            Assert.True(m_host.Boot(60f), PlayerHost.DescribeScreen());
            Assert.False(Game.FTUE.IsOnEasyRace);
            typeof(MatchMakingManager).GetField("m_port", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Game.MatchMaking, m_raceHost.Port);
            Press("/ZalnoviaUI/HomeScreen(Clone)/Canvas/RaceButton", ScreenNames.GameModeScreen);
            Press("/ZalnoviaUI/GameModeScreen(Clone)/Canvas/DuelButton", ScreenNames.SeriesScreen);
            Press("/ZalnoviaUI/SeriesScreen(Clone)/Canvas/RaceButton", ScreenNames.MatchmakingScreen);
        }

        private void Press(string path, ScreenNames next)
        {
            Assert.True(m_host.RunUntil(() => IsShown(path), 10f), PlayerHost.DescribeScreen());
            m_host.Press(path);
            Assert.True(m_host.RunUntil(() => CurrentScreen == next, 10f), PlayerHost.DescribeScreen());
        }

        private static ScreenNames CurrentScreen
        {
            get { return Game.ScreenManager.CurrentScreen != null ? Game.ScreenManager.CurrentScreen.ScreenName : ScreenNames.None; }
        }

        private static bool IsShown(string path)
        {
            return PlayerHost.Find(path).Exists(go => go.activeInHierarchy);
        }

        [Fact]
        public void ADuelAgainstABotRacesToTheFinishedScreenOverUdpAndCollectsWinnings()
        {
            StartDuel();
            const string ready = "/ZalnoviaUI/QualifyingScreen(Clone)/StartRace/ReadyButton/Button - Confirm(Clone)";
            Assert.True(m_host.RunUntil(() => IsShown(ready), 400f), PlayerHost.DescribeScreen());
            string state = Path.Combine(m_host.DataFolder, "backend.json");
            int boosts = OwnedBoosts(state);
            m_host.Press("/ZalnoviaUI/QualifyingScreen(Clone)/StartRace/Driver0/EquipBoostButton/Button - Normal(Clone)");
            Assert.True(m_host.RunUntil(() => IsShown("/ZalnoviaUI/EquipBoostPopup(Clone)/Canvas/Boosts/Boost(Clone)"), 10f), PlayerHost.DescribeScreen());
            m_host.Press("/ZalnoviaUI/EquipBoostPopup(Clone)/Canvas/Boosts/Boost(Clone)");
            m_host.RunFor(0.5f);
            m_host.Press(ready);

            // A round trip of a second or more is a poor connection, which the race screen shows until it is good again
            const string poor = "/ZalnoviaUI/RaceScreen(Clone)/PoorConnection";
            Assert.True(m_host.RunUntil(() => CurrentScreen == ScreenNames.RaceScreen, 400f), PlayerHost.DescribeScreen());
            m_host.RunFor(0.5f);
            Assert.False(IsShown(poor));
            NetworkStats stats = Game.MatchMaking.GetSessionInfo().debugStats;
            stats.runningExponentialRTT = 1500f;
            Assert.True(m_host.RunUntil(() => IsShown(poor), 1f));
            Assert.False(Game.IsGoodConnection);
            stats.runningExponentialRTT = 50f;
            Assert.True(m_host.RunUntil(() => !IsShown(poor), 1f));

            Assert.True(m_host.RunUntil(() => CurrentScreen == ScreenNames.RaceFinishedScreen, 400f), PlayerHost.DescribeScreen());
            SessionInfo session = Game.MatchMaking.GetSessionInfo();
            Assert.Equal(m_raceHost.Port, session.remoteAddress.Port);
            Assert.Equal(RaceMode.Finished, Game.RaceMode);

            Assert.True(m_host.RunUntil(() => IsShown("/ZalnoviaUI/RaceWinningsScreen(Clone)/Canvas/ContinueButton"), 30f), PlayerHost.DescribeScreen());
            Assert.Empty(EngineHost.Exceptions);
            Assert.True(m_host.RunUntil(() => (bool)JObject.Parse(File.ReadAllText(state))["Matches"][0]["Ended"], 200f));
            Assert.True(OwnedBoosts(state) < boosts);

            m_host.Press("/ZalnoviaUI/RaceWinningsScreen(Clone)/Canvas/ContinueButton");
            Assert.True(m_host.RunUntil(() => CurrentScreen == ScreenNames.LeaderboardPositionUpdatedScreen, 10f), PlayerHost.DescribeScreen());
            m_host.Press("/ZalnoviaUI/LeaderboardPositionUpdatedScreen(Clone)/Canvas/ContinueButton");
            Assert.True(m_host.RunUntil(() => CurrentScreen == ScreenNames.HomeScreen, 10f), PlayerHost.DescribeScreen());
            m_host.RunFor(0.5f);
            Assert.Empty(EngineHost.Exceptions);
            Assert.Null(Game.MatchMaking.GetSessionInfo());
            // The finished session's late datagrams are dropped, not hosted anew
            Assert.Empty((System.Collections.IDictionary)typeof(RaceHost).GetField("m_races", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_raceHost));
        }

        private static int OwnedBoosts(string state)
        {
            return ((JObject)JObject.Parse(File.ReadAllText(state))["Players"].First.First["Boosts"]).Properties().Sum(b => (int)b.Value);
        }

        [Fact]
        public void ARaceServerThatStopsAnsweringTakesThePlayerHomeWithTheDisconnectionPopup()
        {
            StartDuel();
            Assert.True(m_host.RunUntil(() => Game.RaceMode == RaceMode.Qualifying, 300f), PlayerHost.DescribeScreen());
            Assert.True(Game.IsGoodConnection);

            StopRaceServer();
            Assert.True(m_host.RunUntil(() => Game.Race == null, 200f), PlayerHost.DescribeScreen());
            m_host.RunUntilIdle(10f);

            Assert.Equal(ScreenNames.HomeScreen, CurrentScreen);
            Assert.Contains("The connection to the race was lost.", PlayerHost.DescribeScreen());
            Assert.Null(Game.MatchMaking.GetSessionInfo());
        }
    }
}
