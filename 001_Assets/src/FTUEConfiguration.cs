/*
 * Configuration asset for the first-time user experience. It holds the training and easy race
 * configs, race slow-down and speed-up timing, camera and tyre thresholds, and an ordered array of
 * steps. Steps are looked up by string id, and each step stores the ids of its next and resume
 * steps rather than references, so flow is resolved by repeated id searches. A step decides from
 * elapsed time, visible UI and local flags whether it may show and whether the race should pause.
 * Show then opens its UI, adjusts the fake race, and reports a server flag and analytics; Hide
 * closes its overlay and popup.
 */
using UnityEngine;
using QuaroLia;

[CreateAssetMenu(menuName = "F1/FTUE Configuration")]
public class FTUEConfiguration : ScriptableObject
{
	public const float kDelayBeforeShowingGesture = 0.5f;

	[Header("Training Race")]
	[Tooltip("The config file for the first training race (handholdy one)")]
	[SerializeField]
	private LocalRaceConfig m_trainingRace;
	[Header("Race Slow Motion Settings")]
	[Tooltip("How long it takes to slow down the race")]
	[SerializeField]
	private float m_slowDownRaceDuration = 1;
	[Tooltip("The easing curve for slowing down the race")]
	[SerializeField]
	private AnimationCurve m_slowDownRaceCurve;
	[Tooltip("How long it takes to speed up the race")]
	[SerializeField]
	private float m_speedUpRaceDuration = 1;
	[Tooltip("The easing curve for speeding the race back up")]
	[SerializeField]
	private AnimationCurve m_speedUpRaceCurve;

	[Header("Easy Races")]
	[Tooltip("A list of easy race config files - the length of this list is also how many easy races there will be")]
	[SerializeField]
	private LocalRaceConfig[] m_easyRaces;

	[Header("Steps")]
	[Tooltip("The actual FTUE steps")]
	[SerializeField]
	private FTUEStepConfig[] m_steps;
	[Tooltip("Number of laps in the FTUE practice race")]
	[SerializeField]
	private int m_practiceRaceLaps = 3;
	[Tooltip("Rotation (in degrees) needed by the player to advance to the next step")]
	[SerializeField]
	private float m_cameraRotationRequired = 45;
	[Tooltip("Zoom amount (in Unity units) needed by the player to advance to the next step")]
	[SerializeField]
	private float m_cameraZoomRequired = 50;
	[Tooltip("When tyre wear goes below this level, the appropriate FTUE step will show")]
	[SerializeField]
	[Range(0, 1)]
	private float m_tyreConditionPitStopTrigger = 0.5f;

	public LocalRaceConfig TrainingRaceConfig
	{
		get
		{
			return m_trainingRace;
		}
	}
	
	public LocalRaceConfig[] EasyRaceConfigs
	{
		get
		{
			return m_easyRaces;
		}
	}

	public int FTUEPracticeRaceLaps
	{
		get
		{
			return m_practiceRaceLaps;
		}
	}

	public float TyreConditionPitStopTrigger
	{
		get
		{
			return m_tyreConditionPitStopTrigger;
		}
	}

	public float CameraRotationRequired
	{
		get
		{
			return m_cameraRotationRequired;
		}
	}
	
	public float CameraZoomRequired
	{
		get
		{
			return m_cameraZoomRequired;
		}
	}

	public float SlowDownRaceDuration
	{
		get
		{
			return m_slowDownRaceDuration;
		}
	}

	public AnimationCurve SlowDownRaceCurve
	{
		get
		{
			return m_slowDownRaceCurve;
		}
	}

	public float SpeedUpRaceDuration
	{
		get
		{
			return m_speedUpRaceDuration;
		}
	}

	public AnimationCurve SpeedUpRaceCurve
	{
		get
		{
			return m_speedUpRaceCurve;
		}
	}

	/// <summary>
	/// A null array counts as zero easy races rather than throwing.
	/// </summary>
	public int NumberOfEasyRaces
	{
		get
		{
			return EasyRaceConfigs == null ? 0 : EasyRaceConfigs.Length;
		}
	}

	/// <summary>
	/// Both ends need a non-empty m_steps. Because the lookup goes through GetStep, a duplicated id
	/// yields the earliest step with that id, which may not be this array element.
	/// </summary>
	public FTUEStepConfig GetFirstStep ()
	{
		return GetStep(m_steps[0].Id);
	}

	public FTUEStepConfig GetLastStep ()
	{
		return GetStep(m_steps[m_steps.Length - 1].Id);
	}

