/*
 * Reliable QuaroLia message with an empty payload, told apart from other messages only by its
 * PLAYER_SWAPPED_FOR_BOT type, and it offers only a parameterless constructor.
 */
using System.Collections.Generic;
using Zalnovia.Core.UDP;

namespace QuaroLia.Messages
{
    public class PlayerSwappedForBot : UDPReliableMessageBase
    {
        public PlayerSwappedForBot()
        {
        }

        public override int GetMessagePayloadType()
        {
            return (int)Zalnovia.Core.NetworkProtocols.QuaroLiaProtocol.MessageTypeEnum.PLAYER_SWAPPED_FOR_BOT;
        }

        public override int GetProtocolId()
        {
            return (int)Zalnovia.Core.UDP.ProtocolIds.QuaroLia;
        }

        /// <summary>
        /// Writes nothing, so the encoded payload is zero bytes.
        /// </summary>
        public override void Serialize(List<byte> bytes)
        {
            
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            
        }
    }
}
