/*
 * An unreliable protocol-0 message with payload type 0 and an empty body.
 * DefaultSessionMessageHandler sends it as a keep-alive when a send tick has no updates.
 */
using System.Collections.Generic;

namespace Zalnovia.Core.UDP
{
    public class UDPBasePingMessage : UDPUnreliableMessageBase
    {
        public UDPBasePingMessage(ByteArrayReader reader)
        {
        }

        public UDPBasePingMessage()
        {

        }

        public uint pingNum;

        public override int GetProtocolId()
        {
            return 0;
        }

        public override int GetMessagePayloadType()
        {
            return 0;
        }

        public override void Serialize(List<byte> bytes)
        {
        }

        public override void Deserialize(ByteArrayReader reader)
        {
        }
    }
}
