/*
 * Fills one purchase tile for a boost store item and forwards the click to
 * StoreManager.PurchaseItem. SetItem must run before OnClickPurchase, because it stores the item,
 * the currency flag and the callback that the click uses.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UIBuyBoostItem : MonoBehaviour
{
    [SerializeField]
    private ZalnoviaText             m_boostsAmount;
    [SerializeField]
    private ZalnoviaImage            m_boostIcon;
    [SerializeField]
    private ZalnoviaTextPro          m_price;
    [SerializeField]
    private CanvasGroup           m_canvasGroup;

    private StoreItem m_storeItem;
    private bool m_sendToStoreIfNotEnoughCurrency;
    private System.Action m_onPurchase;

    public void SetItem(StoreItem boostStoreItem, bool sendToStoreIfNotEnoughCurrency, System.Action onPurchase)
    {
        CardManager cardManager = Game.CardManager;
        BoostCard boost = cardManager.GetBoostCard(boostStoreItem.ItemId);

        m_storeItem = boostStoreItem;
        m_sendToStoreIfNotEnoughCurrency = sendToStoreIfNotEnoughCurrency;

        m_boostsAmount.text = "+" + boostStoreItem.Amount;
        m_boostIcon.sprite = Resources.Load<Sprite>(boost.Icon);
        m_price.text = boostStoreItem.Price.ToString("N0");

        // When the flag is set, the tile is always clickable, because PurchaseItem receives the
        // flag as showNotEnoughCurrencyPopup and opens that popup for an unaffordable item.
        // Otherwise the tile is usable only if the save can afford the item.
        bool canAfford = m_sendToStoreIfNotEnoughCurrency || (m_sendToStoreIfNotEnoughCurrency == false && EllaRiaManager<Save>.Current.CanAfford(m_storeItem));

        m_canvasGroup.alpha = canAfford ? 1.0f : 0.25f;
        m_canvasGroup.interactable = canAfford;

        m_onPurchase = onPurchase;
    }

    public void OnClickPurchase()
    {
        ZalnoviaSingleton<StoreManager>.Get.PurchaseItem(m_storeItem, m_sendToStoreIfNotEnoughCurrency, m_onPurchase);
    }
}
