/*
 * Lets a sender learn whether one queued message was acknowledged. The handler keys the handle by
 * MessageSequence and calls OnConfirmReceived when that sequence's ack arrives.
 */
namespace Zalnovia.Core.UDP
{
    public class MessageHandle
    {
        public void OnConfirmReceived()
        {
            wasReceived = true;
        }

        bool wasReceived = false;
        public bool WasReceived
        {
            get
            {
                return wasReceived;
            }

            private set
            {

            }
        }
        uint messageSequence;
        public uint MessageSequence { get { return messageSequence; } set
            {
                messageSequence = value;
            }
        }
    }
}
