/*
 * Wraps a string-keyed object dictionary and reads typed values with defaults. Each scalar getter
 * returns its default when the data is null, the key is absent or the value is null. An exact type
 * match is cast directly; anything else goes through Convert.ChangeType. Only FormatException is
 * caught and logged, returning the default. Other failures such as InvalidCastException or
 * OverflowException reach the caller.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class ResponseHelper
{
	// Properties
	public IDictionary<string, object> Data
	{
		get { return m_data; }
		set { m_data = value; }
	}

	/// <summary>
	/// Holds the caller's dictionary by reference; the setter swaps it.
	/// </summary>
	private IDictionary<string, object> m_data;

	// Constructor
	public ResponseHelper(IDictionary<string, object> data)
	{
		m_data = data;
	}

	// Get the value of the specified key as an int
	public int GetInt(string key, int def = 0)
	{
		int value = def;
		try
		{
			object objectValue = null;
			if (m_data != null &&
				m_data.TryGetValue(key, out objectValue) &&
				objectValue != null)
			{
				// Exact type check only, so a boxed long 42 takes the ChangeType path and yields
				// 42. A string "12" also gives 12, while "abc" logs and returns def.
				if (objectValue.GetType() == typeof(int))
					value = (int)objectValue;
				else
					value = (int)Convert.ChangeType(objectValue, typeof(int));
			}
		}
		catch (FormatException e)
		{
			Debug.LogError(string.Format("'{0}' could not be converted into an int.", key));
			Debug.LogException(e);
		}

		return value;
	}

	// Get the value of the specified key as a float
	public float GetFloat(string key, float def = 0)
	{
		float value = def;
		try
		{
			object objectValue = null;
			if (m_data != null &&
				m_data.TryGetValue(key, out objectValue) &&
				objectValue != null)
			{
				// A double 1.5 converts to 1.5f. Strings parse with the current culture, so
				// decimal separators depend on it.
				if (objectValue.GetType() == typeof(float))
					value = (float)objectValue;
				else
					value = (float)Convert.ChangeType(objectValue, typeof(float));
			}
		}
		catch (FormatException e)
		{
			Debug.LogError(string.Format("'{0}' could not be converted into a float.", key));
			Debug.LogException(e);
		}

		return value;
	}

	// Get the value of the specified key as a bool
	public bool GetBool(string key, bool def = false)
	{
		bool value = def;
		try
		{
			object objectValue = null;
			if (m_data != null &&
				m_data.TryGetValue(key, out objectValue) &&
				objectValue != null)
			{
				// Strings "true" and "False" parse case-insensitively. A number converts as 0 →
				// false and nonzero → true. The string "1" throws FormatException and returns def.
				if (objectValue.GetType() == typeof(bool))
					value = (bool)objectValue;
				else
					value = (bool)Convert.ChangeType(objectValue, typeof(bool));
			}
		}
		catch (FormatException e)
		{
			Debug.LogError(string.Format("'{0}' could not be converted into a bool.", key));
			Debug.LogException(e);
		}

		return value;
	}

	// Get the value of the specified key as a string
	public string GetString(string key, string def = "")
	{
		string value = def;
		try
		{
			object objectValue = null;
			if (m_data != null &&
				m_data.TryGetValue(key, out objectValue) &&
				objectValue != null)
			{
				// Non-strings become their current-culture text; for example, 42 becomes "42".
				if (objectValue.GetType() == typeof(string))
					value = (string)objectValue;
				else
					value = (string)Convert.ChangeType(objectValue, typeof(string));
			}
		}
		catch (FormatException e)
		{
			Debug.LogError(string.Format("'{0}' could not be converted into a string.", key));
			Debug.LogException(e);
		}
		return value;
	}

	// Get the value of the specified key as a DateTime
	public DateTime GetDateTime(string key, DateTime def = default(DateTime))
	{
		DateTime value = def;
		try
		{
			object objectValue = null;
			if (m_data != null &&
				m_data.TryGetValue(key, out objectValue) &&
				objectValue != null)
			{
				// Strings parse with the current culture. Numeric values throw
				// InvalidCastException, which is not caught.
				if (objectValue.GetType() == typeof(DateTime))
					value = (DateTime)objectValue;
				else
					value = (DateTime)Convert.ChangeType(objectValue, typeof(DateTime));
			}
		}
		catch (FormatException e)
		{
			Debug.LogError(string.Format("'{0}' could not be converted into a DateTime.", key));
			Debug.LogException(e);
		}

		return value;
	}

	// Get the value of the specified key as a List of the specified type
	public List<T> GetList<T>(string key)
	{
		// Always returns a new list, empty when the key is missing or the value is null.
		List<T> value = new List<T>();
		try
		{
			object objectValue = null;
			if (m_data != null &&
				m_data.TryGetValue(key, out objectValue) &&
				objectValue != null)
			{
				if (objectValue.GetType() == typeof(List<T>))
				{
					value.AddRange((List<T>)objectValue);
				}
				else
				{
					// Any value that is neither List<T> nor List<object> throws
					// InvalidCastException here.
					List<object> objectList = (List<object>)objectValue;
					int count = objectList.Count;
					for (int i = 0; i < count; ++i)
					{
						try
						{
							object obj = objectList[i];
							// For example, a long 3 with T = int becomes 3. If conversion throws,
							// the element is cast directly instead, such as a dictionary element
							// when T is IDictionary<string, object>. If that cast also fails, the
							// exception escapes.
							T objAs = (T)Convert.ChangeType(obj, typeof(T));
							value.Add(objAs);
						}
						catch (Exception)
						{
							value.Add((T)objectList[i]);
						}
					}
				}
			}
		}
		catch (FormatException e)
		{
			Debug.LogError(string.Format("'{0}' could not be converted into a List of type '{1}'.", key, typeof(T)));
			Debug.LogException(e);
		}

		return value;
	}

	// Get the value of the specified key as a Dictionary
	public IDictionary<string, object> GetDictionary(string key)
	{
		IDictionary<string, object> value;
		object objectValue = null;
		if (m_data != null &&
			m_data.TryGetValue(key, out objectValue) &&
			objectValue != null &&
			objectValue is IDictionary<string, object>)
		{
			// Shallow copy: adding keys to the result leaves m_data alone, but nested objects are
			// shared. A value of any other type yields an empty dictionary without logging.
			value = new Dictionary<string, object>((IDictionary<string, object>)objectValue);
		}
		else
		{
			value = new Dictionary<string, object>();
		}
		return value;
	}

	// Whether the data contains the specified key
	public bool ContainsKey(string key)
	{
		// True even when the stored value is null, unlike the getters, which treat null as
		// missing.
		return m_data != null && m_data.ContainsKey(key);
	}
}
