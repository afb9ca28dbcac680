using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary> 
/// Spawns a button prefab with editor controls
/// </summary>
[ExecuteInEditMode]
public class UIButtonSpawner : MonoBehaviour
{
    /// <summary> Button highlight style options</summary>
    public enum EButtonType
    {
        Normal,
        Confirm,
        Purchase,
        Back,
        Inactive,
    }

    /// <summary> Different update lifecycle states to spawn the button on</summary>
    public enum ESpawnType
    {
        Awake,
        Start,
        Manual
    }

    /// <summary>
    /// Resources paths for each button style; GetButtonPrefab maps m_buttonType to one of them.
    /// </summary>
    private const string kNormalButtonPrefabPath = "Buttons/Button - Normal";
    private const string kConfirmButtonPrefabPath = "Buttons/Button - Confirm";
    private const string kPurchaseButtonPrefabPath = "Buttons/Button - Purchase";
    private const string kBackButtonPrefabPath = "Buttons/Button - Back";
    private const string kInactiveButtonPrefabPath = "Buttons/Button - Inactive";

    /// <summary>
    /// These static caches are shared by all spawners, so each style's prefab is loaded at most
    /// once while it stays loaded.
    /// </summary>
    private static GameObject PrefabNormal = null;
    private static GameObject PrefabConfirm = null;
    private static GameObject PrefabPurchase = null;
    private static GameObject PrefabBack = null;
    private static GameObject PrefabInactive = null;

    /// <summary> Lifecycle state when this button is spawned</summary>
    [SerializeField] private ESpawnType m_spawnType = ESpawnType.Awake;

    /// <summary> When spawning this buttons highlight style</summary>
    [SerializeField] private EButtonType m_buttonType = EButtonType.Normal;

    /// <summary> Clear all existing children every time a button is spawned</summary>
    [SerializeField] private bool m_clearChildrenOnSpawn = true;

    /// <summary> Initial interactable state when spawning the button</summary>
    [SerializeField] private bool m_interactable = true;

    /// <summary> Text to display on button</summary>
    [SerializeField, Multiline] private string m_text = string.Empty;

    /// <summary> Localisation key for button text</summary>
    [Header("Button Configuration")]
    [FormerlySerializedAs("LocalisationKey")]
    [SerializeField] private LocalisationKeysClass m_localisationKey;

    /// <summary> Action type to attach to this button</summary>
    [SerializeField] private ButtonActionTypeClass m_actionType = new ButtonActionTypeClass();

    /// <summary> TargetScreen (if applicable with m_actionType)</summary>
    [SerializeField] private ScreenNamesClass m_targetScreen;

    /// <summary> Popup name to open upon click (if applicable with m_actionType)</summary>
    [SerializeField] private PopupNamesClass m_targetPopup;

    /// <summary> Custom onClick to attach to this button upon spawning</summary>
    [SerializeField] private UnityEngine.UI.Button.ButtonClickedEvent m_customEvents = null;

    private ZalnoviaButton m_button;
    private ZalnoviaTextPro m_label;
    private ZalnoviaTextPro m_priceLabel;

    private static Texture2D m_textureNormal = null;
    private static Texture2D m_textureConfirm = null;
    private static Texture2D m_texturePurchase = null;
    private static Texture2D m_textureBack = null;
    private static Texture2D m_textureInactive = null;

    public LocalisationKeysClass LocalisationKey {
        get {
            return m_localisationKey;
        }
    }

    /// <summary> Publicly accesses the spawned button</summary>
    public ZalnoviaButton Button {
        // Reading Button spawns on first access, so the Manual spawn type still yields a button
        // when it is used.
        get {
            VerifyInstance();
            return m_button;
        }
    }

    /// <summary> Publicly accesses the spawned button text</summary>
    public string text {
        // The getter returns the serialized m_text, not the label's current text; the setter only
        // writes to the label.
        get {
            return m_text;
        }
        set {
            VerifyInstance();
            if (m_label) {
                m_label.text = value;
            }
        }
    }

    /// <summary> Publicly accesses the spawned button secondary (price) text</summary>
    public string textCost {
        set {
            VerifyInstance();
            if (m_priceLabel) {
                m_priceLabel.text = value;
            }
        }
    }

    /// <summary>
    /// Only the Awake spawn type spawns here; any other type spawns on first use of Button, text,
    /// textCost or SetupPurchase.
    /// </summary>
    private void Awake() {
        if (m_spawnType == ESpawnType.Awake) {
            VerifyInstance();
        }
    }

