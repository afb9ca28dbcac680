using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class SaveExtensions
{
	/// <summary>
	/// This method will operate on a Dictionary that holds values that implement ICloneable.
	/// It will recursively clone the dictionary to any depth.
	/// </summary>
	public static Dictionary<K, V> DeepClone<K, V>(this Dictionary<K, V> dict)
		where V : ICloneable
	{
		// Keeps the source comparer, so key lookups behave the same in the copy.
		Dictionary<K, V> dictClone = new Dictionary<K, V> (dict.Count, dict.Comparer);
		foreach (KeyValuePair<K, V> pair in dict) {
			// Depth comes only from each value's own Clone; this copies one level. A null value
			// throws.
			dictClone.Add (pair.Key, (V)pair.Value.Clone ());
		}
		return dictClone;
	}

	/// <summary>
	/// This method will return the type of a member, implementing it since it doesn't
	/// appear to be available on MemberInfo (I thought).
	/// </summary>
	/// <param name="member">MemberInfo for the member we want the type of</param>
	/// <returns>Type of the member</returns>
	public static Type GetMemberType(this MemberInfo member)
	{
		switch (member.MemberType)
		{
		case MemberTypes.Event:
			return ((EventInfo)member).EventHandlerType;
		case MemberTypes.Field:
			return ((FieldInfo)member).FieldType;
		case MemberTypes.Method:
			return ((MethodInfo)member).ReturnType;
		case MemberTypes.Property:
			return ((PropertyInfo) member).PropertyType;
		default:
			// Other member kinds report object, so they are never treated as nested EllaRia types.
			return typeof(object);
		}
	}
}
