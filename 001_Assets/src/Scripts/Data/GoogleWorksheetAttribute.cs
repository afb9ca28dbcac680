/*
 * Class-level attribute that records a name string, a Type, or both; each constructor sets only
 * its own arguments, so the other field stays null.
 */
using UnityEngine;
using System;

[AttributeUsage(AttributeTargets.Class)]
public class GoogleWorksheetAttribute : Attribute
{
    public string name;
	public Type type;
    public GoogleWorksheetAttribute(string nameMatch)
    {
        name = nameMatch;
    }

    public GoogleWorksheetAttribute(string nameMatch, Type rowType)
    {
        name = nameMatch;
        type = rowType;
    }

    public GoogleWorksheetAttribute(Type rowType)
    {
        type = rowType;
    }

}
