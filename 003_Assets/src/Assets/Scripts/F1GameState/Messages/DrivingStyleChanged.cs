/*
 * Reliable message reporting a car's new driving style as two bytes: the car index and the style's
 * enum value. The sending constructor narrows both values to bytes, and the reader constructor
 * fills them through Deserialize, which reads in the order Serialize writes.
 */
using System.Collections.Generic;
using Zalnovia.Core.UDP;
using Zalnovia.Core.NetworkProtocols;

namespace QuaroLia.Messages
{
    public class DrivingStyleChanged : UDPReliableMessageBase
    {
        public byte m_carIndex;

        private byte m_drivingStyle;
        public EDrivingStyle DrivingStyle
        {
            get { return (EDrivingStyle)m_drivingStyle; }
        }

        public DrivingStyleChanged(int carIndex, EDrivingStyle drivingStyle)
        {
            // The cast keeps only the low 8 bits, so a car index of 256 would be sent as 0.
            m_carIndex = (byte)carIndex;
            m_drivingStyle = (byte)drivingStyle;
        }

        public DrivingStyleChanged(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetProtocolId()
        {
            return (int)ProtocolIds.QuaroLia;
        }

        public override int GetMessagePayloadType()
        {
            return (int)QuaroLiaProtocol.MessageTypeEnum.DRIVING_STYLE_CHANGED;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(m_carIndex);
            bytes.Add(m_drivingStyle);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            m_carIndex = reader.ReadByte();
            m_drivingStyle = reader.ReadByte();
        }
    }
}
