// Stands in for the Unity player's part: reads a test script in the project's Appium format, the one ZalnoviaAppium records.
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
        public float WaitSeconds;
    }

    public class AppiumScript
    {
        private static readonly Regex k_press = new Regex("^(?:When|And|Then)\\s+I press the button with path \"([^\"]*)\"(?:\\s+and wait\\s+(\\d+(?:\\.\\d+)?)\\s+seconds?)?$");
        private static readonly Regex k_debugPress = new Regex("^(?:When|And|Then)\\s+I press the debug button \"([^\"]*)\"(?:\\s+and wait\\s+(\\d+(?:\\.\\d+)?)\\s+seconds?)?$");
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
                Match press = k_press.Match(line);
                Match debugPress = press.Success ? press : k_debugPress.Match(line);
                if (!debugPress.Success)
                {
                    throw new FormatException("line " + (i + 1) + ": not a step of the Appium format: " + line);
                }
                AppiumStep step = new AppiumStep { Line = i + 1, Text = line };
                if (press.Success)
                {
                    step.Path = press.Groups[1].Value;
                }
                else
                {
                    step.DebugLabel = debugPress.Groups[1].Value;
                }
                if (debugPress.Groups[2].Success)
                {
                    step.WaitSeconds = float.Parse(debugPress.Groups[2].Value, CultureInfo.InvariantCulture);
                }
                script.Steps.Add(step);
            }
            return script;
        }
    }
}