	/// <summary>
	/// Compares the id only, so any step sharing the first element's id also counts as first.
	/// </summary>
	public bool IsFirstStep (string stepId)
	{
		return m_steps[0].Id == stepId;
	}

	public bool IsLastStep (string stepId)
	{
		return m_steps[m_steps.Length - 1].Id == stepId;
	}

	/// <summary>
	/// A linear search that returns the earliest match, or null when no step has that id.
	/// </summary>
	public FTUEStepConfig GetStep (string id)
	{
		foreach (FTUEStepConfig step in m_steps)
		{
			if (step.Id == id)
				return step;
		}

		return null;
	}

	/// <summary>
	/// Falls back to the first step when stepId is unknown or its resume id matches no step. For
	/// example, a step whose resume value is left empty resumes at the first step, unless some step
	/// has an empty id.
	/// </summary>
	public FTUEStepConfig GetStepResumePoint (string stepId)
	{
		FTUEStepConfig thisStep = GetStep(stepId);
		FTUEStepConfig resumeStep = null;

		if (thisStep != null)
		{
			resumeStep = GetStep(thisStep.ResumeStepId);
		}

		if (resumeStep == null)
		{
			resumeStep = GetFirstStep();
		}

		return resumeStep;
	}

	/// <summary>
	/// Ids come out in array order, with duplicates kept.
	/// </summary>
	public string[] GetStepIds ()
	{
		string[] ids = new string[m_steps.Length];
		
		for (int i = 0; i < m_steps.Length; i ++)
		{
			ids[i] = m_steps[i].Id;
		}

		return ids;
	}
}

/// <summary>
/// Wraps a step id string in its own serializable class, defaulting to empty.
/// </summary>
[System.Serializable]
public class FTUEStepConfigId
{
	public string Value = string.Empty;
}

/// <summary>
/// One step's inspector data, plus the readiness, pause and show/hide logic, which reads global
/// game state.
/// </summary>
[System.Serializable]
public class FTUEStepConfig
{
	[SerializeField]
	private string m_id = string.Empty;
	[Tooltip("If quit during this step, which step should it fall back to when restarting")]
	[SerializeField]
	private FTUEStepConfigId m_resumeStep;
	[Tooltip("Which step to continue to")]
	[SerializeField]
	private FTUEStepConfigId m_nextStep;

	[Tooltip("Automatically open a screen when this step is reached")]
	[SerializeField]
	private ScreenNamesClass m_openScreen;
	[Tooltip("Automatically show an overlay when this step is reached")]
	[SerializeField]
	private OverlayNamesClass m_openOverlay;
	[Tooltip("Automatically open a popup when this step is reached")]
	[SerializeField]
	private PopupNamesClass m_openPopup;

	[Tooltip("Wait for this screen to be visible to show this step")]
	[SerializeField]
	private ScreenNamesClass m_shownOnScreen;
	[Tooltip("Wait for this overlay to be visible to show this step")]
	[SerializeField]
	private OverlayNamesClass m_shownOnOverlay;
	[Tooltip("Wait for this popup to be visible to show this step")]
	[SerializeField]
	private PopupNamesClass m_shownOnPopup;

	[Tooltip("Delay in seconds before showing this step")]
	[SerializeField]
	private float m_delay;
	[Tooltip("Should the race pause when this step is shown")]
	[SerializeField]
	private bool m_pauseRace;
	[Tooltip("If true, the FTUE will not auto-advance once last text is tapped")]
	[SerializeField]
	private bool m_userHasActionToPerform;
	[Tooltip("What event, when fired, unblocks this step")]
	[SerializeField]
	private MultiplayerEventCode m_unblockEvent = MultiplayerEventCode.None;

	[Tooltip("Block input to everything except this part of the screen")]
	[SerializeField]
	private string m_inputBlockerUITag;
	[Tooltip("Should the input blocker also darken the screen?")]
	[SerializeField]
	private bool m_darkenInputBlocker;
	[Tooltip("Which (if any) UI indicator graphics to use")]
	[SerializeField]
	private EFTUEGestureType m_uiGesture;
	[Tooltip("How (if at all) show the FTUE character")]
	[SerializeField]
	private EFTUECharacterType m_uiCharacter;
	[Tooltip("Which (if any) local flag to set - for special behaviours")]
	[SerializeField]
	private EFTUELocalFlag m_localFTUEFlag;
	[Tooltip("Which HUD widget to show at this point (only applies to practice race)")]
	[SerializeField]
	private UIRaceScreen.EWidgetType m_hudWidgetToShow;
	[Tooltip("Texts to show in the main FTUE text box")]
	[SerializeField]
	private LocalisationKeysClass[] m_texts;
	/// <summary>
	/// Used only as the Y of UIAnchor, with X fixed at 0.5; the inspector limits it to 0 through 1.
	/// </summary>
	[Tooltip("If quit during this step, which step should it fall back to when restarting")]
	[Range(0, 1)]
	[SerializeField]
	private float m_textViewportY = .5f;

