using System.Collections.Generic;
using QuaroLia;
using QuaroLia.Messages;
using Zalnovia.Core.UDP;

namespace Tests.Simulation
{
    // Records what a local client receives.
    public class RecordingClient : IClientNetworkReceiver
    {
        public readonly List<UDPMessageBase> Received = new List<UDPMessageBase>();
        private readonly int m_team;

        public RecordingClient(int team)
        {
            m_team = team;
        }

        public int PlayerTeamIndex => m_team;

        public void HandleNetworkMessage(UDPMessageBase request)
        {
            lock (Received)
            {
                Received.Add(request);
            }
        }
    }

    // A race from the shipped data, two player teams on local clients, no countdowns, ticked by hand.
    public class SimulationRace
    {
        public readonly ServerRace Race;
        public readonly RecordingClient[] Clients = { new RecordingClient(0), new RecordingClient(1) };
        public int Ticks;
        private readonly bool[] m_loaded = new bool[2];
        private readonly bool[] m_watchedLap = new bool[2];

        public SimulationRace(int seed, int aiTeams = 0, System.Action<F1ServerRaceInitializationObject> setup = null)
        {
            F1ServerRaceInitializationObject init = DedicatedServer.Program.CreateMatch(aiTeams);
            init.gameRules.RaceStartCountdown = 0f;
            init.gameRules.QualificationEndCountdown = 0f;
            setup?.Invoke(init);
            Race = new ServerRace(init);
            ServerRace.Rnd = new System.Random(seed);
            Race.Init();
            ClientToLocalServerNetworking networking = new ClientToLocalServerNetworking(Race);
            Race.ReplaceNetworking(networking);
            networking.AddClient(Clients[0]);
            networking.AddClient(Clients[1]);
            Race.Start();
        }

        public void Send(ushort player, UDPMessageBase message)
        {
            message.Header = new ZalnoviaUDPProtocolHeader();
            message.Header.playerId = player;
            Race.HandleNetworkMessage(message);
        }

        public void Tick()
        {
            Race.UpdateTick();
            Ticks++;
            for (ushort p = 0; p < 2; p++)
            {
                if (!m_loaded[p] && ReceivedBy<RaceReady>(p).Count > 0)
                {
                    m_loaded[p] = true;
                    Send(p, new QualifyingPlayerLoaded());
                }
                if (!m_watchedLap[p] && ReceivedBy<QualifyingResults>(p).Count > 0)
                {
                    m_watchedLap[p] = true;
                    Send(p, new QualifyingPlayerFinishedAnim());
                }
            }
        }

        public bool TickUntil(System.Func<bool> condition, int maxTicks)
        {
            for (int i = 0; i < maxTicks; i++)
            {
                if (condition())
                {
                    return true;
                }
                Tick();
            }
            return condition();
        }

        public List<T> ReceivedBy<T>(int team) where T : UDPMessageBase
        {
            lock (Clients[team].Received)
            {
                return Clients[team].Received.FindAll(m => m is T).ConvertAll(m => (T)m);
            }
        }
    }
}
