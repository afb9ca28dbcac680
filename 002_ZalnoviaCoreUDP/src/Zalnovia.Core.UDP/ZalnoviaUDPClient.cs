/*
 * Binds a UdpClient to a local port and receives on a background thread. The thread keeps one
 * BeginReceive outstanding at a time. The callback parses the header and sends protocol-0 payloads
 * to the base factory and the configured protocol's payloads to the application factory. Anything
 * else is dropped. Parsed messages are queued under a lock until GetMessages drains them. Send
 * serializes the header and body to the session's remote address and records the send in the
 * session. Init must run before Start or Send, and Stop closes the socket and ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;

namespace Zalnovia.Core.UDP
{
    public class ZalnoviaUDPClient
    {
        /// <summary>
        /// Set by the loop before BeginReceive and cleared by every callback branch after a receive
        /// completes. A branch that left it set would stop all further receives.
        /// </summary>
        bool waitingForMessage = false;
        bool forceQuit = false;

        List<ReceivedMessage> toProcess = new List<ReceivedMessage>();
        List<ReceivedMessage> ready = new List<ReceivedMessage>();
        Thread workThread;
        UdpClient udpClient;
        IPEndPoint listenEndpoint;

        UDPMessageFactory messageFactory;
        ByteArrayReader reader = new ByteArrayReader();
        Stopwatch time = new Stopwatch();


        byte protocolId;

        public void OnDestroy()
        {
            Stop();
        }

        public void Init(int protocolPort, ProtocolIds protocolId, UDPMessageFactory factory)
        {
            messageFactory = factory;
            listenEndpoint = new IPEndPoint(IPAddress.Any, protocolPort);
            this.protocolId = (byte)protocolId;
            udpClient = new UdpClient(listenEndpoint);
        }

        public bool Start()
        {
            workThread = new Thread(InternalUpdate);
            workThread.Priority = System.Threading.ThreadPriority.Normal;
            workThread.Start();

            Console.WriteLine("UDP CLIENT LISTENING");

            return true;
        }

        public void Stop()
        {
            
            forceQuit = true;
            // Closing the socket completes any pending receive. Its callback then sees forceQuit
            // and returns before parsing.
            udpClient.Close();
            Console.WriteLine("UDP CLIENT Stopped");
        }

        public bool Send(UDPMessageBase message, SessionInfo session)
        {
            List<byte> messageAsBytes = new List<byte>();

            message.SerializeHeader(messageAsBytes);
            message.Serialize(messageAsBytes);
            udpClient.Send(messageAsBytes.ToArray(), messageAsBytes.Count, session.remoteAddress);
            // Recorded only after the send, so the resend clock and RTT start from the time of
            // sending.
            session.TrackSent(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), message);
            return true;
        }

        void ReceiveCallback(IAsyncResult ar)
        {
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, listenEndpoint.Port);
            Byte[] result = new byte[0];
            try
            {
                // On failure, result stays empty. The header parse then leaves its defaults, such
                // as protocolId 255, so the datagram is normally dropped below.
                result = udpClient.EndReceive(ar, ref RemoteIpEndPoint);
            }
            catch (Exception)
            {
            }

            if (forceQuit)
            {
                return; //Returning here would cause the app to risk waiting forever for a receive callback!
            }
            reader.SetBytes(result);
            // The reader is shared, which is safe only because one receive is outstanding at a
            // time.
            ZalnoviaUDPProtocolHeader header = new ZalnoviaUDPProtocolHeader(reader);

            if (header.protocolId == 0)
            {
                //It's a base type of message, does not belong to the protocol handler!
                UDPMessageBase message = UDPBaseMessageFactory.DeserializeMessage(header.messageType, reader);

                if (message != null)
                {
                    message.Header = header;
                    lock (toProcess)
                    {
                        // Clearing the flag under the lock lets the loop start the next receive.
                        waitingForMessage = false;
                        toProcess.Add(new ReceivedMessage(message, RemoteIpEndPoint));
                    }
                }
                else
                {
                    lock (toProcess)
                    {
                        waitingForMessage = false;
                    }
                }
            }
            else if (header.protocolId == protocolId)
            {
                UDPMessageBase message = messageFactory.DeserializeMessage(header.messageType, reader);

                if (message != null)
                {
                    message.Header = header;
                    lock (toProcess)
                    {
                        waitingForMessage = false;
                        toProcess.Add(new ReceivedMessage(message, RemoteIpEndPoint));
                    }
                }
                else
                {
                    lock (toProcess)
                    {
                        waitingForMessage = false;
                    }
                }
            }
            else
            {
                //Therefore it's a message of an invalid protocol type.
                lock (toProcess)
                {
                    waitingForMessage = false;
                }
            }
        }

        private void InternalUpdate()
        {
            bool quit = false;
            time.Start();
            while (!quit)
            {
                // Polls without blocking, so the thread spins and yields between checks.
                if (!waitingForMessage)
                {
                    //Get all the waiting messages and queue them up. Mark the thread as waiting, so we don't try to call it twice!
                    waitingForMessage = true;

                    try
                    {
                        udpClient.BeginReceive(new AsyncCallback(ReceiveCallback), this);
                        //When there is a received message callback, this method is called.
                    }
                    catch (Exception)
                    {
                    }
                }

                if (forceQuit)
                {
                    break;
                }

                //Yield here, then get all the messages that are in the buffer and parse them.
                Thread.Yield();
            }
            forceQuit = true;
        }

        public List<ReceivedMessage> GetMessages()
        {
            lock (toProcess)
            {
                List<ReceivedMessage> temp = new List<ReceivedMessage>();
                if (toProcess.Count > 0)
                {
                    temp.AddRange(toProcess);
                    // The caller gets a new list, and the shared queue starts empty again.
                    toProcess.Clear();
                }
                return temp;
            }
        }
    }
}
