/*
 * Reliable message setting a driver's driving style. Both values are stored as private bytes and
 * exposed through typed read-only properties, and the payload is the driver byte then the style
 * byte.
 */
using Zalnovia.Core.UDP;
using System.Collections.Generic;

namespace QuaroLia.Messages
{
    public class SetDrivingStyle : UDPReliableMessageBase
    {
        byte m_driverIndex;
        byte m_drivingStyle;

        public SetDrivingStyle (int driverIndex, EDrivingStyle drivingStyle)
        {
            // Both values are cast to byte, so driver indexes above 255 keep only their low 8
            // bits.
            m_driverIndex = (byte)driverIndex;
            m_drivingStyle = (byte)drivingStyle;
        }

        public SetDrivingStyle (ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public int DriverIndex { get { return m_driverIndex; } }
        /// <summary>
        /// Casts the stored byte back to the enum. A byte with no matching EDrivingStyle member
        /// still converts, giving an unnamed enum value.
        /// </summary>
        public EDrivingStyle DrivingStyle { get { return (EDrivingStyle)m_drivingStyle; } }

        public override int GetProtocolId()
        {
            return (int)F1ProtocolTypes.Game;
        }

        public override int GetMessagePayloadType()
        {
            return (int)F1MessageTypes.SetDrivingStyle;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(m_driverIndex);
            bytes.Add(m_drivingStyle);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            m_driverIndex = reader.ReadByte();
            m_drivingStyle = reader.ReadByte();
        }
    }
}
