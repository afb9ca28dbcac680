using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Loads assets from Resources, by plain path or through the current language's assets.
/// </summary>
public static class ResourceManager
{
    public static T LoadResource<T>(string name) where T : UnityEngine.Object
    {
        return Resources.Load<T>(name);
    }

    public static IEnumerator LoadResourceAsync<T>(string name, bool localised, Action<T> onLoaded) where T : UnityEngine.Object
    {
        T asset;
        if (localised)
        {
            asset = ZalnoviaCore.LocaliseAsset(name) as T;
        }
        else
        {
            ResourceRequest request = Resources.LoadAsync<T>(name);
            yield return request;
            asset = request.asset as T;
        }

        if (onLoaded != null)
        {
            onLoaded(asset);
        }
    }
}
