/*
 * Reliable game message reporting a finished lap. It carries the lap time and the car index in a
 * five-byte payload.
 */
using Zalnovia.Core.UDP;
using System;
using System.Collections.Generic;

namespace QuaroLia.Messages
{
    public class CarFinishedLap : UDPReliableMessageBase
    {
        public float LapTime;
        public byte m_carIndex;

        public CarFinishedLap (int carIndex, float lapTime)
        {
            // The cast keeps only the low byte, so car index 300 would be sent as 44.
            m_carIndex = (byte)carIndex;
            LapTime = lapTime;
        }

        public CarFinishedLap (ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetProtocolId()
        {
            return (int)F1ProtocolTypes.Game;
        }

        public override int GetMessagePayloadType()
        {
            return (int)F1MessageTypes.CarHasFinishedLap;
        }

        /// <summary>
        /// Order is the four BitConverter bytes of LapTime, in the machine's byte order, then the
        /// index byte. Deserialize reads them in the same order.
        /// </summary>
        public override void Serialize(List<byte> bytes)
        {
            bytes.AddRange (BitConverter.GetBytes (LapTime));
            bytes.Add (m_carIndex);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            LapTime = reader.ReadFloat();
            m_carIndex = reader.ReadByte();
        }
    }
}
