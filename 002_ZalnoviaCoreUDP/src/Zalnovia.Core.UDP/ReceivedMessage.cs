/*
 * Pairs a deserialized message with the endpoint it arrived from.
 */
using System.Net;

namespace Zalnovia.Core.UDP
{
    public class ReceivedMessage
    {
        public ReceivedMessage(UDPMessageBase message, IPEndPoint endpoint)
        {
            this.message = message;
            this.endpoint = endpoint;
        }

        public UDPMessageBase message;
        public IPEndPoint endpoint;
    }
}
