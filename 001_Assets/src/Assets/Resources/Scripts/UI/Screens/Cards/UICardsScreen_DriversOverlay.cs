/*
 * Shows the player's two loadout drivers on cards and stat panels, the driver list, and a count of
 * owned versus total unique drivers. Refresh runs on the first transition in and on LoadoutChanged
 * or InventoryChanged events. The static DriverChangedIndex, set from outside, picks which
 * equipped card plays its equip animation on the next refresh, and is then reset to -1. While the
 * FTUE flag ShouldScrollToNewDrivers is set, scrolling is disabled and the content is moved up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using Zalnovia;
using QuaroLia;

public class UICardsScreenDriversOverlay : ZalnoviaScreenBase
{
    [Header("Cards Screen - Drivers Overlay")]
    [SerializeField] GameObject m_cardPrefab = default;
    [SerializeField] ScrollRect m_driversScrollRect = default;
    [SerializeField] UIDriverList m_driverList = default;
    [SerializeField] Transform m_scrollViewContent = default;
    [SerializeField] ZalnoviaText m_amount = default;

    [Space]
    [Header("Driver 1")]
    [SerializeField] Transform m_anchorDriver1 = default;
    [SerializeField] UICardStats m_driver1Stats = default;

    [Space]
    [Header("Driver 2")]
    [SerializeField] Transform m_anchorDriver2 = default;
    [SerializeField] UICardStats m_driver2Stats = default;

    [Space]
    [Header("FTUE")]
    [SerializeField] Transform m_driver1Tag = default;
    [SerializeField] Transform m_driver2Tag = default;

    UILootCard m_equippedDriver1;
    UILootCard m_equippedDriver2;

    List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();

    /// <summary>
    /// -1 means no pending change. 0 and 1 select driver 1 and driver 2, and any other non-negative
    /// value is cleared without an animation.
    /// </summary>
    public static int DriverChangedIndex = -1;

    bool m_didRefreshFirstTime = false;

    protected override void Awake()
    {
        base.Awake();

        m_equippedDriver1 = UILootCard.CreateCard(m_cardPrefab, m_anchorDriver1);
        m_equippedDriver2 = UILootCard.CreateCard(m_cardPrefab, m_anchorDriver2);

        // Names distinguish the two cards in the hierarchy. Their 0 and 1 match the values of
        // DriverChangedIndex.
        m_equippedDriver1.gameObject.name = "Assigned Driver 0 Card";
        m_equippedDriver2.gameObject.name = "Assigned Driver 1 Card";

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

    public void Refresh(object payload = null)
    {
        TeamLoadout loadout = Game.SeriesList.GetPlayerLoadout();

        DriverCard[] uniqueDrivers = Game.CardManager.GetUniqueDrivers();
        int totalDriverCount = uniqueDrivers.Length;

        // Counts each unique driver the player owns once, so the label reads 3 / 20 when three of
        // twenty are owned.
        int amountCollected = uniqueDrivers.Sum(
            card => Game.CardManager.DoesOwnCard(card.GUID) ? 1 : 0
        );

        // Update ui
        m_amount.text = $"<b>{amountCollected}</b> / {totalDriverCount}";
        m_driverList.Refresh();
        refreshDriver(m_equippedDriver1, loadout.Driver1);
        refreshDriver(m_equippedDriver2, loadout.Driver2);
        m_driver1Stats.Show(loadout.Driver1);
        m_driver2Stats.Show(loadout.Driver2);

        m_driversScrollRect.enabled = !Game.FTUE.ShouldScrollToNewDrivers;

        // This runs before the FTUE jump below because it zeroes the scroll position when a driver
        // change is pending. Applying the offset afterwards keeps it in place.
        PingEquippedCard();

        if (Game.FTUE.ShouldScrollToNewDrivers)
        {
            // jump the scroll rect to the top
            m_scrollViewContent.localPosition = Vector3.up * 200f;
        }
    }

    private void PingEquippedCard()
    {
        if(DriverChangedIndex >= 0)
        {
            m_scrollViewContent.localPosition = Vector3.zero;

            if(DriverChangedIndex == 0)
            {
                m_equippedDriver1.PlayEquip();
            }
            else if(DriverChangedIndex == 1)
            {
                m_equippedDriver2.PlayEquip();
            }

            DriverChangedIndex = -1;
        }
    }

    private void refreshDriver(UILootCard lootCard, DriverCard driver)
    {

        // A null driver clears the card with zero amount and level and the default name.
        if(driver != null)
        {
            int amount = Game.CardManager.GetCardRecordAmount(driver.GUID);
            int level = Game.CardManager.GetCardRecordLevel(driver.GUID);

            lootCard.SetDriver(driver, amount, level);
            lootCard.SetCardName(driver.FirstLastNames());
        }
        else 
        {
            lootCard.SetDriver(null, 0, 0);
            lootCard.SetCardName();
        }
    }
}
