/*
 * Reliable qualifying message that sends a driver out with a tyre choice and aero and gearing
 * values. The payload is ten bytes.
 */
using System;
using System.Collections.Generic;
using Zalnovia.Core.UDP;

namespace QuaroLia.Messages
{
    public class QualifyingSendOut : UDPReliableMessageBase
    {
        public byte DriverIndex;
        /// <summary>
        /// Holds the ETyreType value cast to byte; cast it back to ETyreType when reading.
        /// </summary>
        public byte Tyres;
        public float Aero;
        public float Gearing;

        public QualifyingSendOut (byte driverIndex, ETyreType tyres, float aero, float gearing)
        {
            DriverIndex = driverIndex;
            Tyres = (byte)tyres;
            Aero = aero;
            Gearing = gearing;
        }

        public QualifyingSendOut(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetProtocolId()
        {
            return (int)F1ProtocolTypes.Game;
        }

        public override int GetMessagePayloadType()
        {
            return (int)F1MessageTypes.QualifyingSendOut;
        }

        /// <summary>
        /// Layout is the driver byte, the tyre byte, then four BitConverter bytes each for Aero and
        /// Gearing. Deserialize must read them in the same order.
        /// </summary>
        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(DriverIndex);
            bytes.Add(Tyres);
            bytes.AddRange(BitConverter.GetBytes(Aero));
            bytes.AddRange(BitConverter.GetBytes(Gearing));
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            DriverIndex = reader.ReadByte();
            Tyres = reader.ReadByte();
            Aero = reader.ReadFloat();
            Gearing = reader.ReadFloat();
        }
    }
}
