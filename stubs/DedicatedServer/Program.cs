// Stands in for the game's dedicated race server host: starts the race runners, or hosts a match over UDP on 127.0.0.1.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using QuaroLia;

namespace DedicatedServer
{
    public static class Program
    {
        public const string k_trackName = "Stadium";
        private static readonly HttpClient s_backend = new HttpClient();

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
                case "":
                case "--port":
                case "--server-id":
                case "--match-key":
                case "--session":
                case "--secrets":
                    return Host(args);
                default:
                    Console.Error.WriteLine("usage: DedicatedServer [fullmatch | qualifying [laps] | --port N --server-id ID (--match-key KEY | --session N --secrets S0,S1)]");
                    return 2;
            }
        }

        // Hosts matches over UDP on 127.0.0.1. With a match key (the backend stand-in's), any session id the backend hands out is
        // hosted on demand, its secrets and service token derived from the key, and its start and end reported to the backend.
        // With explicit secrets, the one match of that session id is hosted, unreported, and the host exits when it is over.
        private static int Host(string[] args)
        {
            int port = int.Parse(Setting(args, "--port", "ZALNOVIA_RACE_PORT") ?? "10500");
            string serverId = Setting(args, "--server-id", Zalnovia.Backend.MatchKeys.k_serverIdVariable) ?? Zalnovia.Backend.MatchKeys.k_defaultServerId;
            string matchKey = Setting(args, "--match-key", Zalnovia.Backend.MatchKeys.k_matchKeyVariable);
            string secrets = Setting(args, "--secrets", "ZALNOVIA_RACE_SECRETS");
            byte session = byte.Parse(Setting(args, "--session", "ZALNOVIA_RACE_SESSION") ?? "1");
            if (matchKey == null && secrets == null)
            {
                matchKey = Guid.NewGuid().ToString("N");
                Console.WriteLine("Match key {0}: start the backend with {1}={0}", matchKey, Zalnovia.Backend.MatchKeys.k_matchKeyVariable);
            }

            Func<byte, ServerRace> createRace;
            if (secrets != null)
            {
                createRace = id => id == session ? CreateRace(CreateMatch(0), id, secrets.Split(','), null) : null;
            }
            else
            {
                createRace = id => CreateLiveRace(CreateMatch(0), id, matchKey);
            }
            using (RaceHost host = new RaceHost(port, serverId, createRace))
            {
                Console.WriteLine("Race server listening on udp://127.0.0.1:{0} (server id {1})", host.Port, serverId);
                host.Run(secrets != null ? 1 : 0);
            }
            return 0;
        }

        // A race instance for session id: live (reported to the backend) when it has a service token
        public static ServerRace CreateRace(F1ServerRaceInitializationObject init, byte sessionId, string[] secrets, string serviceToken)
        {
            init.secrets = secrets;
            init.LiveMatch = serviceToken != null;
            ServerRace race = new ServerRace(init);
            race.ServiceToken = serviceToken;
            race.SetId(sessionId);
            race.Init();
            race.Start();
            return race;
        }

        // The race of a session the backend has matched, once its match no longer waits for a second player (null: not yet, or no open match)
        public static ServerRace CreateLiveRace(F1ServerRaceInitializationObject init, byte sessionId, string matchKey)
        {
            string token = Zalnovia.Backend.MatchKeys.ServiceToken(matchKey, sessionId);
            JObject match = FetchMatch(token);
            if (match == null || (bool)match["waiting"])
            {
                return null;
            }
            return CreateRace(WithPlayers(init, match), sessionId,
                new[] { Zalnovia.Backend.MatchKeys.PlayerSecret(matchKey, sessionId, 0), Zalnovia.Backend.MatchKeys.PlayerSecret(matchKey, sessionId, 1) }, token);
        }

        // The backend's match for a race instance's service token (service/api/game/match), or null when it has none open
        private static JObject FetchMatch(string serviceToken)
        {
            string port = Environment.GetEnvironmentVariable(Zalnovia.Backend.BackendServer.k_portVariable) ?? Zalnovia.Backend.BackendServer.k_defaultPort.ToString();
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:" + port + "/service/api/game/match");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", serviceToken);
            try
            {
                using (HttpResponseMessage response = s_backend.Send(request))
                {
                    return response.IsSuccessStatusCode ? JObject.Parse(new StreamReader(response.Content.ReadAsStream()).ReadToEnd()) : null;
                }
            }
            catch (HttpRequestException e)
            {
                Console.WriteLine("No backend at 127.0.0.1:{0}: {1}", port, e.Message);
                return null;
            }
        }

        // The players' names, boosts and teams from the backend's match (the loadouts it took at matchmaking); a slot no player has taken
        // (whom a bot stands in for) gets the first player's cards, so that every team is made of cards the clients know
        public static F1ServerRaceInitializationObject WithPlayers(F1ServerRaceInitializationObject init, JObject match)
        {
            JArray players = (JArray)match["players"];
            for (int slot = 0; slot < init.players.Length && players.Count > 0; slot++)
            {
                JToken loadout = players[Math.Min(slot, players.Count - 1)]["loadout"];
                if (slot < players.Count)
                {
                    init.PlayerNames[slot] = (string)players[slot]["name"];
                    init.boosts[slot] = players[slot]["boosts"].ToObject<BoostRaceData[]>();
                }
                if (loadout.HasValues)
                {
                    init.players[slot] = new CarStats
                    {
                        m_driver1 = Driver(loadout["driver1"]),
                        m_driver2 = Driver(loadout["driver2"]),
                        m_frontWing = Component(loadout["frontWing"]),
                        m_rearWing = Component(loadout["rearWing"]),
                        m_suspension = Component(loadout["suspension"]),
                        m_brakes = Component(loadout["brakes"]),
                        m_engine = Component(loadout["engine"]),
                        m_gearbox = Component(loadout["gearbox"])
                    };
                }
            }
            return init;
        }

        private static DriverStats Driver(JToken card)
        {
            return new DriverStats
            {
                GUID = (string)card["id"],
                Overtaking = (int)card["overtaking"],
                Blocking = (int)card["blocking"],
                Smoothness = (int)card["smoothness"],
                FuelUse = (int)card["fuelUse"],
                TyreUse = (int)card["tyreUse"],
                WetnessAbility = (int)card["wetWeatherability"]
            };
        }

        private static ComponentStats Component(JToken card)
        {
            return new ComponentStats
            {
                Power = (int)card["power"],
                Aero = (int)card["aero"],
                Grip = (int)card["grip"],
                Reliability = (int)card["reliability"],
                PitStopTime = (float)card["pitStopTime"]
            };
        }

        private static string Setting(string[] args, string name, string variable)
        {
            int index = Array.IndexOf(args, name);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : Environment.GetEnvironmentVariable(variable);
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
