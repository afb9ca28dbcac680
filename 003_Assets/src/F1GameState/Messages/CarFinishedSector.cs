/*
 * Reliable message reporting that a car completed a sector, with its lap and race time. The
 * constructor narrows car index, lap and sector to bytes. Serialize writes car index, sector, lap
 * and then RaceTime as a 4-byte float, and Deserialize reads in that same order, giving a 7-byte
 * payload.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zalnovia.Core.NetworkProtocols;
using Zalnovia.Core.UDP;

namespace QuaroLia.Messages
{
    public class CarFinishedSector : UDPReliableMessageBase
    {
        public CarFinishedSector(int carIndex, int lap, int sector, float raceTime)
        {
            CarIndex = (byte)carIndex;
            Lap = (byte)lap;
            Sector = (byte)sector;
            RaceTime = raceTime;
        }

        public CarFinishedSector(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public byte CarIndex;
        public byte Sector;
        public byte Lap;
        public float RaceTime;

        public override int GetMessagePayloadType()
        {
            return (int)QuaroLiaProtocol.MessageTypeEnum.CAR_FINISHED_SECTOR;
        }

        public override int GetProtocolId()
        {
            return (int)ProtocolIds.QuaroLia;
        }

        /// <summary>
        /// Sector is written before Lap, unlike the constructor's argument order, and Deserialize
        /// must keep this field order.
        /// </summary>
        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(CarIndex);
            bytes.Add(Sector);
            bytes.Add(Lap);
            bytes.AddRange(BitConverter.GetBytes(RaceTime));
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            CarIndex = reader.ReadByte();
            Sector = reader.ReadByte();
            Lap = reader.ReadByte();
            RaceTime = reader.ReadFloat();
        }
    }
}
