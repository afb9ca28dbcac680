/*
 * A tabbed card screen with components, drivers and boosts tabs, each with a notification badge
 * and its own overlay. Selecting a tab hides the previous one, shows the new one and writes its
 * overlay into the last slot of the base Overlays array. It also zeroes that tab's saved
 * notification count and broadcasts CardsNotificationsChange, which re-runs the badge update.
 */
using UnityEngine;
using ZalnoviaUI;
using QuaroLia;
using System;

public class UICardScreen : ZalnoviaScreenBase
{
    [Header("Cards Screen")]
    [SerializeField] private Screen m_components;
    [SerializeField] private Screen m_drivers;
    [SerializeField] private Screen m_boosts;
    private Screen m_currentScreen;
    bool m_isFirstTimeViewing = true;

    /// <summary>
    /// Serializable so each tab's animator, badge and overlay are set in the inspector; Show and
    /// Hide flip the "On" animator bool and route the matching open or close overlay event.
    /// </summary>
    [Serializable]
    private class Screen
    {
        public ZalnoviaAnimatedUI Tab;
        public NotificationBadge Notifications;
        public OverlayNamesClass Overlay = new OverlayNamesClass(OverlayNames.None);

        public void Show()
        {
            Tab.SetBool("On", true);
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenOverlay, Overlay.Value);
        }
        public void Hide()
        {
            Tab.SetBool("On", false); 
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.CloseOverlay, Overlay.Value);
        }
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        // Badges re-read the saved counts whenever inventory or card notifications change,
        // including the change each Show method broadcasts after clearing a count.
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(UpdateNotificatinoBadges, F1EventCode.InventoryChanged));
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(UpdateNotificatinoBadges, F1EventCode.CardsNotificationsChange));
        UpdateNotificatinoBadges();

        // The drivers tab is forced when the first-time flow asks for new drivers or on the first
        // visit; otherwise the tab from the previous visit stays selected.
        if (Game.FTUE.ShouldScrollToNewDrivers)
        {
            ShowDrivers();
        }       
        else if(m_isFirstTimeViewing)
        {
            m_isFirstTimeViewing = false;
            ShowDrivers();
        }
    }

    private void UpdateNotificatinoBadges()
    {
        m_components.Notifications.Count = Save.Current.m_partCardsNotifications;
        m_drivers.Notifications.Count = Save.Current.m_driverCardsNotifications;
        m_boosts.Notifications.Count = Save.Current.m_boostCardsNotifications;
    }

    public void ShowDrivers()
    {
        Show(m_drivers);

        Save.Current.m_driverCardsNotifications = 0;
        EventRouter.Global.RouteEvent(F1EventCode.CardsNotificationsChange);
    }

    public void ShowVehicles()
    {
        Show(m_components);

        Save.Current.m_partCardsNotifications = 0;
        EventRouter.Global.RouteEvent(F1EventCode.CardsNotificationsChange);
    }

    public void ShowBoosts()
    {
        Show(m_boosts);
        Save.Current.m_boostCardsNotifications = 0;
        EventRouter.Global.RouteEvent(F1EventCode.CardsNotificationsChange);
    }

    private void Show(Screen screenToShow)
    {
        // Re-selecting the current tab returns early so its overlay is not routed again, though
        // the calling Show method still clears its count.
        if(m_currentScreen == screenToShow) return;

        if(m_currentScreen != null) m_currentScreen.Hide();
        screenToShow.Show();
        m_currentScreen = screenToShow;

        // The last overlay is reserved to update when tab is selected, since each tab has different overlays.
        Overlays[Overlays.Length - 1] = m_currentScreen.Overlay;
    }
}
