using System;
using UnityEngine;

public static class ZalnoviaEmail
{
    /// <summary>
    /// Opens the device's mail composer addressed to sAddress, with the subject and body filled in.
    /// bAppendDeviceInfo adds the app version and device id that support needs to find the player.
    /// </summary>
    public static void Send(string sAddress, string sSubject, string sBody, bool bAppendDeviceInfo)
    {
        string body = sBody ?? string.Empty;
        if (bAppendDeviceInfo)
        {
            body += string.Format("\n\n----------\nApp version: {0}\nDevice id: {1}", ZalnoviaCore.GetBundleVersion(), ZalnoviaCore.DeviceIdentifier());
        }

        string url = string.Format("mailto:{0}?subject={1}&body={2}", sAddress, Uri.EscapeDataString(sSubject ?? string.Empty), Uri.EscapeDataString(body));
        Application.OpenURL(url);
    }
}
