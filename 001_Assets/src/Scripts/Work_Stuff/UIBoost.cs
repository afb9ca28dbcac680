/*
 * Drives one boost tile's icon, name, owned count and animator state for browsing, buying, prizes
 * and equipping. Show must run first, since it stores the boost that Select, OpenBuyMore and
 * ShowEquippedState read. A tile whose boost is null stands for no boost: Select then reports an
 * empty string, and ShowEquippedState treats it as equipped when a car has no boost.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UIBoost : MonoBehaviour
{
    private const string kTriggerNameMenu = "Boost_Menu";
    private const string kTriggerNamePurchase = "Boost_Purchase";
    private const string kTriggerNameEquip = "Boost_Equip";
    private const string kTriggerNameEquipped = "Boost_Equipped";
    private const string kTriggerNamePrize = "Boost_Prize";

    [SerializeField]
    private ZalnoviaAnimatedUI m_animator;

    [SerializeField]
    private ZalnoviaImage m_icon;
    [SerializeField]
    private ZalnoviaTextPro m_name;
    [SerializeField]
    private ZalnoviaText m_ownCount;

    [SerializeField]
    ZalnoviaAnimatedUI m_animatorStoreButton;

    public System.Action<string> OnSelect;

    private BoostCard m_boost;
    private bool m_sendToStoreIfCantAfford;

    void Awake()
    {
        if(m_animator == null)
        {
            m_animator = GetComponent<ZalnoviaAnimatedUI>();
        }
    }

    public void ShowAsPrize(BoostCard boost)
    {
        // Show has already set the Menu trigger, so the Prize trigger follows it on the same
        // animator.
        Show(boost, false, false);

        m_animator.SetTrigger(kTriggerNamePrize);
    }

    public void Show(BoostCard boost, bool showBuyIfNotOwned, bool sendToStoreIfCantAfford)
    {
        m_boost = boost;
        m_sendToStoreIfCantAfford = sendToStoreIfCantAfford;

        int ownedCount = Game.CardManager.GetCardRecordAmount(boost.GUID);

        // The Purchase state is used only when buying is requested and none are owned; in every
        // other case the Menu state is used.
        bool showAsHasZero = showBuyIfNotOwned && ownedCount == 0;

        m_icon.sprite = Resources.Load<Sprite>(boost.Icon);
        m_name.text = boost.LocalisedName;
        m_ownCount.text = Game.Localise(LocalisationKeys.GENERAL_OWNED_COUNT, ownedCount.ToString("N0"));

        m_animator.SetTrigger(showAsHasZero ? kTriggerNamePurchase : kTriggerNameMenu);

        // Fix for the animation playing on a 3D object while not visisble
        m_animatorStoreButton.WakeAnimator();
    }

    public void Select()
    {
        OnSelect?.Invoke(m_boost == null ? string.Empty : m_boost.GUID);
    }

    public void OpenBuyMore()
    {
        ZalnoviaScreenManager.OpenPopup(PopupNames.BuyBoostPopup, new UIBuyBoostPopup.Data(m_boost.GUID, null, m_sendToStoreIfCantAfford));
    }

    public void ShowEquippedState()
    {
        string f1 = Game.Race.Cars.GetLocalPlayerCar(0).BoostGuid;
        string f2 = Game.Race.Cars.GetLocalPlayerCar(1).BoostGuid;

        // Checks both local player cars, indices 0 and 1. A real boost counts as equipped if
        // either car carries its GUID; the null tile counts as equipped if either car's GUID is
        // null or empty.
        bool equipped = m_boost != null ? (m_boost.GUID == f1 || m_boost.GUID == f2) : (string.IsNullOrEmpty(f1) || string.IsNullOrEmpty(f2));

        StartCoroutine(SetAnimator(equipped ? kTriggerNameEquipped : kTriggerNameEquip));
    }

    private IEnumerator SetAnimator(string trigger)
    {
        // The trigger is applied on the next frame rather than at once.
        yield return null;
        m_animator.SetTrigger(trigger);
    }
}
