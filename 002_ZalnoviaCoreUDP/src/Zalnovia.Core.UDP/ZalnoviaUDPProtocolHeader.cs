using System;
using System.Collections.Generic;
using System.Text;

namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// The fixed header in front of every datagram. Serialize and DeSerialize must keep the same
    /// field order.
    /// </summary>
    public class ZalnoviaUDPProtocolHeader
    {
        public ZalnoviaUDPProtocolHeader()
        {

        }

        public ZalnoviaUDPProtocolHeader(ByteArrayReader reader)
        {
            DeSerialize(reader);
        }

        /// <summary>
        /// 1 byte
        /// The id of the protocol the packet belongs to. 0 is reserved for base messages.
        /// </summary>
        public byte protocolId = 255;
        /// <summary>
        /// 1 byte
        /// The major protocol version. Used to quickly invalidate incomming requests is the protocol changes.
        /// </summary>
        public byte version;

        /// <summary>
        /// The payload type the factories use to choose the message class.
        /// </summary>
        public byte messageType;

        /// <summary>
        /// 1 byte
        /// The id of the session (or instance) on the server that the client is connecting to.
        /// </summary>
        public byte sessionID;

        public char[] serverId = new char[c_serverIdSize];


        /// <summary>
        /// 2 bytes
        /// The player id of the client that is connecting to the server.
        /// </summary>
        public ushort playerId;

        /// <summary>
        /// 4 bytes
        /// The sequence number of the packet being used
        /// </summary>
        public uint sequence;

        /// <summary>
        /// 4 bytes
        /// The sequence number of a packet being acknowledged
        /// </summary>
        public uint ackSequence;

        /// <summary>
        /// 4 bytes
        /// Gives a bitfield history of last X sent messages
        /// </summary>
        public uint ackHistory;

        public byte[] proof = new byte[c_proofSize];

        static int c_serverIdSize = 8;
        static int c_proofSize = 16;

        private int GetSize()
        {
            // 4 single bytes, an 8-byte server id and a 16-byte proof make 28. Three uints and a
            // ushort add 14, for 42 in all.
            return sizeof(byte) * (4 + c_serverIdSize + c_proofSize) + sizeof(uint) * 3 + sizeof(ushort);
        }

        public void Serialize(List<byte> bytes)
        {
            bytes.Add(protocolId);
            bytes.Add(version);
            bytes.Add(messageType);
            bytes.Add(sessionID);
            // This must encode to exactly 8 bytes. Non-ASCII characters or another length shift
            // every later field.
            bytes.AddRange(Encoding.UTF8.GetBytes(serverId));
            bytes.AddRange(BitConverter.GetBytes(playerId));
            bytes.AddRange(BitConverter.GetBytes(sequence));
            bytes.AddRange(BitConverter.GetBytes(ackSequence));
            bytes.AddRange(BitConverter.GetBytes(ackHistory));
            // proof must be 16 bytes for the same reason.
            bytes.AddRange(proof);
        }

        public void DeSerialize(ByteArrayReader reader)
        {
            // A short buffer leaves every field at its default, including protocolId 255, instead
            // of throwing.
            if (reader.GetBytesLeft() < GetSize())
            {
                return;
            }
            protocolId = reader.ReadByte();
            version = reader.ReadByte();
            messageType = reader.ReadByte();
            sessionID = reader.ReadByte();
            serverId = Encoding.UTF8.GetChars(reader.ReadBytes(c_serverIdSize));
            playerId = reader.ReadUInt16();
            sequence = reader.ReadUInt32();
            ackSequence = reader.ReadUInt32();
            ackHistory = reader.ReadUInt32();
            proof = reader.ReadBytes(c_proofSize);
        }
    }
}
