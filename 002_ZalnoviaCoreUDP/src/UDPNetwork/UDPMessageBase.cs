/*
 * Base for every UDP message. Subclasses supply the reliability, the proof requirement, the
 * protocol and payload type ids, and the payload serialization. This class builds and serializes
 * the shared protocol header. CreateHeader must run before SerializeHeader, because the header
 * field stays null until it is set. Each call to CreateHeader takes a new sequence number from the
 * session.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zalnovia.Core.UDP
{
    public abstract class UDPMessageBase : ICloneable
    {
        public enum UDPMessageBaseType
        {
            Unreliable = 0,
            Reliable = 1
        }

        private ZalnoviaUDPProtocolHeader header;
        public abstract UDPMessageBase.UDPMessageBaseType GetUDPMessageType();
        public abstract bool ShouldRetry();
        public abstract bool RequiresProofOfIdentity();

        public abstract int GetMessagePayloadType();
        public abstract int GetProtocolId();
        public abstract void Serialize(List<byte> bytes);
        public abstract void Deserialize(ByteArrayReader reader);

        public ZalnoviaUDPProtocolHeader Header { get => header; set => header = value; }

        public void CreateHeader(SessionInfo session)
        {
            //Create Header and set ids
            this.header = new ZalnoviaUDPProtocolHeader();

            // Protocol id and payload type are cast to byte, so a value of 256 would be written as
            // 0.
            this.header.protocolId = (byte)GetProtocolId();
            this.header.version = session.version;

            this.header.messageType = (byte)GetMessagePayloadType();

            this.header.playerId = session.playerId;
            this.header.serverId = SessionInfo.serverId;

            this.header.sessionID = session.sessionID;
            this.header.sequence = session.GetAndIncrementLocalSequence();
            // The acknowledgement fields are copied from the session at the moment the header is
            // created.
            this.header.ackSequence = session.remoteSequenceNumber;
            this.header.ackHistory = session.localSequenceHistory;


            // A proof is computed only when the session secret is non-empty and the subclass
            // requires it. Otherwise the proof is 16 zero bytes.
            if (session.secret != "" && session.secret != null && RequiresProofOfIdentity())
            {
                //calc proof of identity
                byte[] key = System.Text.Encoding.ASCII.GetBytes(session.secret.Replace("-", ""));
                byte[] IV = System.Text.Encoding.ASCII.GetBytes(SessionInfo.serverId);
                byte[] correctIV = new byte[16];
                Array.Copy(IV, correctIV, IV.Length);
                // The serverId bytes are copied to offsets 0 and 8 of the 16-byte IV. For a
                // 4-character id, bytes 0–3 and 8–11 are filled and the rest stay zero. An id
                // longer than 8 characters makes the second copy throw.
                Array.Copy(IV, 0, correctIV, 8, IV.Length);

                // The proof encrypts the sequence number's bytes in machine byte order, using the
                // secret with hyphens removed as the key.
                header.proof = AESCrypto.AES_Encrypt(BitConverter.GetBytes(header.sequence), key, correctIV);
            }
            else
            {
                this.header.proof = new byte[16];
            }
        }

        public object Clone()
        {
            // MemberwiseClone is shallow, so the clone shares the same header object as the
            // original.
            return this.MemberwiseClone();
        }

        public void SerializeHeader(List<byte> bytes)
        {
            header.Serialize(bytes);
        }
        public void DeserializeHeader(ByteArrayReader reader)
        {
            header.DeSerialize(reader);
        }


    }
}
