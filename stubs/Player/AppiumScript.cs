// Stands in for the Unity player's part: reads a test script in the project's Appium format, the one ZalnoviaAppium records, with the device's own steps (typing, system alerts, leaving the game, the network).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Zalnovia.Player
{
    public class AppiumStep
    {
        public int Line;
        public string Text;
        public string Path;
        public string DebugLabel;
        public string AlertLabel;
        public string TypedText;
        public float WaitSeconds;
        public float LeaveSeconds;
        public bool? Online;
    }

    public class AppiumScript
    {
        private const string k_wait = "(?:\\s+and wait\\s+(?<wait>\\d+(?:\\.\\d+)?)\\s+seconds?)?$";
        private static readonly Regex k_press = new Regex("^(?:When|And|Then)\\s+I press the button with path \"([^\"]*)\"" + k_wait);
        private static readonly Regex k_debugPress = new Regex("^(?:When|And|Then)\\s+I press the debug button \"([^\"]*)\"" + k_wait);
        private static readonly Regex k_alertPress = new Regex("^(?:When|And|Then)\\s+I press the alert button \"([^\"]*)\"" + k_wait);
        private static readonly Regex k_type = new Regex("^(?:When|And|Then)\\s+I type \"([^\"]*)\" into the field with path \"([^\"]*)\"" + k_wait);
        private static readonly Regex k_leave = new Regex("^(?:When|And|Then)\\s+I leave the game for (\\d+(?:\\.\\d+)?) seconds?$");
        private static readonly Regex k_network = new Regex("^(?:When|And|Then)\\s+the device goes (offline|online)" + k_wait);
        private static readonly Regex k_given = new Regex("^Given I have started the game(?: with (.*))?$");

        public readonly List<AppiumStep> Steps = new List<AppiumStep>();
        public readonly List<string> StartArguments = new List<string>();

        public static AppiumScript Load(string path)
        {
            return Parse(File.ReadAllLines(path));
        }

        public static AppiumScript Parse(IList<string> lines)
        {
            AppiumScript script = new AppiumScript();
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("Feature:") || line.StartsWith("Scenario:"))
                {
                    continue;
                }
                Match given = k_given.Match(line);
                if (given.Success)
                {
                    script.StartArguments.AddRange(given.Groups[1].Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    continue;
                }
                AppiumStep step = new AppiumStep { Line = i + 1, Text = line };
                Match match;
                if ((match = k_press.Match(line)).Success)
                {
                    step.Path = match.Groups[1].Value;
                }
                else if ((match = k_debugPress.Match(line)).Success)
                {
                    step.DebugLabel = match.Groups[1].Value;
                }
                else if ((match = k_alertPress.Match(line)).Success)
                {
                    step.AlertLabel = match.Groups[1].Value;
                }
                else if ((match = k_type.Match(line)).Success)
                {
                    step.TypedText = match.Groups[1].Value;
                    step.Path = match.Groups[2].Value;
                }
                else if ((match = k_leave.Match(line)).Success)
                {
                    step.LeaveSeconds = float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                }
                else if ((match = k_network.Match(line)).Success)
                {
                    step.Online = match.Groups[1].Value == "online";
                }
                else
                {
                    throw new FormatException("line " + (i + 1) + ": not a step of the Appium format: " + line);
                }
                if (match.Groups["wait"].Success)
                {
                    step.WaitSeconds = float.Parse(match.Groups["wait"].Value, CultureInfo.InvariantCulture);
                }
                script.Steps.Add(step);
            }
            return script;
        }
    }
}
