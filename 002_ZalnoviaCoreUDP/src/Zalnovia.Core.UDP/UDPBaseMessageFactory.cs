/*
 * Maps a payload type to a new base message (protocol 0) that reads its body from the reader.
 * Unknown types, including 1, return null, and the client drops them.
 */
namespace Zalnovia.Core.UDP
{
    public class UDPBaseMessageFactory
    {
        public static UDPMessageBase DeserializeMessage(int messageType, ByteArrayReader reader)
        {

            switch (messageType)
            {
                case 0:
                    return new UDPBasePingMessage(reader);

                case 2:
                    return new UDPBaseMakeConnectionMessage(reader);


                case 3:
                    return new UDPBaseRedirectMessage(reader);

                default:
                    return null;
            }
        }
    }
}
