/*
 * Builds a pool of inactive copies of a prefab loaded from a Resources path. An empty name, a
 * non-positive size or a missing resource logs an error and returns null. Otherwise each copy is
 * created at the world origin, renamed with its index, given the optional parent and deactivated,
 * ready for a caller to activate.
 */
using System.Linq;
using UnityEngine;

public sealed class PoolUtils
{
	public static GameObject[] CreatePool(string prefabName, int poolSize, Transform parent = null)
	{
		if (string.IsNullOrEmpty(prefabName))
		{
			Debug.LogError("PoolUtils::CreatePool - Null prefab name supplied.");
			return null;
		}
		
		if (poolSize <= 0)
		{
			Debug.LogError("PoolUtils::CreatePool - Zero pool size supplied.");
			return null;
		}
		
		GameObject prefab = Resources.Load(prefabName) as GameObject;
		
		if (prefab == null)
		{
			Debug.LogError("PoolUtils::CreatePool - Could not load prefab resource " + prefabName);
			return null;
		}
		
		GameObject[] pool = new GameObject[poolSize];
		
		for (int i = 0; i < poolSize; ++i)
		{
			GameObject obj = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			// Instantiate appends the seven characters "(Clone)"; they are cut off and the pool
			// index added, so "Bullet(Clone)" becomes "Bullet0".
			obj.name = obj.name.Substring(0, obj.name.Length - 7) + i;	//Remove (Clone) from pool objects and add ID
			// Setting transform.parent keeps the world position, so copies stay at the origin
			// instead of moving to the parent.
			obj.transform.parent = parent;
			obj.SetActive(false);
			pool[i] = obj;
		}
		
		return pool;
	}
}
