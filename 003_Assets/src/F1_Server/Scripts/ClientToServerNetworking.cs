/*
 * Connects a client-side receiver to a server session. Outgoing messages are queued on a
 * ClientSessionMessageHandler, and each Update pumps receive, dispatch and send in that order. A
 * redirect from the matchmaking server is turned into a MatchmakeRedirect message for the
 * receiver.
 */
using Zalnovia.Core.UDP;
using System;
using System.Collections.Generic;
using QuaroLia.Messages;

namespace QuaroLia
{
    public class ClientToServerNetworking : INetworkingClient
    {
        private ClientSessionMessageHandler m_handler;
        private IClientNetworkReceiver m_client;
        
        public ClientToServerNetworking(IClientNetworkReceiver client, SessionInfo info)
        {
            this.m_client = client;
            // The handler is created before the null checks, and Init is given port 0.
            m_handler = new ClientSessionMessageHandler(info, onRedirect);
            if (info == null)
                throw new ArgumentNullException("Trying to construct ClientToServerNetworking with a null SessionInfo");
            if (info.remoteAddress == null)
                throw new ArgumentNullException("Trying to construct ClientToServerNetworking with a null SessionInfo.remoteAddress");
            m_handler.Init(0, info.requiredProtocolId, new F1UDPMessageFactory());
        }

        void onRedirect()
        {
            //The matchmaking server redirected to another server, let the client know.
            m_client.HandleNetworkMessage(new MatchmakeRedirect());
        }

        public void SetClient(IClientNetworkReceiver receiver)
        {
            m_client = receiver;
        }

        public void SendMessageToServer(UDPMessageBase msg)
        {
            // The message is only queued; nothing is sent until the next Update.
            m_handler.QueueSendMessage(msg);
        }

        public void Start()
        {
            m_handler.Start();
        }

        public void Stop()
        {
            m_handler.Stop();
        }

        public void Update()
        {
            m_handler.Receive();
            IList<UDPMessageBase> messages = m_handler.GetReceivedMessages();
            foreach (var message in messages)
            {
                // With no receiver set, received messages are dropped.
                if(m_client != null)
                {
                    m_client.HandleNetworkMessage(message);
                }
            }

            // Because sending comes last, replies queued by receivers during dispatch go out in
            // the same Update.
            m_handler.Send();
        }

        public SessionInfo GetSessionInfo()
        {
            return m_handler.GetSessionInfo();
        }
    }
}
