// Stands in for Prime31's Etcetera plugin (EtceteraAndroid, EtceteraAndroidManager): the device's plain stand-in prints what an alert or web view would show; an alert stays up until the host taps one of its buttons (PressAlertButton), as a device's dialog waits for the player.
using System;
using System.IO;

namespace Prime31
{
    public static class EtceteraAndroidManager
    {
        public static event Action<string> alertButtonClickedEvent;
#pragma warning disable CS0067 // the device's back key cancels an alert; this machine has none
        public static event Action alertCancelledEvent;
#pragma warning restore CS0067

        internal static void RaiseAlertButtonClicked(string buttonName)
        {
            if (alertButtonClickedEvent != null)
            {
                alertButtonClickedEvent(buttonName);
            }
        }
    }

    public static class EtceteraAndroid
    {
        private static string[] s_alertButtons;

        /// <summary>The alert that is up ("TITLE: MESSAGE [BUTTON|BUTTON]"), else null.</summary>
        public static string ShownAlert { get; private set; }

        public static void showAlert(string title, string message, string positiveButton)
        {
            showAlert(title, message, positiveButton, string.Empty);
        }

        public static void showAlert(string title, string message, string positiveButton, string negativeButton)
        {
            s_alertButtons = string.IsNullOrEmpty(negativeButton) ? new[] { positiveButton } : new[] { positiveButton, negativeButton };
            ShownAlert = title + ": " + message + " [" + string.Join("|", s_alertButtons) + "]";
            Console.Out.WriteLine("[Alert] " + ShownAlert);
        }

        /// <summary>The player taps the shown alert's button with that label: the alert closes and the game hears it in the next frame (false: no alert shows that button).</summary>
        public static bool PressAlertButton(string label)
        {
            if (ShownAlert == null || Array.IndexOf(s_alertButtons, label) < 0)
            {
                return false;
            }
            ShownAlert = null;
            s_alertButtons = null;
            UnityEngine.Purchasing.NextFrameDispatcher.Post(() => EtceteraAndroidManager.RaiseAlertButtonClicked(label));
            return true;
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
