using System;
using System.Collections.Generic;
using QuaroLia;
using QuaroLia.Messages;
using Xunit;
using Zalnovia.Core.UDP;

namespace Tests.Simulation
{
    public class MessageRoundTripTests
    {
        private static IEnumerable<UDPMessageBase> AllMessages()
        {
            CarTickUpdate car = new CarTickUpdate { index = 3, SpanLine = 40000, SpanDistance = 200, Yaw = 1.25f, Steering = -0.5f, Braking = true, Skidding = false, Fuel = 80, TyreCondition = 55, NextSpan = 123 };
            RaceReady.TeamSetup team = new RaceReady.TeamSetup { TeamIndex = 1, TeamEnum = Team.Rival, Type = ECarType.Player, DriverGUIDs = new[] { Guid.NewGuid(), Guid.NewGuid() }, CarPowerLevel = 300, Driver1PowerLevel = 50, Driver2PowerLevel = 60 };

            yield return new QualifyingPlayerLoaded();
            yield return new QualifyingSendOut(1, ETyreType.Hard, 0.25f, 0.75f);
            yield return new QualifyingPlayerReadyUp(true);
            yield return new SetPitState(1, ETyreType.Wet);
            yield return new SetDrivingStyle(1, EDrivingStyle.Attack);
            yield return new SetBoost(0, Guid.NewGuid());
            yield return new SetStartingTyres(1, ETyreType.Soft);
            yield return new QualifyingResults(WeatherType.LightRain, 18, new[] { 20.5f, 21.25f, 22f }, new[] { new QualifyingRun(ETyreType.Soft, 20.5f), new QualifyingRun(ETyreType.Hard, 21f), new QualifyingRun(ETyreType.Wet, 22f), new QualifyingRun(ETyreType.Soft, 20.75f) });
            yield return new QualifyingFinishCountdown(12, true);
            yield return new RaceReady("Rival", 1234567890123L, 0, 1, Guid.NewGuid().ToString(), 6, new[] { team, team });
            yield return new RaceCountDown(3);
            yield return new RaceStarted();
            yield return new RaceFinished(1);
            CarTickUpdate other = car;
            other.index = 0;
            yield return new ServerTick(new[] { other, car }, 42.5f, 30, 21);
            yield return new CarFinishedLap(4, 21.5f);
            yield return new TyresChangeStart(5, ETyreType.Hard);
            yield return new TyresChanged(5, ETyreType.Hard);
            yield return new DrivingStyleChanged(6, EDrivingStyle.Conserve);
            yield return new CarRemoved(7);
            yield return new CarOutOfFuel(8);
            yield return new CarBrokenDown(9);
            yield return new CarFinishedSector(2, 3, 1, 65.5f);
            yield return new WeatherUpdate(90f, new[] { WeatherType.Sunny, WeatherType.Cloudy, WeatherType.HeavyRain }, new byte[] { 25, 20, 15 });
            yield return new ComponentBrokenDown(10, 2);
            yield return new RaceModeSync(RaceMode.Race);
            yield return new QualifyingPlayerFinishedAnim();
            yield return new ForfeitRace();
            yield return new PlayerSwappedForBot();
            yield return new DebugMakeThisFinalLap();
            yield return new DebugEndMatch(1);
            yield return new DebugCarBreakdown(4);
        }

        [Fact]
        public void EveryMessageComesBackThroughTheFactory()
        {
            F1UDPMessageFactory factory = new F1UDPMessageFactory();
            HashSet<F1MessageTypes> decoded = new HashSet<F1MessageTypes>();
            foreach (UDPMessageBase message in AllMessages())
            {
                List<byte> bytes = new List<byte>();
                message.Serialize(bytes);
                ByteArrayReader reader = new ByteArrayReader();
                reader.SetBytes(bytes.ToArray());

                UDPMessageBase copy = factory.DeserializeMessage(message.GetMessagePayloadType(), reader);

                string name = message.GetType().Name;
                Assert.True(copy != null, name + " is not decoded");
                Assert.Equal(message.GetType(), copy.GetType());
                Assert.Equal((int)ProtocolIds.QuaroLia, copy.GetProtocolId());
                Assert.Equal(message.GetUDPMessageType(), copy.GetUDPMessageType());
                List<byte> again = new List<byte>();
                copy.Serialize(again);
                Assert.True(bytes.ToArray().AsSpan().SequenceEqual(again.ToArray()), name + " changed on the way");
                decoded.Add((F1MessageTypes)copy.GetMessagePayloadType());
            }
            // No two message classes share a number
            Assert.Equal(new List<UDPMessageBase>(AllMessages()).Count, decoded.Count);
        }
    }
}
