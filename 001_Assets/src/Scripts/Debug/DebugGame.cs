/*
 * Adds the "Game" debug section at order 1. It has buttons for restarting, wiping saves, backend
 * and loadout overrides, popups, a test notification, a power-level overlay and the showroom, and
 * it shows screen and safe-area sizes. ClearSave resets the local save, prefs, stats, tokens and
 * FTUE state. It then restarts after one second through a coroutine run on Game. Restart destroys
 * the Game object at once and reloads scene 0.
 */
using System;
using System.Collections;
using System.Diagnostics;

using UnityEngine;
using UnityEngine.SceneManagement;

using ScreenName = ScreenResource.ResourceNames;

public class DebugGame : MonoBehaviour
{
	public static float m_bootTime = 0;

	private bool m_testIDChanged = false;

	System.Diagnostics.Stopwatch m_gcCountStopwatch = new System.Diagnostics.Stopwatch();

	private bool m_showPowerLevel = false;

	private void Start()
	{
		DebugPanel.RegisterSection("Game", 1, RenderDebugPanel);

		m_gcCountStopwatch.Start();
	}

	private void OnDestroy()
	{
		if (ZalnoviaSingleton<DebugPanel>.Exists)
		{
			DebugPanel.UnregisterSection("Game");
		}
	}

	public static void ClearSave()
	{
		DebugPanel.Close();
		EllaRiaManager<Save>.ResetLocal("save");
		SaveManager.Save();
		ZalnoviaPlayerPrefs.DeleteAll(true);
		PlayerPrefs.DeleteAll();
		AnalyticsCollector.ClearStats();
		ZalnoviaBackend_RESTAPI.DeleteTokens();
		Game.FTUE.EquipDefaultCards();
		Game.FTUE.Hide();
		// Restart the game to reset all resources and repull from backend
		Game.Get.StartCoroutine(DelayedRestart());
	}

	/// <summary>
	/// Runs on Game, so the coroutine lives until Restart destroys that object.
	/// </summary>
	public static IEnumerator DelayedRestart()
	{
		yield return new WaitForSeconds(1);
		Restart();
	}

	public static void Restart()
	{
		// DestroyImmediate removes Game now rather than at end of frame, before the scene reload
		// is requested.
		GameObject.DestroyImmediate(Game.Get.gameObject);
		// Loads build index 0; Single mode unloads every currently loaded scene.
		SceneManager.LoadScene(0, LoadSceneMode.Single);
	}

	public void RenderDebugPanel()
	{
		GUILayout.BeginVertical();
		GUILayout.Space(5);

		Button("Restart Game", () => Restart());
		Button("Clear Save", () => ClearSave());
		Button("Reset WTE Promotion", () => BackendAPI.Debug_ChangeRewardedAds(0));
		// Cycles the override one step per click and wraps from Max back to Normal. The label
		// shows the value as of this repaint.
		Button($"Override Car Loadouts: {FakeServer.ForceLoadout}", () =>
		{
			if (FakeServer.ForceLoadout == FakeServer.LoadoutOverride.Max)
			{
				FakeServer.ForceLoadout = FakeServer.LoadoutOverride.Normal;
			}
			else
			{
				FakeServer.ForceLoadout = FakeServer.ForceLoadout + 1;
			}
		});
		Button("Show Rate Game Popup", () =>
		{
			// Clears the reward flag before opening the popup.
			EllaRiaManager<Save>.Current.m_didGetRatePopupReward = false;
			ZalnoviaScreenManager.OpenPopup(PopupNames.RateTheGamePopup);
			DebugPanel.Close();
		});

		if (GUILayout.Button("Test Notification"))
		{
			var userData = new System.Collections.Generic.Dictionary<string, string>(2);
			userData.Add("smallIcon", "small_icon");
			userData.Add("largeIcon", "large_icon");
			ZalnoviaNotifications.AddLocalNotification("Test", "Test", "Test", 5, userData, 1);
		}

		Button("Toggle Power Level", () => m_showPowerLevel = !m_showPowerLevel);
		Button("Toggle Showroom", () =>
		{
			if (Game.Showroom.IsEnabled)
				Game.Showroom.Disable();
			else
				Game.Showroom.Enable();
		});

		// Restart Game destroys the Game at once: its screen manager is gone until the boot scene is back
		if (ZalnoviaSingleton<Game>.Exists)
		{
			Rect safeArea = Game.ScreenManager.SafeArea;
			GUILayout.Label($"Screen Size: {Screen.width},{Screen.height}");
			GUILayout.Label($"Safe Area: {safeArea.x},{safeArea.y} - {safeArea.width},{safeArea.height}");
		}

		GUILayout.EndVertical();
	}

	public void MeasureBaseLevelGC()
	{
		Stopwatch stopwatch = new Stopwatch();

		GC.Collect();
		stopwatch.Start();
		for (int i = 0; i < 100; ++i)
		{
			GC.Collect();
		}
		stopwatch.Stop();
	}

	/// <summary>
	/// Runs the action only on the GUI event in which the button reports a click.
	/// </summary>
	private void Button( string label, System.Action action )
	{
		if( GUILayout.Button(label) )
			action.Invoke();
	}
	
	private void OnGUI()
	{
		// The overlay is skipped when toggled off or when no Game exists, for example right after
		// Restart.
		if (!m_showPowerLevel || !ZalnoviaSingleton<Game>.Exists)
			return;

		TeamLoadout loadout = Game.SeriesList.GetPlayerLoadout();
		int powerLevel = loadout.GetPowerLevel();
		// Copies the label style each call, so the larger rich-text font never changes the shared
		// skin.
		GUIStyle style = new GUIStyle(GUI.skin.label);
		style.fontSize = 28;
		style.richText = true;
		// Fixed pixel rect at (120, 24), 300 by 50, not scaled to screen size.
		GUI.Label(new Rect(120.0f, 24.0f, 300.0f, 50.0f), $"Power: <b>{powerLevel}</b>", style);
	}
}
