/*
 * Reliable message marking the start of a tyre change for a car, carrying the car index and the
 * new tyre type as two bytes. The tyre type is stored as a raw byte and exposed through TyreType,
 * and both fields are written and read in the same order.
 */
using System.Collections.Generic;
using Zalnovia.Core.NetworkProtocols;
using Zalnovia.Core.UDP;

namespace QuaroLia.Messages
{
    public class TyresChangeStart : UDPReliableMessageBase
    {
        public byte m_carIndex;

        private byte m_tyreType;
        public ETyreType TyreType
        {
            get { return (ETyreType)m_tyreType; }
        }

        public TyresChangeStart(int carIndex, ETyreType tyreType)
        {
            // Casting to byte keeps only the low 8 bits, so indices above 255 wrap around.
            m_carIndex = (byte)carIndex;
            m_tyreType = (byte)tyreType;
        }

        public TyresChangeStart(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetProtocolId()
        {
            return (int)ProtocolIds.QuaroLia;
        }

        public override int GetMessagePayloadType()
        {
            return (int)QuaroLiaProtocol.MessageTypeEnum.TYRE_CHANGE_START;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(m_carIndex);
            bytes.Add(m_tyreType);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            m_carIndex = reader.ReadByte();
            m_tyreType = reader.ReadByte();
        }
    }
}
