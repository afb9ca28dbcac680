/*
 * Reliable message choosing the tyres for a driver's pit stop, sent as two bytes: driver index,
 * then tyre type.
 */
using Zalnovia.Core.UDP;
using System.Collections.Generic;

namespace QuaroLia.Messages
{
    public class SetPitState : UDPReliableMessageBase
    {
        public byte DriverIndex;
        public byte TyreType; // Using a byte rather than ETyreType

        /// <summary>
        /// driverIndex is cast to byte, keeping only its low 8 bits. TyreType stores the enum value
        /// as a byte, so readers need a cast to get ETyreType back.
        /// </summary>
        public SetPitState (int driverIndex, ETyreType tyreType)
        {
            DriverIndex = (byte)driverIndex;
            TyreType = (byte)tyreType;
        }

        public SetPitState (ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetProtocolId()
        {
            return (int)F1ProtocolTypes.Game;
        }

        public override int GetMessagePayloadType()
        {
            return (int)F1MessageTypes.SetPitState;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(DriverIndex);
            bytes.Add(TyreType);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            DriverIndex = reader.ReadByte();
            TyreType = reader.ReadByte();
        }
    }
}
