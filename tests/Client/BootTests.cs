using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;
using Zalnovia.Player;

namespace Tests.Client
{
    public class BootTests : IDisposable
    {
        private readonly string m_dataFolder = Path.Combine(Path.GetTempPath(), "boot-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            EngineHost.Reset();
            Directory.Delete(m_dataFolder, true);
        }

        [Fact]
        public void ReturningPlayerWithTutorialDoneBootsToHomeScreen()
        {
            EngineHost.Reset();
            ReturningPlayer.SaveWithTutorialDone(m_dataFolder);

            using (PlayerHost host = PlayerHost.Start(m_dataFolder, Loopback.FreePort(), null, false))
            {
                Assert.True(host.Boot(60f), PlayerHost.DescribeScreen());

                Assert.Equal(ScreenNames.HomeScreen, Game.ScreenManager.CurrentScreen.ScreenName);
                Assert.True(Game.ScreenManager.IsOverlayOpen(OverlayNames.PlayerBar));
                Assert.True(Game.ScreenManager.IsOverlayOpen(OverlayNames.BottomBar));
                Assert.True(ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn);
                Assert.True(ZalnoviaSingleton<StoreManager>.Get.IsReady);
                Assert.Empty(EngineHost.Exceptions);
            }
        }
    }
}
