/*
 * Reliable game message with an empty payload; its payload type alone signals the forfeit.
 */
using Zalnovia.Core.UDP;
using System.Collections.Generic;

namespace QuaroLia.Messages
{
    public class ForfeitRace : UDPReliableMessageBase
    {
        public ForfeitRace()
        { }

        public override int GetMessagePayloadType()
        {
            return (int)F1MessageTypes.ForfeitRace;
        }

        public override int GetProtocolId()
        {
            return (int)F1ProtocolTypes.Game;
        }

        /// <summary>
        /// Writes nothing, and the factory builds it without touching the reader.
        /// </summary>
        public override void Serialize(List<byte> bytes)
        {
        }

        public override void Deserialize(ByteArrayReader reader)
        {
        }
    }
}
