/*
 * Lays out one row of a multi-column scroller. The row clones a fixed number of cell prefabs as
 * its own children and, whenever its index changes, gives each cell a flat item index of its own.
 * Cells exist only after Setup has run, so index changes before that are ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
public class ZalnoviaScrollRectRow : ZalnoviaScrollerItem
{
    [SerializeField] private RowItem m_buttonPrefab;
    public ToggleGroup m_toggleGroup;
    public int m_columns;

    public List<RowItem> m_buttons = new List<RowItem>();

    public abstract class RowItem:MonoBehaviour
    {
        public abstract void OnIndexChanged(int index);
    }

    public RowItem GetRowItem()
    {
        var rowRef = Instantiate(m_buttonPrefab, transform);

        if(m_toggleGroup != null)
        {
            var toggle = rowRef.GetComponent<ZalnoviaToggle>();
            toggle.SetGroup(m_toggleGroup);
        }

        return rowRef;
    }

    public override void Setup()
    {
        base.Setup();
        // Cells are created only on the first Setup; later calls reuse the existing list.
        if (m_buttons.Count == 0)
        {
            for (int i = 0; i < m_columns; i++)
            {
                m_buttons.Add(GetRowItem());
            }
            OnIndexChanged(Index);
        }
    }

    protected override void OnIndexChanged(int index)
    {
        base.OnIndexChanged(index);

        if (m_buttons.Count == 0)
            return;
        else if (m_buttons.Count != m_columns)
        {
            Debug.LogError(string.Format("Something went wrong when setting up a multi-column scroller. Expected {0} buttons but found {1}", m_columns, m_buttons.Count));
            return;
        }

        for (int i = 0; i < m_columns; i++)
        {
            // Turns row and column into one item index: with 3 columns, row 2 feeds cells 6, 7 and
            // 8.
            int buttonIndex = index * m_columns + i;
            m_buttons[i].OnIndexChanged(buttonIndex);
        }
    }
}
