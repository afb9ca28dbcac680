/*
 * Displays one series in a scrolling list, filled by index from Game.SeriesList and the save data:
 * entry fee, a prize of twice the wager, flag gains and losses, earned flags, lock state and up to
 * three tracks. Each index change first blanks all track slots and then fills the ones the series
 * provides. The button and the preview are then set from the computed lock state. While the item
 * is enabled it listens for the series-unlocked event. When the event names this item's index, it
 * plays the unlock animation, and 1.5 seconds later it enables the button, records the new series
 * as seen and shows the preview.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SeriesItem : ZalnoviaScrollerItem
{
    [SerializeField]
    private ZalnoviaTextPro m_seriesTitle;

    [SerializeField]
    private ZalnoviaText m_seriesDifficulty;

    [SerializeField]
    private ZalnoviaImage m_seriesImage;

    /// <summary>
    /// Optional; it is tinted with the series colour only when assigned.
    /// </summary>
    [SerializeField]
    private ZalnoviaImage m_tintWithSeriesColour;

    [SerializeField]
    private ZalnoviaButton m_button;

    [SerializeField]
    private ZalnoviaText m_prizeLabel;

    [SerializeField]
    private ZalnoviaText m_winFlagsLabel;

    [SerializeField]
    private ZalnoviaText m_loseFlagsLabel;

    [SerializeField] private ZalnoviaTextPro m_entryFee;

    [SerializeField]
    private ZalnoviaTextPro m_flagRequirementLabel;

    [SerializeField]
    private ZalnoviaText m_maxFlags;

    [Header("Locking")]
    [SerializeField] private GameObject m_unlockedInfo;
    [SerializeField] private GameObject m_lockedInfo;
    /// <summary>
    /// Drives the Locked bool and the SeriesUnlock trigger.
    /// </summary>
    [SerializeField] private ZalnoviaAnimatedUI m_anim;

    [Space]
    [SerializeField] private GameObject m_trackPreview;

	[Header("Country 1")]

	[SerializeField]
	private ZalnoviaImage m_countryFlag1;

	[SerializeField]
	private ZalnoviaTextPro m_countryName1;

	[SerializeField]
    private ZalnoviaImage m_track1;

  	[SerializeField]
    private ZalnoviaImage m_trackShaded1;

  	[SerializeField]
    private ZalnoviaImage m_trackShadow1;

    [Header("Country 2")]

	[SerializeField]
	private ZalnoviaImage m_countryFlag2;

	[SerializeField]
	private ZalnoviaTextPro m_countryName2;

	[SerializeField]
    private ZalnoviaImage m_track2;

  	[SerializeField]
    private ZalnoviaImage m_trackShaded2;

  	[SerializeField]
    private ZalnoviaImage m_trackShadow2;

    [Header("Country 3")]

	[SerializeField]
	private ZalnoviaImage m_countryFlag3;

	[SerializeField]
	private ZalnoviaTextPro m_countryName3;

	[SerializeField]
    private ZalnoviaImage m_track3;

  	[SerializeField]
    private ZalnoviaImage m_trackShaded3;

  	[SerializeField]
    private ZalnoviaImage m_trackShadow3;

    /// <summary>
    /// Created on each enable and disposed on each disable, so a disabled item receives no unlock
    /// events.
    /// </summary>
    private RouterSubscription m_subscription;

    protected override void OnEnable()
    {
        m_subscription = EventRouter.Global.Subscribe(OnSeriesUnlocked, F1EventCode.SeriesUnlocked);
    }

    protected override void OnDisable()
    {
        if (m_subscription != null)
        {
            m_subscription.Dispose();
        }
    }

    private void OnSeriesUnlocked(System.Enum enumvalue, object parameter)
    {
        // The event parameter must be a boxed int, which is compared with this item's scroller
        // index.
        if (base.Index == (int)parameter)
        {
            // Resetting first clears any trigger still pending from an earlier event, so the
            // animation fires once.
            m_anim.ResetTrigger("SeriesUnlock");
            m_anim.SetTrigger("SeriesUnlock");
            m_anim.SetBool("Locked", false);
            // Invoke finds the method by its name string, so renaming animationFinished would stop
            // it from being called.
            Invoke("animationFinished", 1.5f);
        }
    }

    void animationFinished()
    {
        // The button becomes usable only here, 1.5 seconds after the unlock animation starts, not
        // when the event arrives.
        m_button.interactable = true;
        EllaRiaManager<Save>.Current.SetSeenNewSeries();
        if (m_trackPreview)
            m_trackPreview.SetActive(true);
    }

    protected override void OnIndexChanged(int index)
    {
        base.OnIndexChanged(index);

        Series series = Game.SeriesList.GetSeries(index);

        if(series == null)
            return;

        m_entryFee.text = series.m_wager.ToString("N0");
        // The prize is shown as double the entry fee; for example, a wager of 500 shows 1,000.
        m_prizeLabel.text = (series.m_wager * 2).ToString("N0");
        // Win gains get an explicit plus sign, so 5 shows "+5". The loss value is shown as stored,
        // with N0 formatting.
        m_winFlagsLabel.text = "+" + series.m_trophiesGainedOnWin;
        m_loseFlagsLabel.text = series.m_trophiesLostOnLoss.ToString("N0");

        m_seriesImage.sprite = series.m_seriesImage;
        m_seriesDifficulty.text = series.m_seriesDifficulty;
        m_seriesTitle.text = series.m_seriesTitle;

        if (m_tintWithSeriesColour != null)
        {
            m_tintWithSeriesColour.color = series.m_colour;
        }

        // An index is unlocked when it is at or below lockState. The save's current series is the
        // default, but a positive NewSeriesUnlocked result replaces it with that value minus one.
        // Example: a result of 4 gives lockState 3, so indices 0 to 3 are unlocked and index 4
        // onward shows locked.
        int lockState = EllaRiaManager<Save>.Current.GetCurrentSeries();
        if(Game.SeriesList.NewSeriesUnlocked() > 0) 
        { 
            lockState = Game.SeriesList.NewSeriesUnlocked() - 1;
        }
        bool unlocked = index <= lockState ? true : false;
        m_anim.SetBool("Locked", unlocked ? false : true);
        if (m_trackPreview)
            m_trackPreview.SetActive(unlocked);
        int flags = EllaRiaManager<Save>.Current.GetSeriesFlags(index);
        // Rich text bolds the earned count; 4 flags out of 10 shows "<b>4</b>/10".
        m_maxFlags.text = string.Format("<b>{0}</b>/{1}", flags, series.m_maxFlags);

        m_flagRequirementLabel.text = series.m_flagRequirement.ToString();

        // Blanking first stops a reused item from showing tracks from its previous index when this
        // series has fewer than three.
        ClearAllTrackData();

        if (series.m_trackDatas != null)
        {
            // A slot is filled only if the array reaches it and the entry is non-null. Entries
            // beyond the third are never shown.
            if (series.m_trackDatas.Length >= 1 && series.m_trackDatas[0] != null)
            {
				m_countryFlag1.sprite  									= series.m_trackDatas[0].CountryFlag;
				m_countryName1.text    									= series.m_trackDatas[0].CountryDisplayName;
				m_track1.sprite 	   									= series.m_trackDatas[0].TrackSprite;
				// The same track sprite feeds both the plain and the shaded image; only the shadow
				// has its own sprite.
				m_trackShaded1.sprite  									= series.m_trackDatas[0].TrackSprite;
				m_trackShadow1.sprite  									= series.m_trackDatas[0].TrackShadowSprite;
            }

            if (series.m_trackDatas.Length >= 2 && series.m_trackDatas[1] != null)
            {
				m_countryFlag2.sprite 	   								= series.m_trackDatas[1].CountryFlag;
				m_countryName2.text    									= series.m_trackDatas[1].CountryDisplayName;
				m_track2.sprite 	 	    							= series.m_trackDatas[1].TrackSprite;
				m_trackShaded2.sprite    								= series.m_trackDatas[1].TrackSprite;
				m_trackShadow2.sprite  									= series.m_trackDatas[1].TrackShadowSprite;
            }

            if (series.m_trackDatas.Length >= 3 && series.m_trackDatas[2] != null)
            {
				m_countryFlag3.sprite 	   								= series.m_trackDatas[2].CountryFlag;
				m_countryName3.text    									= series.m_trackDatas[2].CountryDisplayName;
				m_track3.sprite 	   									= series.m_trackDatas[2].TrackSprite;
				m_trackShaded3.sprite 	   								= series.m_trackDatas[2].TrackSprite;
				m_trackShadow3.sprite  									= series.m_trackDatas[2].TrackShadowSprite;				
            }
        }

		// Set last, from the same lock check that drives the Locked animator bool.
		m_button.interactable = unlocked;
    }

    private void ClearAllTrackData()
    {
		m_countryFlag1.sprite    										= null;
		m_countryName1.text      										= string.Empty;
		m_track1.sprite 	 	    										= null;
		m_trackShaded1.sprite    										= null;
		m_trackShadow1.sprite    										= null;
		m_countryFlag2.sprite     										= null;
		m_countryName2.text      										= string.Empty;
		m_track2.sprite 	 	   											= null;
		m_trackShaded2.sprite    										= null;
		m_trackShadow2.sprite    										= null;
		m_countryFlag3.sprite     										= null;
		m_countryName3.text      										= string.Empty;
		m_track3.sprite 	 	   											= null;
		m_trackShaded3.sprite 												= null;
		m_trackShadow3.sprite 												= null;
    }
}
