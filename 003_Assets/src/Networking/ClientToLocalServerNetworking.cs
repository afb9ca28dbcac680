/*
 * Loopback transport that lets a server and its clients talk inside one process through both
 * networking interfaces. Every send serializes the message to bytes and rebuilds it with
 * F1UDPMessageFactory from its payload type. Receivers therefore get a new object built from the
 * bytes rather than the sender's instance, and delivery is a synchronous HandleNetworkMessage
 * call. Session queries report every registered client as established, and Start, Stop and Update
 * do nothing.
 */
using System.Collections.Generic;
using System.Linq;

using Zalnovia.Core.UDP;
using static Zalnovia.Core.UDP.SessionInfo;

namespace QuaroLia
{
    public class ClientToLocalServerNetworking
    : INetworkingClient, INetworkingServer
    {
        /// <summary>
        /// Receivers in registration order; targeted sends match them on PlayerTeamIndex.
        /// </summary>
        private List<IClientNetworkReceiver> m_clients;
        private IServerNetworkingReceiver m_server;
        private F1UDPMessageFactory m_factory = new F1UDPMessageFactory();
        public ClientToLocalServerNetworking (IServerNetworkingReceiver server)
        {
            m_server = server;
            m_clients = new List<IClientNetworkReceiver>();
        }

        public void AddClient(IClientNetworkReceiver client)
        {
            m_clients.Add(client);
        }

        public void SendMessageToServer(UDPMessageBase msg)
        {
            List<byte> bytes = new List<byte>();
            msg.Serialize(bytes);
            ByteArrayReader reader = new ByteArrayReader();
            reader.SetBytes(bytes.ToArray());
            // The payload type must be one the factory maps; otherwise parsedMessage is null.
            UDPMessageBase parsedMessage = m_factory.DeserializeMessage(msg.GetMessagePayloadType(), reader);
            // Only the payload is serialized, so a fresh header is attached here.
            parsedMessage.Header = new ZalnoviaUDPProtocolHeader();
            parsedMessage.Header.playerId = 0; // Assume it's all from Player 0
            m_server.HandleNetworkMessage(parsedMessage);
        }
        
        /// <summary>
        /// Replaces every registered receiver with this one, unlike AddClient, which appends.
        /// </summary>
        public void SetClient(IClientNetworkReceiver client)
        {
            m_clients.Clear();
            m_clients.Add(client);
        }

        public void SendMessageToClient(UDPMessageBase msg, byte playerId)
        {
            List<byte> bytes = new List<byte>();
            msg.Serialize(bytes);
            ByteArrayReader reader = new ByteArrayReader();
            reader.SetBytes(bytes.ToArray());
            UDPMessageBase parsedMessage = m_factory.DeserializeMessage(msg.GetMessagePayloadType(), reader);
            // Stops at the first client whose PlayerTeamIndex equals playerId. When none matches,
            // the message is dropped without error.
            for(int i = 0; i < m_clients.Count; ++i)
            {
                if(m_clients[i].PlayerTeamIndex == playerId)
                {
                    m_clients[i].HandleNetworkMessage(parsedMessage);
                    break;
                }
            }
        }

        public void SendMessageToClients(UDPMessageBase msg)
        {
            List<byte> bytes = new List<byte>();
            msg.Serialize(bytes);
            ByteArrayReader reader = new ByteArrayReader();
            reader.SetBytes(bytes.ToArray());
            UDPMessageBase parsedMessage = m_factory.DeserializeMessage(msg.GetMessagePayloadType(), reader);
            // All clients receive the same rebuilt instance, so a change one receiver makes to it
            // is seen by the next.
            for(int i = 0; i < m_clients.Count; ++i)
            {
                m_clients[i].HandleNetworkMessage(parsedMessage);
            }
        }

		    public MessageHandle[] SendMessageToClientsWithHandle(UDPMessageBase msg)
        {
            List<byte> bytes = new List<byte>();
            msg.Serialize(bytes);
            ByteArrayReader reader = new ByteArrayReader();
            reader.SetBytes(bytes.ToArray());
            UDPMessageBase parsedMessage = m_factory.DeserializeMessage(msg.GetMessagePayloadType(), reader);
            // One handle per client, each confirmed right after that client's synchronous
            // HandleNetworkMessage returns.
            MessageHandle[] handles = new MessageHandle[m_clients.Count];
            for(int i = 0; i < m_clients.Count; ++i)
            {
                m_clients[i].HandleNetworkMessage(parsedMessage);
                handles[i] = new MessageHandle();
                handles[i].OnConfirmReceived();
            }
            return handles;
        }


        public void SendMessageToOtherClients(ushort playerid, UDPMessageBase msg)
        {
            List<byte> bytes = new List<byte>();
            msg.Serialize(bytes);
            ByteArrayReader reader = new ByteArrayReader();
            reader.SetBytes(bytes.ToArray());
            UDPMessageBase parsedMessage = m_factory.DeserializeMessage(msg.GetMessagePayloadType(), reader);
            for(int i = 0; i < m_clients.Count; ++i)
            {
                // Skips every client whose PlayerTeamIndex equals playerid. With clients at 0 and
                // 1 and playerid 0, only the second receives the message.
                if(m_clients[i].PlayerTeamIndex != playerid)
                {
                    m_clients[i].HandleNetworkMessage(parsedMessage);
                }
            }
        }

        /// <summary>
        /// One Established entry per registered client, so the list length equals the client count.
        /// </summary>
        public IList<SessionConnectionState> GetConnectionState()
        {
            List<SessionConnectionState> outList = new List<SessionConnectionState>();
            for(int i = 0; i < m_clients.Count; ++i)
            {
                outList.Add(SessionConnectionState.Established);
            }
            return outList;
        }
        /// <summary>
        /// Returns null, as GetSessionInfo does, so callers must allow for a null result.
        /// </summary>
        public IList<ISessionMessageHandler> GetSessions()
        {
            return null;
        }
        public void Start()
        {}
        public void Stop()
        {}
        public SessionInfo GetSessionInfo()
        {
            return null;
        }
        public void Update()
        {}
    }
}
