/*
 * Base for reliable messages. Sealing fixes retry and the Reliable type. Proof of identity
 * defaults to required, but subclasses may override it.
 */
namespace Zalnovia.Core.UDP
{
    public abstract class UDPReliableMessageBase : UDPMessageBase
    {
        public sealed override bool ShouldRetry()
        {
            return true;
        }
        public sealed override UDPMessageBaseType GetUDPMessageType()
        {
            return UDPMessageBaseType.Reliable;
        }

        public override bool RequiresProofOfIdentity()
        {
            return true;
        }
    }
}
