/*
 * Holds counters and a smoothed round-trip time that SessionInfo updates on send and receive.
 */
using System.Collections.Generic;

namespace Zalnovia.Core.UDP
{
    public class NetworkStats
    {
        /// <summary>
        /// This is the weight of each new sample. At 0.5, RTT 40 followed by 80 yields 20, then 50.
        /// </summary>
        public float runningTotalAlpha = 0.5f;
        public float runningExponentialRTT = 0;
        public List<int> queueLengthSamples = new List<int>();

        public int totalPacketsLost = 0;
        public int totalPacketsRecivied = 0;
        public int totalPacketsSent = 0;

        public float sentRequestsPerSecond = 0;
        public float receivedRequestsPerSecond = 0;
        public override string ToString()
        {
            return "\nRTT : " + runningExponentialRTT;
        }
    }
}
