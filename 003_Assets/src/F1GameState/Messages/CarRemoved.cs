/*
 * Reliable one-byte message identifying a car to remove, sent with the REMOVE_CAR type. Serialize
 * writes the index and Deserialize reads it back.
 */
using System.Collections.Generic;
using Zalnovia.Core.UDP;
using Zalnovia.Core.NetworkProtocols;

namespace QuaroLia.Messages
{
    public class CarRemoved : UDPReliableMessageBase
    {
        public CarRemoved(byte carIndex)
        {
            index = carIndex;
        }

        public CarRemoved(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        /// <summary>
        /// The sole payload field, so the encoded message is one byte and any value from 0 to 255
        /// passes through unchecked.
        /// </summary>
        public byte index;

        public override int GetMessagePayloadType()
        {
            return (int)QuaroLiaProtocol.MessageTypeEnum.REMOVE_CAR;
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
