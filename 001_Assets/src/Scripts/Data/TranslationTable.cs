using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Translation table.
/// </summary>
public class TranslationTable : ScriptableObject
{
    // Main language of the translation table.
    [SerializeField]
    private string m_language;

    /// <summary>
    /// Only this list is serialized. The dictionary below starts empty after load until Initialise
    /// runs.
    /// </summary>
    [SerializeField]
    private List<Translation> m_translations = new List<Translation>();

    // Lookup table representation o the same localisation data.
    private Dictionary<string, string> m_lookupTable = new Dictionary<string, string>();
    
    /// <summary>
    /// Initialize translation data
    /// </summary>
    public void Initialise()
    {
        // If the list holds duplicate keys, the last entry wins in the lookup.
        foreach(Translation t in m_translations)
        {
            m_lookupTable[t.key] = t.translation;
        }
    }

    /// <summary>
    /// Check whether the key exists in the table or not.
    /// </summary>
    /// <param name="key">key</param>
    /// <returns>true if the key presents in the list.</returns>
    public bool HasKey(string key)
    {
        // Reads only the lookup table, so it returns false for every key before Initialise.
        return m_lookupTable.ContainsKey(key);
    }


    /// <summary>
    /// Get and Set keys
    /// </summary>
    /// <param name="key">translation key.</param>
    /// <returns>translation text or "UNTRANSLATED".</returns>
    public string this[string key]
    {
        get {
            var ret = "UNTRANSLATED";
            // TryGetValue sets ret to null on a miss, so the fallback has to be assigned again
            // here.
            if (!m_lookupTable.TryGetValue(key, out ret))
                ret = "UNTRANSLATED";
            return ret;
        }

        set {
            bool found = m_lookupTable.ContainsKey (key);
            // Find returns the existing Translation object, so editing it updates the serialized
            // list in place.
            Translation line = found ? m_translations.Find (x => x.key == key) : new Translation ();
            line.key = key;
            line.translation = value;
            m_lookupTable [key] = value;

            // New keys go to both the dictionary and the list, which keeps the two in step.
            if (found == false) {
                m_translations.Add (line);
            }
        }
    }


    /// <summary>
    /// Gets the translation keys.
    /// </summary>
    /// <value>The keys.</value>
    public IEnumerable<string> Keys
    {
        get {
            // Built from the list, so duplicates in the list appear here even though the lookup
            // holds one entry.
            return m_translations.Select(x => x.key);
        }
    }

    /// <summary>
    /// Gets the translations.
    /// </summary>
    /// <value>The translations.</value>
    public IEnumerable<string> Translations
    {
        get {
            return m_translations.Select(x => x.translation);
        }
    }

    /// <summary>
    /// Internal class representing a single translation line.
    /// </summary>
    [System.Serializable]
    public class Translation
    {
        public string key;
        public string translation;
    }
}
