/*
 * Reliable message reporting that a car's tyres have been changed, encoded as the car index byte
 * followed by the tyre type byte. It has the same layout as TyresChangeStart and differs only in
 * its TYRES_CHANGED payload type, so receivers tell the two apart by type.
 */
using System.Collections.Generic;
using Zalnovia.Core.NetworkProtocols;
using Zalnovia.Core.UDP;

namespace QuaroLia.Messages
{
    public class TyresChanged : UDPReliableMessageBase
    {
        public byte m_carIndex;

        private byte m_tyreType;
        /// <summary>
        /// Casts the stored byte back to ETyreType without checking that it is a defined value.
        /// </summary>
        public ETyreType TyreType
        {
            get { return (ETyreType)m_tyreType; }
        }

        public TyresChanged(int carIndex, ETyreType tyreType)
        {
            m_carIndex = (byte)carIndex;
            m_tyreType = (byte)tyreType;
        }

        public TyresChanged(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetProtocolId()
        {
            return (int)ProtocolIds.QuaroLia;
        }

        public override int GetMessagePayloadType()
        {
            return (int)QuaroLiaProtocol.MessageTypeEnum.TYRES_CHANGED;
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
