using System;

namespace QuaroLia
{
    [Serializable]
    public class F1ServerRaceInitializationObject
    {
        public TrackLayout layout;
        public Weather weather;
        public GameRules gameRules;
        public ServerTrackData TrackData;
        public CarStats[] players;
        public CarStats[] botRivals;
        public CarStats[] aiTeams;
        public BoostRaceData[][] boosts;
        public string[] secrets;
        public string[] PlayerNames = new string[2];
        public long[] PlayerSocialIDs = new long[2];
        public int Series;
        public bool LiveMatch;
        public bool AllowDebugCommands;
    }
}
