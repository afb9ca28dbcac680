using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the long-lived objects that host singletons created on demand.
/// </summary>
public static class InstanceFinder
{
    public enum Type
    {
        Application
    }

    private static Dictionary<Type, GameObject> ms_instances = new Dictionary<Type, GameObject>();

    public static GameObject Get(Type type)
    {
        GameObject instance;
        if (!ms_instances.TryGetValue(type, out instance) || instance == null)
        {
            instance = new GameObject(type.ToString());
            Object.DontDestroyOnLoad(instance);
            ms_instances[type] = instance;
        }
        return instance;
    }
}
