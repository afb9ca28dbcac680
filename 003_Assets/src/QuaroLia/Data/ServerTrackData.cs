using System;

namespace QuaroLia
{
    [Serializable]
    public class ServerTrackData
    {
        public string trackGuid;
        public int lapcount;
        public Weather weather;
        public float bestSoftTime;
        public float worstSoftTime;
        public float bestHardTime;
        public float worstHardTime;
        public float bestWetTime;
        public float worstWetTime;
    }
}
