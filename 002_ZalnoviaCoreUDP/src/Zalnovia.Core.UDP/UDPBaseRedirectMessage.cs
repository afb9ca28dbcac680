/*
 * A reliable base message with payload type 3 that assigns the client a player id, instance id,
 * server id and send interval. The body is 15 bytes: a 2-byte player id, a 1-byte instance id, 8
 * ASCII bytes of server id, and a 4-byte interval. The handler applies it to the session.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zalnovia.Core.UDP
{
    public class UDPBaseRedirectMessage : UDPBaseReliableMessageBase
    {
        public UInt16 playerId;
        public byte instanceId;
        public string serverId;
        public uint newMillisecondSendRate;
        const int serverIdLength = 8;

        public UDPBaseRedirectMessage(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public UDPBaseRedirectMessage(int playerId, int instanceId, string serverId, uint millisecondSendRate)
        {
            // The int arguments are narrowed by unchecked casts, so an instanceId of 300 becomes
            // 44.
            this.playerId = (UInt16)playerId;
            this.instanceId = (byte)instanceId;
            this.serverId = serverId;
            this.newMillisecondSendRate = millisecondSendRate;
        }

        public override int GetMessagePayloadType()
        {
            return 3;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.AddRange(BitConverter.GetBytes(playerId));
            bytes.Add(instanceId);
            // Writes exactly 8 characters. A longer serverId is cut to 8, and a shorter one
            // throws.
            bytes.AddRange(Encoding.ASCII.GetBytes(serverId.ToCharArray(), 0, serverIdLength));
            bytes.AddRange(BitConverter.GetBytes(newMillisecondSendRate));
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            playerId = reader.ReadUInt16();
            instanceId = reader.ReadByte();
            serverId = reader.ReadString(serverIdLength);
            newMillisecondSendRate = reader.ReadUInt32();
        }
    }
}
