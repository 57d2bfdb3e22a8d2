using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal;
using IXVEVO.TouchpointAnalyticsClient.Providers.Thermal;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    public class ThermalStateMonitorProviderTests : TestEnvironment
    {
        private static ThermalStateMonitorDataPackage Sample(int cpuTemp, byte fanCount = 1, byte fan1Step = 1, byte systemError = 0, byte readError = 0, byte shutdown = 0)
        {
            return new ThermalStateMonitorDataPackage
            {
                DateTime = new DateTime(2024, 1, 1, 12, cpuTemp % 60, 0),
                CPUTemp = cpuTemp,
                SKN1SensorTemp = 30,
                FanCount = fanCount,
                Fan1CurrentTachSpeed = cpuTemp * 50,
                Fan1SpeedStep = fan1Step,
                Fan2CurrentTachSpeed = 1000,
                Fan2SpeedStep = 4,
                CPUPackagePower = cpuTemp / 2,
                SystemErrorState = systemError,
                ThermalReadError = readError,
                CriticalShutdownStatus = shutdown
            };
        }

        private static double[] Figures(ThermalStateMonitorDataClass record)
        {
            return new[]
            {
                record.ThermalState1, record.MinThermalState1, record.MaxThermalState1, record.MedianThermalState1,
                record.ThermalState2, record.ThermalState3, record.ThermalState4, record.SamplePointsActual
            };
        }

        [Fact]
        public void Hour_folders_older_than_an_hour_become_summaries_and_the_handled_folders_are_deleted()
        {
            var provider = new ThermalStateMonitorProvider();
            string Folder(string name) => Directory.CreateDirectory(Path.Combine(provider.AdditionalDataFolder, name)).FullName;
            var old = Folder(DateTime.Now.AddHours(-2).ToString("yyyyMMddHH"));
            var current = Folder(DateTime.Now.ToString("yyyyMMddHH"));
            var empty = Folder(DateTime.Now.AddHours(-3).ToString("yyyyMMddHH"));
            var invalid = Folder("not an hour");
            File.WriteAllText(Path.Combine(old, "samples.csv"), Sample(40).Serialize() + Sample(50).Serialize() + "not a sample\n" + Sample(60).Serialize());
            File.WriteAllText(Path.Combine(current, "samples.csv"), Sample(70).Serialize());

            var collected = new Collected();
            provider.CollectNewDataClasses(new ProviderStateFile(), collected);
            FileVersioning.Instance.DeleteScheduledDirectories();

            var cpu = collected.Cast<ThermalStateMonitorDataClass>().Single(r => r.ThermalType == "CPUTemp");
            Assert.Equal(new double[] { 50, 40, 60, 50, 0, 0, -1, 3 }, Figures(cpu));
            Assert.Equal(new DateTime(2024, 1, 1, 12, 0, 0), cpu.StartTime);
            Assert.True(Directory.Exists(current));
            Assert.All(new[] { old, empty, invalid }, folder => Assert.False(Directory.Exists(folder)));
        }

        [Fact]
        public void Summaries_count_error_bits_per_series_and_fan_steps_separately()
        {
            var samples = new List<ThermalStateMonitorDataPackage>
            {
                Sample(40, fanCount: 2, systemError: 0b11, readError: 0b1, shutdown: 0b1),
                Sample(50, fanCount: 2, shutdown: 0b1),
                Sample(60, systemError: 0b10),
                Sample(70, fan1Step: 2)
            };

            var records = ThermalAggregationHelper.AggregateDataPackages(samples);

            Assert.Equal(new double[] { 55, 40, 70, 55, 25, 50, -1, 4 }, Figures(records.Single(r => r.ThermalType == "CPUTemp")));
            var skin = records.Single(r => r.ThermalType == "SKN1Temp");
            Assert.Equal(new double[] { -1, -1 }, new[] { skin.ThermalState2, skin.ThermalState3 });
            Assert.Equal(new double[] { 2500, 2000, 3000, 2500, 0, 1, 100d / 3, 3 }, Figures(records.First(r => r.ThermalType == "Fan1")));
            Assert.Equal(new[] { (1d, 3), (2d, 1) }, records.Where(r => r.ThermalType == "Fan1").Select(r => (r.ThermalState3, r.SamplePointsActual)));
            Assert.Equal(new double[] { 1000, 1000, 1000, 1000, 0, 4, -1, 2 }, Figures(records.Single(r => r.ThermalType == "Fan2")));
            Assert.Equal(new double[] { 27.5, 20, 35, 27.5, 50, -1, -1, 4 }, Figures(records.Single(r => r.ThermalType == "CpuPower")));
            Assert.All(records, r => Assert.Equal(new DateTime(2024, 1, 1, 12, 50, 0), r.EndTime));
        }
    }
}
