/*
 * Shows and edits the selected car's race strategy: driving style, whether to pit, and which tyres
 * to fit. RefreshContent seeds the local fields from the car and syncs the toggle groups to them.
 * The Set methods only change those fields, and SetPitStatus also shows or hides the tyre
 * controls. Nothing reaches the race until ClickConfirm sends both commands and returns to the
 * race screen, while ClickCancel returns without sending them.
 */
using QuaroLia;
using System;
using UnityEngine;

public class UIStrategyOverlay : ZalnoviaScreenBase
{
    [SerializeField] private ZalnoviaToggle[] m_drivingStyleToggles = null;
    [SerializeField] private ZalnoviaToggle[] m_teamOrderToggles = null;
    [SerializeField] private ZalnoviaToggle[] m_pitModeToggles = null;
    [SerializeField] private ZalnoviaToggle[] m_tyreToggles = null;
    [SerializeField] private GameObject[] m_tyreInfo = null;
    [SerializeField] private DriverWidget m_driverWidget = null;

    private ETyreType tyreType;
    private EDrivingStyle drivingStyle;
    private bool pitStatus;
    private ClientCar car;

    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);

        car = RaceManager.GetSelectedCar();

        pitStatus = car.PittingThisLap;
        drivingStyle = car.DrivingStyle;
        // When a stop is already planned, the tyres shown are the ones queued for that stop rather
        // than those fitted now, so reopening the overlay keeps the earlier choice.
        tyreType = car.PittingThisLap ? car.NextPitTyres : car.CurrentTyres;

        // select the driver this strategy card applies for
        m_driverWidget.SetDriverIndex(RaceManager.SelectedDriver);

        // toggle tyre options based on if Pit Mode is enabled
        toggleTyreOptions(pitStatus);

        // select the current driving style
        m_drivingStyleToggles[0].group.SetAllTogglesOff();
        // Toggle order is Attack, Neutral, Conserve, and any other style throws, so a new enum
        // member needs both a case here and a matching toggle.
        switch (drivingStyle)
        {
            case EDrivingStyle.Attack:
                m_drivingStyleToggles[0].isOn = true;
                break;
            case EDrivingStyle.Neutral:
                m_drivingStyleToggles[1].isOn = true;
                break;
            case EDrivingStyle.Conserve:
                m_drivingStyleToggles[2].isOn = true;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // pit, stay out, etc
        m_pitModeToggles[0].group.SetAllTogglesOff();
        // Index 0 is staying out and index 1 is pitting.
        if (pitStatus)
        {
            m_pitModeToggles[1].isOn = true;
        }
        else
        {
            m_pitModeToggles[0].isOn = true;
        }
    }

    public void SetDrivingStyle(int style)
    {
        // The int is cast through byte before the enum cast, so 256 becomes 0, and no range check
        // is made.
        drivingStyle = (EDrivingStyle)(byte)style;
    }

    public void SetTyres(int tyres)
    {
        tyreType = (ETyreType)(byte)(tyres);
    }

    public void SetPitStatus(bool pit)
    {
        pitStatus = pit;
        
        toggleTyreOptions(pitStatus);
    }

    void toggleTyreOptions(bool enable)
    {
        // tyres box
        m_tyreToggles[0].transform.parent.gameObject.SetActive(enable);
        // tyres info
        m_tyreInfo[0].transform.parent.gameObject.SetActive(enable);

        Debug.Log(tyreType + " should now be highlighted");

        // what tyre is selected
        m_tyreToggles[0].group.SetAllTogglesOff();
        switch (tyreType)
        {
            // None leaves every tyre toggle off.
            case ETyreType.None:
                break;
            case ETyreType.Soft:
                m_tyreToggles[0].isOn = true;
                break;
            case ETyreType.Hard:
                m_tyreToggles[1].isOn = true;
                break;
            case ETyreType.Wet:
                m_tyreToggles[2].isOn = true;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void ClickConfirm()
    {
        // The chosen tyre is sent only when pitting; staying out sends None in its place.
        Game.Race.CmdSetPitState(RaceManager.SelectedDriver, pitStatus ? tyreType : ETyreType.None);
        Game.Race.CmdSetDrivingStyle(RaceManager.SelectedDriver, drivingStyle);
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.RaceScreen);
    }

    public void ClickCancel()
    {
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.RaceScreen);
    }
}
