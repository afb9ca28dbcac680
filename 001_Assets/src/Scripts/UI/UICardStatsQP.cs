using System;
using UnityEngine;

/// <summary>
/// Controlled the component and driver stats on the UI. It can display stats in two different ways, both based on a comparison between
/// the equipped and unequipped cards
/// </summary>
public class UICardStats : MonoBehaviour 
{

	/// <summary>
	/// Enumerate the two fundamental ways of displaying stats
	/// </summary>
	private enum EViewType
	{
		ShowDelta, // Will only show a delta from the equipped card to what is being scrolled to
        ValueByValue // Displays the value of the equipped card next to the value of the unequipped card
	}

	[SerializeField] private EViewType m_viewType;	

	[Header("Pit Stop Time")]
	[SerializeField] private GameObject m_pitStop;
	[SerializeField] private ZalnoviaSlider m_pitStopCurrent;
	[SerializeField] private ZalnoviaTextPro m_pitStopCurrentTime;
	[SerializeField] private ZalnoviaSlider m_pitStopDelta;
	[SerializeField] private ZalnoviaImage m_pitStopDeltaImage;
	[SerializeField] private ZalnoviaTextPro m_pitStopDeltaTime;
	[SerializeField] private ZalnoviaText[] m_timestamps;

	// Collection of stat UI elements
	private UICardStat[] m_stats;
    /// <summary>
    /// Next stat element to fill. Each named ShowStat call moves it on by one, and Restart sets it
    /// back to 0.
    /// </summary>
    private int m_currentIndex;
    private bool m_showComparisonValues;

	private void Awake()
	{
		// Inactive children are included because Hide deactivates them. Stats fill these elements
		// in child order.
		m_stats = GetComponentsInChildren<UICardStat>(true);
		if (m_timestamps != null)
		{
			var rules = F1GameRules.Rules;
			var maxPitstopTime = rules.MaxPitStopTime;
			for (var i = 0; i < m_timestamps.Length; ++i)
			{
				// Labels run from the maximum down to zero. For example, 5 labels with a max of 10
				// read 10.0s, 7.5s, 5.0s, 2.5s and 0.0s.
				var progress = 1 - (i*(1f/(m_timestamps.Length - 1)));
				m_timestamps[i].text = (progress*maxPitstopTime).ToString("0.0s");
			}
		}
	}

    /// <summary>
    /// Will toggle the stats GO depending on whether a card has been loaded into the context
    /// </summary>
    /// <param name="equipped"><Card> Equipped card </param>
    /// <param name="comparison"><Card> Comparison card </param>
    public void Show<T>(T equipped, T comparison = null, bool showComparisonValues = false) where T : Card
	{
		m_showComparisonValues = showComparisonValues;

		// Dispatch uses the type argument, not the runtime type. Show<Card>(driver) matches
		// neither branch and leaves the previous stats on screen.
		if (typeof(T) == typeof(DriverCard))
		{
			ShowDriver(equipped as DriverCard, comparison as DriverCard);
		}
		else if (typeof(T) == typeof(ComponentCard))
		{
			ShowComponent(equipped as ComponentCard, comparison as ComponentCard);
		}
	}

