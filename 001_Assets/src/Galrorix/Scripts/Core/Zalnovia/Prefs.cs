using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// A named store of int, float and string values kept in a file under the data folder.
/// The file holds the entry count on its first line, then a key line and a typed value line per entry.
/// </summary>
public class Prefs
{
    private readonly string m_path;
    private readonly bool m_saveImmediately;
    private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();
    private bool m_dirty;

    public Prefs(string name, bool saveImmediately)
    {
        m_path = BuildPath(name);
        m_saveImmediately = saveImmediately;
        Load();
    }

    public int Count
    {
        get { return m_values.Count; }
    }

    public static string BuildPath(string name)
    {
        return Path.Combine(Application.persistentDataPath, name + ".prefs");
    }

    public static uint FNV1aHash32(string text)
    {
        uint hash = 2166136261;
        foreach (byte b in Encoding.UTF8.GetBytes(text))
        {
            hash ^= b;
            hash *= 16777619;
        }
        return hash;
    }

    public bool HasKey(string key)
    {
        return m_values.ContainsKey(key);
    }

    public int GetInt(string key, int defaultValue)
    {
        string value;
        int result;
        return m_values.TryGetValue(key, out value) && value.StartsWith("i") && int.TryParse(value.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
    }

    public float GetFloat(string key, float defaultValue)
    {
        string value;
        float result;
        return m_values.TryGetValue(key, out value) && value.StartsWith("f") && float.TryParse(value.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
    }

    public string GetString(string key, string defaultValue)
    {
        string value;
        return m_values.TryGetValue(key, out value) && value.StartsWith("s") ? value.Substring(1) : defaultValue;
    }

    public void SetInt(string key, int value)
    {
        Set(key, "i" + value.ToString(CultureInfo.InvariantCulture));
    }

    public void SetFloat(string key, float value)
    {
        Set(key, "f" + value.ToString("R", CultureInfo.InvariantCulture));
    }

    public void SetString(string key, string value)
    {
        Set(key, "s" + (value ?? string.Empty));
    }

    public void DeleteKey(string key)
    {
        if (m_values.Remove(key))
        {
            Changed();
        }
    }

    public void DeleteAll()
    {
        m_values.Clear();
        Changed();
    }

    public void Save(bool force)
    {
        if (!m_dirty && !force)
        {
            return;
        }

        StringBuilder text = new StringBuilder();
        text.Append(m_values.Count).Append('\n');
        foreach (KeyValuePair<string, string> entry in m_values)
        {
            text.Append(Escape(entry.Key)).Append('\n').Append(Escape(entry.Value)).Append('\n');
        }
        Directory.CreateDirectory(Path.GetDirectoryName(m_path));
        File.WriteAllText(m_path, text.ToString());
        m_dirty = false;
    }

    private void Set(string key, string value)
    {
        string current;
        if (m_values.TryGetValue(key, out current) && current == value)
        {
            return;
        }
        m_values[key] = value;
        Changed();
    }

    private void Changed()
    {
        m_dirty = true;
        if (m_saveImmediately)
        {
            Save(false);
        }
    }

    private void Load()
    {
        if (!File.Exists(m_path))
        {
            return;
        }

        string[] lines = File.ReadAllText(m_path).Split('\n');
        int count;
        if (lines.Length == 0 || !int.TryParse(lines[0].Trim(), out count))
        {
            return;
        }

        for (int i = 0; i < count && 2 + i * 2 < lines.Length; i++)
        {
            m_values[Unescape(lines[1 + i * 2])] = Unescape(lines[2 + i * 2]);
        }
    }

    private static string Escape(string text)
    {
        return text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
    }

    private static string Unescape(string text)
    {
        StringBuilder result = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '\\' && i + 1 < text.Length)
            {
                i++;
                result.Append(text[i] == 'n' ? '\n' : text[i] == 'r' ? '\r' : text[i]);
            }
            else
            {
                result.Append(text[i]);
            }
        }
        return result.ToString();
    }
}
