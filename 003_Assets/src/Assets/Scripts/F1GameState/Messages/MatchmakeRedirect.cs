/*
 * Reliable QuaroLia message whose meaning lies entirely in its payload type: it carries no fields,
 * so Serialize adds no bytes and Deserialize reads none.
 */
using System.Collections.Generic;
using Zalnovia.Core.UDP;
using Zalnovia.Core.NetworkProtocols;

namespace QuaroLia.Messages
{
    public class MatchmakeRedirect : UDPReliableMessageBase
    {
        public MatchmakeRedirect()
        {
        }

        public override int GetMessagePayloadType()
        {
            return (int)QuaroLiaProtocol.MessageTypeEnum.MATCHMAKE_REDIRECT;
        }

        public override int GetProtocolId()
        {
            return (int)ProtocolIds.QuaroLia;
        }

        /// <summary>
        /// The empty body keeps the payload zero bytes long.
        /// </summary>
        public override void Serialize(List<byte> bytes)
        {
            
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            
        }
    }
}
