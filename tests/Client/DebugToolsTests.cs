using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using QuaroLia;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zalnovia.Player;

namespace Tests.Client
{
    // The debug panel's sections through the Player: its IMGUI buttons are pressed as a script's debug steps press them.
    public class DebugToolsTests : IDisposable
    {
        private const string k_raceButton = "/ZalnoviaUI/HomeScreen(Clone)/Canvas/RaceButton";
        private const string k_raceDebugOverlay = "/ZalnoviaUI/RaceDebugOverlay(Clone)/Canvas/";

        private readonly string m_dataFolder = Path.Combine(Path.GetTempPath(), "debugtools-" + Guid.NewGuid().ToString("N"));
        private readonly PlayerHost m_host;
        private readonly string m_lastStep;

        public DebugToolsTests()
        {
            EngineHost.Reset();
            EngineHost.PersistentDataPath = m_dataFolder;
            EllaRiaManager<Save>.Create<SaveManager>();
            EllaRiaManager<Save>.ResetLocal(Game.k_saveName);
            m_lastStep = Resources.Load<FTUEConfiguration>("Data/FTUE/FTUEConfiguration").GetLastStep().Id;
            Save.Current.m_currentFTUEStep = m_lastStep;
            SaveManager.Save();

            m_host = PlayerHost.Start(m_dataFolder, Loopback.FreePort(), null, false);
            Assert.True(m_host.Boot(60f), PlayerHost.DescribeScreen());
            Assert.Equal(ScreenNames.HomeScreen, Game.ScreenManager.CurrentScreen.ScreenName);
        }

        public void Dispose()
        {
            DebugPanel.Close();
            m_host.Dispose();
            EngineHost.Reset();
            try { Directory.Delete(m_dataFolder, true); } catch (IOException) { }
        }

        [Fact]
        public void ClearingTheSaveThroughTheDebugPanelGivesANewSaveOnTheNextBoot()
        {
            Game before = Game.Get;
            m_host.PressDebug("Debug");
            m_host.PressDebug("Clear Save");

            // The game restarts itself a second later: the boot scene is built again, logs in anew (the tokens are gone) and boots the fresh save
            Assert.True(m_host.RunUntil(() => before == null && UnityEngine.Object.FindObjectOfType<Game>() != null
                && ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn && PlayerHost.HasBooted, 60f), PlayerHost.DescribeScreen());
            m_host.RunUntilIdle(10f);
            Assert.False(DebugPanel.IsOpen);
            Assert.True(Game.FTUE.IsFTUEInProgress);
            Assert.NotEqual(m_lastStep, Save.Current.m_currentFTUEStep);
            Assert.Empty(EngineHost.Exceptions);

            // What is on disk is that new save
            Assert.True(EllaRiaManager<Save>.LoadlLocal(Game.k_saveName));
            Assert.NotEqual(m_lastStep, Save.Current.m_currentFTUEStep);
        }

        [Fact]
        public void APressRecordedFromTheDebugPanelAppearsInTheAppiumScript()
        {
            m_host.PressDebug("Debug");
            m_host.PressDebug("Start Recording");
            m_host.PressDebug("Close");
            m_host.Press(k_raceButton);
            m_host.RunUntilIdle(10f);

            // Opening the panel again stops the recording; Save writes the script where the Player can play it
            m_host.PressDebug("Debug");
            Assert.False(ZalnoviaAppium.IsRecording);
            m_host.PressDebug("Save");

            string script = ZalnoviaAppium.TestScript;
            Assert.StartsWith("Feature: SmokeTest", script);
            Assert.Contains("\tWhen I press the button with path \"" + k_raceButton + "\"", script);
            AppiumScript saved = AppiumScript.Load(Path.Combine(m_dataFolder, "AppiumTest.feature"));
            Assert.Equal(k_raceButton, Assert.Single(saved.Steps).Path);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void RatingTheGameFromTheRatePopupClaimsTheRatingReward()
        {
            int cash = Save.Current.PremiumCurrency;
            m_host.PressDebug("Debug");
            m_host.PressDebug("Show Rate Game Popup");
            m_host.RunUntilIdle(10f);
            m_host.Press("/ZalnoviaUI/RateTheGamePopup(Clone)/Canvas/RateButton");

            // The backend grants the content's ratingRewardHardCurrency (10) and the save no longer offers the popup
            Assert.True(m_host.RunUntil(() => Save.Current.PremiumCurrency != cash, 10f), PlayerHost.DescribeScreen());
            Assert.Equal(cash + 10, Save.Current.PremiumCurrency);
            Assert.True(Save.Current.m_didGetRatePopupReward);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheTrackTesterRacesOnTheFakeServerAndTheRaceDebugOverlayPausesStepsAndSpeedsThatRace()
        {
            // The work scene opens next to the boot scene, as the Player opens it (ZALNOVIA_PLAYER_SCENE)
            SceneManager.LoadSceneAsync("TrackTester", LoadSceneMode.Additive);
            Assert.True(m_host.RunUntil(() => Game.RaceMode == RaceMode.Race && UnityEngine.Object.FindObjectOfType<UIRaceDebugOverlay>() != null, 30f), PlayerHost.DescribeScreen());
            m_host.RunUntilIdle(10f);
            Assert.Equal(ScreenNames.RaceScreen, Game.ScreenManager.CurrentScreen.ScreenName);
            Assert.Contains("Local: Race", PlayerHost.Find(k_raceDebugOverlay + "SessionInfo")[0].GetComponent<ZalnoviaText>().text);

            m_host.Press(k_raceDebugOverlay + "Pause");
            float paused = FakeServer.Race.ElapsedRealTime;
            m_host.RunFor(1f);
            Assert.Equal(paused, FakeServer.Race.ElapsedRealTime);
            m_host.Press(k_raceDebugOverlay + "Step");
            float stepped = FakeServer.Race.ElapsedRealTime;
            Assert.True(stepped > paused);
            m_host.RunFor(1f);
            Assert.Equal(stepped, FakeServer.Race.ElapsedRealTime);

            // The next car up the order is followed and described
            ZalnoviaText carInfo = PlayerHost.Find(k_raceDebugOverlay + "CarInfo")[0].GetComponent<ZalnoviaText>();
            string player = carInfo.text;
            m_host.Press(k_raceDebugOverlay + "NextCar");
            m_host.RunFor(0.5f);
            Assert.NotEqual(player, carInfo.text);

            m_host.Press(k_raceDebugOverlay + "FastFwd");
            Assert.True(m_host.RunUntil(() => Game.RaceMode == RaceMode.Finished, 90f), PlayerHost.DescribeScreen());
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
