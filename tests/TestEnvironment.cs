using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    /// <summary>
    /// Each test's own machine: a temporary data folder, settings file and device file.
    /// </summary>
    public abstract class TestEnvironment : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        protected TestEnvironment()
        {
            Directory.CreateDirectory(_folder);
            TouchpointAnalyticsClientConstants.CommonDataFolderPath = Path.Combine(_folder, "data");
            TaConfigurationFile.Instance.FilePath = Path.Combine(_folder, "settings.json");
            Environment.SetEnvironmentVariable("DEVICE_STUB", Path.Combine(_folder, "device.json"));
            Settings("1,2");
        }

        protected static void Settings(string callSequence, bool consent = true)
        {
            File.WriteAllText(TaConfigurationFile.Instance.FilePath, JsonConvert.SerializeObject(new
            {
                analyticsConsent = consent,
                sampleIntervalSeconds = 60,
                collectIntervalSeconds = 60,
                providers = new { Thermal = new { providerCallSequence = callSequence, monitorCallSequence = callSequence } }
            }));
        }

        /// <summary>
        /// The device file, written from lenient JSON (unquoted names, single quotes).
        /// </summary>
        protected static void Device(string json)
        {
            File.WriteAllText(Environment.GetEnvironmentVariable("DEVICE_STUB"), JObject.Parse(json).ToString());
        }

        /// <summary>
        /// A BIOS 0x5E reply: CPU temperature, fan 1 at 2400 rpm, 15 W CPU power, device mode.
        /// </summary>
        protected static string Supplementary(byte deviceMode, byte cpuTemp = 50)
        {
            var reply = new byte[52];
            reply[0] = cpuTemp;
            BitConverter.GetBytes((short)2400).CopyTo(reply, 17);
            BitConverter.GetBytes(15).CopyTo(reply, 32);
            reply[48] = deviceMode;
            return JsonConvert.SerializeObject(reply.Select(b => (int)b));
        }

        public void Dispose()
        {
            FileVersioning.Instance.DeleteScheduledDirectories();
            Directory.Delete(_folder, true);
        }

        protected class Collected : List<DataClass>, IDataClassCollector
        {
            public void CollectDataClass(DataClass dataClass) => Add(dataClass);
        }
    }
}
