/*
 * Adds an "A/B Testing" section to the debug panel where a tester picks a pending A/B group and
 * stores it in PlayerPrefs under "UIABTestGroup". The pending choice starts as the live group on
 * the first render. The header shows an arrow to the pending group when it differs from the live
 * one. Saving quits the app outside the editor.
 */
using UnityEngine;

public class DebugABTests : MonoBehaviour
{
	private ScreenResource.ABGroup m_abGroup;
	private string[] m_enumNames;
	/// <summary>
	/// The pending group is seeded on the first render rather than in Start, so it copies the live
	/// group as it stands when the panel is first drawn.
	/// </summary>
	private bool m_firstRender = true;

	private void Start()
	{
		m_enumNames = System.Enum.GetNames(typeof(ScreenResource.ABGroup));

		DebugPanel.RegisterSection("A/B Testing", 90, RenderDebugPanel);
	}

	private void OnDestroy()
	{
		if (ZalnoviaSingleton<DebugPanel>.Exists)
		{
			DebugPanel.UnregisterSection("A/B Testing");
		}
	}

	public void RenderDebugPanel()
	{
		if (m_firstRender)
		{
			m_firstRender = false;
			m_abGroup = ZalnoviaScreenManager.ABTestingGroup;
		}

		GUILayout.Label("Current A/B Group: " + ZalnoviaScreenManager.ABTestingGroup + (m_abGroup == ZalnoviaScreenManager.ABTestingGroup ? "" : "<b> → " + m_abGroup + "</b>"));

		using (new GUILayout.HorizontalScope())
		{
			for (int i = 0; i < m_enumNames.Length; i++)
			{
				// The button index is cast straight to the enum, so this relies on ABGroup values
				// running 0, 1, 2… in the order GetNames returns them.
				if (i == (int)m_abGroup)
				{
					GUI.enabled = false;
				}
				else
				{
					GUI.enabled = true;
				}
				if (GUILayout.Button(m_enumNames[i]))
				{
					m_abGroup = (ScreenResource.ABGroup)i;
				}
			}
		}
		// Save is disabled while nothing has changed. The reset to true below keeps later panel
		// sections from being drawn disabled.
		if (m_abGroup == ZalnoviaScreenManager.ABTestingGroup)
		{
			GUI.enabled = false;
		}
		GUILayout.Space(10);
		if (GUILayout.Button("Save & Quit"))
		{
			PlayerPrefs.SetInt("UIABTestGroup", (int)m_abGroup);
			PlayerPrefs.Save();
			// In the editor the value is saved without quitting, so the live group shown above
			// stays unchanged.
			if (!Application.isEditor)
			{
				Application.Quit();
			}
		}
		GUI.enabled = true;
	}
}
