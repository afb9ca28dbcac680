using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;
using Zalnovia.Core.UDP;

namespace Tests.Udp
{
    public class SessionTests : IDisposable
    {
        private readonly string m_secret = Guid.NewGuid().ToString();
        private readonly int m_serverPort = UdpLoop.FreePort();
        private readonly List<Action> m_stops = new List<Action>();

        public SessionTests()
        {
            SessionInfo.serverId = "SRV00001".ToCharArray();
        }

        public void Dispose()
        {
            m_stops.ForEach(stop => stop());
        }

        private TestServerEnd Server(params string[] secrets)
        {
            var server = new TestServerEnd(m_serverPort, secrets);
            m_stops.Add(server.Stop);
            return server;
        }

        private TestClientEnd Client(string secret, ushort playerId = 0)
        {
            var client = new TestClientEnd(UdpLoop.ClientSession(m_serverPort, secret, playerId), UdpLoop.FreePort());
            m_stops.Add(client.Stop);
            return client;
        }

        [Fact]
        public void ReliableMessages_AreAckedBothWays_AndADroppedOneIsSentAgain()
        {
            var server = Server(m_secret);
            var client = Client(m_secret);
            SessionInfo clientInfo = client.GetSessionInfo();
            clientInfo.retryTimeout = 200;
            bool dropped = false;
            server.Drop = m => m.message is TestCommand && !dropped && (dropped = true);
            Action step = () => { client.Step(); server.Step(); };

            client.QueueSendMessage(new TestCommand(5));
            UdpLoop.Until(() => server.Received.Count > 0, step);
            Assert.True(dropped);
            Assert.Equal(5, ((TestCommand)Assert.Single(server.Received)).value);

            MessageHandle handle = server.Sessions[0].QueueSendMessageWithHandle(new TestCommand(9));
            UdpLoop.Until(() => handle.WasReceived && clientInfo.sentMessages.Count == 0, step);
            Assert.Equal(9, ((TestCommand)Assert.Single(client.Received)).value);
            Assert.Empty(server.Sessions[0].GetSessionInfo().sentMessages);
        }

        [Fact]
        public void UnreliableUpdates_TheLatestOfATypeWins()
        {
            var server = Server(m_secret);
            var client = Client(m_secret);
            var arrived = new List<ReceivedMessage>();

            client.QueueSendMessage(new TestUpdate(1));
            client.QueueSendMessage(new TestUpdate(2));
            client.Step();
            Thread.Sleep(50);
            client.QueueSendMessage(new TestUpdate(3));
            UdpLoop.Until(() => arrived.Count(m => m.message is TestUpdate) == 2, () => { client.Step(); arrived.AddRange(server.Take()); });
            Assert.Equal(new uint[] { 2, 3 }, arrived.Select(m => m.message).OfType<TestUpdate>().Select(u => u.value));

            arrived.Reverse();
            arrived.ForEach(server.Sessions[0].ReceiveMessage);
            Assert.Equal(3u, ((TestUpdate)Assert.Single(server.Sessions[0].GetReceivedMessages())).value);
        }

        [Fact]
        public void Ping_CarriesTheAck_AndKeepsTheRoundTripTime()
        {
            var server = Server(m_secret);
            var client = Client(m_secret);
            SessionInfo clientInfo = client.GetSessionInfo();

            client.QueueSendMessage(new TestCommand(1));
            client.Step();
            Thread.Sleep(60);
            UdpLoop.Until(() => server.Sessions[0].GetSessionInfo().remoteAddress != null, server.Step);
            UdpLoop.Until(() => clientInfo.sentMessages.Count == 0, client.Step);

            Assert.InRange(clientInfo.debugStats.runningExponentialRTT, 30f, 1000f);
            Assert.Equal(SessionInfo.SessionConnectionState.Connected, clientInfo.GetState());
        }

        [Fact]
        public void ProofOfIdentity_TheRightSecretValidates_AWrongOneIsRefused()
        {
            var server = Server(m_secret, Guid.NewGuid().ToString());
            var player0 = Client(m_secret, 0);
            var impostor = Client(Guid.NewGuid().ToString(), 1);

            player0.QueueSendMessage(new TestCommand(1));
            impostor.QueueSendMessage(new TestCommand(2));
            UdpLoop.Until(() => server.Sessions.All(s => s.GetSessionInfo().remoteAddress != null), () => { player0.Step(); impostor.Step(); server.Step(); });
            server.Step();

            Assert.Equal(1, ((TestCommand)Assert.Single(server.Received)).value);
        }

        [Fact]
        public void Redirect_MovesTheSessionToItsNewPlayerInstanceAndServer()
        {
            var server = Server(m_secret);
            var client = Client(m_secret);
            SessionInfo clientInfo = client.GetSessionInfo();
            UdpLoop.Until(() => server.Sessions[0].GetSessionInfo().remoteAddress != null, () => { client.Step(); server.Step(); });

            server.Sessions[0].QueueSendMessage(new UDPBaseRedirectMessage(7, 3, "SRV00002", 200));
            UdpLoop.Until(() => clientInfo.playerId == 7, () => { client.Step(); server.Step(); });
            Assert.Equal(3, clientInfo.sessionID);
            Assert.Equal("SRV00002", new string(SessionInfo.serverId));
            Assert.Equal(200, clientInfo.updateFrequnecyInMilliseconds);

            var arrived = new List<ReceivedMessage>();
            client.QueueSendMessage(new TestCommand(4));
            UdpLoop.Until(() => arrived.Any(m => m.message is TestCommand), () => { client.Step(); arrived.AddRange(server.Take()); });
            ZalnoviaUDPProtocolHeader header = arrived.First(m => m.message is TestCommand).message.Header;
            Assert.Equal(((ushort)7, (byte)3, "SRV00002"), (header.playerId, header.sessionID, new string(header.serverId)));
        }
    }
}
