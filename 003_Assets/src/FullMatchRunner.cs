/*
 * Drives a whole race headlessly from the console. The constructor builds a ServerRace with a
 * fixed random seed, routes its networking through an in-process loopback with two DummyClient
 * receivers, makes all four cars of teams 0 and 1 AI bots, and pre-sets their qualifying ready
 * flags. Start then runs one UpdateTick per loop pass on a new thread until the race reports
 * Finished, and prints tick and timing figures. In the connection and qualifying modes, run
 * injects loaded and finished-animation messages for each dummy client that has flagged it needs
 * one.
 */
using QuaroLia;
using QuaroLia.Messages;
using Zalnovia.Core.UDP;
using System;
using System.Threading;
using UnityEngine;
using UnityEngineNetStandard;

namespace QuaroLia
{
    public class FullMatchRunner
    {
        ServerRace m_race;
        /// <summary>
        /// Static, as is clients, so constructing a second runner replaces the first runner's
        /// networking and dummy clients.
        /// </summary>
        static ClientToLocalServerNetworking m_networking;
        
        static DummyClient[] clients = new DummyClient[2];

        const int worstTeamIndex = 0;
        const int bestTeamIndex = 1;

        public float TrackWetness;
        private int m_tickRate;

        public FullMatchRunner (F1ServerRaceInitializationObject init, int tickRate)
        {
            m_race = new ServerRace(init);
            m_tickRate = tickRate;
            // Seeded before Init so that draws through the static ServerRace.Rnd repeat from one
            // run to the next.
            ServerRace.Rnd = new System.Random(123);
            m_race.Init();

            m_networking = new ClientToLocalServerNetworking(m_race);
            m_race.ReplaceNetworking(m_networking);
            for (int i = 0; i < 2; i++)
            {
                clients[i] = new DummyClient((ushort)i);
                m_networking.AddClient(clients[i]);
            }
            m_race.OnCarEnterPit += OnCarFinishedPitStop;
            m_race.OnCarRemovedFromTrack += OnCarRemovedFromTrack;

            // Each team needs at least two cars, because indexes 0 and 1 are written below.
            ServerCar[] worstTeam = m_race.Cars.GetTeamCars(worstTeamIndex);
            ServerCar[] bestTeam = m_race.Cars.GetTeamCars(bestTeamIndex);

            // Both AI bots
            worstTeam[0].Type = ECarType.AIBot;
            worstTeam[1].Type = ECarType.AIBot;
            bestTeam[0].Type = ECarType.AIBot;
            bestTeam[1].Type = ECarType.AIBot;

            TeamInfo worstTeamInfo = m_race.Cars.GetTeam(worstTeamIndex);
            TeamInfo bestTeamInfo = m_race.Cars.GetTeam(bestTeamIndex);

            // Skip the qualifying ready-up steps for both teams.
            worstTeamInfo.m_qualifyingReadiedUp = true;
            worstTeamInfo.m_readyToStartQualifying = true;
            worstTeamInfo.m_readyToStartQualifyingCountdown = true;
            bestTeamInfo.m_qualifyingReadiedUp = true;
            bestTeamInfo.m_readyToStartQualifying = true;
            bestTeamInfo.m_readyToStartQualifyingCountdown = true;
       }

        public int ElapsedTicks { get; private set; }

        public void Start ()
        {
            float result = 0f;
            System.Diagnostics.Stopwatch stopWatch = System.Diagnostics.Stopwatch.StartNew();
            m_race.Start();
            // The loop sleeps m_tickRate milliseconds between launches and does not join the
            // thread, so a tick that runs longer than that overlaps the next run call.
            while (m_race.Mode != RaceMode.Finished)
            {
                // Off thread to enable testing multithreading
                ThreadStart t = new ThreadStart (run);
                Thread thread = new Thread(t);
                thread.Start();
                Thread.Sleep(m_tickRate);
            }
            m_race.Stop();
            // Waits out the Stopping state, so the real-time figure includes shutdown.
            while (m_race.GetState() == Zalnovia.Core.UDP.SimulationInstanceState.Stopping)
            {
                // Do nothing for this test.
            }
            stopWatch.Stop();
            Console.WriteLine ("Elapsed ticks {0}", ElapsedTicks);
            Console.WriteLine ("Elapsed simulation time {0}ms", HMathf.RoundToInt(result * 1000f));
            Console.WriteLine ("Elapsed real time {0}ms", stopWatch.ElapsedMilliseconds);
        }

        void OnCarRemovedFromTrack (ServerCar car)
        {
            Console.WriteLine ("Car {0} is out of the race", car.CarIndex);
        }

        void OnCarFinishedPitStop (ServerCar car)
        {
            // The pit number adds 1 to NumPitStops, so a car with no stops recorded yet prints pit
            // 1.
            Console.WriteLine ("Car {0} ({1}) makes pit {2} after {3} laps. {4}->{5} tyres (Fixing breakdown: {6})", car.CarIndex, car.Type, car.NumPitStops + 1, car.TotalLapProgress, car.CurrentTyres, car.NextPitTyres, car.IsBrokenDown);
        }

        public int Temperature = 20;
        void run ()
        {
            System.Diagnostics.Stopwatch stopWatch = System.Diagnostics.Stopwatch.StartNew();
            // Wetness and temperature are reapplied every tick. Because min equals max, the
            // temperature is held at Temperature, which is 20 by default.
            m_race.Weather.m_trackWetness = TrackWetness;
            m_race.Weather.MinTemperature = Temperature;
            m_race.Weather.MaxTemperature = Temperature;
            m_race.UpdateTick();
            ElapsedTicks++;
            if (m_race.Mode == RaceMode.WaitingForConnection ||
                 m_race.Mode == RaceMode.Qualifying) 
            {
                for (ushort i = 0; i < 2; ++i)
                {
                    // Each flag is cleared after its message is injected, so one request yields
                    // one message. The message goes straight to HandleNetworkMessage with the
                    // client index as player id and skips the byte round-trip.
                    if (clients[i].NeedsToSendReadyMessage)
                    {
                        fakePlayerLoadedMessage(i);
                        clients[i].NeedsToSendReadyMessage = false;
                    }
                    if (clients[i].NeedsToSendLapWatchedMessage)
                    {
                        fakePlayerFinishedQualifyingAnimMessage(i);
                        clients[i].NeedsToSendLapWatchedMessage = false;
                    }
                }
            }
            stopWatch.Stop();
            // The budget is 1000/30, about 33.3 ms. Since elapsed time is in whole milliseconds, a
            // 33 ms tick passes and a 34 ms tick throws.
            if (stopWatch.ElapsedMilliseconds > 1000F / 30F) 
            {
                throw new Exception("Slow tick in " + m_race.Mode);
            }
        }

        private void fakePlayerLoadedMessage (ushort playerID)
        {
            QualifyingPlayerLoaded msg = new QualifyingPlayerLoaded();
            msg.Header = new ZalnoviaUDPProtocolHeader();
            msg.Header.playerId = playerID;
            m_race.HandleNetworkMessage(msg);
        }

        private void fakePlayerFinishedQualifyingAnimMessage (ushort playerID)
        {
            QualifyingPlayerFinishedAnim msg = new QualifyingPlayerFinishedAnim();
            msg.Header = new ZalnoviaUDPProtocolHeader();
            msg.Header.playerId = playerID;
            m_race.HandleNetworkMessage(msg);
        }
    }
}
