using UnityEngine;

/// <summary> UI for sale of in-app premium currency packages</summary>
public class UIStoreItemCurrency : UIStoreItem
{
    /// <summary> This package's name text UI</summary>
    [SerializeField] private ZalnoviaText m_name = null;
    
    /// <summary> This package's icon UI</summary>
    [SerializeField] private ZalnoviaImage m_icon = null;
    
    /// <summary> This package's amount text UI</summary>
    [SerializeField] private ZalnoviaText m_amount = null;

    /// <summary> Buy button, visible when the package has a formatted price</summary>
    [Header("Price")]
    [SerializeField] private GameObject m_buyButton = null;

    /// <summary> In-app price of this package</summary>
    [SerializeField] private ZalnoviaTextPro m_price = null;

    /// <summary> Bonus label root UI, visible when bonus is active</summary>
    [Header("Bonus Amount")]
    [SerializeField] private GameObject m_bonus = null;

    /// <summary> Bonus amount text UI contained in the bonus label root UI</summary>
    [SerializeField] private ZalnoviaText m_bonusAmount = null;

    /// <summary> Tag text root UI, visible when tag is not empty</summary>
    [Header("Tag")]
    [SerializeField] private GameObject m_tag = null;

    /// <summary> Tag text UI contains in tag text root</summary>
    [SerializeField] private ZalnoviaText m_tagText = null;

    public override void SetItem(StoreItem item) {
        base.SetItem(item);
        // DisplayName is treated as a localisation key here, whereas the crate item shows it as
        // is.
        m_name.text = Game.Localise(item.DisplayName);
        m_icon.sprite = Resources.Load<Sprite>(item.DisplayIcon);
        m_amount.text = item.Amount.ToString("N0");
        m_price.text = item.FormattedPrice;
        // A null or empty formatted price hides the buy button, while the price label is still
        // set.
        m_buyButton.gameObject.SetActive(!string.IsNullOrEmpty(item.FormattedPrice));
        // A discount of 25 shows "25%". The text is set even when the bonus root stays hidden.
        m_bonusAmount.text = string.Format("{0:N0}%", item.CurrencyPercentageDiscount);
        m_bonus.SetActive(item.CurrencyPercentageDiscount > 0);
        m_tagText.text = item.Tag;
        // The tag root is hidden for a null or empty tag.
        m_tag.SetActive(!string.IsNullOrEmpty(item.Tag));
    }
}
