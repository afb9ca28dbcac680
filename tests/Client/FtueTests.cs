using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Zalnovia.Player;

namespace Tests.Client
{
    // The tutorial (FTUEManager and its configuration) from the boot of the client's start.
    public class FtueTests : IDisposable
    {
        private readonly string m_dataFolder = Path.Combine(Path.GetTempPath(), "ftue-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            EngineHost.Reset();
            Directory.Delete(m_dataFolder, true);
        }

        private PlayerHost Boot()
        {
            PlayerHost host = PlayerHost.Start(m_dataFolder, Loopback.FreePort(), null, false);
            Assert.True(host.Boot(60f), PlayerHost.DescribeScreen());
            // Game.IsLoaded stays set from an earlier boot in this process: wait for the login's FTUE resume too
            Assert.True(host.RunUntil(() => !Game.FTUE.IsFTUEInProgress || Game.FTUE.IsStepVisible, 60f), PlayerHost.DescribeScreen());
            host.RunUntilIdle(20f);
            return host;
        }

        private int ServerFlag(string name)
        {
            JObject state = JObject.Parse(File.ReadAllText(Path.Combine(m_dataFolder, "backend.json")));
            JToken player = Assert.Single(((JObject)state["Players"]).Properties()).Value;
            return (int?)player["FtueFlags"][name] ?? 0;
        }

        // The backend stand-in writes its state file after each answer: read between two writes
        private int SavedServerFlag(string name)
        {
            try
            {
                return ServerFlag(name);
            }
            catch (Exception e) when (e is IOException || e is Newtonsoft.Json.JsonException)
            {
                return 0;
            }
        }

        [Fact]
        public void NewSaveStartsTheTutorial()
        {
            using (PlayerHost host = Boot())
            {
                Assert.True(Game.FTUE.IsFTUEInProgress);
                Assert.True(Game.FTUE.IsFirstTimeUser);
                Assert.Equal("Intro", Game.FTUE.CurrentStepId);
                Assert.True(Game.FTUE.IsStepVisible);
                Assert.True(Game.ScreenManager.IsOverlayOpen(OverlayNames.FTUEIntroOverlay));
                Assert.NotEqual(ScreenNames.HomeScreen, Game.ScreenManager.CurrentScreen.ScreenName);
                Assert.Empty(EngineHost.Exceptions);
            }
        }

        [Fact]
        public void SkippedTutorialSavesItsFlagsAndTheNextBootGoesHome()
        {
            using (PlayerHost host = Boot())
            {
                Game.FTUE.Skip();
                Assert.True(host.RunUntil(() => Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.HomeScreen && PlayerHost.IsIdle, 20f));
                host.RunUntil(() => SavedServerFlag(FTUEManager.kEasyRace2FlagName) > 0, 20f);
                Assert.False(Game.FTUE.IsFTUEInProgress);
            }
            Assert.Equal((int)EFTUEFlagState.Completed, ServerFlag(FTUEManager.kEasyRace1FlagName));
            Assert.Equal((int)EFTUEFlagState.Completed, ServerFlag(FTUEManager.kEasyRace2FlagName));
            Assert.Equal((int)EFTUEFlagState.Completed, ServerFlag("StarterCards"));

            using (PlayerHost host = Boot())
            {
                Assert.Equal(ScreenNames.HomeScreen, Game.ScreenManager.CurrentScreen.ScreenName);
                Assert.False(Game.FTUE.IsFTUEInProgress);
                Assert.False(Game.FTUE.IsOnEasyRace);
                Assert.Empty(EngineHost.Exceptions);
            }
        }

        [Fact]
        public void BackFromTheTrainingRaceEquipsTheDefaultCardsAndTheTestDriversAndOpensTheBackendsTutorialCrate()
        {
            EngineHost.Reset();
            EngineHost.PersistentDataPath = m_dataFolder;
            EllaRiaManager<Save>.Create<SaveManager>();
            EllaRiaManager<Save>.ResetLocal(Game.k_saveName);
            Save.Current.m_currentFTUEStep = "BackFromTrainingRace";
            SaveManager.Save();

            using (PlayerHost host = Boot())
            {
                Assert.Equal(ScreenNames.HomeScreen, Game.ScreenManager.CurrentScreen.ScreenName);
                Assert.Equal("BackFromTrainingRace", Game.FTUE.CurrentStepId);
                Assert.False(Game.FTUE.IsFirstTimeUser);

                Assert.Equal(Game.SeriesList.FTUEPlayerLoadout.Driver1.GUID, Game.PlayeLoadout.Driver1.GUID);
                Assert.Equal(Game.SeriesList.FTUEPlayerLoadout.Driver2.GUID, Game.PlayeLoadout.Driver2.GUID);
                string[] defaults = Game.CardManager.GetDefaults();
                for (int i = 0; i < defaults.Length - 2; i++)
                {
                    Assert.True(Game.PlayeLoadout.IsEquipped(Game.CardManager.GetComponentCard(defaults[i], 1)), defaults[i]);
                    Assert.True(Game.CardManager.GetCardRecordAmount(defaults[i]) > 0, defaults[i]);
                }
                CrateManager crates = ZalnoviaSingleton<CrateManager>.Get;
                Assert.Contains(new[] { 0, 1, 2, 3 }, slot => crates.GetCrateRecordInSlot(slot) != null && crates.GetCrateRecordInSlot(slot).IsFTUECrate);

                // The training race's round-up brings the backend's tutorial crate, which unlocks and opens into its prizes; the free crate is untouched
                Game.MatchMaking.GetWinnings(newCrates => { });
                Assert.True(host.RunUntil(() => crates.GetCrateRecordInSlot(0).Id != null, 10f));
                Assert.True(crates.GetCrateRecordInSlot(0).IsFTUECrate);
                CrateReward[] prizes = crates.GetCrateRecordInSlot(0).Crate.GuaranteedPrizes;
                int[] owned = Array.ConvertAll(prizes, prize => Game.CardManager.GetCardRecordAmount(prize.ItemGuid));
                crates.UnlockCrate(crates.GetCrateRecordInSlot(0));
                Assert.True(host.RunUntil(() => crates.GetCrateRecordInSlot(0).Unlocked, 60f));
                crates.OpenCrate(crates.GetCrateRecordInSlot(0));
                Assert.True(host.RunUntil(() => crates.GetCrateRecordInSlot(0) == null, 10f));
                for (int i = 0; i < prizes.Length; i++)
                {
                    Assert.True(Game.CardManager.GetCardRecordAmount(prizes[i].ItemGuid) >= owned[i] + prizes[i].Amount, prizes[i].ItemGuid);
                }
                Assert.True(crates.IsFreeCrateAvailable);
                Assert.Empty(EngineHost.Exceptions);
            }
        }

        [Fact]
        public void InputBlockerFindsTheTaggedControlInAnOpenScreen()
        {
            using (PlayerHost host = Boot())
            {
                FTUEInputBlocker blocker = UnityEngine.Object.FindObjectOfType<FTUEUI>().InputBlocker;
                blocker.gameObject.SetActive(true);
                RectTransform area = blocker.GetComponent<RectTransform>();
                Vector2 unmoved = area.offsetMin;

                blocker.SetCustomTag("NoSuchControl");
                Assert.Equal(unmoved, area.offsetMin);

                blocker.SetCustomTag("AcceptButton");
                Assert.Equal(new Vector2(-20f, -20f), area.offsetMin);
                Assert.Equal(new Vector2(20f, 20f), area.offsetMax);
            }
        }
    }
}
