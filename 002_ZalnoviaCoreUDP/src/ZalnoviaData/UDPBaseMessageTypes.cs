/*
 * Payload type ids of the base messages, numbered zero through five.
 */
namespace Zalnovia.Core.UDP
{
    public enum UDPBaseMessageTypes
    {
        Ping = 0,
        Close = 1,
        MakeConnection = 2,
        Redirect = 3,
        ForceQuit = 4,
        SetPacketDrop = 5
    };
}
