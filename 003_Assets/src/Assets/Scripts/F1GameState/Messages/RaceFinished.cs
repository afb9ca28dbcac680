/*
 * Reliable message announcing the end of a race with the single byte Winner, which Serialize
 * writes and Deserialize reads back. The reader constructor builds the object directly from
 * received data.
 */
using System.Collections.Generic;
using Zalnovia.Core.UDP;

namespace QuaroLia.Messages
{
    public class RaceFinished : UDPReliableMessageBase
    {
        /// <summary>
        /// Any value from 0 to 255 passes through unchanged, and nothing here checks it.
        /// </summary>
        public byte Winner;

        public RaceFinished(byte winner)
        {
            Winner = winner;
        }

        public RaceFinished(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int)Zalnovia.Core.NetworkProtocols.QuaroLiaProtocol.MessageTypeEnum.RACE_FINISHED;
        }

        public override int GetProtocolId()
        {
            return (int)Zalnovia.Core.UDP.ProtocolIds.QuaroLia;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(Winner);
        }

        // Fields must be deserialized in this order!
        public override void Deserialize(ByteArrayReader reader)
        {
            Winner =reader.ReadByte( );
        }
    }
}
