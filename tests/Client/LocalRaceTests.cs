using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using QuaroLia;
using UnityEngine;
using Xunit;
using Zalnovia.Player;

namespace Tests.Client
{
    /// <summary>
    /// One local race against the in-process server, played through the screens as a player does: mode select, series,
    /// matchmaking, qualifying with hard starting tyres, a pit stop for soft tyres and one taken back with NO PIT, the finish;
    /// then home and a second race in the same session.
    /// </summary>
    public class LocalRaceRun : IDisposable
    {
        private readonly string m_dataFolder = Path.Combine(Path.GetTempPath(), "localrace-" + Guid.NewGuid().ToString("N"));
        private readonly PlayerHost m_host;

        public ETyreType ServerTyresBeforePit { get; private set; }
        public ETyreType ServerTyresAfterPit { get; private set; }
        public int ServerPitStops { get; private set; }
        public int ServerPitStopsTakenBack { get; private set; }
        public ScreenNames ScreenAtEnd { get; private set; }
        public int PlayerTeamRank { get; private set; }
        public string[] FinishedScreenTexts { get; private set; }
        public string PlayerName { get; private set; }
        public string Trace { get; private set; }
        public string[] ScriptExceptions { get; private set; }
        public string[] SecondRaceRankings { get; private set; }
        public string[] RunExceptions { get; private set; }

        public LocalRaceRun()
        {
            EngineHost.Reset();
            ReturningPlayer.SaveWithTutorialDone(m_dataFolder);

            m_host = PlayerHost.Start(m_dataFolder, Loopback.FreePort(), null, false);
            try
            {
                Play();
            }
            finally
            {
                Trace = PlayerHost.DescribeScreen();
            }
        }

        private void Press(string path)
        {
            m_host.Press(path);
            m_host.RunFor(0.5f);
        }

