/*
 * Declares how the frontend queues a message for sending and collects the messages received so
 * far.
 */
using System.Collections.Generic;
using Zalnovia.Core.UDP;

namespace Zalnovia.Core.UDP
{
    public interface IFrontendSessionMessageHandler
    {
        bool QueueSendMessage(UDPMessageBase message);
        IList<UDPMessageBase> GetReceivedMessages();
    }
}
