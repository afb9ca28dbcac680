/*
 * Reliable QuaroLia message that signals the race start through its RACE_START type alone. It has
 * no fields and an empty payload.
 */
using System.Collections.Generic;
using Zalnovia.Core.UDP;

namespace QuaroLia.Messages
{
    public class RaceStarted : UDPReliableMessageBase
    {
        public RaceStarted()
        {
        }

        public override int GetMessagePayloadType()
        {
            return (int)Zalnovia.Core.NetworkProtocols.QuaroLiaProtocol.MessageTypeEnum.RACE_START;
        }

        public override int GetProtocolId()
        {
            return (int)Zalnovia.Core.UDP.ProtocolIds.QuaroLia;
        }

        /// <summary>
        /// No bytes are written, which matches a Deserialize that reads none.
        /// </summary>
        public override void Serialize(List<byte> bytes)
        {

        }

        public override void Deserialize(ByteArrayReader reader)
        {

        }
    }
}
