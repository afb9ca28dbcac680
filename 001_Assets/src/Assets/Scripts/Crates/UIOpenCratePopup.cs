/*
 * Runs a popup that opens a crate and reveals its rewards one tap at a time. OnDataReceived resets
 * the per-opening state from the passed Data. After that, each TapScreen call does one of three
 * things: it opens the crate and shows the first reward; it starts ShowNextReward, which waits for
 * the animator to go idle before revealing the next reward; or, once every reward has been shown,
 * it closes the popup. ShowReward fills the shared prize widgets through setupPrizeGraphics and
 * sets the animator flags that choose the currency, card or boost layout. m_rewardsClaimed is both
 * the index of the next reward and the source of the remaining-prizes label.
 */
using UnityEngine;
using System.Collections;
using Zalnovia;

public class  UIOpenCratePopup : ZalnoviaPopupBase<UIOpenCratePopup.Data>
{
    /// <summary>
    /// Payload for the popup; the base popup data gets LocalisationKeys.None for both of its keys.
    /// </summary>
    public class Data : ZalnoviaPopupData
	{
        public Crate Crate;
        public CrateReward[] Rewards;

        public string OpenSource;

        public Data(Crate crate, CrateReward[] rewards, string openSource) : base(LocalisationKeys.None, LocalisationKeys.None)
		{
	        Crate = crate;
            Rewards = rewards;
            OpenSource = openSource;
		}
	}

	[Header("Crate Open Screen")]
	[SerializeField]
    Animator m_animator = null;
	[SerializeField]
    ZalnoviaAnimatedUI m_animatedUI = null;
	[SerializeField]
    ZalnoviaTextPro m_tapText = null;
	[SerializeField]
    UICrateIcon m_crateIcon = null;
	[SerializeField]
    ZalnoviaTextPro m_prizeCount = null;
	[SerializeField]
    CrateAnimParticles m_crateAnimParticles = null;
	[SerializeField]
    ZalnoviaText m_title = null;

	[Header("All Prizes")]
	[SerializeField]
    ZalnoviaImage m_prizeImage = null;
	[SerializeField]
    ZalnoviaTextPro m_prizeAmount = null;

	[Header("Currency")]
	[SerializeField]
    ZalnoviaImage m_currencyFrame = null;
	[SerializeField]
    AnimatedNumber m_currencyAmount = null;
	[SerializeField]
    Sprite m_softCurrenyIcon = null;
	[SerializeField]
    Sprite m_hardCurrenyIcon = null;

	[Header("Boosts")]
	[SerializeField]
    AnimatedNumber m_boostsAmount = null;

	[Header("Cards")]
	[SerializeField]
    AnimatedFillBar m_animatedFillBar = null;
	[SerializeField]
    ZalnoviaText m_prizeName = null;
	[SerializeField]
    ZalnoviaText m_prizeRarity = null;
	[SerializeField]
    GameObject m_upgradeHint = null;
	[SerializeField]
    ZalnoviaText m_cardLevel = null;
	[SerializeField]
    AnimatedNumber m_prizeNumber = null;

	/// <summary>
	/// Every tinter is switched to the same item type by UpdatePaletteTinters; the array may be
	/// left unassigned.
	/// </summary>
	[SerializeField]
    PaletteTinter[] m_paletteTinters = null;

    Crate.Type m_cratetype;

	/// <summary>
	/// False until the first tap after data arrives; it decides whether a tap opens the crate or
	/// advances to the next reward.
	/// </summary>
	bool opened;

    /// <summary>
    /// Handle of the running ShowNextReward, kept so a later tap can stop it before starting
    /// another one.
    /// </summary>
    Coroutine m_showPrize;
    /// <summary>
    /// Number of rewards revealed so far, which is also the index of the next reward. With 3
    /// rewards, it is 1 after the opening tap and the label reads 2.
    /// </summary>
    int m_rewardsClaimed = 0;

	/// <summary>
	/// Resets opened and the claimed count so values from an earlier opening do not carry over,
	/// shows the tap prompt and shows the crate closed.
	/// </summary>
	protected override void OnDataReceived (Data data)
	{
		base.OnDataReceived(data);
		opened = false;
		m_rewardsClaimed = 0;

        m_tapText.gameObject.SetActive(true);
        m_crateIcon.CrateType = m_data.Crate.CrateType;
        m_crateIcon.IsOpen = false;

		// Before anything is revealed, the label shows the full reward count.
		updatePrizesCount();
        ZalnoviaSingleton<AnalyticsCollector>.Get.StartFrameRateCount();
    }

