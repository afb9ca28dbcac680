/*
 * Runs the qualifying phase UI for up to four cars: the two local player cars and two rival cars,
 * cached on transition in, where rival cars may be null. Race events, together with polling in
 * Update, drive RefreshDriverUI. It shows the results panel once any tracked car has qualified,
 * and once all non-null cars have qualified it starts a one-shot coroutine. That coroutine swaps
 * to the start-race panel with ready/cancel buttons. Server countdown messages then feed a bar
 * that Update animates between whole seconds. The race's OnQualifyingFinished event moves to the
 * race screen, and subscriptions are removed on transition out.
 */
using QuaroLia;
using QuaroLia.Messages;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using System.Linq;
using ZalnoviaUI;
using System;

public class UIAutoQualifyingScreen : ZalnoviaScreenBase
    {
        [Header("UIAutoQualifyingScreen")]
        [SerializeField] private PlayerProfile m_playerProfile;
        [SerializeField] private PlayerProfile m_rivalProfile;
        [SerializeField] private UIDriverIndicator m_indicatorDriver0;
        [SerializeField] private UIDriverIndicator m_indicatorDriver1;
        [SerializeField] private ZalnoviaTextPro m_seriesName;


        /// <summary>
        /// Real-time seconds the results panel stays up before the start-race panel replaces it;
        /// WaitForSecondsRealtime ignores Time.timeScale.
        /// </summary>
        [SerializeField] private float m_delayBeforeHidingResults = 2f;
        [SerializeField] private QualifyingCameraManager m_cameraManager;

        // qualifying race start
        [Header("Race Weekend")]
        [SerializeField] private GameObject m_qualifyLapStart;

        // lap results
        [Header("Race Weekend")]
        [SerializeField] private GameObject m_raceWeekendInfo;

        // race ready
        [Header("Start Race Screen")]
        [SerializeField] private GameObject m_startRaceScreen;
        [SerializeField] private UIQualifyingDriver m_playerDriver0;
        [SerializeField] private UIQualifyingDriver m_playerDriver1;

        [SerializeField] private ZalnoviaText m_rivalIsReady;
        [SerializeField] private ZalnoviaText m_rivalIsNotReady;

        [SerializeField] private UIButtonSpawner m_readyButton;
        [SerializeField] private UIButtonSpawner m_cancelReadyButton;

        [SerializeField] private ZalnoviaImage m_countdownBar;

        [Header("Lap Results Screen")]
        // results screen ====================================
        [SerializeField] private GameObject m_resultsScreen;
        
        [SerializeField] private UIQualifyingDriver m_playerDriver0Results;
        [SerializeField] private UIQualifyingDriver m_playerDriver1Results;
        [SerializeField] private UIQualifyingDriver m_rivalDriver0Results;
        [SerializeField] private UIQualifyingDriver m_rivalDriver1Results;

        /// <summary>
        /// Cached in OnWillTransitionIn; the rival fields may be null when there is no rival, and
        /// RefreshDriverUI treats a null car as having nothing left to finish.
        /// </summary>
        private ClientCar m_playerCar0;
        private ClientCar m_playerCar1;
        private ClientCar m_rivalCar0;
        private ClientCar m_rivalCar1;

        /// <summary>
        /// One-shot guards so the results panel and DelayedShowStartRaceScreen each start once per
        /// visit; both are reset in OnWillTransitionIn.
        /// </summary>
        private bool m_isResultsScreenVisible;
        private bool m_isRaceReadyScreenVisible;
        private int m_currentDriverIndex;
        
        /// <summary>
        /// m_countdown is the local, fractional value Update drains for the bar;
        /// m_lastServerCountdown is the lowest whole second received from the server so far.
        /// </summary>
        private float m_countdown = 0;
        private int m_lastServerCountdown = 0;


        protected override void Awake()
        {
            base.Awake();

            
            // Button listeners are added once in Awake rather than per transition, so repeated
            // visits do not stack handlers.
            m_readyButton.Button.onClick.AddListener(PlayerReady);
            m_cancelReadyButton.Button.onClick.AddListener(CancelPlayerReady);

            // Stopping coroutines on disconnect keeps a pending DelayedShowStartRaceScreen from
            // swapping panels and sending CmdFinishedQualifyingAnim after the match is gone.
            m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnDisconnect, MultiplayerEventCode.DisconnectedFromMatch));
        }

        private void OnDisconnect()
        {
            StopAllCoroutines();
        }

        public override void OnWillTransitionIn()
        {
            base.OnWillTransitionIn();

            // Each of these four handlers is removed again in OnWillTransitionOut.
            Game.Race.OnCarHasFinishedLap += QualifyCallback;
            Game.Race.OnQualifyingPlayerReadyUp += TeamReady;
            Game.Race.OnQualifyFinishCountdown += QualifyingFinishCountdown;
            Game.Race.OnQualifyingFinished += EndQualification;

            m_raceWeekendInfo.SetActive(Game.SeriesList.IsRaceWeeekend);

            Series currentSeries = Game.SeriesList.CurrentSeries;
            if (currentSeries != null)
            {
                m_seriesName.text = currentSeries.m_seriesTitle;
            }

            string rivalName = m_rivalProfile.Current.UserName;
            m_rivalIsReady.text = Game.Localise(LocalisationKeys.QUALIFYING_RIVAL_READY, rivalName);
            m_rivalIsNotReady.text = Game.Localise(LocalisationKeys.QUALIFYING_RIVAL_NOT_READY, rivalName);

            // Per-visit state is reset here because the screen object is reused between visits.
            m_isResultsScreenVisible = false;
            m_currentDriverIndex = 0;
            m_isRaceReadyScreenVisible = false;

            // screens setup
            m_startRaceScreen.SetActive(false);
            m_resultsScreen.SetActive(false);
            m_cameraManager.Toggle(true);
            m_cameraManager.StartSequence();
            m_qualifyLapStart.SetActive(false);

            // The bar starts full; the ceiling makes the first accepted server count strictly
            // lower, e.g. an end countdown of 9.5 gives 10, so a count of 9 is taken and a count
            // of 10 is ignored.
            m_countdown = F1GameRules.Rules.QualificationEndCountdown;
            m_lastServerCountdown = (int)Mathf.Ceil(F1GameRules.Rules.QualificationEndCountdown);

            // Reads readiness straight from Game.Race, so it does not depend on the car fields
            // cached just below.
            UpdateButtonsState();

            m_playerCar0 = Game.Race.Cars.GetLocalPlayerCar(driverIndex:0);
            m_playerCar1 = Game.Race.Cars.GetLocalPlayerCar(driverIndex:1);

            m_rivalCar0 = Game.Race.Cars.GetRivalCar(driverIndex:0);
            m_rivalCar1 = Game.Race.Cars.GetRivalCar(driverIndex:1);

            // Runs immediately so cars that already qualified are shown without waiting for the
            // next lap event.
            RefreshDriverUI();
        }

        private void QualifyingFinishCountdown(QualifyingFinishCountdown msg)
        {
            // Only strictly decreasing counts are applied, so duplicate or late larger values are
            // dropped; m_countdown is snapped to the whole second to resync the bar.
            if(msg.Count < m_lastServerCountdown)
            {
                m_lastServerCountdown = msg.Count;
                m_readyButton.text = Game.Localise(LocalisationKeys.QUALIFYING_START_RACE_COUNTDOWN, m_lastServerCountdown);
                m_cancelReadyButton.text = Game.Localise(LocalisationKeys.QUALIFYING_START_RACE_COUNTDOWN_CANCEL, m_lastServerCountdown);
                m_countdown = m_lastServerCountdown;
            }
            
        }

        /// <summary>
        /// Both arguments are ignored; the readiness of both teams is re-read from Game.Race.
        /// </summary>
        private void TeamReady(int playerID, bool ready)
        {
            UpdateButtonsState();
        }

        public override void OnHasTransitionedIn()
        {
            base.OnHasTransitionedIn();
            // Only active indicators get a car and camera; DelayedShowStartRaceScreen deactivates
            // them once the start-race panel appears.
            if(m_indicatorDriver0.isActiveAndEnabled)
            {
                m_indicatorDriver0.SetCarToFollow(Game.Race.Cars.GetLocalPlayerCar(0));
                m_indicatorDriver0.SetCamera(m_cameraManager.Camera);
            }

            if(m_indicatorDriver1.isActiveAndEnabled)
            {
                m_indicatorDriver1.SetCarToFollow(Game.Race.Cars.GetLocalPlayerCar(1));
                m_indicatorDriver1.SetCamera(m_cameraManager.Camera);
                
            }

            ZalnoviaScreenManager.OpenOverlay(OverlayNames.TrackOverviewOverlay);
        }

        public override void OnWillTransitionOut()
        {
            base.OnWillTransitionOut();
            m_cameraManager.Toggle(false);
            ZalnoviaScreenManager.CloseOverlay(OverlayNames.TrackLoadingHeaderOverlay);

            // Game.Race may already be gone when leaving, in which case there is nothing to
            // unsubscribe.
            if(Game.Race != null)
            {
                Game.Race.OnCarHasFinishedLap -= QualifyCallback;
                Game.Race.OnQualifyingPlayerReadyUp -= TeamReady;
                Game.Race.OnQualifyFinishCountdown -= QualifyingFinishCountdown;
                Game.Race.OnQualifyingFinished -= EndQualification;
            }
        }

        private void Update()
        {
            // The lap banner turns on once the camera reaches the flying lap and stays on until
            // DelayedShowStartRaceScreen hides it.
            if(m_cameraManager.CurrentState == QualifyingCameraManager.EState.FlyingLap)
            {
                m_qualifyLapStart.SetActive(true);
            }

            if (m_isRaceReadyScreenVisible)
            {
                // The bar drains for at most one second past the last server count, e.g. after
                // count 7 it runs from 7 to just under 6 and then waits for count 6 to reset it;
                // the fill is m_countdown over the full end countdown, clamped to 0–1.
                if (m_countdown > (m_lastServerCountdown-1))
                {
                    m_countdownBar.fillAmount = Mathf.Clamp01(m_countdown / F1GameRules.Rules.QualificationEndCountdown);
                    m_countdown -= Time.deltaTime;
                }                
            }
            else
            {
                // Until the start-race panel is shown, driver results are also polled every frame,
                // not only on lap events.
                RefreshDriverUI();
            }
        }
        
        public void PlayerReady()
        {
            Game.Race.CmdPlayerSetReadyUp(true);
            UpdateButtonsState();
        }

        public void CancelPlayerReady()
        {
            // Once both teams are ready, cancelling is refused and the ready state is left as it
            // is.
            if (Game.Race.PlayerTeam.m_qualifyingReadiedUp && Game.Race.RivalTeam.m_qualifyingReadiedUp)
            {
                Debug.Log("Both players are readied up. Cancel ignored.");
                return;
            }
            Game.Race.CmdPlayerSetReadyUp(false);
            UpdateButtonsState();
        }
        
        private void UpdateButtonsState()
        {
            // Rival labels appear only when a rival car exists; with no rival in the race,
            // rivalIsReady is true, so it never reads as "not ready".
            bool hasRival = Game.Race.Cars.GetRivalCar(0) != null || Game.Race.Cars.GetRivalCar(1) != null;
            bool readiedUp = Game.Race.PlayerTeam.m_qualifyingReadiedUp;
            bool rivalIsReady = !Game.Race.HasRival || Game.Race.RivalTeam.m_qualifyingReadiedUp;
            // Ready and cancel are mutually exclusive, and driver slots are locked while the local
            // team is readied up.
            m_readyButton.gameObject.SetActive(!readiedUp);
            m_cancelReadyButton.gameObject.SetActive(readiedUp);
            m_rivalIsReady.gameObject.SetActive(hasRival && rivalIsReady);
            m_rivalIsNotReady.gameObject.SetActive(hasRival && !rivalIsReady);

            m_playerDriver0.SetInteractable(!readiedUp);
            m_playerDriver1.SetInteractable(!readiedUp);
        }

        public void EndQualification()
        {
            
            GoToScreen(ScreenNames.RaceScreen);
        }

        private void QualifyCallback(int carIndex)
        {
            // Lap events for other cars are ignored; only player or rival cars trigger a refresh.
            ClientCar car = Game.Race.Cars.GetCar(carIndex);
            
            if(car.IsPlayerOrRival)
            {
                RefreshDriverUI();
            }
        }

        private void RefreshDriverUI()
        {
            // A null car counts toward "all finished" but not toward "any finished"; if all four
            // are null, the start-race coroutine starts without the results panel ever showing.
            bool anyCarFinishesQualifying = 
                (m_playerCar0 != null && m_playerCar0.DidQualify) 
             || (m_playerCar1 != null && m_playerCar1.DidQualify) 
             || (m_rivalCar0 != null && m_rivalCar0.DidQualify) 
             || (m_rivalCar1 != null && m_rivalCar1.DidQualify);
            
            bool bothCarsFinishQualifying = 
                (m_playerCar0 == null || m_playerCar0.DidQualify) 
             && (m_playerCar1 == null || m_playerCar1.DidQualify) 
             && (m_rivalCar0 == null || m_rivalCar0.DidQualify) 
             && (m_rivalCar1 == null || m_rivalCar1.DidQualify);
            
            RefreshPlayer();
            RefreshRival();
            OrderResultsDrivers();

            if(anyCarFinishesQualifying && !m_isResultsScreenVisible)
            {
                ShowResultsScreen();
            }

            if(bothCarsFinishQualifying && !m_isRaceReadyScreenVisible)
            {
                // DelayedShowStartRaceScreen sets m_isRaceReadyScreenVisible before its first
                // yield, so the next frame's refresh does not start it again.
                StartCoroutine(DelayedShowStartRaceScreen(m_delayBeforeHidingResults));
            }
        }

        private void RefreshPlayer()
        {
            // Passing null to Show leaves a result slot empty until that car has qualified.
            m_playerDriver0Results.Show(!m_playerCar0.DidQualify ? null : m_playerCar0);
            m_playerDriver1Results.Show(!m_playerCar1.DidQualify ? null : m_playerCar1);
        }

        private void RefreshRival()
        {
            m_rivalDriver0Results.Show(m_rivalCar0 == null || !m_rivalCar0.DidQualify ? null : m_rivalCar0);
            m_rivalDriver1Results.Show(m_rivalCar1 == null || !m_rivalCar1.DidQualify ? null : m_rivalCar1);
        }

        private void OrderResultsDrivers()
        {
            var orderedCars = new List<ClientCar>()
            {
                m_playerCar0,
                m_playerCar1,
                m_rivalCar0,
                m_rivalCar1,
            };

            // Cars are sorted by ascending QualifyingRank with null cars last. Each results row
            // takes its car's position in the sorted list as its sibling index. E.g. ranks
            // player0=3, player1=1, rival0=2 and rival1 null give the order player1, rival0,
            // player0, null, so player0 gets index 2, player1 0, rival0 1 and rival1 3.
            orderedCars.Sort((a,b) => 
            {
                var rankA = a != null ? a.QualifyingRank : int.MaxValue;
                var rankB = b != null ? b.QualifyingRank : int.MaxValue;
                return rankA.CompareTo(rankB);
            });
            
            m_playerDriver0Results.transform.SetSiblingIndex(orderedCars.IndexOf(m_playerCar0));
            m_playerDriver1Results.transform.SetSiblingIndex(orderedCars.IndexOf(m_playerCar1));

            m_rivalDriver0Results.transform.SetSiblingIndex(orderedCars.IndexOf(m_rivalCar0));
            m_rivalDriver1Results.transform.SetSiblingIndex(orderedCars.IndexOf(m_rivalCar1));
        }

        private void ShowResultsScreen()
        {
            m_isResultsScreenVisible = true;
            m_resultsScreen.SetActive(true);
        }

        private IEnumerator DelayedShowStartRaceScreen(float delay)
        {
            // The flag is set before the yield so it already blocks re-entry during the delay.
            m_isRaceReadyScreenVisible = true;
  
            yield return new WaitForSecondsRealtime(delay);

            // After the delay it closes the track overlay and swaps to the start-race panel in its
            // not-ready state, with driver slots unlocked and indicators hidden. It then reports
            // the animation finished and unloads the qualifying track data.
            EventRouter.Global.RouteEvent(F1EventCode.QualifyingTyreSelection);
            ZalnoviaScreenManager.CloseOverlay(OverlayNames.TrackOverviewOverlay);

            m_qualifyLapStart.SetActive(false);

            m_resultsScreen.SetActive(false);
            m_startRaceScreen.SetActive(true);

            m_readyButton.gameObject.SetActive(true);
            m_cancelReadyButton.gameObject.SetActive(false);

            m_playerDriver0.Show(m_playerCar0);
            m_playerDriver1.Show(m_playerCar1);

            m_playerDriver0.SetInteractable(true);
            m_playerDriver1.SetInteractable(true);

            m_indicatorDriver0.gameObject.SetActive(false);
            m_indicatorDriver1.gameObject.SetActive(false);

            Game.Race.CmdFinishedQualifyingAnim();
            
			Game.Race.TrackData.UnloadQualifying();
        }
    }
