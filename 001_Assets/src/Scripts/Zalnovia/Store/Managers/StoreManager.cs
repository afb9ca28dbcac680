/*
 * Holds the store catalogue fetched from the backend, sorts it into per-category lists, fills
 * premium currency prices from the platform IAP service and runs purchases. The store becomes
 * IsReady only after the server item list has arrived and the platform store has finished setup.
 * Either can come first, so flags record each, and both StoreItemsReceived and Update check them.
 * UpdateStoreItemFromServer refreshes single items in place. PurchaseItem spends through the
 * backend behind a loading popup and lets only one purchase start at a time.
 */
using ExtensionMethods;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StoreManager : ZalnoviaSingleton<StoreManager>
{
    /// <summary>
    /// Reference items for each currency, chosen by CalculateCurrencyPrices. Because they are
    /// static they outlive this instance, and nothing here resets them.
    /// </summary>
    public static StoreItem kReferenceSoftCurrencyItem;
    public static StoreItem kReferencePremiumCurrencyItem;

    public List<StoreItem> Cards { get; protected set; }
    public List<StoreItem> Offers { get; protected set; }
    public List<StoreItem> Crates { get; protected set; }
    public List<StoreItem> Boosts { get; protected set; }
    public List<StoreItem> SoftCurrency { get; protected set; }
    public List<StoreItem> PremiumCurrency { get; protected set; }

    public bool IsReady { get; protected set; }
    public DateTime CardsRefreshTime { get; protected set; }
    /// <summary>
    /// Negative once the server time passes CardsRefreshTime.
    /// </summary>
    public TimeSpan TimeUntilRefresh { get { return CardsRefreshTime - Game.ServerTime; } }

    private bool m_didPlatformStoreFinishSetup;
    private bool m_didGetItemsFromServer;

    private List<StoreItem> m_allItems;

    private Coroutine m_purchaseCoroutine;

    /// <summary>
    /// Create the item lists and wait for the platform store to be set up.
    /// </summary>
    private void OnEnable()
    {
        IsReady = false;
        m_allItems = new List<StoreItem>();
        Cards = new List<StoreItem>();
        Offers = new List<StoreItem>();
        Crates = new List<StoreItem>();
        Boosts = new List<StoreItem>();
        SoftCurrency = new List<StoreItem>();
        PremiumCurrency = new List<StoreItem>();
        if (ZalnoviaStore.Get.IsStoreSetup)
        {
            OnStoreSetup();
        }
        else
        {
            // Removing before adding keeps a single subscription when OnEnable runs more than
            // once.
            ZalnoviaStore.Get.StoreSetup -= OnStoreSetup;
            ZalnoviaStore.Get.StoreSetup += OnStoreSetup;
        }
    }

    /// <summary>
    /// OnEnable is not guaranteed to be called before Update (i.e. the server response may come too early).
    /// So we set a flag, and do the initialisation when ready.
    /// </summary>
    private void Update()
    {
        if (IsReady == false && m_didGetItemsFromServer && m_didPlatformStoreFinishSetup)
        {
            // Polls to finish setup when the platform store completes after the items arrived,
            // since OnStoreSetup only sets a flag.
            SetupItemsFromPlatform();
        }
    }

    private void OnStoreSetup()
    {
        m_didPlatformStoreFinishSetup = true;
    }

    /// <summary>
    /// Get store items from the server.
    /// </summary>
    public void InitialiseStore()
    {
        BackendAPI.InitialiseStore(StoreItemsReceived);
    }

    /// <summary>
    /// Take items from the server response and store them locally.
    /// </summary>
    /// <param name="response"></param>
    public void StoreItemsReceived(IDictionary<string, object> response)
    {
        ResponseHelper helper = new ResponseHelper(response);
        IList<object> items = helper.GetList<object>("entries");
        CardsRefreshTime = helper.GetDateTime("refreshTime");

        // These category lists are emptied before refilling, but Offers and m_allItems are not.
        // m_allItems grows with each response, and lookups by id return the earliest match.
        SoftCurrency.Clear();
        PremiumCurrency.Clear();
        Boosts.Clear();
        Cards.Clear();
        Crates.Clear();

        if (items != null)
        {
            foreach (var entry in items)
            {
                var entryDictionary = entry as Dictionary<string, object>;
                StoreItem item = new StoreItem(entryDictionary);

                m_allItems.Add(item);

                // Driver and CarPart entries both go to Cards; any type not listed here is kept
                // only in m_allItems.
                switch (item.Type)
                {
                    case EStoreItemServerEnum.SoftCurrency:
                        SoftCurrency.Add(item);
                        break;
                    case EStoreItemServerEnum.HardCurrency:
                        PremiumCurrency.Add(item);
                        break;
                    case EStoreItemServerEnum.Boost:
                        Boosts.Add(item);
                        break;
                    case EStoreItemServerEnum.Driver:
                        Cards.Add(item);
                        break;
                    case EStoreItemServerEnum.CarPart:
                        Cards.Add(item);
                        break;
                    case EStoreItemServerEnum.Crate:
                        Crates.Add(item);
                        break;
                }
            }
        }

        m_didGetItemsFromServer = true;

        // Finishes setup at once when the platform store is already set up; otherwise Update does
        // it after OnStoreSetup fires.
        if(ZalnoviaStore.Get.IsStoreSetup)
        {
            SetupItemsFromPlatform();
        }
    }

    public List<StoreItem> GetStoreBoosts()
    {
        // Keeps the first item per ItemId in list order, so several packs of the same boost give
        // one entry.
        Dictionary<string, bool> boostItems = new Dictionary<string, bool>();
        List<StoreItem> boosts = new List<StoreItem>();

        foreach (var item in Boosts)
        {
            if (boostItems.ContainsKey(item.ItemId) == false)
            {
                boostItems.Add(item.ItemId, true);
                boosts.Add(item);
            }
        }
        return boosts;
    }

    public StoreItem[] GetBoostStoreItems(string boostId)
    {
        // Holds up to three store items for the boost in list order. Slots without a match stay
        // null, so callers must handle nulls.
        StoreItem[] boostItems = new StoreItem[3];
        int index = 0;

        foreach (var item in Boosts)
        {
            if (item.ItemId == boostId)
            {
                boostItems[index++] = item;
            }
        }

        return boostItems;
    }

    public bool HasNewCardsInStore()
    {
        List<string> lastViewedCards = EllaRiaManager<Save>.Current.m_lastViewedStoreCards;
        // With no saved list, every card counts as new; otherwise any card whose ItemId is missing
        // from the saved list makes this true.
        if (lastViewedCards == null)
            return true;

        bool hasNewCards = false;
        foreach (var c in Cards)
        {
            if (lastViewedCards.IndexOf(c.ItemId) == -1)
            {
                hasNewCards = true;
                break;
            }
        }

        return hasNewCards;
    }

    public void UpdateViewedCards()
    {
        List<string> lastViewedCards = new List<string>(Cards.Count);

        foreach (var item in Cards)
        {
            lastViewedCards.Add(item.ItemId);
        }

        // After this, HasNewCardsInStore returns false until the card list gains an ItemId not
        // saved here.
        EllaRiaManager<Save>.Current.m_lastViewedStoreCards = lastViewedCards;
        SaveManager.Save();

        EventRouter.Global.RouteEvent(F1EventCode.CardsNotificationsChange);
    }

    public string GotBoostItemIdFromStoreItemId(string storeItemId)
    {
        // Maps a store item Id to the boost's ItemId, and returns an empty string when no boost
        // store item has that Id.
        foreach(var item in Boosts)
        {
            if(item.Id == storeItemId)
            {
                return item.ItemId;
            }
        }
        return string.Empty;
    }

    public void UpdateStoreItemFromServer(object serverItem)
    {
        var itemDictionary = serverItem as Dictionary<string, object>;
        // Input that is not a dictionary is ignored without a message. A dictionary needs an "id"
        // key, and an unknown id only logs a warning.
        if (itemDictionary != null)
        {
            var guid = (string)itemDictionary["id"];
            var item = GetItemByGuid(guid);
            if (item != null)
            {
                // The existing object is updated in place, so every category list holding it sees
                // the change, but it is not moved to another category.
                item.Deserialise(itemDictionary);

                if (ZalnoviaStore.Get.IsStoreSetup)
                {
                    SetupItemsFromPlatform();
                }

                EventRouter.Global.RouteEvent(F1EventCode.StoreItemsChanged);
            }
            else
            {
                ZalnoviaCore.LogWarning("Trying to update a non-existant store item? "+guid);
            }
        }
    }

    public StoreItem GetItemByIAPId(string iapId)
    {
        return m_allItems.FirstOrDefault(item => item.IAPId == iapId);
    }

    public StoreItem GetItemByGuid(string id)
    {
        return m_allItems.FirstOrDefault(item => item.Id == id);
    }

    public void PurchaseItem(StoreItem item, bool showNotEnoughCurrencyPopup = true, Action onSuccess = null, Action onFailure = null)
    {
        // Ignore re-entry
        if (m_purchaseCoroutine != null)
            return;

        if (EllaRiaManager<Save>.Current.CanAfford(item))
        {
            ZalnoviaScreenManager.OpenPopup(PopupNames.LoadingPopup);
            ZalnoviaSingleton<AnalyticsCollector>.Get.StorePurchaseStart(item);
            m_purchaseCoroutine = StartCoroutine(DelayedPurchase(item, onSuccess, onFailure));
        }
        else if(showNotEnoughCurrencyPopup)
        {
            // Reached only when the item is unaffordable; with the flag false the call does
            // nothing and neither callback runs.
            UINotEnoughCurrencyPopup.Data data = new UINotEnoughCurrencyPopup.Data(item.IsPriceHardCurrency);
            ZalnoviaScreenManager.OpenPopup(PopupNames.NotEnoughCurrencyPopup, data);
        }
    }

    private IEnumerator DelayedPurchase(StoreItem item, Action onSuccess = null, Action onFailure = null)
    {
        // WaitForSeconds uses scaled time, so a time scale of zero holds the purchase here.
        yield return new WaitForSeconds(0.3f);
        BackendAPI.PurchaseStoreItem(item, () => { OnItemPurchaseSuccess(onSuccess); }, () => { OnItemPurchaseFailure(onFailure); });
        // The guard is cleared once the backend call is issued, not when it answers, so
        // PurchaseItem rejects new calls only during the 0.3 second delay.
        m_purchaseCoroutine = null;
    }

    /// <summary>
    /// Both outcomes close the loading popup opened in PurchaseItem before running the caller's
    /// callback; only success reports completion to analytics.
    /// </summary>
    void OnItemPurchaseSuccess(Action callback)
    {
        ZalnoviaSingleton<AnalyticsCollector>.Get.StorePurchaseComplete();

        ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
        callback?.Invoke();
    }

    void OnItemPurchaseFailure(Action callback)
    {
        ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
        callback?.Invoke();
    }

    private void SetupItemsFromPlatform()
    {
        //Retrieve the iap locailised price string and price
        foreach (StoreItem item in PremiumCurrency)
        {
            string productId = item.IAPId;
            string referencePrice;

            // Returns the same indifferent from platform
            ZalnoviaSingleton<IAPManager>.Get.GetIAPReferencePrice(productId, out referencePrice);
            ZalnoviaSingleton<IAPManager>.Get.GetIAPFormattedPrice(productId, out item.FormattedPrice);
            // float.Parse uses the current culture and throws on text it cannot parse, so the
            // reference price must be a plain number string.
            item.RealMoneyPrice = float.Parse(referencePrice);
        }
        CalculateCurrencyPrices();
        // IsReady is set once every premium currency item has its prices, including when that list
        // is empty.
        IsReady = true;
    }

    /// <summary>
    /// Grab the best value items to use as the currency references
    /// </summary>
    private void CalculateCurrencyPrices()
    {
        foreach (var item in SoftCurrency)
        {
            // Picks the item with the highest PricePerUnit, and a reference kept from an earlier
            // call stays unless an item beats it. With 0.5, 0.8 and 0.6, the 0.8 item wins.
            if (kReferenceSoftCurrencyItem == null || item.PricePerUnit > kReferenceSoftCurrencyItem.PricePerUnit)
            {
                kReferenceSoftCurrencyItem = item;
            }
        }

        foreach (var item in PremiumCurrency)
        {
            if (kReferencePremiumCurrencyItem == null || item.PricePerUnit > kReferencePremiumCurrencyItem.PricePerUnit)
            {
                kReferencePremiumCurrencyItem = item;
            }
        }
    }
}
