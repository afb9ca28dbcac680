using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class LimitToTypeList : PropertyAttribute
{
    private Type[] m_typeList;

    /// <summary>
    /// Constructor to create a LimitToTypeListAttribute.
    /// </summary>
    /// <param name="options">This flag enum either looks for a type, derived types of a type or both.</param>
    /// <param name="validTypes">The valid types to find or find assignable to.</param>
    public LimitToTypeList(LimitToTypeListOptions options, params Type[] validTypes)
    {
        switch (options)
        {
            case LimitToTypeListOptions.SpecifiedOnly:
                // The params array is kept as passed, so only these exact types are valid.
                m_typeList = validTypes;
                break;
            case LimitToTypeListOptions.SpecifiedAndDerived:
                // This query is lazy and is enumerated again for every base type in validTypes.
                var possibleTypes = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(assembly => assembly.GetTypes(), (assembly, type) => type);

                // IsAssignableFrom also matches the base type itself, so the listed types stay
                // valid; a type matching two listed bases appears twice.
                var combinedValidTypes = validTypes.SelectMany(baseType =>
                    possibleTypes, (baseType, possType) => new { baseType, possType })
                    .Where(a => a.baseType.IsAssignableFrom(a.possType))
                    .Select(a => a.possType);

                m_typeList = combinedValidTypes.ToArray();
                break;
        }
    }

    /// <summary>
    /// List of types that are valid for this attribute.
    /// </summary>
    public IList<Type> ValidTypes
    {
        get { return m_typeList; }
    }
}
