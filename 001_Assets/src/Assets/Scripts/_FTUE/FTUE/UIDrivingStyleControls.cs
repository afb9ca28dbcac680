using UnityEngine;
using UnityEngine.UI;

// This component should remain disabled at edit time, as the behaviour relies on an active session reference.
[RequireComponent(typeof(ToggleGroup))]
public class UIDrivingStyleControls : MonoBehaviour
{
    /// <summary>
    /// Very important design decision: this component refers to a particular driver. It may be that in the future we would use the
    /// same SessionControls object for two screens (displaying different drivers' information). This decision was made for performance
    /// reasons.
    /// 
    /// Important to remember: this control exists across the driver driving styles, so the index refers to requests from a;; local players.
    /// Not always 0.
    /// </summary>
    [SerializeField]
    private int m_driverIndex;

    [SerializeField]
    private ZalnoviaButton m_overtake;

    private ZalnoviaAnimatedUI m_animator;
    /// <summary>
    /// Every per-frame update and every input is ignored outside the Race mode.
    /// </summary>
    private bool Usable
    {
        get { return Game.RaceMode == QuaroLia.RaceMode.Race; }
    }

    private void Awake()
    {
        // The animator must be on this same GameObject. A missing one causes a null reference in
        // Update.
        m_animator = GetComponent<ZalnoviaAnimatedUI>();
    }

    private void Update()
    {
        if (!Usable)
        {
            return;
        }

        // Overtaking is blocked while the safety car is on track.
        bool overtakingSelectable = !Game.Race.IsSafetyCarOnTrack;

        UpdateToggles();

        // Writes only when the state flips, so the SafetyCar animator bool is not set again every
        // frame.
        if (m_overtake.interactable != overtakingSelectable)
        {
            m_overtake.interactable = overtakingSelectable;
            m_animator.SetBool("SafetyCar", !overtakingSelectable);
        }
    }

    private void UpdateToggles()
    {
        if (!Usable)
        {
            return;
        }

        // The index selects which local player's car to read. It can be non-zero.
        var localPlayerCar = Game.Race.Cars.GetLocalPlayerCar(m_driverIndex);
        // No car for this index means there is nothing to reflect yet, so the toggles keep their
        // last state.
        if (localPlayerCar == null)
        {
            return;
        }

        // Set toggle animator bool.
        var drivingStyle = localPlayerCar.DrivingStyle;
        // Exactly one of the three bools is true for any of the three styles. Any other style
        // value leaves all three false.
        m_animator.SetBool("High", drivingStyle == QuaroLia.EDrivingStyle.Attack);
        m_animator.SetBool("Normal", drivingStyle == QuaroLia.EDrivingStyle.Neutral);
        m_animator.SetBool("Low", drivingStyle == QuaroLia.EDrivingStyle.Conserve);
    }

    public void SetDrivingStyle_Attack()
    {
        UpdateDrivingStyle(QuaroLia.EDrivingStyle.Attack);
    }

    public void SetDrivingStyle_Neutral()
    {
        UpdateDrivingStyle(QuaroLia.EDrivingStyle.Neutral);
    }

    public void SetDrivingStyle_Conserve()
    {
        UpdateDrivingStyle(QuaroLia.EDrivingStyle.Conserve);
    }

    private void UpdateDrivingStyle(QuaroLia.EDrivingStyle style)
    {
        // The tutorial gate is checked first, so speed changes stay locked while it disallows
        // them, even during a race.
        if (!Game.FTUE.CanChangeSpeed)
        {
            return;
        }

        if (!Usable)
        {
            return;
        }

        // Ignore input if the vehicle has retired.
        var car = Game.Race.Cars.GetLocalPlayerCar(m_driverIndex);
        // Retired or finished cars keep their last style.
        if (car == null || car.Retired || car.FinishedRace)
        {
            return;
        }

        // The command is applied first, then the same driver index and style are routed as a
        // global event.
        Game.Race.CmdSetDrivingStyle(m_driverIndex, style);
        EventRouter.Global.RouteEvent(MultiplayerEventCode.ChangeDrivingStyle, m_driverIndex, style);
    }
}
