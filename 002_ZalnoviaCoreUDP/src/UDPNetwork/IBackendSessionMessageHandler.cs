/*
 * Declares what the backend needs from a session handler: accept and validate received messages,
 * process base commands, return outgoing messages and session info, and expose a settable
 * unregister flag.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using Zalnovia.Core.UDP;

namespace Zalnovia.Core.UDP
{
    public interface IBackendSessionMessageHandler
    {
        void ReceiveMessage(ReceivedMessage message);
        IList<UDPMessageBase> GetMessagesToSend();
        SessionInfo GetSessionInfo();
        bool ValidateMessage(ReceivedMessage messageBase);
        void ProccessBaseCommand(ReceivedMessage messageBase);

        bool ShouldUnregister { get; set; }
    }
}
