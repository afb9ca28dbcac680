/*
 * Reliable one-byte message naming the car that has run out of fuel. Serialize writes the index
 * byte and Deserialize reads it back into the same field.
 */
using System.Collections.Generic;
using Zalnovia.Core.UDP;
using Zalnovia.Core.NetworkProtocols;

namespace QuaroLia.Messages
{
    public class CarOutOfFuel : UDPReliableMessageBase
    {
        public CarOutOfFuel(byte carIndex)
        {
            index = carIndex;
        }

        public CarOutOfFuel(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        /// <summary>
        /// The only field on the wire, so the payload is exactly one byte.
        /// </summary>
        public byte index;

        public override int GetMessagePayloadType()
        {
            return (int)QuaroLiaProtocol.MessageTypeEnum.CAR_OUT_OF_FUEL;
        }

        public override int GetProtocolId()
        {
            return (int)ProtocolIds.QuaroLia;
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
