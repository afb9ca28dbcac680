using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Client
{
    // The REST client (ZalnoviaBackend_RESTAPI behind ZalnoviaBackend) against an HTTP listener on loopback.
    public class RestApiTests : IDisposable
    {
        private class Received
        {
            public string Method;
            public string Path;
            public NameValueHeaders Headers;
            public string Body;
        }

        private class NameValueHeaders : Dictionary<string, string>
        {
            public NameValueHeaders() : base(StringComparer.OrdinalIgnoreCase) { }
        }

        private readonly HttpListener m_listener = new HttpListener();
        private readonly List<Received> m_received = new List<Received>();
        private readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "restapi-tests-" + Guid.NewGuid().ToString("N"));
        private Func<Received, (int status, string body)> m_answer;
        private readonly string m_previousDataPath = EngineHost.PersistentDataPath;
        private readonly EventRouter m_previousRouter = EventRouter.Global;
        private GameObject m_owner;

        public RestApiTests()
        {
            EngineHost.Reset();
            EngineHost.PersistentDataPath = m_dataPath;
            int port = Loopback.FreePort();
            Host = "http://127.0.0.1:" + port + "/";
            m_listener.Prefixes.Add(Host);
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private string Host { get; }

        public void Dispose()
        {
            EngineHost.Reset();
            EventRouter.Global = m_previousRouter;
            m_listener.Close();
            EngineHost.PersistentDataPath = m_previousDataPath;
            try { Directory.Delete(m_dataPath, true); } catch (IOException) { }
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_listener.GetContext(); }
                catch (Exception) { return; }

                Received received = new Received { Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath, Headers = new NameValueHeaders() };
                foreach (string key in context.Request.Headers.AllKeys)
                {
                    received.Headers[key] = context.Request.Headers[key];
                }
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    received.Body = reader.ReadToEnd();
                }
                lock (m_received)
                {
                    m_received.Add(received);
                }

                (int status, string body) = m_answer(received);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static string MakeToken(string userId)
        {
            string body = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"userId\":\"" + userId + "\",\"tokenType\":\"access\",\"deviceId\":\"device-1\"}")).TrimEnd('=');
            return "header." + body + ".signature";
        }

        // A player who logged in before: the access token is in the backend prefs, so requests go out at once.
        private ZalnoviaBackend StartBackend(string token)
        {
            Prefs prefs = new Prefs(ZalnoviaBackend_RESTAPI.PrefsName, true);
            prefs.SetString(string.Format(ZalnoviaBackend_RESTAPI.PrefsTokenKey, ZalnoviaBackend.HostType.Prod), token);
            prefs.SetInt(string.Format(ZalnoviaBackend_RESTAPI.PrefsTokenTypeKey, ZalnoviaBackend.HostType.Prod), (int)RESTAPIConnectionState.Access);

            m_owner = new GameObject("Backend");
            ZalnoviaBackend backend = m_owner.AddComponent<ZalnoviaBackend>();
            backend.Init(new ZalnoviaBackend_RESTAPI(ZalnoviaBackend.HostType.Prod, Host, new List<IOfflineRequestCache>(), null));
            return backend;
        }

        private static void RunUntil(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                Assert.Empty(EngineHost.Exceptions);
                Assert.True(DateTime.UtcNow < end, "timed out");
                EngineHost.RunFrame(0.02f);
                Thread.Sleep(1);
            }
        }

        [Fact]
        public void RequestCarriesItsHeadersAndBodyAndTheAnswerReachesTheCaller()
        {
            string token = MakeToken("user-1");
            m_answer = request => (200, "{\"storeEntry\":{\"id\":\"entry-7\"},\"granted\":3}");
            ZalnoviaBackend backend = StartBackend(token);
            backend.SetDefaultHeader("Zalnovia-App-Version", "1.4.00");
            Assert.True(backend.IsLoggedIn);

            IDictionary<string, object> answer = null;
            backend.Execute("api/game/purchasestoreentry", new Dictionary<string, object> { { "storeEntryId", "entry-7" }, { "currencyType", 1 } },
                response => answer = response, (status, message) => Assert.Fail("failed: " + status + " " + message));
            RunUntil(() => answer != null);

            Received sent = Assert.Single(m_received);
            Assert.Equal("POST", sent.Method);
            Assert.Equal("/api/game/purchasestoreentry", sent.Path);
            Assert.Equal("Bearer " + token, sent.Headers["Authorization"]);
            Assert.StartsWith("application/json", sent.Headers["Content-Type"]);
            Assert.Equal("1.4.00", sent.Headers["Zalnovia-App-Version"]);
            Assert.True(Guid.TryParse(sent.Headers["Zalnovia-Nonce"], out _));
            JObject body = JObject.Parse(sent.Body);
            Assert.Equal("entry-7", (string)body["storeEntryId"]);
            Assert.Equal(1, (int)body["currencyType"]);

            Assert.Equal(3L, Convert.ToInt64(answer["granted"]));
            Assert.Equal("entry-7", ((IDictionary<string, object>)answer["storeEntry"])["id"]);
            Assert.Equal(1, backend.NumSuccessfulRequests);
        }

        [Fact]
        public void ExpiredTokenIsRefreshedAndTheRequestSentAgain()
        {
            string oldToken = MakeToken("user-1");
            string newToken = MakeToken("user-1-refreshed");
            int syncCalls = 0;
            m_answer = request =>
            {
                if (request.Path == "/api/refresh")
                {
                    return (200, "{\"accessToken\":\"" + newToken + "\"}");
                }
                return ++syncCalls == 1 ? (401, "{\"message\":\"Expired token\"}") : (200, "{\"deck\":{}}");
            };
            ZalnoviaBackend backend = StartBackend(oldToken);

            int successes = 0;
            int failures = 0;
            backend.Execute("api/game/sync", (IDictionary<string, object>)null, response => successes++, (status, message) => failures++);
            RunUntil(() => successes > 0);

            Assert.Equal(new[] { "/api/game/sync", "/api/refresh", "/api/game/sync" }, m_received.ConvertAll(r => r.Path));
            Assert.Equal("Bearer " + oldToken, m_received[0].Headers["Authorization"]);
            Assert.Equal("Bearer " + oldToken, m_received[1].Headers["Authorization"]);
            Assert.Equal("Bearer " + newToken, m_received[2].Headers["Authorization"]);
            Assert.Equal("GET", m_received[2].Method);
            Assert.Equal(1, successes);
            Assert.Equal(0, failures);
            // The refreshed token is kept for the next session
            Prefs prefs = new Prefs(ZalnoviaBackend_RESTAPI.PrefsName, true);
            Assert.Equal(newToken, prefs.GetString(string.Format(ZalnoviaBackend_RESTAPI.PrefsTokenKey, ZalnoviaBackend.HostType.Prod), string.Empty));
        }

        [Fact]
        public void AnAccessTokenInUrlSafeBase64IsRead()
        {
            // A token's body is base64url: here a '_' stands where base64 has '/'.
            string body = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"userId\":\"user>>?\",\"tokenType\":\"access\",\"deviceId\":\"device-1\"}")).TrimEnd('=').Replace('/', '_');
            ZalnoviaBackend backend = StartBackend("header." + body + ".signature");

            Assert.True(backend.IsLoggedIn);
            Assert.Equal("user>>?", backend.UserId);
        }

        [Fact]
        public void UpgradeRequiredStatusRaisesUpgradeRequired()
        {
            m_answer = request => (426, "{\"message\":\"Upgrade required\"}");
            ZalnoviaBackend backend = StartBackend(MakeToken("user-1"));
            int upgradeRequired = 0;
            backend.UpgradeRequired += () => upgradeRequired++;

            bool answered = false;
            backend.Execute("api/user/timesync", (IDictionary<string, object>)null, response => answered = true, (status, message) => answered = true);
            RunUntil(() => upgradeRequired > 0);
            EngineHost.RunFrames(10, 0.02f);

            Assert.Equal(1, upgradeRequired);
            Assert.False(answered);
            Assert.Single(m_received);
        }

        [Fact]
        public void ASavedFacebookLoginAnswersNotSignedInAndTheDeviceIdLoginGoesOn()
        {
            string registrationToken = MakeToken("user-2");
            string accessToken = MakeToken("user-2");
            m_answer = request => request.Path == "/reg/factory"
                ? (200, "{\"registrationToken\":\"" + registrationToken + "\"}")
                : (200, "{\"accessToken\":\"" + accessToken + "\",\"serverTime\":\"2026-01-01T00:00:00.000Z\"}");
            EventRouter.Global = new EventRouter();
            ZalnoviaSingleton<ZalnoviaCore>.Create();
            ZalnoviaSingleton<ZalnoviaPlayerPrefs>.Create();
            ZalnoviaSingleton<ZalnoviaBackend>.Create();
            ZalnoviaPlayerPrefs.SetInt("LoginMethod", (int)LoginManager.LoginMethod.Facebook);

            m_owner = new GameObject("Login");
            LoginManager login = m_owner.AddComponent<LoginManager>();
            typeof(LoginManager).GetField("m_prodHost", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(login, Host);
            IDictionary<string, object> loginResponse = null;
            login.ServerLoginSuccess += response => loginResponse = response;
            EventRouter.Global.RoutePersistentEvent(BootCodes.BOOT_PlatformInitialized);
            login.StartLogin();
            RunUntil(() => loginResponse != null);

            Assert.Equal(new[] { "/reg/factory", "/api/game/login_v2" }, m_received.ConvertAll(r => r.Path));
            Assert.Null(JObject.Parse(m_received[1].Body)["socialType"]);
            Assert.Equal("Bearer " + registrationToken, m_received[1].Headers["Authorization"]);
            Assert.Equal(LoginManager.LoginMethod.DeviceId, login.ServerLoginMethod);
            Assert.True(ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn);
            Assert.Equal("user-2", ZalnoviaSingleton<ZalnoviaBackend>.Get.UserId);
        }

        [Fact]
        public void AFacebookLoginWithNoTokenYetRegistersThenLogsInWithTheFacebookToken()
        {
            m_answer = request => request.Path == "/reg/factory"
                ? (200, "{\"registrationToken\":\"" + MakeToken("user-3") + "\"}")
                : (200, "{\"accessToken\":\"" + MakeToken("user-3") + "\"}");
            m_owner = new GameObject("Backend");
            ZalnoviaBackend backend = m_owner.AddComponent<ZalnoviaBackend>();
            backend.Init(new ZalnoviaBackend_RESTAPI(ZalnoviaBackend.HostType.Prod, Host, new List<IOfflineRequestCache>(), null));

            backend.LogInWithFacebook("facebook-token-3");
            RunUntil(() => backend.IsLoggedIn);

            Assert.Equal(new[] { "/reg/factory", "/api/game/login_v2" }, m_received.ConvertAll(r => r.Path));
            JObject body = JObject.Parse(m_received[1].Body);
            Assert.Equal("facebook", (string)body["socialType"]);
            Assert.Equal("facebook-token-3", (string)body["socialAccessToken"]);
        }
    }
}
