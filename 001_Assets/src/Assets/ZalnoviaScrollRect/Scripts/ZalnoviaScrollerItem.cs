using System;
using UnityEngine;

/// <summary>
/// A row of a ZalnoviaScrollRect. The scroller recycles rows and gives each the index of the entry it shows.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class ZalnoviaScrollerItem : MonoBehaviour
{
    [SerializeField]
    protected ZalnoviaText m_itemText;

    private int m_index = -1;
    private int m_viewIndex;
    private bool m_isSelected;
    private bool m_isExpanded;
    private bool m_isSetup;
    private RectTransform m_rectTransform;
    private Vector2 m_lastSize;

    private Action<ZalnoviaScrollerItem> m_onDimensionChanged;
    private Action<ZalnoviaScrollerItem> m_onExpand;
    private Action<int> m_onSelect;

    public int Index
    {
        get { return m_index; }
        set
        {
            m_index = value;
            OnIndexChanged(value);
        }
    }

    /// <summary>Which view of the data the owning scroller currently shows.</summary>
    public int ViewIndex
    {
        get { return m_viewIndex; }
        set
        {
            m_viewIndex = value;
            if (m_index >= 0)
            {
                OnIndexChanged(m_index);
            }
        }
    }

    public bool IsSelected
    {
        get { return m_isSelected; }
    }

    public RectTransform RectTransform
    {
        get
        {
            if (m_rectTransform == null)
            {
                m_rectTransform = GetComponent<RectTransform>();
            }
            return m_rectTransform;
        }
    }

    protected virtual void Awake()
    {
        m_rectTransform = GetComponent<RectTransform>();
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual void Start()
    {
        if (!m_isSetup)
        {
            Setup();
        }
    }

    protected virtual void LateUpdate()
    {
        Vector2 size = RectTransform.rect.size;
        if (size != m_lastSize)
        {
            m_lastSize = size;
            if (m_onDimensionChanged != null)
            {
                m_onDimensionChanged(this);
            }
        }
    }

    /// <summary>Called once before the row is first shown.</summary>
    public virtual void Setup()
    {
        m_isSetup = true;
        m_lastSize = RectTransform.rect.size;
    }

    public void Select(bool select, bool silent)
    {
        m_isSelected = select;
        if (select && !silent && m_onSelect != null)
        {
            m_onSelect(m_index);
        }
    }

    public void Expand(bool expand)
    {
        if (m_isExpanded == expand)
        {
            return;
        }

        m_isExpanded = expand;
        if (expand && m_onExpand != null)
        {
            m_onExpand(this);
        }
    }

    public void SetDimensionChangedCallback(Action<ZalnoviaScrollerItem> callback)
    {
        m_onDimensionChanged = callback;
    }

    public void SetExpandCallback(Action<ZalnoviaScrollerItem> callback)
    {
        m_onExpand = callback;
    }

    public void SetSelectCallback(Action<int> callback)
    {
        m_onSelect = callback;
    }

    protected virtual void OnIndexChanged(int index)
    {
        if (m_itemText != null)
        {
            m_itemText.text = (index + 1).ToString();
        }
    }
}
