/*
 * Adds an "Appium" debug section that arms recording, clears or saves the recorded test script,
 * and shows it in a scroll view. Arming does not record at once. Recording runs only while the
 * debug panel is hidden, switched by the panel's VisibilityChanged event. While recording, each
 * ScreenOpened event adds a comment naming the screen. OnDestroy undoes both subscriptions.
 */
using System.Collections.Generic;

using UnityEngine;

public class DebugAppium : MonoBehaviour
{
	/// <summary>
	/// True means recording should run whenever the panel is closed. Stop clears it and stops
	/// recording immediately.
	/// </summary>
	bool m_recordWhenDebugPanelClosed;
	List<RouterSubscription> m_eventSubscriptions = new List<RouterSubscription>();

	private void Start()
	{
		DebugPanel.RegisterSection("Appium", 90, this.RenderDebugPanel);
		DebugPanel.VisibilityChanged += OnDebugPanelVisibilityChanged;

		m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnScreenOpened, ZalnoviaUIEventCode.ScreenOpened));
	}

	private void OnDestroy()
	{
		if (ZalnoviaSingleton<DebugPanel>.Exists)
		{
			DebugPanel.UnregisterSection("Appium");
			// The visibility handler is detached only while the panel singleton still exists,
			// together with the section.
			DebugPanel.VisibilityChanged -= OnDebugPanelVisibilityChanged;
		}

		// Each router subscription taken in Start is disposed, then the list is emptied.
		int count = m_eventSubscriptions.Count;
		for (int i = 0; i < count; ++i)
		{
			m_eventSubscriptions[i].Dispose();
		}

		m_eventSubscriptions.Clear();
	}

	Vector2 m_vScrollPosition = new Vector2(0, 0);
	void RenderDebugPanel()
	{
		GUILayout.BeginVertical();
		GUILayout.BeginHorizontal();
		{
			if (!m_recordWhenDebugPanelClosed)
			{
				if (GUILayout.Button("Start Recording"))
				{
					m_recordWhenDebugPanelClosed = true;
				}
			}
			else
			{
				if (GUILayout.Button("Stop Recording"))
				{
					m_recordWhenDebugPanelClosed = false;
					ZalnoviaAppium.StopRecording();
				}
			}

			if (GUILayout.Button("Clear"))
			{
				ZalnoviaAppium.Clear();
			}

			if (GUILayout.Button("Save"))
			{
				// Writes to persistentDataPath as AppiumTest.feature, replacing any earlier save
				// with the current script.
				string path = System.IO.Path.Combine(Application.persistentDataPath, "AppiumTest.feature");
				System.IO.File.WriteAllText(path, ZalnoviaAppium.TestScript);
				ZalnoviaCore.Log("DebugAppium: saved the test script to " + path);
			}
		}
		GUILayout.EndHorizontal();

		m_vScrollPosition = GUILayout.BeginScrollView(m_vScrollPosition, GUILayout.Height(250));
		{
			// GUI.skin is shared by all IMGUI drawing, so word wrap is turned off only for this
			// text area and restored right after.
			bool wordWrap = GUI.skin.textArea.wordWrap;
			GUI.skin.textArea.wordWrap = false;
			GUILayout.TextArea(ZalnoviaAppium.TestScript);
			GUI.skin.textArea.wordWrap = wordWrap;
		}
		GUILayout.EndScrollView();
		GUILayout.EndVertical();
	}

	/// <summary>
	/// Does nothing unless armed. When armed, recording pauses while the panel is visible and
	/// resumes when it is hidden.
	/// </summary>
	private void OnDebugPanelVisibilityChanged(bool isVisible)
	{
		if (m_recordWhenDebugPanelClosed)
		{
			if (isVisible)
			{
				ZalnoviaAppium.StopRecording();
			}
			else
			{
				ZalnoviaAppium.StartRecording();
			}
		}
	}

	void OnScreenOpened(System.Enum evt, object parameter)
	{
		// A null parameter returns early; a non-null object that is not a ZalnoviaScreenBase
		// throws InvalidCastException here.
		ZalnoviaScreenBase screen = (ZalnoviaScreenBase)parameter;

		if (screen == null)
		{
			return;
		}

		// Checks that the Appium singleton exists before reading IsRecording.
		if (ZalnoviaSingleton<ZalnoviaAppium>.Exists && ZalnoviaAppium.IsRecording)
		{
			ZalnoviaAppium.AddComment(screen.ScreenName + " opened");
		}
	}
}
