using UnityEngine;

/// <summary>
/// Shows stats number and bar on application item/driver/upgrade preview
/// </summary>
public class UICardStat : MonoBehaviour
{
    /// <summary> Maximum attribute value</summary>
    private const float kMakAttrValue = 100f;
    
    /// <summary> Name of the stat getting shown</summary>
    [Tooltip("Not Required")]
    [SerializeField] ZalnoviaText m_attributeNameLabel = null;
    
    /// <summary> FillBar to show the current value </summary>
    [Header("Stat")]
    [SerializeField] FillBar m_statbar = null;
    
    /// <summary> Label to show the current value </summary>
    [SerializeField] ZalnoviaTextPro m_statLabel = null;

    /// <summary> FillBar to show delta from current value </summary>
    [Header("Delta")]
    [SerializeField] FillBar m_deltabar = null;
    
    /// <summary> Label to show delta value from current </summary>
    [SerializeField] ZalnoviaTextPro m_deltaLabel = null;

    /// <summary> Use the upgrade comparison colour for the delta in upgrade preview mode </summary>
    [SerializeField] bool m_useCardUpgradeColour = false;

    /// <summary> Color to use when value will remain equipped </summary>
    [SerializeField] Color m_equippedColor;

    /// <summary> Exposed FillBar value</summary>
    public FillBar StatFillBar {
        get {
            return m_statbar;
        }
    }

    /// <summary> Exposed Delta FillBar value</summary>
    public FillBar DeltaFillBar {
        get {
            return m_deltabar;
        }
    }

    /// <summary>
    /// Sets an attribute's name.
    /// </summary>
    public string Name {
        set {
            if (m_attributeNameLabel != null) {
                m_attributeNameLabel.text = value;
            }
        }
    }

    /// <summary> Show an equipped state</summary>
    public void ShowEquipped(int currentTotal) {
        if (m_statbar != null) {
            // The stat bar fills from 0 to currentTotal on a fixed 0 to 100 scale.
            m_statbar.ShowDelta(0, kMakAttrValue, 0, currentTotal);
        }

        if (m_statLabel != null)
        {
            m_statLabel.text = "<mspace=1.7em>" + currentTotal.ToString();
        }

        if (m_deltabar != null) {
            // Start and end are equal, so the delta bar spans nothing; only its colour marks the
            // equipped state.
            m_deltabar.ShowDelta(0, kMakAttrValue, currentTotal, currentTotal);
            m_deltabar.Color = m_equippedColor;
        }

        if (m_deltaLabel != null) {
            m_deltaLabel.text = string.Empty;
            m_deltaLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Compare currently selected value to the currently equipped value and show the delta.
    /// </summary>
    public void Compare(int selected, int equipped, bool showComparisonValues = false) {
        // Unlike ShowEquipped, there are no null checks here, so all four bar and label fields
        // must be assigned.
        m_statbar.ShowDelta(0, kMakAttrValue, 0, selected);

        // With showComparisonValues the main label shows the equipped value, while the bar still
        // shows the selected value.
        m_statLabel.text = !showComparisonValues ? selected.ToString() : equipped.ToString();
        m_deltaLabel.gameObject.SetActive(true);

        // Example: selected 70 and equipped 55 give delta 15, a delta bar from 55 to 70, and
        // "+15". A negative delta keeps the minus sign from ToString.
        int delta = selected - equipped;
        Color color = Color.white;
        if (delta > 0) {
            m_deltabar.ShowDelta(0, kMakAttrValue, equipped, selected);
            m_deltaLabel.text = "<mspace=1.7em>+" + delta;
            color = Game.Palette.CompareDeltaPositive;
        }
        else if (delta < 0) {
            m_deltabar.ShowDelta(0, kMakAttrValue, selected, equipped);
            m_deltaLabel.text = delta.ToString();
            color = Game.Palette.CompareDeltaNegative;
        }
        else {
            // Equal values collapse the delta bar to an empty range and the label to "-".
            m_deltabar.ShowDelta(0, 0, 0, 0);
            m_deltaLabel.text = "-";
            color = Game.Palette.CompareDeltaSame;
        }

        // The upgrade colour overrides the sign-based colour on both the bar and the label.
        if (m_useCardUpgradeColour) {
            color = Game.Palette.UpgradeCardComparison;
        }

        m_deltabar.Color = color;
        m_deltaLabel.color = color;
    }

    /// <summary>
    /// Compare two different selected values (not version of one current vs one other)
    /// </summary>
    public void SideBySide(int left, int right) {
        // The bar and the delta label show the left value, and the main label shows the right
        // value.
        m_statbar.ShowDelta(0, kMakAttrValue, 0, left);
        m_statLabel.text = right.ToString();
        m_deltaLabel.text = left.ToString();
        m_deltaLabel.gameObject.SetActive(true);

        int delta = left - right;
        // When left equals right, the delta bar is not redrawn and keeps the "same" colour.
        Color color = Game.Palette.CompareDeltaSame;
        if (delta > 0) {
            m_deltabar.ShowDelta(0, kMakAttrValue, right, left);
            color = Game.Palette.CompareDeltaPositive;
        }
        else if (delta < 0) {
            m_deltabar.ShowDelta(0, kMakAttrValue, left, right);
            color = Game.Palette.CompareDeltaNegative;
        }

        if (m_useCardUpgradeColour) {
            color = Game.Palette.UpgradeCardComparison;
        }

        m_deltabar.Color = color;
        m_deltaLabel.color = color;
    }
}
