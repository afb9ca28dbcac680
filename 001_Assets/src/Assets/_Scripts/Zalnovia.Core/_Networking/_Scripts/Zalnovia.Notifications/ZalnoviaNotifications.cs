// Stands in for the device's local notification service: notifications are scheduled, cancelled and, once due, received and printed, with the game in front or left.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class ZalnoviaNotifications : ZalnoviaSingleton<ZalnoviaNotifications>
{
    [Serializable]
    public class ZalnoviaNotificationDef
    {
        public string m_sTitle;
        public string m_sBody;
        public int m_nBadgeNumber;
        public int m_nFireSecondsFromNow;
    }

    private class Scheduled
    {
        public string m_title;
        public string m_body;
        public Timer m_timer;
    }

    private static readonly List<Scheduled> s_scheduled = new List<Scheduled>();
    private static readonly List<Scheduled> s_received = new List<Scheduled>();

    public static void AddLocalNotification(ZalnoviaNotificationDef def)
    {
        AddLocalNotification(def.m_sTitle, def.m_sBody, null, def.m_nFireSecondsFromNow, null, def.m_nBadgeNumber);
    }

    public static void AddLocalNotification(string sTitle, string sBody, string sTag, int nFireSecondsFromNow, object userData, int nBadgeNumber)
    {
        Scheduled notification = new Scheduled
        {
            m_title = sTitle,
            m_body = sBody,
        };
        lock (s_scheduled)
        {
            s_scheduled.Add(notification);
            notification.m_timer = new Timer(_ => Receive(notification), null, TimeSpan.FromSeconds(Math.Max(0, nFireSecondsFromNow)), Timeout.InfiniteTimeSpan);
        }
        Debug.Log(string.Format("[Notifications] Scheduled \"{0}\" in {1}s (badge {2})", sTitle, nFireSecondsFromNow, nBadgeNumber));
    }

    // The device shows a notification when it is due, whether the game is in front or not
    private static void Receive(Scheduled notification)
    {
        lock (s_scheduled)
        {
            if (!s_scheduled.Remove(notification))
            {
                return;
            }
            s_received.Add(notification);
        }
        Debug.Log(string.Format("[Notifications] Received \"{0}\": {1}", notification.m_title, notification.m_body));
    }

    public static void RemoveAllLocalNotifications()
    {
        lock (s_scheduled)
        {
            if (s_scheduled.Count > 0)
            {
                Debug.Log("[Notifications] Cancelled " + s_scheduled.Count + " scheduled notification(s)");
            }
            foreach (Scheduled notification in s_scheduled)
            {
                notification.m_timer.Dispose();
            }
            s_scheduled.Clear();
        }
    }

    // The game takes the notifications the device received since it last asked
    public static void ProcessReceivedNotifications()
    {
        lock (s_scheduled)
        {
            s_received.Clear();
        }
    }
}
