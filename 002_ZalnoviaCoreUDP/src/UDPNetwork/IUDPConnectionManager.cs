/*
 * Declares the protocol ids, a connection manager with separate send and receive steps, and the
 * factory that builds a message from its type number and a reader.
 */
namespace Zalnovia.Core.UDP
{
    public enum ProtocolIds : int
    {
        UDPBase = 0,
        Prototype = 1,
        F1 = 2,
        /// <summary>
        /// QuaroLia and PID_USER_PACKET_ENUM are aliases of F1 and all equal 2, so these values
        /// cannot be told apart at runtime.
        /// </summary>
        QuaroLia = F1,
        PID_USER_PACKET_ENUM = F1,

        INVALID = 255
    };


    public interface IUDPConnectionManager
    {
        void Init(int protocolPort, ProtocolIds protId, UDPMessageFactory messageFactory);
        void Start();
        void Stop();
        //run for sending
        void Send();
        //run for receiving
        void Receive();



    }
    public interface UDPMessageFactory
    {
        UDPMessageBase DeserializeMessage(int messageType, ByteArrayReader reader);
    }




}
