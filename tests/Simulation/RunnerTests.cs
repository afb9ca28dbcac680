using System;
using System.IO;
using QuaroLia;
using Xunit;

namespace Tests.Simulation
{
    public class RunnerTests
    {
        [Fact]
        public void FullAiMatchRunsUntilFinished()
        {
            // The runner ticks on a new thread every tickRate ms and aborts on a tick over 33 ms: have the race code compiled first.
            SimulationRace warmUp = new SimulationRace(1);
            warmUp.TickUntil(() => warmUp.Race.Mode == RaceMode.Race, 500);
            for (int i = 0; i < 10; i++)
            {
                warmUp.Tick();
            }

            // The two teams the runner sets up, one lap and no countdowns (as QualifyingStatsRunner sets them) keep the shipped match short.
            F1ServerRaceInitializationObject init = DedicatedServer.Program.CreateMatch(0);
            init.TrackData.lapcount = 1;
            init.gameRules.RaceStartCountdown = 0f;
            init.gameRules.QualificationEndCountdown = 0f;
            init.gameRules.TimeAtEndOfRace = 0f;

            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            FullMatchRunner runner;
            try
            {
                runner = new FullMatchRunner(init, ServerRace.k_tickRateMs);
                runner.Start();
            }
            finally
            {
                Console.SetOut(console);
            }

            string log = output.ToString();
            Assert.Contains("Switch mode WaitingForConnection->Qualifying", log);
            Assert.Contains("Switch mode RaceCountdown->Race", log);
            Assert.Contains("Switch mode Race->Finished", log);
            Assert.Contains("STATE CHANGE: Running => Closed", log);
            Assert.True(runner.ElapsedTicks > 0);
        }

        [Fact]
        public void QualifyingStatsGiveFiniteTimesPerTyre()
        {
            QualifyingStatsRunner runner = new QualifyingStatsRunner(DedicatedServer.Program.k_trackName, 1);
            runner.Run();
            float[] times = runner.GetAverageTimes();

            Assert.Equal(6, times.Length);
            for (int tyre = 0; tyre < 3; tyre++)
            {
                float best = times[tyre * 2];
                float worst = times[tyre * 2 + 1];
                Assert.True(float.IsFinite(best) && best > 0f, "best time " + best);
                Assert.True(float.IsFinite(worst) && worst > 0f, "worst time " + worst);
                Assert.True(best < worst, string.Format("best {0} should beat worst {1}", best, worst));
            }
        }
    }
}
