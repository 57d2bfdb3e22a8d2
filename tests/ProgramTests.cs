using System;
using System.IO;
using System.Linq;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Providers.Thermal;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    public class ProgramTests : TestEnvironment
    {
        [Fact]
        public void A_sample_prints_records_and_statistics_then_deletes_handled_folders_and_closes()
        {
            Device("{bios:{'0x28/0':[1,52],'0x5E':" + Supplementary(1) + "}}");
            var folder = new ThermalStateMonitorProvider().AdditionalDataFolder;
            var invalid = Directory.CreateDirectory(Path.Combine(folder, "not an hour")).FullName;
            var output = new StringWriter();
            var standardOutput = Console.Out;
            Console.SetOut(output);
            try
            {
                Program.Run(new ManualResetEvent(true));
            }
            finally
            {
                Console.SetOut(standardOutput);
            }

            var lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Select(JObject.Parse).ToList();
            Assert.Equal(new[] { "7.17", "7.17", "7.46" }, lines.Select(l => (string)l["DataClassKey"]));
            Assert.Equal(new[] { "CPU-1", "DeviceMode" }, lines.Take(2).Select(l => (string)l["2"]));
            Assert.Equal(new[] { "CPU-1", "52" }, new[] { (string)lines[2]["3"], (string)lines[2]["5"] });
            Assert.False(Directory.Exists(invalid));
            Assert.Empty(Directory.GetDirectories(folder));
        }
    }
}
