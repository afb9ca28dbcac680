/*
 * Runs an offline qualifying session between a minimum-loadout team and a maximum-loadout team,
 * then reports their average lap times per tyre type. The constructor loads track data and rules,
 * removes the countdowns, builds a ServerRace with a fixed random seed, and swaps in local
 * networking with two dummy clients. Run ticks the race until it reaches the race countdown. Each
 * tick it applies the configured weather and answers the clients' ready and lap-watched requests
 * with synthetic messages. GetAverageTimes reads the times recorded on the cars, so it belongs
 * after Run.
 */
using QuaroLia.Messages;
using Zalnovia.Core.UDP;
using System;
using System.Linq;

namespace QuaroLia
{
    public class QualifyingStatsRunner
    {
        private ServerRace m_race;
        /// <summary>
        /// These fields are static, so constructing another runner replaces the clients and
        /// networking seen by every instance.
        /// </summary>
        private static DummyClient[] clients = new DummyClient[2];
        private static ClientToLocalServerNetworking m_networking;

        /// <summary>
        /// This value and Temperature are written into the race weather on every tick of Run, so
        /// setting them before Run fixes them for the whole session.
        /// </summary>
        public float TrackWetness;
        public int Temperature = 20;

        private const int worstTeamIndex = 0; // indexed in order of CarStats array
        private const int bestTeamIndex = 1;

        public QualifyingStatsRunner(string trackName, int numLaps)
        {
            ServerTrackData trackData = DataService.GetTrackData(trackName);
            TrackLayout trackLayout = DataService.GetTrackLayoutByGUID(trackData.trackGuid);
            GameRules rules = DataService.GetRules();
            BoostRaceData[][] boostData = new BoostRaceData[0][];

            CarStats[] teams = new CarStats[]
            {
                CarStats.MinLoadout(),  // Worst team
                CarStats.MaxLoadout()   // Best team
            };

            rules.QualificationEndCountdown = 0.0f;
            rules.QualifyingTimeWarp = 1f;
            rules.RaceStartCountdown = 0.0f;
            rules.FakeQualifyingResults = false;
            rules.ConsistencyEffectsLapTimes = false;

            // Each compound gets numLaps qualifying laps, and those lap times are what getAvgTime
            // averages.
            rules.QualifyingLapsSoft = numLaps;
            rules.QualifyingLapsHard = numLaps;
            rules.QualifyingLapsWet = numLaps;

            F1ServerRaceInitializationObject raceInitInfo = new F1ServerRaceInitializationObject();
            raceInitInfo.LiveMatch = false;
            raceInitInfo.Series = 0;
            raceInitInfo.layout = trackLayout;
            raceInitInfo.weather = trackData.weather;
            raceInitInfo.gameRules = rules;
            raceInitInfo.TrackData = trackData;
            // Both teams enter as players, matching the two dummy clients with ids 0 and 1.
            raceInitInfo.players = new CarStats[] { teams[0], teams[1] };
            raceInitInfo.botRivals = null;
            // With only two teams this is Skip(2).Take(0), so there are no AI teams.
            raceInitInfo.aiTeams = teams.Skip(2).Take(teams.Length - 2).ToArray();
            raceInitInfo.boosts = boostData;
            raceInitInfo.secrets = new string[2];

            m_race = new ServerRace(raceInitInfo);
            // The fixed seed is set before Init, so anything drawing from ServerRace.Rnd gets the
            // same sequence on each run.
            ServerRace.Rnd = new System.Random(123);
            m_race.Init();

            m_networking = new ClientToLocalServerNetworking(m_race);
            m_race.ReplaceNetworking(m_networking);

            for (ushort i = 0; i < 2; i++)
            {
                clients[i] = new DummyClient(i);
                m_networking.AddClient(clients[i]);
            }
            m_race.OnQualifyingFinished += logQualifyingFinished;
        }

