/*
 * Builds a step's onboarding overlay from inspector settings as soon as this object wakes. Awake
 * clones a hidden prefab next to this object, copies this object's layout onto the clone's dialog,
 * and passes in the texts, the finish event, the input blocker and the tap-to-skip visibility.
 * Start runs after Awake and gives the tap-to-skip button the inspector-assigned custom action, if
 * one exists.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Immediately spawns the FTUE UI for use in FTUE steps.
/// </summary>
public class FTUESpawner : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private LocalisationKeysClass m_text1 = default;
    [SerializeField] private LocalisationKeysClass m_text2 = default;
    [SerializeField] private LocalisationKeysClass m_text3 = default;
    [SerializeField] private LocalisationKeysClass m_text4 = default;
    [SerializeField] private bool m_userHasActionToPerform = false;
    [SerializeField] private bool m_disableTapToSkip = false;

    [Header("Input Blocker")]
    [SerializeField] private bool m_showInputBlocker = false;
    [SerializeField] private string m_inputBlockerTag = default;

    [Header("Events")]
    [SerializeField] private Button.ButtonClickedEvent m_tapToSkipCustomAction = default;
    [SerializeField] private UnityEvent m_onFinished = default;

    [HideInInspector]
    [SerializeField] private FTUEUI Prefab = default;
    private FTUEUI instance;
    private Texture2D m_texture;

    #region Properties

    /// <summary>
    /// Reads the clone made in Awake, so it throws a null reference if read before Awake runs.
    /// </summary>
    public UIFTUEDialog FTUEDialog => instance.FTUEDialog;

    #endregion

    private void MatchRectTransforms(RectTransform from, RectTransform to)
    {
        to.pivot = from.pivot;
        to.anchorMin = from.anchorMin;
        to.anchorMax = from.anchorMax;
        to.anchoredPosition = from.anchoredPosition;
        to.sizeDelta = from.sizeDelta;
    }

    private void Awake()
	{
		instance = Instantiate(Prefab, transform.parent);
		// The clone goes right after this object among its siblings, so it draws over this object
		// and every earlier sibling.
		instance.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);

        //Resize it
        RectTransform rect = instance.GetComponent<RectTransform>();
        // Stretches the clone to fill the shared parent.
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        // The spawner's own RectTransform acts as the layout template for the dialog box.
        MatchRectTransforms(GetComponent<RectTransform>(), instance.FTUEDialog.GetComponent<RectTransform>());

        instance.FTUEDialog.Texts = new LocalisationKeysClass[] { m_text1, m_text2, m_text3, m_text4 };
        instance.FTUEDialog.UserHasActionToPerform = m_userHasActionToPerform;
        instance.FTUEDialog.m_OnFinished = m_onFinished;

        if (m_showInputBlocker)
        {
            instance.InputBlocker.SetCustomTag(m_inputBlockerTag);
        }
        instance.InputBlocker.gameObject.SetActive(m_showInputBlocker);

        instance.TapToSkip.SetActive(!m_disableTapToSkip);
    }

    private void Start()
    {
        // GetPersistentEventCount counts only listeners saved in the inspector, so listeners added
        // at runtime leave the button's default action in place.
        if (m_tapToSkipCustomAction != null && m_tapToSkipCustomAction.GetPersistentEventCount() > 0)
        {
            //Find our ButtonCustomAction, and mirror the calls for our own events
            ZalnoviaButton zalnoviaButton = instance.TapToSkip.GetComponent<ZalnoviaButton>();
            zalnoviaButton.SetCustomAction(m_tapToSkipCustomAction);
        }
    }
}
