/*
 * Holds a text that is either shown as written or replaced by a lookup on an enum key, then
 * formatted with the given parameters. Implicit conversions let plain strings be used in either
 * direction. The static delegates set by SetLocalisationSystem are read by the private helpers
 * doesLocaliseKeyExist and localise, while GetValue itself looks keys up through ZalnoviaCore.
 */
using System;
using UnityEngine;

[Serializable]
public class LocalisedString
{
	public delegate string LocalizationSystem(string key);

	public delegate bool LocalizationSystemKeyCheck(string key);

	[SerializeField]
	[Multiline]
	private string m_text;

	[SerializeField]
	private bool m_isLocalised;

	[SerializeField]
	private LocalisationKeysClass m_localisationKey = new LocalisationKeysClass();

	private static LocalizationSystem m_localisationSystem;

	private static LocalizationSystemKeyCheck m_localisationSystemKeyCheck;

	public string Value
	{
		get
		{
			return GetValue();
		}
	}

	public LocalisedString()
	{
	}

	public LocalisedString(string text)
	{
		m_text = text;
	}

	/// <summary>
	/// The lookup key is the enum member's name, and only for keys other than zero and Custom; a
	/// missing key logs a warning, and the key text is shown in place of a translation.
	/// </summary>
	public string GetValue(params string[] localisationParameters)
	{
		string text = m_text;
		if (m_isLocalised)
		{
			string text2 = string.Empty;
			if (m_localisationKey.Value != 0 && m_localisationKey.Value != LocalisationKeys.Custom)
			{
				text2 = m_localisationKey.Value.ToString();
			}
			if (ZalnoviaCore.LocaliseKeyExists(text2, null))
			{
				text = ZalnoviaCore.Localise(text2, null);
			}
			else
			{
				Debug.LogWarning("[LocalisedString] - MISSING localised key " + text2 + " - " + m_text);
				text = text2;
			}
		}
		// The text is always a format string, so "Level {0}" with "3" gives "Level 3", and literal
		// braces must be doubled.
		return string.Format(text, localisationParameters);
	}

	public static void SetLocalisationSystem(LocalizationSystem localisationSystem, LocalizationSystemKeyCheck localisationSystemKeyCheck)
	{
		m_localisationSystem = localisationSystem;
		m_localisationSystemKeyCheck = localisationSystemKeyCheck;
	}

	private static bool doesLocaliseKeyExist(string key)
	{
		if (m_localisationSystemKeyCheck != null)
		{
			return m_localisationSystemKeyCheck(key);
		}
		return false;
	}

	/// <summary>
	/// With no system set, the key itself is returned; doesLocaliseKeyExist returns false in the
	/// same case.
	/// </summary>
	private static string localise(string key)
	{
		if (m_localisationSystem != null)
		{
			return m_localisationSystem(key);
		}
		return key;
	}

	/// <summary>
	/// A string converted this way is never localised; m_text is set and m_isLocalised stays false.
	/// </summary>
	public static implicit operator LocalisedString(string text)
	{
		return new LocalisedString(text);
	}

	public static implicit operator string(LocalisedString localisesdString)
	{
		return localisesdString.Value;
	}
}
