using UnityEngine;
using System;

// https://stackoverflow.com/questions/394816/how-to-get-base-type-of-a-generic-type
// https://answers.unity.com/questions/763930/c-can-i-find-out-if-an-object-is-derived-from-some.html

/// <summary>
/// Implementation to simplify the usage of serializable enums. Multi-platform variant of System.Enum which is not supported i.e. on the iPhone.
/// <para></para>
/// Works in conjunction with SerializableEnumPropertyDrawer
/// </summary>
/// <typeparam name="T"></typeparam>
[Serializable]
public class SerializableEnum<T> where T : struct, IConvertible
{
    /// <summary>
    /// The name is the stored form that counts. On first read the enum field is rebuilt from it, so
    /// members that were reordered or renumbered still resolve by name.
    /// </summary>
    [SerializeField]
	private string m_EnumValueAsString;

	[SerializeField]
	private T m_EnumValue;

    /// <summary>
    /// This field is not serialized, so every loaded instance parses its string once.
    /// </summary>
    private bool m_isFirstRequest = true;

	public T Value
	{
		get
		{
            // Setup the enum from the string if provided and this is the first request
            if (m_isFirstRequest &&
                !String.IsNullOrEmpty(m_EnumValueAsString))
            {
                Type enumType = typeof(T);
                if (enumType.IsEnum)
                {
                    // The name must match a member exactly, including case.
                    if (Enum.IsDefined(enumType, m_EnumValueAsString))
                    {
                        m_EnumValue = (T)Enum.Parse(enumType, m_EnumValueAsString);
                    }
                    else
                    {
                        // fallback to default
                        string currentValue = m_EnumValueAsString;
                        // The default instance of an enum is the value 0. The string is rewritten
                        // to that member's name so the two fields agree again.
                        m_EnumValue = Activator.CreateInstance<T>();
                        m_EnumValueAsString = m_EnumValue.ToString();

                        // NOTE!! if these fail you probably need to do an 'EnumsOutOfDate'
                        // i.e. make whatever change to the enum classes that will trigger the editor to update the classes.
                        Debug.LogError("Failed parsing <b>" + currentValue + "</b> to <b>" + enumType.ToString() + "</b>\n" +
                            "Falling back to <b>" + m_EnumValueAsString + "</b>");
                    }
                }

                // Parsing happens at most once per instance. After that, only the setter changes
                // the value, and it keeps both fields in step.
                m_isFirstRequest = false;
            }

			return m_EnumValue;
		}

		set
		{
			m_EnumValue = value;
            m_EnumValueAsString = m_EnumValue.ToString();
        }
	}
}
