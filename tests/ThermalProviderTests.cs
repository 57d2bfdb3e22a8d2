using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal;
using IXVEVO.TouchpointAnalyticsClient.Providers.Thermal;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    public class ThermalProviderTests : TestEnvironment
    {
        private static List<ThermalDataClass> Collect()
        {
            var collected = new Collected();
            new ThermalProvider().CollectNewDataClasses(new ProviderStateFile(), collected);
            return collected.Cast<ThermalDataClass>().ToList();
        }

        private static IEnumerable<string> Readings(IEnumerable<ThermalDataClass> records)
        {
            return records.Select(r => $"{r.ThermalType} {r.ThermalName}={r.ThermalState} {r.Source}");
        }

        [Fact]
        public void Readings_come_from_the_bios_with_the_device_mode_last()
        {
            Device("{bios:{'0x28/0':[2,52,49],'0x28/4':[1,31],'0x28/2':[1,40],'0x28/3':[2,24,22],'0x5E':" + Supplementary(1) + "},casl:{'0':[1,60]},"
                + "smart:[{AttributeID:9,AttributeRawHi:1200},{AttributeID:194,AttributeRawHi:36},{AttributeID:194,AttributeRawHi:41}]}");

            Assert.Equal(new[]
            {
                "Sensor CPU-1=52 WMIThermalDiags", "Sensor CPU-2=49 WMIThermalDiags", "Sensor Battery-1=31 WMIBatteryInfo",
                "Sensor HardDisk-1=36 GetSMART", "Sensor HardDisk-2=41 GetSMART", "Sensor System-1=40 WMIThermalDiags",
                "Fan Fan-1=24 WMIThermalDiags", "Fan Fan-2=22 WMIThermalDiags", "DeviceMode DeviceMode=1 WMIThermalDiags"
            }, Readings(Collect()));
        }

        [Theory]
        [InlineData("2,1", "'0x28/0':[1,52]")]
        [InlineData("1,2", "")]
        public void Casl_answers_when_it_comes_first_or_the_bios_has_no_reply(string callSequence, string biosReplies)
        {
            Settings(callSequence);
            Device("{bios:{" + biosReplies + "},casl:{'0':[1,60]}}");

            Assert.Equal(new[] { "Sensor CPU-1=60 WMIThermalDiags" }, Readings(Collect()));
        }

        [Fact]
        public void An_unsigned_disk_tool_turns_disk_readings_off()
        {
            Device("{smart:[{AttributeID:194,AttributeRawHi:36}]}");
            var tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiskCheck", "ETD_GetSMART.exe");
            Assert.Equal(new[] { "Sensor HardDisk-1=36 GetSMART" }, Readings(Collect()));

            File.Copy(tool, tool + ".signed", true);
            try
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ETD_GetSMART.exe"), tool, true);
                Assert.Empty(Collect());
            }
            finally
            {
                File.Copy(tool + ".signed", tool, true);
                File.Delete(tool + ".signed");
            }
        }

        [Theory]
        [InlineData(3, new[] { 2, 3 })]
        [InlineData(1, new[] { 2, 3, 1 })]
        public void Device_modes_replay_the_state_monitor_file_then_add_a_changed_current_mode(byte currentMode, int[] modes)
        {
            Device("{bios:{'0x5E':" + Supplementary(currentMode) + "}}");
            var folder = new ThermalStateMonitorProvider().AdditionalDataFolder;
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "DeviceMode.dat"), new[] { "20240101120000 2", "not a mode line", "20240101130000 3" });

            var records = Collect();

            Assert.Equal(modes.Select(m => (long)m), records.Select(r => r.ThermalState));
            Assert.Equal(new DateTime(2024, 1, 1, 12, 0, 0), records[0].DateTime);
            Assert.False(File.Exists(Path.Combine(folder, "DeviceMode.dat")));
        }
    }
}
