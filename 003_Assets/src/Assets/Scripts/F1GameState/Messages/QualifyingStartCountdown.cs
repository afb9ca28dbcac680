/*
 * Unreliable message carrying a qualifying-finish countdown value and whether the rival is ready.
 * Serialize writes Count as a 2-byte unsigned integer through BitConverter and then RivalReady as
 * a single byte of 1 or 0. Deserialize reads them back in that order, so the payload is always
 * three bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zalnovia.Core.UDP;

namespace QuaroLia.Messages
{
    public class QualifyingFinishCountdown : UDPUnreliableMessageBase
    {
        // Countdowns to run

        public UInt16 Count;

        // Has the rival (other player) declared that they're ready?

        public bool RivalReady;

        public QualifyingFinishCountdown(UInt16 count, bool rivalReady)
        {
            Count = count;
            RivalReady = rivalReady;
        }

        public QualifyingFinishCountdown(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetProtocolId()
        {
            return (int)Zalnovia.Core.UDP.ProtocolIds.QuaroLia;
        }

        public override int GetMessagePayloadType()
        {
            return (int)Zalnovia.Core.NetworkProtocols.QuaroLiaProtocol.MessageTypeEnum.QUALIFYING_FINISH_COUNTDOWN;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.AddRange(BitConverter.GetBytes(Count));
            // The boolean is written explicitly as 1 or 0, which fixes its wire form at one byte
            // to match the single ReadBool on receipt.
            bytes.Add((byte)(RivalReady ? 1 : 0));
        }

        // Fields must be deserialized in this order!
        public override void Deserialize(ByteArrayReader reader)
        {
            Count = reader.ReadUInt16( );
            RivalReady = reader.ReadBool( );
        }
    }
}
