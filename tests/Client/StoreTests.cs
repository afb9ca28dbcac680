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
    /// <summary>A returning player (tutorial done) booted to the Home screen through the Player's frame loop, with the backend stand-in on a free loopback port.</summary>
    internal sealed class HomeBoot : IDisposable
    {
        private readonly string m_dataFolder = Path.Combine(Path.GetTempPath(), "home-" + Guid.NewGuid().ToString("N"));

        public PlayerHost Host { get; private set; }

        public HomeBoot()
        {
            EngineHost.Reset();
            ReturningPlayer.SaveWithTutorialDone(m_dataFolder);

            int port = Loopback.FreePort();
            Host = PlayerHost.Start(m_dataFolder, port, null, false);
            Assert.True(Host.Boot(60f), PlayerHost.DescribeScreen());
            Assert.Equal(ScreenNames.HomeScreen, Game.ScreenManager.CurrentScreen.ScreenName);
        }

        // A press once what is open has settled, as the Player's script steps do (input is held for a moment after a screen loads)
        public void Press(string path)
        {
            Host.RunFor(0.5f);
            Host.Press(path);
        }

        public void WaitFor(Func<bool> condition)
        {
            Assert.True(Host.RunUntil(condition, 60f), PlayerHost.DescribeScreen() + string.Join("\n", EngineHost.Exceptions));
        }

        public void Dispose()
        {
            Host.Dispose();
            EngineHost.Reset();
            try { Directory.Delete(m_dataFolder, true); } catch (IOException) { }
        }
    }

    /// <summary>The store screen as a player uses it: entries from the backend's store content, bought through StoreManager and BackendAPI.</summary>
    public sealed class StoreTests : IDisposable
    {
        private readonly HomeBoot m_game = new HomeBoot();

        public void Dispose()
        {
            m_game.Dispose();
        }

        private const string k_items = "/ZalnoviaUI/StoreScreen(Clone)/Canvas/Scroll/Content/";

        private void OpenStore()
        {
            m_game.Press("/ZalnoviaUI/BottomBar(Clone)/Canvas/StoreButton");
            m_game.WaitFor(() => Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.StoreScreen && PlayerHost.IsIdle);
        }

        // The balances as the server has them (every answer carries the player's "user")
        private void AskServer()
        {
            bool answered = false;
            Game.NetworkRequest("api/user/timesync", null, response => answered = true);
            m_game.WaitFor(() => answered);
        }

        [Fact]
        public void BuyingCoinsWithEnoughCashTakesThePriceGrantsTheCoinsAndThePlayerBarShowsThem()
        {
            Assert.Equal(500, Save.Current.SoftCurrency);
            Assert.Equal(20, Save.Current.PremiumCurrency);

            OpenStore();
            m_game.Press(k_items + "GoldSection/Gold/Gold - Item 0");
            m_game.WaitFor(() => Save.Current.SoftCurrency != 500 && !Game.ScreenManager.IsPopupOpen(PopupNames.LoadingPopup));

            Assert.Equal(1500, Save.Current.SoftCurrency);
            Assert.Equal(10, Save.Current.PremiumCurrency);
            Assert.Equal(1, StoreManager.Get.SoftCurrency.Single(i => i.DisplayName == "STORE_SOFT_SMALL").NumberPurchased);
            UIPlayerBar bar = UnityEngine.Object.FindObjectOfType<UIPlayerBar>();
            Assert.Equal("1,500", bar.transform.Find("Canvas/Coins").GetComponent<ZalnoviaTextPro>().text);
            Assert.Equal("10", bar.transform.Find("Canvas/Cash").GetComponent<ZalnoviaTextPro>().text);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void BuyingWithTooLittleCashOpensTheNotEnoughCurrencyPopupAndChargesNothing()
        {
            OpenStore();
            m_game.Press(k_items + "GoldSection/Gold/Gold - Item 1");
            m_game.WaitFor(() => Game.ScreenManager.IsPopupOpen(PopupNames.NotEnoughCurrencyPopup) && PlayerHost.IsIdle);

            Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.LoadingPopup));
            UINotEnoughCurrencyPopup popup = UnityEngine.Object.FindObjectOfType<UINotEnoughCurrencyPopup>();
            Assert.True(popup.transform.Find("Canvas/PremiumCurrency").gameObject.activeSelf);
            Assert.False(popup.transform.Find("Canvas/SoftCurrency").gameObject.activeSelf);

            // What it offers: the store's cash section
            popup.GoToStore();
            m_game.WaitFor(() => !Game.ScreenManager.IsPopupOpen(PopupNames.NotEnoughCurrencyPopup) && PlayerHost.IsIdle);
            Assert.Equal(ScreenNames.StoreScreen, Game.ScreenManager.CurrentScreen.ScreenName);

            // The server agrees that nothing was spent
            AskServer();
            Assert.Equal(500, Save.Current.SoftCurrency);
            Assert.Equal(20, Save.Current.PremiumCurrency);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ARealMoneyPurchaseIsAnsweredUnpaidAndGrantsNothing()
        {
            StoreItem pack = StoreManager.Get.PremiumCurrency.Single(i => i.DisplayName == "STORE_HARD_SMALL");
            Assert.True(pack.IsIAP);
            bool paid = false;
            bool failed = false;

            StoreManager.Get.PurchaseItem(pack, true, () => paid = true, () => failed = true);
            m_game.WaitFor(() => failed && !Game.ScreenManager.IsPopupOpen(PopupNames.LoadingPopup));

            Assert.False(paid);
            Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.NotEnoughCurrencyPopup));
            AskServer();
            Assert.Equal(20, Save.Current.PremiumCurrency);
            Assert.Equal(500, Save.Current.SoftCurrency);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
