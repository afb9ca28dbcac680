// Stands in for the game's dedicated race server host: one UDP socket on 127.0.0.1 routing datagrams to the race sessions and ticking the races.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QuaroLia;
using Zalnovia.Core.UDP;

namespace DedicatedServer
{
    public class RaceHost : IDisposable
    {
        private readonly UdpClient m_socket;
        private readonly Func<byte, ServerRace> m_createRace;
        private const long k_askAgainMs = 1000;
        private readonly Dictionary<byte, ServerRace> m_races = new Dictionary<byte, ServerRace>();
        private readonly Dictionary<byte, long> m_askAgainAt = new Dictionary<byte, long>();
        private readonly F1UDPMessageFactory m_factory = new F1UDPMessageFactory();
        private readonly ByteArrayReader m_reader = new ByteArrayReader();
        private volatile bool m_stop;

        public int Port { get; }
        public int RacesFinished { get; private set; }

        // createRace returns the race for a session (instance) id, or null to ignore that session (asked again a second later:
        // a match that waits for its second player, or has finished)
        public RaceHost(int port, string serverId, Func<byte, ServerRace> createRace)
        {
            SessionInfo.serverId = serverId.ToCharArray();
            m_createRace = createRace;
            m_socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Port = ((IPEndPoint)m_socket.Client.LocalEndPoint).Port;
        }

        // Ticks every race at its update frequency until maxRaces have finished (0: until stopped)
        public void Run(int maxRaces)
        {
            Stopwatch clock = Stopwatch.StartNew();
            long nextTick = 0;
            while (!m_stop && (maxRaces == 0 || RacesFinished < maxRaces))
            {
                Receive();
                if (clock.ElapsedMilliseconds >= nextTick)
                {
                    nextTick += ServerRace.k_tickRateMs;
                    Tick();
                }
                Thread.Sleep(1);
            }
        }

        public void Stop()
        {
            m_stop = true;
        }

        private void Receive()
        {
            while (m_socket.Available > 0)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] datagram;
                try
                {
                    datagram = m_socket.Receive(ref sender);
                }
                catch (SocketException)
                {
                    continue;
                }
                try
                {
                    m_reader.SetBytes(datagram);
                    ZalnoviaUDPProtocolHeader header = new ZalnoviaUDPProtocolHeader(m_reader);
                    UDPMessageBase message = null;
                    if (header.protocolId == (byte)ProtocolIds.UDPBase)
                    {
                        message = UDPBaseMessageFactory.DeserializeMessage(header.messageType, m_reader);
                    }
                    else if (header.protocolId == (byte)ProtocolIds.QuaroLia)
                    {
                        message = m_factory.DeserializeMessage(header.messageType, m_reader);
                    }
                    ServerRace race = GetRace(header.sessionID);
                    if (message == null || race == null)
                    {
                        continue;
                    }
                    message.Header = header;
                    IList<ISessionMessageHandler> sessions = race.GetSessions();
                    if (header.playerId < sessions.Count)
                    {
                        ((DefaultSessionMessageHandler)sessions[header.playerId]).ReceiveMessage(new ReceivedMessage(message, sender));
                    }
                }
                catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine("Dropped a malformed datagram from {0}: {1}", sender, e.Message);
                }
            }
        }

        private ServerRace GetRace(byte sessionId)
        {
            ServerRace race;
            if (!m_races.TryGetValue(sessionId, out race))
            {
                if (Environment.TickCount64 < m_askAgainAt.GetValueOrDefault(sessionId))
                {
                    return null;
                }
                race = m_createRace(sessionId);
                if (race == null)
                {
                    m_askAgainAt[sessionId] = Environment.TickCount64 + k_askAgainMs;
                    return null;
                }
                Console.WriteLine("Hosting race instance {0}", sessionId);
                m_races.Add(sessionId, race);
            }
            return race;
        }

        private void Tick()
        {
            List<byte> closed = new List<byte>();
            foreach (KeyValuePair<byte, ServerRace> entry in m_races)
            {
                ServerRace race = entry.Value;
                SimulationInstanceState state = race.GetState();
                if (state == SimulationInstanceState.Running || state == SimulationInstanceState.Setup)
                {
                    race.UpdateTick();
                }
                else if (state == SimulationInstanceState.SetupFailed)
                {
                    race.Stop();
                }
                else if (state == SimulationInstanceState.Closed)
                {
                    closed.Add(entry.Key);
                }
                Send(race);
            }
            foreach (byte sessionId in closed)
            {
                Console.WriteLine("Race instance {0} closed", sessionId);
                m_races.Remove(sessionId);
                RacesFinished++;
            }
        }

        private void Send(ServerRace race)
        {
            foreach (ISessionMessageHandler handler in race.GetSessions())
            {
                DefaultSessionMessageHandler session = (DefaultSessionMessageHandler)handler;
                SessionInfo info = session.GetSessionInfo();
                foreach (UDPMessageBase message in session.GetMessagesToSend())
                {
                    List<byte> bytes = new List<byte>();
                    message.SerializeHeader(bytes);
                    message.Serialize(bytes);
                    m_socket.Send(bytes.ToArray(), bytes.Count, info.remoteAddress);
                    info.TrackSent(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), message);
                }
            }
        }

        public void Dispose()
        {
            m_socket.Dispose();
        }
    }
}
