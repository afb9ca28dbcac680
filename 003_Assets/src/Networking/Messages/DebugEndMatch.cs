/*
 * Reliable debug message that names a winning team, sent as a single byte.
 */
using Zalnovia.Core.UDP;
using System.Collections.Generic;

namespace QuaroLia.Messages
{
    public class DebugEndMatch : UDPReliableMessageBase
    {
        public byte WinningTeam;

        public DebugEndMatch (int winningTeam)
        {
            // The int is cast to byte, so only values 0 to 255 survive; 257 would arrive as 1.
            WinningTeam = (byte)winningTeam;
        }

        public DebugEndMatch(ByteArrayReader reader)
        {
            Deserialize(reader);

        }
        public override int GetMessagePayloadType()
        {
            return (int)F1MessageTypes.DebugEndMatch;
        }

        public override int GetProtocolId()
        {
            return (int)F1ProtocolTypes.Game;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(WinningTeam);
        }

        /// <summary>
        /// Reads back the single byte Serialize writes.
        /// </summary>
        public override void Deserialize(ByteArrayReader reader)
        {
            WinningTeam = reader.ReadByte();
        }
    }
}
