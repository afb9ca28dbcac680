/*
 * Loads a prefab by Resources path and instantiates one copy under a given parent at zero local
 * position and rotation, with "(Clone)" cut from its name. An empty name returns null silently; a
 * name that fails to load logs an error and returns null.
 */
using UnityEngine;

public sealed class PrefabUtils
{
	public static GameObject InstantiatePrefab(string prefabName, Transform parent)
	{
		GameObject clone = null;
		
		if (!string.IsNullOrEmpty(prefabName))
		{
			GameObject prefab = Resources.Load(prefabName) as GameObject;
			
			if (prefab != null)
			{
				clone = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
				clone.name = clone.name.Substring(0, clone.name.Length - 7);
				// Parenting keeps the world pose, so local position and rotation are reset
				// afterwards to place the clone exactly on the parent.
				clone.transform.parent = parent;
				clone.transform.localPosition = Vector3.zero;
				clone.transform.localRotation = Quaternion.identity;
			}
			else
			{
				Debug.LogError("PrefabUtils::InstantiatePrefab - Could not load prefab resource " + prefabName);
			}
		}
		
		return clone;
    }
}
