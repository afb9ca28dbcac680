/*
 * Keeps local notifications in step with crate timers as the app gains and loses focus. Regaining
 * focus processes received notifications. Losing focus, unless an ad is showing, clears every
 * local notification, reschedules them from CrateManager's current state and saves local prefs.
 */
using System;
using UnityEngine;

public class NotificationManager : MonoBehaviour
{
    const int kFreeCrateAvailableNotificationDelay = 5;

    [SerializeField] ZalnoviaNotifications.ZalnoviaNotificationDef m_freeCrate = null;
    [SerializeField] ZalnoviaNotifications.ZalnoviaNotificationDef m_unclaimedFreeCrate = null;
    [SerializeField] ZalnoviaNotifications.ZalnoviaNotificationDef m_crateUnlocked = null;

    private bool m_didShowFreeCrateReadyNotification = false;

    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus) 
        {
            ZalnoviaNotifications.ProcessReceivedNotifications();
        } 
        else if (!ZalnoviaAds.IsShowingAd)
        {
            ScheduleNotifications();
        }
    }

    private void ScheduleNotifications()
    {
        // Clearing first lets each focus loss rebuild the full set without duplicates.
        ZalnoviaNotifications.RemoveAllLocalNotifications();


        if (ZalnoviaSingleton<CrateManager>.Get.IsFreeCrateAvailable)
        {
            // The reminder is added once per availability period. The flag stays set until a focus
            // loss finds no free crate, and it lives only in memory, so a restart resets it.
            if (!m_didShowFreeCrateReadyNotification)
            {
                // The shared serialized notification defs are edited in place before each add.
                m_freeCrate.m_sTitle = "Oops! You forgot to unlock a crate!";
                m_freeCrate.m_sBody = "Tap to collect";
                m_freeCrate.m_nBadgeNumber = 0;
                m_freeCrate.m_nFireSecondsFromNow = kFreeCrateAvailableNotificationDelay;
                ZalnoviaNotifications.AddLocalNotification(m_freeCrate);
                m_didShowFreeCrateReadyNotification = true;
            }
        }
        else
        {
            //Schedule a notification for the next time free crate available.
            m_unclaimedFreeCrate.m_sTitle = "The free crate is waiting for you!";
            m_unclaimedFreeCrate.m_sBody = "Tap to collect";
            m_unclaimedFreeCrate.m_nBadgeNumber = 0;
            // Fires when the next free crate arrives; the cast truncates, so 90.7 seconds fires at
            // 90.
            m_unclaimedFreeCrate.m_nFireSecondsFromNow = (int)ZalnoviaSingleton<CrateManager>.Get.SecondsUntilNextFreeCrate;
            ZalnoviaNotifications.AddLocalNotification(m_unclaimedFreeCrate);
            m_didShowFreeCrateReadyNotification = false;
        }

        //Schedule a notification for when crate currently being unlocks is ready.
        CrateRecord unlockingCrateRecord = ZalnoviaSingleton<CrateManager>.Get.GetUnlockingCrateRecord();
        if (unlockingCrateRecord != null)
        {
            // Fires after the crate's UnlockDuration; the title uses the name of the crate's Type
            // value.
            int seconds = (int)unlockingCrateRecord.UnlockDuration.TotalSeconds;
            m_crateUnlocked.m_sTitle = String.Format("{0} crate unlocked!", unlockingCrateRecord.Type.ToString());
            m_crateUnlocked.m_sBody = "Tap to collect";
            m_crateUnlocked.m_nBadgeNumber = 0;
            m_crateUnlocked.m_nFireSecondsFromNow = seconds;
            ZalnoviaNotifications.AddLocalNotification(m_crateUnlocked);
        }

        ZalnoviaPlayerPrefs.LocalPrefs.Save(true);
    }
}
