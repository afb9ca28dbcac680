using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// In-game debug panel: systems register named sections with a priority and a render callback; while the
/// panel is open each section is drawn with IMGUI, lowest priority number first (ties keep registration order).
/// </summary>
public class DebugPanel : ZalnoviaSingleton<DebugPanel>
{
    private const string k_openLabel = "Debug";
    private const string k_closeLabel = "Close";

    private class Section
    {
        public string m_name;
        public int m_order;
        public Action m_render;
    }

    private static readonly List<Section> s_sections = new List<Section>();
    private static bool s_isOpen;

    public static event Action<bool> VisibilityChanged;

    private Vector2 m_scrollPosition;

    public static bool IsOpen
    {
        get { return s_isOpen; }
    }

    public static void RegisterSection(string name, int order, Action render)
    {
        UnregisterSection(name);
        int index = 0;
        while (index < s_sections.Count && s_sections[index].m_order <= order)
        {
            ++index;
        }
        s_sections.Insert(index, new Section { m_name = name, m_order = order, m_render = render });
    }

    public static void UnregisterSection(string name)
    {
        s_sections.RemoveAll(section => section.m_name == name);
    }

    public static void Close()
    {
        SetOpen(false);
    }

    private static void SetOpen(bool isOpen)
    {
        if (s_isOpen != isOpen)
        {
            s_isOpen = isOpen;
            VisibilityChanged?.Invoke(isOpen);
        }
    }

    public override void Awake()
    {
        base.Awake();
        EventRouter.Global.RoutePersistentEvent(BootCodes.BOOT_DebugPanelInitialized);
    }

    private void OnGUI()
    {
        if (!s_isOpen)
        {
            if (GUILayout.Button(k_openLabel))
            {
                SetOpen(true);
            }
            return;
        }

        GUILayout.BeginVertical();
        if (GUILayout.Button(k_closeLabel))
        {
            Close();
        }
        m_scrollPosition = GUILayout.BeginScrollView(m_scrollPosition);
        // A section may register or unregister sections while it draws
        foreach (Section section in s_sections.ToArray())
        {
            GUILayout.Label(section.m_name);
            section.m_render?.Invoke();
        }
        GUILayout.EndScrollView();
        GUILayout.EndVertical();
    }
}
