namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// Sealing keeps every base unreliable message on protocol 0, which the client routes to
    /// UDPBaseMessageFactory.
    /// </summary>
    public abstract class UDPBaseUnreliableMessageBase : UDPUnreliableMessageBase
    {
        /// <summary>
        /// Every UDPBaseMessageBase has a protocol id of 0 to indicate a reserved (demon server-client) message type.
        /// </summary>
        /// <returns></returns>
        public sealed override int GetProtocolId()
        {
            return 0;
        }
    }
}
