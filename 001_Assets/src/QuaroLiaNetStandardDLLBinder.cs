using System;
using Newtonsoft.Json.Serialization;

/// <summary>
/// Binds the type names in JSON written by the QuaroLia netstandard library to the types loaded here,
/// whatever assembly they were written from.
/// </summary>
public class QuaroLiaNetStandardDLLBinder : ISerializationBinder
{
    public Type BindToType(string assemblyName, string typeName)
    {
        foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type type = assembly.GetType(typeName);
            if (type != null)
            {
                return type;
            }
        }
        throw new Newtonsoft.Json.JsonSerializationException("Could not find type " + typeName + " (written from " + assemblyName + ")");
    }

    public void BindToName(Type serializedType, out string assemblyName, out string typeName)
    {
        assemblyName = null;
        typeName = serializedType.FullName;
    }
}
