/*
 * Reliable debug message naming one car to break down, sent as a single byte.
 */
using Zalnovia.Core.UDP;
using System.Collections.Generic;

namespace QuaroLia.Messages
{
    public class DebugCarBreakdown : UDPReliableMessageBase
    {
        public byte CarIndex;

        public DebugCarBreakdown (int carIndex)
        {
            // The int is cast to byte, so only indexes 0 to 255 arrive unchanged; 256 would arrive
            // as 0.
            CarIndex = (byte)carIndex;
        }

        public DebugCarBreakdown(ByteArrayReader reader)
        {
            Deserialize(reader);

        }

        public override int GetProtocolId()
        {
            return (int)F1ProtocolTypes.Game;
        }

        public override int GetMessagePayloadType()
        {
            return (int)F1MessageTypes.DebugCarBreakdown;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(CarIndex);
        }

        /// <summary>
        /// Reads back the single byte Serialize writes.
        /// </summary>
        public override void Deserialize(ByteArrayReader reader)
        {
            CarIndex = reader.ReadByte();
        }
    }
}
