// Stands in for the game backend: its start, alone (dotnet run --project stubs/Backend) or from another host through FromSettings.
using System;
using System.Threading;

namespace Zalnovia.Backend
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            BackendServer server = FromSettings(args);
            server.Start();
            Console.WriteLine("Backend listening on http://127.0.0.1:" + server.Port + "/ (" + MatchKeys.k_matchKeyVariable + "=" + server.MatchKey
                + ", " + MatchKeys.k_serverIdVariable + "=" + server.ServerId + ")");
            ManualResetEvent quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; quit.Set(); };
            quit.WaitOne();
            server.Stop();
            return 0;
        }

        // Settings: --port, --match-key, --server-id, --state (a JSON file the players are kept in), --min-app-version (older registrations get 426), each else from its environment variable.
        public static BackendServer FromSettings(string[] args)
        {
            string port = Setting(args, "--port", BackendServer.k_portVariable);
            string matchKey = Setting(args, "--match-key", MatchKeys.k_matchKeyVariable) ?? Guid.NewGuid().ToString("N");
            string serverId = Setting(args, "--server-id", MatchKeys.k_serverIdVariable) ?? MatchKeys.k_defaultServerId;
            string state = Setting(args, "--state", BackendServer.k_stateVariable);
            return new BackendServer(port != null ? int.Parse(port) : BackendServer.k_defaultPort, matchKey, serverId, state) { MinAppVersion = Setting(args, "--min-app-version", BackendServer.k_minAppVersionVariable) };
        }

        private static string Setting(string[] args, string name, string variable)
        {
            int index = Array.IndexOf(args, name);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : Environment.GetEnvironmentVariable(variable);
        }
    }
}
