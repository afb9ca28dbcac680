// Stands in for the device's local notification service: notifications are scheduled, cancelled and, once due, received and printed.
using System;
using System.Collections.Generic;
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
        public DateTime m_fireTime;
    }

    private static readonly List<Scheduled> s_scheduled = new List<Scheduled>();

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
            m_fireTime = DateTime.UtcNow.AddSeconds(Math.Max(0, nFireSecondsFromNow)),
        };
        s_scheduled.Add(notification);
        Debug.Log(string.Format("[Notifications] Scheduled \"{0}\" in {1}s (badge {2})", sTitle, nFireSecondsFromNow, nBadgeNumber));
    }

    public static void RemoveAllLocalNotifications()
    {
        if (s_scheduled.Count > 0)
        {
            Debug.Log("[Notifications] Cancelled " + s_scheduled.Count + " scheduled notification(s)");
        }
        s_scheduled.Clear();
    }

    public static void ProcessReceivedNotifications()
    {
        DateTime now = DateTime.UtcNow;
        for (int i = 0; i < s_scheduled.Count; )
        {
            Scheduled notification = s_scheduled[i];
            if (notification.m_fireTime <= now)
            {
                s_scheduled.RemoveAt(i);
                Debug.Log(string.Format("[Notifications] Received \"{0}\": {1}", notification.m_title, notification.m_body));
            }
            else
            {
                ++i;
            }
        }
    }
}
