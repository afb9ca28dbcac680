/*
 * A reliable base message with payload type 2. It carries no body, so serializing and
 * deserializing it read or write nothing after the header.
 */
using System.Collections.Generic;

namespace Zalnovia.Core.UDP
{
    public class UDPBaseMakeConnectionMessage : UDPBaseReliableMessageBase
    {
        public UDPBaseMakeConnectionMessage(ByteArrayReader reader)
        {
            
        }

        public UDPBaseMakeConnectionMessage()
        {

        }

        public override int GetMessagePayloadType()
        {
            return 2;
        }

        public override void Serialize(List<byte> bytes)
        {
            
        }

        public override void Deserialize(ByteArrayReader reader)
        {
           
        }
    }
}
