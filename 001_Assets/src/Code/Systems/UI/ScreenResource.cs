using System;
using UnityEngine;

/// <summary>
/// One row of the screen manager's screen, popup and overlay tables: the enum name it stands for,
/// where its view is loaded from (per A/B group), and the instance once it has been loaded.
/// </summary>
[Serializable]
public class ScreenResource
{
    public enum ABGroup
    {
        Group_0,
        Group_1,
        Group_2,
        Group_3
    }

    /// <summary>The three tables a resource can be registered in.</summary>
    public enum ResourceNames
    {
        Screen,
        Popup,
        Overlay
    }

    public static ABGroup ABTestingGroup = ABGroup.Group_0;

    [SerializeField]
    private string m_id;

    [SerializeField]
    private string m_prefabPath;

    [SerializeField, Tooltip("Optional view per A/B group (indexed by group); an empty entry falls back to the default path.")]
    private string[] m_abPrefabPaths;

    [SerializeField]
    private bool m_prewarm;

    [NonSerialized]
    private ZalnoviaScreenBase m_instance;

    [NonSerialized]
    private bool m_loadRequested;

    [NonSerialized]
    private int m_resourceIndex = int.MinValue;

    public string ID
    {
        get { return m_id; }
    }

    public string PrefabPath
    {
        get
        {
            int group = (int)ABTestingGroup;
            if (m_abPrefabPaths != null && group < m_abPrefabPaths.Length && !string.IsNullOrEmpty(m_abPrefabPaths[group]))
            {
                return m_abPrefabPaths[group];
            }
            return m_prefabPath;
        }
    }

    public bool Prewarm
    {
        get { return m_prewarm; }
    }

    public ZalnoviaScreenBase Instance
    {
        get { return m_instance; }
        set { m_instance = value; }
    }

    public bool LoadRequested
    {
        get { return m_loadRequested; }
        set { m_loadRequested = value; }
    }

    /// <summary>
    /// The flat index the screen manager keys this resource by, worked out from the enum the ID names.
    /// </summary>
    public int ResourceIndex
    {
        get
        {
            if (m_resourceIndex == int.MinValue)
            {
                m_resourceIndex = IndexFromID(m_id);
            }
            return m_resourceIndex;
        }
    }

    public ScreenResource()
    {
    }

    public ScreenResource(string id, string prefabPath, bool prewarm = false)
    {
        m_id = id;
        m_prefabPath = prefabPath;
        m_prewarm = prewarm;
    }

    private static int IndexFromID(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return -1;
        }

        string name = id.Replace(" ", string.Empty);
        ScreenNames screen;
        PopupNames popup;
        OverlayNames overlay;
        if (Enum.TryParse(name, true, out screen) && Enum.IsDefined(typeof(ScreenNames), screen))
        {
            return ZalnoviaScreenManager.EnumToResourceIndex(screen);
        }
        if (Enum.TryParse(name, true, out popup) && Enum.IsDefined(typeof(PopupNames), popup))
        {
            return ZalnoviaScreenManager.EnumToResourceIndex(popup);
        }
        if (Enum.TryParse(name, true, out overlay) && Enum.IsDefined(typeof(OverlayNames), overlay))
        {
            return ZalnoviaScreenManager.EnumToResourceIndex(overlay);
        }
        return -1;
    }
}
