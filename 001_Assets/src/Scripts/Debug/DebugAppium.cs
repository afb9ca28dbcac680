using System.Collections.Generic;

using UnityEngine;

public class DebugAppium : MonoBehaviour
{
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
			DebugPanel.VisibilityChanged -= OnDebugPanelVisibilityChanged;
		}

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
				}
			}

			if (GUILayout.Button("Clear"))
			{
			}

			if (GUILayout.Button("Save"))
			{
			}
		}
		GUILayout.EndHorizontal();

		m_vScrollPosition = GUILayout.BeginScrollView(m_vScrollPosition, GUILayout.Height(250));
		{
			bool wordWrap = GUI.skin.textArea.wordWrap;
			GUI.skin.textArea.wordWrap = false;

			GUI.skin.textArea.wordWrap = wordWrap;
		}
		GUILayout.EndScrollView();
		GUILayout.EndVertical();
	}

	private void OnDebugPanelVisibilityChanged(bool isVisible)
	{
	}

	void OnScreenOpened(System.Enum evt, object parameter)
	{
		ZalnoviaScreenBase screen = (ZalnoviaScreenBase)parameter;

		if (screen == null)
		{
			return;
		}
	}
}
