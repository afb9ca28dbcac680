// Stands in for the localisation package (Language, LanguageCode, LocalizationSettings): keys are looked up per language in the sheets shipped as Resources "Languages/<CODE>" (a JSON object of sheets, each an object of key to text); the current language can be switched.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public enum LanguageCode
{
    N,
    BG,
    DA,
    DE,
    EL,
    EN,
    ES,
    ET,
    FI,
    FR,
    IS,
    IT,
    LT,
    LV,
    NL,
    PT,
    SK,
    SL,
    UK,
}

public class LocalizationSettings
{
    public string defaultLangCode = "EN";
    public bool useSystemLanguagePerDefault = true;

    public static LanguageCode GetLanguageEnum(string langCode)
    {
        if (!string.IsNullOrEmpty(langCode) && Enum.TryParse(langCode.Replace('-', '_'), true, out LanguageCode code) && Enum.IsDefined(typeof(LanguageCode), code))
        {
            return code;
        }
        return LanguageCode.N;
    }

    public static LanguageCode GetLanguageEnumIfAvailable(string language, string country, bool anyCountry)
    {
        string wanted = string.IsNullOrEmpty(country) ? language : language + "_" + country;
        foreach (string available in Language.GetLanguages())
        {
            if (string.Equals(available, wanted, StringComparison.OrdinalIgnoreCase)
                || (anyCountry && available.StartsWith(language + "_", StringComparison.OrdinalIgnoreCase)))
            {
                return GetLanguageEnum(available);
            }
        }
        return LanguageCode.N;
    }
}

public static class Language
{
    private const string k_folder = "Languages/";

    private static readonly LocalizationSettings s_settings = new LocalizationSettings();
    private static Dictionary<LanguageCode, Dictionary<string, Dictionary<string, string>>> s_sheets;
    private static LanguageCode s_current = LanguageCode.N;

    public static LocalizationSettings settings
    {
        get { return s_settings; }
    }

    public static string[] GetLanguages()
    {
        List<string> codes = new List<string>();
        foreach (LanguageCode code in Sheets().Keys)
        {
            codes.Add(LanguageCodeToString(code));
        }
        return codes.ToArray();
    }

    public static LanguageCode CurrentLanguage()
    {
        if (s_current == LanguageCode.N && Sheets().Count > 0)
        {
            LanguageCode code = s_settings.useSystemLanguagePerDefault ? LanguageNameToCode(Application.systemLanguage) : LanguageCode.N;
            s_current = Sheets().ContainsKey(code) ? code : LocalizationSettings.GetLanguageEnum(s_settings.defaultLangCode);
        }
        return s_current;
    }

    public static void SwitchLanguage(string langCode)
    {
        LanguageCode code = LocalizationSettings.GetLanguageEnum(langCode);
        if (Sheets().ContainsKey(code))
        {
            s_current = code;
        }
        else
        {
            Debug.LogWarning("Language: no sheets for language '" + langCode + "'");
        }
    }

    public static string LanguageCodeToString(LanguageCode code)
    {
        return code == LanguageCode.N ? string.Empty : code.ToString();
    }

    public static LanguageCode LanguageNameToCode(SystemLanguage name)
    {
        switch (name)
        {
            case SystemLanguage.Bulgarian: return LanguageCode.BG;
            case SystemLanguage.Danish: return LanguageCode.DA;
            case SystemLanguage.Dutch: return LanguageCode.NL;
            case SystemLanguage.English: return LanguageCode.EN;
            case SystemLanguage.Estonian: return LanguageCode.ET;
            case SystemLanguage.Finnish: return LanguageCode.FI;
            case SystemLanguage.French: return LanguageCode.FR;
            case SystemLanguage.German: return LanguageCode.DE;
            case SystemLanguage.Greek: return LanguageCode.EL;
            case SystemLanguage.Icelandic: return LanguageCode.IS;
            case SystemLanguage.Italian: return LanguageCode.IT;
            case SystemLanguage.Latvian: return LanguageCode.LV;
            case SystemLanguage.Lithuanian: return LanguageCode.LT;
            case SystemLanguage.Portuguese: return LanguageCode.PT;
            case SystemLanguage.Slovak: return LanguageCode.SK;
            case SystemLanguage.Slovenian: return LanguageCode.SL;
            case SystemLanguage.Spanish: return LanguageCode.ES;
            case SystemLanguage.Ukrainian: return LanguageCode.UK;
            default: return LanguageCode.N;
        }
    }

    public static string Get(string key)
    {
        foreach (Dictionary<string, string> sheet in CurrentSheets().Values)
        {
            if (sheet.TryGetValue(key, out string text))
            {
                return text;
            }
        }
        return key;
    }

    public static string Get(string key, string sheetTitle)
    {
        if (CurrentSheets().TryGetValue(sheetTitle, out Dictionary<string, string> sheet) && sheet.TryGetValue(key, out string text))
        {
            return text;
        }
        return key;
    }

    public static bool KeyExists(string key)
    {
        foreach (Dictionary<string, string> sheet in CurrentSheets().Values)
        {
            if (sheet.ContainsKey(key))
            {
                return true;
            }
        }
        return false;
    }

    public static bool KeyExists(string key, string sheetTitle)
    {
        return CurrentSheets().TryGetValue(sheetTitle, out Dictionary<string, string> sheet) && sheet.ContainsKey(key);
    }

    public static string[] GetSheetNames()
    {
        return new List<string>(CurrentSheets().Keys).ToArray();
    }

    public static Hashtable GetSheetEntries(string sheetTitle)
    {
        Hashtable entries = new Hashtable();
        if (CurrentSheets().TryGetValue(sheetTitle, out Dictionary<string, string> sheet))
        {
            foreach (KeyValuePair<string, string> pair in sheet)
            {
                entries[pair.Key] = pair.Value;
            }
        }
        return entries;
    }

    public static UnityEngine.Object GetAsset(string name)
    {
        return Resources.Load(k_folder + "Assets/" + LanguageCodeToString(CurrentLanguage()) + "/" + name);
    }

    private static Dictionary<string, Dictionary<string, string>> CurrentSheets()
    {
        Sheets().TryGetValue(CurrentLanguage(), out Dictionary<string, Dictionary<string, string>> sheets);
        return sheets ?? new Dictionary<string, Dictionary<string, string>>();
    }

    private static Dictionary<LanguageCode, Dictionary<string, Dictionary<string, string>>> Sheets()
    {
        if (s_sheets == null)
        {
            s_sheets = new Dictionary<LanguageCode, Dictionary<string, Dictionary<string, string>>>();
            foreach (LanguageCode code in Enum.GetValues(typeof(LanguageCode)))
            {
                TextAsset asset = code == LanguageCode.N ? null : Resources.Load<TextAsset>(k_folder + code);
                if (asset == null)
                {
                    continue;
                }
                Dictionary<string, Dictionary<string, string>> sheets = new Dictionary<string, Dictionary<string, string>>();
                foreach (JProperty sheet in JObject.Parse(asset.text).Properties())
                {
                    Dictionary<string, string> entries = new Dictionary<string, string>();
                    foreach (JProperty entry in ((JObject)sheet.Value).Properties())
                    {
                        entries[entry.Name] = (string)entry.Value;
                    }
                    sheets[sheet.Name] = entries;
                }
                s_sheets[code] = sheets;
            }
        }
        return s_sheets;
    }
}
