using UnityEngine;

/// <summary> UI for sale of crates</summary>
public class UIStoreItemCrate : UIStoreItem
{
    /// <summary> Crate name text UI</summary>
    [SerializeField] private ZalnoviaText m_name = null;

    /// <summary> Crate icon UI</summary>
    [SerializeField] private ZalnoviaImage m_icon = null;
    
    /// <summary> Crate series text UI</summary>
    [SerializeField] private ZalnoviaText m_series = null;
    
    /// <summary> Crate rarity text UI</summary>
    [SerializeField] private ZalnoviaText m_rarity = null;

    /// <summary> Buy button, visible when the crate has a price</summary>
    [Header("Price")]
    [SerializeField] private GameObject m_buyButton = null;

    /// <summary> Price in currency of this crate</summary>
    [SerializeField] private ZalnoviaTextPro m_price = null;

    /// <summary> Currency icon image</summary>
    [SerializeField] private ZalnoviaImage m_currencyType = null;

    public override void SetItem(StoreItem item) {
        base.SetItem(item);
        // When the crate is missing, the UI falls back to Standard type, series 1 and the
        // localised standard crate name, so every label still gets a value.
        Crate crate = CrateManager.Get.GetCrate(item.ItemId);
        Crate.Type crateType = crate == null ? Crate.Type.Standard : crate.CrateType;
        int series = crate == null ? 1 : crate.Series;
        string name = crate == null ? Game.Localise(LocalisationKeys.STANDARD_CRATE) : crate.LocalisedName;

        // Update UI
        m_name.text = item.DisplayName;
        m_icon.sprite = Game.Palette.CrateIconClosed(crateType);
        // Series 2 shows as "S2".
        m_series.text = $"S{series}";
        // The rarity label shows the crate name; the title uses the store item's DisplayName.
        m_rarity.text = name;
        m_price.text = item.Price.ToString("N0");
        m_currencyType.sprite = item.IsPriceHardCurrency ? Game.Palette.PremiumCurrencyImage : Game.Palette.SoftCurrencyImage;
        // There is no sold-out check here; only a price above 0 shows the buy button.
        m_buyButton.gameObject.SetActive(item.Price > 0);
    }
}
