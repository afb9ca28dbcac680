/*
 * Unreliable one-byte message carrying a race countdown value: Serialize writes Count and
 * Deserialize reads it back, and the reader constructor fills the object straight from the
 * incoming bytes.
 */
using System.Collections.Generic;
using Zalnovia.Core.UDP;

namespace QuaroLia.Messages
{
    public class RaceCountDown : UDPUnreliableMessageBase
    {
        /// <summary>
        /// Limited to 0–255 because it travels as a single byte.
        /// </summary>
        public byte Count;

        public RaceCountDown(byte count)
        {
            Count = count;
        }

        public RaceCountDown(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetProtocolId()
        {
            return (int)Zalnovia.Core.UDP.ProtocolIds.QuaroLia;
        }

        public override int GetMessagePayloadType()
        {
            return (int)Zalnovia.Core.NetworkProtocols.QuaroLiaProtocol.MessageTypeEnum.RACE_COUNTDOWN;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(Count);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            Count = reader.ReadByte();
        }
    }
}
