using UnityEngine;
using TMPro;

/// <summary> UI for sale of single cards</summary>
public class UIStoreItemCard : UIStoreItem
{
    /// <summary> Where to spawn the card in the item</summary>
    [SerializeField] Transform m_cardAnchor = null;

    /// <summary> Card UI prefab</summary>
    [SerializeField] private UILootCard m_cardPrefab = null;

    /// <summary> Card rarity text</summary>
    [SerializeField] private ZalnoviaText m_rarity = null;

    /// <summary> Card type text</summary>
    [SerializeField] private ZalnoviaText m_type = null;

    /// <summary> Inactive UI state when no longer buyable</summary>
    [SerializeField] private GameObject m_soldOut = null;

    /// <summary> Buy button, hides when card is no longer buyable</summary>
    [Header("Price")]
    [SerializeField] private GameObject m_buyButton = null;

    /// <summary> Card price</summary>
    [SerializeField] private ZalnoviaTextPro m_price = null;

    /// <summary> Card currency type UI</summary>
    [SerializeField] private ZalnoviaImage m_currencyType = null;


    public override void SetItem(StoreItem item) {
        base.SetItem(item);
        CardManager cardManager = Game.CardManager;
        string cardGUID = item.ItemId;
        // The level 1 card supplies only the type and rarity text. When it is not found, both
        // labels read "NO CARD FOUND".
        Card initialCard = cardManager.GetCard(cardGUID, 1);
        // Each SetItem call creates a new card under the anchor, so calling it again adds another
        // instance.
        UILootCard card = Instantiate(m_cardPrefab, m_cardAnchor);

        int amount = cardManager.GetCardRecordAmount(cardGUID);
        // The level is clamped to at least 1, so a record level of 0 is shown as level 1.
        int level = Mathf.Max(cardManager.GetCardRecordLevel(cardGUID), 1);
        // The item is sold out once purchases reach MaxAmount, e.g. 3 bought of max 3.
        bool isSoldOut = item.NumberPurchased >= item.MaxAmount;

        card.transform.localPosition = Vector3.zero;
        if (initialCard != null) {
            m_type.text = initialCard.GetTypeName();
            m_rarity.text = initialCard.Rarity.ToString();
        }
        else {
            m_type.text = "NO CARD FOUND";
            m_rarity.text = "NO CARD FOUND";
        }

        // Update UI
        m_soldOut.SetActive(isSoldOut);
        m_currencyType.sprite = item.IsPriceHardCurrency ? Game.Palette.PremiumCurrencyImage : Game.Palette.SoftCurrencyImage;
        m_price.text = item.Price.ToString("N0");
        // The buy button is hidden for free items (price 0) and for sold-out items.
        m_buyButton.gameObject.SetActive(item.Price > 0 && !isSoldOut);

        // Drivers and components need different card getters and setters on the UI card.
        if (cardManager.IsDriver(cardGUID)) {
            DriverCard driver = cardManager.GetDriverCard(cardGUID, level);
            card.SetDriver(driver, amount, level, true);
        }
        else {
            ComponentCard component = cardManager.GetComponentCard(cardGUID, level);
            card.SetItem(component, amount, level, true);
        }
        card.SetSoldOut(isSoldOut);
    }

    /// <summary> Called when player clicks the card</summary>
    public void ClickCard() {
    }
}
