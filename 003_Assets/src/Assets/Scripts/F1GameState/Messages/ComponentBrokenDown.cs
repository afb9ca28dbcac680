/*
 * Carries a reliable two-byte message naming a car and one of its components, built either from
 * those two values for sending or from a ByteArrayReader on receipt. Serialize appends the car
 * byte and then the component byte, and Deserialize reads them back in that same order.
 */
using System.Collections.Generic;
using Zalnovia.Core.UDP;

namespace QuaroLia.Messages
{
    public class ComponentBrokenDown : UDPReliableMessageBase
    {
        /// <summary>
        /// Set from the constructor's carIndex and written as the first payload byte.
        /// </summary>
        public byte index;

        public byte component;

        public ComponentBrokenDown(byte carIndex, byte componentIndex)
        {
            index = carIndex;
            component = componentIndex;
        }

        public ComponentBrokenDown(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int)Zalnovia.Core.NetworkProtocols.QuaroLiaProtocol.MessageTypeEnum.COMPONENT_BROKEN_DOWN;
        }

        public override int GetProtocolId()
        {
            return (int)Zalnovia.Core.UDP.ProtocolIds.QuaroLia;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add(index);
            bytes.Add(component);
        }

        // Fields must be deserialized in this order!
        public override void Deserialize(ByteArrayReader reader)
        {
            index = reader.ReadByte();
            component = reader.ReadByte();
        }
    }
}
