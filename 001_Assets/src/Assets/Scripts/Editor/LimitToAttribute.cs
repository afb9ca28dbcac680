using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class LimitToAttribute : PropertyAttribute
{
    private Type[] m_typeList;

    /// <summary>
    /// Creates a LimitToAttribute that restricts properties to types
    /// which carry the provided attribute type.
    /// </summary>
    /// <param name="attribute">Required attribute type.</param>
    public LimitToAttribute(Type attribute)
    {
        // Scans every type in every loaded assembly each time the attribute is built; inherited
        // attributes count because the inherit flag is true.
        m_typeList = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(assembly => assembly.GetTypes(), (assembly, type) => new { assembly, type })
            .SelectMany(a => a.type.GetCustomAttributes(attribute, true), (a, attr) => a.type)
            .ToArray();
    }

    /// <summary>
    /// List of types that are valid for this attribute.
    /// </summary>
    public IList<Type> ValidTypes
    {
        get { return m_typeList; }
    }
}
