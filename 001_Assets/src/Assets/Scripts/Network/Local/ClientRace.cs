/*
 * Keeps the client's picture of a race in step with messages from the game server, and sends the
 * local player's commands back to it. HandleNetworkMessage reads each incoming UDPMessageBase by
 * payload type and passes it to a private rpc handler. The handlers update the ClientCarManager
 * cars, the race mode, lap and sector timing and the weather, then play commentary and raise the
 * public callbacks. The Cmd methods change local car state and send a message through the
 * INetworkingClient given to Connect. The expected order is: construction, Connect, OnTrackLoaded
 * to spawn the cars, then qualifying results, countdown, race start, server ticks and finish. A
 * ServerTick can also move the mode to Race if the start message never arrived.
 */
using ExtensionMethods;
using QuaroLia;
using QuaroLia.Messages;
using Zalnovia.Core.UDP;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuaroLia
{
    // Handles receiving information from server
    public class ClientRace : IClientNetworkReceiver, IDisposable
    {
        // Client-side callbacks
        public Action<ServerTick> OnServerTick { get; set; }
        public Action<int> OnCarHasFinishedLap { get; set; }
        public Action<ClientCar> OnCarHasBrokenDown { get; set; }
        public Action<ClientCar> OnCarRanOutOfFuel { get; set; }
        public Action<ClientCar> OnCarRemovedFromTrack { get; set; }
        public Action<ClientCar, ETyreType, ETyreType> OnCarStartChangingTyres { get; set; }
        public Action<ClientCar, ETyreType, ETyreType> OnCarChangedTyres { get; set; }
        public Action<ClientCar, EDrivingStyle, EDrivingStyle> OnCarChangedDrivingStyle { get; set; }
        public Action<int, float> OnCarHasFinishedSector { get; set; }
        public Action OnRankingsUpdated { get; set; }
        public Action<WeatherType> OnWeatherChanged { get; set; }
        public Action<ECommentId, string[]> OnCommentaryTriggered { get; set; }
        /// <summary>
        /// Declared as a Func returning bool, but no shown code in this class invokes it.
        /// </summary>
        public Func<EFeedbackId, int, bool> OnFeedbackTriggered { get; set; }
        public Action OnQualifyingStarted { get; set; }
        public Action<int, bool> OnQualifyingPlayerReadyUp { get; set; }
        public Action<QualifyingFinishCountdown> OnQualifyFinishCountdown { get; set; }
        public Action OnQualifyingFinished { get; set; }
        public Action<int> OnRaceCountDown { get; set; }
        public Action OnRaceStarted { get; set; }
        public Action OnRaceFinished { get; set; }
        // Properties
        public int PlayerTeamIndex { get; private set; }
        public int RivalTeamIndex { get; private set; }
        public int LapCount { get; private set; }
        /// <summary>
        /// Highest lap number reached by any car, raised in sectorFinishCommentary; it drives
        /// lap-start and final-lap commentary and IsFinalLap.
        /// </summary>
        public int HighestLap { get; private set; }
        public F1TrackData TrackData { get; private set; }
        public ClientCarManager Cars { get; private set; }
        public ClientTrack Track { get; private set; }
        public int NumWeatherChanges { get; private set; }
        public float TrackWetness { get; private set; }
        public int Temperature { get; private set; } // degrees C

        public RaceMode ServerMode { get; private set; }    // Given by server, used for animations when client is behind
        public GameRules Rules { get; private set; }
        public bool OpponentIsBot { get; private set; }

        public RaceResult RaceResult { get; private set; }

        public WeatherType QualifyingWeather { get; private set; }
        public byte QualifyingTemperature { get; private set; }

        /// <summary>
        /// Set by Connect; Dispose and SendNetworkedMessage use it without a null check, so Connect
        /// must come first.
        /// </summary>
        private INetworkingClient m_networking;
        /// <summary>
        /// RaceTime at which the latest weather update arrived; the base for TimeInCurrentWeather
        /// and TimeToNextWeatherNormalized.
        /// </summary>
        private float m_lastWeatherChangeTime;
        /// <summary>
        /// The RaceReady message from the constructor, kept until OnTrackLoaded uses its Teams to
        /// spawn cars.
        /// </summary>
        private RaceReady m_raceSetupInfo;
        private RaceMode m_raceMode;    // Whatever mode we're in now
        /// <summary>
        /// Number of upcoming non-retried messages that HandleNetworkMessage will still drop to
        /// simulate packet loss.
        /// </summary>
        private int packetLossGap;
        /// <summary>
        /// Stays null until the first ScheduleWeatherChange message; until then the weather getters
        /// fall back to Sunny, the Temperature property, or zero.
        /// </summary>
        private WeatherUpdate m_latestWeatherUpdate;
        /// <summary>
        /// Best time seen so far for each of the three sectors, indexed 0 to 2; a value of zero
        /// means no time has been recorded yet.
        /// </summary>
        private float[] bestSectorTimes = new float[3];
        protected bool m_rainWarning;
        protected bool m_hasRained;
        private bool m_wasSafetyCarOnTrack;
        /// <summary>
        /// Snapshot of every car's RaceRank, indexed by car index, taken each tick before ranks are
        /// recomputed, so OvertakeCommentary can compare old and new positions.
        /// </summary>
        private List<int> m_oldRaceRanks = new List<int>();
        protected int m_firstLapCompleteLocalPlayer, m_firstLapCompleteRemotePlayer;

        public RaceMode RaceMode
        {
            get { return m_raceMode; }
            set
            {
                Debug.Log("Client Race - Changing mode to: " + value);
                m_raceMode = value;
            }
        }

        /// <summary>
        /// True once the leading car has started the last lap, for example HighestLap 10 with
        /// LapCount 10.
        /// </summary>
        public bool IsFinalLap { get { return HighestLap == LapCount; } }

        public float TimeInCurrentWeather
        {
            get { return RaceTime - m_lastWeatherChangeTime; }
        }

        public float TimeToNextWeather
        {
            get
            {
                if (m_latestWeatherUpdate == null)
                    return 0f;
                return m_latestWeatherUpdate.NextChangeTime - RaceTime;
            }
        }

        /// <summary>
        /// Fraction of the current weather window that has passed. Example: last change at 100,
        /// next change at 160, RaceTime 130 gives 30 / 60 = 0.5.
        /// </summary>
        public float TimeToNextWeatherNormalized
        {
            get
            {
                if (m_latestWeatherUpdate == null)
                    return 0f;
                float i = RaceTime - m_lastWeatherChangeTime;
                float i2 = m_latestWeatherUpdate.NextChangeTime - m_lastWeatherChangeTime;
                return i / i2;
            }
        }

        public AITrackWetness AITrackWetness
        {
            get { return Weather.WetnessToEnum(TrackWetness); }
        }

        public WeatherType CurrentWeather()
        {
            return GetWeather(0);
        }

        /// <summary>
        /// Index 0 is the current weather and higher indices step further into the forecast; any
        /// index past the end of the forecast returns Sunny.
        /// </summary>
        public WeatherType GetWeather(int weatherIndex = 0)
        {
            if (m_latestWeatherUpdate == null || weatherIndex >= m_latestWeatherUpdate.Forecast.Length)
                return WeatherType.Sunny;

            return m_latestWeatherUpdate.Forecast[weatherIndex];
        }

        /// <summary>
        /// Unlike GetWeather, an index past the end is clamped to the last forecast entry. Example:
        /// with 3 entries, index 5 reads entry 2.
        /// </summary>
        public int GetTemperature(int weatherIndex = 0)
        {
            if (m_latestWeatherUpdate == null)
                return Temperature;

            if (weatherIndex >= m_latestWeatherUpdate.TemperatureForecast.Length)
                weatherIndex = m_latestWeatherUpdate.TemperatureForecast.Length - 1;

            return m_latestWeatherUpdate.TemperatureForecast[weatherIndex];
        }

        public bool IsRaining
        {
            get
            {
                WeatherType weather = CurrentWeather();
                return weather == WeatherType.LightRain || weather == WeatherType.HeavyRain;
            }
        }

        /// <summary>
        /// True if any entry in the forecast, including the current one at index 0, is light or
        /// heavy rain.
        /// </summary>
        public bool IsRainForecast
        {
            get
            {
                if (m_latestWeatherUpdate == null)
                    return false;

                WeatherType[] forecast = m_latestWeatherUpdate.Forecast;
                for (int i = 0; i < forecast.Length; i++)
                {
                    WeatherType weather = forecast[i];
                    if (weather == WeatherType.LightRain || weather == WeatherType.HeavyRain)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Only counts during the Race mode; in that mode the safety car is on track whenever it is
        /// not in the pit lane.
        /// </summary>
        public bool IsSafetyCarOnTrack
        {
            get { return RaceMode == RaceMode.Race && !Cars.GetSafetyCar().InPitLane; }
        }

        public TeamInfo PlayerTeam
        {
            get { return Cars.GetTeam(PlayerTeamIndex); }
        }

        public TeamInfo RivalTeam
        {
            get
            {
                // A negative rival index means there is no rival team, and HasRival becomes false.
                if (RivalTeamIndex < 0)
                    return null;
                return Cars.GetTeam(RivalTeamIndex);
            }
        }

        public bool HasRival
        {
            get { return RivalTeam != null; }
        }

        public float RaceTime { get; private set; }
        List<RouterSubscription> m_eventSubscriptions = new List<RouterSubscription>();

        /// <summary>
        /// Starts in RaceMode.None with an empty car manager; the cars only exist after
        /// OnTrackLoaded. Subscribes to the global driver-feedback accept and ignore events.
        /// </summary>
        public ClientRace(GameRules rules, RaceReady msg, global::F1TrackData trackData)
        {
            RaceMode = RaceMode.None;
            Rules = rules;
            m_raceSetupInfo = msg;
            PlayerTeamIndex = msg.PlayerTeamIndex;
            RivalTeamIndex = msg.RivalTeamIndex;
            OpponentIsBot = false;
            TrackData = trackData;
            LapCount = msg.LapCount;
            Cars = new ClientCarManager();

            m_eventSubscriptions.Add(global::EventRouter.Global.Subscribe(OnIgnoreDriverFeedback, MultiplayerEventCode.IgnoreDriverFeedback));
            m_eventSubscriptions.Add(global::EventRouter.Global.Subscribe(OnAcceptDriverFeedback, MultiplayerEventCode.AcceptDriverFeedback));
        }

        /// <summary>
        /// Returns timing, weather and safety car tracking to their start values and resets every
        /// car, but keeps the cars, teams, lap count and race mode; ServerMode is set to Race.
        /// </summary>
        public void Reset()
        {
            HighestLap = 0;
            RaceTime = 0f;
            bestSectorTimes = new float[3];
            NumWeatherChanges = 0;
            TrackWetness = 0f;
            Temperature = 0;
            ServerMode = RaceMode.Race;

            m_lastWeatherChangeTime = 0f;
            m_wasSafetyCarOnTrack = false;

            foreach (ClientCar car in Cars)
            {
                car.Reset();
            }
        }

        /// <summary>
        /// Clears the stored subscription list and stops the networking client.
        /// </summary>
        public void Dispose()
        {
            m_eventSubscriptions.Clear();
            m_networking.Stop();
            Debug.Log("Stopped UDP client");
        }

        public void Connect(INetworkingClient server)
        {
            m_networking = server;
        }

        public void PlayerReadyForQualifying()
        {
            SendNetworkedMessage(new QualifyingPlayerLoaded());
        }

        private void SendNetworkedMessage(UDPMessageBase request)
        {
            Debug.LogFormat("<color=#ff00ff>[Client]</color> {0}", (F1MessageTypes)request.GetMessagePayloadType());

            m_networking.SendMessageToServer(request);
        }

        public void HandleNetworkMessage(UDPMessageBase request)
        {
            // Only messages that are not retried can be dropped here, so retried messages always
            // pass. While a gap is open, each such message is discarded and the counter
            // decremented.
            if (!request.ShouldRetry())
            {
                if (packetLossGap > 0)
                {
                    packetLossGap--;
                    return;
                }
                else if (global::Game.FakeServer != null
                    && global::Game.FakeServer.ChanceOfPacketLossGap > 0f
                    && UnityEngine.Random.Range(0f, 1f) < global::Game.FakeServer.ChanceOfPacketLossGap)
                {
                    packetLossGap = global::Game.FakeServer.PacketLossGapLength;
                }
            }

            var messageType = (F1MessageTypes)request.GetMessagePayloadType();

            // Retried messages are logged, except acks and sector finishes, which arrive often.
            if (request.ShouldRetry() && messageType != F1MessageTypes.AckMessage && messageType != F1MessageTypes.CarHasFinishedSector)
            {
                Debug.LogFormat("<color=#ffff00>[Server]</color> {0}", (F1MessageTypes)request.GetMessagePayloadType());
            }

            try
            {
                switch (messageType)
                {
                    case F1MessageTypes.PlayerSwappedForBot:
                        OpponentIsBot = true;
                        break;
                    case F1MessageTypes.QualifyingResults:
                        rpcQualifyingResults((QualifyingResults)request);
                        break;
                    case F1MessageTypes.QualifyingFinishCountdown:
                        rpcQualifyingCountdown((QualifyingFinishCountdown)request);
                        break;
                    case F1MessageTypes.RaceCountdown:
                        rpcRaceCountdown((RaceCountDown)request);
                        break;
                    case F1MessageTypes.RaceStarted:
                        rpcRaceStarted();
                        break;
                    case F1MessageTypes.ServerTick:
                        rpcServerTick((ServerTick)request);
                        break;
                    case F1MessageTypes.TyresChangeStart:
                        rpcTyresChangeStart((TyresChangeStart)request);
                        break;
                    case F1MessageTypes.TyresChanged:
                        rpcTyresChanged((TyresChanged)request);
                        break;
                    case F1MessageTypes.CarHasFinishedSector:
                        rpcCarHasFinishedSector((CarFinishedSector)request);
                        break;
                    case F1MessageTypes.CarRemoved:
                        rpcCarRemovedFromTrack((CarRemoved)request);
                        break;
                    case F1MessageTypes.CarBrokenDown:
                        rpcCarCrashed((CarBrokenDown)request);
                        break;
                    case F1MessageTypes.ComponentBrokenDown:
                        rpcComponentBrokenDown((ComponentBrokenDown)request);
                        break;
                    case F1MessageTypes.CarOutOfFuel:
                        rpcCarOutOfFuel((CarOutOfFuel)request);
                        break;
                    case F1MessageTypes.RaceFinished:
                        rpcRaceFinished((RaceFinished)request);
                        break;
                    case F1MessageTypes.ScheduleWeatherChange:
                        rpcScheduleWeatherChange((WeatherUpdate)request);
                        break;
                    case F1MessageTypes.DrivingStyleChanged:
                        rpcDrivingStyleChanged((DrivingStyleChanged)request);
                        break;
                }
            }
            catch (InvalidCastException e)
            {
                Debug.LogErrorFormat("Couldn't cast message to correct type: {0} to {1}", request.GetMessagePayloadType(),
                    request.GetType());
                Debug.LogError(e.Message);
            }
        }

        public bool IsPlayerTeam(TeamInfo teamInfo)
        {
            return teamInfo.Index == PlayerTeamIndex;
        }

        public bool IsRivalTeam(TeamInfo teamInfo)
        {
            return teamInfo.Index == RivalTeamIndex;
        }

        /// <summary>
        /// Cars are only spawned when the manager is empty, so a second load of the track leaves
        /// the existing cars in place. Cars are registered, teams are set up, and then the mode
        /// moves to Matchmaking.
        /// </summary>
        public void OnTrackLoaded(ClientTrack track)
        {
            // Double Load Prevention
            if (Cars.Count() > 0)
            {
                return;
            }

            Track = track;

            global::ClientCar[] carArr = Track.SpawnCarsOnClient(m_raceSetupInfo.Teams, Rules, PlayerTeamIndex, RivalTeamIndex);
            foreach (global::ClientCar car in carArr)
            {
                Cars.RegisterCar(car);
            }
            Cars.SetUpTeams();
            RaceMode = RaceMode.Matchmaking;

            Debug.Log("ClientRace cars set up");
        }

        /// <summary>
        /// Drives the FakeServer directly: an identity grid is set, so car i starts at position i
        /// (four cars give 0,1,2,3). It then starts the countdown at speed 0 and plays a camera
        /// focus shot.
        /// </summary>
        public void FTUEStartRace()
        {
            // Local player is in first position
            var gridPositions = new int[FakeServer.Race.Cars.NumCars];
            for (int i = 0; i < gridPositions.Length; i++)
            {
                gridPositions[i] = i;
            }
            FakeServer.Race.OverrideGridPositions(gridPositions);

            FakeServer.Race.ChangeMode(RaceMode.RaceCountdown);
            FakeServer.Race.SetSpeed(0f);
            Game.Race.Track.CameraController.FTUEFocusShot();
        }

        /// <summary>
        /// Lower rank is better. Compares the best-placed local car with the best-placed rival car;
        /// 99 marks a side with no cars. Example: local ranks 3 and 5, rival ranks 2 and 6, gives 3
        /// &lt; 2, so false.
        /// </summary>
        public bool IsLocalPlayerLeadingRemotePlayer()
        {
            int bestLocalRank = 99;
            int bestRivalRank = 99;
            for (int i = Cars.NumCars - 1; i >= 0; i--)
            {
                var car = Cars.GetCar(i);
                if (car.IsLocalPlayer)
                    bestLocalRank = Mathf.Min(bestLocalRank, car.RaceRank);
                else if (car.IsRival)
                    bestRivalRank = Mathf.Min(bestRivalRank, car.RaceRank);
            }
            return bestLocalRank < bestRivalRank;
        }

        /// <summary>
        /// Runs after the qualifying animation. It fixes the qualifying ranks, finishes qualifying
        /// for every non-safety car and moves to QualifyingEndCountdown. It marks the player team
        /// ready locally before telling the server.
        /// </summary>
        public void CmdFinishedQualifyingAnim()
        {
            Debug.Log("Reporting end of qualifying anim");
            Cars.UpdateQualifyRanks();
            CarSprite.ShowAll(false);

            foreach (ClientCar car in Cars)
            {
                if (!car.IsSafetyCar)
                    car.FinishQualifying();
            }

            ZalnoviaSingleton<AnalyticsCollector>.Get.QualifyingComplete();

            RaceMode = RaceMode.QualifyingEndCountdown;
            Cars.GetTeam(PlayerTeamIndex).m_readyToStartQualifyingCountdown = true;
            SendNetworkedMessage(new QualifyingPlayerFinishedAnim());
        }

        /// <summary>
        /// The local team flag is set first, so the UI reflects the choice before the server
        /// answers.
        /// </summary>
        public void CmdPlayerSetReadyUp(bool ready)
        {
            Cars.GetTeam(PlayerTeamIndex).m_qualifyingReadiedUp = ready;
            SendNetworkedMessage(new QualifyingPlayerReadyUp(ready));
        }

        public void CmdSetStartingTyres(int driverIndex, ETyreType tyreType)
        {
            // None is rejected because a car has to start on some tyre.
            if (tyreType == ETyreType.None)
            {
                Debug.LogError("Trying to set starting tyres to none");
                return;
            }
            // The local car is updated at once, before the server confirms; the driver index is
            // sent as a byte.
            global::ClientCar car = Cars.GetLocalPlayerCar(driverIndex);
            car.CurrentTyres = tyreType;
            SendNetworkedMessage(new SetStartingTyres((byte)driverIndex, tyreType));
        }

        /// <summary>
        /// Passing ETyreType.None cancels a planned stop: PittingThisLap becomes false and
        /// NextPitTyres becomes None.
        /// </summary>
        public void CmdSetPitState(int driverIndex, ETyreType tyreType)
        {
            SendNetworkedMessage(new SetPitState(driverIndex, tyreType));
            var car = Cars.GetLocalPlayerCar(driverIndex);
            car.NextPitTyres = tyreType;
            car.PittingThisLap = tyreType != ETyreType.None;
        }

        public void CmdSetDrivingStyle(int driverIndex, EDrivingStyle style)
        {
            SendNetworkedMessage(new SetDrivingStyle(driverIndex, style));
            var car = Cars.GetLocalPlayerCar(driverIndex);
            car.SetDrivingStyle(style);
        }

        // Boosts
        public void CmdSetBoost(int driverIndex, string boostGuid)
        {
            var car = Cars.GetLocalPlayerCar(driverIndex);

            // A null or empty guid removes the boost: Guid.Empty is sent and the car's boost is
            // cleared.
            if (string.IsNullOrEmpty(boostGuid))
            {
                SendNetworkedMessage(new SetBoost(driverIndex, Guid.Empty));
                car.Boost = null;
                return;
            }

            var manager = Game.CardManager;

            var data = manager.GetBoostModifiersData(boostGuid);

            // The card record count is copied onto the boost data so the car knows how many the
            // player owns.
            if (data != null)
            {
                int numOwned = manager.GetCardRecordAmount(boostGuid);
                data.Owned = numOwned;
            }

            car.Boost = data;
            ZalnoviaSingleton<AnalyticsCollector>.Get.BoostEquipped(boostGuid);

            // new Guid throws FormatException if car.BoostGuid is not a well-formed guid string.
            SendNetworkedMessage(new SetBoost(driverIndex, new Guid(car.BoostGuid)));
        }

        /// <summary>
        /// The result is set to RivalWon locally before the server is told, so it holds even if no
        /// RaceFinished arrives.
        /// </summary>
        public void CmdForfeitRace()
        {
            RaceResult = RaceResult.RivalWon;
            SendNetworkedMessage(new ForfeitRace());
        }

        /// <summary>
        /// Lowering LapCount to the current HighestLap makes IsFinalLap true at once on the client.
        /// </summary>
        public void CmdDebugMakeThisFinalLap()
        {
            LapCount = HighestLap;
            HighestLap = HighestLap;
            SendNetworkedMessage(new DebugMakeThisFinalLap());
        }

        /// <summary>
        /// DebugEndMatch carries the index of the team that should win; CmdDebugLoseMatch sends the
        /// rival's index instead.
        /// </summary>
        public void CmdDebugWinMatch()
        {
            SendNetworkedMessage(new DebugEndMatch(PlayerTeamIndex));
        }

        public void CmdDebugLoseMatch()
        {
            SendNetworkedMessage(new DebugEndMatch(RivalTeamIndex));
        }

        /// <summary>
        /// Converts the team and driver pair into the car index the server message needs.
        /// </summary>
        public void CmdDebugCarBreakdown(int teamIndex, int driverIndex)
        {
            var car = Game.Race.Cars.GetCar(teamIndex, driverIndex);
            SendNetworkedMessage(new DebugCarBreakdown(car.CarIndex));
        }

        /// <summary>
        /// LapTimes is indexed by car index. For local cars, AltTyreRuns holds two runs per driver
        /// at driverIndex*2 and driverIndex*2+1; for example, driver 1 uses entries 2 and 3.
        /// Afterwards the mode becomes Qualifying and every non-safety car starts qualifying.
        /// </summary>
        private void rpcQualifyingResults(QualifyingResults msg)
        {
            var debugString = "Client received qualifying results";
            this.QualifyingWeather = msg.Weather;
            this.QualifyingTemperature = msg.Temperature;

            for (int i = 0; i < msg.LapTimes.Length; i++)
            {
                debugString += Environment.NewLine + msg.LapTimes[i].ToLapTimeString();
                var car = Cars.GetCar(i);
                car.SetQualifyingTime(msg.LapTimes[i]);

                if (car.IsLocalPlayer)
                {
                    int driverIndex = car.DriverIndex; // Not the same as CarIndex
                    var altRun = msg.AltTyreRuns[driverIndex * 2];
                    car.AddQualifyingRun(altRun.Tyres, altRun.Time);

                    debugString += string.Format(" ({0}, {1})", altRun.Tyres, altRun.Time.ToLapTimeString());

                    var altRun2 = msg.AltTyreRuns[driverIndex * 2 + 1];
                    car.AddQualifyingRun(altRun2.Tyres, altRun2.Time);

                    debugString += string.Format(" ({0}, {1})", altRun2.Tyres, altRun2.Time.ToLapTimeString());
                }

            }

            Debug.Log(debugString);

            this.RaceMode = RaceMode.Qualifying;
            foreach (var car in Cars)
            {
                if (!car.IsSafetyCar)
                    car.StartQualifying();
            }
            Cars.UpdateQualifyRanks();

            CarSprite.ShowAll(false);
            OnQualifyingStarted?.Invoke();
        }

        private void rpcQualifyingCountdown(QualifyingFinishCountdown msg)
        {
            // Check whether the rival has readied up.
            if(this.HasRival)
            {
                var RivalTeamInfo = Cars.GetTeam(this.RivalTeam.Index);
                if(msg.RivalReady != RivalTeamInfo.m_qualifyingReadiedUp)
                {
                    RivalTeamInfo.m_qualifyingReadiedUp = true;
                    OnQualifyingPlayerReadyUp?.Invoke(RivalTeamIndex, true);
                }
            }

            // A count of zero or less is not passed on to the countdown callback.
            if(msg.Count > 0)
            {
                OnQualifyFinishCountdown?.Invoke(msg);
            }
        }

        private void rpcRaceCountdown(RaceCountDown request)
        {
            // The first countdown message that arrives while in qualifying ends qualifying; the
            // mode then changes, so OnQualifyingFinished fires once.
            if (RaceMode == RaceMode.Qualifying || RaceMode == RaceMode.QualifyingEndCountdown)
            {
                OnQualifyingFinished?.Invoke();

                RaceMode = RaceMode.RaceCountdown;
            }
            // A count of zero tells RaceManager the countdown is done, before the callback sees
            // the same count.
            if (request.Count == 0)
                RaceManager.OnCountdownComplete();
            OnRaceCountDown?.Invoke(request.Count);
        }

        private void rpcRaceStarted()
        {
            RaceMode = RaceMode.Race;
            Game.Commentary.StartRace();
            OnRaceStarted?.Invoke();

            foreach (global::ClientCar car in Cars)
            {
                car.RaceStarted();
            }
        }

        /// <summary>
        /// Stops race audio if a RaceManager exists and increments the saved count of finished
        /// races. Any winner index other than the player's team counts as a rival win.
        /// </summary>
        private void rpcRaceFinished(RaceFinished request)
        {
            if (RaceManager.HasInstance)
            {
                RaceManager.Instance.StopRaceAudio();
            }
            RaceMode = RaceMode.Finished;

            global::EventRouter.Global.RouteEvent(global::MultiplayerEventCode.RaceFinished);

            global::EllaRiaManager<global::Save>.Current.m_racesFinished++;

            if (request.Winner == PlayerTeamIndex)
                RaceResult = RaceResult.PlayerWon;
            else
                RaceResult = RaceResult.RivalWon;

            ZalnoviaSingleton<AnalyticsCollector>.Get.RaceComplete(RaceResult);

            OnRaceFinished?.Invoke();
        }

        private void rpcCarHasFinishedSector(CarFinishedSector msg)
        {
            global::ClientCar car = Cars.GetCar(msg.CarIndex);
            // Read before FinishedSector updates the car. Example: msg.Lap 3 with CurrentLap 2
            // means this sector ended a lap.
            bool finishedLap = msg.Lap > car.CurrentLap;
            car.FinishedSector(msg.RaceTime, msg.Lap, msg.Sector);

            if (RaceMode == RaceMode.Qualifying)
            {
                Cars.UpdateQualifyRanks();
            }
            else if (RaceMode == RaceMode.Race)
            {
                // A car past the final lap has finished, so its driving style is reset to Neutral.
                if (car.CurrentLap > LapCount)
                    car.SetDrivingStyle(EDrivingStyle.Neutral);

                sectorFinishCommentary(car, finishedLap);
            }

            OnCarHasFinishedSector?.Invoke(msg.CarIndex, msg.RaceTime);

            if (finishedLap)
                OnCarHasFinishedLap?.Invoke(msg.CarIndex);
        }

        /// <summary>
        /// On a lap finish, the first car to reach a new lap raises HighestLap and triggers
        /// final-lap or lap-start commentary; lap 1 gets no lap-start line. Otherwise, a local car
        /// whose best lap is the lap just completed gets a new-best-lap line.
        /// </summary>
        private void sectorFinishCommentary(global::ClientCar car, bool finishedLap)
        {
            if (finishedLap)
            {
                bool newBestLap = car.CurrentLap > 1 && car.BestLap == car.CurrentLap - 1;

                if (car.CurrentLap > HighestLap)
                {
                    HighestLap = car.CurrentLap;
                    if (HighestLap == TrackData.NumberOfLaps)
                    {
                        Game.Commentary.PlayCommentary(ECommentId.FinalLap);
                    }
                    else if (HighestLap > 1 && HighestLap < TrackData.NumberOfLaps)
                    {
                        Game.Commentary.PlayCommentary(ECommentId.LapStarts, HighestLap.ToString());
                    }
                }
                else if (car.IsLocalPlayer)
                {
                    if (newBestLap)
                    {
                        Game.Commentary.PlayCommentary(ECommentId.NewBestLap, getCommentaryName(car), car.BestLapTime.ToLapTimeString());
                    }
                }
            }
            else
            {
                // For a sector finish, a time at or below the stored best, or any time when none
                // is stored yet, becomes the new record. The record is stored on lap 1 too, but
                // commentary only plays from lap 2.
                int currentSectorIndex = car.CurrentSectorInLap;
                float bestSectorTimeSoFar = bestSectorTimes[currentSectorIndex];
                float sectorTime = car.GetSectorTime(car.CurrentLap, currentSectorIndex);
                if (sectorTime <= bestSectorTimeSoFar || Mathf.Approximately(bestSectorTimeSoFar, 0f))
                {
                    bestSectorTimes[currentSectorIndex] = sectorTime;

                    if (car.CurrentLap > 1)
                    {
                        Game.Commentary.PlayCommentary(ECommentId.NewSectorRecord, getCommentaryName(car), (currentSectorIndex + 1).ToString(), sectorTime.ToLapTimeString());
                    }
                }
            }
        }

        private void rpcServerTick(ServerTick msg)
        {
            // Ticks after the race has finished are ignored, so cars and ranks stay frozen at
            // their final state.
            if (RaceMode == RaceMode.Finished)
            {
                Debug.LogWarning("Got Server Tick when race mode is Finished, ignoring");
                return;
            }

            // A positive race time means the server is already racing. If RaceStarted was lost,
            // the missing callbacks are fired here; from None or Matchmaking, only the mode
            // changes.
            if (msg.RaceTime > 0f)
            {
                if (RaceMode != RaceMode.Race)
                {
                    // If race has started and we haven't received RaceStarted,
                    // then Invoke RaceStarted callbacks manually
                    if (RaceMode == RaceMode.Qualifying || RaceMode == RaceMode.QualifyingEndCountdown)
                    {
                        OnQualifyingFinished?.Invoke();
                        OnRaceStarted?.Invoke();
                    }
                    else if (RaceMode == RaceMode.RaceCountdown)
                    {
                        OnRaceStarted?.Invoke();
                    }

                    RaceMode = RaceMode.Race;
                }
            }

            CarTickUpdate[] tickUpdates = msg.TickUpdates;
            // Taken from the previous RaceTime, which is only overwritten at the end of this
            // method. Example: 12.0 then 12.1 gives 0.1.
            float deltaTime = msg.RaceTime - RaceTime;

            // The server sends wetness as a percentage; 45 becomes 0.45.
            TrackWetness = msg.TrackWetness / 100.0f;
            Temperature = msg.Temperature;

            if (Cars.NumCars > 0)
            {
                // Tick updates are matched to cars by index, so entry i goes to car i.
                for (int i = 0; i < tickUpdates.Length; i++)
                {
                    var car = Cars.GetCar(i);
                    car.HandleTickUpdate(tickUpdates[i], deltaTime);
                    car.AnimateWheels(deltaTime);
                }
            }


            // Ranks are captured here, before UpdateRaceRank below recomputes them, so
            // OvertakeCommentary can see who moved.
            m_oldRaceRanks.Clear();
            for (int i = 0; i < Cars.NumCars; i++)
            {
                var car = Cars.GetCar(i);
                m_oldRaceRanks.Add(car.RaceRank);
            }

            if (RaceMode == RaceMode.Qualifying)
            {
                Cars.UpdateQualifyRanks();
            }
            else if (RaceMode == RaceMode.RaceCountdown)
            {
                Cars.UpdateRaceRank();
            }
            else if (RaceMode == RaceMode.Race)
            {
                Cars.UpdateRaceRank();
                OvertakeCommentary();
            }

            Cars.updateTeamRankings();

            if (Game.RaceMode == RaceMode.Race)
            {
                // Fires once, on the tick where race time first crosses one second, for example
                // from 0.95 to 1.05.
                if (RaceTime < 1f && msg.RaceTime >= 1f)
                {
                    var car = Game.Race.Cars.GetCarAtRaceRank(1);
                    if (car != null)
                        Game.Commentary.PlayCommentary(ECommentId.RaceStart, getCommentaryName(car), TrackData.GrandPrixName);
                }

                // Reacts only when the safety car's state changes, sending feedback when it comes
                // out and commentary when it goes in.
                if (IsSafetyCarOnTrack != m_wasSafetyCarOnTrack)
                {
                    Debug.LogFormat("Safety car out: {0}->{1}", m_wasSafetyCarOnTrack, IsSafetyCarOnTrack);

                    if (IsSafetyCarOnTrack)
                    {
                        safetyCarOutFeedback();
                    }
                    else
                    {
                        safetyCarInCommentary();
                    }

                    m_wasSafetyCarOnTrack = IsSafetyCarOnTrack;
                }
            }

            // Updated last, so that everything above compared against the previous tick's time.
            RaceTime = msg.RaceTime;

            OnServerTick?.Invoke(msg);
        }

        private void rpcTyresChangeStart(TyresChangeStart msg)
        {
            var car = Cars.GetCar(msg.m_carIndex);
            var fromTyre = car.CurrentTyres;
            OnCarStartChangingTyres?.Invoke(car, fromTyre, msg.TyreType);
        }

        /// <summary>
        /// A tyre change also clears a breakdown, letting rpcComponentBrokenDown count the next
        /// one. The old tyre is read first so the callback receives both the old and the new tyre.
        /// </summary>
        private void rpcTyresChanged(TyresChanged msg)
        {
            var car = Cars.GetCar(msg.m_carIndex);
            car.IsBrokenDown = false;

            var fromTyre = car.CurrentTyres;

            // During the race this is a pit stop with commentary for rival cars; in other modes
            // the tyres are just set.
            if (RaceMode == RaceMode.Race)
            {
                car.PitStop(msg.TyreType);
                if (car.IsRival)
                {
                    // Uses the tyre-change line when a next tyre was set and differs from the
                    // current tyre; otherwise uses a plain pit-stop line.
                    if (car.NextPitTyres != ETyreType.None && car.NextPitTyres != car.CurrentTyres)
                    {
                        Game.Commentary.PlayCommentary(ECommentId.PitStopWithTyreChange,
                            Game.RivalName, getCommentaryName(car), car.RaceRankString, car.NextPitTyres.ToString());
                    }
                    else
                    {
                        Game.Commentary.PlayCommentary(ECommentId.PitStop, Game.RivalName, getCommentaryName(car), car.RaceRankString);
                    }
                }
            }
            else
            {
                car.SetTyres(msg.TyreType);
            }
            OnCarChangedTyres?.Invoke(car, fromTyre, msg.TyreType);
        }

        private void rpcDrivingStyleChanged(DrivingStyleChanged msg)
        {
            var car = Cars.GetCar(msg.m_carIndex);
            var fromStyle = car.DrivingStyle;
            car.SetDrivingStyle(msg.DrivingStyle);
            OnCarChangedDrivingStyle?.Invoke(car, fromStyle, car.DrivingStyle);
        }

        /// <summary>
        /// Marks the car as retired and removed, and hides its GameObject without destroying it.
        /// </summary>
        private void rpcCarRemovedFromTrack(CarRemoved msg)
        {
            var car = Cars.GetCar(msg.index);
            car.Retired = true;
            car.RemovedFromTrack = true;
            car.gameObject.SetActive(false); // Hide their car
            OnCarRemovedFromTrack?.Invoke(car);
        }

        /// <summary>
        /// The sector shown in commentary is one-based, so CurrentSectorInLap 0 is read as sector
        /// 1.
        /// </summary>
        private void rpcCarCrashed(CarBrokenDown msg)
        {
            var car = Cars.GetCar(msg.index);
            car.Retired = true;
            car.Crashed = true;
            Game.Commentary.PlayCommentary(ECommentId.CrashedOut, getCommentaryName(car), (car.CurrentSectorInLap + 1).ToString());
            OnCarHasBrokenDown?.Invoke(car);
        }

        /// <summary>
        /// Adds the player, rival or team name only when another car has the same driver name;
        /// otherwise it returns the bare name. Throws for a null car.
        /// </summary>
        private string getCommentaryName(global::ClientCar car)
        {
            if (car == null)
            {
                throw new ArgumentNullException("Tried to get commentary name of null car");
            }
            foreach (var otherCar in Cars)
            {
                if (otherCar.CarIndex != car.CarIndex && otherCar.DriverName == car.DriverName)
                {
                    if (car.TeamIndex == PlayerTeamIndex)
                        return string.Format("{0} ({1})", car.DriverName, Game.PlayerName);
                    else if (car.TeamIndex == RivalTeamIndex)
                        return string.Format("{0} ({1})", car.DriverName, Game.RivalName);
                    else
                        return string.Format("{0} ({1})", car.DriverName, global::TeamInfo.GetTeamName(car.Team));
                }
            }
            return car.DriverName;
        }

        private void rpcComponentBrokenDown(ComponentBrokenDown msg)
        {
            var car = Cars.GetCar(msg.index);
            // Repeat reports are ignored while the car is already broken down; the flag is cleared
            // by rpcTyresChanged.
            if (!car.IsBrokenDown)
            {
                car.IsBrokenDown = true;
                car.NumberOfBreakdowns += 1;

                if (car.IsLocalPlayer)
                {
                    Game.Commentary.PlayFeedback(EFeedbackId.Breakdown, car.DriverIndex);
                }
            }
        }

        /// <summary>
        /// Retires the car. Commentary plays only for player or rival cars, and it reuses the
        /// broken-down callback.
        /// </summary>
        private void rpcCarOutOfFuel(CarOutOfFuel msg)
        {
            var car = Cars.GetCar(msg.index);
            car.Retired = true;
            if (car.IsPlayerOrRival)
            {
                Game.Commentary.PlayCommentary(ECommentId.OutOfFuel, getCommentaryName(car));
            }
            OnCarHasBrokenDown?.Invoke(car);
        }

        /// <summary>
        /// Only changes during the race are counted. m_hasRained stays true once rain has been
        /// current, and the rain warning follows whether any rain is forecast.
        /// </summary>
        private void rpcScheduleWeatherChange(WeatherUpdate request)
        {
            if (RaceMode == RaceMode.Race)
                NumWeatherChanges++;

            m_latestWeatherUpdate = request;
            m_lastWeatherChangeTime = RaceTime;
            m_hasRained |= IsRaining;
            bool forecast = IsRainForecast;
            m_rainWarning = forecast;
            OnWeatherChanged?.Invoke(CurrentWeather());
        }

        /// <summary>
        /// Plays the raining line if it is raining now, the sunny line if no rain is forecast at
        /// all, and nothing if it is dry with rain forecast.
        /// </summary>
        private void FirstLapWeatherCommentary()
        {
            if (IsRaining)
            {
                Game.Commentary.PlayCommentary(ECommentId.Weather_FirstLap_Raining, Game.Race.TrackData.GrandPrixName);
            }
            else if (!IsRainForecast)
            {
                Game.Commentary.PlayCommentary(ECommentId.Weather_FirstLap_Sunny, Game.Race.TrackData.GrandPrixName);
            }
        }

        /// <summary>
        /// The event parameter must be an object array with the driver index first; any other shape
        /// throws an invalid cast.
        /// </summary>
        private void OnIgnoreDriverFeedback(Enum enumValue, object parameter)
        {
            object[] param = (object[])parameter;
            int driverIndex = (int)param[0];

            Game.Commentary.DismissCurrentFeedback(driverIndex);
        }

        /// <summary>
        /// The parameter array holds the driver index and then the action. Driving style moves one
        /// step at a time: Attack, Neutral, Conserve. A step past either end is logged as an error.
        /// </summary>
        private void OnAcceptDriverFeedback(Enum enumValue, object parameter)
        {
            object[] param = (object[])parameter;
            int driverIndex = (int)param[0];
            EFeedbackActionId actionId = (EFeedbackActionId)param[1];

            RaceManager.PlayerStat_NumAdviceTaken++;

            Game.Commentary.AcceptCurrentFeedback(driverIndex);

            var car = Game.Race.Cars.GetLocalPlayerCar(driverIndex);

            switch (actionId)
            {
                case EFeedbackActionId.SlowDown:
                    if (car.DrivingStyle == EDrivingStyle.Attack)
                    {
                        Game.Race.CmdSetDrivingStyle(driverIndex, EDrivingStyle.Neutral);
                    }
                    else if (car.DrivingStyle == EDrivingStyle.Neutral)
                    {
                        Game.Race.CmdSetDrivingStyle(driverIndex, EDrivingStyle.Conserve);
                    }
                    else
                    {
                        Debug.LogError("Received feedback action SlowDown, but current driving style is " + car.DrivingStyle);
                    }
                    break;
                case EFeedbackActionId.SpeedUp:
                    if (car.DrivingStyle == EDrivingStyle.Neutral)
                    {
                        Game.Race.CmdSetDrivingStyle(driverIndex, EDrivingStyle.Attack);
                    }
                    else if (car.DrivingStyle == EDrivingStyle.Conserve)
                    {
                        Game.Race.CmdSetDrivingStyle(driverIndex, EDrivingStyle.Neutral);
                    }
                    else
                    {
                        Debug.LogError("Received feedback action SpeedUp, but current driving style is " + car.DrivingStyle);
                    }
                    break;
                // PitStop only opens the pit options for the player to choose, while PitStopWet
                // commits wet tyres at once.
                case EFeedbackActionId.PitStop:
                    EventRouter.Global.RouteEvent(F1EventCode.OpenPitOptions, driverIndex);
                    break;
                case EFeedbackActionId.PitStopWet:
                    Game.Race.CmdSetPitState(driverIndex, ETyreType.Wet);
                    break;
            }
        }

        private static void safetyCarInCommentary()
        {
            Game.Commentary.PlayCommentary(ECommentId.SafetyCarIn, null);
        }

        /// <summary>
        /// Uses local driver indices 0 and 1, and sends feedback only to drivers that are not
        /// already pitting this lap.
        /// </summary>
        private void safetyCarOutFeedback()
        {
            if (!Cars.GetLocalPlayerCar(0).PittingThisLap)
            {
                Game.Commentary.PlayFeedback(EFeedbackId.SafetyCarOut, 0);
            }
            if (!Cars.GetLocalPlayerCar(1).PittingThisLap)
            {
                Game.Commentary.PlayFeedback(EFeedbackId.SafetyCarOut, 1);
            }
        }

        /// <summary>
        /// Skipped in the first 15 seconds of race time. For each player or rival car whose rank
        /// number fell, it checks the opponent's first car and then its second. It counts as an
        /// overtake if that car was ahead before and is behind now.
        /// </summary>
        public void OvertakeCommentary()
        {
            if (RaceTime > 15f)
            {
                for (int i = 0; i < Cars.NumCars; i++)
                {
                    var car = Cars.GetCar(i);

                    if (m_oldRaceRanks[i] <= car.RaceRank)
                        continue;

                    if (!car.IsPlayerOrRival)
                        continue;

                    string localName = Game.PlayerName;
                    string enemyName = Game.RivalName;

                    string carB = car.IsLocalPlayer ? enemyName : localName;
                    string carC = car.IsLocalPlayer ? localName : enemyName;

                    bool wasOvertake = false;
                    global::ClientCar carBehind;
                    if (car.IsLocalPlayer)
                    {
                        carBehind = Cars.GetRivalCar(0);
                    }
                    else
                    {
                        carBehind = Cars.GetLocalPlayerCar(0);
                    }
                    // A missing first opponent car ends the whole pass, not just this car.
                    if (carBehind == null)
                    {
                        Debug.Log("Skipping overtake commentary, since there are no opponent cars");
                        return;
                    }

                    // Example: local car rank 4 to 3, rival car 0 rank 3 to 4. The rival was ahead
                    // (3 < 4) and is now behind (4 > 3), so it is an overtake.
                    if (m_oldRaceRanks[carBehind.CarIndex] < m_oldRaceRanks[i]
                        && carBehind.RaceRank > car.RaceRank)
                    {
                        // Overtake!
                        wasOvertake = true;
                    }
                    else
                    {
                        if (car.IsLocalPlayer)
                        {
                            carBehind = Cars.GetRivalCar(1);
                        }
                        else
                        {
                            carBehind = Cars.GetLocalPlayerCar(1);
                        }
                        if (m_oldRaceRanks[carBehind.CarIndex] < m_oldRaceRanks[i]
                            && carBehind.RaceRank > car.RaceRank)
                        {
                            // Overtake!
                            wasOvertake = true;
                        }
                    }

                    if (wasOvertake)
                    {
                        Game.Commentary.PlayCommentary(ECommentId.Overtake, getCommentaryName(car), carB, carBehind.DriverName, carC);
                    }
                }
            }
        }

        /// <summary>
        /// Pumps the networking client each frame, and does nothing before Connect.
        /// </summary>
        public void Update()
        {
            if (m_networking != null)
                m_networking.Update();
        }

        /// <summary>
        /// Safety cars are skipped; with no other cars registered the result is true.
        /// </summary>
        private bool haveAllCarsQualified()
        {
            foreach (ClientCar car in Cars)
            {
                if (!car.DidQualify && !car.IsSafetyCar)
                    return false;
            }
            return true;
        }
    }
}
