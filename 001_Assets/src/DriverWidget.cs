/*
 * Drives one HUD panel for a local player's car during a race, chosen by m_driverIndex. On each
 * refresh from the UpdateDuringRace base, it reads the car from Game.Race.Cars and fills rank,
 * name, icon and rarity. While the car has not retired, it also fills the tyre and fuel bars, the
 * pit indicator and the decay arrows. It then sets the finished and retired animator states along
 * with a status or points label. Update separately toggles a highlight when this index is the
 * race's selected driver.
 */
using UnityEngine;

using QuaroLia;
using TMPro;
using ExtensionMethods;

[RequireComponent(typeof(ZalnoviaAnimatedUI))]
public class DriverWidget : UpdateDuringRace
{
    /// <summary>
    /// Fraction at or below which a meter's warning animation turns on: 0.25 fuel turns it on and
    /// 0.31 does not.
    /// </summary>
    public const float kMeterWarningValue = 0.3f;

    /*LOCAL COMPONENTS*/

    [Header("Driver Info")]
    [SerializeField] int m_driverIndex;
    [SerializeField] ZalnoviaText      m_driverName = default;
    [SerializeField] ZalnoviaImage     m_driverIcon = default;
    [SerializeField] ZalnoviaImage      m_driverRarity = default;
    [SerializeField] ZalnoviaImage      m_driverRarityColour = default;
    [SerializeField] ZalnoviaAnimatedUI    m_highlight = default;

    [Header("Race Rank")]
    [SerializeField] ZalnoviaTextPro      m_ranking = default;

    [Header("Tyres")]
    [SerializeField] ZalnoviaAnimatedUI    m_tyresDecayAnimator = default;
    [SerializeField] ZalnoviaAnimatedUI    m_tyresWarningAnimator = default;
    [SerializeField] ZalnoviaTextPro      m_tyreRemaining = default;
    [SerializeField] ZalnoviaImage     m_tyreFillBar = default;
    [SerializeField] UITyreIcon     m_tyreIcon = default;
    [SerializeField] ZalnoviaImage     m_tyreFillBarEnd = default;
    [SerializeField] UIIntensityImages      m_tyresDecayArrows = default;

    [Header("Fuel")]
    [SerializeField] ZalnoviaAnimatedUI    m_fuelDecayAnimator = default;
    [SerializeField] ZalnoviaAnimatedUI    m_fuelWarningAnimator = default;
    [SerializeField] ZalnoviaTextPro      m_fuelRemaining = default;
    [SerializeField] ZalnoviaImage     m_fuelFillBar = default;
    [SerializeField] UIIntensityImages      m_fuelDecayArrows = default;

    [Header("Pit Stop")]
    [SerializeField] ZalnoviaImage     m_pitStopIndicator = default;
    /// <summary>
    /// Index 0 is used while the car is in the pit lane and index 1 while it is only pitting this
    /// lap, so at least two colours are needed.
    /// </summary>
    [SerializeField] Color[]        m_pitStopColors = default;

    [Header("Race State Indicators")]
    [SerializeField] ZalnoviaText      m_retiredText  = default;
    [SerializeField] ZalnoviaText      m_pointsText  = default;

    /*DATA VALUES*/
    [SerializeField] string     m_remainingFormat = "{0}%"; //e.g. 72%
    [SerializeField] string     m_rankFormat = "{0}{1}";    //e.g. 1st

    ZalnoviaAnimatedUI     m_animator;

    /// <summary>
    /// Init components.
    /// </summary>
    void Awake()
    {
        m_animator = GetComponent<ZalnoviaAnimatedUI>();
    }

    //=====
    private void Update()
    {
        m_highlight.SetBool("On", RaceManager.SelectedDriver == m_driverIndex);
    }

