// Stands in for the game backend: an HTTP server on 127.0.0.1 that answers the client's and the race server's REST calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zalnovia.Backend
{
    public class BackendError : Exception
    {
        public int Status;
        public JObject Body;

        public BackendError(int status, string message) : base(message)
        {
            Status = status;
            Body = status == 409 ? new JObject { ["conflict"] = message, ["message"] = message } : new JObject { ["message"] = message };
        }
    }

    public class BackendRequest
    {
        public string Path;
        public JObject Body = new JObject();
        public string Raw;
        public string Bearer;
        public string HashVersion;
        public PlayerState Player;
    }

    public partial class BackendServer : IDisposable
    {
        public const string k_portVariable = "ZALNOVIA_BACKEND_PORT";
        public const string k_stateVariable = "ZALNOVIA_BACKEND_STATE";
        public const string k_minAppVersionVariable = "ZALNOVIA_MIN_APP_VERSION";
        public const int k_defaultPort = 3000;
        private const string k_timeFormat = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";
        private static readonly TimeSpan k_tokenLifetime = TimeSpan.FromHours(1);

        private readonly object m_lock = new object();
        private readonly Dictionary<string, Func<BackendRequest, JObject>> m_routes = new Dictionary<string, Func<BackendRequest, JObject>>();
        private readonly Dictionary<string, string[]> m_scopes = new Dictionary<string, string[]>();
        private readonly Random m_random = new Random();
        private readonly string m_statePath;
        private HttpListener m_listener;
        private Thread m_thread;
        private BackendState m_state = new BackendState();
        private JObject m_content;
        private string m_globalHash;

        public int Port { get; private set; }
        public string MatchKey { get; private set; }
        public string ServerId { get; private set; }
        public string MinAppVersion { get; set; } = Environment.GetEnvironmentVariable(k_minAppVersionVariable);

        public BackendServer(int port, string matchKey, string serverId = MatchKeys.k_defaultServerId, string statePath = null, string contentPath = null)
        {
            Port = port;
            MatchKey = matchKey;
            ServerId = serverId;
            m_statePath = statePath;
            string contentText = File.ReadAllText(contentPath ?? Path.Combine(AppContext.BaseDirectory, "content.json"));
            m_content = JObject.Parse(contentText);
            m_globalHash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(contentText))).ToLowerInvariant();
            if (m_statePath != null && File.Exists(m_statePath))
            {
                m_state = JsonConvert.DeserializeObject<BackendState>(File.ReadAllText(m_statePath));
            }
            RegisterRoutes();
        }

        public void Start()
        {
            m_listener = new HttpListener();
            m_listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            m_listener.Start();
            m_thread = new Thread(Run) { IsBackground = true, Name = "Backend" };
            m_thread.Start();
        }

        public void Stop()
        {
            m_listener?.Close();
            m_listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Run()
        {
            HttpListener listener = m_listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status = 200;
            JObject answer;
            BackendRequest request = new BackendRequest();
            try
            {
                request.Path = context.Request.Url.AbsolutePath.Trim('/');
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    request.Raw = reader.ReadToEnd();
                }
                if (request.Raw.TrimStart().StartsWith("{"))
                {
                    request.Body = JObject.Parse(request.Raw);
                }
                string authorization = context.Request.Headers["Authorization"];
                if (authorization != null && authorization.StartsWith("Bearer "))
                {
                    request.Bearer = authorization.Substring(7);
                }
                request.HashVersion = context.Request.Headers["Zalnovia-Hash-Version"];
                lock (m_lock)
                {
                    answer = Dispatch(request);
                    SaveState();
                }
            }
            catch (BackendError error)
            {
                status = error.Status;
                answer = error.Body;
            }
            catch (Exception exception)
            {
                status = exception is JsonException || exception is FormatException || exception is InvalidCastException ? 400 : 500;
                answer = new JObject { ["message"] = exception.Message };
            }
            Console.WriteLine("[Backend] " + context.Request.HttpMethod + " /" + request.Path + " -> " + status);

            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        private JObject Dispatch(BackendRequest request)
        {
            Func<BackendRequest, JObject> route;
            if (!m_routes.TryGetValue(request.Path, out route))
            {
                throw new BackendError(404, "No endpoint " + request.Path);
            }

            string[] scopes = m_scopes[request.Path];
            if (scopes.Length > 0 && scopes[0] != "service")
            {
                request.Player = Authenticate(request.Bearer, scopes);
            }

            JObject answer = route(request);
            if (request.Player != null && Array.IndexOf(scopes, "access") >= 0)
            {
                answer["serverTime"] = FormatTime(DateTime.UtcNow);
                answer["user"] = UserJson(request.Player);
            }
            return answer;
        }

        // name: the endpoint path; scopes: the token kinds it accepts ("register", "login", "access", "refresh" for an expired access token, "service" for the race server, none for reg/factory).
        private void Route(string name, Func<BackendRequest, JObject> handler, params string[] scopes)
        {
            m_routes[name] = handler;
            m_scopes[name] = scopes;
        }

        private void SaveState()
        {
            if (m_statePath != null)
            {
                string written = m_statePath + ".new";
                File.WriteAllText(written, JsonConvert.SerializeObject(m_state, Formatting.Indented));
                File.Move(written, m_statePath, true);
            }
        }

        // Tokens: "header.body.signature", the body a base64 JSON the client reads (userId, tokenType, socialTypes, deviceId) plus scope and expiry.
        private string IssueToken(PlayerState player, string scope)
        {
            JObject body = new JObject
            {
                ["userId"] = player.Id,
                ["deviceId"] = player.DeviceId,
                ["tokenType"] = player.SocialTypes.Count > 0 ? "associate" : "device",
                ["socialTypes"] = new JArray(player.SocialTypes.ToArray()),
                ["scope"] = scope,
                ["exp"] = DateTimeOffset.UtcNow.Add(k_tokenLifetime).ToUnixTimeMilliseconds()
            };
            string head = Base64("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." + Base64(body.ToString(Formatting.None));
            return head + "." + Sign(head);
        }

        private PlayerState Authenticate(string token, string[] scopes)
        {
            string[] parts = (token ?? "").Split('.');
            if (parts.Length != 3 || Sign(parts[0] + "." + parts[1]) != parts[2])
            {
                throw new BackendError(401, "Invalid token");
            }
            string body = parts[1].PadRight(parts[1].Length + (4 - parts[1].Length % 4) % 4, '=');
            JObject claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(body)));
            string scope = (string)claims["scope"];
            bool refresh = Array.IndexOf(scopes, "refresh") >= 0;
            if (Array.IndexOf(scopes, scope) < 0 && !(refresh && scope == "access"))
            {
                throw new BackendError(401, "Incorrect scope");
            }
            if (!refresh && (long)claims["exp"] < DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
            {
                throw new BackendError(401, "Expired token");
            }
            PlayerState player;
            if (!m_state.Players.TryGetValue((string)claims["userId"], out player))
            {
                throw new BackendError(401, "Unknown user");
            }
            return player;
        }

        private string Sign(string text)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(m_state.TokenKey)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text))).TrimEnd('=');
            }
        }

        private static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=');
        }

        public static string FormatTime(DateTime utc)
        {
            return utc.ToString(k_timeFormat, CultureInfo.InvariantCulture);
        }
    }
}
