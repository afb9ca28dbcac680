using System;
using System.Collections;
using UnityEngine;
using Xunit;

namespace Tests.Client
{
    public class FoundationsEventTests : IDisposable
    {
        public FoundationsEventTests()
        {
            EngineHost.Reset();
        }

        public void Dispose()
        {
            EngineHost.Reset();
        }

        [Fact]
        public void EventWaiterReceivesTheRoutedEventAndItsSubscriptionEnds()
        {
            EventRouter router = new EventRouter();
            EventWaiter waiter = new EventWaiter();
            IEnumerator wait = waiter.WaitForValues(router, F1EventCode.TrackSet);

            Assert.True(wait.MoveNext());
            router.RouteEvent(F1EventCode.InventoryChanged, "other");
            Assert.True(wait.MoveNext());

            router.RouteEvent(F1EventCode.TrackSet, "track");
            Assert.False(wait.MoveNext());
            Assert.Equal(F1EventCode.TrackSet, waiter.Resut);
            Assert.Equal("track", waiter.Parameter);

            int calls = 0;
            router.AddHandlerForAll((EventRouter.Handler0)(() => calls++));
            router.RouteEvent(F1EventCode.TrackSet, "again");
            Assert.Equal("track", waiter.Parameter);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void DisposedSubscriptionGetsNoMoreEventsEvenWhenDisposedWhileRouting()
        {
            EventRouter router = new EventRouter();
            int first = 0;
            int second = 0;
            RouterSubscription firstSubscription = null;
            firstSubscription = router.Subscribe(() => { first++; firstSubscription.Dispose(); }, F1EventCode.CurrencyChanged);
            RouterSubscription secondSubscription = router.Subscribe((Enum code, object parameter) => second++, F1EventCode.CurrencyChanged, F1EventCode.CardsChanged);

            router.RouteEvent(F1EventCode.CurrencyChanged);
            router.RouteEvent(F1EventCode.CurrencyChanged);
            Assert.Equal(1, first);
            Assert.Equal(2, second);

            secondSubscription.Dispose();
            router.RouteEvent(F1EventCode.CardsChanged);
            router.RouteEvent(F1EventCode.CurrencyChanged);
            Assert.Equal(2, second);
        }

        [Fact]
        public void RoutingWithSeveralArgumentsHandsTheHandlerOneArray()
        {
            EventRouter router = new EventRouter();
            object received = null;
            using (router.Subscribe((Enum code, object parameter) => received = parameter, GameEventCode.Network_RequestFailed))
            {
                router.RouteEvent(GameEventCode.Network_RequestFailed, 503, "Service Unavailable");
            }

            object[] values = Assert.IsType<object[]>(received);
            Assert.Equal(503, (int)values[0]);
            Assert.Equal("Service Unavailable", (string)values[1]);
        }

        [Fact]
        public void PersistentEventReachesALaterSubscriberOnTheNextFrame()
        {
            GameObject host = new GameObject("Game");
            Game game = host.AddComponent<Game>();
            game.enabled = false;
            EngineHost.Exceptions.Clear();

            EventRouter router = new EventRouter();
            router.RoutePersistentEvent(BootCodes.BOOT_PlatformInitialized, "ready");

            object received = null;
            Enum code = null;
            router.Subscribe((Enum c, object parameter) => { code = c; received = parameter; }, BootCodes.BOOT_PlatformInitialized);
            Assert.Null(code);

            EngineHost.RunFrames(2);
            Assert.Equal(BootCodes.BOOT_PlatformInitialized, code);
            Assert.Equal("ready", received);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