	[Tooltip("Should this step set a server flag to save progression")]
	[SerializeField]
	private bool m_setServerFlag;
	[Tooltip("Name of the server flag to set - this should be setup on the server side first!")]
	[SerializeField]
	private string m_serverFlagName;
	[Tooltip("The state of the above server flag")]
	[SerializeField]
	private EFTUEFlagState m_serverFlagState;

	[Tooltip("The Analytics event name to report")]
	[SerializeField]
	private string m_analyticsEvent;
	[Tooltip("The Analytics step index to report")]
	[SerializeField]
	private int m_analyticsIndex;

	public string Id { get { return m_id; } }
	/// <summary>
	/// Next and resume both return the wrapped id string, not a step; callers resolve it through
	/// GetStep.
	/// </summary>
	public string NextStepId
	{
		get
		{
			return m_nextStep.Value;
		}
	}
	public string ResumeStepId
	{
		get
		{
			return m_resumeStep.Value;
		}
	}
	public bool PauseRace
	{
		get
		{
			return m_pauseRace;
		}
	}
	public float Delay
	{
		get
		{
			return m_delay;
		}
	}
	public bool UserHasActionToPerform
	{
		get
		{
			return m_userHasActionToPerform;
		}
	}
	public MultiplayerEventCode UnblockEvent
	{
		get
		{
			return m_unblockEvent;
		}
	}
	public string InputBlockerUITag
	{
		get
		{
			return m_inputBlockerUITag;
		}
	}
	public bool InputBlockerDarken
	{
		get
		{
			return m_darkenInputBlocker;
		}
	}
	public EFTUEGestureType UIGesture
	{
		get
		{
			return m_uiGesture;
		}
	}
	public EFTUELocalFlag LocalFlag
	{
		get
		{
			return m_localFTUEFlag;
		}
	}
	public EFTUECharacterType CharacterType
	{
		get
		{
			return m_uiCharacter;
		}
	}
	public LocalisationKeysClass[] Texts
	{
		get
		{
			return m_texts;
		}
	}
	public Vector2 UIAnchor
	{
		get
		{
			return new Vector2(0.5f, m_textViewportY);
		}
	}
	public ScreenNamesClass ScreenToShow
	{
		get
		{
			return m_openScreen;
		}
	}
	public OverlayNamesClass OverlayToShow
	{
		get
		{
			return m_openOverlay;
		}
	}
	public PopupNamesClass PopupToShow
	{
		get
		{
			return m_openPopup;
		}
	}
	public ScreenNamesClass ScreenToShowOn
	{
		get
		{
			return m_shownOnScreen;
		}
	}
	public OverlayNamesClass OverlayToShowOn
	{
		get
		{
			return m_shownOnOverlay;
		}
	}
	public PopupNamesClass PopupToShowOn
	{
		get
		{
			return m_shownOnPopup;
		}
	}

	/// <summary>
	/// When PauseRace is set, pausing starts two seconds before Delay. With Delay 5, a timer of 3
	/// pauses and 2.9 does not; with Delay below 2, any non-negative timer pauses. The tyre-wear
	/// flag overrides all of this, ignoring PauseRace and the timer.
	/// </summary>
	public bool ShouldPauseRace (float timer = 0)
	{
		bool pauseRace = PauseRace && timer >= Delay - 2;

		if (LocalFlag == EFTUELocalFlag.WaitForTyreWear)
		{
			pauseRace = IsTyreWornOut();
		}

		return pauseRace;
	}

