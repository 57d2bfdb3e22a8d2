// Stand-in support: the simulated laptop that the stand-ins answer for, read from the JSON
// device file whose path is in the environment variable DEVICE_STUB (example: device.json).
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Stubs
{
    internal static class DeviceFile
    {
        /// <summary>
        /// The named section of the device file, or null when there is no file or no such section,
        /// that is, when the device lacks it. Read on every call, so a changed file takes effect.
        /// </summary>
        public static JToken Read(string section)
        {
            var path = Environment.GetEnvironmentVariable("DEVICE_STUB");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            return JObject.Parse(File.ReadAllText(path))[section];
        }
    }
}
