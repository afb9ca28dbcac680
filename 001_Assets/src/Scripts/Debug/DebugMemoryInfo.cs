/*
 * Adds a "Memory Info" debug section showing managed heap size, time between detected gen-0
 * collections, average cost of a forced full collection, and the static boot time. The stopwatch
 * starts in Start and restarts on each render that sees the gen-0 count change.
 */
using System;

using UnityEngine;
using UnityEngine.SceneManagement;

public class DebugMemoryInfo : MonoBehaviour
{
	float m_gcMilliseconds;

	/// <summary>
	/// Measured between renders that notice a new collection, so its precision depends on how often
	/// the panel is drawn.
	/// </summary>
	int m_millisecondsSinceLastGC;

	long m_gcCount = 0;

	public static float m_bootTime = 0;

	System.Diagnostics.Stopwatch m_gcCountStopwatch = new System.Diagnostics.Stopwatch();

	private void Start()
	{
		DebugPanel.RegisterSection("Memory Info", 90, RenderDebugPanel);
		m_gcCountStopwatch.Start();
	}

	private void OnDestroy()
	{
		if (ZalnoviaSingleton<DebugPanel>.Exists)
		{
			DebugPanel.UnregisterSection("Memory Info");
		}
	}

	public void RenderDebugPanel()
	{
		GUILayout.BeginVertical();

		// false means the heap size is read without forcing a collection first.
		var memory = (int)GC.GetTotalMemory(false);
		string memoryText;
		// Integer division drops the remainder before the MB step. For example, 3,500,000 bytes
		// gives 3417 KB, shown as 3417 / 1024.0 = "3.34MB". D4 pads small values, so 512 shows as
		// "0512B".
		if (memory < 1024)
		{
			memoryText = string.Format("Used Memory: {0:D4}B", memory);
		}
		else
		{
			memory /= 1024;
			if (memory < 1024)
			{
				memoryText = string.Format("Used Memory: {0:D4}KB", memory);
			}
			else
			{
				memoryText = string.Format("Used Memory: {0:F2}MB", memory / 1024.0f);
			}
		}

		GUILayout.Label(memoryText);

		if (GC.CollectionCount(0) != m_gcCount)
		{
			m_gcCount = GC.CollectionCount(0);
			m_millisecondsSinceLastGC = (int)m_gcCountStopwatch.ElapsedMilliseconds;
			// Stop, Reset and Start together restart timing from this render.
			m_gcCountStopwatch.Stop();
			m_gcCountStopwatch.Reset();
			m_gcCountStopwatch.Start();
		}
		GUILayout.Label($"Seconds since last Garbage Collection: {m_millisecondsSinceLastGC / 1000.0f:F2}");
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Measure"))
		{
			MeasureBaseLevelGC();
		}
		GUILayout.Label($"Base level garbage collect: {m_gcMilliseconds:0.00}ms");
		GUILayout.EndHorizontal();
		GUILayout.Label($"Boot Time: {m_bootTime}");

		GUILayout.EndVertical();
	}

	/// <summary>
	/// Runs synchronously inside the GUI call, stalling that frame for all 101 collections. The
	/// first collection is untimed, so the timed ones start from an already collected heap. The
	/// result is total/100, so 250 ms gives 2.50ms.
	/// </summary>
	public void MeasureBaseLevelGC()
	{
		System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

		GC.Collect();
		stopwatch.Start();
		for (int i = 0; i < 100; ++i)
		{
			GC.Collect();
		}
		stopwatch.Stop();
		m_gcMilliseconds = stopwatch.ElapsedMilliseconds / 100.0f;
	}
}