    /// <summary>
    /// Refresh ui with latest race data for cars and drivers.
    /// </summary>
    protected override void refresh()
    {
        //Get position rank 1-20.
        ClientCar car = Game.Race.Cars.GetLocalPlayerCar(m_driverIndex);

        // No car for this index leaves the panel showing its last values.
        if(car == null)
        {
            return;
        }

        DriverCard driverCard = Game.CardManager.GetDriverCard(car.DriverGUID, 1);

        //Race rank
        m_ranking.text = string.Format(m_rankFormat, car.RaceRank, car.RaceRank.OrdinalSuffix());

        //Driver identity 
        m_driverName.text = car.DriverName;
        m_driverIcon.sprite = Resources.Load<Sprite>(car.DriverIcon);

        m_driverRarity.sprite = Game.Palette.CardRarityHUDImage(driverCard.Rarity, driverCard.IsStarterCard);
        m_driverRarityColour.color = Game.Palette.CardRarity(driverCard.Rarity);

        //Race state indicators - finished / retired states.
        if(!car.Retired)
        {
            //Tyres
            Color tyreColor = Game.Palette.TyreColor(car.CurrentTyres);
            m_tyreIcon.TyreType = car.CurrentTyres;
            m_tyreFillBar.color = tyreColor;
            m_tyreFillBarEnd.color = tyreColor;

            //Pit stop
            m_pitStopIndicator.gameObject.SetActive(car.PittingThisLap || car.InPitLane);
            m_pitStopIndicator.color = car.InPitLane ? m_pitStopColors[0] : m_pitStopColors[1];

            //Meters
            UpdateBar(m_tyreFillBar, m_tyreRemaining, m_tyresWarningAnimator, car.TyreCondition);
            // TyreCondition and Fuel are treated as fractions from 0 to 1: the fill amount takes
            // them directly and the label multiplies by 100.
            UpdateBar(m_fuelFillBar, m_fuelRemaining, m_fuelWarningAnimator, car.Fuel);

            //Decay arrows
            UpdateDecayArrows(m_fuelDecayArrows, m_fuelDecayAnimator);
            UpdateDecayArrows(m_tyresDecayArrows, m_tyresDecayAnimator);
        }

        DisplayStatus(car);
    }

    //=====

    public void SetDriverIndex(int driverIndex)
    {
        // This index is passed to GetLocalPlayerCar and compared with RaceManager.SelectedDriver,
        // so changing it binds the panel to another car.
        m_driverIndex = driverIndex;
    }

    /// <summary>
    /// Update intensity animations for fuel/tyre usage meters using fuelDecayArrows and tyresDecayArrows
    /// </summary>
    private void UpdateDecayArrows(UIIntensityImages intensityObjects, ZalnoviaAnimatedUI animator)
    {
        // Both decay meters use the same car's DrivingStyle, so fuel and tyre arrows show the same
        // intensity.
        ClientCar car = Game.Race.Cars.GetLocalPlayerCar(m_driverIndex);

        int intensityIndex = (int)car.DrivingStyle;
        // Only 1, 2 and 3 map to an arrow speed. Any other style value becomes 0, which leaves all
        // three animator flags false.
        if(intensityIndex < 1 || intensityIndex > 3)
        {
            intensityIndex = 0;
        }
        intensityObjects.SetIntensity(intensityIndex);

        // Animator flags are only set on an active, enabled animator, while the intensity images
        // are updated either way.
        if(animator.isActiveAndEnabled)
        {
          animator.SetBool("ArrowsSpeed1", intensityIndex == 1);
          animator.SetBool("ArrowsSpeed2", intensityIndex == 2);
          animator.SetBool("ArrowsSpeed3", intensityIndex == 3);
        }
    } 

    /// <summary>
    /// Fills the bar and writes the rounded percentage: 0.726 gives 73, which the default format
    /// shows as 73%. The warning turns on at or below kMeterWarningValue.
    /// </summary>
    private void UpdateBar(ZalnoviaImage bar, ZalnoviaTextPro text, ZalnoviaAnimatedUI warningAnimator, float value)
    {
        //image bar
        bar.fillAmount = value;

        //label 
        text.text = string.Format(m_remainingFormat, Mathf.RoundToInt(value * 100));
    
        //update animator
        warningAnimator.SetBool("On", value <= kMeterWarningValue);
    }

    // Update UI based on driver CarStatus
    private void DisplayStatus(ClientCar car)
    { 
        // The finished and retired flags are set on every refresh, including for retired cars
        // whose meters were not updated.
        m_animator.SetBool("finished", car.FinishedRace);
        m_animator.SetBool("retired", car.Retired);

        if(car.Retired)
        {
            // A retired car with no fuel left is reported as out of fuel, and any other retirement
            // shows the crashed text.
            if(car.Fuel <= 0)
            {
                m_retiredText.text = Game.Localise(LocalisationKeys.DRIVER_STATUS_OUT_OF_FUEL);
            }
            else //crash or asset_crash
            {
                m_retiredText.text = Game.Localise(LocalisationKeys.DRIVER_STATUS_CRASHED);
            }
        }
        else
        {
            // Points text is only written while the car is still running, so a retired car keeps
            // its previous points text.
            m_pointsText.text = Game.Localise(LocalisationKeys.RACE_POINTS_EARNED, car.Score);
        }
    }
}
