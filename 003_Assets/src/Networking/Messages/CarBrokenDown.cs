/*
 * Reliable game message announcing a broken-down car; its payload is a single byte holding the car
 * index.
 */
using Zalnovia.Core.UDP;
using System.Collections.Generic;

namespace QuaroLia.Messages
{
    public class CarBrokenDown : UDPReliableMessageBase
    {
        public byte index;

        public CarBrokenDown (byte carIndex)
        {
            index = carIndex;
        }

        /// <summary>
        /// The factory uses this constructor for payload type CarBrokenDown; it reads the one index
        /// byte.
        /// </summary>
        public CarBrokenDown(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int)F1MessageTypes.CarBrokenDown;
        }

        public override int GetProtocolId()
        {
            return (int)F1ProtocolTypes.Game;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(index);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            index = reader.ReadByte();
        }
    }
}