	/// <summary>
	/// Every check must pass, and once one fails the later checks are skipped. For example, with
	/// Delay 2 a timer of 1.5 fails at once. Each screen, overlay or popup wait also requires that
	/// GestureController is not waiting for screens, and the tyre and matchmaking flags add their
	/// own condition.
	/// </summary>
	public bool IsReadyToShow (float timer = 0)
	{
		bool isReady = true;

		if (isReady && timer < Delay)
		{
			isReady = false;
		}

		if (isReady && ScreenToShowOn.Value != ScreenNames.None)
		{
			isReady = isReady && Game.ScreenManager.CurrentScreen.ScreenName == ScreenToShowOn.Value && !GestureController.WaitingForScreens;
		}

		if (isReady && OverlayToShowOn.Value != OverlayNames.None)
		{
			isReady = isReady && Game.ScreenManager.IsOverlayOpen(OverlayToShowOn.Value) && !GestureController.WaitingForScreens;
		}

		if (isReady && PopupToShowOn.Value != PopupNames.None)
		{
			isReady = isReady && Game.ScreenManager.IsPopupOpen(PopupToShowOn.Value) && !GestureController.WaitingForScreens;
		}

		if (LocalFlag == EFTUELocalFlag.WaitForTyreWear)
		{
			isReady = isReady && IsTyreWornOut();
		}

		if (LocalFlag == EFTUELocalFlag.Matchmaking)
		{
			isReady = isReady && UIMatchmakingScreen.FoundMatch;
		}

		return isReady;
	}

	/// <summary>
	/// With no active race this returns true, so tyre-gated checks pass outside a race; within a
	/// race, a missing local player car reads as not worn. For example, a trigger of 0.5 and a
	/// condition of 0.48 return true.
	/// </summary>
	private bool IsTyreWornOut ()
	{
		if (Game.Race != null)
		{
			ClientCar playerCar = Game.Race.Cars.GetLocalPlayerCar(1);

			return playerCar != null && playerCar.TyreCondition <= Game.FTUE.TyreConditionPitStopTrigger;
		}

		return true;
	}

	/// <summary>
	/// Each opener fires only when its target is set and not already showing, so repeated calls do
	/// not reopen UI. The server flag and analytics, when configured, are sent on every call.
	/// </summary>
	public void Show ()
	{
		if (ScreenToShow.Value != ScreenNames.None && Game.ScreenManager.CurrentScreen.Source != ScreenToShow.Value)
		{
			ZalnoviaScreenManager.GoToScreen(ScreenToShow.Value);
		}

		if (OverlayToShow.Value != OverlayNames.None && !Game.ScreenManager.IsOverlayOpen(OverlayToShow.Value))
		{
			ZalnoviaScreenManager.OpenOverlay(OverlayToShow.Value);
		}

		if (PopupToShow.Value != PopupNames.None && !Game.ScreenManager.IsPopupOpen(PopupToShow.Value))
		{
			ZalnoviaScreenManager.OpenPopup(PopupToShow.Value);
		}

		// RaceSetup holds the fake race at its countdown with speed 0. RaceStarted sets the mode
		// to None and then to RaceCountdown, opens the countdown overlay, resumes the FTUE cameras
		// and restores speed 1.
		if (Game.Race != null)
		{
			if (LocalFlag == EFTUELocalFlag.RaceSetup)
			{
				FakeServer.Race.ChangeMode(QuaroLia.RaceMode.RaceCountdown);
				FakeServer.Race.SetSpeed(0);
			}
			else if (LocalFlag == EFTUELocalFlag.RaceStarted)
			{
				FakeServer.Race.ChangeMode(QuaroLia.RaceMode.None);
				FakeServer.Race.ChangeMode(QuaroLia.RaceMode.RaceCountdown);
				ZalnoviaScreenManager.OpenOverlay(OverlayNames.CountdownOverlay);
				Game.Race.Track.CameraController.FTUEResumeCameras();
				FakeServer.Race.SetSpeed(1f);
			}
		}

		if (m_setServerFlag)
		{
			BackendAPI.SetFTUERaceFlag(m_serverFlagName, m_serverFlagState);
		}

		if (!string.IsNullOrEmpty(m_analyticsEvent))
		{
			ZalnoviaSingleton<AnalyticsCollector>.Get.FTUEStep(m_analyticsIndex, m_analyticsEvent);
		}
	}

	/// <summary>
	/// Routes ToggleHUDWidget with the widget type and true as a two-element payload; NONE sends
	/// nothing.
	/// </summary>
	public void ShowHUDWidget ()
	{
		if (m_hudWidgetToShow != UIRaceScreen.EWidgetType.NONE)
		{
			EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.ToggleHUDWidget, (object)new object[] { m_hudWidgetToShow, true });
		}
	}

	/// <summary>
	/// Hiding first turns on this step's HUD widget. Only the overlay and popup are closed, so a
	/// screen opened by Show stays in place.
	/// </summary>
	public void Hide ()
	{
		ShowHUDWidget();

		if (OverlayToShow.Value != OverlayNames.None)
		{
			ZalnoviaScreenManager.CloseOverlay(OverlayToShow.Value);
		}

		if (PopupToShow.Value != PopupNames.None)
		{
			ZalnoviaScreenManager.ClosePopup(PopupToShow.Value);
		}
	}
}
