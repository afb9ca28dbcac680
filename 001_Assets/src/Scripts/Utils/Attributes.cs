/*
 * Marks a field, property, class or struct for a Unity property drawer. ConditionalSourceField
 * names the controlling member, and HideInInspector selects hiding. The one-argument constructor
 * leaves HideInInspector false.
 */
using System;

using UnityEngine;

[AttributeUsage((AttributeTargets)(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property))]
public class ConditionalHideAttribute : PropertyAttribute
{
	public string ConditionalSourceField = "";
	public bool HideInInspector = false;

	public ConditionalHideAttribute(string conditionalSourceField)
	{
		this.ConditionalSourceField = conditionalSourceField;
		this.HideInInspector = false;
	}

	public ConditionalHideAttribute(string conditionalSourceField, bool hideInInspector)
	{
		this.ConditionalSourceField = conditionalSourceField;
		this.HideInInspector = hideInInspector;
	}
}
