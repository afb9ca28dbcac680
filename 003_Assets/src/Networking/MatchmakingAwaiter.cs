/*
 * Client-side receiver that waits for the server's RaceReady message during matchmaking. When one
 * arrives through HandleNetworkMessage, it is stored and m_state becomes Success; GetRaceReady
 * returns it, or null until then. Redirect is only logged, and every other type is logged as an
 * error.
 */
using QuaroLia.Messages;
using Zalnovia.Core.UDP;
using static Zalnovia.Core.UDP.SessionInfo;
using System;

namespace QuaroLia
{
    public class MatchmakingAwaiter : IClientNetworkReceiver
    {
        public enum MatchmakingState
        {
            Waiting,
            Success,
            Failure
        }

        INetworkingClient m_networkingClient;
        RaceReady m_raceReadyMessage;
        /// <summary>
        /// Starts at Waiting, the enum's first value, since the constructor sets nothing.
        /// </summary>
        public MatchmakingState m_state;

        public MatchmakingAwaiter()
        {
        }

        /// <summary>
        /// Always 0, so a loopback SendMessageToClient with player id 0 reaches this receiver and
        /// SendMessageToOtherClients with 0 skips it.
        /// </summary>
        public int PlayerTeamIndex
        {
            get { return 0; }
        }

        public RaceReady GetRaceReady()
        {
            return m_raceReadyMessage;
        }

        public void SetNetworkingClient(INetworkingClient client)
        {
            m_networkingClient = client;
        }

        public void HandleNetworkMessage(UDPMessageBase request)
        {
            try
            {
                int messageType = request.GetMessagePayloadType();
                switch (messageType)
                {                    
                    case (int)F1MessageTypes.RaceReady:
                        {
                            HDebug.Log("MatchmakingAwaiter received RaceReady");
                            OnRaceReady((RaceReady)request);
                            break;
                        }
                    case (int)F1MessageTypes.Redirect:
                        {
                            HDebug.Log("MatchmakingAwaiter received Redirect");
                            break;
                        }
                    default:
                        {
                            HDebug.LogErrorFormat("Matchmaking awaiter received unhandled message type {0} - {1}", messageType, (F1MessageTypes)messageType);
                            break;
                        }
                }
            }
            catch (InvalidCastException e)
            {
                HDebug.LogErrorFormat("Couldn't cast message to correct type: {0} to {1}", request.GetMessagePayloadType(), request.GetType());
                HDebug.LogError(e.Message);
            }
        }

        void OnRaceReady (RaceReady msg)
        {
            m_raceReadyMessage = msg;
            m_state = MatchmakingState.Success;
        }

        /// <summary>
        /// Pumps the networking client only after SetNetworkingClient has been called; before that
        /// it does nothing.
        /// </summary>
        public void Update()
        {
            if (m_networkingClient != null)
            {
                m_networkingClient.Update();
            }
        }
    }
}