	public void TapScreen ()
	{
		if (!opened)
		{
			m_tapText.gameObject.SetActive(false);
			m_animatedUI.SetBool("Open", true);
			m_animatedUI.SetBool("ShowGold", false);
	        m_animatedUI.SetBool("ShowCard", false);
			m_animatedUI.SetBool("ShowBoost", false);
			opened = true;
			m_rewardsClaimed = 0;
			m_crateIcon.IsOpen = true;

			// Indexing the first reward requires Rewards to hold at least one entry; an empty
			// array throws here.
			ShowReward(m_data.Rewards[m_rewardsClaimed]);
		}
		else if (m_rewardsClaimed < m_data.Rewards.Length)//Rewarding
		{
            // The counter only advances inside ShowReward, so stopping a reveal that is still
            // waiting lets the new coroutine pick up the same reward rather than skipping it.
            if (m_showPrize != null)
            {
                StopCoroutine(m_showPrize);
            }
            m_showPrize = StartCoroutine(ShowNextReward());

		}
		else
		{
			// This is reached on the tap after the last reward has been shown.
			CloseScreen();
		}
	}

    /// <summary>
    /// Reads the next reward before waiting and clears all three layout flags. It fires NextPrize,
    /// then polls every 0.1 s of real time until layer 0 is in the OpenIdle state, and only then
    /// reveals the reward.
    /// </summary>
    IEnumerator ShowNextReward()
    {
        CrateReward next = m_data.Rewards[m_rewardsClaimed];

        m_animatedUI.SetBool("ShowGold", false);
        m_animatedUI.SetBool("ShowCard", false);
        m_animatedUI.SetBool("ShowBoost", false);

        m_animatedUI.ResetTrigger("NextPrize");
        m_animatedUI.SetTrigger("NextPrize");

        // If the animator has no bound playables the loop is skipped, and the reward is shown at
        // once.
        while (m_animator.hasBoundPlayables && !m_animator.GetCurrentAnimatorStateInfo(0).IsName("OpenIdle"))
        {
            yield return new WaitForSecondsRealtime(0.1f);
        }

        ShowReward(next);

        // Clears the trigger after the reveal so a leftover NextPrize does not start the
        // transition again.
        m_animatedUI.ResetTrigger("NextPrize");
    }

    /// <summary>
    /// Sets up the graphics first and then counts the reward as claimed. It looks up the card only
    /// to test its type, and sets exactly one of the three layout flags. For example, a BoostCard
    /// reward sets ShowBoost true and clears ShowCard and ShowGold.
    /// </summary>
    void ShowReward(CrateReward crateReward)
    {
	    setupPrizeGraphics (crateReward);

        m_rewardsClaimed++;
        // Currency rewards have no card, so GetCard is skipped for them.
        bool isCurrency = crateReward.RewardType == CrateReward.Type.SoftCurrency || crateReward.RewardType == CrateReward.Type.HardCurrency;
        Card card = isCurrency ? null : Game.CardManager.GetCard(crateReward.ItemGuid, 1);

        bool isBoost = !isCurrency && card is BoostCard;

		m_animatedUI.SetBool("ShowBoost", !isCurrency ? isBoost : false);
        m_animatedUI.SetBool("ShowCard", !isCurrency && !isBoost);
        m_animatedUI.SetBool("ShowGold", isCurrency);

        updatePrizesCount();
    }

