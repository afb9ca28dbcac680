/*
 * Reliable message carrying the current RaceMode as one byte. Serialize casts the enum down to a
 * byte and Deserialize casts the received byte back, so the reader constructor yields the same
 * mode.
 */
using System.Collections.Generic;
using Zalnovia.Core.UDP;

namespace QuaroLia.Messages
{
    public class RaceModeSync : UDPReliableMessageBase
    {
        public RaceMode Current;

        public RaceModeSync(RaceMode mode)
        {
            Current = mode;
        }

        public RaceModeSync(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int)Zalnovia.Core.NetworkProtocols.QuaroLiaProtocol.MessageTypeEnum.RACE_MODE_SYNC;
        }

        public override int GetProtocolId()
        {
            return (int)Zalnovia.Core.UDP.ProtocolIds.QuaroLia;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add((byte)Current);
        }

        // Fields must be deserialized in this order!
        public override void Deserialize(ByteArrayReader reader)
        {
            // The cast does not check the value, so a byte outside RaceMode's defined members
            // still becomes a RaceMode.
            Current = (RaceMode)reader.ReadByte();
        }
    }
}
