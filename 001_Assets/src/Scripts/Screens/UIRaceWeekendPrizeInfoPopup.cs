/*
 * Shows what a race weekend prize contains: a crate icon, total, epic and rare card counts, and
 * two boosts. The boost cards are looked up by the GUIDs in the prize, and ShowBoost fills each
 * boost's icon, localised name and count.
 */
using UnityEngine;

public class UIRaceWeekendPrizeInfoPopup : ZalnoviaPopupBase<UIRaceWeekendPrizeInfoPopup.Data>
{
    [UnityEngine.Header("Prize Info Popup")]
    [SerializeField] UICrateIcon m_crate;

    [UnityEngine.Header("Cards")]
    [SerializeField] ZalnoviaText m_totalCardsAmount;
    [SerializeField] ZalnoviaText m_epicCardsAmount;
    [SerializeField] ZalnoviaText m_rareCardsAmount;

    [UnityEngine.Header("Boosts")]
    [SerializeField] ZalnoviaImage m_boost1Icon;
    [SerializeField] ZalnoviaText m_boost1Name;
    [SerializeField] ZalnoviaText m_boost1Amount;
    [SerializeField] ZalnoviaImage m_boost2Icon;
    [SerializeField] ZalnoviaText m_boost2Name;
    [SerializeField] ZalnoviaText m_boost2Amount;

    //---------------------------------------------------------------------
    // Publics
    //---------------------------------------------------------------------

    public class Data : ZalnoviaPopupData
    {
        public Data(RaceWeekendData.Prize prize) : base(LocalisationKeys.None, LocalisationKeys.None)
        {
            Prize = prize;
        }

        /// <summary>
        /// Set through the constructor from outside the class.
        /// </summary>
        public RaceWeekendData.Prize Prize { get; protected set; }
    }

    //---------------------------------------------------------------------
    // Overrides
    //---------------------------------------------------------------------

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);

        RaceWeekendData.Prize prize = data.Prize;

        // The crate icon is always the Standard type, whatever the prize holds.
        m_crate.CrateType = Crate.Type.Standard;
        // The "N0" format gives whole numbers with group separators, for example 1500 shown as
        // "1,500" under an English culture.
        m_totalCardsAmount.text = prize.TotalCards.ToString("N0");
        m_epicCardsAmount.text = prize.EpicCards.ToString("N0");
        m_rareCardsAmount.text = prize.RareCards.ToString("N0");

        CardManager cardManager = Game.CardManager;
        // Each boost GUID is resolved to its card through the card manager, so the icon and name
        // come from the card definition.
        BoostCard boostCard1 = cardManager.GetBoostCard(prize.Boost1Guid);
        BoostCard boostCard2 = cardManager.GetBoostCard(prize.Boost2Guid);

        ShowBoost(boostCard1, prize.Boost1Count, m_boost1Icon, m_boost1Name, m_boost1Amount);
        ShowBoost(boostCard2, prize.Boost2Count, m_boost2Icon, m_boost2Name, m_boost2Amount);
    }

    //---------------------------------------------------------------------
    // Privates / Protected
    //---------------------------------------------------------------------

    void ShowBoost(BoostCard boostCard, int count, ZalnoviaImage icon, ZalnoviaText boostName, ZalnoviaText amount)
    {
        // The icon is loaded from Resources using the card's Icon path.
        icon.sprite = Resources.Load<Sprite>(boostCard.Icon);
        boostName.text = boostCard.LocalisedName;
        // The count comes from the prize, not from the card.
        amount.text = count.ToString("N0");
    }
}