        public void Run()
        {
            float time = 0.0f;
            m_race.Start();

            // Reaching RaceCountdown means qualifying is over, so the loop stops before any race
            // is simulated.
            while (m_race.Mode != RaceMode.RaceCountdown)
            {
                // Reapplied before every tick so the race's own weather changes cannot move these
                // values; min and max equal pins the temperature.
                m_race.Weather.m_trackWetness = TrackWetness;
                m_race.Weather.MinTemperature = Temperature;
                m_race.Weather.MaxTemperature = Temperature;

                m_race.UpdateTick();
                time += ServerRace.k_tickRate;

                // Client requests are only answered while waiting for connections or during
                // qualifying.
                if (m_race.Mode == RaceMode.WaitingForConnection || m_race.Mode == RaceMode.Qualifying)
                {
                    for (ushort i = 0; i < 2; i++)
                    {
                        if (clients[i].NeedsToSendReadyMessage)
                        {
                            fakePlayerLoadedMessage(i);
                            // Clearing the flag after sending means each request produces exactly
                            // one message.
                            clients[i].NeedsToSendReadyMessage = false;
                        }

                        if (clients[i].NeedsToSendLapWatchedMessage)
                        {
                            fakePlayerFinishedQualifyingAnimMessage(i);
                            clients[i].NeedsToSendLapWatchedMessage = false;
                        }
                    }
                }
            }

            m_race.Stop();

            // Spins without sleeping until the simulation leaves the Active state.
            while (m_race.GetState() == SimulationInstanceState.Active)     // do nothing while we wait for qualifying to be stopped
            {
            }
        }

        private void fakePlayerLoadedMessage(ushort playerID)
        {
            // Only the player id is filled in, and the message goes straight to the race rather
            // than through the networking layer.
            QualifyingPlayerLoaded msg = new QualifyingPlayerLoaded();
            msg.Header = new ZalnoviaUDPProtocolHeader();
            msg.Header.playerId = playerID;
            m_race.HandleNetworkMessage(msg);
        }

        private void fakePlayerFinishedQualifyingAnimMessage(ushort playerID)
        {
            QualifyingPlayerFinishedAnim msg = new QualifyingPlayerFinishedAnim();
            msg.Header = new ZalnoviaUDPProtocolHeader();
            msg.Header.playerId = playerID;
            m_race.HandleNetworkMessage(msg);
        }

        private void logQualifyingFinished()
        {
            Console.WriteLine("######## Qualifying finished ########");
        }

        /// <summary>
        /// Returns the average qualifying times per tyre type, best then worst
        /// </summary>
        public float[] GetAverageTimes()
        {
            float softTimeWorst = getAvgTime(ETyreType.Soft, worstTeamIndex);
            float softTimeBest = getAvgTime(ETyreType.Soft, bestTeamIndex);
            float hardTimeWorst = getAvgTime(ETyreType.Hard, worstTeamIndex);
            float hardTimeBest = getAvgTime(ETyreType.Hard, bestTeamIndex);
            float wetTimeWorst = getAvgTime(ETyreType.Wet, worstTeamIndex);
            float wetTimeBest = getAvgTime(ETyreType.Wet, bestTeamIndex);

            Console.WriteLine("Soft tyre best: {0} worst: {1}", softTimeBest, softTimeWorst);
            Console.WriteLine("Hard tyre best: {0} worst: {1}", hardTimeBest, hardTimeWorst);
            Console.WriteLine("Wet tyre best: {0} worst: {1}", wetTimeBest, wetTimeWorst);

            // Order is soft best, soft worst, hard best, hard worst, wet best, wet worst.
            return new float[] { softTimeBest, softTimeWorst, hardTimeBest, hardTimeWorst, wetTimeBest, wetTimeWorst };
        }

        /// <summary>
        /// Averages the two cars of one team with equal weight, each car contributing the mean of
        /// its own times on that tyre. For example, car means of 80 and 82 give 81. LINQ Average
        /// throws if a car has no times for the tyre.
        /// </summary>
        private float getAvgTime(ETyreType type, int teamIndex)
        {
            ServerCar worseCar = m_race.Cars.GetCar(teamIndex, 0);
            ServerCar betterCar = m_race.Cars.GetCar(teamIndex, 1);

            float avg = worseCar.GetQualifyingTimes(type).Average();
            avg += betterCar.GetQualifyingTimes(type).Average();
            avg /= 2.0f;
            return avg;
        }
    }

}
