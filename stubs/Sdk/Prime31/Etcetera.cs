// Stands in for Prime31's Etcetera plugin (EtceteraAndroid, EtceteraAndroidManager): the device's plain stand-in prints what an alert or web view would show, an alert reports cancelled on the next frame, as a device's dialog answers later.
using System;
using System.IO;

namespace Prime31
{
    public static class EtceteraAndroidManager
    {
        public static event Action<string> alertButtonClickedEvent;
        public static event Action alertCancelledEvent;

        internal static void RaiseAlertCancelled()
        {
            if (alertCancelledEvent != null)
            {
                alertCancelledEvent();
            }
        }
    }

    public static class EtceteraAndroid
    {
        public static void showAlert(string title, string message, string positiveButton)
        {
            showAlert(title, message, positiveButton, string.Empty);
        }

        public static void showAlert(string title, string message, string positiveButton, string negativeButton)
        {
            Console.Out.WriteLine("[Alert] " + title + ": " + message + " [" + positiveButton + (string.IsNullOrEmpty(negativeButton) ? string.Empty : "|" + negativeButton) + "]");
            UnityEngine.Purchasing.NextFrameDispatcher.Post(EtceteraAndroidManager.RaiseAlertCancelled);
        }

        public static void showWebView(string url)
        {
            Console.Out.WriteLine("[WebView] " + url);
        }

        public static void saveImageToGallery(string pathToPhoto, string title)
        {
            Console.Out.WriteLine("[Gallery] " + title + ": " + pathToPhoto + (File.Exists(pathToPhoto) ? string.Empty : " (missing)"));
        }
    }
}
