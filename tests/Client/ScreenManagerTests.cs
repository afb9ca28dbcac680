using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests.Client
{
    /// <summary>
    /// The screen manager through its own events, on the engine stand-in's frame loop, with small test views
    /// (tests/Client/ScreenManagerViews): two screens, one whose back action goes to a set screen, and a popup.
    /// </summary>
    public sealed class ScreenManagerTests : IDisposable
    {
        private readonly string m_previousResources;
        private readonly ZalnoviaScreenManager m_manager;

        public ScreenManagerTests()
        {
            EngineHost.Reset();
            m_previousResources = EngineHost.ResourcesFolder;
            EngineHost.ResourcesFolder = FindViews();
            EngineHost.LoadScene("ScreenManagerTest");
            m_manager = UnityEngine.Object.FindObjectOfType<ZalnoviaScreenManager>();

            // The manager asks the FTUE each frame whether the back key may be used: a game that never boots
            // stands behind Game.FTUE, with an FTUE manager that holds no flags (so the back key stays off).
            GameObject gameObject = new GameObject("Game");
            gameObject.SetActive(false);
            Game game = gameObject.AddComponent<Game>();
            typeof(Game).GetField("m_ftue", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, gameObject.AddComponent<FTUEManager>());
            SetGameInstance(game);

            EngineHost.RunFrame();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            SetGameInstance(null);
            EngineHost.ResourcesFolder = m_previousResources;
        }

        [Fact]
        public void GoingToAScreenLoadsItsViewAndOpensIt_ClosingThePreviousOne()
        {
            ZalnoviaScreenBase home = GoTo(ScreenNames.HomeScreen);
            Assert.True(home.IsOpen);
            Assert.Same(m_manager.transform, home.transform.parent);

            ZalnoviaScreenBase store = GoTo(ScreenNames.StoreScreen);
            Assert.True(store.IsOpen);
            Assert.Equal(ScreenNames.HomeScreen, store.Source);
            Assert.False(home.IsOpen);
            Assert.False(home.Canvases[0].enabled);

            Assert.Same(home, GoTo(ScreenNames.HomeScreen));
            Assert.True(home.IsOpen);
            Assert.False(store.IsOpen);
            Assert.Single(m_manager.GetComponentsInChildren<ZalnoviaScreenBase>(true), s => s.ScreenName == ScreenNames.HomeScreen);
        }

        [Fact]
        public void APopupStacksOverTheScreenAndCloses()
        {
            ZalnoviaScreenBase home = GoTo(ScreenNames.HomeScreen);

            ZalnoviaScreenManager.OpenPopup(PopupNames.YesNoPopup);
            Settle();
            Assert.True(m_manager.IsPopupOpen(PopupNames.YesNoPopup));
            ZalnoviaScreenBase popup = m_manager.GetComponentsInChildren<ZalnoviaScreenBase>(true).Single(s => s.IsPopup);
            Assert.Equal(PopupNames.YesNoPopup, popup.PopupName);
            Assert.True(popup.IsOpen);
            Assert.True(popup.GetLowestSortingOrder() > home.GetHighestSortingOrder());
            Assert.Same(home, m_manager.CurrentScreen);
            Assert.True(home.IsOpen);

            ZalnoviaScreenManager.ClosePopup(PopupNames.YesNoPopup);
            Settle();
            Assert.False(m_manager.IsPopupOpen(PopupNames.YesNoPopup));
            Assert.False(popup.IsOpen);
            Assert.True(home.IsOpen);
            Assert.Same(home, m_manager.CurrentScreen);
        }

        [Fact]
        public void BackReturnsAsTheScreensBackActionSays()
        {
            ZalnoviaScreenBase home = GoTo(ScreenNames.HomeScreen);
            ZalnoviaScreenBase store = GoTo(ScreenNames.StoreScreen);

            // Default back action of a screen: the screen it came from.
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.RaycastAndBack);
            Settle();
            Assert.Same(home, m_manager.CurrentScreen);
            Assert.True(home.IsOpen);
            Assert.False(store.IsOpen);

            // The cards screen's back action goes to the store, not to home where it came from.
            ZalnoviaScreenBase cards = GoTo(ScreenNames.CardsScreen);
            Assert.Equal(ScreenNames.HomeScreen, cards.Source);
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.RaycastAndBack);
            Settle();
            Assert.Same(store, m_manager.CurrentScreen);
            Assert.True(store.IsOpen);
            Assert.False(cards.IsOpen);
        }

        private ZalnoviaScreenBase GoTo(ScreenNames screen)
        {
            ZalnoviaScreenManager.GoToScreen(screen);
            Settle();
            Assert.NotNull(m_manager.CurrentScreen);
            Assert.Equal(screen, m_manager.CurrentScreen.ScreenName);
            return m_manager.CurrentScreen;
        }

        private void Settle()
        {
            Assert.True(EngineHost.RunUntil(() => m_manager.AllAssetsLoaded, 5f));
            EngineHost.RunFrame();
            Assert.Empty(EngineHost.Exceptions);
        }

        private static void SetGameInstance(Game game)
        {
            typeof(ZalnoviaSingleton<Game>).GetField("m_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, game);
        }

        private static string FindViews()
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "tests", "Client", "ScreenManagerViews");
                    if (Directory.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }
            throw new DirectoryNotFoundException("tests/Client/ScreenManagerViews");
        }
    }
}
