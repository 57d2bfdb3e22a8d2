/*
 * Finds the PCI vendor ids of the display adapters by querying WMI's Win32_VideoController for
 * device ids and taking the four hex digits after VEN_. It also builds the graphics process's
 * command line. GPUProcessInfoHandler intersects the returned set with its supported ids, and
 * TouchpointGraphicsUtils passes the argument to StartGpuProcess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class GraphicsInfoUtils
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(GraphicsInfoUtils));

        /// <summary>
        /// The PCI vendor ids (for example "10DE") of the display adapters; empty when WMI fails.
        /// </summary>
        public static HashSet<string> GetManufacturerList()
        {
            var manufacturers = new HashSet<string>();
            try
            {
                foreach (var deviceId in GetDisplayAdapterDeviceIds())
                {
                    // A lower-case VEN_10de also matches because case is ignored; a null id
                    // becomes empty and fails to match.
                    var vendor = Regex.Match(deviceId ?? string.Empty, "VEN_([0-9A-F]{4})", RegexOptions.IgnoreCase);
                    if (vendor.Success)
                    {
                        // Upper-casing merges 10de and 10DE and lets the case-sensitive Intersect
                        // with the supported ids find them.
                        manufacturers.Add(vendor.Groups[1].Value.ToUpperInvariant());
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Info("Display adapters could not be read from WMI: " + ex.Message);
            }
            return manufacturers;
        }

        private static List<string> GetDisplayAdapterDeviceIds()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT PNPDeviceID FROM Win32_VideoController"))
            {
                return searcher.Get().Cast<ManagementBaseObject>().Select(adapter => (string)adapter["PNPDeviceID"]).ToList();
            }
        }

        /// <summary>
        /// The command line of the graphics process: method, comma-separated vendor ids, caller.
        /// </summary>
        public static string SetArgument(string methodName, string manufacturerIds, string callerName)
        {
            // For CollectDataViaNamedpipe, "10DE,1002" and caller Thermal this gives
            // "CollectDataViaNamedpipe 10DE,1002 Thermal", space-separated and unquoted.
            return $"{methodName} {manufacturerIds} {callerName}";
        }
    }
}
