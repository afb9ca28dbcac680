/*
 * Shows the six car components equipped in the player's loadout on cards placed at fixed anchors,
 * next to the UICardList lists found among the screen's children. Refresh rebuilds everything on
 * the first transition in and on LoadoutChanged or InventoryChanged events. Each frame, Update
 * checks which equipped card is focused: that card's list is moved to sibling index 1 and its type
 * is recorded. On mouse release a coroutine unfocuses cards that were not focused in that frame.
 * The static ComponentChanged is set from outside and consumed by Refresh to play the equip
 * animation once on the matching card.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UICardsScreenComponentsOverlay : ZalnoviaScreenBase
{
    [Header("Cards Screen - Components Overlay")]
    [SerializeField] GameObject m_cardPrefab = default;
    [SerializeField] Transform m_scrollViewContent = default;

    [Space]
    [Header("Components")]
    [SerializeField] Transform m_anchorRearWing = default;
    [SerializeField] Transform m_anchorGearbox = default;
    [SerializeField] Transform m_anchorBrakes = default;
    [SerializeField] Transform m_anchorEngine = default;
    [SerializeField] Transform m_anchorSuspension = default;
    [SerializeField] Transform m_anchorFrontwing = default;
    [Space]
    [Header("Component Lists")]
    [SerializeField] Transform m_rearWing = default;
    [SerializeField] Transform m_gearbox = default;
    [SerializeField] Transform m_brakes = default;
    [SerializeField] Transform m_engine = default;
    [SerializeField] Transform m_suspension = default;
    [SerializeField] Transform m_frontWing = default;

    // Equipped components
    UILootCard m_equippedBrakes;
    UILootCard m_equippedGearbox;
    UILootCard m_equippedRearWing;
    UILootCard m_equippedFrontWing;
    UILootCard m_equippedSuspension;
    UILootCard m_equippedEngine;

    /// <summary>
    /// Type whose list was last brought forward. It starts as BRAKES, so focusing the brakes card
    /// first causes no reorder.
    /// </summary>
    CarComponentType m_selectedType = CarComponentType.BRAKES;

    List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();

    /// <summary>
    /// PingEquippedCard reads this once and clears it to null, so each change animates at most
    /// once.
    /// </summary>
    public static ComponentCard.CarpartType? ComponentChanged = null;

    /// <summary>
    /// Filled lazily in the first Refresh and includes inactive children.
    /// </summary>
    UICardList[] m_cardLists;

    /// <summary>
    /// Later refreshes come only from router events, so reopening the screen does not rebuild it.
    /// </summary>
    bool m_didRefreshFirstTime = false;

    protected override void Awake()
    {
        base.Awake();

        m_equippedBrakes = UILootCard.CreateCard(m_cardPrefab, m_anchorBrakes);
        m_equippedGearbox = UILootCard.CreateCard(m_cardPrefab, m_anchorGearbox);
        m_equippedRearWing = UILootCard.CreateCard(m_cardPrefab, m_anchorRearWing);
        m_equippedFrontWing = UILootCard.CreateCard(m_cardPrefab, m_anchorFrontwing);
        m_equippedSuspension = UILootCard.CreateCard(m_cardPrefab, m_anchorSuspension);
        m_equippedEngine = UILootCard.CreateCard(m_cardPrefab, m_anchorEngine);

        m_subscriptions.Add(EventRouter.Global.Subscribe(Refresh, F1EventCode.LoadoutChanged));
        m_subscriptions.Add(EventRouter.Global.Subscribe(Refresh, F1EventCode.InventoryChanged));
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        m_subscriptions.ForEach(subscription => subscription.Dispose());
        m_subscriptions.Clear();
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        if(!m_didRefreshFirstTime)
        {
            m_didRefreshFirstTime = true;
            Refresh();
        }
    }

    void Update()
    {
        // On release, every equipped card is checked one frame later and unfocused unless it
        // reports being focused this frame, so a tap elsewhere drops focus.
        if (Input.GetMouseButtonUp(0))
        {
            StartCoroutine(CheckCardPress(m_equippedBrakes));
            StartCoroutine(CheckCardPress(m_equippedGearbox));
            StartCoroutine(CheckCardPress(m_equippedRearWing));
            StartCoroutine(CheckCardPress(m_equippedFrontWing));
            StartCoroutine(CheckCardPress(m_equippedSuspension));
            StartCoroutine(CheckCardPress(m_equippedEngine));
        }

        CheckAndMoveComponentType(m_equippedBrakes, m_brakes, CarComponentType.BRAKES);
        CheckAndMoveComponentType(m_equippedGearbox, m_gearbox, CarComponentType.GEARBOX);
        CheckAndMoveComponentType(m_equippedRearWing, m_rearWing, CarComponentType.REARWING);
        CheckAndMoveComponentType(m_equippedFrontWing, m_frontWing, CarComponentType.FRONTWING);
        CheckAndMoveComponentType(m_equippedSuspension, m_suspension, CarComponentType.SUSPENSION);
        CheckAndMoveComponentType(m_equippedEngine, m_engine, CarComponentType.ENGINE);
    }

    private void CheckAndMoveComponentType(UILootCard card, Transform list, CarComponentType type)
    {
        // The type check makes the reorder happen once per focus change rather than on every frame
        // while the card stays focused.
        if(card.IsFocused && m_selectedType != type)
        {
            m_selectedType = type;
            // Index 1 rather than 0 places the list just after the first child of its parent.
            list.SetSiblingIndex(1);
        }
    }

    IEnumerator CheckCardPress(UILootCard card)
    {
        yield return null;

        if(card.IsFocused && !card.IsFocusedThisFrame)
        {
            card.Unfocus();
        }
    }

    /// <summary>
    /// The payload is not used. The parameter lets this method be passed to the router's Subscribe
    /// as well as called directly.
    /// </summary>
    public void Refresh(object payload = null)
    {
        TeamLoadout loadout = Game.SeriesList.GetPlayerLoadout();

        if (m_cardLists == null)
        {
            m_cardLists = GetComponentsInChildren<UICardList>(true);
        }

        foreach (UICardList cardList in m_cardLists)
        {
            cardList.Refresh();
        }
        
      
        // Each slot is redrawn from the loadout's car. A slot whose ToCard gives null or an empty
        // GUID is skipped and keeps what it showed before.
        displayEquipped(m_equippedBrakes, loadout.Car.m_brakes.ToCard());
        displayEquipped(m_equippedGearbox, loadout.Car.m_gearbox.ToCard());
        displayEquipped(m_equippedRearWing, loadout.Car.m_rearWing.ToCard());
        displayEquipped(m_equippedFrontWing, loadout.Car.m_frontWing.ToCard());
        displayEquipped(m_equippedSuspension, loadout.Car.m_suspension.ToCard());
        displayEquipped(m_equippedEngine, loadout.Car.m_engine.ToCard());

        PingEquippedCard();
    }

    private void PingEquippedCard()
    {
        if(!ComponentChanged.HasValue)
        {
            return;
        }

        ComponentCard.CarpartType changedComponent = ComponentChanged.Value;

        m_scrollViewContent.localPosition = Vector3.zero;

        switch(changedComponent)
        {
            case ComponentCard.CarpartType.Brakes:
                m_equippedBrakes.PlayEquip();
                break;
            case ComponentCard.CarpartType.Engine:
                m_equippedEngine.PlayEquip();
                break;
            case ComponentCard.CarpartType.FrontWing:
                m_equippedFrontWing.PlayEquip();
                break;
            case ComponentCard.CarpartType.Gearbox:
                m_equippedGearbox.PlayEquip();
                break;
            case ComponentCard.CarpartType.RearWing:
                m_equippedRearWing.PlayEquip();
                break;
            case ComponentCard.CarpartType.Suspension:
                m_equippedSuspension.PlayEquip();
                break;
        }

        ComponentChanged = null;
    }

    private void displayEquipped(UILootCard uiCard, ComponentCard component)
    {
        if(component == null || string.IsNullOrEmpty(component.GUID))
        {
            return;
        }

        // Level and amount come from the player's card records. The player's own copy of the card
        // is preferred, and the loadout's card is the fallback when the player has none with that
        // GUID.
        CardManager manager = Game.CardManager;

        int level = manager.GetCardRecordLevel(component.GUID);
        int amount = manager.GetCardRecordAmount(component.GUID);
        ComponentCard cachedComponent = manager.GetPlayerCard<ComponentCard>(component.GUID);
        if (cachedComponent == null)
        {
            cachedComponent = component;
        }

        uiCard.SetItem(cachedComponent, amount, level, false);
        // Press-to-focus is what Update relies on to move lists and unfocus cards.
        uiCard.SetPressToFocus(true);
    }
}
