using System;
using UnityEngine;

/// <summary>
/// A System.Type that can be kept in serialized data by its assembly-qualified name.
/// </summary>
[Serializable]
public class SerializableType
{
    [SerializeField]
    private string m_typeName;

    public Type Type
    {
        get { return string.IsNullOrEmpty(m_typeName) ? null : Type.GetType(m_typeName); }
        set { m_typeName = value != null ? value.AssemblyQualifiedName : null; }
    }
}
