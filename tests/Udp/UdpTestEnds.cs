using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using Zalnovia.Core.UDP;

namespace Tests.Udp
{
    // A command (reliable) and an update (unreliable) of the game's protocol, as 003's messages are written.
    public class TestCommand : UDPReliableMessageBase
    {
        public byte value;

        public TestCommand() { }
        public TestCommand(byte value) { this.value = value; }
        public override int GetProtocolId() { return (int)ProtocolIds.F1; }
        public override int GetMessagePayloadType() { return 1; }
        public override void Serialize(List<byte> bytes) { bytes.Add(value); }
        public override void Deserialize(ByteArrayReader reader) { value = reader.ReadByte(); }
    }

    public class TestUpdate : UDPUnreliableMessageBase
    {
        public uint value;

        public TestUpdate() { }
        public TestUpdate(uint value) { this.value = value; }
        public override int GetProtocolId() { return (int)ProtocolIds.F1; }
        public override int GetMessagePayloadType() { return 2; }
        public override void Serialize(List<byte> bytes) { bytes.AddRange(BitConverter.GetBytes(value)); }
        public override void Deserialize(ByteArrayReader reader) { value = reader.ReadUInt32(); }
    }

    public class TestMessageFactory : UDPMessageFactory
    {
        public UDPMessageBase DeserializeMessage(int messageType, ByteArrayReader reader)
        {
            UDPMessageBase message = messageType == 1 ? new TestCommand() : messageType == 2 ? new TestUpdate() : null;
            message?.Deserialize(reader);
            return message;
        }
    }

    // The client end, as 003's ClientSessionMessageHandler joins a session to its socket.
    public class TestClientEnd : DefaultSessionMessageHandler
    {
        private ZalnoviaUDPClient m_client = new ZalnoviaUDPClient();

        public TestClientEnd(SessionInfo info, int localPort) : base(info)
        {
            m_client.Init(localPort, info.requiredProtocolId, new TestMessageFactory());
            m_client.Start();
        }

        public List<UDPMessageBase> Received = new List<UDPMessageBase>();

        public void Step()
        {
            foreach (var received in m_client.GetMessages())
            {
                if (received.message.Header.sessionID == sessionInfo.sessionID)
                {
                    ReceiveMessage(received);
                }
            }
            Received.AddRange(GetReceivedMessages());
            foreach (var message in GetMessagesToSend())
            {
                m_client.Send(message, sessionInfo);
            }
        }

        public void Stop()
        {
            m_client.Stop();
        }

        public override bool ValidateMessage(ReceivedMessage messageBase)
        {
            return true;
        }
    }

    // The server end: one socket and a session per player, as the dedicated host drives ServerToClientNetworking's sessions.
    public class TestServerEnd
    {
        private ZalnoviaUDPClient m_client = new ZalnoviaUDPClient();

        public List<ServerSessionMessageHandler> Sessions = new List<ServerSessionMessageHandler>();
        public List<UDPMessageBase> Received = new List<UDPMessageBase>();
        public Func<ReceivedMessage, bool> Drop = m => false;

        public TestServerEnd(int port, params string[] secrets)
        {
            for (ushort i = 0; i < secrets.Length; i++)
            {
                SessionInfo info = new SessionInfo(ProtocolIds.F1, 0, 0, i, true);
                info.SetSecret(secrets[i]);
                Sessions.Add(new ServerSessionMessageHandler(info));
            }
            m_client.Init(port, ProtocolIds.F1, new TestMessageFactory());
            m_client.Start();
        }

        public List<ReceivedMessage> Take()
        {
            return m_client.GetMessages();
        }

        public void Step()
        {
            foreach (var received in m_client.GetMessages())
            {
                var session = Sessions.Find(s => s.GetSessionInfo().playerId == received.message.Header.playerId);
                if (session != null && !Drop(received))
                {
                    session.ReceiveMessage(received);
                }
            }
            foreach (var session in Sessions)
            {
                Received.AddRange(session.GetReceivedMessages());
                foreach (var message in session.GetMessagesToSend())
                {
                    m_client.Send(message, session.GetSessionInfo());
                }
            }
        }

        public void Stop()
        {
            m_client.Stop();
        }
    }

    public static class UdpLoop
    {
        public static int FreePort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
        }

        public static SessionInfo ClientSession(int serverPort, string secret, ushort playerId = 0)
        {
            SessionInfo info = new SessionInfo(ProtocolIds.F1, 0, 0, playerId);
            info.SetSecret(secret);
            info.remoteAddress = new IPEndPoint(IPAddress.Loopback, serverPort);
            return info;
        }

        public static void Until(Func<bool> done, Action step, int timeoutMs = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out");
                step();
                Thread.Sleep(1);
            }
        }
    }
}