    private void ShowDriver(DriverCard equippedDriver, DriverCard comparisonDriver)
    {
		// Use the comparison driver for the scrolling card comparison
		var eq = comparisonDriver ?? equippedDriver;

		// Restart must come first: it hides every element and resets the index that ShowStat fills
		// from.
		Restart();

		// A missing driver or a test driver counts as 0 on every stat.
		var overtakeAmountEquipped = equippedDriver == null || equippedDriver.IsTestDriver ? 0 : equippedDriver.Overtaking;
		var blockingAmountEquipped = equippedDriver == null || equippedDriver.IsTestDriver ? 0 : equippedDriver.Blocking;
		var smoothnessAmountEquipped = equippedDriver == null || equippedDriver.IsTestDriver ? 0 : equippedDriver.Smoothness;
		var fuelUseAmountEquipped = equippedDriver == null || equippedDriver.IsTestDriver ? 0 : equippedDriver.FuelUse;
		var tireManagementAmountEquipped = equippedDriver == null || equippedDriver.IsTestDriver ? 0 : equippedDriver.TyreUse;
		var wetnessAbilityAmountEquipped = equippedDriver == null || equippedDriver.IsTestDriver ? 0 : equippedDriver.WetnessAbility;

		// When these values are read, eq is always comparisonDriver, because a null comparison
		// gives 0 before eq is touched.
		var overtakeAmountTest = comparisonDriver == null || comparisonDriver.IsTestDriver ? 0 : eq.Overtaking;
		var blockingAmountTest = comparisonDriver == null || comparisonDriver.IsTestDriver ? 0 : eq.Blocking;
		var smoothnessAmountTest = comparisonDriver == null || comparisonDriver.IsTestDriver ? 0 : eq.Smoothness;
		var fuelUseAmountTest = comparisonDriver == null || comparisonDriver.IsTestDriver ? 0 : eq.FuelUse;
		var tireManagementAmountTest = comparisonDriver == null || comparisonDriver.IsTestDriver ? 0 : eq.TyreUse;
		var wetnessAbilityAmountTest = comparisonDriver == null || comparisonDriver.IsTestDriver ? 0 : eq.WetnessAbility;

        // The call order decides which child element shows which stat.
        if (equippedDriver != null)
        {
            if (comparisonDriver != null)
            {
	            ShowStat(LocalisationKeys.CARD_STAT_OVERTAKING, overtakeAmountEquipped, overtakeAmountTest);
	            ShowStat(LocalisationKeys.CARD_STAT_BLOCKING, blockingAmountEquipped, blockingAmountTest);
	            ShowStat(LocalisationKeys.CARD_STAT_SMOOTHNESS, smoothnessAmountEquipped, smoothnessAmountTest);
	            ShowStat(LocalisationKeys.CARD_STAT_FUEL_USE, fuelUseAmountEquipped, fuelUseAmountTest);
	            ShowStat(LocalisationKeys.CARD_STAT_TYRE_USE, tireManagementAmountEquipped, tireManagementAmountTest);
	            ShowStat(LocalisationKeys.CARD_STAT_WET_WEATHER, wetnessAbilityAmountEquipped, wetnessAbilityAmountTest);
			}
            else
            {
				ShowStat(LocalisationKeys.CARD_STAT_OVERTAKING, overtakeAmountEquipped);
				ShowStat(LocalisationKeys.CARD_STAT_BLOCKING, blockingAmountEquipped);
				ShowStat(LocalisationKeys.CARD_STAT_SMOOTHNESS, smoothnessAmountEquipped);
				ShowStat(LocalisationKeys.CARD_STAT_FUEL_USE, fuelUseAmountEquipped);
                ShowStat(LocalisationKeys.CARD_STAT_TYRE_USE, tireManagementAmountEquipped);
				ShowStat(LocalisationKeys.CARD_STAT_WET_WEATHER, wetnessAbilityAmountEquipped);
			}
        }
        else
        {
	        ShowStat(LocalisationKeys.CARD_STAT_OVERTAKING);
	        ShowStat(LocalisationKeys.CARD_STAT_BLOCKING);
	        ShowStat(LocalisationKeys.CARD_STAT_SMOOTHNESS);
	        ShowStat(LocalisationKeys.CARD_STAT_FUEL_USE);
	        ShowStat(LocalisationKeys.CARD_STAT_TYRE_USE);
			ShowStat(LocalisationKeys.CARD_STAT_WET_WEATHER);
        }
    }

    private void ShowComponent(ComponentCard equippedComponent, ComponentCard comparisonComponent)
    {
		// Use the comparison component for the scrolling card comparison 
		var eq = comparisonComponent ?? equippedComponent;

		Restart();

		if (equippedComponent != null)
		{
			if (comparisonComponent != null)
			{
				ShowStat(LocalisationKeys.CARD_STAT_POWER, equippedComponent.Power, eq.Power);
				ShowStat(LocalisationKeys.CARD_STAT_AERO, equippedComponent.Aero, eq.Aero);
				ShowStat(LocalisationKeys.CARD_STAT_GRIP, equippedComponent.Grip, eq.Grip);
				ShowStat(LocalisationKeys.CARD_STAT_RELIABILITY, equippedComponent.Reliability, eq.Reliability);
				ShowPitStop(equippedComponent.PitStopTime, eq.PitStopTime);
			}
			else
			{
				ShowStat(LocalisationKeys.CARD_STAT_POWER, equippedComponent.Power);
				ShowStat(LocalisationKeys.CARD_STAT_AERO, equippedComponent.Aero);
				ShowStat(LocalisationKeys.CARD_STAT_GRIP, equippedComponent.Grip);
				ShowStat(LocalisationKeys.CARD_STAT_RELIABILITY, equippedComponent.Reliability);
				ShowPitStop(equippedComponent.PitStopTime);
			}
		}
		else
		{
			ShowStat(LocalisationKeys.CARD_STAT_POWER);;
			ShowStat(LocalisationKeys.CARD_STAT_AERO);
			ShowStat(LocalisationKeys.CARD_STAT_GRIP);
			ShowStat(LocalisationKeys.CARD_STAT_RELIABILITY);
			ShowPitStop();
		}
	}

