/*
 * Replaces this placeholder component with a real instance of m_prefab under its own transform,
 * either when play starts or when BakeInstance is called. Baking disables the component and clears
 * m_prefab, so each placeholder bakes at most once, and every PrefabInstance found inside the new
 * instance is then baked in turn.
 */
using UnityEngine;

using ExtensionMethods;

[ExecuteInEditMode]
public class PrefabInstance : MonoBehaviour
{
	public GameObject m_prefab;
	public Vector3 m_localRotation;
	
	public bool m_previewMaterials;
	public bool m_spawnOnAwake = true;


	private void Awake()
	{
		if (Application.isPlaying && m_spawnOnAwake)
		{
			BakeInstance(this);
		}
	}

	public static void BakeInstance(PrefabInstance pi)
	{
		if (!pi.m_prefab || !pi.enabled)
			return;

		// Disabling first marks the placeholder as baked; nested placeholders that already baked
		// in their own Awake during Instantiate fail the enabled check and are skipped.
		pi.enabled = false;

		var prefab = Instantiate<GameObject>(pi.m_prefab);

		var rot = prefab.transform.localRotation;
		// The prefab's own local scale is captured before parenting, because reparenting through
		// transform.parent keeps the world scale and would change localScale.
		var scl = prefab.transform.localScale;

		prefab.transform.parent = pi.transform;
		prefab.transform.localPosition = Vector3.zero;
		prefab.transform.localScale = scl;
		prefab.transform.localEulerAngles = pi.m_localRotation;

		pi.m_prefab = null;

		foreach (PrefabInstance nested in prefab.GetComponentsInChildren<PrefabInstance>())
			BakeInstance(nested);
	}

}
