/*
 * Shows the race boost of one local driver, chosen by m_driverIndex, and hides the panel when that
 * car has none. It raises OnBoostApplied when the remaining use count drops. The RaceStarted
 * event, and Awake when a race already exists, reset the per-race state, so the name and icon load
 * again once and the first count seen never fires the event.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIRaceBoost : MonoBehaviour
{
    public UnityEvent OnBoostApplied = new UnityEvent();

    [SerializeField]
    private int m_driverIndex = 0;

    [SerializeField]
    private GameObject m_content = null;

    [SerializeField]
    private ZalnoviaText m_boostName = null;

    [SerializeField]
    private ZalnoviaImage m_boostIcon = null;

    [SerializeField]
    private ZalnoviaText m_boostAmount = null;

    /// <summary>
    /// Starts at int.MaxValue as a marker for nothing seen yet, and only ever moves down to the
    /// remaining count.
    /// </summary>
    private int previousRemainingUsed = int.MaxValue;

    private bool m_didSetupBoost = false;

    private RouterSubscription raceStartListener;

    void Awake()
    {
        raceStartListener = EventRouter.Global.Subscribe(OnRaceStarted, MultiplayerEventCode.RaceStarted);

        if (Game.Race != null)
        {
            OnRaceStarted();
        }
    }

    void OnDestroy()
    {
        // Dispose stops the RaceStarted callback once this object is gone.
        if (raceStartListener != null)
        {
            raceStartListener.Dispose();
            raceStartListener = null;
        }
    }

    void OnRaceStarted()
    {
        m_didSetupBoost = false;
        previousRemainingUsed = int.MaxValue;
    }

    // Update is called once per frame
    void Update()
    {
        if (Game.Race == null)
            return;

        var car = Game.Race.Cars.GetLocalPlayerCar(m_driverIndex);
        if (car == null)
            return;

        m_content.SetActive(car.DoesHaveBoost);
        if (car.DoesHaveBoost)
        {
            var boost = car.Boost;
            int remaining = boost.RemainingUses;
            m_boostAmount.text = remaining.ToString("N0");

            // This is correct - we don't want a "previous value of 0" when the boost 
            // is first looked at before then comparing the current value to 0 and thinking
            // the boost was used.
            if (previousRemainingUsed > remaining)
            {
                // For example, the first sight of 3 uses stores 3 without firing; a later 2 fires
                // the event and stores 2; a rise to 4 leaves 2 stored.
                if (previousRemainingUsed != int.MaxValue)
                    OnBoostApplied.Invoke();
                previousRemainingUsed = remaining;
            }

            if (m_didSetupBoost == false)
            {
                InitialBoostSetup(car.BoostGuid);
            }
        }
    }

    private void InitialBoostSetup(string boostGuid)
    {
        CardManager cm = Game.CardManager;
        BoostCard boost = cm.GetBoostCard(boostGuid);

        m_boostName.text = boost.LocalisedName;
        m_boostIcon.sprite = Resources.Load<Sprite>(boost.Icon);

        m_didSetupBoost = true;
    }
}
