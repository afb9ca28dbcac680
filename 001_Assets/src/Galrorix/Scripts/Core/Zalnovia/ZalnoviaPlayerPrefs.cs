using System;
using UnityEngine;

/// <summary>
/// The game's player preferences, kept in a Prefs file under the data folder. The trailing flag of
/// the getters and setters marks values meant for the cloud copy; with no cloud they share the local store.
/// </summary>
public class ZalnoviaPlayerPrefs : ZalnoviaSingleton<ZalnoviaPlayerPrefs>
{
    private const string k_prefsName = "playerprefs";

    private static Prefs ms_localPrefs;

    public event Action PrefsUpdatedEvent;

    public static Prefs LocalPrefs
    {
        get
        {
            if (ms_localPrefs == null)
            {
                ms_localPrefs = new Prefs(k_prefsName, true);
            }
            return ms_localPrefs;
        }
    }

    public static bool HasKey(string key)
    {
        return LocalPrefs.HasKey(key);
    }

    public static int GetInt(string key, int defaultValue = 0, bool cloud = true)
    {
        return LocalPrefs.GetInt(key, defaultValue);
    }

    public static float GetFloat(string key, float defaultValue = 0f, bool cloud = true)
    {
        return LocalPrefs.GetFloat(key, defaultValue);
    }

    public static string GetString(string key, string defaultValue = "", bool cloud = true)
    {
        return LocalPrefs.GetString(key, defaultValue);
    }

    public static void SetInt(string key, int value, bool cloud = true)
    {
        LocalPrefs.SetInt(key, value);
    }

    public static void SetFloat(string key, float value, bool cloud = true)
    {
        LocalPrefs.SetFloat(key, value);
    }

    public static void SetString(string key, string value, bool cloud = true)
    {
        LocalPrefs.SetString(key, value);
    }

    public static void DeleteKey(string key, bool cloud = true)
    {
        LocalPrefs.DeleteKey(key);
    }

    public static void DeleteAll(bool cloud)
    {
        LocalPrefs.DeleteAll();
        if (Exists && Get.PrefsUpdatedEvent != null)
        {
            Get.PrefsUpdatedEvent();
        }
    }
}
