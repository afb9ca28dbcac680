using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Client
{
    public class FoundationsSaveTests : IDisposable
    {
        private const string k_saveName = "save";
        private readonly string m_dataFolder;

        public FoundationsSaveTests()
        {
            EngineHost.Reset();
            m_dataFolder = Path.Combine(Path.GetTempPath(), "foundations-save-" + Guid.NewGuid().ToString("N"));
            EngineHost.PersistentDataPath = m_dataFolder;
            EllaRiaManager<Save>.Create<SaveManager>();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Directory.Delete(m_dataFolder, true);
        }

        [Fact]
        public void ProgressSavedBySaveManagerLoadsBackFromSaveDat()
        {
            Assert.False(EllaRiaManager<Save>.HasSave(k_saveName));
            EllaRiaManager<Save>.ResetLocal(k_saveName);

            Save save = Save.Current;
            Assert.True(save.m_firstTimeSetup);
            save.m_firstTimeSetup = false;
            save.m_playerName = "Team Test";
            save.m_racesFinished = 4;
            save.m_currentFTUEStep = "Step7";
            save.UpdateProfileFromServer(new Dictionary<string, object>
            {
                { "softCurrency", 1250L },
                { "hardCurrency", 30L },
                { "currentSeries", 1L },
                { "seriesFlags0", 12L },
                { "seriesFlags1", 3L },
            });
            SaveManager.Save();

            Assert.True(File.Exists(Path.Combine(m_dataFolder, "save.dat")));
            EllaRiaManager<Save>.ClearLocal();
            Assert.True(EllaRiaManager<Save>.HasSave(k_saveName));
            Assert.True(EllaRiaManager<Save>.LoadlLocal(k_saveName));

            Save loaded = Save.Current;
            Assert.NotSame(save, loaded);
            Assert.False(loaded.m_firstTimeSetup);
            Assert.Equal("Team Test", loaded.m_playerName);
            Assert.Equal(4, loaded.m_racesFinished);
            Assert.Equal("Step7", loaded.m_currentFTUEStep);
            Assert.Equal(1250, loaded.SoftCurrency);
            Assert.Equal(30, loaded.PremiumCurrency);
            Assert.Equal(1, loaded.GetCurrentSeries());
            Assert.Equal(3, loaded.GetSeriesFlags(1));
            Assert.Equal(15, loaded.GetTotalFlags());
            Assert.True(loaded.ShouldShowRateThisApp());
        }

        [Fact]
        public void DamagedSaveDatDoesNotLoad()
        {
            File.WriteAllText(Path.Combine(m_dataFolder, "save.dat"), "{ not a save");

            Assert.True(EllaRiaManager<Save>.HasSave(k_saveName));
            Assert.False(EllaRiaManager<Save>.LoadlLocal(k_saveName));

            // An empty save.dat (a write that never finished) deserializes to nothing: a new save is made.
            File.WriteAllText(Path.Combine(m_dataFolder, "save.dat"), "");
            Assert.False(EllaRiaManager<Save>.LoadlLocal(k_saveName));
        }
    }
}
