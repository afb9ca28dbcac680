using System;
using UnityEngine;

/// <summary>
/// Marks a flags enum field to be shown in the inspector as a mask of the given enum type.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class MaskEnumAttribute : PropertyAttribute
{
    public enum DisplayFormat
    {
        ShowAsMask,
        ShowAsBoolList
    }

    public Type EnumType { get; private set; }
    public DisplayFormat Format { get; private set; }

    public MaskEnumAttribute(Type enumType, DisplayFormat format)
    {
        EnumType = enumType;
        Format = format;
    }
}
