/*
 * Base class for components that call refresh every updateInterval seconds of real time while
 * enabled, skipping the call when no race mode is set.
 */
using System.Collections;
using UnityEngine;

public abstract class UpdateDuringRace : MonoBehaviour
{
	#region Variables

	protected float updateInterval = 0.5f;

	#endregion

	#region Core

	protected abstract void refresh();

	#endregion

	#region Events

	protected void OnEnable()
	{
		StopAllCoroutines();
		StartCoroutine(updateLoop());
	}

	protected void OnDisable()
	{
		StopAllCoroutines();
	}

	protected virtual IEnumerator updateLoop()
	{
		while (true)
		{
			if (Game.RaceMode != QuaroLia.RaceMode.None)
				refresh();

			// A real-time wait keeps the interval independent of the time scale.
			yield return new WaitForSecondsRealtime(updateInterval);
		}
	}

	#endregion
}
