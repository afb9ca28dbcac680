using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;
using Zalnovia.Player;

namespace Tests.Client
{
    /// <summary>
    /// The local league: the Leaderboard asset over the save's table, and the league screens from the Home screen's
    /// league button to the division results, booted through the client's start.
    /// </summary>
    public sealed class LeagueTests : IDisposable
    {
        private const string k_screens = "/ZalnoviaUI/";

        private readonly string m_dataFolder = Path.Combine(Path.GetTempPath(), "league-" + Guid.NewGuid().ToString("N"));

        public LeagueTests()
        {
            EngineHost.Reset();
            EngineHost.PersistentDataPath = m_dataFolder;
            EllaRiaManager<Save>.Create<SaveManager>();
            EllaRiaManager<Save>.ResetLocal(Game.k_saveName);
        }

        public void Dispose()
        {
            EngineHost.Reset();
            try { Directory.Delete(m_dataFolder, true); } catch (IOException) { }
        }

        private static Leaderboard NewBoard(int division)
        {
            Leaderboard board = Resources.Load<Leaderboard>("Data/Leaderboard");
            board.CreateLeaderboard(board.GetDivision(division));
            return board;
        }

        // Rivals score 990, 980 ... 10; the player's score puts them at the given position.
        private static void PlacePlayer(Leaderboard board, int position)
        {
            int gold = 990;
            foreach (LeaderboardEntry entry in board.GetEntries().Where(e => !e.m_isPlayer))
            {
                entry.m_gold = gold;
                gold -= 10;
            }
            board.ApplyPlayerWinnings((100 - position) * 10 + 5, 0, 0);
        }

        [Fact]
        public void EndedDivisionShowsItsResultsAndPromotesTheWinnerIntoTheNextDivision()
        {
            Save.Current.m_currentFTUEStep = Resources.Load<FTUEConfiguration>("Data/FTUE/FTUEConfiguration").GetLastStep().Id;
            SaveManager.Save();

            using (PlayerHost host = PlayerHost.Start(m_dataFolder, Loopback.FreePort(), null, false))
            {
                Assert.True(host.Boot(60f), PlayerHost.DescribeScreen());
                Assert.Equal(0, Save.Current.m_currentDivision);
                Resources.Load<Leaderboard>("Data/Leaderboard").ApplyPlayerWinnings(50000, 3, 0);
                Save.Current.m_divisionEndTime = DateTime.Now.AddMinutes(-1);

                host.Press(k_screens + "HomeScreen(Clone)/Canvas/LeagueButton");
                host.RunUntilIdle(10f);
                Assert.Equal(ScreenNames.LeaderboardScreen, Game.ScreenManager.CurrentScreen.ScreenName);
                Assert.Contains("\"" + Save.Current.m_playerName + "\"", PlayerHost.DescribeScreen());

                host.Press(k_screens + "LeaderboardScreen(Clone)/Canvas/League/ViewResultsButton");
                host.RunUntilIdle(10f);
                Assert.Equal(ScreenNames.LeagueEndedScreen, Game.ScreenManager.CurrentScreen.ScreenName);

                host.Press(k_screens + "LeagueEndedScreen(Clone)/Canvas/ContinueButton");
                host.RunUntilIdle(10f);
                Assert.Equal(ScreenNames.LeagueDivisionResultsScreen, Game.ScreenManager.CurrentScreen.ScreenName);
                Assert.Single(PlayerHost.Find(k_screens + "LeagueDivisionResultsScreen(Clone)/Canvas/Promotion"), go => go.activeSelf);

                host.Press(k_screens + "LeagueDivisionResultsScreen(Clone)/Canvas/ContinueButton");
                host.RunUntilIdle(10f);
                Assert.Equal(ScreenNames.HomeScreen, Game.ScreenManager.CurrentScreen.ScreenName);
                Assert.Equal(1, Save.Current.m_currentDivision);
                Assert.Equal(100, Save.Current.m_leaderboard.Count);
                Assert.False(Resources.Load<Leaderboard>("Data/Leaderboard").HasEnded);
                Assert.Empty(EngineHost.Exceptions);
            }
        }

        [Fact]
        public void WinningScoreMovesThePlayerUpTheTableAndThePositionScreenShowsTheMove()
        {
            Save.Current.m_currentFTUEStep = Resources.Load<FTUEConfiguration>("Data/FTUE/FTUEConfiguration").GetLastStep().Id;
            SaveManager.Save();

            using (PlayerHost host = PlayerHost.Start(m_dataFolder, Loopback.FreePort(), null, false))
            {
                Assert.True(host.Boot(60f), PlayerHost.DescribeScreen());
                Leaderboard board = Resources.Load<Leaderboard>("Data/Leaderboard");
                Save.Current.m_divisionStartTime = DateTime.Now.AddHours(-3);
                board.UpdateScores();
                Assert.Equal(100, board.GetPlayerPosition());
                Assert.Equal(100, Save.Current.m_lastLeaderboardPosition);

                // Position 10 earns 6 gold an hour (x 20,000), position 11 earns 5: 330,000 passes the 11th.
                board.ApplyPlayerWinnings(330000, 3, 0);
                Assert.Equal(11, board.GetPlayerPosition());
                Assert.True(board.GetEntry(9).m_gold > board.GetEntry(10).m_gold && board.GetEntry(10).m_gold > board.GetEntry(11).m_gold);

                ZalnoviaScreenManager.GoToScreen(ScreenNames.LeaderboardPositionUpdatedScreen);
                host.RunUntilIdle(10f);
                GameObject rows = PlayerHost.Find(k_screens + "LeaderboardPositionUpdatedScreen(Clone)/Canvas/Rows")[0];
                Transform player = rows.transform.Find("Player");
                Assert.Equal("11", player.Find("Rank").GetComponent<ZalnoviaText>().text);
                Assert.Equal(new[] { "9", "10", "12", "13" }, new[] { "Row1", "Row2", "Row3", "Row4" }.Select(r => rows.transform.Find(r + "/Rank").GetComponent<ZalnoviaText>().text));
                Assert.True(host.RunUntil(() => player.GetSiblingIndex() == 2, 5f), "the player's row climbs from the bottom to the middle");
                Assert.Equal(11, Save.Current.m_lastLeaderboardPosition);
                Assert.Empty(EngineHost.Exceptions);
            }
        }

        [Fact]
        public void CompletedDivisionPromotesTheTopAndRelegatesTheBottom()
        {
            (int division, int position, int next)[] cases =
            {
                (5, 1, 6), (5, 30, 6), (5, 31, 5), (5, 69, 5), (5, 70, 4), (5, 100, 4),
                (12, 1, 12), (0, 100, 0),
            };
            foreach ((int division, int position, int next) in cases)
            {
                Leaderboard board = NewBoard(division);
                PlacePlayer(board, position);
                Assert.Equal(position, board.GetPlayerPosition());

                board.Complete();
                Assert.Equal(division, Save.Current.m_currentDivision);

                Save.Current.m_divisionEndTime = DateTime.Now.AddSeconds(-1);
                board.Complete();
                Assert.True(next == Save.Current.m_currentDivision, $"division {division}, position {position}: {Save.Current.m_currentDivision}");
                Assert.Equal(100, board.GetPlayerPosition());
                Assert.Equal(next, (int)board.CurrentDivisionsData.DIVISION);
            }
        }
    }
}
