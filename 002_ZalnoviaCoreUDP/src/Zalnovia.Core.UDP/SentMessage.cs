/*
 * Records a retryable message and the time it was sent, for resend timing and RTT.
 */
namespace Zalnovia.Core.UDP
{
    public class SentMessage
    {
        public SentMessage(long ts, UDPMessageBase mb)
        {
            timeSent = ts;
            message = mb;
        }

        public long timeSent;
        public UDPMessageBase message;
    }
}
