/*
 * Fills one row of the rewarded ad list: its ordinal number, an icon from a crate or a resource
 * path, the currency amounts and an animator state. The state comes from comparing the row's index
 * with the ad manager's current index. Rows before it are marked completed, the matching row
 * active, and later rows inactive.
 */
using UnityEngine;

public class UIWTEAdListItem : MonoBehaviour
{
    #region Variables
    [SerializeField] private ZalnoviaText m_number = null;
    [SerializeField] private ZalnoviaImage m_image = null;
    
    [Header("Currencies")]
    [SerializeField] private GameObject m_softCurrencyParent = null;
    [SerializeField] private ZalnoviaText m_softCurrencyText = null;
    [SerializeField] private GameObject m_premiumCurrencyParent = null;
    [SerializeField] private ZalnoviaText m_premiumCurrencyText = null;

    [Header("Crate")]
    [SerializeField] private ZalnoviaText m_crateName = null;
    [SerializeField] private ZalnoviaTextPro m_crateSeries = null;
    
    ZalnoviaAnimatedUI m_animator;
    #endregion

    public void Show(int index, WTEPromotionAd ad)
    {
        bool isActive = ZalnoviaSingleton<RewardedAdsManager>.Get.CurrentAdIndex == index;
        bool isCompleted = ZalnoviaSingleton<RewardedAdsManager>.Get.CurrentAdIndex > index;
        
        m_animator = GetComponent<ZalnoviaAnimatedUI>();
        // Index is zero-based, so the first ad shows 1.
        m_number.text = (index + 1).ToString();

        if (m_image != null)
        {
            if (ad.IsCrate)
            {
                // Crate rewards look up the crate by ItemGUID. A missing crate only logs a warning
                // and leaves the previous sprite and labels unchanged.
                Crate crate = ZalnoviaSingleton<CrateManager>.Get.GetCrate(ad.ItemGUID);

                if (crate != null)
                {
                    m_crateName.text = Game.Localise(LocalisationKeys.CRATE_TYPE_LABEL, crate.LocalisedName);
                    m_crateSeries.text = Game.Localise(LocalisationKeys.GENERAL_SERIES) + " " + crate.Series;
                    m_image.sprite = Game.Palette.CrateIconClosed(crate.CrateType);
                }
                else
                {
                    Debug.LogWarning("Could not find crate: " + ad.ItemGUID);
                }
            }
            else if (!string.IsNullOrEmpty(ad.CustomIcon))
            {
                // Custom icons load from a Resources path; a failed load keeps the current sprite.
                Sprite icon = Resources.Load<Sprite>(ad.CustomIcon);

                if (icon != null)
                {
                    m_image.sprite = icon;
                }
            }
        }

        if (isActive)
        {
            m_animator.SetTrigger("Active", null);
        }
        else if (isCompleted)
        {
            m_animator.SetTrigger("Completed", null);
        }
        else
        {
            m_animator.SetTrigger("Inactive", null);
        }

        // Both amount texts get the same value, and only the parent that matches the reward type
        // is shown. For a crate reward, both parents are hidden.
        if (m_softCurrencyParent != null)
        {
            m_softCurrencyParent.SetActive(ad.IsSoftCurrency);
        }

        if (m_softCurrencyText != null)
        {
            // N0 adds group separators using the current culture, so 12000 shows as 12,000 under
            // en-US.
            m_softCurrencyText.text = ad.Amount.ToString("N0");
        }

        if (m_premiumCurrencyParent != null)
        {
            m_premiumCurrencyParent.SetActive(ad.IsPremiumCurrency);
        }

        if (m_premiumCurrencyText != null)
        {
            m_premiumCurrencyText.text = ad.Amount.ToString("N0");
        }
    }
}
