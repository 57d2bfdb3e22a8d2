using System;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Providers.Thermal;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    public class ThermalStateMonitorServiceModuleTests : TestEnvironment
    {
        [Fact]
        public void Each_run_appends_a_sample_and_a_changed_device_mode_and_close_deletes_the_hour()
        {
            Device("{bios:{'0x5E':" + Supplementary(2, cpuTemp: 55) + "}}");
            var provider = new ThermalStateMonitorProvider();
            var module = provider.ServiceModule;
            module.Setup(provider);
            module.Run();
            module.Run();
            Device("{bios:{'0x5E':" + Supplementary(3) + "}}");
            module.Run();

            var hour = Path.Combine(provider.AdditionalDataFolder, DateTime.Now.ToString("yyyyMMddHH"));
            var lines = File.ReadAllLines(Directory.GetFiles(hour, "*.csv").Single());
            Assert.Equal(3, lines.Length);
            var sample = new ThermalStateMonitorDataPackage(lines[0], out var skip);
            Assert.False(skip);
            Assert.Equal(new[] { 55, 2400, 15, 2 }, new[] { sample.CPUTemp, sample.Fan1CurrentTachSpeed, sample.CPUPackagePower, sample.DeviceMode });
            var modeLines = File.ReadAllLines(Path.Combine(provider.AdditionalDataFolder, "DeviceMode.dat"));
            Assert.Equal(new[] { "2", "3" }, modeLines.Select(l => l.Split(' ')[1]));
            Assert.Equal(sample.DateTime.ToString("yyyyMMddHHmmss"), modeLines[0].Split(' ')[0]);

            module.Close();
            Assert.False(Directory.Exists(hour));
        }

        [Fact]
        public void Without_consent_a_run_writes_nothing()
        {
            Settings("1,2", consent: false);
            Device("{bios:{'0x5E':" + Supplementary(2) + "}}");
            var provider = new ThermalStateMonitorProvider();
            provider.ServiceModule.Setup(provider);
            provider.ServiceModule.Run();

            Assert.Empty(Directory.EnumerateFileSystemEntries(provider.AdditionalDataFolder));
        }
    }
}
