// Stands in for the Unity player's part: the client's start from the command line, and the Appium script it plays after boot.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Zalnovia.Backend;

namespace Zalnovia.Player
{
    public static class Program
    {
        public const string k_logVariable = "ZALNOVIA_PLAYER_LOG";
        public const string k_fastVariable = "ZALNOVIA_PLAYER_FAST";
        private const float k_bootTimeout = 120f;
        private const float k_requestTimeout = 30f;

        // dotnet run --project stubs/Player [-- SCRIPT] [player args]: the player args reach the game through ZalnoviaCore.GetCommandLineArgs
        public static int Main(string[] args)
        {
            TextWriter stdout = Console.Out;
            TextWriter stderr = Console.Error;
            string scriptPath = args.Length > 0 && !args[0].StartsWith("-") ? args[0] : null;
            AppiumScript script = null;
            if (scriptPath != null)
            {
                try
                {
                    script = AppiumScript.Load(scriptPath);
                }
                catch (Exception e) when (e is IOException || e is FormatException || e is UnauthorizedAccessException)
                {
                    Console.Error.WriteLine("Player: can't play " + scriptPath + ": " + e.Message);
                    return 2;
                }
            }

            string dataFolder = Setting(PlayerHost.k_dataVariable) ?? Path.Combine(Directory.GetCurrentDirectory(), "data");
            int backendPort = int.Parse(Setting(BackendServer.k_portVariable) ?? BackendServer.k_defaultPort.ToString());
            int racePort = int.Parse(Setting(PlayerHost.k_racePortVariable) ?? "10500");
            bool realTime = Setting(k_fastVariable) != "1";
            Directory.CreateDirectory(dataFolder);
            string logPath = Setting(k_logVariable) ?? Path.Combine(dataFolder, "player.log");
            StreamWriter log = null;
            if (logPath != "-")
            {
                log = new StreamWriter(logPath, false) { AutoFlush = true };
                Console.SetOut(log);
                Console.SetError(log);
            }

            try
            {
                using (PlayerHost host = PlayerHost.Start(dataFolder, backendPort, racePort, realTime))
                {
                    stdout.WriteLine("Player: data folder " + host.DataFolder + ", backend http://127.0.0.1:" + backendPort + "/, race server udp://127.0.0.1:" + racePort
                        + (log != null ? ", log " + Path.GetFullPath(logPath) : string.Empty));
                    if (script != null)
                    {
                        foreach (string argument in script.StartArguments)
                        {
                            if (Array.IndexOf(args, argument) < 0)
                            {
                                stdout.WriteLine("Player: the script was recorded from a game started with " + argument + "; this one was not");
                            }
                        }
                    }

                    bool booted = host.Boot(k_bootTimeout);
                    stdout.Write(PlayerHost.DescribeScreen());
                    if (!booted)
                    {
                        stdout.WriteLine("Player: the boot did not reach its first screen in " + k_bootTimeout + " s");
                        return Finish(stdout, 2);
                    }
                    stdout.WriteLine("Player: booted in " + Time.unscaledTime.ToString("0.0") + " s");

                    if (script != null)
                    {
                        foreach (AppiumStep step in script.Steps)
                        {
                            stdout.WriteLine("> " + step.Text);
                            try
                            {
                                host.Play(step);
                            }
                            catch (StepFailedException e)
                            {
                                stdout.WriteLine("Player: line " + step.Line + " can't be done: " + e.Message);
                                return Finish(stdout, 2);
                            }
                            stdout.Write(PlayerHost.DescribeScreen());
                        }
                    }
                    if (!host.RunUntilBackendAnswered(k_requestTimeout))
                    {
                        stdout.WriteLine("Player: a backend request is still open after " + k_requestTimeout + " s");
                    }
                    if (Prime31.EtceteraAndroid.ShownAlert != null)
                    {
                        stdout.WriteLine("Player: the run ends with an alert open: " + Prime31.EtceteraAndroid.ShownAlert);
                    }
                    Application.Quit();
                    return Finish(stdout, 0);
                }
            }
            catch (Exception e)
            {
                stdout.WriteLine("Player: unhandled exception: " + e);
                return 1;
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetError(stderr);
                log?.Dispose();
            }
        }

        // An exception a script threw in the frame loop (which Unity logs and goes on from) makes the run fail.
        private static int Finish(TextWriter stdout, int code)
        {
            if (EngineHost.Exceptions.Count == 0)
            {
                return code;
            }
            stdout.WriteLine("Player: " + EngineHost.Exceptions.Count + " unhandled exception(s) in the game's scripts:");
            Dictionary<string, int> counts = new Dictionary<string, int>();
            List<string> order = new List<string>();
            foreach (Exception e in EngineHost.Exceptions)
            {
                string line = e.GetType().Name + ": " + e.Message + FirstFrame(e);
                if (!counts.ContainsKey(line))
                {
                    counts[line] = 0;
                    order.Add(line);
                }
                counts[line]++;
            }
            foreach (string line in order)
            {
                stdout.WriteLine("  " + (counts[line] > 1 ? counts[line] + "x " : string.Empty) + line);
            }
            return code == 0 ? 1 : code;
        }

        private static string FirstFrame(Exception e)
        {
            string trace = e.StackTrace;
            if (string.IsNullOrEmpty(trace))
            {
                return string.Empty;
            }
            string first = trace.Split('\n')[0].Trim();
            return " (" + first + ")";
        }

        private static string Setting(string variable)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