    private void Restart()
	{
        m_currentIndex = 0;

        for (int i = 0; i < m_stats.Length; ++i)
        {
			Hide(i);
        }
	}

	// Display a specific stat on the card, with or without comparison depending on whether or not a comparison value
	// was passed in
	private void ShowStat(LocalisationKeys attributeKey, int equippedValue, int? comparisonValue = null)
	{
		// Ensure index is valid
		if (m_currentIndex >= m_stats.Length)
		{
			// Stats beyond the number of child elements are logged and dropped.
			Debug.LogError($"[UICardSlots] - Index '{m_currentIndex} is out of bounds.");
			return;
		}

        // The value is set first; the named ShowStat at the end advances the index.
        if (!comparisonValue.HasValue)
        {
            // Show only the equipped card
            m_stats[m_currentIndex].ShowEquipped(equippedValue);
        }
        else
        {
			// Show a new comparison
			if (m_viewType == EViewType.ShowDelta)
			{
				m_stats[m_currentIndex].Compare(equippedValue, comparisonValue.Value, m_showComparisonValues);
			}
			else // side by side comparison
			{
				m_stats[m_currentIndex].SideBySide(equippedValue, comparisonValue.Value); 
			}
		}

		// Get the name of the specific stat
        ShowStat(attributeKey);
	}

	private void ShowPitStop(float equippedValue, float? comparisonValue = null)
	{
		if (m_pitStop == null)
			return;

		// The current bar shows the loadout's pit stop time, and the card difference is added on
		// top. For example, with current 3.0, max 5.0, equipped 2.5 and comparison 2.0, the bar is
		// 0.4, the delta is +0.5s and the delta bar is 1 - 3.5/5 = 0.3.
		var currentValue = Game.SeriesList.CurrentSeries.PlayerLoadout.PitStopTime;
		var maxValue = F1GameRules.Rules.MaxPitStopTime;
		var delta = comparisonValue.HasValue ? (equippedValue - comparisonValue.Value) : 0;

		m_pitStop.SetActive(true);
		// Bars are inverted, so a shorter stop fills more of the bar.
		m_pitStopCurrent.value = 1 - currentValue/maxValue;
		m_pitStopCurrentTime.text = currentValue.ToString("#.##s");

		// Approximately keeps a delta that is only float noise from showing.
		if (comparisonValue.HasValue && !Mathf.Approximately(delta, 0))
		{
			var color = Game.Palette.GetComparisonColor(comparisonValue.Value, equippedValue, Color.grey);

			m_pitStopDelta.gameObject.SetActive(true);
			m_pitStopDeltaTime.gameObject.SetActive(true);
			m_pitStopDelta.value = 1 - (currentValue + delta)/maxValue;
			m_pitStopDeltaImage.color = color;
			// The two format sections give positive deltas a plus sign and negative ones a minus.
			m_pitStopDeltaTime.text = delta.ToString("+0.##s;-0.##s");
			m_pitStopDeltaTime.color = color;
		}
		else
		{
			m_pitStopDelta.gameObject.SetActive(false);
			m_pitStopDeltaTime.gameObject.SetActive(false);
		}
	}

	// Name the current stat UI element and move on to the next one
	private void ShowStat(LocalisationKeys attributeKey)
	{
		// Ensure index is valid
		if (m_currentIndex >= m_stats.Length)
		{
			Debug.LogError($"[UICardSlots] - Index '{m_currentIndex} is out of bounds.");
			return;
		}

		m_stats[m_currentIndex].Name = ZalnoviaText.Localise(attributeKey);

		if(!m_stats[m_currentIndex].isActiveAndEnabled)
			m_stats[m_currentIndex].gameObject.SetActive(true);

        m_currentIndex++;
    }

	/// <summary>
	/// Shows the panel without touching its bars or labels.
	/// </summary>
	private void ShowPitStop()
	{
		if (m_pitStop != null)
			m_pitStop.SetActive(true);
	}

    private void Hide(int index)
    {
        if (index >= m_stats.Length)
            return;

        if (m_stats[index].isActiveAndEnabled)
			m_stats[index].gameObject.SetActive(false);

		// Every Hide call also hides the pit stop panel, so Restart always hides it.
		if (m_pitStop != null)
			m_pitStop.SetActive(false);
	}
}
