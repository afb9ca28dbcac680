/*
 * Reliable message choosing a driver's starting tyres, in a two-byte payload of driver index and
 * tyre type.
 */
using Zalnovia.Core.UDP;
using System.Collections.Generic;

namespace QuaroLia.Messages
{
    public class SetStartingTyres : UDPReliableMessageBase
    {
        public byte DriverIndex;
        /// <summary>
        /// Kept as ETyreType in memory and narrowed to a byte only on the wire, unlike
        /// SetPitState's byte field.
        /// </summary>
        public ETyreType TyreType;

        public SetStartingTyres (byte driverIndex, ETyreType tyreType)
        {
            DriverIndex = driverIndex;
            TyreType = tyreType;
        }

        public SetStartingTyres(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetProtocolId()
        {
            return (int)F1ProtocolTypes.Game;
        }

        public override int GetMessagePayloadType()
        {
            return (int)F1MessageTypes.SetStartingTyres;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(DriverIndex);
            bytes.Add((byte)TyreType);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            DriverIndex = reader.ReadByte();
            // Any byte converts back to ETyreType, whether or not it names a member.
            TyreType = (ETyreType)reader.ReadByte();
        }
    }
}
