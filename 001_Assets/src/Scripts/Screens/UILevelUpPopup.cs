/*
 * Shows the level-up popup for a driver card or a component card. OnDataReceived fills in the
 * name, icon, rarity tints and a comparison of current and next-level stats, then shrinks every
 * stat delta bar to zero width. OnWillTransitionIn fires the animator's "On" trigger, and the
 * animation calls AnimateStatBars to grow the delta bars over m_statsAnimationDuration and
 * AnimationFinish when it ends. Update ignores taps for a short window after the popup has
 * transitioned in. After that, a tap skips the animation if it is still running, or hides the
 * popup if it has finished. Hide waits and then calls HideNow, which plays "Hide" and closes the
 * popup.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class UILevelUpPopup : ZalnoviaPopupBase<UICardInfoPopup.Data>
{
    [UnityEngine.Header("Level Up Popup")]
    [UnityEngine.SerializeField] ZalnoviaAnimatedUI m_animator;
    [UnityEngine.SerializeField] ZalnoviaText m_name;
    [MultilineAttribute]
    [UnityEngine.SerializeField] string m_levelFormat;
    [UnityEngine.SerializeField] ZalnoviaText m_nextLevel;
    [UnityEngine.SerializeField] ZalnoviaText m_currentLevel;
    [UnityEngine.SerializeField] ZalnoviaText m_cardsCount;
    [UnityEngine.SerializeField] ZalnoviaImage m_icon;
    [UnityEngine.SerializeField] PaletteTinter[] m_rarityTinters;
    [UnityEngine.Header("Driver")]
    [UnityEngine.SerializeField] UICardStats m_driverStats;

    [UnityEngine.Header("Component")]
    [UnityEngine.SerializeField] UICardStats m_componentStats;

    [SerializeField] float m_statsAnimationDuration = 0.3f;

    UICardStat[] allUIStats;
    float animateStatsTimer;

    float m_tapTimer;
    bool m_didAnimationFinish;
    bool m_isHiding;

    #region events

    // The player card data was updated
    protected override void OnDataReceived(UICardInfoPopup.Data data)
    {
        base.OnDataReceived(data);

        CardManager cardManager = Game.CardManager;

        ComponentCard componentCard = data.m_component;
        DriverCard driverCard = data.m_driver;
        Card card = null;
        Sprite icon = null;
        // The component branch runs second, so if the data holds both cards, the component card
        // and its icon win.
        if(driverCard != null)
        {
            card = driverCard;
            icon = Resources.Load<Sprite>(driverCard.Icon);
        }
        if (componentCard != null)
        {
            card = componentCard;
            icon = Game.Palette.ComponentImage(componentCard);
        }

        string[] names = card.FirstLastNames();
        string guid = card.GUID;
        int level = card.Level;
        int amount = cardManager.GetCardRecordAmount(guid);
        int amountToUpgrade = card.CardsToUpgrade;
        int coinsToUpgrade = card.CoinsToUpgrade;
        Rarity rarity = card.Rarity;

        // The string array binds as the format's argument array, so {0} and {1} in m_levelFormat
        // take the name parts in order.
        m_name.text = string.Format(m_levelFormat, names);
        m_icon.sprite = icon;
        m_currentLevel.text = level.ToString();
        m_nextLevel.text = (level + 1).ToString();
        // For example, 7 cards owned with 10 needed shows "7|10".
        m_cardsCount.text = string.Format("{0}|{1}", amount, amountToUpgrade);

        m_driverStats.gameObject.SetActive(driverCard != null);
        m_componentStats.gameObject.SetActive(componentCard != null);

        if (driverCard != null)
        {
            // Fetches the same card at the next level, so the stats panel can compare the new
            // values against the current card.
            DriverCard newCard = cardManager.GetCard<DriverCard>(guid, level + 1);
            m_driverStats.Show(newCard, driverCard, false);
        }

        if (componentCard != null)
        {
            ComponentCard newCard = cardManager.GetComponentCard(guid, level + 1);
            m_componentStats.Show(newCard, componentCard, false);
        }

        foreach (PaletteTinter tinter in m_rarityTinters)
        {
            tinter.ItemType = PaletteTinter.RarityToRarityItemType(rarity);
        }

        // Passing true includes inactive children, so the bars under the hidden stats panel are
        // collected too.
        allUIStats = GetComponentsInChildren<UICardStat>(true);
        foreach (var stat in allUIStats)
        {
            // Sets the color of delta to the value of the bar
            var deltaBar = stat.DeltaFillBar;
            deltaBar.Color = stat.StatFillBar.Color;

            // Scaling the bar to 0, to be animated later
            deltaBar.transform.localScale = new Vector3(0f, 1f, 1f);
        }
        // Clears triggers left over from an earlier showing, so a stale "Skip" or "Hide" cannot
        // fire as soon as "On" plays.
        m_didAnimationFinish = false;
        m_animator.ResetTrigger("On");
        m_animator.ResetTrigger("Skip");
        m_animator.ResetTrigger("Hide");
    }
    // Called when the transition IN animation begins
    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();
        m_didAnimationFinish = false;
        m_isHiding = false;
        m_animator.SetTrigger("On");
    }
    // Called when the transition IN animation ends
    public override void OnHasTransitionedIn()
    {
        base.OnHasTransitionedIn();
        // Starts the tap guard; Update counts this up and accepts taps only once it passes 0.3
        // seconds.
        m_tapTimer = 0;
    }
    // This function is called every frame
    void Update()
    {
        if (m_tapTimer <= 0.3f)
        {
            m_tapTimer += Time.deltaTime;
        }
        else if (!m_isHiding && Input.GetMouseButtonDown(0))
        {
            if (m_didAnimationFinish)
            {
                HideNow();
            }
            else
            {
                Skip();
            }
        }


        if (animateStatsTimer > 0)
        {
            animateStatsTimer -= Time.deltaTime;
            // progress is the fraction of time left. With a duration of 0.3 and 0.15 left,
            // progress is 0.5 and the bar is drawn at half width. Once the timer reaches zero or
            // below, progress clamps to 0 and the bar is drawn at full width.
            float progress =  Mathf.Clamp01((animateStatsTimer / m_statsAnimationDuration));
            foreach (var stat in allUIStats)
            {
                // Growing the delta bar as the timer runs down
                stat.DeltaFillBar.transform.localScale = new Vector3(1f - progress, 1f, 1f);
            }
            
            
            // Pinning the timer to zero stops this block on the next frame, after the bars have
            // already been drawn at full width.
            if (animateStatsTimer < 0)
            {
                animateStatsTimer = 0;
            }
        }
    }
    #endregion

    #region functions

    // This function is called from the anim to start showing ui stat bar animation
    public void AnimateStatBars()
    {
        animateStatsTimer = m_statsAnimationDuration;
    }
    // This function is called from the anim to tell that the upgrade animation is finished
    public void AnimationFinish()
    {
        // Setting this flag first means a tap during the delayed hide closes the popup at once
        // instead of skipping.
        m_didAnimationFinish = true;
        Hide();
    }
    // This function is called to completes the animation
    void Skip()
    {
        // A tiny positive timer makes the next Update draw every delta bar at full width in one
        // frame.
        animateStatsTimer = 0.01f;
        m_animator.SetTrigger("Skip");
        Hide();
    }
    // This function is called to hide the popup after a delay.
    void Hide()
    {
        m_isHiding = true;
        StartCoroutine(DelayedHide());

        IEnumerator DelayedHide()
        {
            // Gives the player 1.5 seconds to see the result before the popup hides itself.
            yield return new WaitForSeconds(1.5f);

            HideNow();
        }
    }
    // This function is called to to hide this popup immediatelly
    void HideNow()
    {
        // Cancels a pending DelayedHide, so a tap that hides early is not followed by a second
        // HideNow.
        StopAllCoroutines();

        m_animator.SetTrigger("Hide");
        StartCoroutine(DelayedAnimationEnd());

        IEnumerator DelayedAnimationEnd()
        {
            // Waits for the "Hide" animation before the popup is closed through the screen
            // manager.
            yield return new WaitForSeconds(0.3f);

            ZalnoviaScreenManager.ClosePopup(PopupNames.LevelUpPopup);
        }
    }
    #endregion
}
