using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Statistic;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    public class ThermalMonitorTests : TestEnvironment
    {
        [Fact]
        public void Readings_follow_the_call_sequence_and_group_into_statistics()
        {
            Settings("2,1");
            Device("{bios:{'0x28/0':[1,52],'0x28/3':[1,24]},casl:{'0':[1,60],'4':[1,30]},smart:[{AttributeID:194,AttributeRawHi:36}]}");
            var monitor = new ThermalMonitor();
            monitor.Setup();

            var readings = monitor.Run();
            Assert.Equal(new[] { "Sensor CPU-1=60 WMIThermalDiags", "Sensor Battery-1=30 WMIBatteryInfo", "Sensor HardDisk-1=36 GetSMART", "Fan Fan-1=24 WMIThermalDiags" },
                readings.Select(r => $"{r.ThermalType} {r.ThermalName}={r.ThermalValue} {r.DataSource}"));
            foreach (var cpuTemp in new[] { 62, 64, 70 })
            {
                Device("{casl:{'0':[1," + cpuTemp + "]}}");
                readings.AddRange(monitor.Run());
            }
            monitor.Close();

            var statistics = StatisticAggregator.Aggregate(readings);
            Assert.Equal(new[] { "CPU-1", "Battery-1", "HardDisk-1", "Fan-1" }, statistics.Select(s => (string)s["3"]));
            var cpu = statistics[0];
            Assert.Equal(new[] { 64, 63, 60.833, 67.5, 4 }, new[] { "5", "6", "7", "8", "9" }.Select(key => System.Math.Round((double)cpu[key], 3)));
            Assert.Null(cpu["ThermalValue"]);
            Assert.Equal(1, (int)statistics[1]["9"]);
        }
    }
}
