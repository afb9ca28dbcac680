/*
 * Runs a step-by-step first-time tutorial from an FTUEConfiguration. Init picks the default or
 * A/B-group config and creates the flag dictionaries. SetFlagsFromServer stores the server's race
 * flags and, on boot, Resume picks a resume step from the saved step id. LoadStep records a step
 * in the save, ShowCurrentStep shows its UI and input blocking and subscribes to its unblock
 * event, and Next hides it and loads the following step or finishes. Update runs a per-step timer,
 * eases the fake-server race speed into and out of pauses, shows steps once ready, and auto-skips
 * empty steps. Local flags collected from shown or passed steps gate camera, pit, driver and back
 * actions through the Can and Should properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FTUEManager : MonoBehaviour
{
	/// <summary>
	/// Pairs an A/B group with the config used for its users; Init takes the first match.
	/// </summary>
	[Serializable]
	private class FTUEConfigTestGroup
	{
		public ScreenResource.ABGroup   Group;
		public FTUEConfiguration        Config;
	}

	public bool IsFirstTimeUser { get; protected set; }

	/// <summary>
	/// Server flag names: IsOnEasyRace1 and IsOnEasyRace2 read them, and Skip marks both completed.
	/// </summary>
	public const string kEasyRace1FlagName = "EasyRace1Reward";
	public const string kEasyRace2FlagName = "EasyRace2Reward";

	[SerializeField]
	private FTUEConfiguration   m_defaultConfig;

	[SerializeField]
	private FTUEUI              m_UIPrefab;

	[Header("A/B Testing")]
	[SerializeField]
	private FTUEConfigTestGroup[]
								m_abConfigs;

	[Header("Debug Starting Step")]
	[SerializeField]
	private FTUEStepConfigId    m_debugStartStepId;

	/// <summary>
	/// Null until Init runs; the properties that read it return false or zero while it is null.
	/// </summary>
	private FTUEConfiguration   m_config;
	/// <summary>
	/// Cleared on each show and set one frame after the step's text finishes; camera interaction
	/// waits for it.
	/// </summary>
	private bool                m_isStepFullyShown = false;

	public string               CurrentStepId { get; protected set; }
	public bool					IsStepVisible { get; protected set; }
	
	/// <summary>
	/// Invoked on each Next after the current step is hidden and before the next one loads.
	/// </summary>
	public System.Action        OnAdvancedStep;

	private FTUEStepConfig      m_currentStep;
	private FTUEUI              m_ftueUIInstance;

	/// <summary>
	/// Seconds since the current step loaded; reset in LoadStep and passed to IsReadyToShow and
	/// ShouldPauseRace.
	/// </summary>
	private float               m_stepTimer         = 0f;
	/// <summary>
	/// Camera zoom and yaw recorded at step load, used as the baselines for how far the player has
	/// moved the camera.
	/// </summary>
	private float				m_startingZoom;
	private float				m_startingRotation;
	private RouterSubscription	m_eventSubscription;
	
	/// <summary>
	/// Values are only ever set to true and HasFlag checks key presence alone; keys are never
	/// removed except when Init creates a new dictionary.
	/// </summary>
	private Dictionary<EFTUELocalFlag, bool>    m_localFTUEFlags;
	private Dictionary<string, EFTUEFlagState>  m_serverFlags;

	/// <summary>
	/// Speed multiplier sent to the fake-server race every frame; the change timer measures
	/// progress along the slow-down or speed-up curve.
	/// </summary>
	private float               m_raceSpeed         = 1f;
	private float               m_raceSpeedChangeTimer;
	private bool                m_isRaceStopping    = false;
	private bool                m_isAnimatingRaceSpeed;

	public int                  NumberOfEasyRaces       { get { return 2; } } 
	public int                  FTUEPracticeRaceLaps    { get { return m_config ? m_config.FTUEPracticeRaceLaps : 0; } }
	public float                TyreConditionPitStopTrigger { get { return m_config ? m_config.TyreConditionPitStopTrigger : 0; } }

	public bool					CanRotateRaceCamera	{ get { return CanInteractWithCamera && HasFlag(EFTUELocalFlag.AllowCameraRotate); } }
	public bool 				CanZoomRaceCamera	{ get { return CanInteractWithCamera && HasFlag(EFTUELocalFlag.AllowCameraZoom); } }
	public bool 				CanToggleRaceCamera	{ get { return CanInteractWithCamera && HasFlag(EFTUELocalFlag.AllowCameraToggle); } }
	public bool 				CanSwitchDrivers	{ get { return HasFlag(EFTUELocalFlag.AllowChangingDrivers); } }
	public bool					CanPit				{ get { return HasFlag(EFTUELocalFlag.AllowPitStops); } }
	public bool					CanCnacelPit		{ get { return HasFlag(EFTUELocalFlag.AllowCancelingPitStops); } }
	public bool 				CanChangeSpeed		{ get { return HasFlag(EFTUELocalFlag.AllowChangingDriverSpeed); } }
	public bool 				ShouldScrollToNewDrivers	{ get { return IsCurrentStepFlagged(EFTUELocalFlag.FocusOnNewDrivers); } }
	public bool 				ShouldFocusOnSeries2		{ get { return IsCurrentStepFlagged(EFTUELocalFlag.FocusOnSeries2); } }
	public bool 				ShouldFreezeMatchmaking		{ get { return IsCurrentStepFlagged(EFTUELocalFlag.Matchmaking); } }
	public bool 				CanUseBackAction	{ get { return HasFlag(EFTUELocalFlag.AllowBackAction); } }
	/// <summary>
	/// True during the tutorial until the WaitForCrateToUnlock step has been shown; ShowCurrentStep
	/// raises CurrencyChanged at that point so displays refresh.
	/// </summary>
	public bool 				ShouldFakeNoCurrencies	{ get { return IsFTUEInProgress && !HasFlag(EFTUELocalFlag.WaitForCrateToUnlock); } }
	public bool 				CanOpenFreeCrate	{ get { return HasFlag(EFTUELocalFlag.AllowBackAction); } }
	public bool 				IsOnEasyRace		{ get { return IsOnEasyRace1 || IsOnEasyRace2; } }
	/// <summary>
	/// A race counts as not done until the server reports Completed or a higher state, so both read
	/// true before any server flags arrive.
	/// </summary>
	public bool 				IsOnEasyRace1		{ get { return !IsServerRaceComplete(kEasyRace1FlagName); } }
	public bool 				IsOnEasyRace2		{ get { return !IsServerRaceComplete(kEasyRace2FlagName); } }
	/// <summary>
	/// Gives 0 while race 1 is incomplete, 1 when only race 2 remains, and -1 when both are done.
	/// </summary>
	public int 					EasyRaceIndex		{ get { return IsOnEasyRace1 ? 0 : (IsOnEasyRace2 ? 1 : -1); } }

	/// <summary>
	/// The tutorial counts as in progress while the saved step id is not the config's last step,
	/// which FinishFTUE writes.
	/// </summary>
	public bool IsFTUEInProgress
	{
		get
		{
			if (m_config == null)
			{
				return false;
			}

			string stepId = EllaRiaManager<Save>.Current.m_currentFTUEStep;
			return !m_config.IsLastStep(stepId);
		}
	}

	/// <summary>
	/// True until the BackFromTrainingRace flag is collected, either by showing that step or by
	/// resuming past it.
	/// </summary>
	public bool IsFTUEInPracticeRace
	{
		get
		{
			return !HasFlag(EFTUELocalFlag.BackFromTrainingRace);
		}
	}

	/// <summary>
	/// Outside a visible tutorial step the camera is free. During one, it is allowed only once the
	/// step is fully shown and the step is itself a camera step. The Can properties also require
	/// their own flag, so CanZoomRaceCamera during a rotate step needs the zoom flag from an
	/// earlier step.
	/// </summary>
	private bool CanInteractWithCamera
	{
		get
		{
			if (IsFTUEInProgress && IsStepVisible)
			{
				return
					m_isStepFullyShown &&
					(IsCurrentStepFlagged(EFTUELocalFlag.AllowCameraZoom) ||
					 IsCurrentStepFlagged(EFTUELocalFlag.AllowCameraRotate) ||
					 IsCurrentStepFlagged(EFTUELocalFlag.AllowCameraToggle));
			}
			return true;
		}
	}

	public void Init()
	{
		m_localFTUEFlags = new Dictionary<EFTUELocalFlag, bool>();
		m_serverFlags = new Dictionary<string, EFTUEFlagState>();
        m_config = m_defaultConfig;
		// Falls back to m_defaultConfig when no group matches; a matching group with no Config
		// leaves m_config null and logs the error below.
		if (m_abConfigs != null && m_abConfigs.Length > 0)
		{
		    foreach (var testGroup in m_abConfigs)
            {
            	if (testGroup.Group == ZalnoviaScreenManager.ABTestingGroup)
            	{
            	    m_config = testGroup.Config;
            	    Log($"Loaded custom config for test group {testGroup.Group}: {m_config.name}");
            	    break;
            	}
            }
		}

		if (m_config == null)
		{
			LogError("No config asset found for FTUE!");
		}
	}

	public void SetFlagsFromServer(IDictionary<string, object> responseData)
	{
		SetFlagsFromServer(new ResponseHelper(responseData), false);
	}

	public void SetFlagsFromServer(ResponseHelper response, bool isFromBoot)
	{
		var ftueResponse = new ResponseHelper(response.GetDictionary("ftueProgress"));
		if (ftueResponse != null && ftueResponse.ContainsKey("ftueFlags"))
		{
			var ftueFlags = ftueResponse.GetDictionary("ftueFlags");
			if (ftueFlags != null)
			{
				// Clearing happens only when ftueFlags is present, so responses without it keep
				// the earlier flags.
				m_serverFlags.Clear();
				foreach (var flag in ftueFlags)
				{
					string name = flag.Key;
					// The double cast requires each value to arrive boxed as a long; any other
					// boxed type throws when unboxed.
					int state = (int) (long) flag.Value;
					m_serverFlags[name] = (EFTUEFlagState) state;
				}
			}
		}

		// Only the boot path resumes the tutorial; the dictionary overload passes false.
		if (isFromBoot)
		{
			Resume();
		}
	}

	public void Resume()
	{
		if (m_config == null)
		{
			return;
		}

		string stepId = EllaRiaManager<Save>.Current.m_currentFTUEStep;
		string resumeStepId = m_config.GetFirstStep().Id;

		// A debug start step overrides the saved id; an empty id then falls back to the first
		// step, and the config maps the result to a resume point that may be an earlier step.
		if (!string.IsNullOrEmpty(m_debugStartStepId.Value))
		{
			LogWarning($"Debug FTUE step: {m_debugStartStepId.Value}");
			stepId = m_debugStartStepId.Value;
		}

		if (string.IsNullOrEmpty(stepId))
		{
			stepId = m_config.GetFirstStep().Id;
		}

		if (!string.IsNullOrEmpty(stepId))
		{
			resumeStepId = m_config.GetStepResumePoint(stepId).Id;
		}

		// IsFirstTimeUser is only ever set true, and only when resuming lands on the first step.
		if (m_config.IsFirstStep(resumeStepId))
		{
			IsFirstTimeUser = true;
		}

		Log("Get step resume point: [" + stepId + "] => [" + resumeStepId + "]");

		ResumeFromStep(resumeStepId);
	}

	private void Log(string message)
	{
		// Prefixes a rich-text tag so tutorial messages stand out in the log.
		message = $"<b><color=#85144b>[FTUE]</color></b> {message}";
		ZalnoviaCore.Log(message);
	}

	private void LogWarning(string message)
	{
		message = $"<b><color=#85144b>[FTUE]</color></b> {message}";
		ZalnoviaCore.LogWarning(message);
	}

	private void LogError(string message)
	{
		message = $"<b><color=#85144b>[FTUE]</color></b> {message}";
		ZalnoviaCore.LogError(message);
	}

	/// <summary>
	/// Only clears the saved step, so the next Resume starts from the first step; the current
	/// in-memory step and flags are untouched.
	/// </summary>
	public void Restart()
	{
		EllaRiaManager<Save>.Current.m_currentFTUEStep = string.Empty;
		SaveManager.Save();
	}

	/// <summary>
	/// Jumps to the last step locally, then tells the backend that the starter cards are claimed
	/// and both easy races are complete, records analytics and routes to the home screen.
	/// </summary>
	public void Skip()
	{
		FinishFTUE();
		BackendAPI.ClaimFTUEStarterCards();
		BackendAPI.SetFTUERaceFlag(kEasyRace1FlagName, EFTUEFlagState.Completed);
		BackendAPI.SetFTUERaceFlag(kEasyRace2FlagName, EFTUEFlagState.Completed);
		ZalnoviaSingleton<AnalyticsCollector>.Get.SkipFTUE();
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.HomeScreen);
	}

	public void Next()
	{
		HideCurrentStep();

		if (OnAdvancedStep != null)
		{
			OnAdvancedStep();
		}

		// A step must be loaded, since its NextStepId is read; an empty id ends the tutorial.
		string nextStepId = m_currentStep.NextStepId;
		if (string.IsNullOrEmpty(nextStepId))
		{
			Log("Next Step - no next step found, done?");
			FinishFTUE();
		}
		else
		{
			LoadStep(nextStepId);
		}
	}

	public void CreateTrainingMatch()
	{
		Log("CreateTrainingMatch");

		Game.MatchMaking.CreateFTUEMatch(m_config.TrainingRaceConfig);
	}

	public void CreateEasyMatch(int raceIndex)
	{
		Log("CreateEasyMatch");

		// raceIndex is used directly as an array index, so EasyRaceIndex's -1 must not be passed.
		Game.MatchMaking.CreateEasyMatch(m_config.EasyRaceConfigs[raceIndex]);
	}

	public void Hide()
	{
		HideCurrentStep();
	}

	private void Update()
	{
		if (m_config == null || m_currentStep == null)
		{
			return;
		}

		// While offline the fake race is held at speed 0 and the step timer does not advance.
		if (!Game.IsOnline)
		{
			if (FakeServer.Race != null)
			{
				FakeServer.Race.SetSpeed(0f);
			}
			return;
		}

		m_stepTimer += Time.deltaTime;

		UpdateRace();

		if (!IsStepVisible)
		{
			if (m_currentStep.IsReadyToShow(m_stepTimer))
			{
				ShowCurrentStep();
			}
		}
		else
		{
            // Auto-skips only a visible step with no text and no user action, and only when the
            // next step exists, is ready at time 0 and is not the last step.
            if (!m_currentStep.UserHasActionToPerform &&
                m_currentStep.Texts.Length == 0)
            {
                // skip step
                FTUEStepConfig nextStep = m_config.GetStep(m_currentStep.NextStepId);
                if (nextStep != null &&
                    nextStep.IsReadyToShow(0) &&
                    !m_config.IsLastStep(nextStep.Id))
                {
                    Log($"Auto skipping step {m_currentStep.Id}");
                    Next();
                }
            }
		}
	}

	private void UpdateRace()
	{
		if (FakeServer.Race == null)
		{
			return;
		}

		// When the step's pause state flips, the speed animation restarts from the start of the
		// slow-down or speed-up curve.
		bool shouldBeStopping = m_currentStep.ShouldPauseRace(m_stepTimer);
		if (m_isRaceStopping != shouldBeStopping)
		{
			m_isAnimatingRaceSpeed = true;
			m_isRaceStopping = shouldBeStopping;
			m_raceSpeedChangeTimer = 0;
		}

		if (m_isAnimatingRaceSpeed)
		{
			AnimationCurve curve = m_isRaceStopping ? m_config.SlowDownRaceCurve : m_config.SpeedUpRaceCurve;
			float duration = m_isRaceStopping ? m_config.SlowDownRaceDuration : m_config.SpeedUpRaceDuration;

			// Steps with no delay jump straight to the curve's end value; otherwise, with a
			// 2-second duration and 0.5 seconds elapsed, the curve is evaluated at 0.25.
			if (m_currentStep.Delay <= 0)
			{
				m_raceSpeedChangeTimer = duration;
			}

			if (m_raceSpeedChangeTimer >= duration)
			{
				m_raceSpeedChangeTimer = duration;
				m_isAnimatingRaceSpeed = false;
			}

			m_raceSpeed = curve.Evaluate(m_raceSpeedChangeTimer / duration);
			m_raceSpeedChangeTimer += Time.deltaTime;
		}

		FakeServer.Race.SetSpeed(m_raceSpeed);
		
		if (IsStepVisible)
		{
			if (IsCurrentStepFlagged(EFTUELocalFlag.AllowCameraZoom))
			{
				float zoomDelta = Mathf.Abs(RaceManager.CameraController.TouchCamera.CurrentZoom - m_startingZoom);
				// The event is raised every frame while the zoom stays past the threshold, not
				// just once.
				if (zoomDelta >= m_config.CameraZoomRequired)
				{
					EventRouter.Global.RouteEvent(MultiplayerEventCode.PlayerZoomedCamera);
				}
			}

			if (IsCurrentStepFlagged(EFTUELocalFlag.AllowCameraRotate))
			{
				// Folds the yaw change into the shortest angle from 0 to 180: a start of 10 and
				// current 350 give 340, which becomes 20.
				float yawDelta = Mathf.Abs(RaceManager.CameraController.TouchCamera.CurrentYaw - m_startingRotation) % 360;
				if (yawDelta > 180)
				{
					yawDelta = 360 - yawDelta;
				}
				if (yawDelta >= m_config.CameraRotationRequired)
				{
					EventRouter.Global.RouteEvent(MultiplayerEventCode.PlayerRotatedCamera);
				}
			}
		}
	}

	/// <summary>
	/// Flags from every earlier step are set first; if the resume point is the last step, no step
	/// is loaded and Update stays idle.
	/// </summary>
	private void ResumeFromStep(string stepId)
	{
		SetFlagsForStep(stepId);

		if (!m_config.IsLastStep(stepId))
		{
			LoadStep(stepId);
		}
	}

	/// <summary>
	/// Walks step ids in config order and marks each earlier step's LocalFlag until stepId is
	/// reached. The step itself is not marked, since ShowCurrentStep does that. An id not in the
	/// list marks every step.
	/// </summary>
	private void SetFlagsForStep(string stepId)
	{
		string[] stepIds = m_config.GetStepIds();
		for (int i = 0; i < stepIds.Length; i++)
		{
			string currentStepId = stepIds[i];
			if (currentStepId == stepId)
			{
				break;
			}

			FTUEStepConfig currentStep = m_config.GetStep(currentStepId);
			m_localFTUEFlags[currentStep.LocalFlag] = true;
		}
	}

	private bool HasFlag(EFTUELocalFlag flag)
	{
		return m_localFTUEFlags != null && m_localFTUEFlags.ContainsKey(flag);
	}

	private bool IsCurrentStepFlagged(EFTUELocalFlag flag)
	{
		return m_currentStep != null && m_currentStep.LocalFlag == flag;
	}

	private bool IsServerRaceComplete(string flagName)
	{
		if (m_serverFlags != null && m_serverFlags.ContainsKey(flagName) && m_serverFlags[flagName] >= EFTUEFlagState.Completed)
		{
			return true;
		}
		return false;
	}

	private void LoadStep(string stepId)
	{
		// The timer, current step and visibility are reset before the null check, so an unknown id
		// leaves no current step and Update stops driving the tutorial.
		FTUEStepConfig newStep = m_config.GetStep(stepId);

		m_stepTimer = 0f;
		m_currentStep = newStep;
		IsStepVisible = false;

		if (m_currentStep == null)
		{
			return;
		}

		CurrentStepId = stepId;
		// Stored in the save data but not saved to storage here; a later SaveManager.Save call
		// persists it.
		EllaRiaManager<Save>.Current.m_currentFTUEStep = stepId;

		Log($"LoadStep({stepId}): {newStep.Id}");

		// Set up camera
		if (IsCurrentStepFlagged(EFTUELocalFlag.AllowCameraZoom))
		{
			m_startingZoom = RaceManager.CameraController.TouchCamera.CurrentZoom;
		}
		if (IsCurrentStepFlagged(EFTUELocalFlag.AllowCameraRotate))
		{
			m_startingRotation = RaceManager.CameraController.TouchCamera.CurrentYaw;
		}

		// set up player profile
		if (IsCurrentStepFlagged(EFTUELocalFlag.BackFromTrainingRace))
		{
			VerifyPlayerProfileBeforeOpeningCrate();
		}
		if (IsCurrentStepFlagged(EFTUELocalFlag.CrateOpened))
		{
			VerifyPlayerProfileAfterOpeningCrate();
		}

		// Steps already ready at time zero show immediately; otherwise Update shows them later.
		if (m_currentStep.IsReadyToShow(m_stepTimer))
		{
			ShowCurrentStep();
		}
	}

	/// <summary>
	/// Has three outcomes. Text or an input blocker shows the UI. A step that only waits for an
	/// event becomes visible with no UI. Anything else counts as finished at once and advances
	/// through Next.
	/// </summary>
	private void ShowCurrentStep()
	{
		Log($"ShowCurrentStep({m_currentStep.Id})");

		m_currentStep.Show();

		bool shouldBlockInput = !string.IsNullOrEmpty(m_currentStep.InputBlockerUITag) || m_currentStep.InputBlockerDarken;
		bool hasText = m_currentStep.Texts != null && m_currentStep.Texts.Length > 0;
		bool needToWaitForUser = m_currentStep.UserHasActionToPerform && m_currentStep.UnblockEvent != MultiplayerEventCode.None;

		m_isStepFullyShown = false;
		// The flag is set at show time, so HasFlag includes the current step from now on.
		m_localFTUEFlags[m_currentStep.LocalFlag] = true;

		if (m_currentStep.LocalFlag == EFTUELocalFlag.WaitForCrateToUnlock)
		{
			EventRouter.Global.RouteEvent(F1EventCode.CurrencyChanged);
		}

		// The UI is created once, kept across scene loads, and registers its finished-showing
		// listener only once.
		if (m_ftueUIInstance == null)
		{
			m_ftueUIInstance = Instantiate(m_UIPrefab);
			DontDestroyOnLoad(m_ftueUIInstance.gameObject);
			m_ftueUIInstance.FTUEDialog.m_OnFinishedShowing.AddListener(OnTextFinishedShowing);
		}

		m_ftueUIInstance.InputBlocker.gameObject.SetActive(shouldBlockInput);

		if (needToWaitForUser)
		{
			// Held in a single field and disposed in OnUnblockingEventFired.
			m_eventSubscription = EventRouter.Global.Subscribe(OnUnblockingEventFired, m_currentStep.UnblockEvent);
		}

		if (hasText || shouldBlockInput)
		{
			m_ftueUIInstance.Show(m_currentStep);
			if (Game.Race != null)
			{
				ZalnoviaScreenManager.ClosePopup(PopupNames.RankingPopup);
			}
			IsStepVisible = true;
		}
		else if (needToWaitForUser)
		{
			IsStepVisible = true;
		}
		else
		{
			IsStepVisible = true;
			OnTextFinishedShowing();
			Next();
		}
	}

	private void OnTextFinishedShowing()
	{
		if (m_currentStep != null)
		{
			m_currentStep.ShowHUDWidget();
			m_ftueUIInstance.DelayedShowGesture();
			StartCoroutine(MarkStepAsFullyShown());
		}
	}

	private IEnumerator MarkStepAsFullyShown()
	{
		// Waits one frame, so the step counts as fully shown on the frame after its text finishes.
		yield return null;
		m_isStepFullyShown = true;
	}

	private void HideCurrentStep()
	{
		if (m_currentStep == null)
		{
			return;
		}

		Log($"HideCurrentStep({m_currentStep.Id})");

		m_currentStep.Hide();
		
		if (m_ftueUIInstance != null)
		{
			m_ftueUIInstance.Hide();
		}
	}

	private void OnUnblockingEventFired(Enum enumvalue, object payload)
	{
		// Disposing first makes the unblock event advance the tutorial only once per subscription.
		m_eventSubscription.Dispose();

		if (m_currentStep == null)
		{
			return;
		}

		Next();

		// If the new step waits for a crate unlock and the crate in slot 0 is already unlocked,
		// that step's new subscription is dropped and it is skipped at once.
		if (IsCurrentStepFlagged(EFTUELocalFlag.WaitForCrateToUnlock))
		{
			CrateRecord record = ZalnoviaSingleton<CrateManager>.Get.GetCrateRecordInSlot(0);
			if (record != null && record.Unlocked)
			{
				m_eventSubscription.Dispose();
				Next();
			}
		}
	}

	/// <summary>
	/// Restores normal race speed, hides the UI and sets the flags of all steps before the last.
	/// Clearing the current step stops Update. The last step id is then saved, which makes
	/// IsFTUEInProgress false.
	/// </summary>
	private void FinishFTUE()
	{
		if (m_config == null)
		{
			return;
		}

		string lastStepId = m_config.GetLastStep().Id;

		if (FakeServer.Race != null)
		{
			FakeServer.Race.SetSpeed(1);
		}

		if (m_ftueUIInstance != null)
		{
			m_ftueUIInstance.Hide();
		}

		SetFlagsForStep(lastStepId);
		m_currentStep = null;

		EllaRiaManager<Save>.Current.m_currentFTUEStep = lastStepId;
		SaveManager.Save();
	}

	/// <summary>
	/// Before the crate step a tutorial crate is added; both checks then re-equip default cards and
	/// the tutorial drivers.
	/// </summary>
	public void VerifyPlayerProfileBeforeOpeningCrate()
	{
		ZalnoviaSingleton<CrateManager>.Get.AddFTUECrate();
		EquipDefaultCards();
		EquipTestDrivers();
	}

	private void VerifyPlayerProfileAfterOpeningCrate()
	{
		EquipDefaultCards();
		EquipTestDrivers();
	}

	public void EquipDefaultCards()
	{
		var cardManager = Game.CardManager;
		var defaults = Game.CardManager.GetDefaults();
		// Skips the last two defaults: with six entries, indexes 0 to 3 are handled. A card with
		// no copies gets one added before it is equipped.
		for (int i = 0; i < defaults.Length - 2; i++)
		{
			string cardShortName = defaults[i];
			var defaultCard = Game.CardManager.GetComponentCard(cardShortName, 1);

			if (cardManager.GetCardRecordAmount(cardShortName) == 0)
			{
				cardManager.AddCardsToRecord(cardShortName, 1);
			}

			Game.PlayeLoadout.SetEquippedComponent(defaultCard);
		}
	}

	private void EquipTestDrivers()
	{
		// Both driver slots are replaced with the tutorial loadout's drivers whatever was equipped
		// before.
		DriverCard driver1 = Game.SeriesList.FTUEPlayerLoadout.Driver1;
		DriverCard driver2 = Game.SeriesList.FTUEPlayerLoadout.Driver2;

		Game.PlayeLoadout.Driver1 = driver1;
		Game.PlayeLoadout.Driver2 = driver2;
	}
}
