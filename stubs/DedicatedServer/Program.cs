// Stands in for the game's dedicated race server host: starts the race runners, or hosts a match over UDP on 127.0.0.1.
using System;
using QuaroLia;

namespace DedicatedServer
{
    public static class Program
    {
        public const string k_trackName = "Stadium";

        public static int Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0] : "";
            switch (mode)
            {
                case "fullmatch":
                    new FullMatchRunner(CreateMatch(2), ServerRace.k_tickRateMs).Start();
                    return 0;
                case "qualifying":
                    QualifyingStatsRunner runner = new QualifyingStatsRunner(k_trackName, args.Length > 1 ? int.Parse(args[1]) : 3);
                    runner.Run();
                    runner.GetAverageTimes();
                    return 0;
                default:
                    Console.Error.WriteLine("usage: DedicatedServer [fullmatch | qualifying [laps]]");
                    return 2;
            }
        }

        // A match on the shipped track: the weakest and the strongest loadout as the two players' teams, AI teams in between.
        public static F1ServerRaceInitializationObject CreateMatch(int aiTeams)
        {
            ServerTrackData trackData = DataService.GetTrackData(k_trackName);
            F1ServerRaceInitializationObject init = new F1ServerRaceInitializationObject();
            init.layout = DataService.GetTrackLayoutByGUID(trackData.trackGuid);
            init.weather = trackData.weather;
            init.gameRules = DataService.GetRules();
            init.TrackData = trackData;
            init.players = new CarStats[] { CarStats.MinLoadout(), CarStats.MaxLoadout() };
            init.botRivals = new CarStats[0];
            init.aiTeams = new CarStats[aiTeams];
            for (int i = 0; i < aiTeams; i++)
            {
                CarStats stats = CarStats.MaxLoadout();
                float modifier = (i + 1f) / (aiTeams + 1f);
                stats.ApplyDriversModifier(modifier);
                stats.ApplyComponentsModifier(modifier);
                init.aiTeams[i] = stats;
            }
            init.boosts = new BoostRaceData[][] { new BoostRaceData[0], new BoostRaceData[0] };
            init.secrets = new string[2];
            return init;
        }
    }
}