        private void Play()
        {
            Assert.True(m_host.Boot(60f), PlayerHost.DescribeScreen());
            Press("/ZalnoviaUI/HomeScreen(Clone)/Canvas/RaceButton");
            Press("/ZalnoviaUI/GameModeScreen(Clone)/Canvas/LocalMatchButton");
            Press("/ZalnoviaUI/SeriesScreen(Clone)/Canvas/RaceButton");

            Assert.True(m_host.RunUntil(() => Game.RaceMode == RaceMode.QualifyingEndCountdown, 60f), "qualifying did not end: " + Game.RaceMode);
            Press("/ZalnoviaUI/QualifyingScreen(Clone)/StartRace/Driver0/Tyres/Hard");
            Press("/ZalnoviaUI/QualifyingScreen(Clone)/StartRace/ReadyButton/Button - Confirm(Clone)");

            Assert.True(m_host.RunUntil(() => Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.RaceScreen && FakeServer.Race.Mode == RaceMode.Race, 30f), "the race did not start");
            ServerCar car = FakeServer.Race.Cars.GetCar(Game.Race.PlayerTeamIndex, 0);
            ServerTyresBeforePit = car.CurrentTyres;
            Press("/ZalnoviaUI/RaceScreen(Clone)/Drivers/Driver0/PitButton");
            Press("/ZalnoviaUI/RaceScreen(Clone)/Drivers/Driver0/PitControls/Soft");
            Press("/ZalnoviaUI/RaceScreen(Clone)/Drivers/Driver1/PitButton");
            Press("/ZalnoviaUI/RaceScreen(Clone)/Drivers/Driver1/PitControls/Soft");
            Press("/ZalnoviaUI/RaceScreen(Clone)/Drivers/Driver1/PitButton");
            Press("/ZalnoviaUI/RaceScreen(Clone)/Drivers/Driver1/PitControls/Cancel/CancelButton");
            m_host.RunUntil(() => car.NumPitStops > 0 && !car.PittingThisLap, 120f);
            ServerTyresAfterPit = car.CurrentTyres;
            ServerPitStops = car.NumPitStops;

            m_host.RunUntil(() => Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.RaceFinishedScreen && Game.ScreenManager.CurrentScreen.IsOpen, 200f);
            m_host.RunFor(0.5f);
            ScreenAtEnd = Game.ScreenManager.CurrentScreen.ScreenName;
            PlayerTeamRank = Game.Race.Cars.GetTeamRank(Game.Race.PlayerTeamIndex);
            PlayerName = ZalnoviaSingleton<Game>.Get.PlayerProfile.Current.UserName;
            UITeamScrollerItem[] rows = Game.ScreenManager.CurrentScreen.GetComponentsInChildren<UITeamScrollerItem>();
            FinishedScreenTexts = Array.ConvertAll(rows, row => string.Join(" ", Array.ConvertAll(row.GetComponentsInChildren<ZalnoviaText>(), t => t.text)));
            ScriptExceptions = EngineHost.Exceptions.ConvertAll(e => e.ToString()).ToArray();
            ServerPitStopsTakenBack = FakeServer.Race.Cars.GetCar(Game.Race.PlayerTeamIndex, 1).NumPitStops;

            m_host.RunUntil(() => PlayerHost.Find("/ZalnoviaUI/RaceWinningsScreen(Clone)/Canvas/ContinueButton").Exists(o => o.activeInHierarchy), 30f);
            Press("/ZalnoviaUI/RaceWinningsScreen(Clone)/Canvas/ContinueButton");
            Press("/ZalnoviaUI/LeaderboardPositionUpdatedScreen(Clone)/Canvas/ContinueButton");
            Press("/ZalnoviaUI/HomeScreen(Clone)/Canvas/RaceButton");
            Press("/ZalnoviaUI/GameModeScreen(Clone)/Canvas/LocalMatchButton");
            Press("/ZalnoviaUI/SeriesScreen(Clone)/Canvas/RaceButton");
            Assert.True(m_host.RunUntil(() => Game.RaceMode == RaceMode.QualifyingEndCountdown, 60f), "the second qualifying did not end: " + Game.RaceMode);
            Press("/ZalnoviaUI/QualifyingScreen(Clone)/StartRace/ReadyButton/Button - Confirm(Clone)");
            Assert.True(m_host.RunUntil(() => Game.RaceMode == RaceMode.Race, 30f), "the second race did not start");
            SecondRaceRankings = new string[2];
            for (int i = 0; i < 2; i++)
            {
                m_host.RunFor(3f);
                SecondRaceRankings[i] = string.Join(" ", Array.ConvertAll(UnityEngine.Object.FindObjectOfType<UILiveRankings>().GetComponentsInChildren<ZalnoviaText>(), t => t.text));
            }
            RunExceptions = EngineHost.Exceptions.ConvertAll(e => e.ToString()).ToArray();
        }

        public void Dispose()
        {
            m_host.Dispose();
            EngineHost.Reset();
            Directory.Delete(m_dataFolder, true);
        }
    }

    public class LocalRaceTests : IClassFixture<LocalRaceRun>
    {
        private readonly LocalRaceRun m_run;

        public LocalRaceTests(LocalRaceRun run)
        {
            m_run = run;
        }

        [Fact]
        public void LocalRaceReachesTheFinishedScreenWithThePlayersPosition()
        {
            Assert.True(m_run.ScreenAtEnd == ScreenNames.RaceFinishedScreen, m_run.Trace);
            Assert.Empty(m_run.ScriptExceptions);
            Assert.InRange(m_run.PlayerTeamRank, 1, m_run.FinishedScreenTexts.Length);
            Assert.StartsWith(m_run.PlayerTeamRank + " " + m_run.PlayerName + " ", m_run.FinishedScreenTexts[m_run.PlayerTeamRank - 1]);
        }

        [Fact]
        public void PitCommandChangesThePlayersTyresInTheServerRace()
        {
            Assert.Equal(ETyreType.Hard, m_run.ServerTyresBeforePit);
            Assert.Equal(1, m_run.ServerPitStops);
            Assert.Equal(ETyreType.Soft, m_run.ServerTyresAfterPit);
            Assert.Equal(0, m_run.ServerPitStopsTakenBack);
        }

        [Fact]
        public void SecondRaceOfTheSessionHasLiveRankings()
        {
            Assert.True(m_run.SecondRaceRankings != null, m_run.Trace);
            Assert.Empty(m_run.RunExceptions);
            Assert.NotEqual(m_run.SecondRaceRankings[0], m_run.SecondRaceRankings[1]);
        }
    }
}
