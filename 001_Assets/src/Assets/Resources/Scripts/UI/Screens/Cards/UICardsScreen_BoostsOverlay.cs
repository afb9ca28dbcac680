/*
 * Lists the player's boost cards as UIBoost instances under a parent transform and opens the
 * buy-boost popup for the one picked. The list is rebuilt from Game.CardManager.Boosts each time
 * the screen is about to transition in and whenever the global router raises InventoryChanged. The
 * subscription taken in Awake is disposed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Zalnovia;

public class UICardsScreenBoostsOverlay : ZalnoviaScreenBase
{
    [Header("Cards Screen - Boosts Overlay")]
    [SerializeField] UIBoost m_boostPrefab = default;
    [SerializeField] Transform m_boostsParent = default;

    List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();

    protected override void Awake()
    {
        base.Awake();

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

        Refresh();
    }

    private void Refresh()
    {
        // DestroyImmediate is needed here because Destroy defers removal to the end of the frame,
        // so childCount would never drop and this loop would not end.
        while(m_boostsParent.childCount > 0)
        {
            DestroyImmediate(m_boostsParent.GetChild(0).gameObject);
        }

        CardManager manager = Game.CardManager;
        BoostCard[] boosts = manager.Boosts;

        // Display available boosts
        foreach(BoostCard card in boosts)
        {
            UIBoost boost = Instantiate(m_boostPrefab, m_boostsParent);
            boost.gameObject.SetActive(true);
            boost.Show(card, false, true);
            boost.OnSelect += SelectBoost;
        }
    }

    private void SelectBoost(string guid)
    {
        UIBuyBoostPopup.Data data = new UIBuyBoostPopup.Data(cardGuid: guid);
        ZalnoviaScreenManager.OpenPopup(PopupNames.BuyBoostPopup, data);
    }
}
