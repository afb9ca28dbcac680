using UnityEngine;

/// <summary> UI for bottom-bar of the app to navigate between three main screens</summary>
public class UIBottomBar : ZalnoviaScreenBase
{
    /// <summary> Sliding highlight between three buttons</summary>
    [Header("Bottom Bar")]
    [SerializeField] private ZalnoviaAnimatedUI m_highlightAnimator = null;

    /// <summary> Notification badge on top of cards button - shows how many cards in loadout can be upgraded</summary>
    [SerializeField] private NotificationBadge m_cardsNotificationBadge = null;

    /// <summary> Notification badge on top of store button - shows premium cards in store to be purchased </summary>
    [SerializeField] private GameObject m_storeNewCardsMessage = null;

    /// <summary> Current screen being shown to update the highlight position</summary>
    private ScreenNames currentScreenName;

    private bool isSwiping = false;

    private Vector3 inputPosition;

    private bool m_didUpdateStoreCardsBadge;

    /// <summary>
    /// The flag is reset so the store badge is worked out again once the store becomes ready after
    /// this transition.
    /// </summary>
    public override void OnWillTransitionIn() {
        base.OnWillTransitionIn();
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(updateNotificationCount, F1EventCode.InventoryChanged));
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(updateNotificationCount, F1EventCode.CardsNotificationsChange));

        m_didUpdateStoreCardsBadge = false;
        m_storeNewCardsMessage.SetActive(false);
    }

    void Update() {
        ZalnoviaScreenBase screen = Game.ScreenManager.CurrentScreen;
        // Highlight triggers fire only when the screen changes, not every frame.
        if (screen != null && screen.ScreenName != currentScreenName) {
            currentScreenName = screen.ScreenName;

            // Update animation highlight between screens
            if (currentScreenName == ScreenNames.HomeScreen) {
                m_highlightAnimator.SetTrigger("Home");
            }
            else if (currentScreenName == ScreenNames.CardsScreen) {
                m_highlightAnimator.SetTrigger("Team");
            }
            else if (currentScreenName == ScreenNames.StoreScreen) {
                m_highlightAnimator.SetTrigger("Store");
            }
        }

        // The badge is checked once, on the first frame the store is ready; later updates come
        // from inventory and card notification events.
        if (!m_didUpdateStoreCardsBadge && StoreManager.Get.IsReady) {
            UpdateStoreCardsBadge();
            m_didUpdateStoreCardsBadge = true;
        }

        UpdateSwipeToNavigate();
    }

    private void UpdateStoreCardsBadge() {
        // The store badge always stays hidden while the FTUE is in progress.
        bool active = StoreManager.Get.HasNewCardsInStore() && !Game.FTUE.IsFTUEInProgress;
        m_storeNewCardsMessage.SetActive(active);
    }

    void UpdateSwipeToNavigate() {
        // Ignore the swipe if current screen does not support it
        if (Game.FTUE.IsFTUEInProgress == true || Game.ScreenManager.IsAnyPopupOpen()) {
            isSwiping = false;
            return;
        }

        if (Input.GetMouseButtonDown(0)) {
            inputPosition = Input.mousePosition;
            isSwiping = true;
        }

        if (isSwiping && Input.GetMouseButtonUp(0)) {
            Vector3 endInputPosition = Input.mousePosition;
            Vector3 deltaInputSwipe = endInputPosition - inputPosition;
            // The threshold is 30% of the screen width, e.g. 324 px on a 1080 px wide screen.
            float minSwipeThreshold = Screen.width * 0.3f;

            // Ignore swipe if user is scrolling up or down
            if (deltaInputSwipe.y < 50.0f) {
                // A right swipe goes Cards to Home to Store, and a left swipe goes the reverse
                // way. Swipes that would go past either end do nothing.
                if (deltaInputSwipe.x > minSwipeThreshold) {
                    if (currentScreenName == ScreenNames.CardsScreen) {
                        ZalnoviaScreenManager.GoToScreen(ScreenNames.HomeScreen);
                    } else if (currentScreenName == ScreenNames.HomeScreen) {
                        ZalnoviaScreenManager.GoToScreen(ScreenNames.StoreScreen);
                    }
                } else if (deltaInputSwipe.x < -minSwipeThreshold) {
                    if (currentScreenName == ScreenNames.StoreScreen) {
                        ZalnoviaScreenManager.GoToScreen(ScreenNames.HomeScreen);
                    } else if (currentScreenName == ScreenNames.HomeScreen) {
                        ZalnoviaScreenManager.GoToScreen(ScreenNames.CardsScreen);
                    }
                }
            }
        }
    }

    public override void RefreshContent(object payload) {
        base.RefreshContent(payload);
        updateNotificationCount();
    }

    public void ClickHomeButton() {
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.HomeScreen);
    }

    public void ClickCardsButton() {
        // The badge count is refreshed before leaving for the cards screen.
        updateNotificationCount();
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.CardsScreen);
    }

    public void ClickStoreButton() {
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.StoreScreen);
    }

    private void updateNotificationCount(object payload = null) {
        // payload is unused; its null default lets this serve both as an event handler and as a
        // direct call.
        m_cardsNotificationBadge.Count = EllaRiaManager<Save>.Current.GetTotalNewCards();

        // Update store notification badge
        UpdateStoreCardsBadge();
    }
}
