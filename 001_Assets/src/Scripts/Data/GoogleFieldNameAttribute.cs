/*
 * Declares an attribute holding one column name; AllowMultiple lets a single field or method carry
 * several names.
 */
using UnityEngine;
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Method, AllowMultiple = true)]
public class GoogleFieldNameAttribute : Attribute
{
	public string name;
	public GoogleFieldNameAttribute(string columnName)
	{
		name = columnName;
	}
}
