/*
 * Reliable message assigning a boost, identified by a Guid, to a driver. The payload is one driver
 * byte followed by the Guid's 16 bytes, 17 bytes in all.
 */
using Zalnovia.Core.UDP;
using System;
using System.Collections.Generic;

namespace QuaroLia.Messages
{
    public class SetBoost : UDPReliableMessageBase
    {
        byte m_driverIndex;
        Guid m_boostId;

        public SetBoost (int driverIndex, Guid boostData)
        {
            // The cast keeps only the low byte of driverIndex.
            m_driverIndex = (byte)driverIndex;
            m_boostId = boostData;
        }

        public SetBoost (ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public int DriverIndex { get { return m_driverIndex; } }
        public Guid BoostId { get { return m_boostId; } }

        public override int GetProtocolId()
        {
            return (int)F1ProtocolTypes.Game;
        }

        public override int GetMessagePayloadType()
        {
            return (int)F1MessageTypes.SetBoost;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(m_driverIndex);
            // ToByteArray always yields 16 bytes, matching the count Deserialize reads.
            bytes.AddRange(m_boostId.ToByteArray());
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            m_driverIndex = reader.ReadByte();
            byte[] bytes = reader.ReadBytes(16);
            // If ReadBytes gives null or an empty array, m_boostId keeps its default. Otherwise
            // the array goes to the Guid constructor, which accepts only 16 bytes.
            if (bytes != null && bytes.Length != 0)
            {
                m_boostId = new Guid(bytes);
            }
        }
    }
}
