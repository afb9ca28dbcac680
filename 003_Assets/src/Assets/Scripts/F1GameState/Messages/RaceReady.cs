/*
 * Reliable message that hands over the race setup: lap count, player and rival team indices, the
 * track identifier string, per-team setups, and the opponent's social ID and name. Serialize and
 * Deserialize walk the fields in one fixed order, with a single length or count byte before the
 * track string, the team array and the name, so each of those is capped at 255. Every TeamSetup
 * entry takes a fixed 41 bytes: three single bytes, two 16-byte GUIDs and three 2-byte power
 * levels.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zalnovia.Core.UDP;
using Zalnovia.Core.NetworkProtocols;

namespace QuaroLia.Messages
{
    public class RaceReady : UDPReliableMessageBase
    {
        public string OpponentName;
        public long OpponentSocialID;

        public int PlayerTeamIndex;
        public int RivalTeamIndex;
        public string TrackGUID;
        public byte LapCount;

        /// <summary>
        /// Per-team data. On the wire TeamIndex, TeamEnum and Type are narrowed to single bytes,
        /// and DriverGUIDs must hold at least two entries because exactly two are written and read.
        /// </summary>
        public struct TeamSetup
        {
            public int TeamIndex;
            public Team TeamEnum;
            public ECarType Type;
            public Guid[] DriverGUIDs;
            public UInt16 CarPowerLevel;
            public UInt16 Driver1PowerLevel;
            public UInt16 Driver2PowerLevel;
           
        }
        public TeamSetup[] Teams;

        public RaceReady(string opponentName, long socialID,
            int playerTeamIndex, int rivalTeamIndex, string trackGUID, int lapCount,
            TeamSetup[] teams)
        {
            // Cuts the name to 255 characters and logs the change. Serialize applies a second cap
            // in UTF-8 bytes, because multi-byte characters can still exceed 255 bytes.
            if (opponentName.Length > 255)
            {
                Console.WriteLine("Truncating opponent name (length {0}):", opponentName.Length);
                opponentName = opponentName.Substring(0, 255);
                Console.WriteLine(opponentName);
            }
            OpponentName = opponentName;
            OpponentSocialID = socialID;

            PlayerTeamIndex = playerTeamIndex;
            RivalTeamIndex = rivalTeamIndex;
            TrackGUID = trackGUID;
            // Narrowed to a byte, so lap counts above 255 wrap around.
            LapCount = (byte)lapCount;
            Teams = teams;
        }

        public RaceReady(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetProtocolId()
        {
            return (int)ProtocolIds.QuaroLia;
        }

        public override int GetMessagePayloadType()
        {
            return (int)QuaroLiaProtocol.MessageTypeEnum.READY_TO_RACE;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(LapCount);
            bytes.Add((byte)PlayerTeamIndex);
            bytes.Add((byte)RivalTeamIndex);

            // A one-byte length prefix comes before the identifier's bytes, and Deserialize reads
            // exactly that many bytes back.
            bytes.Add((byte)TrackGUID.Length);
            bytes.AddRange(Encoding.UTF8.GetBytes(TrackGUID.ToCharArray()));

            // The team count is one byte, followed by 41 bytes per team, so two teams take 1 + 82
            // bytes.
            bytes.Add((byte)Teams.Length);
            for(int i=0; i<Teams.Length; i++)
            {
                bytes.Add((byte)Teams[i].TeamIndex);
                bytes.Add((byte)Teams[i].TeamEnum);
                bytes.Add((byte)Teams[i].Type);
                bytes.AddRange(Teams[i].DriverGUIDs[0].ToByteArray());
                bytes.AddRange(Teams[i].DriverGUIDs[1].ToByteArray());
                bytes.AddRange(BitConverter.GetBytes(Teams[i].CarPowerLevel));
                bytes.AddRange(BitConverter.GetBytes(Teams[i].Driver1PowerLevel));
                bytes.AddRange(BitConverter.GetBytes(Teams[i].Driver2PowerLevel));
            }

            // BitConverter uses the machine's byte order, and the ToInt64 call in Deserialize
            // reads it the same way, so both ends must share a byte order.
            bytes.AddRange(BitConverter.GetBytes(OpponentSocialID));
            byte[] nameBytes = Encoding.UTF8.GetBytes(OpponentName);
            // Keeps the byte count within the one-byte length prefix: a 300-byte encoded name is
            // cut to its first 255 bytes.
            if (nameBytes.Length > 255)
            {
                Array.Resize(ref nameBytes, 255);
            }
            bytes.Add((byte)nameBytes.Length);
            bytes.AddRange(nameBytes);
        }

        // Fields must be deserialized in this order!
        public override void Deserialize(ByteArrayReader reader)
        {
            LapCount = reader.ReadByte();
            PlayerTeamIndex = reader.ReadByte();
            RivalTeamIndex = reader.ReadByte();
         
            byte trackguid_len = reader.ReadByte();
            TrackGUID = Encoding.UTF8.GetString(reader.ReadBytes(trackguid_len));
      
            byte num_teams = reader.ReadByte();
            Teams = new TeamSetup[num_teams];
            // Each iteration consumes exactly 41 bytes, in the order Serialize wrote them.
            for (byte i=0; i<num_teams; i++)
            {
                Teams[i].TeamIndex = reader.ReadByte();
                Teams[i].TeamEnum = (Team)reader.ReadByte();
                Teams[i].Type = (ECarType)reader.ReadByte();
                Teams[i].DriverGUIDs = new Guid[2];
                Teams[i].DriverGUIDs[0] = new Guid(reader.ReadBytes(16));
                Teams[i].DriverGUIDs[1] = new Guid(reader.ReadBytes(16));
                Teams[i].CarPowerLevel = reader.ReadUInt16();
                Teams[i].Driver1PowerLevel = reader.ReadUInt16();
                Teams[i].Driver2PowerLevel = reader.ReadUInt16();
            }

            OpponentSocialID = BitConverter.ToInt64(reader.ReadBytes(8), 0);

            byte namelen = reader.ReadByte();
            OpponentName = Encoding.UTF8.GetString(reader.ReadBytes(namelen));
        }
    }
}
