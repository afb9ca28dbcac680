/*
 * Base for unreliable messages. Sealing fixes no-retry and the Unreliable type. Proof of identity
 * defaults to off, but subclasses may override it.
 */
namespace Zalnovia.Core.UDP
{
    public abstract class UDPUnreliableMessageBase : UDPMessageBase
    {
        public sealed override bool ShouldRetry()
        {
            return false;
        }
        public sealed override UDPMessageBaseType GetUDPMessageType()
        {
            return UDPMessageBaseType.Unreliable;
        }

        public override bool RequiresProofOfIdentity()
        {
            return false;
        }
    }
}
