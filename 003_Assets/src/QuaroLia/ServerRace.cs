/*
 * Runs one server-side race session as a simulation instance. The constructor takes the setup from
 * an initialization object, Init builds networking and the teams, and Start either reports the
 * match start to the REST service or loops straight back. Each UpdateTick call pumps networking
 * and advances the current RaceMode: waiting for connection, qualifying, the qualifying end
 * countdown, the race countdown, the race, then finished. ChangeMode is the one place modes
 * switch; it runs exit work for the old mode and entry work for the new one. Client commands come
 * in through HandleNetworkMessage, and results go out through notifyClients, the rpc methods and
 * the On... delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnovia.Core.UDP;
using Newtonsoft.Json;
using UnityEngineNetStandard;
using QuaroLia.Messages;


namespace QuaroLia
{
    public class ServerRace : IServerNetworkingReceiver, ISimulationInstance
    {
        /// <summary>
        /// UpdateTick always advances the simulation by k_tickRate seconds, whatever wall-clock
        /// time has really passed. k_tickRateMs is the matching interval, returned by
        /// GetUpdateFrequencyInMilliseconds and passed to the networking layer.
        /// </summary>
        public const int k_tickRateMs = 33;
        public const float k_tickRate = 0.033f;
        /// <summary>
        /// Bounds the DriverIndex of incoming client commands; AddTeam separately creates exactly
        /// two cars per team with a literal 2.
        /// </summary>
        private const int k_driversPerTeam = 2;

    	/// <summary>
    	/// Static and shared by every instance in the process; each constructor reseeds it, so the
    	/// most recently built race sets the sequence for all of them.
    	/// </summary>
    	public static Random Rnd;

		public string ServiceToken { get; set; }

		public float ElapsedRealTime { get; private set; }

		public GameRules Rules { get; private set; }

		public TrackLayout TrackLayout { get; private set; }

		public ServerTrackData TrackData { get; private set; }

        public string TrackGuid
        {
            get { return TrackData.trackGuid; }
        }

        public Weather Weather { get; private set; }
        public CarManager<ServerCar> Cars { get; private set; }
        /// <summary>
        /// Raised by RpcCarOutOfFuel and RpcCarBrokenDown and lowered by rpcRemoveCarFromTrack.
        /// </summary>
        public int BrokenDownCarsOnTrack { get; private set; }
        /// <summary>
        /// Starts from the track data. HavePlayersFinished treats a car as done once its CurrentLap
        /// exceeds this, and CmdDebugMakeThisFinalLap can lower it mid-race.
        /// </summary>
        public int LapCount { get; set; }

        public readonly bool LiveMatch;
        public readonly bool AllowDebugCommands;

        /// <summary>
        /// When set, UpdateTick skips both the per-tick disconnection handling and the maximum
        /// lifespan shutdown.
        /// </summary>
        public bool IsFtue;
        public bool IsEasyRace;

        /// <summary>
        /// Cleared by prepareForStartOfRace, so each race countdown and race start begins with it
        /// off.
        /// </summary>
        public bool IsSafetyCarActive;

        /// <summary>
        /// Seconds into the qualifying end countdown after which AI bot teams ready themselves;
        /// rolled as 5 to 11 because Random.Next excludes its upper bound.
        /// </summary>
        private int m_botReadyUpTime;

        //Used to determine if kill signal has been received from Matchmaker. 
        //Prevents dangling sim instances that are unable to report result due to crapping out during race
        private const int k_maxLifespanSeconds = 600;

        /// <summary>
        /// Created lazily, by Start or reportMatchResult, and only for live matches.
        /// </summary>
        private ServerRESTClient m_restClient;
        private DateTime m_createdAt;

        private byte m_instanceId;
        private SimulationInstanceState m_instanceState;
        /// <summary>
        /// One entry per player, all Waiting at construction; WaitForConnection compares each
        /// tick's session states with these to spot a Waiting to Connected change.
        /// </summary>
        private List<SessionInfo.SessionConnectionState> m_previousConnectionStates;
        /// <summary>
        /// Set when RaceFinished is sent; UpdateTick polls these in Finished mode until every
        /// client acknowledges or the timeout runs out.
        /// </summary>
        private MessageHandle[] m_raceFinishedHandles;
        /// <summary>
        /// Guards reportMatchResult so a live result is only reported once; it is set only after a
        /// request was actually sent.
        /// </summary>
        private bool m_reportedResults;


        /// <summary>
        /// Accumulates tick seconds while waiting for connections; after m_connectionWaitTimeout
        /// seconds, unconnected players are swapped for bots or the setup fails.
        /// </summary>
        private float m_connectionWaitTimer;
        private float m_connectionWaitTimeout = 10;

        /// <summary>
        /// Extra grace after the connection timeout; with the defaults, qualifying is forced to
        /// start once the wait passes 70 seconds even if teams are not ready.
        /// </summary>
        private float m_qualifyingReadyUpTimeout = 60;

		private string[] m_playerNames;
		private long[] m_playerSocialIDs;
		private CarStats[] m_playerStats;
		private CarStats[] m_botRivalStats;
		private CarStats[] m_aiTeamStats;
		private CarStats m_safetyLoadout;

        /// <summary>
        /// First index is the player id used by cmdPlayerSetBoost; entries inside a player's array
        /// may be null and are skipped there.
        /// </summary>
        private BoostRaceData[][] m_boosts;
        private string[] m_playerConnectionSecrets;

        /// <summary>
        /// Countdown in real seconds until the next ranking refresh; raceLoop adds 1 each time it
        /// fires and qualifyingLoop adds 0.2, so leftover time carries over.
        /// </summary>
        private float m_nextUpdateRank;

		/// <summary>
		/// Set once qualifying results and automatic tyre picks have been sent;
		/// prepareForStartOfRace skips its own tyre choice when this is set, keeping the player's
		/// starting tyres.
		/// </summary>
		private bool m_sentQualifyingResults;
		/// <summary>
		/// Leftover scaled time below one 0.02 s physics step, carried between calls by fixedUpdate
		/// and qualifyingFixedUpdate.
		/// </summary>
		private float m_physTime;

		/// <summary>
		/// Base warps come from the rules, and SetSpeed multiplies them; raceLoop and
		/// qualifyingLoop turn these into whole substeps.
		/// </summary>
		private float m_raceTimeScale;
		private float m_qualifyingTimeScale;
		/// <summary>
		/// m_countdown is the exact seconds remaining; m_countdownInt is the whole number sent to
		/// clients, kept in step as the float crosses each integer.
		/// </summary>
		private float m_countdown;
		private int m_countdownInt;
		private RaceMode m_raceMode = RaceMode.None;

        private INetworkingServer m_networking;
        
		/// <summary>
		/// Becomes true once HavePlayersFinished does; from then on m_raceFinishingTimer counts up
		/// to Rules.TimeAtEndOfRace before raceLoop ends the race.
		/// </summary>
		private bool m_isRaceFinishing;
		private float m_raceFinishingTimer;
        /// <summary>
        /// Seconds Finished mode waits for RaceFinished acknowledgements before giving up on them.
        /// </summary>
        private float m_raceEndMessageTimeout = 10;

		/// <summary>
		/// Passed to the REST service in both StartRace and EndRace.
		/// </summary>
		private int m_series;

        public string LocalPlayerName { get; set; } = "YOU";
        public string RemotePlayerName { get; set; } = "RIVAL";

        // ************ Constructor ****************
        
		public ServerRace(F1ServerRaceInitializationObject init)
		{
		    // Since this is intended to run in own process, and the object init is serialized to
		    // and from string to pass to the simulation through Unity's batchmode. 
		    // We use ticks rather than a fixed value for randomisation. 
		    int seed = (int) DateTime.UtcNow.Ticks;
		    // The tick count is cast to int, which keeps only its low 32 bits as the seed.
		    Rnd = new System.Random(seed);
                    
			TrackLayout = init.layout;
			Weather = init.weather;
			m_safetyLoadout = CarStats.MaxLoadout();

			TrackData = init.TrackData;
			LapCount = init.TrackData.lapcount;
			Rules = init.gameRules;
			
			//Assign names and make sure there are enough
			m_playerNames = new[] { UserData.FakeUserName(), UserData.FakeUserName() };
			// IDs default to 0 for any player without one, including when init.PlayerSocialIDs is
			// null, because the loop condition checks for null first.
			m_playerSocialIDs = new long[2];
			for (int p = 0; p < init.PlayerNames.Length; ++p)
            {
				if (!string.IsNullOrEmpty(init.PlayerNames[p]))
				{
					m_playerNames[p] = init.PlayerNames[p];
				}
			}
            for (var c = 0; init.PlayerSocialIDs != null && c < init.PlayerSocialIDs.Length; c++)
            {
                if (init.PlayerSocialIDs != null)
                    m_playerSocialIDs[c] = init.PlayerSocialIDs[c];
            }

            //Assign player stats
            m_playerStats = init.players;

			//Assign bot rival stats
			m_botRivalStats = init.botRivals;

            //Assign AI teams
			m_aiTeamStats = init.aiTeams;

            //Assign boosts
            m_boosts = init.boosts;
            // Only logs each player's boosts; null entries print as [Null] and are allowed.
            for (int b = 0; b < m_boosts.GetLength(0); ++b)
            {
                Console.WriteLine("Player {0} boosts:", b);
                foreach (BoostRaceData boost in m_boosts[b])
                {
                    if (boost == null)
                    {
                        Console.WriteLine("[Null]");
                    }
                    else
                    {
                        Console.WriteLine("[{0}x {1}]", boost.Owned, boost.Guid);
                    }
                }
            }

            //Assign connection secrets
            m_playerConnectionSecrets = init.secrets;



            //Assign series
            m_series = init.Series;
            LiveMatch = init.LiveMatch;
            AllowDebugCommands = init.AllowDebugCommands;

            Console.WriteLine("Live match: " + LiveMatch);

			// Local wall-clock time; UpdateTick measures the lifespan limit from it.
			m_createdAt = DateTime.Now;

			// Runs before the car manager exists, so an invalid setup throws out of the
			// constructor and no instance is built.
			validateSetup();

            Cars = new ServerCarManager();

            m_raceTimeScale = Rules.TimeWarp;
			m_qualifyingTimeScale = Rules.QualifyingTimeWarp;

            // Initialise list of connection states for all players
            m_previousConnectionStates = new List<SessionInfo.SessionConnectionState>(m_playerStats.Length);
            for (var i = 0; i < m_playerStats.Length; i++)
            {
                m_previousConnectionStates.Add(SessionInfo.SessionConnectionState.Waiting);
            }
		}



		/// <summary>
		/// Throws ArgumentException or ArgumentNullException for an unusable setup. These include
		/// more than 10 AI teams, missing weather, rules or track data, an empty track guid, and a
		/// best hard time of about zero, which getQualifyingTimeRanges would scale into meaningless
		/// qualifying times. It also logs the team counts.
		/// </summary>
		private void validateSetup()
		{
			if (m_playerNames.Length != m_playerSocialIDs.Length)
			{
				throw new ArgumentException(string.Format("Mismatch: {0} player names passed in != {1} social IDs", m_playerNames.Length, m_playerSocialIDs.Length));
			}
			if (Weather == null)
				throw new ArgumentNullException("Weather has not been assigned in constructor");
			if (Rules == null)
				throw new ArgumentNullException("Rules have not been assigned in constructor");

		    if (m_aiTeamStats.Length > 10)
		    {
		        throw new ArgumentException("There are only 10 AI teams defined, trying to add " + m_aiTeamStats.Length);
		    }

		    if (TrackData == null)
            {
                throw new ArgumentNullException("Server Track Data is null");
            }

            if (string.IsNullOrEmpty(TrackData.trackGuid))
            {
                throw new ArgumentException("Track guid is null or empty");
            }

            if (HMathf.Approximately(TrackData.bestHardTime, 0))
            {
                throw new ArgumentException("Track qualifying times are 0");
            }
            
			Console.WriteLine("Fake qualifying results: " + Rules.FakeQualifyingResults);
			Console.WriteLine("Players: {0}", m_playerStats.Length);
		    if (m_botRivalStats != null)
		    {
			    Console.WriteLine("Bot Rivals: {0}", m_botRivalStats.Length);
		    }
		    if (m_aiTeamStats != null)
		    {
			    Console.WriteLine("AI teams: {0}", m_aiTeamStats.Length);
		    }

		    if (m_boosts == null)
		    {
			    throw new ArgumentNullException("Null boosts array");
		    }
        }

        // ******************* Networking Events ***************************

        public Action<CarTickUpdate[]> OnServerTick { get; set; }
		public Action<CarFinishedLap> OnCarHasFinishedLap { get; set; }
		public Action<int> OnCarHasFinishedRace { get; set; }
		public Action<ServerCar, int> OnCarHasRetired { get; set; }
		public Action<ServerCar, int> OnComponentBrokenDown { get; set; }
		public Action<ServerCar> OnCarEnterPit { get; set; }
		public Action<ServerCar> OnCarRemovedFromTrack { get; set; }
		public Action<int, float> OnCarHasFinishedSector { get; set; }
		public Action OnRankingsUpdated { get; set; }
		public Action<WeatherType> OnWeatherChanged { get; set; }
		public Action<ECommentId, string[]> OnCommentaryTriggered { get; set; }
		public Func<EFeedbackId, int, bool> OnFeedbackTriggered { get; set; }

		public Action<RaceReady> OnRaceReady { get; set; }
		public Action<int> OnPlayerReadyToStartQualifying { get; set; }
		public Action OnQualifyingStarted { get; set; }
		public Action<int, bool> OnPlayerFinishedQualifying { get; set; }
		public Action<QualifyingFinishCountdown> OnQualifyFinishCountdown { get; set; }
		public Action OnQualifyingFinished { get; set; }
		public Action<int> OnRaceCountdown { get; set; }
		public Action OnRaceStarted { get; set; }
		public Action OnRaceFinished { get; set; }

		// *************** Setup networking *******************

		private void WaitForConnection(float tick)
        {
            IList<SessionInfo.SessionConnectionState> sessionStates = m_networking.GetConnectionState();
            for (int i = 0; i < sessionStates.Count; i++)
            {
                var remoteIndex = 1 - i;
                try
                {
                    if (sessionStates[i] != m_previousConnectionStates[i])
                    {
                        Console.WriteLine($"State change {m_previousConnectionStates[i]} to {sessionStates[i]}");

                        if (m_previousConnectionStates[i] == SessionInfo.SessionConnectionState.Waiting && sessionStates[i] == SessionInfo.SessionConnectionState.Connected)
                        {
                            // GetTeamSetups builds fresh setup objects each call, so relabelling
                            // the opponent's entry as Team.Rival changes only this client's copy,
                            // not the shared team data.
                            var teamSetups = GetTeamSetups();
                            if (teamSetups.Length > 1)
                            {
                                teamSetups[remoteIndex].TeamEnum = Team.Rival;
                            }
                            // Player has connected - send acknowledgement to player letting them know race
                            // is about to start
                            m_networking.SendMessageToClient(new RaceReady(m_playerNames[remoteIndex], m_playerSocialIDs[remoteIndex], i, remoteIndex, TrackGuid, LapCount, teamSetups), (byte)i);
                            Console.WriteLine("Sent race ready message to {0}!", (byte)i);                        
                            m_previousConnectionStates[i] = SessionInfo.SessionConnectionState.Connected;
                        }
                    }
                    // Stores the latest state whether or not it changed, so later transitions such
                    // as Connected to Disconnected are also tracked.
                    m_previousConnectionStates[i] = sessionStates[i];
                }
                catch (IndexOutOfRangeException e)
                {
                    Console.WriteLine("m_playerNames.length = {0}", m_playerNames.Length);
                    Console.WriteLine("m_playerSocialIDs.length = {0}", m_playerSocialIDs.Length);
                    Console.WriteLine("m_previousConnectionStates.length = {0}", m_previousConnectionStates.Count);
                    Console.WriteLine("sessionStates.length = {0}", sessionStates.Count);
					var teamSetups = GetTeamSetups();
                    Console.WriteLine("teamSetups.length = {0}", teamSetups.Length);
                    throw;
                }
            }

            m_connectionWaitTimer += tick;

            if (m_connectionWaitTimer > m_connectionWaitTimeout)
            {
                // With nobody connected the instance fails setup; the mode stays
                // WaitingForConnection and the host sees the state change.
                if (m_previousConnectionStates.Count(c => c == SessionInfo.SessionConnectionState.Connected) == 0)
                {
                    Console.WriteLine("No players connected after {0} seconds", m_connectionWaitTimer);
                    // no players connected, this match is toast, don't even bother starting a real match
                    SetState(SimulationInstanceState.SetupFailed);
                }
                else
                {
                    for (int p = 0; p < m_previousConnectionStates.Count; p++)
                    {
                        // A player who never connected but already sent QualifyingPlayerLoaded is
                        // left alone; otherwise handleDisconnection hands the team to AI and marks
                        // it ready.
                        if (m_previousConnectionStates[p] != SessionInfo.SessionConnectionState.Connected && !Cars.GetTeam(p).m_readyToStartQualifying)
                        {
                            Console.WriteLine("Player {0} didn't connect in time, turning player into bot BEEP BEEP BOOP", p);
                            handleDisconnection(p);
                        }
                    }

                    // Qualifying starts as soon as every team's ready flag is set; failing that,
                    // it is forced once the connection timeout plus m_qualifyingReadyUpTimeout has
                    // passed.
                    int numReady = Cars.Teams.Count(t => t.m_readyToStartQualifying);
                    if (numReady == Cars.Teams.Count())
                    {
                        // Players that did not connect are changed to AI, start match
                        ChangeMode(RaceMode.Qualifying);
                    }
                    else if (m_connectionWaitTimer > m_connectionWaitTimeout + m_qualifyingReadyUpTimeout)
                    {
                        Console.WriteLine("Only {0}/{1} teams readied up for qualifying by {2}s... we should probably stop the instance now, but we're just going to start qualifying instead", numReady, Cars.Teams.Count(), m_connectionWaitTimer);
                        for (int i = 0; i < Cars.NumTeams; i++)
                        {
                            var team = Cars.GetTeam(i);
                            // Teams beyond the connection list are not player slots, so they are
                            // logged as AI.
                            if (i < m_previousConnectionStates.Count)
                            {
                                Console.WriteLine("Team {0} ({1}) Connected: {2} Ready: {3}", team.Index, team.Type, m_previousConnectionStates[i], team.m_readyToStartQualifying);
                            }
                            else
                            {
                                Console.WriteLine("Team {0} ({1}) Connected: AI Ready: {2}", team.Index, team.Type, team.m_readyToStartQualifying);
                            }
                        }
                        ChangeMode(RaceMode.Qualifying);
                    }
                }
            }
            else
            {
                Console.WriteLine("Waiting for players to connect");
            }
        }

        /// <summary>
        /// Turns both cars of the given team into AI bots and sets both qualifying ready flags, so
        /// the team can no longer hold up the start of qualifying or the end countdown. Clients are
        /// told through PlayerSwappedForBot. It is used for the connection timeout, a forfeit and
        /// per-tick disconnection.
        /// </summary>
        private void handleDisconnection(int playerId)
        {
            // Change the player cars to AI and tell clients
            foreach (var loopCar in Cars.GetTeam(playerId).Cars)
            {
                ((ServerCar)loopCar).Type = ECarType.AIBot;
            }
            Cars.GetTeam(playerId).m_readyToStartQualifying = true;
            Cars.GetTeam(playerId).m_readyToStartQualifyingCountdown = true;
            notifyClients(new PlayerSwappedForBot());
        }

        /// <summary>
        /// Immediately starts sending messages to the specified networking interface.
        /// No messages will be sent to the old networking object.
        /// </summary>
        /// <param name="networking"></param>
        public void ReplaceNetworking(INetworkingServer networking)
        {
            m_networking = networking;
	    }
        
        /// <summary>
        /// Process data that is received from the client. 
        /// </summary>
        /// <param name="request"></param>
        public void HandleNetworkMessage(UDPMessageBase request)
		{
			// The payload type is cast to the message enum; ids with no case in the switch are
			// ignored without error.
			var msgId = (F1MessageTypes)request.GetMessagePayloadType();

            Console.WriteLine("Server received {0} from player {1}", msgId, request.Header.playerId);
			// Every handler runs inside this try, so an exception from one message, including
			// those thrown on purpose by cmdPlayerSetBoost, is logged and the tick loop carries
			// on.
			try
			{
				switch (msgId)
				{
					case F1MessageTypes.SetPitState:
						cmdSetPitState((SetPitState)request);
						break;
					case F1MessageTypes.SetStartingTyres:
						cmdSetStartingTyres((SetStartingTyres)request);
						break;
					case F1MessageTypes.SetBoost:
						cmdPlayerSetBoost((SetBoost)request);
						break;
					case F1MessageTypes.SetDrivingStyle:
						cmdSetDrivingStyle((SetDrivingStyle)request);
						break;
					case F1MessageTypes.QualifyingPlayerReadyUp:
						cmdQualifyingReadyUp((QualifyingPlayerReadyUp)request);
						break;
					case F1MessageTypes.QualifyingPlayerLoaded:
						cmdQualifyingPlayerLoaded((QualifyingPlayerLoaded)request);
						break;
					case F1MessageTypes.QualifyingPlayerFinishedAnim:
						cmdQualifyingPlayerFinishedAnim((QualifyingPlayerFinishedAnim)request);
						break;
					case F1MessageTypes.ForfeitRace:
						cmdForfeitRace((ForfeitRace)request);
						break;
					case F1MessageTypes.DebugMakeThisFinalLap:
						CmdDebugMakeThisFinalLap();
						break;
					case F1MessageTypes.DebugEndMatch:
						CmdDebugEndMatch((DebugEndMatch)request);
						break;
					case F1MessageTypes.DebugCarBreakdown:
						CmdDebugCarBreakdown((DebugCarBreakdown)request);
						break;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("ERROR: Caught exception when handling message from player {0} {1}", (F1MessageTypes)request.GetMessagePayloadType(), request.Header.playerId);
				Console.WriteLine(e.Message);
				Console.WriteLine(e.StackTrace);
			}
		}

		/// <summary>
		/// Broadcasts to every client. A null request is reported with a stack trace to help find
		/// the caller. Before Init creates the networking object, messages are dropped.
		/// </summary>
		private void notifyClients(UDPMessageBase request)
		{
			if (request == null)
			{
				try
				{
					throw new ArgumentNullException("Trying to send a null UDPMessage to clients");
				}
				catch (ArgumentNullException e)
				{
					Console.WriteLine("Tried to send null packet to clients");
					Console.WriteLine(e.StackTrace);
				}
			}
			if (m_networking == null)
			{
				return;
			}

			m_networking.SendMessageToClients(request);
		}

		/// <summary>
		/// Local listeners get the raw updates first, then clients get them with the race clock and
		/// weather. Wetness is scaled by 100 and rounded, so 0.456 becomes 46, and temperature is
		/// rounded to whole degrees.
		/// </summary>
		public void ServerTick(CarTickUpdate[] tickUpdates)
		{
			if (OnServerTick != null)
				OnServerTick(tickUpdates);

			byte weatherWetness = (byte) HMathf.RoundToInt(Weather.m_trackWetness * 100);
			byte temperature = (byte) HMathf.RoundToInt(Weather.CurrentTemperature);

			notifyClients(new ServerTick(tickUpdates, ElapsedRealTime, weatherWetness, temperature));
		}

		public void CarHasFinishedRace(ServerCar car)
		{
			if (OnCarHasFinishedRace != null)
				OnCarHasFinishedRace(car.CarIndex);
		}

        private void rankingsUpdated()
		{
			if (OnRankingsUpdated != null)
				OnRankingsUpdated();
		}

		/// <summary>
		/// Switching to the current mode does nothing, so entry work never runs twice. Leaving
		/// Qualifying finalises qualifying ranks and leaving Race clears pit plans. The new mode is
		/// stored only after its entry work, so code called during entry still sees the old mode.
		/// Unknown enum values throw ArgumentOutOfRangeException.
		/// </summary>
		public void ChangeMode(RaceMode mode)
		{
			if (m_raceMode == mode)
				return;
			Console.WriteLine("Switch mode {0}->{1}", m_raceMode, mode);

			switch (m_raceMode)
			{
				case RaceMode.WaitingForConnection:
					break;
				case RaceMode.None:
					break;
				case RaceMode.Qualifying:
					Cars.UpdateQualifyRanks();
					break;
				case RaceMode.QualifyingEndCountdown:
					break;
				case RaceMode.Race:
					exitRaceMode();
					break;
				case RaceMode.RaceCountdown:
					break;
				case RaceMode.Finished:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			switch (mode)
			{
				case RaceMode.WaitingForConnection:
					break;
				case RaceMode.None:
					break;
				case RaceMode.Qualifying:
					enterQualifyingMode();
					break;
				case RaceMode.QualifyingEndCountdown:
                    enterQualifyingCountdownMode();
					break;
				case RaceMode.Race:
					enterRaceMode();
					break;
				case RaceMode.RaceCountdown:
					enterRaceCountdownMode();
					break;
				case RaceMode.Finished:
					rpcRaceFinished();
					break;
				default:
					throw new ArgumentOutOfRangeException("mode", mode, null);
			}
			m_raceMode = mode;
		}

		/// <summary>
		/// Cancels every car's pending pit stop and tyre choice so none carries past the race.
		/// </summary>
		private void exitRaceMode()
		{
			foreach (var car in Cars)
			{
				car.PittingThisLap = false;
				car.NextPitTyres = ETyreType.None;
			}
		}

		/// <summary>
		/// prepareForStartOfRace already ran when the race countdown began; running it again resets
		/// timers and cars so the race clock starts from zero at the start.
		/// </summary>
		private void enterRaceMode()
		{
			prepareForStartOfRace();
			rpcRaceStarted();
			rpcSendWeatherUpdate();
		}

		/// <summary>
		/// m_countdownInt is rounded up, so a countdown of 3.0 shows 3 and one of 2.5 also shows 3.
		/// </summary>
		private void enterRaceCountdownMode()
		{
			m_countdown = Rules.RaceStartCountdown;
			m_countdownInt = HMathf.CeilToInt(m_countdown);
			prepareForStartOfRace();
		}

		private void enterQualifyingCountdownMode()
		{
			// Rolled fresh for every qualifying end countdown; runQualifyingCountdown compares the
			// elapsed countdown with it.
			m_botReadyUpTime = Rnd.Next(5, 12);
			m_countdown = Rules.QualificationEndCountdown;
			m_countdownInt = HMathf.CeilToInt(m_countdown);
		}

		/// <summary>
		/// Resets clocks and team rankings and sets every car up for qualifying, the safety car
		/// separately. An initial tick and a weather update give clients starting positions and
		/// conditions straight away.
		/// </summary>
		private void enterQualifyingMode()
		{
			resetTimers();

			Cars.updateTeamRankings();
			foreach (var car in Cars)
			{
				if (car.IsSafetyCar)
					car.SetupSafety();
				else
					car.SetupQualifying();
			}

			ServerTick(GetTickUpdates());
			rpcSendWeatherUpdate();
		}

		/// <summary>
		/// Clears the safety car flag, resets clocks and rankings and sets each car up for the
		/// race. If qualifying results were never sent, every car gets weather-based tyres and
		/// clients are told; otherwise the tyres picked after qualifying, or set by
		/// SetStartingTyres, are kept. It ends with a tick so clients see the grid.
		/// </summary>
		private void prepareForStartOfRace()
		{
			IsSafetyCarActive = false;

		    resetTimers();
			Cars.updateTeamRankings();
			foreach (var car in Cars)
			{
				if (car.IsSafetyCar)
					car.SetupSafety();
				else
					car.SetupRace();
			}

			if (!m_sentQualifyingResults)
			{
				foreach (var car in Cars)
				{
					car.CurrentTyres = Weather.ChooseBestTyresForWeather(car, car.IsAI);
					rpcSetTyres(car.CarIndex, car.CurrentTyres);
				}
			}
            ServerTick(GetTickUpdates());
		}
            
        public RaceMode Mode { get { return m_raceMode; } }

        public bool IsRaceOver()
        {
            return m_raceMode == RaceMode.Finished;
        }

        /// <summary>
        /// Recaches span data after replacing the layout, as Init does for the initial layout.
        /// </summary>
        public void OverwriteTrackLayout(TrackLayout layout)
		{
			TrackLayout = layout;
			TrackLayout.CacheSpanData();
		}

		/// <summary>
		/// The team number is the team count before this call and is returned. Both cars are handed
		/// this race and the loadout through Init; they are not stored here. SetUpTeams then
		/// refreshes the team list.
		/// </summary>
		public int AddTeam(ECarType carType, Team team, CarStats loadout)
		{
			int teamNumber = Cars.NumTeams;
			for (int i = 0; i < 2; i++)
			{
				var car = new ServerCar() { Type = carType, TeamIndex = teamNumber, Team = team };
				car.Init(this, i, loadout);
			}
			Cars.SetUpTeams();

			return teamNumber;
		}

		/// <summary>
		/// Returns true at once if any player or rival team has both cars removed from the track.
		/// Otherwise it is true when every player or rival car has either passed LapCount or
		/// retired. With no such cars, 0 &gt;= 0 makes it true.
		/// </summary>
		public bool HavePlayersFinished()
		{
			int humanPlayers = 0, humansFinished = 0;
			foreach (TeamInfo team in Cars.Teams)
			{
				if (team.IsPlayerOrRival)
				{
					if (team.Cars[0].RemovedFromTrack && team.Cars[1].RemovedFromTrack)
					{
						return true;
					}

					foreach (ServerCar car in team.Cars)
					{
						if (car.IsPlayerOrRival)
						{
							humanPlayers++;

							if (car.CurrentLap > LapCount || car.Retired)
							{
								humansFinished++;
							}
						}
					}
				}
			}
			return humansFinished >= humanPlayers;
		}
        
		/// <summary>
		/// The safety car has team index -1, driver index 0 and the maximum loadout, and is the
		/// first car added by Init.
		/// </summary>
		private void addSafetyCar()
		{
			ServerCar car = new ServerCar() { Type = ECarType.SafetyCar, TeamIndex = -1, Team = Team.Safety };
			car.Init(this, 0, m_safetyLoadout);
			Cars.SetUpTeams();
		}
        
		private void resetTimers()
		{
			ElapsedRealTime = 0;
			m_physTime = 0;
		}
        
		/// <summary>
		/// raceLoop returns false only after the end-of-race delay, and the switch to Finished then
		/// sends RaceFinished.
		/// </summary>
		public void RunRace(float deltaTime)
		{
			bool keepPlaying = raceLoop(deltaTime);
			if (!keepPlaying)
			{
				ChangeMode(RaceMode.Finished);
			}
		}

		/// <summary>
		/// Until every car has qualified, results are either faked all at once or simulated one
		/// step at a time. Afterwards the results and each car's weather-based tyres are sent once.
		/// The end countdown starts only when every team's countdown flag is set, by finishing its
		/// animation or by being swapped for a bot.
		/// </summary>
		public void RunQualifying(float deltaTime)
		{
			if (!haveAllCarsQualified())
			{
				if (Rules.FakeQualifyingResults)
				{
					fakeQualifyingResults();
				}
				else
				{
					qualifyingLoop(deltaTime);
				}
			}
			else
			{
				if(!m_sentQualifyingResults)
				{
					rpcQualifyingResults();
					foreach (var car in Cars)
					{
						car.CurrentTyres = Weather.ChooseBestTyresForWeather(car, car.IsAI);
						rpcSetTyres(car.CarIndex, car.CurrentTyres);
					}
					m_sentQualifyingResults = true;
				}
				// Despite its name, this counts teams that are not yet ready, so zero means all
				// teams are ready.
				int numReady = Cars.Teams.Count(t => !t.m_readyToStartQualifyingCountdown);
				if (numReady == 0)
				{
					ChangeMode(RaceMode.QualifyingEndCountdown);
				}
			}
		}

		/// <summary>
		/// The whole-second value is recalculated only when the float drops to or below the next
		/// integer. Starting at 30 with 0.033 s ticks, it becomes 29 on the tick the float reaches
		/// 29.0 or below. Bots ready up at those crossings once m_botReadyUpTime seconds have
		/// elapsed. When every team is ready, the remainder is cut to at most 3 seconds; at zero
		/// the race countdown begins.
		/// </summary>
		private void runQualifyingCountdown(float deltaTime)
		{
			m_countdown -= deltaTime;
			if (m_countdown <= m_countdownInt - 1)
			{
				m_countdownInt = (int) Math.Ceiling(m_countdown);
				
				if (m_countdown < Rules.QualificationEndCountdown - m_botReadyUpTime)
				{
					foreach (var team in Cars.Teams)
					{
						if (team.Type == ECarType.AIBot && !team.m_qualifyingReadiedUp)
						{
							rpcQualifyingPlayerReadyUp(team.Index, true);
						}
					}
				}
			}
			// Sent every tick, not just when the whole-second value changes.
			rpcQualifyingFinishCountdown(m_countdownInt);

			// Allow qualifying to end early if both teams are ready
			if (Cars.Teams.All(t => t.m_qualifyingReadiedUp))
			{				
				m_countdown = Math.Min(m_countdown, 3);
			}

			if (m_countdown <= 0)
			{
				ChangeMode(RaceMode.RaceCountdown);
			}
		}
        
		/// <summary>
		/// A race time scale of zero freezes the countdown. The whole-second value drops by at most
		/// one per tick, so from 3 it reads 3, 2, 1, 0 as the float passes 2, 1 and 0, and the race
		/// starts on reaching 0.
		/// </summary>
		private void runRaceCountdown(float deltaTime)
		{
			if (m_raceTimeScale > 0)
			{
				m_countdown -= deltaTime;
			}
			if (m_countdown <= m_countdownInt-1)
			{
				m_countdownInt--;
			}
			rpcRaceCountDown(m_countdownInt);
			if (m_countdownInt <= 0)
			{
				ChangeMode(RaceMode.Race);
			}
		}

		/// <summary>
		/// Builds one compact snapshot per car, in car-manager order, with its position given
		/// relative to its next span. Fuel and tyre condition are scaled by 100 and rounded up, so
		/// 0.421 becomes 43 and stays inside a byte for values from 0 to 1.
		/// </summary>
		public CarTickUpdate[] GetTickUpdates()
		{
			CarTickUpdate[] result = new CarTickUpdate[Cars.NumCars];
			for (int i = 0; i < result.Length; i++)
			{
				ServerCar car = Cars.GetCar(i);
				HVector2 carWorldPos2d = MathHelpers.Vector3dTo2d(car.TransformPosition);
				result[i].index = (byte)car.CarIndex;
				result[i].SpanDistance = TrackLayout.ConvertSpanDistanceToByte(TrackLayout.GetDistanceToSpan(car.NextSpan, carWorldPos2d), 32.0f);
				result[i].SpanLine = TrackLayout.ConvertPositionToLRCoordinateShort(car.NextSpan, carWorldPos2d);
				result[i].Yaw = car.Yaw;
				result[i].Steering = car.Steering;
				result[i].Braking = car.IsBraking;
				result[i].Skidding = car.IsOffTrackOrSkidding();
				result[i].Fuel = (byte)HMathf.CeilToInt(car.Fuel * 100);
				result[i].TyreCondition = (byte)HMathf.CeilToInt(car.TyreCondition * 100);
				result[i].NextSpan = (short)car.NextSpan;
			}
			return result;
		}

		/// <summary>
		/// True when any player or rival car is more than 90% through its current lap.
		/// </summary>
		private bool isPlayerCarCloseToFinishingLap()
		{
			foreach (var car in Cars)
			{
				if (car.IsPlayerOrRival && car.LapProgress > 0.9f)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Player cars must also have finished their qualifying runs, and every car except the
		/// safety car must have qualified.
		/// </summary>
		private bool haveAllCarsQualified()
		{
			foreach (var car in Cars)
			{
				if (car.Type == ECarType.Player && !car.HasFinishedQualifyingRuns) return false;
				if (!car.DidQualify && !car.IsSafetyCar) return false;
			}
			return true;
		}

		private bool haveAnyCarsQualified()
		{
			foreach (var car in Cars)
			{
				if (car.DidQualify && !car.IsSafetyCar)
				{
					return true;
				}
			}
			return false;
		}
        
        // deltaTime is really realtime since server isn't running at a consistent speed anymore.
		private bool raceLoop(float dt)
		{
			int steps = (int)(m_raceTimeScale + 0.5f);
			if (steps < 1)
				steps = 1;
			float deltaTime = dt * m_raceTimeScale / steps;

			if (deltaTime > 0)
			{
				for (int i = steps - 1; i >= 0; --i)
				{
					ElapsedRealTime += (deltaTime / m_raceTimeScale);

					// Race logic
					updateWeather(deltaTime);
					fixedUpdate(deltaTime);
					raceUpdate(deltaTime);
				}

				// Rankings refresh about once per real second and stop once the race is finishing,
				// so final standings are not reshuffled; rpcRemoveCarFromTrack refreshes them then
				// instead.
				if (!m_isRaceFinishing)
				{
					m_nextUpdateRank -= dt;
					if (m_nextUpdateRank <= 0)
					{
						m_nextUpdateRank++;
						Cars.UpdateRaceRank();
						rankingsUpdated();
						Cars.updateTeamRankings();
					}
				}
			}

			ServerTick(GetTickUpdates());
			
			if (m_isRaceFinishing)
			{
				m_raceFinishingTimer += dt;
				if (m_raceFinishingTimer >= Rules.TimeAtEndOfRace)
				{
					return false;
				}
			}
			else
			{
				m_isRaceFinishing = HavePlayersFinished();
			}

			return true;
		}

		/// <summary>
		/// Every car gets a simulated result drawn from the same time ranges in one call, so
		/// haveAllCarsQualified can pass on the next tick.
		/// </summary>
		private void fakeQualifyingResults()
		{
			Console.WriteLine("Qualifying weather: {0} {1}'C", Weather.QualifyingWeather, Weather.QualifyingTemperature.ToString("F1"));
			var timeRanges = getQualifyingTimeRanges();
			foreach (var car in Cars)
				car.FakeQualifyingResults(timeRanges);
		}

		/// <summary>
		/// Returns six lap times in worst and best pairs for soft, hard and wet tyres, scaled for
		/// temperature and, in wet qualifying, wetness. The temperature factor blends from 1 to
		/// FakeHotLapMultiplier across the cold to hot range. With cold 20, hot 40 and 30 degrees,
		/// it is halfway, so 1 + 0.5 * (c - 1).
		/// </summary>
		private float[] getQualifyingTimeRanges()
		{
			float[] tyreTimings = new[] { TrackData.worstSoftTime, TrackData.bestSoftTime, TrackData.worstHardTime, TrackData.bestHardTime, TrackData.worstWetTime, TrackData.bestWetTime };

			float t = Rules.ColdTyreTemperature;
			float t2 = Rules.HotTyreTemperature;
			float c = Rules.FakeHotLapMultiplier;

            float w = Rules.FakeSoftWetLapMultiplier;
		    float wH = Rules.FakeHardWetMultiplier;
		    float wW = Rules.FakeWetWetMultiplier;


            //The hotter the track temp, the more of the "Hottest Lap" multiplier we apply to the lap timings
            float tcoeff = HMathf.Clamp01((Weather.CurrentTemperature - t) / (t2 - t));
			float coeff = HMathf.Lerp(1, c, tcoeff);

			Console.WriteLine("Temperature is {0} so multiplying qualifying times by {1}", Weather.QualifyingTemperature, coeff);
			Console.WriteLine("Track is {0}", Weather.QualifyingWetness);
			for (int i = 0; i < tyreTimings.Length; ++i)
			{
				tyreTimings[i] *= coeff;


                if (Weather.QualifyingWetness == AITrackWetness.Wet)
				{
                    // i % 3 picks the factor: indices 0 and 3 take FakeSoftWetLapMultiplier, 1 and
                    // 4 FakeHardWetMultiplier, and 2 and 5 FakeWetWetMultiplier.
                    switch (i % 3)
                    {
                        case 0:
                            tyreTimings[i] *= w;
                            break;
                        case 1:
                            tyreTimings[i] *= wH;
                            break;
                        case 2:
                            tyreTimings[i] *= wW;
                            break;
                    }
                }
			}
			return tyreTimings;
		}

		/// <summary>
		/// Uses the same substep split as raceLoop but with the qualifying warp, and ranks
		/// qualifying every 0.2 real seconds.
		/// </summary>
		private void qualifyingLoop(float dt)
		{
			int steps = (int)(m_qualifyingTimeScale + 0.5f);
			float deltaTime = dt * m_qualifyingTimeScale;
			if (steps > 1)
				deltaTime /= steps;
			else
				steps = 1;

			for (int i = steps-1; i >= 0 ; --i)
			{
				if (m_qualifyingTimeScale > 0)
					ElapsedRealTime += (deltaTime / m_qualifyingTimeScale);

				// Qualifying logic
				qualifyingFixedUpdate(deltaTime);
				qualifyingUpdate(deltaTime);
			}

			m_nextUpdateRank -= dt;
			if (m_nextUpdateRank <= 0)
			{
				m_nextUpdateRank += 0.2f;
				Cars.UpdateQualifyRanks();
			}
		}

		/// <summary>
		/// Span contacts are refreshed for all cars before any car moves in this step.
		/// </summary>
		private void raceUpdate(float deltaTime)
		{
			TrackLayout.UpdateTouchedSpans(Cars);
			foreach (var car in Cars)
			{
				car.RaceUpdate(deltaTime);
				car.UpdateTransforms(deltaTime);
			}
		}

		/// <summary>
		/// Starts at the enum default; the first update whose weather differs from that value
		/// broadcasts a weather update, as does every later change.
		/// </summary>
		private WeatherType lastWeather;
		private void updateWeather(float deltaTime)
		{
			Weather.Advance(deltaTime);
			Weather.UpdateWetness(deltaTime, Rules);
			WeatherType currentWeather = Weather.GetWeather();
			float temperature = Weather.CurrentTemperature;

			if (currentWeather != lastWeather)
			{
				Console.WriteLine("Weather is now {0} {1}'C", currentWeather, temperature.ToString("F1"));
				rpcSendWeatherUpdate();
				lastWeather = currentWeather;
			}
		}

		/// <summary>
		/// Index of the car that is on its qualifying run, written by qualifyingUpdate and read by
		/// qualifyingFixedUpdate.
		/// </summary>
		int qualifyingCar;

		/// <summary>
		/// Only the first car flagged IsQualifying is simulated, so one car runs at a time.
		/// </summary>
		protected void qualifyingUpdate(float deltaTime)
		{
			foreach (var car in Cars)
			{
				if (car.IsQualifying)
				{
					qualifyingCar = car.CarIndex;
					car.RaceUpdate(deltaTime);
					car.UpdateTransformsQualifying(deltaTime);
					car.SetQualifyingWetness(Weather.Wetness);
					break;
				}
			}
		}

		/// <summary>
		/// Adds scaled time to the accumulator and runs 0.02 s physics steps. A dt of 0.05 gives
		/// two steps with 0.01 carried over. car.Update receives the caller's dt, while the physics
		/// calls receive the fixed step. Null cars are skipped, and the safety car does not collide
		/// with the track.
		/// </summary>
		protected void fixedUpdate(float dt)
		{
			float fixedDeltaTime = 0.02f;

			m_physTime += dt;

			for (; m_physTime >= fixedDeltaTime; m_physTime -= fixedDeltaTime)
			{
				for (int i = 0; i < Cars.NumCars; ++i)
				{
					ServerCar car = Cars.GetCar(i);

				    if (car == null)
				        continue;
                    
					car.Update(dt);
					car.UpdatePhysicsA(fixedDeltaTime);
					if (!car.IsSafetyCar)
						car.CollideWithTrack();
					// The overlap mask has bit n set for car n. Shifting it by i+1 keeps only
					// higher-index cars, so each pair collides once. For car 1 with mask 0b10100,
					// the shift by 2 leaves 0b101, which collides with cars 2 and 4.
					int v = i + 1;
					uint overlapping = car.GetOverlapCars() >> v;
					while (overlapping != 0)
					{
						ServerCar overlapCar = Cars.GetCar(v);
						if ((overlapping & 1) != 0)
							car.CollideWithCar(overlapCar);
						overlapping >>= 1;
						++v;
					}
					car.UpdatePhysicsB(fixedDeltaTime);
				}
			}
		}

		/// <summary>
		/// Same fixed-step accumulator as fixedUpdate but for the single qualifying car, with no
		/// track or car collisions.
		/// </summary>
		protected void qualifyingFixedUpdate(float dt)
		{
			float fixedDeltaTime = 0.02f;

			m_physTime += dt;

			ServerCar car = Cars.GetCar(qualifyingCar);

			for (; m_physTime >= fixedDeltaTime; m_physTime -= fixedDeltaTime)
			{
				// if mulitplayer this needs updating
				{
					car.Update(dt);
					car.UpdatePhysicsA(fixedDeltaTime);
					car.UpdatePhysicsB(fixedDeltaTime);
				}
			}
		}

		/// <summary>
		/// Builds a new setup for every team except the safety car. An ArgumentException is
		/// rethrown with the team's position in this filtered list added.
		/// </summary>
		public RaceReady.TeamSetup[] GetTeamSetups()
		{
			var teams = Cars.Teams.Where((teamInfo) => teamInfo.Team != Team.Safety).ToArray();
			RaceReady.TeamSetup[] result = new RaceReady.TeamSetup[teams.Length];
			for (int i = 0; i < teams.Length; ++i)
			{
				try
				{
					result[i] = GetTeamInfoSetup(teams[i]);
				}
				catch (ArgumentException ex)
				{
					throw new ArgumentException(string.Format("Error creating RaceReady.TeamSetup for team {0}: {1}",i, ex.Message));
				}
			}
			return result;
		}

		/// <summary>
		/// Needs two cars with non-empty driver GUID strings, which are parsed into Guid values.
		/// Power levels come from the first car's stats, cast to ushort.
		/// </summary>
		private RaceReady.TeamSetup GetTeamInfoSetup(TeamInfo teamInfo)
		{
			if (teamInfo == null) throw new ArgumentException("teamInfo is null");
			if (teamInfo.Cars == null) throw new ArgumentException("teamInfo.Cars is null");
			if (teamInfo.Cars.Length == 0) throw new ArgumentException("teamInfo.Cars length is 0");
			if (string.IsNullOrEmpty(teamInfo.Cars[0].DriverGUID)) throw new ArgumentException("teamInfo.Cars[0].DriverGUID is null or empty");
			if (string.IsNullOrEmpty(teamInfo.Cars[1].DriverGUID)) throw new ArgumentException("teamInfo.Cars[1].DriverGUID is null or empty");

			var carsOnTeam = Cars.GetTeamCars(teamInfo.Index);
			CarStats stats = carsOnTeam[0].CarStats;

			return new RaceReady.TeamSetup
			{
				TeamEnum = teamInfo.Team,
				TeamIndex = teamInfo.Index,
				Type = teamInfo.Type,
				DriverGUIDs = new Guid[]
				{
					new Guid(teamInfo.Cars[0].DriverGUID),
					new Guid(teamInfo.Cars[1].DriverGUID)
				},
				CarPowerLevel = (ushort) stats.GetCarPowerLevel(),
				Driver1PowerLevel = (ushort) stats.GetDriver1PowerLevel(),
				Driver2PowerLevel = (ushort) stats.GetDriver2PowerLevel()
			};
		}
		/// <summary>
		/// Valid player ids index m_playerStats, so messages claiming AI team ids are rejected.
		/// </summary>
		private bool isValidPlayerIndex(int playerId)
		{
			return playerId >= 0 && playerId < m_playerStats.Length;
		}

		private bool isValidDriverIndex(int driverIndex)
		{
			return driverIndex >= 0 && driverIndex < k_driversPerTeam;
		}

		/// <summary>
		/// Marks the sender's team as loaded and starts qualifying early only before qualifying has
		/// begun, when every team is loaded. Listeners are told in any mode.
		/// </summary>
		private void cmdQualifyingPlayerLoaded(QualifyingPlayerLoaded msg)
		{
			if (!isValidPlayerIndex(msg.Header.playerId))
				return;
			Cars.GetTeam(msg.Header.playerId).m_readyToStartQualifying = true;
			if ((m_raceMode == RaceMode.None || m_raceMode == RaceMode.WaitingForConnection) && Cars.Teams.All(t => t.m_readyToStartQualifying))
			{
				ChangeMode(RaceMode.Qualifying);
			}
			OnPlayerReadyToStartQualifying?.Invoke(msg.Header.playerId);
		}

		/// <summary>
		/// The end countdown starts here only during Qualifying and only when every team has
		/// finished its animation; RunQualifying also checks the same flags each tick.
		/// </summary>
		private void cmdQualifyingPlayerFinishedAnim(QualifyingPlayerFinishedAnim msg)
		{
			if (!isValidPlayerIndex(msg.Header.playerId))
				return;
			Cars.GetTeam(msg.Header.playerId).m_readyToStartQualifyingCountdown = true;
			if (m_raceMode == RaceMode.Qualifying && Cars.Teams.All(t => t.m_readyToStartQualifyingCountdown))
			{
				ChangeMode(RaceMode.QualifyingEndCountdown);
			}
		}
        
		/// <summary>
		/// Accepted only during the qualifying end countdown. Ready can be false, which un-readies
		/// the team and stops the countdown from being cut short.
		/// </summary>
		private void cmdQualifyingReadyUp(QualifyingPlayerReadyUp msg)
		{
			if (m_raceMode != RaceMode.QualifyingEndCountdown)
				return;
			if (!isValidPlayerIndex(msg.Header.playerId))
				return;
			Cars.GetTeam(msg.Header.playerId).m_qualifyingReadiedUp = msg.Ready;
			OnPlayerFinishedQualifying?.Invoke(msg.Header.playerId, msg.Ready);
		}

		/// <summary>
		/// Accepted only during the qualifying end countdown and overrides the weather-based tyres
		/// chosen when results were sent. Clients are not told here.
		/// </summary>
		private void cmdSetStartingTyres(SetStartingTyres message)
		{
			if (m_raceMode != RaceMode.QualifyingEndCountdown)
				return;
			if (!isValidPlayerIndex(message.Header.playerId) || !isValidDriverIndex(message.DriverIndex))
				return;

			ServerCar serverCar = Cars.GetCar(message.Header.playerId, message.DriverIndex);
			serverCar.CurrentTyres = message.TyreType;
		}

		/// <summary>
		/// Accepted in any mode; a tyre type of None cancels the planned stop. Leaving race mode
		/// clears these plans.
		/// </summary>
		private void cmdSetPitState(SetPitState message)
		{
			if (!isValidPlayerIndex(message.Header.playerId) || !isValidDriverIndex(message.DriverIndex))
				return;
			ServerCar serverCar = Cars.GetCar(message.Header.playerId, message.DriverIndex);
			serverCar.NextPitTyres = (ETyreType)message.TyreType;
			serverCar.PittingThisLap = (serverCar.NextPitTyres != ETyreType.None);
		}

		/// <summary>
		/// Accepted only in the race countdown or race, and echoed to every client.
		/// </summary>
		private void cmdSetDrivingStyle(SetDrivingStyle message)
		{
			if (m_raceMode != RaceMode.Race && m_raceMode != RaceMode.RaceCountdown)
				return;
			if (!isValidPlayerIndex(message.Header.playerId) || !isValidDriverIndex(message.DriverIndex))
				return;
			ServerCar serverCar = Cars.GetCar(message.Header.playerId, message.DriverIndex);
			serverCar.DrivingStyle = message.DrivingStyle;
			notifyClients(new DrivingStyleChanged(serverCar.CarIndex, serverCar.DrivingStyle));
		}

		/// <summary>
		/// Accepted only during the qualifying end countdown. The message's boost id, as a string,
		/// is compared with the guid of each boost the player owns, and the first match is
		/// equipped. An unknown id is logged and leaves the car's boost unchanged. The exceptions
		/// thrown here are caught by HandleNetworkMessage.
		/// </summary>
		private void cmdPlayerSetBoost(SetBoost message)
		{
			if (m_raceMode != RaceMode.QualifyingEndCountdown)
				return;
            if (message == null || message.Header == null)
            {
                throw new ArgumentNullException("message or header is null in SetBoost");
            }
			if (!isValidPlayerIndex(message.Header.playerId) || !isValidDriverIndex(message.DriverIndex))
				return;
			ServerCar serverCar = Cars.GetCar(message.Header.playerId, message.DriverIndex);
			if (serverCar == null)
            {
                throw new Exception(String.Format("Car {0}-{1} not found", message.Header.playerId, message.DriverIndex));
            }
            bool error = true;
            if (m_boosts == null)
            {
                throw new Exception("m_boosts is null");
            }
            foreach (var boost in m_boosts[message.Header.playerId])
			{
				if (boost == null) continue;
				if (message.BoostId.ToString() == boost.Guid)
				{
					serverCar.Boost = boost;
					error = false;
					break;
				}
			}
			if(error)
			{
				Console.WriteLine("Client tried to equip an unrecognised boost: " + message.BoostId);
			}
		}

		/// <summary>
		/// Forfeiting hands the team to AI; the race carries on without the player.
		/// </summary>
		private void cmdForfeitRace(ForfeitRace message)
		{
			var player = message.Header.playerId;
			if (!isValidPlayerIndex(player))
				return;
			handleDisconnection(player);
		}


		/// <summary>
		/// Local listeners get only car index and race time; clients also get the lap and sector
		/// numbers.
		/// </summary>
		internal void rpcCarHasFinishedSector(int carIndex, int lap, int sector, float raceTime)
		{
			if (OnCarHasFinishedSector != null)
				OnCarHasFinishedSector(carIndex, raceTime);
			notifyClients(new CarFinishedSector(carIndex, lap, sector, raceTime));
		}

		/// <summary>
		/// Times are gathered for all cars, by car index. Each player team gets its own packet,
		/// sent to the client whose index equals the team index, with both runs for each of its two
		/// drivers. It sends through m_networking directly, so Init must have run.
		/// </summary>
		private void rpcQualifyingResults()
		{
			Console.WriteLine("Sending qualifying results");
			float[] times = new float[Cars.NumCars];
			for (int i = 0; i < Cars.NumCars; ++i)
			{
				times[i] = Cars.GetCar(i).BestQualifyingLapTime;
			}

			WeatherType weather = Weather.QualifyingWeather;
			byte temperature = (byte)HMathf.RoundToInt(Weather.QualifyingTemperature);
			foreach (var team in Cars.Teams)
			{
				if (team.Type == ECarType.Player)
				{
					QualifyingRun[] Runs = new QualifyingRun[4];
					Runs[0] = team.Cars[0].GetQualifyingRun(1);
					Runs[1] = team.Cars[0].GetQualifyingRun(2);
					Runs[2] = team.Cars[1].GetQualifyingRun(1);
					Runs[3] = team.Cars[1].GetQualifyingRun(2);
					m_networking.SendMessageToClient(new QualifyingResults(weather, temperature, times, Runs), (byte)team.Index);
				}
			}

			if (OnQualifyingFinished != null)
				OnQualifyingFinished();
		}

		private void rpcRaceCountDown(int count)
		{
			if (OnRaceCountdown != null)
				OnRaceCountdown(count);

			notifyClients(new RaceCountDown((byte)count));
		}

		private void rpcRaceStarted()
		{
			if (OnRaceStarted != null)
				OnRaceStarted();

			notifyClients(new RaceStarted());
		}

		/// <summary>
		/// Listeners run first. A winning team of -1 becomes 255 in the byte cast. The returned
		/// handles are polled by UpdateTick in Finished mode.
		/// </summary>
		private void rpcRaceFinished()
		{
            if (OnRaceFinished != null)
                OnRaceFinished();
            
            var winningTeam = GetWinningTeam();
            
            m_raceFinishedHandles = m_networking.SendMessageToClientsWithHandle(new RaceFinished((byte)winningTeam));
		}

		/// <summary>
		/// Assumes teams 0 and 1 are the two head-to-head teams. Each packet carries the opponent's
		/// ready flag, client 0 gets the first team's packet and client 1 the second's, and only
		/// player-type teams are sent one. Local listeners receive the first packet.
		/// </summary>
		private void rpcQualifyingFinishCountdown(int count)
		{
			TeamInfo firstTeam = Cars.GetTeam(0);
			TeamInfo secondTeam = Cars.GetTeam(1);
			var firstPacket = new QualifyingFinishCountdown((ushort)count, secondTeam.m_qualifyingReadiedUp);
			var secondPacket = new QualifyingFinishCountdown((ushort)count, firstTeam.m_qualifyingReadiedUp);
			
	        if (OnQualifyFinishCountdown != null)
		        OnQualifyFinishCountdown(firstPacket);

	        if (firstTeam.Type == ECarType.Player)
		        m_networking.SendMessageToClient(firstPacket, 0);

	        if (secondTeam.Type == ECarType.Player)
		        m_networking.SendMessageToClient(secondPacket, 1);
        }

	    /// <summary>
	    /// Used for AI bots readying themselves; unlike cmdQualifyingReadyUp it does not check the
	    /// mode.
	    /// </summary>
	    private void rpcQualifyingPlayerReadyUp(int teamIndex, bool ready)
	    {
		    Cars.GetTeam(teamIndex).m_qualifyingReadiedUp = ready;
		    OnPlayerFinishedQualifying?.Invoke(teamIndex, ready);
	    }

		internal void rpcBeginPitStop(int carIndex, ETyreType nextTyres)
		{
			var msg = new TyresChangeStart(carIndex, nextTyres);
			notifyClients(msg);
			OnCarEnterPit?.Invoke(Cars.GetCar(carIndex));
		}

		internal void rpcSetTyres(int carIndex, ETyreType currentTyres)
		{
			var msg = new TyresChanged(carIndex, currentTyres);

			notifyClients(msg);
		}

		internal void rpcSetDrivingStyle(int carIndex, EDrivingStyle drivingStyle)
		{
			var msg = new DrivingStyleChanged(carIndex, drivingStyle);

			notifyClients(msg);
		}

		/// <summary>
		/// Once players have finished, raceLoop no longer refreshes rankings, so they are refreshed
		/// here whenever a car is removed. The broken-down counter drops by one, as the car was
		/// counted when it broke down or ran out of fuel.
		/// </summary>
		internal void rpcRemoveCarFromTrack(ServerCar car)
		{
			if (HavePlayersFinished())
			{
				Cars.UpdateRaceRank();
				Cars.updateTeamRankings();
			}
			--BrokenDownCarsOnTrack;

			notifyClients(new CarRemoved((byte)car.CarIndex));

			OnCarRemovedFromTrack?.Invoke(car);
		}

		/// <summary>
		/// Counts the car as broken down and informs clients, then listeners; RpcCarBrokenDown does
		/// the same in the reverse order.
		/// </summary>
		public void RpcCarOutOfFuel(ServerCar car, int driverIndex)
		{
			++BrokenDownCarsOnTrack;

			notifyClients(new CarOutOfFuel((byte) car.CarIndex));

			if(OnCarHasRetired != null)
				OnCarHasRetired(car, driverIndex);
		}

        public void RpcCarBrokenDown(ServerCar car, int driverIndex)
		{
			++BrokenDownCarsOnTrack;

			if (OnCarHasRetired != null)
				OnCarHasRetired(car, driverIndex);

			notifyClients(new CarBrokenDown((byte) car.CarIndex));
		}

		public void RpcComponentBrokenDown(ServerCar car, int componentIndex)
		{
			if (OnComponentBrokenDown != null)
				OnComponentBrokenDown(car, componentIndex);

			notifyClients(new ComponentBrokenDown((byte)car.CarIndex, (byte)componentIndex));
		}

		/// <summary>
		/// Sends the weather and temperature for the three forecast slots, plus the time of the
		/// next change on the race clock, e.g. elapsed 120 s with 45 s to go gives 165. Listeners
		/// get only the current weather.
		/// </summary>
		private void rpcSendWeatherUpdate()
		{
			WeatherType[] weatherTypes = new WeatherType[]
			{
				Weather.GetWeather(0), Weather.GetWeather(1), Weather.GetWeather(2)
			};
			byte[] temperatures = new byte[]
			{
				(byte) HMathf.RoundToInt(Weather.GetTemperature(0)),
				(byte) HMathf.RoundToInt(Weather.GetTemperature(1)),
				(byte) HMathf.RoundToInt(Weather.GetTemperature(2))
			};
			float nextTransitionAtTime = ElapsedRealTime + Weather.GetTimeToNextWeather();

			var packet = new WeatherUpdate(nextTransitionAtTime, weatherTypes, temperatures);

			notifyClients(packet);

			if (OnWeatherChanged != null)
				OnWeatherChanged(Weather.GetWeather());
		}

        /// <summary>
        /// Must run after the constructor and before Start or UpdateTick, because it creates the
        /// networking object. Teams are added in order: the safety car, player teams in player
        /// order, bot rivals, then AI teams.
        /// </summary>
        public void Init()
        {
			if(TrackLayout != null)
				TrackLayout.CacheSpanData();

			Weather.Init();

            m_networking = new ServerToClientNetworking(this, m_playerStats.Length, k_tickRateMs, m_playerConnectionSecrets);

			addSafetyCar();

			// Add player team(s)
            for (int p = 0; p < m_playerStats.Length; p++)
			{
                AddTeam(ECarType.Player, Team.Player, m_playerStats[p]);
			}

            // Add bot team(s)
            if (m_botRivalStats != null)
            {
                for (int r = 0; r < m_botRivalStats.Length; r++)
                {
                    AddTeam(ECarType.AIBot, Team.Rival, m_botRivalStats[r]);
                }
            }

            // Add AI teams
            for (int i = 0; i < m_aiTeamStats.Length; i++)
            {
	            // AI teams map to enum values starting at 2; reaching Team.Safety means there are
	            // too many, and setup throws.
	            Team team = (Team)(i + 2);
	            if (team == Team.Safety)
		            throw new ArgumentException("Too many teams!");
                AddTeam(ECarType.AI, team, m_aiTeamStats[i]);
            }
        }

        /// <summary>
        /// A live match sends the start report asynchronously and stays in Setup until the callback
        /// sets Running and WaitingForConnection. If the client already has a request pending, no
        /// new one is sent. Other matches switch at once.
        /// </summary>
        public void Start()
        {
	        if (LiveMatch)
	        {
		        if (m_restClient == null)
		        {
			        m_restClient = new ServerRESTClient(ServiceToken);
		        }
                
		        // Send 'OnMatchStart' asynchronously
		        if (!m_restClient.IsWaiting)
		        {
			        m_restClient.StartRace(m_series, onRaceStartReported);
		        }
                
		        SetState(SimulationInstanceState.Setup);
	        }
	        else
	        {
		        // Send loopback request
		        onRaceStartReported();
	        }
        }

        private void onRaceStartReported()
        {
            SetState(SimulationInstanceState.Running);
            ChangeMode(RaceMode.WaitingForConnection);
        }

        /// <summary>
        /// A live match reports results once and closes when the callback runs; other matches close
        /// at once.
        /// </summary>
        public void Stop()
        {
	        if (LiveMatch)
	        {
		        if (!m_reportedResults)
		        {
			        reportMatchResult(onRaceEndReported);
		        }
	        }
			else
			{
				// Send loopback request for testing
				onRaceEndReported();
			}
        }

        /// <summary>
        /// Reports results for the two head-to-head slots. AI teams score 0, and boost lists exist
        /// only for teams that used a boost, otherwise staying null. Levels are the negative use
        /// count. If the client is busy, nothing is sent, the callback does not run and
        /// m_reportedResults stays false, so a later Stop can try again.
        /// </summary>
        private void reportMatchResult(Action callback)
        {
	        if (LiveMatch)
	        {
		        if (m_restClient == null)
		        {
			        m_restClient = new ServerRESTClient(ServiceToken);
		        }

		        if (!m_restClient.IsWaiting)
		        {
			        object[] scores = new object[2];
			        List<object>[] guids = new List<object>[2];
			        List<object>[] levels = new List<object>[2];
			        for (int p = 0; p < 2; ++p)
			        {
				        var team = Cars.GetTeam(p);
				        scores[p] = team.Type == ECarType.Player ? team.Score : 0;

				        var cars = Cars.GetTeamCars(p);
				        foreach (ServerCar car in cars)
				        {
					        if (car.Boost != null && car.Boost.Used > 0)
					        {
						        if (guids[p] == null)
						        {
							        guids[p] = new List<object>();
						        }
						        if (levels[p] == null)
						        {
							        levels[p] = new List<object>();
						        }
						        guids[p].Add(car.Boost.Guid);
						        levels[p].Add(-car.Boost.Used);
					        }
				        }
			        }
        
			        var winner = GetWinningTeam();
			        Console.WriteLine("Player {0} Wins!", winner);
			        m_restClient.EndRace(m_series, winner, guids, levels, scores, callback);
			        m_reportedResults = true;
		        }
	        }
	        else
	        {
		        // for testing
		        m_reportedResults = true;
		        callback();
	        }
        }

        /// <summary>
        /// Candidates are player and rival teams with a race rank below 99. If none of them is a
        /// player team, including when there are no candidates, the result is -1. Otherwise the
        /// highest score wins and a tie goes to the better rank.
        /// </summary>
        public int GetWinningTeam()
        {
	        var team = Cars.Teams.Where((t) => t.IsPlayerOrRival && t.HighestRaceRank < 99);
	        
	        // If there was a disconnection, no-one should be awarded drivers points
	        if (team.All(info => info.Type != ECarType.Player))
	        {
		        return -1;
	        }
	        
	        var winner = team
                .OrderByDescending((t) => t.Score)
                .ThenBy((t) => t.HighestRaceRank)
                .ToArray();

            if (winner.Length > 0)
            {
                return winner[0].Index;
            }
            return -1;
        }

        private void onRaceEndReported()
        {
            SetState(SimulationInstanceState.Closed);
        }

        /// <summary>
        /// Every car forfeits, and the switch to Finished sends RaceFinished.
        /// </summary>
        public void Abort()
        {
	        foreach (var loopCar in Cars)
	        {
		        loopCar.ForfeitRace();
	        }

			ChangeMode(RaceMode.Finished);
		}

        /// <summary>
        /// Advances one fixed tick. A mode change inside WaitForConnection takes effect at once, so
        /// qualifying can run in the same tick. In Finished mode a running instance waits for
        /// RaceFinished acknowledgements, or for the timeout, before changing state. The
        /// disconnection and lifespan checks run in every mode.
        /// </summary>
        public void UpdateTick()
        {
            float tick = k_tickRate;
            m_networking.Update();
            if (m_raceMode == RaceMode.WaitingForConnection) 
            {
                WaitForConnection(tick);
            }

            if (m_raceMode == RaceMode.Qualifying)
            {
                RunQualifying(tick);
            }
            else if (m_raceMode == RaceMode.QualifyingEndCountdown)
            {
                runQualifyingCountdown(tick);
            }
            else if (m_raceMode == RaceMode.RaceCountdown)
            {
                runRaceCountdown(tick);
            }
            
            else if (m_raceMode == RaceMode.Race)
            {
                RunRace(tick);
            }
            else if (m_raceMode == RaceMode.Finished)
            {
	            if (GetState() == SimulationInstanceState.Running)
	            {
		            // Purge all pending messages to ensure the all messages are sent/received properly, if necessary
		            bool allMessagesWereReceived = true;
		            // Only set by rpcRaceFinished, which runs on every entry to Finished; null
		            // handles count as received.
		            foreach (var messageHandle in m_raceFinishedHandles)
		            {
			            if (messageHandle == null)
				            continue;
			            if (!messageHandle.WasReceived)
				            allMessagesWereReceived = false;
		            }

		            // Wait for the messages to be received properly
		            m_raceEndMessageTimeout -= tick;
		            if (allMessagesWereReceived || m_raceEndMessageTimeout <= 0)
		            {
			            Console.WriteLine("All clients have confirmed receipt of RaceFinished");
			            SetState(SimulationInstanceState.SetupFailed);
		            }
	            }
            }
            
            // A disconnected player team is handed to AI. The match ends when every session is
            // disconnected or the lifespan is exceeded, and with no sessions at all,
            // allDisconnected stays true.
            if (!IsFtue)	// In FTUEs, the player challenged should never back out
            {
                // If all remote players have disconnected, shut down the server and clean up
                var sessionStates = m_networking.GetConnectionState();
                bool allDisconnected = true;
                for (int i = 0; i < sessionStates.Count; i++)
                {
                    if (sessionStates[i] == SessionInfo.SessionConnectionState.Disconnected)
                    {
                        var team = Cars.GetTeam(i);
                        if (team.Type == ECarType.Player)
                        {
	                        handleDisconnection(i);
                        }
                    }
                    else
                    {
                        allDisconnected = false;
                    }
                }
            
                // Close matches that have become stale (presumably the Matchmaker server crapped out)
                double secondsSinceMatchStarted = (DateTime.Now - m_createdAt).TotalSeconds;
                if (secondsSinceMatchStarted > k_maxLifespanSeconds || allDisconnected)
                {
                    Console.WriteLine("Instance has been running for {0} seconds", secondsSinceMatchStarted);
                    ChangeMode(RaceMode.Finished);
                    SetState(SimulationInstanceState.SetupFailed);
                }
            }
        }

        public IList<ISessionMessageHandler> GetSessions()
        {
            return m_networking.GetSessions();
        }

        public SimulationInstanceState GetState()
        {
            return m_instanceState;
        }

        public void SetState(SimulationInstanceState state)
        {
            Console.WriteLine("STATE CHANGE: {0} => {1}", m_instanceState, state);
            m_instanceState = state;
        }

        public int GetUpdateFrequencyInMilliseconds()
        {
            return k_tickRateMs;
        }

        public void SetId(byte id)
        {
            m_instanceId = id;
        }

        public byte GetId()
        {
            return m_instanceId;
        }

		/// <summary>
		/// Scales the base warp for the current phase only; calls in other modes are ignored.
		/// TimeWarp 2 at speed 1.5 gives a scale of 3, so raceLoop takes three substeps.
		/// </summary>
		public void SetSpeed(float speed)
		{
			if (m_raceMode == RaceMode.Qualifying || m_raceMode == RaceMode.QualifyingEndCountdown)
			{
				m_qualifyingTimeScale = Rules.QualifyingTimeWarp * speed;
			}
			else if(m_raceMode == RaceMode.RaceCountdown || m_raceMode == RaceMode.Race)
			{
				m_raceTimeScale = Rules.TimeWarp * speed;
			}
		}

		/// <summary>
		/// Position in the array becomes both race and qualifying rank, counted from 1.
		/// </summary>
		public void OverrideGridPositions(int[] carIndices)
		{
			for (int i = 0; i < carIndices.Length; ++i)
			{
				var car = Cars.GetCar(carIndices[i]);
				car.RaceRank = i+1;
				car.QualifyingRank = i+1;
			}
		}

		/// <summary>
		/// Repeats the race set-up for every car without touching the safety car flag or tyres.
		/// </summary>
		public void DebugRestartRace()
		{
			if (!AllowDebugCommands)
				return;

			resetTimers();

			Cars.updateTeamRankings();
			foreach (var car in Cars)
			{
				if (car.IsSafetyCar)
					car.SetupSafety();
				else
					car.SetupRace();
			}

			ServerTick(GetTickUpdates());
		}

		/// <summary>
		/// Sets the lap count to the highest current lap of any player car, at least 1, so
		/// HavePlayersFinished ends the race when they complete it.
		/// </summary>
		public void CmdDebugMakeThisFinalLap()
		{
			if (!AllowDebugCommands)
				return;

			int lap = 1;
			for (int i = 0; i < Cars.NumCars; ++i)
			{
				var car = Cars.GetCar(i);
				if (car.IsPlayer)
				{
					lap = HMathf.Max(lap, car.CurrentLap);
				}
			}
			LapCount = lap;
		}

		/// <summary>
		/// Cars of the chosen team are placed at full track distance and all others are crashed.
		/// With the finishing timer already at its limit, the next raceLoop returns false and the
		/// race ends.
		/// </summary>
		public void CmdDebugEndMatch(DebugEndMatch request)
		{
			if (!AllowDebugCommands)
				return;

			for (int i = 0; i < Cars.NumCars; ++i)
			{
				var car = Cars.GetCar(i);
				car.DebugSetLap(LapCount);
				if (car.TeamIndex == request.WinningTeam)
					car.DebugSetTrackDistance(TrackLayout.TrackDistance);
				else
				{
					car.DebugSetTrackDistance(0);
					car.Crash();
				}
			}
			m_nextUpdateRank = 0;
			m_isRaceFinishing = true;
			m_raceFinishingTimer = Rules.TimeAtEndOfRace;
		}

		public void CmdDebugCarBreakdown(DebugCarBreakdown request)
		{
			if (!AllowDebugCommands)
				return;

			// The car index is not range-checked here; any exception is caught by
			// HandleNetworkMessage.
			Cars.GetCar(request.CarIndex).Crash();
		}
	}
}
