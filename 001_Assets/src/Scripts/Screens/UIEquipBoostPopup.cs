using UnityEngine;
using System;

/// <summary>
/// Lists owned boost cards so one can be equipped on the driver whose index arrives as the payload.
/// </summary>
public class UIEquipBoostPopup : ZalnoviaScreenBase
{
    // KEYWORDS: Boost

    [UnityEngine.Header("Equip Boost Popup")]
    [UnityEngine.SerializeField] Transform m_boostsParent;
    [UnityEngine.SerializeField] UIBoost m_boostPrefab;
    [UnityEngine.SerializeField] UIBoost m_noBoost;

    int m_driverIndex;

    //-----------------------------------------------------------------------------------------

    // This function is called when the script instance is being loaded.
    // Runs once only
    protected override void Awake()
    {
        base.Awake();
        // m_noBoost stays in the scene, so it is subscribed once here; the spawned entries are
        // subscribed as they are created.
        m_noBoost.OnSelect += SelectBoost;
    }
    // Called when the transition IN animation begins
    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();
        // listen for events
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(RefreshBoosts, new Enum[] { F1EventCode.InventoryChanged }));
    }
    // This function is called to set the information to be displayed by the UIBoost screen
    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);
        // Only an int payload updates the driver index and rebuilds the list. Any other payload
        // leaves the previous list shown.
        if (payload is int)
        {
            m_driverIndex = (int)payload;
            RefreshBoosts();
        }
    }
    // This function is called to refresh the boosts
    void RefreshBoosts()
    {
        // get all the cards in the inventory
        BoostCard[] boostCards = Game.CardManager.Boosts;

        // clear data
        while (m_boostsParent.childCount > 0)
        {
            // DestroyImmediate lowers childCount at once. Destroy waits until the end of the
            // frame, so this loop would never end.
            DestroyImmediate(m_boostsParent.GetChild(0).gameObject);
        }       
        
        // iterate through cards
        foreach (BoostCard card in boostCards)
        {
            UIBoost uiBoost = Instantiate(m_boostPrefab, m_boostsParent);
            uiBoost.Show(card, true, false);
            uiBoost.OnSelect += SelectBoost;
            uiBoost.ShowEquippedState();
        }

        m_noBoost.ShowEquippedState();
    }
    // This function is called to select a boost for the driver
    void SelectBoost(string guid)
    {
        // A null or empty guid means no boost: the slot is cleared and the popup closes without
        // checking the inventory.
        if (string.IsNullOrEmpty(guid))
        {
            // none
            EquipBoost(guid);
            Close();
        }
        else
        {
            int amount = Game.CardManager.GetCardRecordAmount(guid);
            if (amount > 0)
            {
                string driver0Guid = Game.Race.Cars.GetLocalPlayerCar(0).BoostGuid;
                string driver1Guid = Game.Race.Cars.GetLocalPlayerCar(1).BoostGuid;
                
                // Can't select a boost that either driver has already equipped
                if (guid != driver0Guid && guid != driver1Guid)
                {
                    EquipBoost(guid);
                    Close();
                }
            }
        }
    }
    // This function is called to equip a boost
    void EquipBoost(string guid = "")
    {
        Game.Race.CmdSetBoost(m_driverIndex, guid);
    }
}
