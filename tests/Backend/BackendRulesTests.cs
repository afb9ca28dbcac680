using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalnovia.Backend;

namespace Tests.Backend
{
    public class BackendRulesTests : IDisposable
    {
        private const string k_boostEntry = "e1000000-0000-4000-8000-000000000010";
        private const string k_epicCrateEntry = "e1000000-0000-4000-8000-000000000009";

        private readonly BackendServer m_server;
        private readonly HttpClient m_http = new HttpClient();

        public BackendRulesTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_server = new BackendServer(port, "test-match-key");
            m_server.Start();
            m_http.BaseAddress = new Uri("http://127.0.0.1:" + port + "/");
        }

        public void Dispose()
        {
            m_server.Stop();
            m_http.Dispose();
        }

        private (HttpStatusCode, JObject) Call(string path, string token, object body = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, path);
            if (token != null)
            {
                request.Headers.Add("Authorization", "Bearer " + token);
            }
            if (body != null)
            {
                request.Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            }
            HttpResponseMessage response = m_http.Send(request);
            return (response.StatusCode, JObject.Parse(response.Content.ReadAsStringAsync().Result));
        }

        private string Login(string deviceId)
        {
            string registration = (string)Call("reg/factory", null, new { appId = "test", appVersion = "1.0", deviceId = deviceId }).Item2["registrationToken"];
            return (string)Call("api/game/login_v2", registration, new { }).Item2["accessToken"];
        }

        [Fact]
        public void Login_GivesATokenOfItsOwnPlayerPerDevice_AndAnExpiredOneIsRefreshed()
        {
            string registration = (string)Call("reg/factory", null, new { deviceId = "device-a" }).Item2["registrationToken"];
            Assert.Equal("Incorrect scope", (string)Call("api/game/sync", registration).Item2["message"]);

            m_server.TokenLifetime = TimeSpan.FromSeconds(-1);
            var (status, login) = Call("api/game/login_v2", registration, new { });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal((HttpStatusCode.Unauthorized, "Expired token"), Tuple(Call("api/game/sync", (string)login["accessToken"])));

            m_server.TokenLifetime = TimeSpan.FromHours(1);
            string refreshed = (string)Call("api/refresh", (string)login["accessToken"], new { }).Item2["accessToken"];
            var (syncStatus, sync) = Call("api/game/sync", refreshed);
            Assert.Equal(HttpStatusCode.OK, syncStatus);
            Assert.Equal((string)login["user"]["id"], (string)sync["user"]["id"]);
            Assert.NotEqual((string)sync["user"]["id"], (string)Call("api/game/sync", Login("device-b")).Item2["user"]["id"]);
        }

        private static (HttpStatusCode, string) Tuple((HttpStatusCode, JObject) answer)
        {
            return (answer.Item1, (string)answer.Item2["message"]);
        }

        [Fact]
        public void Purchase_TakesThePriceAndGrantsTheItem_OrRefusesForWantOfCurrency()
        {
            string token = Login("device-c");
            int soft = (int)Call("api/game/sync", token).Item2["user"]["softCurrency"];

            var (status, bought) = Call("api/game/purchasestoreentry", token, new { storeEntryId = k_boostEntry, currencyType = "SoftCurrency" });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(soft - 100, (int)bought["user"]["softCurrency"]);
            Assert.Equal(1, (int)bought["storeEntry"]["numberPurchased"]);
            Assert.Equal(3, (int)bought["cardRecords"][0]["amount"]);

            var (refusedStatus, refused) = Call("api/game/purchasestoreentry", token, new { storeEntryId = k_epicCrateEntry, currencyType = "HardCurrency" });
            Assert.Equal(HttpStatusCode.Conflict, refusedStatus);
            Assert.Equal("Not enough hardCurrency", (string)refused["conflict"]);
            Assert.Equal(20, (int)Call("api/game/sync", token).Item2["user"]["hardCurrency"]);
        }
    }
}