    /// <summary>
    /// Fills the prize widgets for one reward. The amount uses N0 grouping, so 1500 becomes
    /// "+1,500" where the culture uses comma separators. The counters and bars assume the saved
    /// balances and card records already include this reward.
    /// </summary>
    void setupPrizeGraphics (CrateReward crateReward)
    {
	    m_upgradeHint.SetActive(false);

	    Sprite icon = null;
	    string title = string.Empty;

	    m_prizeAmount.text = string.Format ("+{0:N0}", crateReward.Amount);

	    switch (crateReward.RewardType)
	    {
	        case CrateReward.Type.SoftCurrency:
            {
                icon = m_softCurrenyIcon;
                title = Game.Localise (LocalisationKeys.GENERAL_PRODUCT_SOFT_CURRENCY);

                // The start value is derived as the current balance minus the reward. With a
                // balance of 500 and a reward of 200, the counter runs from 300 to 500.
                m_currencyAmount.m_startValue = EllaRiaManager<Save>.Current.SoftCurrency - (int)crateReward.Amount;
                m_currencyAmount.m_endValue = EllaRiaManager<Save>.Current.SoftCurrency;

                m_crateAnimParticles.ItemType = Palette.EItemType.SoftCurrency;
                m_crateAnimParticles.ItemType = Palette.EItemType.PremiumCurrency;

                UpdatePaletteTinters(Palette.EItemType.SoftCurrency);
            }
                break;
            case CrateReward.Type.HardCurrency:
            {
                icon = m_hardCurrenyIcon;
                title = Game.Localise (LocalisationKeys.GENERAL_PRODUCT_PREMIUM_CURRENCY);

                m_currencyAmount.m_startValue = EllaRiaManager<Save>.Current.PremiumCurrency - crateReward.Amount;
                m_currencyAmount.m_endValue = EllaRiaManager<Save>.Current.PremiumCurrency;

                UpdatePaletteTinters(Palette.EItemType.PremiumCurrency);
            }
                break;

            // Card rewards. The record amount already includes the reward, so the count before the
            // prize is the amount after it minus Amount.
            default:
            {
                Card tempUnpackCard = Game.CardManager.GetCard(crateReward.ItemGuid, 1);

                int totalCardsAfterPrize = Game.CardManager.GetCardRecordAmount(crateReward.ItemGuid);
                int level = Game.CardManager.GetCardRecordLevel(crateReward.ItemGuid);

                int totalCardsToLevelup = tempUnpackCard.CardsToUpgrade;
                // Example: 12 cards recorded, a reward of 4 and CardsToUpgrade of 10. Before is 8,
                // the counter runs from "8/10" to "12/10", the bar has a max of 10 and goes from 8
                // to 12, and the hint shows.
                int totalCardBeforePrize = totalCardsAfterPrize - crateReward.Amount;
                Rarity rarity = tempUnpackCard.Rarity;

                if (tempUnpackCard is ComponentCard || tempUnpackCard is DriverCard)
                {
                    title = tempUnpackCard.Rarity.ToString();
                    m_cardLevel.text = level.ToString ("N0");

                    // The upgrade hint appears once the owned count reaches the upgrade threshold.
                    m_upgradeHint.SetActive (totalCardsAfterPrize >= totalCardsToLevelup);
                    m_prizeName.text = tempUnpackCard.Name;
                    m_prizeRarity.text = rarity.ToString();

                    m_prizeNumber.m_startValue = totalCardBeforePrize;
                    m_prizeNumber.m_endValue = totalCardsAfterPrize;
                    // The threshold is baked into the format so only the owned count animates.
                    m_prizeNumber.m_format = "{0}/" + totalCardsToLevelup;

                    m_animatedFillBar.m_min = 0;
                    m_animatedFillBar.m_max = totalCardsToLevelup;
                    m_animatedFillBar.m_startValue = totalCardBeforePrize;
                    m_animatedFillBar.m_endValue = totalCardsAfterPrize;

                    UpdatePaletteTinters(PaletteTinter.RarityToRarityItemType(rarity));

                    if (tempUnpackCard is ComponentCard)
                    {
                        icon = Game.Palette.ComponentImage((ComponentCard)tempUnpackCard);
                    }
                    else
                    {
                        icon = Resources.Load<Sprite>(((DriverCard)tempUnpackCard).Icon);
                    }
                }

                // Boosts set their own icon, title and tint; rarity is still taken from the card
                // for the particles below.
                if (tempUnpackCard is BoostCard)
                {
                    BoostCard boost = (BoostCard) tempUnpackCard;

                    icon = Resources.Load<Sprite> (boost.Icon);
                    totalCardsToLevelup = totalCardsAfterPrize;
                    title = boost.LocalisedName;

                    m_boostsAmount.m_startValue = totalCardsAfterPrize - crateReward.Amount;
                    m_boostsAmount.m_endValue = totalCardsAfterPrize;

                    UpdatePaletteTinters(Palette.EItemType.Boost);
                }

                // Particles are keyed by rarity for every card kind, boosts included.
                m_crateAnimParticles.ItemType = PaletteTinter.RarityToRarityItemType(rarity);
            }
                break;
	    }

	    // A card that is neither component, driver nor boost leaves the title empty and the icon
	    // null.
	    m_title.text = title;
        m_prizeImage.sprite = icon;
    }

    /// <summary>
    /// Clears the Open flag and routes CrateRewardsAnimationFinished before the popup closes.
    /// </summary>
    void CloseScreen()
	{
        m_animatedUI.SetBool("Open", false);
        EventRouter.Global.RouteEvent(MultiplayerEventCode.CrateRewardsAnimationFinished);
        ZalnoviaScreenManager.ClosePopup(PopupNames.OpenCratePopup);
	}

    /// <summary>
    /// Remaining prizes are the total minus the rewards claimed so far.
    /// </summary>
    void updatePrizesCount ()
	{
	    m_prizeCount.text = (m_data.Rewards.Length - m_rewardsClaimed).ToString();
    }

    /// <summary>
    /// Does nothing when no tinters are assigned.
    /// </summary>
    void UpdatePaletteTinters(Palette.EItemType itemType)
    {
        if (m_paletteTinters != null)
        {
            for (int i = 0; i < m_paletteTinters.Length; i++)
            {
                m_paletteTinters[i].ItemType = itemType;
            }
        }
    }
}
