using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DedicatedServer;
using Newtonsoft.Json.Linq;
using QuaroLia;
using QuaroLia.Messages;
using Xunit;
using Zalnovia.Core.UDP;

namespace Tests.Simulation
{
    public class DedicatedServerTests
    {
        // A player's client as the game builds it (ClientToServerNetworking over ClientSessionMessageHandler), answering as a player does.
        private class Player : IClientNetworkReceiver
        {
            public readonly List<UDPMessageBase> Received = new List<UDPMessageBase>();
            public readonly ClientToServerNetworking Networking;
            private readonly int m_team;
            private bool m_readiedUp;

            public Player(int port, byte session, ushort player, string secret)
            {
                m_team = player;
                SessionInfo info = new SessionInfo(ProtocolIds.QuaroLia, 0, session, player);
                info.SetSecret(secret);
                info.remoteAddress = new IPEndPoint(IPAddress.Loopback, port);
                Networking = new ClientToServerNetworking(this, info);
                Networking.Start();
            }

            public int PlayerTeamIndex => m_team;

            public bool Got<T>() => Received.Any(m => m is T);

            public void HandleNetworkMessage(UDPMessageBase message)
            {
                Received.Add(message);
                if (message is RaceReady)
                {
                    Networking.SendMessageToServer(new QualifyingPlayerLoaded());
                }
                else if (message is QualifyingResults)
                {
                    Networking.SendMessageToServer(new QualifyingPlayerFinishedAnim());
                }
                else if (message is QualifyingFinishCountdown && !m_readiedUp)
                {
                    m_readiedUp = true;
                    Networking.SendMessageToServer(new SetStartingTyres(0, ETyreType.Hard));
                    Networking.SendMessageToServer(new QualifyingPlayerReadyUp(true));
                }
            }
        }

        private static bool PumpUntil(Func<bool> condition, int seconds, params Player[] players)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < seconds)
            {
                foreach (Player player in players)
                {
                    player.Networking.Update();
                }
                Thread.Sleep(5);
            }
            return condition();
        }

        // A device's player on the backend asks for a duel under its team name: the backend's answer (key, player id, session id)
        private static JObject Matchmake(HttpClient http, string deviceId, string name)
        {
            string registration = (string)Call(http, "reg/factory", null, new { appId = "test", appVersion = "1.0", deviceId = deviceId })["registrationToken"];
            string access = (string)Call(http, "api/game/login_v2", registration, new { })["accessToken"];
            return Call(http, "api/game/matchmake", access, new { seriesIndex = 0, name = name });
        }

        private static JObject Call(HttpClient http, string path, string token, object body)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(JObject.FromObject(body).ToString()) };
            request.Headers.Add("Authorization", "Bearer " + token);
            return JObject.Parse(http.Send(request).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void TwoMatchmadePlayersRaceEachOtherToTheEndOverUdp()
        {
            int port = Tests.Client.Loopback.FreePort();
            Environment.SetEnvironmentVariable(Zalnovia.Backend.BackendServer.k_portVariable, port.ToString());
            ServerRace race = null;
            using (Zalnovia.Backend.BackendServer backend = new Zalnovia.Backend.BackendServer(port, "test-match-key"))
            using (HttpClient http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/") })
            using (RaceHost host = new RaceHost(0, "TESTSRV1", id =>
            {
                F1ServerRaceInitializationObject init = Program.CreateMatch(0);
                init.TrackData.lapcount = 1;
                init.gameRules.RaceStartCountdown = 0f;
                init.gameRules.TimeAtEndOfRace = 0f;
                return race = Program.CreateLiveRace(init, id, backend.MatchKey);
            }))
            {
                backend.Start();
                // Both ask within the matchmaking window: one session, hosted with both team names
                JObject[] matches = { Matchmake(http, "device-a", "Team A"), Matchmake(http, "device-b", "Team B") };
                byte session = (byte)matches[1]["sessionId"];
                Assert.Equal(session, (byte)matches[0]["sessionId"]);
                Task hosting = Task.Run(() => host.Run(1));
                Player[] players = { new Player(host.Port, session, 0, (string)matches[0]["key"]), new Player(host.Port, session, 1, (string)matches[1]["key"]) };
                try
                {
                    Assert.True(PumpUntil(() => players.All(p => p.Got<RaceFinished>()), 60, players), "mode " + race?.Mode);
                }
                finally
                {
                    host.Stop();
                    hosting.Wait();
                    foreach (Player player in players)
                    {
                        player.Networking.Stop();
                    }
                }

                for (int p = 0; p < 2; p++)
                {
                    Assert.Equal(p, players[p].Received.OfType<RaceReady>().First().PlayerTeamIndex);
                    Assert.Equal(p == 0 ? "Team B" : "Team A", players[p].Received.OfType<RaceReady>().First().OpponentName);
                    Assert.True(players[p].Got<QualifyingResults>());
                    Assert.True(players[p].Got<RaceStarted>());
                    Assert.True(players[p].Got<ServerTick>());
                    Assert.Equal(ETyreType.Hard, race.Cars.GetCar(p, 0).CurrentTyres);
                }
                Assert.True(race.Cars.Teams.Take(2).All(t => t.m_qualifyingReadiedUp));
                Assert.True(race.Cars.GetTeamCars(0).Concat(race.Cars.GetTeamCars(1)).All(c => c.Type == ECarType.Player && (c.FinishedRace || c.Retired)));
                Assert.Equal(RaceMode.Finished, race.Mode);
            }
        }

        [Fact]
        public void AClientWithAWrongSecretIsRefused()
        {
            string[] secrets = { Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };
            ServerRace race = null;
            using (RaceHost host = new RaceHost(0, "TESTSRV2", id => id == 8 ? race = Program.CreateRace(Program.CreateMatch(0), id, secrets, null) : null))
            {
                Task hosting = Task.Run(() => host.Run(1));
                Player impostor = new Player(host.Port, 8, 0, Guid.NewGuid().ToString());
                Player rival = new Player(host.Port, 8, 1, secrets[1]);
                try
                {
                    impostor.Networking.SendMessageToServer(new QualifyingPlayerLoaded());
                    Assert.True(PumpUntil(() => race != null && race.Cars.GetTeam(1).m_readyToStartQualifying, 10, impostor, rival));
                    PumpUntil(() => false, 2, impostor, rival);
                }
                finally
                {
                    host.Stop();
                    hosting.Wait();
                    impostor.Networking.Stop();
                    rival.Networking.Stop();
                }

                Assert.True(rival.Got<RaceReady>());
                Assert.False(impostor.Got<RaceReady>());
                Assert.False(race.Cars.GetTeam(0).m_readyToStartQualifying);
                Assert.Equal(RaceMode.WaitingForConnection, race.Mode);
            }
        }
    }
}
