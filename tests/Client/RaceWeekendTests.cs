using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;
using Zalnovia.Player;

namespace Tests.Client
{
    /// <summary>
    /// Race weekends through the client's start: from the game mode screen to the weekend's first race, and a join the
    /// player can't afford.
    /// </summary>
    public sealed class RaceWeekendTests : IDisposable
    {
        private const string k_screens = "/ZalnoviaUI/";

        private readonly string m_dataFolder = Path.Combine(Path.GetTempPath(), "raceweekend-" + Guid.NewGuid().ToString("N"));
        private PlayerHost m_host;

        public RaceWeekendTests()
        {
            EngineHost.Reset();
            ReturningPlayer.SaveWithTutorialDone(m_dataFolder);
        }

        public void Dispose()
        {
            m_host?.Dispose();
            EngineHost.Reset();
            try { Directory.Delete(m_dataFolder, true); } catch (IOException) { }
        }

        private void BootToHome()
        {
            m_host = PlayerHost.Start(m_dataFolder, Loopback.FreePort(), null, false);
            Assert.True(m_host.Boot(60f), PlayerHost.DescribeScreen());
            Assert.Equal(ScreenNames.HomeScreen, Game.ScreenManager.CurrentScreen.ScreenName);
        }

        private void Press(string path)
        {
            m_host.Press(k_screens + path);
            m_host.RunUntilIdle(10f);
        }

        private static T Open<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        [Fact]
        public void JoiningRecordsTheWeekendAndItsRoundThenItsFirstRaceGoesToMatchmaking()
        {
            BootToHome();
            Press("HomeScreen(Clone)/Canvas/RaceButton");
            Press("GameModeScreen(Clone)/Canvas/RaceWeekendButton");
            Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.RaceWeekendRulesPopup));
            Press("RaceWeekendRulesPopup(Clone)/Canvas/ContinueButton");
            Assert.Equal(ScreenNames.RaceWeekendDifficultyScreen, Game.ScreenManager.CurrentScreen.ScreenName);

            Press("RaceWeekendDifficultyScreen(Clone)/Canvas/ContinueButton");
            Assert.True(PlayerHost.Find(k_screens + "RaceWeekendJoinPopup(Clone)/Canvas/Rounds/Q1/Current")[0].activeSelf);
            Assert.False(PlayerHost.Find(k_screens + "RaceWeekendJoinPopup(Clone)/Canvas/Rounds/Q2/Current")[0].activeSelf);
            Press("RaceWeekendJoinPopup(Clone)/Canvas/ConfirmButton");

            Assert.True(Save.Current.m_didEnterRaceWeekend);
            Assert.Equal(0, Save.Current.m_raceWeekendDifficulty);
            Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.RaceWeekendJoinConfirmPopup));
            Press("RaceWeekendJoinConfirmPopup(Clone)/Canvas/ContinueButton");
            Assert.Equal(ScreenNames.RaceWeekendScreen, Game.ScreenManager.CurrentScreen.ScreenName);

            Press("RaceWeekendScreen(Clone)/Canvas/PlayButton");
            Assert.Equal("Stadium Grand Prix", PlayerHost.Find(k_screens + "RaceWeekendEntryFeePopup(Clone)/Canvas/Track/Name")[0].GetComponent<ZalnoviaText>().text);
            Press("RaceWeekendEntryFeePopup(Clone)/Canvas/ConfirmButton");

            Assert.True(Game.SeriesList.IsRaceWeeekend);
            Assert.Equal(ScreenNames.MatchmakingScreen, Game.ScreenManager.CurrentScreen.ScreenName);
            Assert.True(m_host.RunUntil(() => Save.Current.m_raceWeekendRacesInRound == 1, 10f));
            Assert.Equal(ERaceWeekendRound.Qualifying1, Game.RaceWeekend.CurrentRound);
            Assert.True(m_host.RunUntil(() => Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.QualifyingScreen, 30f));
            Assert.True(PlayerHost.Find(k_screens + "QualifyingScreen(Clone)/Header/RaceWeekend")[0].activeSelf);
            Assert.Empty(EngineHost.Exceptions);

            // Home ends the weekend's race (its cars meet the race gone in their last Update): a local match after it is not counted in the weekend
            ZalnoviaScreenManager.GoToScreen(ScreenNames.HomeScreen);
            m_host.RunUntilIdle(10f);
            Press("HomeScreen(Clone)/Canvas/RaceButton");
            Press("GameModeScreen(Clone)/Canvas/LocalMatchButton");
            Press("SeriesScreen(Clone)/Canvas/RaceButton");
            Assert.True(m_host.RunUntil(() => UIMatchmakingScreen.FoundMatch, 30f));
            Assert.False(Game.SeriesList.IsRaceWeeekend);
            Assert.Equal(1, Save.Current.m_raceWeekendRacesInRound);
        }

        [Fact]
        public void RefusedEntryOpensNotEnoughCurrencyAndChangesNothing()
        {
            BootToHome();
            RaceWeekendData.Difficulty hardest = Game.RaceWeekend.Difficulties[Game.RaceWeekend.Difficulties.Length - 1];
            Assert.True(hardest.EntryFee > Save.Current.SoftCurrency);
            int coins = Save.Current.SoftCurrency;

            ZalnoviaScreenManager.OpenPopup(PopupNames.RaceWeekendJoinPopup, new UIRaceWeekendJoinPopup.Data(hardest));
            m_host.RunUntilIdle(10f);
            Open<UIRaceWeekendJoinPopup>().Confirm();
            m_host.RunUntilIdle(10f);

            Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.NotEnoughCurrencyPopup));
            Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.RaceWeekendJoinConfirmPopup));
            Assert.False(Save.Current.m_didEnterRaceWeekend);
            Assert.Equal(0, Save.Current.m_raceWeekendDifficulty);
            Assert.Equal(coins, Save.Current.SoftCurrency);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
