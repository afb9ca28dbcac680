using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests.Client
{
    // NotificationManager schedules the crate notifications when the player leaves the app; the device's notification
    // service (ZalnoviaNotifications' stand-in) prints what it is asked to schedule and cancel.
    public sealed class NotificationTests : IDisposable
    {
        private static readonly Regex k_scheduled = new Regex("\\[Notifications\\] Scheduled \"([^\"]*)\" in (\\d+)s");

        private readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "notification-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string m_previousDataPath = EngineHost.PersistentDataPath;
        private readonly TextWriter m_console = Console.Out;

        public NotificationTests()
        {
            EngineHost.Reset();
            EngineHost.PersistentDataPath = m_dataPath;
        }

        public void Dispose()
        {
            Console.SetOut(m_console);
            EngineHost.Reset();
            EngineHost.PersistentDataPath = m_previousDataPath;
            try { Directory.Delete(m_dataPath, true); } catch (IOException) { }
        }

        private static string IsoIn(TimeSpan fromNow)
        {
            return DateTime.UtcNow.Add(fromNow).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
        }

        private List<(string title, int seconds)> LeaveApp(out string printed)
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            EngineHost.Pause(true);
            EngineHost.Pause(false);
            Console.SetOut(m_console);
            printed = output.ToString();
            List<(string, int)> scheduled = new List<(string, int)>();
            foreach (Match match in k_scheduled.Matches(printed))
            {
                scheduled.Add((match.Groups[1].Value, int.Parse(match.Groups[2].Value)));
            }
            return scheduled;
        }

        [Fact]
        public void LeavingTheAppSchedulesTheFreeCrateAndTheUnlockingCrate_AndTheReadyFreeCrateOnlyOnce()
        {
            CrateManager crates = ZalnoviaSingleton<CrateManager>.Get;
            crates.UpdateFreeCrateTimeFromServer(IsoIn(TimeSpan.FromHours(1)));
            crates.SetCrateRecordFromServerRecord(new Dictionary<string, object> { { "id", "record-1" }, { "crateId", "crate-1" }, { "slot", 0 }, { "unlockTime", IsoIn(TimeSpan.FromHours(2)) } });
            new GameObject("Notifications").AddComponent<NotificationManager>();

            string printed;
            List<(string title, int seconds)> scheduled = LeaveApp(out printed);
            Assert.Equal(2, scheduled.Count);
            Assert.Equal("The free crate is waiting for you!", scheduled[0].title);
            Assert.InRange(scheduled[0].seconds, 3590, 3600);
            Assert.EndsWith("crate unlocked!", scheduled[1].title);
            Assert.InRange(scheduled[1].seconds, 7190, 7200);

            // The free crate is ready: the player is told once, and what was scheduled before is cancelled
            crates.UpdateFreeCrateTimeFromServer(IsoIn(TimeSpan.FromMinutes(-1)));
            scheduled = LeaveApp(out printed);
            Assert.Contains("Cancelled 2 scheduled", printed);
            Assert.Equal("Oops! You forgot to unlock a crate!", scheduled[0].title);
            Assert.Equal(5, scheduled[0].seconds);
            Assert.Equal(2, scheduled.Count);

            scheduled = LeaveApp(out printed);
            Assert.Single(scheduled);
            Assert.EndsWith("crate unlocked!", scheduled[0].title);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
