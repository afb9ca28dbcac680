using System;
using System.Linq;
using QuaroLia;
using QuaroLia.Messages;
using Xunit;

namespace Tests.Simulation
{
    public class RaceRuleTests
    {
        [Fact]
        public void PitStopChangesTyresAndTakesThePitStopTime()
        {
            SimulationRace sim = new SimulationRace(11);
            Assert.True(sim.TickUntil(() => sim.Race.Mode == RaceMode.Race, 500));
            ServerCar car = sim.Race.Cars.GetCar(0, 0);
            ETyreType next = car.CurrentTyres == ETyreType.Hard ? ETyreType.Soft : ETyreType.Hard;

            sim.Send(0, new SetPitState(0, next));
            Assert.True(car.PittingThisLap);
            Assert.True(sim.TickUntil(() => sim.ReceivedBy<TyresChangeStart>(0).Any(m => m.m_carIndex == car.CarIndex), 2000), "car never entered its pit");
            int startTick = sim.Ticks;
            car.TyreCondition = 0.2f;
            Assert.True(sim.TickUntil(() => sim.ReceivedBy<TyresChanged>(0).Any(m => m.m_carIndex == car.CarIndex && m.TyreType == next), 2000), "tyres never changed");

            // The minimum loadout's pit stop lasts 6 s (in race time, warped); its tyres go on one race-time second before the end.
            float expected = (6f * sim.Race.Rules.TimeWarp - 1f) / sim.Race.Rules.TimeWarp;
            float seconds = (sim.Ticks - startTick) * ServerRace.k_tickRate;
            Assert.InRange(seconds, expected - 2 * ServerRace.k_tickRate, expected + 2 * ServerRace.k_tickRate);
            Assert.Equal(next, car.CurrentTyres);
            Assert.Equal(1f, car.TyreCondition);
            Assert.Equal(1, car.NumPitStops);
            Assert.False(car.PittingThisLap);
        }

        [Fact]
        public void AQualifyingMessageThatComesLateLeavesTheRaceRunning()
        {
            SimulationRace sim = new SimulationRace(11);
            Assert.True(sim.TickUntil(() => sim.Race.Mode == RaceMode.Race, 500));

            sim.Send(0, new QualifyingPlayerLoaded());
            sim.Send(1, new QualifyingPlayerFinishedAnim());
            Assert.Equal(RaceMode.Race, sim.Race.Mode);
        }

        [Fact]
        public void TyresWearAndFuelBurnsWithDistanceStyleAndTyre()
        {
            SimulationRace sim = new SimulationRace(3);
            Assert.True(sim.TickUntil(() => sim.Race.Mode == RaceMode.Race, 500));
            ServerCar car = sim.Race.Cars.GetCar(1, 0);
            sim.Race.Weather.MinTemperature = 20f;
            sim.Race.Weather.MaxTemperature = 20f;
            sim.Race.Weather.Advance(0f);
            car.CurrentTyres = ETyreType.Soft;
            GameRules rules = sim.Race.Rules;

            Assert.True(car.GetTyreRangeMeters(ETyreType.Soft) < car.GetTyreRangeMeters(ETyreType.Hard));
            Assert.True(car.GetTyreRangeMeters(ETyreType.Soft, EDrivingStyle.Attack) < car.GetTyreRangeMeters(ETyreType.Soft, EDrivingStyle.Conserve));
            Assert.True(car.GetFuelRangeMeters(EDrivingStyle.Attack) < car.GetFuelRangeMeters(EDrivingStyle.Conserve));

            float tyres = car.TyreCondition;
            float fuel = car.Fuel;
            car.UpdateTyresAndFuel(2f, 50f);
            float expectedWear = 100f / car.TyreRangeMeters * rules.TyreWearAndGripAtTemperature(20f);
            Assert.Equal(tyres - expectedWear, car.TyreCondition, 5);
            Assert.Equal(fuel - 100f / car.FuelRangeMeters, car.Fuel, 5);

            // A hotter track wears tyres faster
            Assert.True(rules.TyreWearAndGripAtTemperature(rules.HotTyreTemperature) > rules.TyreWearAndGripAtTemperature(rules.ColdTyreTemperature));

            // Out of fuel: the car retires and the clients are told
            car.UpdateTyresAndFuel(1f, car.FuelRangeMeters * 2f);
            Assert.Equal(0f, car.Fuel);
            Assert.Equal(0f, car.TyreCondition);
            Assert.True(car.Retired);
            Assert.Contains(sim.ReceivedBy<CarOutOfFuel>(0), m => m.index == car.CarIndex);
        }

        [Fact]
        public void WornTyresBreakACarDownAndFreshOnesDoNot()
        {
            SimulationRace sim = new SimulationRace(5, 0, init =>
            {
                init.gameRules.Reliability.BadCarBreakdownChancePerLap = 1f;
                init.gameRules.Reliability.GoodCarBreakdownChancePerLap = 0.5f;
            });
            Assert.True(sim.TickUntil(() => sim.Race.Mode == RaceMode.Race, 500));
            ServerCar worn = sim.Race.Cars.GetCar(0, 0);
            ServerCar strong = sim.Race.Cars.GetCar(1, 1);

            Assert.Equal(0f, worn.GetChanceOfBreakdownPerLap());
            worn.TyreCondition = 0f;
            strong.TyreCondition = 0f;
            Assert.Equal(1f, worn.GetChanceOfBreakdownPerLap(), 5);
            Assert.True(strong.GetChanceOfBreakdownPerLap() < worn.GetChanceOfBreakdownPerLap());
            strong.TyreCondition = 1f;

            Assert.True(sim.TickUntil(() =>
            {
                worn.TyreCondition = 0f;
                return worn.IsBrokenDown;
            }, 1000), "the car with worn tyres never broke down");
            Assert.Contains(sim.ReceivedBy<ComponentBrokenDown>(0), m => m.index == worn.CarIndex);
            Assert.DoesNotContain(sim.ReceivedBy<ComponentBrokenDown>(0), m => m.index != worn.CarIndex);
        }

        [Fact]
        public void WeatherFollowsItsSeededGenerator()
        {
            GameRules rules = DataService.GetRules();
            WeatherType[] Run(int seed)
            {
                ServerRace.Rnd = new Random(seed);
                Weather weather = DataService.GetTrackData(DedicatedServer.Program.k_trackName).weather;
                weather.Init();
                WeatherType[] seen = new WeatherType[40];
                for (int i = 0; i < seen.Length; i++)
                {
                    float wetness = weather.m_trackWetness;
                    WeatherType now = weather.GetWeather(0);
                    weather.UpdateWetness(5f, rules);
                    if (now == WeatherType.LightRain || now == WeatherType.HeavyRain)
                    {
                        Assert.True(weather.m_trackWetness > wetness || weather.m_trackWetness == 1f);
                    }
                    else if (now == WeatherType.Sunny || now == WeatherType.PartlyCloudy)
                    {
                        Assert.True(weather.m_trackWetness < wetness || weather.m_trackWetness == 0f);
                    }
                    Assert.InRange(weather.CurrentTemperature, weather.MinTemperature, weather.MaxTemperature);
                    seen[i] = weather.GetWeather();
                    weather.Advance(20f);
                }
                return seen;
            }

            WeatherType[] first = Run(42);
            Assert.Equal(first, Run(42));
            Assert.True(first.Distinct().Count() > 1, "the weather never changed");
            Assert.NotEqual(first, Run(43));
        }
    }
}
