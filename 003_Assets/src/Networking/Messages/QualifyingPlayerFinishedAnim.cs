/*
 * Payload-free reliable qualifying message whose type alone signals the event. FullMatchRunner
 * injects it straight into the race with the header player id set.
 */
using Zalnovia.Core.UDP;
using System.Collections.Generic;

namespace QuaroLia.Messages
{
    public class QualifyingPlayerFinishedAnim : UDPReliableMessageBase
    {
        public QualifyingPlayerFinishedAnim ()
        {
        }

        public override int GetProtocolId()
        {
            return (int)F1ProtocolTypes.Game;
        }

        public override int GetMessagePayloadType()
        {
            return (int)F1MessageTypes.QualifyingPlayerFinishedAnim;
        }

        /// <summary>
        /// Writes nothing; the factory builds it without reading.
        /// </summary>
        public override void Serialize(List<byte> bytes)
        {
        }

        public override void Deserialize(ByteArrayReader reader)
        {
        }
    }
}
