using UnityEngine;

// Controls the automated running of a test script
public class ZalnoviaAutomation : ZalnoviaSingleton <ZalnoviaAutomation>
{
	/// <summary>
	/// Inspector settings for automated test runs; the class holds data only.
	/// </summary>
	public bool m_autoRunTest = false;
	public bool m_androidTestLoop = false;
	public string m_testName;
	public float m_waitTimeMultiplier = 1.0f;
	public bool m_clickLogging = false;
};
