using UnityEngine;
using TMPro;

/// <summary>
/// Monitor the lap count for the selected driver.
/// </summary>
public class LapCounter : UpdateDuringRace
{
	[SerializeField]
	private ZalnoviaTextPro    labelCurrent;

	[SerializeField]
	private ZalnoviaTextPro    labelTotal;

	/// <summary>
	/// Called from the game loop.
	/// </summary>
	protected override void refresh()
	{
		int totalLaps       = Game.Race.LapCount;
		int currentLap      = RaceManager.SelectedDriverCurrentLap;

		// Clamped to 1..total, so before the start it shows 1, and lap 6 of 5 shows 5.
		labelCurrent.text   = Mathf.Clamp(currentLap, 1, totalLaps).ToString();
		labelTotal.text     = totalLaps.ToString();
	}
}
