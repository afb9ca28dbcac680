/*
 * Server-side hub that holds one session handler per player, each created up front from the player
 * count, tick rate and a per-player secret. Sends go through those handlers, to all players, to
 * one player by id, or to all but one. Update must be called repeatedly, and each call records any
 * change in a session's connection state and passes every message received from each session to
 * the server receiver.
 */
using System;
using System.Collections.Generic;
using Zalnovia.Core.UDP;

namespace QuaroLia
{
    // A simple wrapper for a networking instance
    public class ServerToClientNetworking : INetworkingServer
    {
        public IServerNetworkingReceiver m_server;
        private int m_numPlayers = 2;

        private List<ServerSessionMessageHandler> m_playerSessions = new List<ServerSessionMessageHandler>();
        /// <summary>
        /// Runs parallel to m_playerSessions by position: entry i holds the last connection state
        /// seen for session i, and Update refreshes it.
        /// </summary>
        private List<SessionInfo.SessionConnectionState> m_playerPreviousStates = new List<SessionInfo.SessionConnectionState>();

        public ServerToClientNetworking(IServerNetworkingReceiver server, int numPlayers, int tickRate, string[] secrets)
        {
            m_numPlayers = numPlayers;

            m_server = server;

            // Session player ids run from 0 to numPlayers - 1, and secrets must hold at least
            // numPlayers entries because secrets[i] is read for each session.
            for (UInt16 i = 0; i < m_numPlayers; i++)
            {
                SessionInfo s = new SessionInfo(ProtocolIds.QuaroLia, 0, m_server.GetId(), i, true);
                s.updateFrequnecyInMilliseconds = tickRate;

                s.SetSecret(secrets[i]);

                m_playerSessions.Add(new ServerSessionMessageHandler(s));
                m_playerPreviousStates.Add(s.GetState());
            }
        }

        /// <summary>
        /// Returns one handle per session, in session order, for the same message object queued to
        /// each.
        /// </summary>
        public MessageHandle[] SendMessageToClientsWithHandle(UDPMessageBase msg)
        {
            List<MessageHandle> handles = new List<MessageHandle>();
            for (int i = 0; i < m_playerSessions.Count; i++)
            {
                handles.Add(m_playerSessions[i].QueueSendMessageWithHandle(msg));
            }
            return handles.ToArray();
        }

        public void SendMessageToClients(UDPMessageBase msg)
        {
            for (int i = 0; i < m_playerSessions.Count; i++)
            {
                m_playerSessions[i].QueueSendMessage(msg);
            }
        }

        /// <summary>
        /// Stops at the first session with a matching player id, and if none matches, the message
        /// is dropped without error.
        /// </summary>
        public void SendMessageToClient(UDPMessageBase msg, byte playerId)
        {
            for (int i = 0; i < m_playerSessions.Count; i++)
            {
                if (m_playerSessions[i].GetSessionInfo().playerId == playerId)
                {
                    m_playerSessions[i].QueueSendMessage(msg);
                    break;
                }
            }
        }

        public void SendMessageToOtherClients(UInt16 playerId, UDPMessageBase msg)
        {
            for (int i = 0; i < m_playerSessions.Count; i++)
            {
                if (m_playerSessions[i].GetSessionInfo().playerId != playerId)
                {
                    m_playerSessions[i].QueueSendMessage(msg);
                }
            }
        }

        /// <summary>
        /// Returns a new array, so replacing entries in it leaves the internal list untouched.
        /// </summary>
        public IList<ISessionMessageHandler> GetSessions()
        {
            return m_playerSessions.ToArray();
        }

        public IList<SessionInfo.SessionConnectionState> GetConnectionState()
        {
            // Returns the live list rather than a copy, so it reflects the states recorded by
            // later Update calls.
            return m_playerPreviousStates;
        }

        // Handles incoming messages
        public void Update()
        {
            // Go through the list of connected players so we can check network status and messages
            for (int i = 0; i < m_playerSessions.Count; ++i)
            {
                SessionInfo.SessionConnectionState nextState = m_playerSessions[i].GetSessionInfo().GetState();
                SessionInfo.SessionConnectionState previousState = m_playerPreviousStates[i];

                if (nextState != previousState)
                {
                    m_playerPreviousStates[i] = nextState;
                }

                // Send out any messages received from the current player
                IList<UDPMessageBase> msgs = m_playerSessions[i].GetReceivedMessages();
                foreach (UDPMessageBase msg in msgs)
                {
                    m_server.HandleNetworkMessage(msg);
                }
            }
        }
    }
}
