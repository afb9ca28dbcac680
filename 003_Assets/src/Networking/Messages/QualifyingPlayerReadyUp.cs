/*
 * Reliable qualifying message carrying one flag, encoded as a single byte: 1 for true and 0 for
 * false.
 */
using Zalnovia.Core.UDP;
using System.Collections.Generic;

namespace QuaroLia.Messages
{
    public class QualifyingPlayerReadyUp : UDPReliableMessageBase
    {
        public bool Ready;

        public QualifyingPlayerReadyUp (bool ready)
        {
            Ready = ready;
        }

        public QualifyingPlayerReadyUp(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int)F1MessageTypes.QualifyingPlayerReadyUp;
        }

        public override int GetProtocolId()
        {
            return (int)F1ProtocolTypes.Game;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(Ready ? (byte)1 : (byte)0);
        }

        /// <summary>
        /// Decoded with ReadBool. The factory reaches this method through the reader constructor.
        /// </summary>
        public override void Deserialize(ByteArrayReader reader)
        {
            Ready = reader.ReadBool();
        }
    }
}
