/*
 * Builds the scrolling store page from StoreManager data. Each refresh destroys and re-creates the
 * item views for cards, crates, boosts, gold and cash, hides any section whose list is empty,
 * fills the special offer price and the cards countdown, and then sizes the content area from the
 * heights of the visible sections. A refresh runs at Start and again whenever the store-items or
 * inventory events fire. The static Show reaches GoToSection in one of two ways: through screen
 * Data when the store is entered, or through the section event when the store is already showing.
 * The static currency helpers use templates that an instance's Awake copies into static fields.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIStoreScreen : ZalnoviaScreenBase<UIStoreScreen.Data>
{
    // This stores the currency prefabs so the static show methods can use them
    private static UIStoreItemCurrency m_goldItemPrefab;
    private static UIStoreItemCurrency m_cashItemPrefab;

    [Header("Store Screen")]
    [SerializeField] private ScrollRect m_mainScrollRect;
    [SerializeField] private RectTransform m_mainContentArea;
    [SerializeField, Tooltip("When calculating the height of all the store sections, add this to account for any spacing needed")]
    private float m_contentAreaExtraHeight = 100f;

    [Header("Daily Cards")]
    [SerializeField] private GameObject m_cardsSection;
    [SerializeField] private Transform m_cardItemsParent;
    [SerializeField] private UIStoreItemCard m_cardPrefab;
    [SerializeField] private CountdownTimer m_cardsCountdown;

    [Header("Special Offfer")]
    [SerializeField] private GameObject m_offerSection;
    [SerializeField] private Transform m_offerItemsParent;
    [SerializeField] private ZalnoviaTextPro m_offerPrice;
    [SerializeField] private CountdownTimer m_offerCountdown;

    [Header("Crates")]
    [SerializeField] private GameObject m_cratesSection;
    [SerializeField] private Transform m_crateItemsParent;
    [SerializeField] private UIStoreItemCrate m_cratePrefab;

    [Header("Boosts")]
    [SerializeField] private GameObject m_boostsSection;
    [SerializeField] private Transform m_boostItemsParent;
    [SerializeField] private UIStoreItemBoost m_boostPrefab;

    [Header("Gold")]
    [SerializeField] private GameObject m_goldSection;
    [SerializeField] private Transform m_goldItemsParent;
    [SerializeField] private UIStoreItemCurrency m_goldPrefab;

    [Header("Cash")]
    [SerializeField] private GameObject m_cashSection;
    [SerializeField] private Transform m_cashItemsParent;
    [SerializeField] private UIStoreItemCurrency m_cashPrefab;

    /// <summary>
    /// Global router subscriptions for the refresh events. They are added on the first transition
    /// in and disposed only in OnDestroy, so they stay live while the screen is hidden.
    /// </summary>
    private List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();
    
    protected override void Awake()
    {
        base.Awake();

        // The templates are copied to the statics before PreparePrefab runs, so ShowSoftCurrency
        // and ShowPremiumCurrency can be called from other screens without an instance reference.
        m_goldItemPrefab = m_goldPrefab;
        m_cashItemPrefab = m_cashPrefab;

        // Turn off all the prefabs so Unity doesn't render them in when we don't need to
        PreparePrefab(m_cardPrefab);
        PreparePrefab(m_cratePrefab);
        PreparePrefab(m_boostPrefab);
        PreparePrefab(m_goldPrefab);
        PreparePrefab(m_cashPrefab);
    }

    protected override void Start()
    {
        base.Start();
        
        // Builds the items once at start. Later rebuilds come from the subscribed events.
        RefreshStoreItems();
    }

    protected override void OnDestroy()
    {
       base.OnDestroy();
       
        // Subscriptions are disposed here rather than on transition out, so refreshes keep
        // rebuilding the content while the screen is off screen.
        m_subscriptions.ForEach(subscription => subscription.Dispose());
        m_subscriptions.Clear();
    }

    /// <summary>
    /// Used to turn off the prefabs so Unity doesn't render them in when we don't need to.
    /// Also moves them out of the scrollrect, this is to fix a Unity bug where the layout wasn't updating properly
    /// </summary>
    private void PreparePrefab(Component prefab)
    {
        prefab.gameObject.SetActive(false);
        // ClearChildren destroys every child of an items parent, so a template left under one
        // would be destroyed on the first refresh. Reparenting under the first canvas keeps it out
        // of reach. Instantiate still works from the inactive template, and CreateUIStoreItem
        // activates each copy.
        prefab.transform.SetParent(Canvases[0].transform);
    }

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);

        // Runs when the screen is entered through Show with Data. A NONE section falls through
        // every case in GoToSection.
        GoToSection(data.Section);
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        // Setup callbacks
        SubscribeToEvent(OnGoToSectionEvent, F1EventCode.ShowStoreSection);

        // The count check stops repeated transitions in from adding duplicate handlers, which
        // would rebuild the whole store several times per event.
        if (m_subscriptions.Count == 0)
        {
            m_subscriptions.Add(EventRouter.Global.Subscribe(RefreshStoreItems, F1EventCode.StoreItemsChanged));
            m_subscriptions.Add(EventRouter.Global.Subscribe(RefreshStoreItems, F1EventCode.InventoryChanged));
        }

        // Deactivating and then reactivating the content area re-runs OnDisable and OnEnable on it
        // and its active children, which makes Unity's layout components mark themselves for
        // rebuild.
        m_mainContentArea.gameObject.SetActive(false);
        m_mainContentArea.gameObject.SetActive(true);
    }

    public override void OnHasTransitionedIn()
    {
        base.OnHasTransitionedIn();

        // Acknowledge any new cards
        if (StoreManager.Get.HasNewCardsInStore())
        {
            // This runs after the transition has finished rather than on will-transition-in, so
            // cards are marked viewed only once the page is on screen.
            StoreManager.Get.UpdateViewedCards();
        }
    }

    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        // Zeroing the velocity stops inertial scrolling, so the page does not keep drifting during
        // the exit transition.
        m_mainScrollRect.velocity = Vector3.zero;
    }

    /// <summary>
    /// The Show calls must come before the height sum, because GetSectionHeight reads
    /// activeInHierarchy and ToggleSection sets that from each list's count. Example: an extra
    /// height of 100, with a 400 cards section and a 300 crates section visible and the rest empty
    /// and hidden, gives a content height of 800.
    /// </summary>
    private void RefreshStoreItems()
    {
        ShowCards(StoreManager.Get.Cards);
        ShowSpecialOffer(StoreManager.Get.Offers);
        ShowCrates(StoreManager.Get.Crates);
        ShowBoosts(StoreManager.Get.GetStoreBoosts());
        ShowSoftCurrency();
        ShowPremiumCurrency();

        // The countdown is set on every refresh, so a changed CardsRefreshTime after a store
        // update reaches the timer.
        m_cardsCountdown.TargetDate = StoreManager.Get.CardsRefreshTime;

        // Set the content area size
        float height = m_contentAreaExtraHeight;

        height += GetSectionHeight(m_cardsSection);
        height += GetSectionHeight(m_offerSection);
        height += GetSectionHeight(m_cratesSection);
        height += GetSectionHeight(m_boostsSection);
        height += GetSectionHeight(m_goldSection);
        height += GetSectionHeight(m_cashSection);

        m_mainContentArea.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    //This method calculates the height of the section passed, or zero if it is hidden
    private float GetSectionHeight(GameObject section)
    {
        // activeInHierarchy is also false when any parent is inactive, so if the whole screen is
        // inactive every section counts as zero.
        return section.activeInHierarchy
            ? section.GetComponent<RectTransform>().rect.height
            : 0f;
    }

    private void OnGoToSectionEvent(object eventName, object payload)
    {
        // The payload must be a boxed EStoreSection, which is what Show routes with this event.
        EStoreSection section = (EStoreSection)payload;

        GoToSection(section);
    }

    /// <summary>
    /// Forcibly scrolls the store page to the specified section.
    /// </summary>
    /// <param name="section">Section.</param>
    public void GoToSection(EStoreSection section)
    {
        // Takes the chosen section's local y, adds the layout group's top padding, and sets the
        // content's anchored y to the negated sum. Example: a section at y −500 with padding.top
        // 20 gives −480, so the anchored y becomes 480. NONE, or any value without a case, keeps
        // 0, so only the padding term moves the content.
        LayoutGroup layout = m_mainContentArea.GetComponent<LayoutGroup>();
        float verticalLocation = 0f;

        switch(section)
        {
            case EStoreSection.Cards:
                verticalLocation = m_cardsSection.transform.localPosition.y;
                break;

            case EStoreSection.SpecialOffer:
                verticalLocation = m_offerSection.transform.localPosition.y;
                break;

            case EStoreSection.Crates:
                verticalLocation = m_cratesSection.transform.localPosition.y;
                break;

            case EStoreSection.Boosts:
                verticalLocation = m_boostsSection.transform.localPosition.y;
                break;

            case EStoreSection.SoftCurrency:
                verticalLocation = m_goldSection.transform.localPosition.y;
                break;

            case EStoreSection.PremiumCurrency:
                verticalLocation = m_cashSection.transform.localPosition.y;
                break;
        }

        // Factor in padding from the parent layout group, if there
        if(layout != null)
        {
            verticalLocation = verticalLocation + layout.padding.top;
        }

        // Move the scroll view
        m_mainScrollRect.velocity = Vector3.zero;
        // Setting anchoredPosition jumps straight to the section rather than animating. Zeroing
        // the velocity just before stops an ongoing fling from carrying the content away again.
        m_mainContentArea.anchoredPosition = new Vector2(0, -verticalLocation);
    }

    public void ClickPurchaseSpecialOffer()
    {
        // Buys only the first offer, which is the same item whose price ShowSpecialOffer displays.
        // The offer section is hidden when Offers is empty.
        StoreManager.Get.PurchaseItem(StoreManager.Get.Offers[0]);
    }

    /// <summary>
    /// Card, gold and cash clicks purchase straight away. Boost and crate clicks open a popup for
    /// the item instead.
    /// </summary>
    private void ClickPurchaseCard(StoreItem item)
    {
		StoreManager.Get.PurchaseItem(item);
    }

    private void ClickPurchaseBoost(StoreItem item)
	{
		// The boost popup receives only the item's Id, not the StoreItem itself.
		ZalnoviaScreenManager.OpenPopup(PopupNames.BuyBoostPopup, new UIBuyBoostPopup.Data(null, item.Id));
	}

    private void ClickPurchaseCrate(StoreItem item)
	{
		ZalnoviaScreenManager.OpenPopup(PopupNames.CrateInfoPopup, new UICrateInfoPopup.Data(item));
    }

    private void ClickPurchaseSoftCurrency(StoreItem item)
    {
        StoreManager.Get.PurchaseItem(item);
    }

    private void ClickPurchasePremiumCurrency(StoreItem item)
    {
        StoreManager.Get.PurchaseItem(item);
    }

    private void ShowSpecialOffer(List<StoreItem> items)
    {
        // The offer parent is cleared, but no views are created under it. Only the price label is
        // filled, from the first offer.
        ClearChildren(m_offerItemsParent);
        ToggleSection(items, m_offerSection);

        // An empty list has already hidden the section, so the price label keeps its previous
        // text.
        if (items.Count == 0) { return; }

        StoreItem item = items[0];

        // N0 formats with group separators and no decimals under the current culture; for example,
        // 12500 becomes "12,500" in en-US.
        m_offerPrice.text = item.Price.ToString("N0");
    }

    private void ShowCards(List<StoreItem> items)
    {
        // Lowest rarity value comes first. OrderBy is stable, so cards of equal rarity keep the
        // order StoreManager returns.
        List<StoreItem> orderedItems = items.OrderBy(item => item.CardRarity).ToList();

        ShowStoreItems(orderedItems, m_cardPrefab, m_cardsSection, m_cardItemsParent, ClickPurchaseCard);
    }

    private void ShowCrates(List<StoreItem> items)
    {
        // Cheapest crate comes first.
        List<StoreItem> orderedItems = items.OrderBy(item => item.Price).ToList();

        ShowStoreItems(orderedItems, m_cratePrefab, m_cratesSection, m_crateItemsParent, ClickPurchaseCrate);
    }

    private void ShowBoosts(List<StoreItem> items)
    {
        // Boosts are ordered by DisplayIcon's default comparison, so boosts that share an icon end
        // up next to each other.
        List<StoreItem> orderedItems = items.OrderBy(item => item.DisplayIcon).ToList();

        ShowStoreItems(orderedItems, m_boostPrefab, m_boostsSection, m_boostItemsParent, ClickPurchaseBoost);
    }

    private void ShowSoftCurrency()
    {
        // The instance wrappers pass this screen's own section and parent. Other screens can call
        // the static overloads with their own.
        ShowSoftCurrency(m_goldSection, m_goldItemsParent, ClickPurchaseSoftCurrency);
    }
    
    private void ShowPremiumCurrency()
    {
        ShowPremiumCurrency(m_cashSection, m_cashItemsParent, ClickPurchasePremiumCurrency);
    }

    /// <summary>
    /// Shows the gold store items in the specified section and parents the items to the specified parent transform.
    /// Assigns a callback which will fire when the item is clicked.
    /// </summary>
    /// <param name="section"></param>
    /// <param name="parent"></param>
    /// <param name="callback"></param>
    public static void ShowSoftCurrency(GameObject section, Transform parent, System.Action<StoreItem> callback)
    {
        // Cheapest gold pack comes first. This uses the static template set in Awake.
        List<StoreItem> items = StoreManager.Get.SoftCurrency.OrderBy(item => item.Price).ToList();

        ShowStoreItems(items, m_goldItemPrefab, section, parent, callback);
    }

    /// <summary>
    /// Shows the premium store items in the specified section and parents the items to the specified parent transform.
    /// Assigns a callback which will fire when the item is clicked.
    /// </summary>
    /// <param name="section"></param>
    /// <param name="parent"></param>
    /// <param name="callback"></param>
    public static void ShowPremiumCurrency(GameObject section, Transform parent, System.Action<StoreItem> callback)
    {
        // Same flow as ShowSoftCurrency, using the premium list and the cash template.
        List<StoreItem> items = StoreManager.Get.PremiumCurrency.OrderBy(item => item.Price).ToList();

        ShowStoreItems(items, m_cashItemPrefab, section, parent, callback);
    }

    /// <summary>
    /// Shows a list of store items as UIStoreItems in the specified section and parented
    /// to the specified parent.
    /// </summary>
    /// <param name="items"></param>
    /// <param name="prefab"></param>
    /// <param name="section"></param>
    /// <param name="parent"></param>
    /// <param name="callback"></param>
    public static void ShowStoreItems(List<StoreItem> items, UIStoreItem prefab, GameObject section, Transform parent, Action<StoreItem> callback = null)
    {
        // Every call rebuilds from scratch. Old views are destroyed, the section is shown only for
        // a non-empty list, and one view is created per item in list order, so the sibling order
        // follows the caller's sort.
        ClearChildren(parent);
        ToggleSection(items, section);

        for (int i = 0; i < items.Count; i++)
        {
            CreateUIStoreItem(i, items[i], prefab, parent, callback);
        }
    }

    private static UIStoreItem CreateUIStoreItem(int index, StoreItem storeItem, UIStoreItem prefab, Transform parent, Action<StoreItem> callback = null)
    {
        // The template is inactive after Awake, so the copy starts inactive and is activated once
        // it has been named. Names take the form "<parent name> - Item <index>", with the index
        // starting at 0.
        UIStoreItem item = Instantiate(prefab, parent);
        item.gameObject.name = string.Format("{0} - Item {1}", parent.gameObject.name, index);
        item.gameObject.SetActive(true);
        item.SetItem(storeItem);
        // A null callback leaves the event unchanged, because combining a delegate with null
        // yields the original delegate.
        item.OnClickPurchase += callback;

        return item;
    }

    private static void ClearChildren(Transform parent)
    {
        // DestroyImmediate removes the child at once, so childCount drops on every pass. A
        // deferred Destroy would leave childCount unchanged within this frame, and the loop would
        // never end.
        while (parent.childCount > 0)
        {
            UnityEngine.Object.DestroyImmediate(parent.GetChild(0).gameObject);
        }
    }

    private static void ToggleSection(System.Collections.IList items, GameObject section)
    {
        // Takes the non-generic IList so any list type can drive visibility. An empty list hides
        // the section.
        section.SetActive(items.Count > 0);
    }

    public static void Show(EStoreSection section)
    {
        // While the store is already the current screen, navigation happens by event so the page
        // scrolls in place. Otherwise the store is opened with Data carrying the section, and
        // OnDataReceived passes that section to GoToSection.
        if (Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.StoreScreen)
        {
            EventRouter.Global.RouteEvent(F1EventCode.ShowStoreSection, section);
        }
        else
        {
            ZalnoviaScreenManager.GoToScreen(ScreenNames.StoreScreen, new UIStoreScreen.Data(section));
        }
    }

    public class Data : ZalnoviaScreenData
    {
        /// <summary>
        /// Defaults to NONE, which matches no case in GoToSection, so only the layout padding sets
        /// the scroll position.
        /// </summary>
        public EStoreSection Section;

        public Data(EStoreSection section = EStoreSection.NONE)
        {
            Section = section;
        }
    }
}