    /// <summary> Allows updating a sidebuy monetisation setup, checks if the user can afford the price</summary>
    public bool SetupPurchase(int user, int price, Sprite currencyIcon, bool toggleInteractable = true) {
        VerifyInstance();

        // User 500 and price 750 give false and a non-interactable button showing "750"; N0 adds
        // group separators for the current culture.
        bool canBuy = user >= price;
        if (toggleInteractable) {
            Button.interactable = canBuy;
        }
        textCost = price.ToString("N0");

        // The icon is looked for under a "Cost" child when one exists, otherwise directly under
        // the button root.
        Transform root = m_button.transform.Find("Cost") ?? m_button.transform;
        Transform t = root.Find("CostIcon");
        if (t != null) {
            t.GetComponent<ZalnoviaImage>().sprite = currencyIcon;
        }

        return canBuy;
    }

    /// <summary> Loads button prefab by type</summary>
    private GameObject GetButtonPrefab() {
        GameObject prefab = null;
        switch (m_buttonType) {
            case EButtonType.Normal:
                if (PrefabNormal == null) {
                    PrefabNormal = Resources.Load<GameObject>(kNormalButtonPrefabPath);
                }
                prefab = PrefabNormal;
                break;
            case EButtonType.Confirm:
                if (PrefabConfirm == null) {
                    PrefabConfirm = Resources.Load<GameObject>(kConfirmButtonPrefabPath);
                }
                prefab = PrefabConfirm;
                break;
            case EButtonType.Purchase:
                if (PrefabPurchase == null) {
                    PrefabPurchase = Resources.Load<GameObject>(kPurchaseButtonPrefabPath);
                }
                prefab = PrefabPurchase;
                break;
            case EButtonType.Back:
                if (PrefabBack == null) {
                    PrefabBack = Resources.Load<GameObject>(kBackButtonPrefabPath);
                }
                prefab = PrefabBack;
                break;
            case EButtonType.Inactive:
                if (PrefabInactive == null) {
                    PrefabInactive = Resources.Load<GameObject>(kInactiveButtonPrefabPath);
                }
                prefab = PrefabInactive;
                break;
        }
        return prefab;
    }

    /// <summary> Instantiate prefab </summary>
    private void Spawn() {
        // Under ExecuteInEditMode, Awake also runs in the editor; returning here keeps buttons
        // from being instantiated into the scene outside play mode.
        if (!Application.isPlaying) {
            return;
        }

        GameObject prefab = GetButtonPrefab();
        if (prefab == null) {
            // A missing prefab leaves m_button null, so every later access tries Spawn again and
            // logs again, and Button returns null.
            Debug.LogError($"No button prefab found for type: {m_buttonType}", gameObject);
            return;
        }

        if (m_clearChildrenOnSpawn) {
            while (transform.childCount > 0) {
                // DestroyImmediate makes childCount drop at once. Destroy is deferred to the end
                // of the frame, so this loop would never end with it.
                DestroyImmediate(transform.GetChild(0).gameObject);
            }
        }

        GameObject instance = Instantiate<GameObject>(prefab, transform);
        m_button = instance.GetComponent<ZalnoviaButton>();
        // Activated here because the prefab may be saved inactive.
        instance.SetActive(true);
        m_button.SetAction(m_actionType, m_targetScreen, m_targetPopup, m_customEvents);
        m_button.interactable = m_interactable;

        // find and cache labels
        ZalnoviaTextPro[] labels = instance.GetComponentsInChildren<ZalnoviaTextPro>();
        // The first label in hierarchy order is the main text and the second is the price; a
        // prefab with fewer labels leaves them null.
        m_label = labels.Length > 0 ? labels[0] : null;
        m_priceLabel = labels.Length > 1 ? labels[1] : null;

        // A localisation key takes priority over m_text; m_text is used only when the key is None.
        if (m_localisationKey.Value != LocalisationKeys.None) {
            text = Game.Localise(m_localisationKey.Value);
            if (m_label != null) {
                m_label.IsLocalised = false;
            }
        } else if (!string.IsNullOrEmpty(m_text)) {
            text = m_text;
        }

        // Zero offsets stretch the instance to fill its anchors within the spawner.
        RectTransform rect = instance.GetComponent<RectTransform>();
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        rect.anchoredPosition = Vector3.zero;
    }

    /// <summary> Verifies whether the button instance exists, and will spawn on null</summary>
    private void VerifyInstance() {
        // Unity's null check also treats a destroyed button as null, so a destroyed instance gets
        // respawned.
        if (m_button == null) {
            Spawn();
        }
    }
}
