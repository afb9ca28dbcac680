/*
 * Tells the player they do not have enough soft or premium currency. Data holds only that flag.
 * OnDataReceived shows the matching section and picks the matching title. Items bought from the
 * popup go through StoreManager with Close as a callback, and GoToStore jumps to the store section
 * for the same currency.
 */
using TMPro;
using UnityEngine;

public class UINotEnoughCurrencyPopup : ZalnoviaPopupBase<UINotEnoughCurrencyPopup.Data>
{
    [UnityEngine.Header("Not Enough Currency Popup")]
    [SerializeField] GameObject m_softCurrency;
    [SerializeField] GameObject m_premiumCurrency;
    [SerializeField] Transform m_softCurrencyItems;
    [SerializeField] Transform m_premiumCurrencyItems;
    [SerializeField] UIButtonSpawner m_goToStoreButton;

    [UnityEngine.Header("Title")]
    [SerializeField] ZalnoviaTextPro m_title;
    [SerializeField] LocalisationKeysClass m_titleSoftCurrency;
    [SerializeField] LocalisationKeysClass m_titlePremiumCurrency;

    //---------------------------------------------------------------------
    // Publics
    //---------------------------------------------------------------------

    public class Data : ZalnoviaPopupData
    {
        public bool IsPremiumCurrency;

        /// <summary>
        /// Title and body keys are None because the title is set directly from m_title's keys.
        /// </summary>
        public Data(bool isPremiumCurrency) : base(LocalisationKeys.None, LocalisationKeys.None)
        {
            IsPremiumCurrency = isPremiumCurrency;
        }
    }

    //---------------------------------------------------------------------
    // Overrides
    //---------------------------------------------------------------------

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);

        // Exactly one of the two currency sections is active at a time.
        m_softCurrency.SetActive(!data.IsPremiumCurrency);
        m_premiumCurrency.SetActive(data.IsPremiumCurrency);

        // The premium flag picks which serialized localisation key is shown as the title.
        m_title.text = Game.Localise(m_data.IsPremiumCurrency ? m_titlePremiumCurrency.Value : m_titleSoftCurrency.Value);
    }

    //---------------------------------------------------------------------
    // Privates / Protected
    //---------------------------------------------------------------------

    void CreateStoreItems()
    {
        // soft currency
        UIStoreScreen.ShowSoftCurrency(m_softCurrency, m_softCurrencyItems, ClickSoftCurrency);

        // premium currency
        UIStoreScreen.ShowPremiumCurrency(m_premiumCurrency, m_premiumCurrencyItems, ClickPremiumCurrency);
    }

    // Event
    void ClickSoftCurrency(StoreItem item)
    {
        // Soft currency items pass true as the second argument, where premium items pass false;
        // Close is handed over as a callback.
        ZalnoviaSingleton<StoreManager>.Get.PurchaseItem(item, true, Close, null);
    }

    // Event
    void ClickPremiumCurrency(StoreItem item)
    {
        ZalnoviaSingleton<StoreManager>.Get.PurchaseItem(item, false, Close, null);
    }

    // Button event
    public void GoToStore()
    {
        EStoreSection section = m_data.IsPremiumCurrency ? EStoreSection.PremiumCurrency : EStoreSection.SoftCurrency;
        // Every popup, this one included, is closed before the store opens, so none is left
        // covering it.
        Game.ScreenManager.CloseAllPopups();
        UIStoreScreen.Show(section);
    }
}
