using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Zalnovia.Core.UDP
{
    /// <summary>
    /// Stores meta information about a specific session
    /// </summary>
    public class SessionInfo
    {
        /// <summary>
        /// Established is an alias of Connected, and the two compare equal.
        /// </summary>
        public enum SessionConnectionState
        {
            Disconnected,
            Waiting,
            Connected,
            Established = Connected
        }
        /// <summary>
        /// Creates the container for meta information about the session.
        /// </summary>
        /// <param name="requiredProtocolId">The protocol id that the packets are required to have for the server to handle them.</param>
        /// <param name="version">The version of the protocol server is running</param>
        /// <param name="sessionID">The session id the client is using to send packets in. Often 0.</param>
        /// <param name="playerId">The player id the server has put this session under.</param>
        /// <param name="debug">Do we want to keep and process debug statistics about the session.</param>
        public SessionInfo(ProtocolIds requiredProtocolId, byte version, byte sessionID, ushort playerId, bool debug = true)
        {
            this.requiredProtocolId = requiredProtocolId;
            this.version = version;
            this.sessionID = sessionID;
            this.playerId = playerId;
        }

        public NetworkStats debugStats = new NetworkStats();

        public bool keepDebugStats = true;

        /// <summary>
        /// Converts with integer division, e.g. setting 30 stores 33 and reading then gives 30.
        /// Setting 0 throws. Setting above 1000 stores 0, and the getter then throws.
        /// </summary>
        public int updateRequestPerSecond
        {
            get
            {
                return  (1000 / updateFrequnecyInMilliseconds);
            }
            set
            {
                updateFrequnecyInMilliseconds = 1000 / value;
            }
        }

        /// <summary>
        /// A pre-shared secret known by the client and server. Used for secure communications.
        /// </summary>
        /// <param name="secret"></param>

        public void SetSecret(string secret)
        {
            this.secret = secret;
        }

        public ProtocolIds requiredProtocolId;

        //ZalnoviaUDPProtocol version, for checking and rejecting outdated packets.
        public byte version;

        //Which id has the server given the player, to verify the packet is (probably) from them.
        public byte sessionID;

        //Which player id is the client from.
        public ushort playerId;


        /// <summary>
        /// Static, so it is shared by every session in the process.
        /// </summary>
        public static char[] serverId;
        //Time since they last sent a packet
        public long timeoutMilliseconds = 10000;

        public long connectionStartTime = 0;

        //Where are they connecting from?
        public IPEndPoint remoteAddress;

        public uint localSequenceNumber = 0; //The number of the last packet we have sent.
        public uint localSequenceHistory = 0; //What packets they have seen in the history - All OLD packets we have sent! Just record old ones. Size of history dependent on data type!

        public uint remoteSequenceNumber = 0; //The number of the last packet we have received
        public uint remoteSequenceHistory = 0; //What packets they have sent in the history! Same story.

        /// <summary>
        /// Keyed by sequence. Entries leave on acknowledgement or when GetMessagesToSend resends
        /// them.
        /// </summary>
        public SortedDictionary<uint, SentMessage> sentMessages = new SortedDictionary<uint, SentMessage>(); //The message we sent. Only reliable update message resends use this.

        public long timeLastReceived = 0;
        public long timeLastUpdateSent = 0;
        public long timeLastSent = 0; //Sent any packets, reliable or not

        /// <summary>
        /// Milliseconds an unacknowledged reliable message waits before GetMessagesToSend resends
        /// it.
        /// </summary>
        public long retryTimeout = 1000;

        public string secret = null;


        public int updateFrequnecyInMilliseconds = 33;


        /// <summary>
        /// The first call returns 1. After uint.MaxValue the next value is 0.
        /// </summary>
        public uint GetAndIncrementLocalSequence()
        {
            if (localSequenceNumber == uint.MaxValue)
            {
                localSequenceNumber = 0;
            }
            else
            {
                localSequenceNumber += 1;
            }

            return localSequenceNumber;
        }

        /// <summary>
        /// Checked in order. Sending nothing recently gives Waiting even while the peer is still
        /// heard. Only then does silence from the peer give Disconnected.
        /// </summary>
        public SessionConnectionState GetState()
        {
            long time =  DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            if (timeLastSent + timeoutMilliseconds < time)
            {
                return SessionConnectionState.Waiting;
            }
            else if (timeLastReceived + timeoutMilliseconds < time)
            {
                return SessionConnectionState.Disconnected;
            }
            else
            {
                return SessionConnectionState.Connected;
            }
        }

        /// <summary>
        /// Add throws if an unacknowledged entry already uses this sequence.
        /// </summary>
        public void TrackSent(long time, UDPMessageBase message)
        {
            timeLastSent = time;

            if (message.ShouldRetry())
            {
                sentMessages.Add(message.Header.sequence, new SentMessage(time, message));
            }

            if (keepDebugStats)
            {
                debugStats.totalPacketsSent++;
            }
        }

        /// <returns>An array of sequence numbers that were acknowledged by this message.</returns>
        public uint[] TrackReceive(long time, ZalnoviaUDPProtocolHeader header)
        {
            List<uint> acknowledged = new List<uint>();
            timeLastReceived = time;

            connectionStartTime = connectionStartTime == 0 ? time : connectionStartTime;


            // Counted even when keepDebugStats is false.
            debugStats.totalPacketsRecivied++;

            // The subtraction wraps, so the int cast gives the signed distance, e.g. sequence 2
            // after uint.MaxValue gives diff 3 and counts as newer.
            int diff = (int)(header.sequence - remoteSequenceNumber);


            if (diff > 0)
            {
                //Now we know for certain that the received packet sequence number is larger than it was for the remote sequence, therefore we can accept it!
                //We now need to shift and flip the history bits
                remoteSequenceNumber = header.sequence;
                remoteSequenceHistory = header.ackHistory;

                // Sets the top diff bits, e.g. diff 3 gives 0xE0000000. The guard is needed
                // because C# masks shift counts to 5 bits, so >> 32 would shift by 0.
                uint bitField = diff >= 32 ? uint.MaxValue : uint.MaxValue ^ (uint.MaxValue >> diff);
                if (keepDebugStats)
                {
                    // Loss is not counted for the first 32 sequences. Bits of bitField missing
                    // from the new ackHistory count as lost.
                    if (header.sequence > 32)
                        debugStats.totalPacketsLost += (int)(ByteHelpers.Bitcount(bitField) - ByteHelpers.Bitcount(remoteSequenceHistory & bitField));
                }
                // Bit n marks sequence remoteSequenceNumber - n, with bit 0 for the newest.
                localSequenceHistory = diff >= 32 ? 0 : localSequenceHistory << diff; //Shift them to indicate we missed some packets
                localSequenceHistory |= 1; //Make sure we record the current one.
            }
            else if (diff < 0 && diff > -32)
            {
                // An older packet up to 31 back sets its own bit, e.g. diff -2 sets bit 2.
                // Duplicates with diff 0, and older packets, change nothing.
                uint onMask = (uint)(1 << Math.Abs(diff));
                localSequenceHistory |= onMask;
            }

            //1 = 2^0, used for acknowledgements
            uint bitCount = 0;

            // ackSequence is acknowledged first, then each set bit n of ackHistory acknowledges
            // ackSequence - n. Each hit adds one RTT sample.
            if (sentMessages.ContainsKey(header.ackSequence))
            {
                var sentMessage = sentMessages[header.ackSequence];

                uint msgTime = (uint)(time - sentMessage.timeSent);

                if (keepDebugStats)
                {
                    debugStats.runningExponentialRTT = debugStats.runningTotalAlpha * msgTime + (1 - debugStats.runningTotalAlpha) * debugStats.runningExponentialRTT;
                }
                acknowledged.Add(header.ackSequence);
                sentMessages.Remove(header.ackSequence);
            }

            // i doubles until it turns negative at bit 31, so bits 0 to 30 are checked. bitCount
            // holds the bit index.
            for (int i = 1; i > 0; i <<= 1)
            {
                if ((i & header.ackHistory) > 0)
                {
                    // ackSequence - bitCount wraps below 0 to the highest sequences.
                    if (sentMessages.ContainsKey(header.ackSequence - bitCount))
                    {
                        var sentMessage = sentMessages[header.ackSequence - bitCount];

                        uint msgTime = (uint)(time - sentMessage.timeSent);
                        if (keepDebugStats)
                        {
                            debugStats.runningExponentialRTT = debugStats.runningTotalAlpha * msgTime + (1 - debugStats.runningTotalAlpha) * debugStats.runningExponentialRTT;
                        }
                        acknowledged.Add(header.ackSequence - bitCount);
                        sentMessages.Remove(header.ackSequence - bitCount);
                    }
                }

                bitCount += 1;
            }

            return acknowledged.ToArray();
        }

        /// <summary>
        /// remoteAddress must be set. Loss uses remoteSequenceNumber as the packet count, e.g. 5
        /// lost at sequence 200 shows 2.5%.
        /// </summary>
        public string DebugInfoToString(long time)
        {
            string message = "";
            message += "\nState : " + GetState();
            message += "\nSqn : " + localSequenceNumber;
            message += "\nAck : " + remoteSequenceNumber;
            message += "\nHistory : " + System.Convert.ToString(remoteSequenceHistory, 2);
            message += "\nSending to : " + remoteAddress.Address + ":" + remoteAddress.Port;
            if (debugStats.totalPacketsSent > 0)
            {
                // connectionStartTime stays 0 until the first receive, and the rate is then taken
                // over the whole Unix epoch.
                float allTime = (float)(debugStats.totalPacketsSent / ((time - connectionStartTime) / 1000f));
                message += "\nRPS Sent : " + allTime;
                debugStats.sentRequestsPerSecond = allTime;
            }
            if (debugStats.totalPacketsRecivied > 0)
            {
                float allTime = (float)(debugStats.totalPacketsRecivied / ((time - connectionStartTime) / 1000f));

                message += "\nRPS Received : " + allTime;
                debugStats.receivedRequestsPerSecond = allTime;
            }

            if (remoteSequenceNumber != 0)
            {
                message += "\nPacketLoss : " + ((debugStats.totalPacketsLost) / (float)remoteSequenceNumber) * 100 + "%";
            }
            message += debugStats.ToString();

            return message;
        }

    }

}
